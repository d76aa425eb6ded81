/*
 * Runs SQL on the Oracle connection held by a SqlConn and exposes the current result row through
 * typed fetch methods. Every statement registers with its SqlConn, and the private DoSql is the
 * common path for all DoSQL variants: it closes any previous reader, connects, binds the
 * parameters collected in Params, runs either ExecuteReader or ExecuteNonQuery, reports elapsed
 * time to the static TimeOverEvent, and clears the parameters afterwards. Field lookups go through
 * a lower-case name list cached per reader and rebuilt after rdrClose. A statement built from a
 * config string or with no arguments creates its own SqlConn and closes it in Close; the other
 * constructors share one.
 */
using System;
using System.Threading;
using System.Data;
using System.Collections;
using Oracle.DataAccess.Client;
using System.Collections.Generic;
using System.Linq;

namespace NorleRio
{
    public class SqlStmt : IDisposable
    {
        private OracleCommand cmd;
        private OracleDataReader rdr;
        private SqlConn fParent;
        public bool IgnoreReplicate = true;
        private static event TimeOverEventHandler timeOverEvent;
        /// <summary>
        /// Static, so handlers receive timings from every SqlStmt; the add accessor ignores a
        /// handler that is already subscribed, so subscribing twice does not double the calls.
        /// </summary>
        public static event TimeOverEventHandler TimeOverEvent
        {
            add
            {
                if (timeOverEvent == null ||
                    !timeOverEvent.GetInvocationList().Contains(value))
                {
                    timeOverEvent += value;
                }
            }

            remove
            {
                timeOverEvent -= value;
            }
        }
        private static event TransportErrorEventHandler transportErrorEvent;
        /// <summary>
        /// Raised when a failed command or read reports a message containing "transport-level
        /// error" or "forcibly closed"; repeated handlers are ignored on add as for TimeOverEvent.
        /// </summary>
        public static event TransportErrorEventHandler TransportErrorEvent
        {
            add
            {
                if (transportErrorEvent == null ||
                    !transportErrorEvent.GetInvocationList().Contains(value))
                {
                    transportErrorEvent += value;
                }
            }

            remove
            {
                transportErrorEvent -= value;
            }
        }

        /// <summary>
        /// Set from ExecuteNonQuery and reset to 0 before each command, so it stays 0 after a query
        /// run as a reader.
        /// </summary>
        public int RowsAffected;
        private ArrayList ParamKeys = new ArrayList(); //temp storage for dynamic parameter folding (not used, use Add())
        public string LastError = String.Empty;
        /// <summary>
        /// Parameter name to value; DoSql binds every entry and then clears the table, so
        /// parameters must be added again before each call, even after a failure.
        /// </summary>
        private Hashtable SQLParams = new Hashtable();
        public Hashtable Params
        {
            get
            {
                return SQLParams;
            }
            set
            {
                SQLParams = value;
            }
        }

        /// <summary>
        /// Shares an existing SqlConn; Close then only unregisters this statement and leaves the
        /// connection open.
        /// </summary>
        public SqlStmt(SqlConn conn)
        {
            fParent = conn;
            fParent.AddStmt(this);
        }

        public bool Connected()
        {
            return fParent.dbConnection != null && fParent.dbConnection.State == ConnectionState.Open;
        }

        public OracleDataReader Reader
        {
            get
            {
                return rdr;
            }
        }

        /// <summary>
        /// Returns an empty table when the query fails or yields nothing.
        /// </summary>
        public DataTable DoSQLdt(string selectStr)
        {
            DataTable dt = new DataTable();
            DoSQLdt(selectStr, dt);
            return dt;
        }
        /// <summary>
        /// Loads the reader into dt when it has rows, or when dt has no columns yet so an empty
        /// result still gives a fresh table its columns. Returns true only if rows were added: a
        /// table holding 3 rows that ends with 5 gives true. Text not starting with SELECT or EXEC
        /// returns no reader and false.
        /// </summary>
        public bool DoSQLdt(string selectStr, DataTable dt)
        {
            bool res = false;
            OracleDataReader dr = DoSQLnr(selectStr);
            if (dr != null)
            {
                if (dr.HasRows || dt.Columns.Count == 0)
                {
                    int tot = dt.Rows.Count;
                    dt.BeginLoadData();
                    try
                    {
                        dt.Load(dr);
                    }
                    finally
                    {
                        dt.EndLoadData();
                    }
                    res = dt.Rows.Count > tot;
                }
            }
            return res;
        }

