/*
 * Owns one Oracle connection, at most one open transaction and the list of SqlStmt objects that
 * run on it. dbConnect resolves the connection text lazily: a name is looked up among configured
 * connection strings, a raw string holding "data source=" or "database=" is used as is, and
 * buildConnStr may append a user name and decrypted password from application settings before the
 * connection opens. Statements register themselves through AddStmt and are closed together by
 * Close, which also commits any transaction still open. dbConnect and EndTransaction store error
 * messages in LastError and, like the other transaction methods, pass them to Mess when one is set
 * instead of throwing.
 */
using System;
using System.Data;
using Oracle.DataAccess.Client;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Configuration;

namespace NorleRio
{
    public class SqlConn : IDisposable
    {
        private OracleConnection connDb;
        private OracleTransaction trans;
        /// <summary>
        /// Statements registered on this connection; RemoveStmt leaves a null slot instead of
        /// shrinking the list, and AddStmt fills the first such slot before appending, so entries
        /// may be null.
        /// </summary>
        private List<SqlStmt> stmts = new List<SqlStmt>();
        /// <summary>
        /// Receives error text through Flush when not null; SqlStmt.DoSQLne clears it for the
        /// length of one call to silence logging.
        /// </summary>
        public MessLog Mess;
        /// <summary>
        /// When true, SqlStmt skips logging errors whose message starts with "Cannot insert
        /// duplicate key row"; LastError is still set for them.
        /// </summary>
        public bool ignoreDupErr;

        /// <summary>
        /// Resolved connection text used to open connDb; once non-empty, dbConnect with an empty
        /// argument reuses it instead of looking up ConfigStr again.
        /// </summary>
        public string ConnectionData = string.Empty;
        /// <summary>
        /// Either the name of a configured connection string or a raw connection string; dbConnect
        /// treats it as raw text only when name lookup yields nothing.
        /// </summary>
        public string ConfigStr = string.Empty;

        public SqlConn(string connStr)
        {
            ConfigStr = connStr;
        }
        public SqlConn()
        {

        }
        /// <summary>
        /// The finalizer passes false, so Close is not run from the garbage collector; only an
        /// explicit Dispose closes the connection.
        /// </summary>
        ~SqlConn()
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
        /// Command timeout in seconds copied onto every SqlStmt command before it runs;
        /// SqlStmt.cmdTimeOut reads and writes this same field, so it applies to all statements of
        /// this connection.
        /// </summary>
        public int defTimeOut = 120;
        /// <summary>
        /// Controls how SqlStmt logs failed SQL text: 0 logs only the error message prefixed "SQL
        /// Error - ", a positive value cuts longer text to that many characters plus "...", and a
        /// negative value such as the default -1 logs the full text. For example, 10 turns a
        /// 25-character statement into its first 10 characters followed by "...".
        /// </summary>
        public int maxErrMess = -1;

