// Stand-in for Oracle.DataAccess.Client (Oracle's unmanaged ODP.NET), which can't be had here.
// Each class hands its work on to MariaDB through MySqlConnector. Sessions run in sql_mode=ORACLE;
// the Oracle constructs MariaDB lacks are rewritten before the statement is sent: date arithmetic
// "SYSDATE - n" (n days before now), and TO_DATE(text, 'format'), which becomes STR_TO_DATE with
// the format's elements YYYY, MM, DD, HH24, MI and SS in MariaDB's notation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Oracle.DataAccess.Client
{
    public sealed class OracleConnection : IDisposable
    {
        internal readonly MySqlConnection Inner = new MySqlConnection();
        internal OracleTransaction Current;
        private string connectionString;

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        // Takes an Oracle-style string ("Data Source=host:port/...;User ID=...;Password=...").
        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                DbConnectionStringBuilder given = new DbConnectionStringBuilder { ConnectionString = value };
                MySqlConnectionStringBuilder b = new MySqlConnectionStringBuilder();
                foreach (string key in given.Keys)
                {
                    string v = given[key].ToString();
                    switch (key.ToLowerInvariant())
                    {
                        case "data source":
                            // Only host and optional port are taken from Data Source, so the
                            // service name after the slash is dropped and a bare TNS alias would
                            // be used as a host name. Every key other than Data Source, User ID
                            // and Password is ignored, whereas ODP.NET honours keys such as
                            // Pooling and Connection Timeout.
                            Match m = Regex.Match(v, @"^([^:/]+)(?::(\d+))?");
                            b.Server = m.Groups[1].Value;
                            if (m.Groups[2].Success) b.Port = uint.Parse(m.Groups[2].Value);
                            break;
                        case "user id": b.UserID = v; break;
                        case "password": b.Password = v; break;
                    }
                }
                b.AllowUserVariables = true;
                Inner.ConnectionString = b.ConnectionString;
            }
        }

        public ConnectionState State { get { return Inner.State; } }

        public void Open()
        {
            Inner.Open();
            using (MySqlCommand c = new MySqlCommand("SET SESSION sql_mode='ORACLE'", Inner))
                c.ExecuteNonQuery();
        }

        public void Close() { Inner.Close(); }

        public void Dispose() { Inner.Dispose(); }

        public OracleTransaction BeginTransaction(IsolationLevel level)
        {
            Current = new OracleTransaction(this, Inner.BeginTransaction(level));
            return Current;
        }

        public OracleCommand CreateCommand() { return new OracleCommand(this); }
    }

    public sealed class OracleTransaction : IDisposable
    {
        private readonly OracleConnection conn;
        internal readonly MySqlTransaction Inner;

        internal OracleTransaction(OracleConnection conn, MySqlTransaction inner)
        {
            this.conn = conn;
            Inner = inner;
        }

        public void Commit() { Inner.Commit(); conn.Current = null; }

        public void Rollback() { Inner.Rollback(); conn.Current = null; }

        public void Dispose()
        {
            if (conn.Current == this) conn.Current = null;
            Inner.Dispose();
        }
    }

    public sealed class OracleParameter
    {
        public OracleParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class OracleParameterCollection
    {
        internal readonly ArrayList Items = new ArrayList();

        public void Clear() { Items.Clear(); }

        public OracleParameter Add(OracleParameter p)
        {
            Items.Add(p);
            return p;
        }
    }

    public sealed class OracleCommand : IDisposable
    {
        private static readonly Regex DateArithmetic = new Regex(@"\bsysdate\s*-\s*(\d+(?:\.\d+)?)\b", RegexOptions.IgnoreCase);
        private static readonly Regex ToDate = new Regex(@"\bto_date\s*\(\s*('(?:[^']|'')*'|[^,()']+?)\s*,\s*'([^']*)'\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex DateElement = new Regex("YYYY|MM|DD|HH24|MI|SS", RegexOptions.IgnoreCase);
        private static readonly Dictionary<string, string> DateSpecifier = new Dictionary<string, string>
        {
            { "YYYY", "%Y" }, { "MM", "%m" }, { "DD", "%d" }, { "HH24", "%H" }, { "MI", "%i" }, { "SS", "%s" }
        };
        private readonly OracleConnection conn;
        private readonly MySqlCommand inner;

        internal OracleCommand(OracleConnection conn)
        {
            this.conn = conn;
            inner = conn.Inner.CreateCommand();
        }

        public string CommandText { get; set; }
        public int CommandTimeout { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        private MySqlCommand Prepare()
        {
            // Oracle's "SYSDATE - n" is n days before now; MariaDB would subtract a number.
            string sql = DateArithmetic.Replace(CommandText, "(SYSDATE - INTERVAL $1 DAY)");
            inner.CommandText = ToDate.Replace(sql, m => "STR_TO_DATE(" + m.Groups[1].Value + ",'"
                + DateElement.Replace(m.Groups[2].Value, e => DateSpecifier[e.Value.ToUpperInvariant()]) + "')");
            inner.CommandTimeout = CommandTimeout;
            inner.Transaction = conn.Current == null ? null : conn.Current.Inner;
            inner.Parameters.Clear();
            foreach (OracleParameter p in Parameters.Items)
                inner.Parameters.AddWithValue(p.ParameterName.StartsWith(":") ? "@" + p.ParameterName.Substring(1) : p.ParameterName, p.Value ?? DBNull.Value);
            return inner;
        }

        public OracleDataReader ExecuteReader() { return new OracleDataReader(Prepare().ExecuteReader()); }

        public int ExecuteNonQuery() { return Prepare().ExecuteNonQuery(); }

        public void Cancel() { inner.Cancel(); }

        public void Dispose() { inner.Dispose(); }
    }

    public sealed class OracleDataReader : DbDataReader
    {
        private readonly MySqlDataReader inner;

        internal OracleDataReader(MySqlDataReader inner) { this.inner = inner; }

        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override int Depth { get { return inner.Depth; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }
        public override object this[int ordinal] { get { return inner[ordinal]; } }
        public override object this[string name] { get { return inner[name]; } }
        public override bool Read() { return inner.Read(); }
        public override bool NextResult() { return inner.NextResult(); }
        public override void Close() { inner.Close(); }
        public override DataTable GetSchemaTable() { return inner.GetSchemaTable(); }
        public override string GetName(int ordinal) { return inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
        public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
        public override Type GetFieldType(int ordinal) { return inner.GetFieldType(ordinal); }
        /// <summary>
        /// This stub gives the plain .NET type, where ODP.NET gives its Oracle-specific types such
        /// as OracleDecimal.
        /// </summary>
        public override Type GetProviderSpecificFieldType(int ordinal) { return inner.GetFieldType(ordinal); }
        public override object GetValue(int ordinal) { return inner.GetValue(ordinal); }
        public override int GetValues(object[] values) { return inner.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
        public override bool GetBoolean(int ordinal) { return inner.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return inner.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return inner.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override DateTime GetDateTime(int ordinal) { return inner.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return inner.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return inner.GetDouble(ordinal); }
        public override float GetFloat(int ordinal) { return inner.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return inner.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return inner.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return inner.GetInt64(ordinal); }
        public override string GetString(int ordinal) { return inner.GetString(ordinal); }
        public override IEnumerator GetEnumerator() { return inner.GetEnumerator(); }
    }
}