        /// <summary>
        /// Copies a query result row by row into a new table, sleeping milliSecs after each row; 50
        /// rows at 20 ms spend about one second sleeping. Columns come from the reader's schema,
        /// and a result with no rows returns a table without columns.
        /// </summary>
        public DataTable DoSQLmdt(string selectStr, int milliSecs)
        { // despatch data one row at a time...
            DataTable tSchema = new DataTable();
            OracleDataReader dr = DoSQLnr(selectStr);
            if (dr != null && dr.HasRows)
            {
                DataTable sTable = dr.GetSchemaTable();
                if (sTable != null)
                {
                    foreach (DataRow row in sTable.Rows)
                    {
                        // Columns.Add throws on a repeated column name, which ends the call with
                        // an exception.
                        tSchema.Columns.Add(new DataColumn(row.fetch("ColumnName"), (Type)row["DataType"]));
                    }
                }

                tSchema.BeginLoadData();
                try
                {
                    while (dr.Read())
                    {
                        DataRow row = tSchema.NewRow();
                        foreach (DataColumn col in tSchema.Columns)
                        {
                            row[col.ColumnName] = dr[col.ColumnName];
                        }
                        tSchema.Rows.Add(row);
                        Thread.Sleep(milliSecs);
                    }
                }
                finally
                {
                    tSchema.EndLoadData();
                }
            }
            return tSchema;
        }
        /// <summary>
        /// Picks reader mode only when the text starts with SELECT or EXEC, ignoring case; anything
        /// else, including text with leading spaces or starting with WITH, runs as a non-query and
        /// returns null.
        /// </summary>
        public OracleDataReader DoSQLnr(string selectStr)
        {
            return DoSql(selectStr, selectStr.StartsWith("SELECT", StringComparison.CurrentCultureIgnoreCase) || selectStr.StartsWith("EXEC", StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// For a reader, moves to the first row and returns whether one exists, so fetch methods
        /// can be used at once. For a non-query, returns true when at least one row was affected. A
        /// failed command returns false with LastError set.
        /// </summary>
        public bool DoSQL(string selectStr, bool select)
        {
            DoSql(selectStr, select);
            if (rdr != null)
            {
                return dbSkip();
            }
            return (!select && RowsAffected > 0);
        }

        public bool DoSQL(string selectStr)
        {
            return DoSQL(selectStr, (selectStr.StartsWith("SELECT", StringComparison.CurrentCultureIgnoreCase) || selectStr.StartsWith("EXEC", StringComparison.CurrentCultureIgnoreCase)));
        }

        /// <summary>
        /// Silences logging by clearing the parent's Mess for this call and restoring it when DoSQL
        /// returns. Because Mess belongs to the SqlConn, other statements on that connection are
        /// silenced meanwhile too.
        /// </summary>
        public bool DoSQLne(string selectStr)
        {
            MessLog svMess = fParent.Mess;
            fParent.Mess = null;
            bool res = DoSQL(selectStr, (selectStr.StartsWith("SELECT", StringComparison.CurrentCultureIgnoreCase) || selectStr.StartsWith("EXEC", StringComparison.CurrentCultureIgnoreCase)));
            fParent.Mess = svMess;
            return res;
        }

        /// <summary>
        /// Inserts args into the SQL text with string.Format, so braces meant literally must be
        /// doubled; FixQuote can double quotes inside values.
        /// </summary>
        public bool DoSQLFormat(string selectStr, params Object[] args)
        {
            return DoSQL(string.Format(selectStr, args));
        }

        /// <summary>
        /// Core executor; returns the open reader or null. On a failure whose message contains
        /// "transport-level error" it tries once more: attempts starts at 1, so the first failure
        /// passes the test and the second finds 0.
        /// </summary>
        private OracleDataReader DoSql(string selectStr, bool select)
        {
            int attempts = 1;
            while (true)
            {
                try
                {
                    TimeSpan ts1 = new TimeSpan(DateTime.Now.Ticks);
                    LastError = string.Empty;
                    // Closing the previous reader also disposes the command it came from, so a
                    // fresh command is created after any query; a command used only for
                    // non-queries is reused.
                    rdrClose();
                    rdrEOF = true;
                    // Uses the connection's stored settings and does nothing more when already
                    // open.
                    fParent.dbConnect();
                    if (cmd == null && fParent.dbConnection != null)
                    {
                        cmd = fParent.dbConnection.CreateCommand();
                    }
                    if (cmd != null)
                    {
                        cmd.Parameters.Clear();
                        cmd.CommandText = selectStr;

                        if (SQLParams.Count > 0)
                        {
                            foreach (DictionaryEntry item in SQLParams)
                            {
                                string pName = (string)item.Key;
                                string pValue = string.Empty;
                                // A key such as "id|x" is split at the bar and only the part
                                // before it is used as the parameter name.
                                if (pName.Contains("|"))
                                {
                                    string[] pType = pName.Split(new char[] { '|' });
                                    if (pType.Length > 1)
                                    {
                                        pName = pType[0];
                                        pValue = pType[1];
                                    }
                                }
                                // Parameters are added in Hashtable enumeration order, which does
                                // not follow the order of Add calls.
                                cmd.Parameters.Add(new OracleParameter(pName, item.Value));
                            }
                        }

                        // Read on every call, so a change to the parent's defTimeOut applies to
                        // the next command.
                        cmd.CommandTimeout = fParent.defTimeOut;

                        RowsAffected = 0;
                        if (select)
                        {
                            rdr = cmd.ExecuteReader();
                        }
                        else
                        {
                            RowsAffected = cmd.ExecuteNonQuery();
                            rdr = null;
                        }
                        try
                        {
                            // Elapsed seconds are measured from before the connect step;
                            // exceptions from handlers are swallowed so a listener cannot turn a
                            // successful command into a failure.
                            if (timeOverEvent != null)
                                timeOverEvent(this, 
                                    new TimeSpan(DateTime.Now.Ticks).Subtract(ts1).TotalSeconds, 
                                    "DoSQL", 
                                    selectStr);
                        }
                        catch
                        {
                        }
                        break;

                    }
                    else
                    {
                        // Reached when connecting failed, so the catch below logs this message and
                        // records it in LastError.
                        throw new Exception("Not Connected to DataSource!");
                    }
                }
                catch (Exception ex)
                {
                    // Logs the retry and restarts the loop, which closes any reader and reconnects
                    // before the second attempt.
                    if (attempts-- > 0 && ex.Message.Contains("transport-level error"))
                    {
                        if (fParent.Mess != null) fParent.Mess.Flush("transport-level error, retrying... " + ex.Message);
                        continue;
                    }
                    if (fParent.Mess != null)
                    {
                        // Only logging is skipped for duplicate-key messages; the reader is still
                        // closed and LastError still set.
                        if (!(fParent.ignoreDupErr && ex.Message.StartsWith("Cannot insert duplicate key row")))
                        {
                            string errLoc = "            ";
                            if (fParent.maxErrMess == 0)
                            {
                                errLoc = "SQL Error - ";
                            }
                            else
                            {
                                fParent.Mess.Flush("SQL Error - " + ((fParent.maxErrMess > 0 && selectStr.Length > fParent.maxErrMess) ? selectStr.Substring(0, fParent.maxErrMess) + "..." : selectStr));
                            }
                            fParent.Mess.Flush(errLoc + ex.Message);
                        }
                    }
                    rdrClose();
                    LastError = ex.Message;
                    if (transportErrorEvent != null)
                    {
                        if ((ex.Message.Contains("transport-level error") || ex.Message.Contains("forcibly closed")))
                        {
                            transportErrorEvent(this);
                        }
                    }
                    break;
                }
            }
            // Runs after success and failure alike.
            SQLParams.Clear();
            if (rdr != null)
            {
                // hasData then reports whether the result holds rows before any Read; dbSkip
                // tracks the end of the rows from there.
                rdrEOF = !rdr.HasRows;
            }
            return rdr;
        }

        /// <summary>
        /// Takes alternating name and value items; an odd trailing item is ignored, so [":id", 5,
        /// ":name"] binds only ":id". Add throws if a name is already in Params.
        /// </summary>
        public bool DoSQL(string selectStr, ArrayList Params)
        {
            if (Params != null)
            {
                for (int t = 0; t + 1 < Params.Count; t += 2)
                {
                    Add(Params[t], Params[t + 1]);
                }
            }
            return DoSQL(selectStr);
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal: it's becomes it''s.
        /// </summary>
        public string FixQuote(string s)
        {
            return s.Replace("'", "''");
        }

        /// <summary>
        /// Advances to the next row and returns false at the end or on error, keeping rdrEOF in
        /// step. The TimeOverEvent call sits inside the try, so a handler's exception is logged as
        /// a dbSkip exception.
        /// </summary>
        public bool dbSkip()
        {
            bool res = false;
            if (rdr != null)
            {
                try
                {
                    TimeSpan ts1 = new TimeSpan(DateTime.Now.Ticks);
                    res = rdr.Read();
                    rdrEOF = !res;
                    if (timeOverEvent != null)
                        timeOverEvent(this,
                            new TimeSpan(DateTime.Now.Ticks).Subtract(ts1).TotalSeconds,
                            "dbSkip", 
                            cmd.CommandText);
                }
                catch (Exception ex)
                {
                    if (fParent.Mess != null) fParent.Mess.Flush("dbSkip() Exception - " + ex.Message);
                    LastError = ex.Message;
                    if (transportErrorEvent != null)
                    {
                        if ((ex.Message.Contains("transport-level error") || ex.Message.Contains("forcibly closed")))
                        {
                            transportErrorEvent(this);
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Hashtable.Add throws on a name already present; parameters are cleared after each
        /// execution.
        /// </summary>
        public void Add(object field, object data)
        {
            SQLParams.Add(field, data);
        }
        public Hashtable SqlParameters
        {
            get
            {
                return SQLParams;
            }
        }


        /// <summary>
        /// Drops pending parameters and makes hasData false; the reader itself stays open.
        /// </summary>
        public void Clear()
        {
            SQLParams.Clear();
            rdrEOF = true;
        }

        /// <summary>
        /// Static logger that the string-config constructor copies onto the SqlConn it creates; the
        /// other constructors do not use it.
        /// </summary>
        private static MessLog _sMess;
        public static MessLog stmtMess
        {
            get { return _sMess; }
            set { _sMess = value; }
        }
        /// <summary>
        /// True when no current row is available; set by DoSql, dbSkip and Clear.
        /// </summary>
        private bool rdrEOF = true;

        public bool hasData()
        {
            return !rdrEOF;
        }

        /// <summary>
        /// Returns null when the index is outside the reader's field list or the read fails, for
        /// example before the first Read; a database null comes back as DBNull.
        /// </summary>
        public Object ofetch(int column)
        {
            Object v;
            if (rdrColumn(column))
            {
                try
                {
                    v = rdr[column];
                }
                catch
                {
                    v = null;
                }
            }
            else
            {
                return null;
            }
            return v;
        }
        /// <summary>
        /// Matches the field name without regard to case; an unknown name or a failed read returns
        /// null.
        /// </summary>
        public Object ofetch(string field)
        {
            int column = rdrFieldToColumn(field);
            Object v;
            if (column >= 0)
            {
                try
                {
                    v = rdr[column];
                }
                catch
                {
                    v = null;
                }                
            }
            else
            {
                return null;
            }
            return v;
        }
        /// <summary>
        /// Converts with myConvert.ToString and trims trailing whitespace, so padded values come
        /// back without their spaces.
        /// </summary>
        public string fetch(string field)
        {
            return myConvert.ToString(this.ofetch(field)).TrimEnd((char[])null);
        }
        public bool bfetch(string field)
        {
            return myConvert.ToBoolean(this.ofetch(field));
        }

        public double dfetch(string field)
        {
            return myConvert.ToDouble(this.ofetch(field));
        }

        public decimal cfetch(string field)
        {
            return myConvert.ToDecimal(this.ofetch(field));
        }

        /// <summary>
        /// True for any non-zero integer value, so 2 and -1 both count as true.
        /// </summary>
        public bool tfetch(string field)
        {
           return (this.ifetch(field) != 0);
        }

        public int ifetch(string field)
        {
            return myConvert.ToInt32(this.ofetch(field));
        }
        public long lfetch(string field)
        {
            return myConvert.ToInt64(this.ofetch(field));
        }

        public DateTime dtfetch(string field)
        {
            return myConvert.ToDateTime(this.ofetch(field));
        }

        public byte[] btfetch(string field)
        {
            return myConvert.ToByteArray(this.ofetch(field));
        }
        public List<string> lsfetch(string field)
        {
            return lsfetch(field, ',');
        }
        /// <summary>
        /// An empty value gives an empty list; "a,b,,c" gives four items including an empty one.
        /// </summary>
        public List<string> lsfetch(string field, Char sep)
        {
            List<string> res = new List<string>();
            string val = fetch(field);
            if (val != string.Empty)
            {
                res = new List<string>(val.Split(new char[] { sep }));
            }
            return res;
        }
        public List<int> lifetch (string field)
        {
            return lifetch(field, string.Empty, ',');
        }
        public List<int> lifetch(string field, string defVals)
        {
            return lifetch(field, defVals, ',');
        }
        /// <summary>
        /// defVals stands in only when the field text is empty; "1,2,3" gives [1, 2, 3] through
        /// myConvert.ToInt, and an empty value with no default gives an empty list.
        /// </summary>
        public List<int> lifetch(string field, string defVals, Char sep)
        {
            List<int> res = new List<int>();
            string val = fetch(field);
            if (val == string.Empty && defVals != string.Empty) val = defVals;
            if (val != string.Empty)
            {
                res = new List<int>(Array.ConvertAll(val.Split(new char[] { sep }), myConvert.ToInt));
            }
            return res;
        }

        /// <summary>
        /// Only a DBNull value counts; an unknown field returns null from ofetch and so gives
        /// false.
        /// </summary>
        public bool IsNull(string field)
        {
            return (ofetch(field) is DBNull);
        }

        /// <summary>
        /// True when dtfetch yields DateTime.MinValue.
        /// </summary>
        public bool nullDate(string field)
        {
            return dtfetch(field) == DateTime.MinValue;
        }
        /// <summary>
        /// Cancels the running command, ignoring errors, and disposes it so the next DoSql builds a
        /// new one; the reader reference is left as it is.
        /// </summary>
        public void cmdAbort()
        {
            if (cmd != null)
            {
                try
                {
                    cmd.Cancel();
                }
                catch
                {
                }
                cmd.Dispose();
                cmd = null;
            }
        }
        /// <summary>
        /// Whenever a reader is open, the command is cancelled and disposed before the reader is
        /// closed, and close errors are ignored. The cached field names are always cleared so the
        /// next reader's names are loaded afresh.
        /// </summary>
        public void rdrClose()
        {
            if (rdr != null)
            {
                if (cmd != null)
                {
                    try
                    {
                        cmd.Cancel();
                    }
                    catch { } 
                    cmd.Dispose();
                    cmd = null;
                }
                if (!rdr.IsClosed)
                {
                    try
                    {
                        rdr.Close();
                    }
                    catch { }
                }
                rdr = null;
            }
            frdrFields.Clear();
        }

        private DataTable fGetSchemaTable(OracleDataReader rdr)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("ColumnName");
            for (int colInd = 0; colInd < rdr.FieldCount; colInd++)
            {
                dt.Rows.Add(new object[] { rdr.GetName(colInd) });
            }
            return dt;
        }
        private List<string> frdrFields = new List<string>();

        /// <summary>
        /// Fills the lower-case name list once per reader; a non-empty list is kept until rdrClose
        /// clears it, and an error leaves whatever was read so far.
        /// </summary>
        private void rdrGetFieldList()
        {
            try
            {
                if (frdrFields.Count < 1 && rdr != null)
                {
                    for (int t = 0; t < rdr.FieldCount; t++)
                    {
                         frdrFields.Add(rdr.GetName(t).ToString().ToLower());
                    }
                }
            }
            catch
	        {
	        }
        }
        /// <summary>
        /// Returns -1 when no reader is open or the name is absent.
        /// </summary>
        public int rdrFieldToColumn(string field)
        {
            rdrGetFieldList();
            return frdrFields.IndexOf(field.ToLower());
        }
        public bool rdrColumn(int c)
        {
            rdrGetFieldList();
            return (c >= 0) && (c < frdrFields.Count);
        }

        public string[] rdrFields()
        {
            rdrGetFieldList();
            return frdrFields.ToArray();
        }
        /// <summary>
        /// Full names of each column's provider-specific type; an empty array when no reader is
        /// open or on error.
        /// </summary>
        public string[] rdrTypes()
        {
            List<string> res = new List<string>();
            try
            {
                if (rdr != null)
                {
                    for (int t = 0; t < rdr.FieldCount; t++)
                    {
                        res.Add(rdr.GetProviderSpecificFieldType(t).FullName);
                    }
                }
            }
            catch
            {
            }
            return res.ToArray();
        }
        /// <summary>
        /// Schema table of the current reader converted by myConvert; an empty array when no reader
        /// is open or on error.
        /// </summary>
        public string[][] rdrGetStructure()
        {
            string[][] res = new string[0][];
            try
            {
                if (rdr != null)
                {
                    res = myConvert.DataTableToStringArray(rdr.GetSchemaTable());
                }
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// SqlConn.Close passes false because it clears its list itself. A statement that created
        /// its SqlConn also closes it, which commits any transaction open there.
        /// </summary>
        public void Close(bool Remove)
        {
            rdrClose();

            if (cmd != null)
            {
                cmd.Dispose();
                cmd = null;
            }
            if (Remove) fParent.RemoveStmt(this);
            if (createdSqlConn) fParent.Close();
        }
        public void Close()
        {
            Close(true);
        }

        /// <summary>
        /// True only for the string and parameterless constructors; decides whether Close closes
        /// the parent and whether dbConnect does anything.
        /// </summary>
        private bool createdSqlConn = false;
        public SqlConn Conn
        {
            get { return fParent; }
        }

        /// <summary>
        /// configString may be a configured connection name or a raw connection string; it is
        /// resolved on the first DoSql, not here.
        /// </summary>
        public SqlStmt(string configString)
        {
            fParent = new SqlConn(configString);
            fParent.AddStmt(this);
            if (_sMess != null) fParent.Mess = _sMess;
            createdSqlConn = true;
        }
        /// <summary>
        /// An empty ConfigStr makes the first connect look up the configuration entry named
        /// "connectionString".
        /// </summary>
        public SqlStmt()
        {
            fParent = new SqlConn(string.Empty);
            fParent.AddStmt(this);
            createdSqlConn = true;
        }
        /// <summary>
        /// The finalizer passes false and closes nothing; only Dispose runs Close.
        /// </summary>
        ~SqlStmt()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private bool _disposed;
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            return;
        
            if (disposing)
            {
                Close();
            }
            _disposed = true;
        }
        
        /// <summary>
        /// Wraps an opened connection in a new SqlConn without owning it, so Close leaves that
        /// SqlConn and its connection open.
        /// </summary>
        public SqlStmt(OracleConnection connDb)
        {
            fParent = new SqlConn(connDb);
            fParent.AddStmt(this);
        }

        public OracleConnection dbConnection
        {
            get { return fParent.dbConnection; }
        }
        /// <summary>
        /// Returns false without trying when the statement does not own its SqlConn; such
        /// statements connect inside DoSql instead.
        /// </summary>
        public bool dbConnect(string configString)
        {
            return createdSqlConn && fParent.dbConnect(configString);
        }
        public bool dbConnect()
        {
            return dbConnect(string.Empty);
        }
        /// <summary>
        /// Setting ConnectionData or ConfigStr clears the other, so whichever is set last decides
        /// what the next fresh connect uses; an already open connection is unaffected.
        /// </summary>
        public string ConnectionData
        {
            get { return fParent.ConnectionData; }
            set { fParent.ConfigStr = "";
                  fParent.ConnectionData = value;
                }
        }
        public string ConfigStr
        {
            get { return fParent.ConfigStr; }
            set { fParent.ConnectionData = "";
                  fParent.ConfigStr = value;
            }
        }
        public MessLog Mess
        {
            get { return fParent.Mess; }
            set { fParent.Mess = value; }
        }

        /// <summary>
        /// Shared with the parent SqlConn, so setting it here changes the timeout for every
        /// statement on that connection.
        /// </summary>
        public int cmdTimeOut
        {
            get { return fParent.defTimeOut; }
            set { fParent.defTimeOut = value; }
        }
        private static string ParseKeys(string select, ArrayList keys)
        {
            // parse keys in format '@xyzABCDEFGHIJKLMNOP123'
            keys.Clear();
            int pos = -1;
            string key = String.Empty;
            do
            {
                try
                {
                    pos = select.IndexOf("@", pos + 1);
                    if (pos >= 0)
                    {
                        int finPos = pos+1;
                        while (finPos < select.Length)
                        {
                            if ((select[finPos] >= 'A' || (select[finPos] >= '0' && select[finPos] <= '9')) &&
                                (select[finPos] <= 'z' && (select[finPos] == '_' || select[finPos] <= 'Z' || select[finPos] >= 'a')))
                            {
                                finPos++;
                                continue;
                            }
                            break;
                        }
                        key = select.Substring(pos, finPos - pos);
                        keys.Add(key);
                    }
                    else
                    {
                        break;
                    }
                }
                catch
                {
                    break;
                }
            } while (true);
            string res = select;
            try
            {
                ArrayList tKeys = new ArrayList(keys);
                while (tKeys.Count > 0)
                {
                    int inpos = 0;
                    int len = 0;
                    for (int t = 0; t < tKeys.Count; t++)
                    {
                        int l = tKeys[t].ToString().Length;
                        if (l > len)
                        {
                            len = l;
                            inpos = t;
                        }
                    }
                    res = res.Replace(tKeys[inpos].ToString(), "?");
                    tKeys.RemoveAt(inpos);
                }
            }
            catch
            {
            }

            for (int t = 0; t < keys.Count; t++)
            {
                keys[t] = keys[t].ToString().ToLower();
            }
            return res;
        }
        /// <summary>
        /// Counts occurrences of ch in s by length difference: "a" in "banana" gives 6 - 3 = 3. A
        /// multi-character ch gives the removed length instead, so "an" in "banana" gives 4, not 2.
        /// </summary>
        public static int CountChars(string ch, string s)
        {
            return (s.Length - s.Replace(ch, String.Empty).Length);
        }
        /// <summary>
        /// totSecs is the elapsed seconds, func is "DoSQL" or "dbSkip", and cmd is the SQL text.
        /// </summary>
        public delegate void TimeOverEventHandler(object sender, double totSecs, string func, string cmd);
        public delegate void TransportErrorEventHandler(object sender);
    }
}