        public OracleConnection dbConnection
        {
            get { return connDb; }
        }
        public void StartTransaction()
        {
            // Any transaction still open is committed first, so calling StartTransaction twice
            // commits the earlier work rather than nesting.
            EndTransaction();
            // With no connection nothing starts and InTransaction stays false; a failure to begin
            // is only logged, leaving trans null.
            if (connDb != null)
            {
                try
                {
                    trans = connDb.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                }
                catch (Exception ex)
                {
                    if (Mess != null) Mess.Flush("StartTransaction: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Commits rather than rolls back, so callers wanting to discard work must call
        /// RollbackTransaction instead. trans is cleared even when Commit fails, so a second call
        /// does nothing.
        /// </summary>
        public void EndTransaction()
        {
            if (trans != null)
            {
                try
                {
                    trans.Commit();
                    trans.Dispose();
                }
                catch (Exception ex)
                {
                    LastError = ex.Message;
                    if (Mess != null) Mess.Flush("EndTransaction: " + ex.Message);
                }
                trans = null;
            }
        }
        /// <summary>
        /// Failures are logged but not put in LastError; trans is cleared either way.
        /// </summary>
        public void RollbackTransaction()
        {
            if (trans != null)
            {
                try
                {
                    trans.Rollback();
                    trans.Dispose();
                }
                catch (Exception ex)
                {
                    if (Mess != null)
                        Mess.Flush("Rollback Transaction: " + ex.Message);
                }
                trans = null;
            }
        }
        public bool InTransaction()
        {
            return trans != null;
        }
        public OracleTransaction GetTransaction()
        {
            return trans;
        }
        /// <summary>
        /// Reuses the first null slot left by RemoveStmt; with slots [A, null, C], adding D gives
        /// [A, D, C]. Nothing prevents the same statement being added twice.
        /// </summary>
        public void AddStmt(SqlStmt stmt)
        {
            bool dupl = false;
            for (int c = 0; c < stmts.Count; c++)
            {
                if (stmts[c] == null)
                {
                    stmts[c] = stmt;
                    dupl = true;
                    break;
                }
            }
            if (!dupl)
            {
                stmts.Add(stmt);
            }
        }
        /// <summary>
        /// Nulls the slot instead of removing it, keeping other indexes stable; only the first
        /// match is cleared and an unknown statement is ignored.
        /// </summary>
        public void RemoveStmt(SqlStmt stmt)
        {
            for (int c = 0; c < stmts.Count; c++)
            {
                if (stmts[c] == stmt)
                {
                    stmts[c] = null;
                    break;
                }
            }
        }

        public const string USER_PASS_APP_KEY = "myExtraSettings";
        public const string USER_APP_KEY = "Cypher";
        public const string PASS_APP_KEY = "CypherData";

        /// <summary>
        /// Builds a trusted-connection string for a named local SQL Express instance;
        /// buildExpressConn("Sales") yields Data Source=.\SqlExpress and Initial Catalog=Sales.
        /// </summary>
        public static string buildExpressConn(string catalog)
        {
            return buildExpressConn(catalog, ".\\SqlExpress");
        }
        public static string buildExpressConn(string catalog, string instance)
        {
            // {1} is the instance and {0} the catalog, so the argument order differs from the
            // placeholder order in the text.
            return String.Format("Data Source={1};MultipleActiveResultSets=True;" +
                                 "Persist Security Info=True;Initial Catalog={0};Trusted_connection=True",
                                 catalog, instance);
        }
        public static Dictionary<string,string> LoadSettings()
        {
            return LoadSettings(string.Empty);
        }
        /// <summary>
        /// Reads the first section in the applicationSettings group that is a ClientSettingsSection
        /// whose name ends with ".Settings", ignoring case, and returns each setting's name with
        /// the raw inner XML of its value. An empty file name reads the executing assembly's own
        /// config file; a missing group gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> LoadSettings(string cfgFileName)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            Configuration config;
            if (cfgFileName != string.Empty)
            {
                config = ConfigurationManager.OpenMappedExeConfiguration(
                    new ExeConfigurationFileMap { ExeConfigFilename = cfgFileName }, ConfigurationUserLevel.None);
            }
            else
            {
                config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            }
            ConfigurationSectionGroup configGroup = config.GetSectionGroup("applicationSettings");
            if (configGroup != null)
            {
                foreach (ConfigurationSection configSection in configGroup.Sections)
                {
                    if (configSection is ClientSettingsSection &&
                        configSection.SectionInformation.Name.EndsWith(".Settings", true,
                                                                       CultureInfo.CurrentCulture))
                    {
                        foreach (System.Configuration.SettingElement setting1 in ((System.Configuration.ClientSettingsSection)(object)configSection).Settings)
                        {
                            // Dictionary.Add throws if two settings share a name, and nothing here
                            // catches it.
                            res.Add(setting1.Name, setting1.Value.ValueXml.InnerXml);
                        }
                        // Only the first matching section is read.
                        break;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Appends credentials to a connection string when application settings hold all three
        /// keys. The myExtraSettings value supplies the key names as the text before '=' in its
        /// first two ';' parts. For example, myExtraSettings "User ID=;Password=" and Cypher
        /// "appuser" append "User ID=appuser;Password=" followed by the result of myEncoder.Decrypt
        /// on CypherData. Without those keys the trimmed input comes back unchanged.
        /// </summary>
        public static string buildConnStr(string cString)
        {
            string connString = cString.Trim();
            Dictionary<string, string> appKeys = LoadSettings();
            if ( appKeys.Count > 0 && appKeys.ContainsKey( SqlConn.USER_PASS_APP_KEY ))
            {
                string[] strArr = appKeys[ SqlConn.USER_PASS_APP_KEY ].Split( new char[] { ';' } );
                if (strArr.Length < 1)
                {
                    strArr = "User ID=;Password=".Split(new char[] { ';' });
                }
                if (strArr.Length > 1 )
                {
                    if (appKeys.ContainsKey (SqlConn.USER_APP_KEY) && appKeys.ContainsKey(SqlConn.PASS_APP_KEY)) 
                    {
                        string user_pass = string.Empty;
                        string[] strArrItem = strArr[0].Split(new char[] { '=' });
                        if (strArrItem.Length != 0)
                        {
                            user_pass = strArrItem[0] + "=" + appKeys[SqlConn.USER_APP_KEY];
                            strArrItem = strArr[1].Split(new char[] { '=' });
                            if (strArrItem.Length != 0)
                            {
                                user_pass = user_pass + ";" + strArrItem[0] + "=" + myEncoder.Decrypt(appKeys[SqlConn.PASS_APP_KEY]);
                                // Adds a separator so the appended pairs do not merge with the
                                // last existing pair.
                                if (!connString.EndsWith(";")) connString += ";";
                                connString += user_pass;
                            }
                        }
                    }
                }
            }
            return connString;
        }
        /// <summary>
        /// Resolves and opens the connection on first use, or reopens an existing connection whose
        /// state is Closed; other states are left alone. A non-empty configString always replaces
        /// ConnectionData, while an empty one reuses ConnectionData or, when that is empty, looks
        /// up ConfigStr. Returns true only when the connection ends up Open; failures go to
        /// LastError and Mess.
        /// </summary>
        public bool dbConnect(string configString)
        {
            if (connDb == null)
            {
                try
                {
                    if (configString == string.Empty)
                    {
                        if (ConnectionData == string.Empty)
                        {
                            ConnectionData = GetConnectionString(ConfigStr);
                        }
                    }
                    else
                    {
                        ConnectionData = GetConnectionString(configString);
                    }
                    if (ConnectionData == string.Empty)
                    {
                        // Name lookup found nothing, so ConfigStr is taken as a raw connection
                        // string if it contains one of these keys.
                        if (ConfigStr.ToLower().Contains("data source=") || ConfigStr.ToLower().Contains("database="))
                        {
                            ConnectionData = ConfigStr;
                        }
                    }
                        ConnectionData = buildConnStr(ConnectionData);
                        connDb = new OracleConnection(ConnectionData); //creates a new OracleConnection
                        connDb.Open(); //opens a new connection to the database
                }
                catch (Exception ex) //catches SQL Connection errors traps parameters and normal exceptions
                {
                    LastError = ex.Message;
                    if (Mess != null) Mess.Flush("dbConnect: " + ex.Message);
                }
            }
            else
            {
                try
                {
                    // Only a Closed connection is reopened; a Broken one keeps its state and the
                    // method returns false.
                    if (connDb.State == System.Data.ConnectionState.Closed)
                    {
                        connDb.Open(); //opens a new connection to the database
                    }
                }
                catch (Exception ex) //catches SQL Connection errors traps parameters and normal exceptions
                {
                    LastError = ex.Message;
                    if (Mess != null) Mess.Flush("dbConnect: " + ex.Message);
                }

            }
            bool res = false; // if connDb is null then the connection string is unreachable...
            if (connDb != null)
            {
                res = connDb.State == ConnectionState.Open;
            }
            return res;
        }
        public bool dbConnect()
        {
            return dbConnect(string.Empty);
        }

        public bool Connected()
        {
            return connDb != null && connDb.State == ConnectionState.Open;
        }

        /// <summary>
        /// With non-empty connData the same OracleConnection gets the new text and connData is
        /// blanked, so dbConnect takes its reopen branch and ConnectionData is not updated. With
        /// empty connData the connection is discarded and dbConnect rebuilds it from ConnectionData
        /// or ConfigStr. Errors while closing are ignored.
        /// </summary>
        public bool reOpen (string connData)
        {
            if (connDb != null)
            {
                try
                {
                    connDb.Close();
                    if (connData != string.Empty)
                    {
                        connDb.ConnectionString = connData;
                        connData = string.Empty;
                    }
                    else
                    {
                        connDb.Dispose();
                        connDb = null;
                    }
                }
                catch
                {
                }
            }
            return dbConnect(connData);
        }

        public string LastError = string.Empty;

        /// <summary>
        /// Commits any open transaction before closing statements and the connection. Statements
        /// are closed with false so they do not call RemoveStmt while the list is being enumerated;
        /// the list is then cleared in one step.
        /// </summary>
        public void Close()
        {
            EndTransaction();
            foreach (SqlStmt stmt in stmts)
            {
                if (stmt != null) stmt.Close(false);
            }
            stmts.Clear();

            if (connDb != null)
            {
                connDb.Close();
                connDb.Dispose();
                connDb = null;
            }
        }
        /// <summary>
        /// Drops everything up to the first dot and removes square brackets: "dbo.[Orders]" gives
        /// "Orders" and "a.b.c" gives "b.c". A leading dot, as in ".x", is kept because the index
        /// must be above zero.
        /// </summary>
        public string FixUpTable(string tableName)
        {
            string lstr = tableName;
            int i = lstr.IndexOf(".");
            if (i > 0)
            {
                lstr = lstr.Substring(i + 1);
            }
            lstr = lstr.Replace("[", "").Replace("]", "");
            return lstr;
        }

        private string GetConnectionString()
        {
            return GetConnectionString(string.Empty);
        }
        /// <summary>
        /// Looks up a connection string by exact name, then by the first configured name containing
        /// ConnectName, first in the opened executable config and then in
        /// ConfigurationManager.ConnectionStrings; "Main" would match an entry named "MainDb". An
        /// empty name means "connectionString". Lookup errors are swallowed and an unmatched name
        /// returns an empty string.
        /// </summary>
        private string GetConnectionString(string ConnectName)
        {
            if (ConnectName == string.Empty) ConnectName = "connectionString"; 

            ConnectionStringSettings connectionObject;
            connectionObject = ConfigurationManager.ConnectionStrings[ConnectName];
            if (connectionObject == null)
            {
                try
                {
                    Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    for (int i = 0; i < config.ConnectionStrings.ConnectionStrings.Count; i++)
                    {
                        if (config.ConnectionStrings.ConnectionStrings[i].Name.Contains(ConnectName))
                        {
                            connectionObject = config.ConnectionStrings.ConnectionStrings[i];
                            break;
                        }
                    }
                }
                catch
                {
                }
                if (connectionObject == null)
                {
                    try
                    {
                        for (int i = 0; i < ConfigurationManager.ConnectionStrings.Count; i++)
                        {
                            if (ConfigurationManager.ConnectionStrings[i].Name.Contains(ConnectName))
                            {
                                connectionObject = ConfigurationManager.ConnectionStrings[i];
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            if (connectionObject != null) return connectionObject.ConnectionString;
            return String.Empty;
        }
        /// <summary>
        /// Wraps a connection opened elsewhere; ConnectionData stays empty, so dbConnect only
        /// reopens it when Closed, and Close still closes and disposes this passed-in connection.
        /// </summary>
        public SqlConn(OracleConnection cDb)
        {
            connDb = cDb;
        }
    }
}
