using System;
using System.Configuration;
using System.IO;
using CityWorksService.Properties;
using Newtonsoft.Json.Linq;
using NorleRio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CityWorksService.Tests
{
    /// <summary>
    /// The tests' way to the stand-ins that the README's test command starts: the database through
    /// NorleRio itself, and the portal's state file.
    /// </summary>
    static class Stands
    {
        public static readonly MessLog Log = new MessLog("log\\tests.log", true, true, true);

        /// <summary>
        /// The service's settings as tests/App.config gives them. Under the xunit runner Mono's settings
        /// provider looks for the entry program's config, and the test domain has none: the values are
        /// copied over from the test assembly's config.
        /// </summary>
        public static Settings Config
        {
            get
            {
                if (!configured)
                {
                    ClientSettingsSection section = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/CityWorksService.Properties.Settings");
                    foreach (SettingElement e in section.Settings)
                        Settings.Default[e.Name] = Convert.ChangeType(e.Value.ValueXml.InnerText, Settings.Default.Properties[e.Name].PropertyType);
                    configured = true;
                }
                return Settings.Default;
            }
        }
        private static bool configured;

        private static readonly string LogFile = Path.Combine(MessLog.ApplicationPath(), "log", "tests.log");

        public static string LogText()
        {
            return File.ReadAllText(LogFile);
        }

        public static void ClearLog()
        {
            File.WriteAllText(LogFile, string.Empty);
        }

        /// <summary>Sets the Cityworks token that WebService holds (empty: log in on the next call).</summary>
        public static void SetToken(string token, DateTime expires)
        {
            typeof(WebService).GetField("cityWorksToken", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, token);
            typeof(WebService).GetField("cityWorksExpires", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, expires);
        }

        /// <summary>A statement on MainConn with values given as name, value pairs, bound as parameters.</summary>
        private static SqlStmt Bound(object[] nameValues)
        {
            SqlStmt stmt = new SqlStmt("MainConn");
            stmt.Mess = Log;
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                stmt.Add(nameValues[i], nameValues[i + 1]);
            return stmt;
        }

        /// <summary>Runs one statement that returns no rows.</summary>
        public static int Sql(string sql, params object[] nameValues)
        {
            using (SqlStmt stmt = Bound(nameValues))
            {
                stmt.DoSQL(sql, false);
                Assert.Equal(string.Empty, stmt.LastError);
                return stmt.RowsAffected;
            }
        }

        public static string Scalar(string sql, params object[] nameValues)
        {
            using (SqlStmt stmt = Bound(nameValues))
            {
                return stmt.DoSQL(sql) ? myConvert.ToString(stmt.ofetch(0)) : null;
            }
        }

        public static void ClearDatabase()
        {
            foreach (string table in new[] { "request", "requestcomment", "servicerequestcomment", "workorder", "requestworkorder", "requestattachment", "activitylink", "employee" })
                Sql("DELETE FROM azteca." + table);
            Sql("DELETE FROM cwrca.cw_rca");
            string[] logins = { "PATROLSERVICE", "SEYSUPERVISOR", "swysupervisor", "CYSUPERVISOR", "NYSUPERVISOR" };
            for (int i = 0; i < logins.Length; i++)
                Sql("INSERT INTO azteca.employee (employeesid, loginname, uniquename, password) VALUES (@sid, @login, @name, @pass)",
                    "@sid", 10 + i, "@login", logins[i], "@name", "Sam " + logins[i], "@pass", i == 0 ? "patrol-pass" : "x");
        }

        /// <summary>The portal stand-in's state file, as stubs/stands.sh starts it.</summary>
        public static readonly string PortalFile = Path.Combine(MessLog.ApplicationPath(), "..", "..", "..", "..", ".run", "portal.json");

        public static JObject Portal()
        {
            return JObject.Parse(File.ReadAllText(PortalFile));
        }

        public static void SetPortal(object state)
        {
            File.WriteAllText(PortalFile, JObject.FromObject(state).ToString());
        }

        public static int AddRequest(int problemSid, int daysOld, string location)
        {
            Sql("INSERT INTO azteca.request (problemsid, status, datetimeinit, srx, sry, problocation) VALUES (@p, 'OPEN', ADDDATE(SYSDATE, -@d), 612345.5, 4812345.25, @loc)",
                "@p", problemSid, "@d", daysOld, "@loc", location);
            return int.Parse(Scalar("SELECT MAX(requestid) FROM azteca.request"));
        }
    }
}
