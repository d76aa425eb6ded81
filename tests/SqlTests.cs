/*
 * Tests NorleRio's SqlStmt and SqlConn through the "MainConn" connection, on a database cleared
 * before each test. Rows are seeded through Stands, and Stands.Scalar reads results back on its
 * own statement. That separate statement is what lets the transaction test see only committed
 * changes. The tests cover typed fetches, row walking, rows affected, transactions, DataTable
 * fills, SqlHelper output, error reporting and form rendering.
 */
using System;
using System.Data;
using DataAPI.Models;
using NorleRio;
using Xunit;

namespace CityWorksService.Tests
{
    /// <summary>NorleRio's SQL as the service uses it, through the Oracle client stand-in on MariaDB.</summary>
    public class SqlTests
    {
        public SqlTests()
        {
            Stands.ClearDatabase();
        }

        [Fact]
        public void SelectFetchesTypedValuesAndWalksTheRows()
        {
            int first = Stands.AddRequest(1001, 3, "Main St");
            Stands.AddRequest(1002, 3, "Side Rd");
            using (SqlStmt stmt = new SqlStmt("MainConn"))
            {
                Assert.True(stmt.DoSQL("SELECT requestid, problocation, srx, datetimeinit, resolution FROM azteca.request ORDER BY requestid"));
                // Column lookup ignores case, so "REQUESTID" finds requestid.
                Assert.Equal(first, stmt.ifetch("REQUESTID"));
                Assert.Equal("Main St", stmt.fetch("problocation"));
                // AddRequest seeds srx as 612345.5, and cfetch returns it as a decimal.
                Assert.Equal(612345.5m, stmt.cfetch("srx"));
                // AddRequest sets datetimeinit to SYSDATE minus the days given, so only the date
                // part is compared.
                Assert.Equal(DateTime.Now.AddDays(-3).Date, stmt.dtfetch("datetimeinit").Date);
                Assert.True(stmt.IsNull("resolution"));
                // For a NULL column IsNull is true, while fetch returns an empty string rather
                // than null.
                Assert.Equal(string.Empty, stmt.fetch("resolution"));
                Assert.True(stmt.dbSkip());
                Assert.Equal("Side Rd", stmt.fetch("problocation"));
                // dbSkip moves to the next row and returns false once the rows are used up.
                Assert.False(stmt.dbSkip());
            }
        }

        [Fact]
        public void UpdateReportsRowsAffected()
        {
            Stands.AddRequest(1001, 3, "A");
            Stands.AddRequest(1001, 3, "B");
            using (SqlStmt stmt = new SqlStmt("MainConn"))
            {
                // DoSQLFormat fills the placeholders like string.Format. Both seeded rows have
                // problemsid 1001, so RowsAffected is 2.
                Assert.True(stmt.DoSQLFormat("UPDATE azteca.request SET {0} = '{1}' WHERE problemsid = {2}", "resolution", "Patrol", 1001));
                Assert.Equal(2, stmt.RowsAffected);
            }
        }

        [Fact]
        public void TransactionCommitsOrRollsBack()
        {
            int id = Stands.AddRequest(1001, 3, "Old");
            using (SqlConn conn = new SqlConn("MainConn"))
            {
                SqlStmt stmt = new SqlStmt(conn);
                conn.dbConnect();
                conn.StartTransaction();
                stmt.DoSQLFormat("UPDATE azteca.request SET problocation = 'Rolled' WHERE requestid = {0}", id);
                conn.RollbackTransaction();
                // Scalar runs on its own statement, so it sees "Old" after the rollback and sees
                // "Kept" only after EndTransaction commits.
                Assert.Equal("Old", Stands.Scalar("SELECT problocation FROM azteca.request WHERE requestid = @id", "@id", id));

                conn.StartTransaction();
                stmt.DoSQLFormat("UPDATE azteca.request SET problocation = 'Kept' WHERE requestid = {0}", id);
                conn.EndTransaction();
                Assert.Equal("Kept", Stands.Scalar("SELECT problocation FROM azteca.request WHERE requestid = @id", "@id", id));
            }

            // A commit that fails, here on a lost connection, leaves its error in LastError.
            SqlConn lost = new SqlConn("MainConn");
            SqlStmt killed = new SqlStmt(lost);
            lost.dbConnect();
            lost.StartTransaction();
            killed.DoSQLFormat("UPDATE azteca.request SET problocation = 'Lost' WHERE requestid = {0}", id);
            Assert.True(killed.DoSQL("SELECT CONNECTION_ID() AS id FROM dual"));
            // KILL ends the server session behind the lost connection, so the commit that follows
            // fails.
            Stands.Sql("KILL @id", "@id", killed.ifetch("id"));
            lost.EndTransaction();
            Assert.NotEqual(string.Empty, lost.LastError);
            // The failed commit leaves the uncommitted "Lost" unsaved, and the last committed
            // value stays.
            Assert.Equal("Kept", Stands.Scalar("SELECT problocation FROM azteca.request WHERE requestid = @id", "@id", id));
        }

        [Fact]
        public void DoSQLdtFillsATable()
        {
            Stands.AddRequest(1001, 3, "A");
            Stands.AddRequest(1002, 3, "B");
            using (SqlStmt stmt = new SqlStmt("MainConn"))
            {
                // DoSQLdt returns every row of the query in a DataTable, kept in the query's
                // order.
                DataTable dt = stmt.DoSQLdt("SELECT problemsid, problocation FROM azteca.request ORDER BY problemsid");
                Assert.Equal(2, dt.Rows.Count);
                Assert.Equal("B", dt.Rows[1]["problocation"]);
            }
        }

        [Fact]
        public void OracleInsertFromSqlHelperRuns()
        {
            DateTime created = new DateTime(2026, 11, 30, 17, 5, 9);
            SqlHelper h = new SqlHelper(SqlHelper.dbType.Oracle);
            h.Add("REQUESTID", 77);
            h.Add("COMMENTS", "it's 12");
            h.Add("DATECREATED", created);
            using (SqlStmt stmt = new SqlStmt("MainConn"))
            {
                stmt.DoSQL(h.BuildInsert("INSERT INTO AZTECA.SERVICEREQUESTCOMMENT"));
                Assert.Equal(1, stmt.RowsAffected);
                // timeStamp writes the same literal form that BuildInsert used, so the WHERE
                // clause matches the stored value exactly.
                Assert.True(stmt.DoSQL("SELECT comments, datecreated FROM azteca.servicerequestcomment WHERE datecreated = "
                    + SqlHelper.timeStamp(created, SqlHelper.dbType.Oracle)));
                Assert.Equal("it's 12", stmt.fetch("comments"));
                // dtfetch returns the full time down to the second.
                Assert.Equal(created, stmt.dtfetch("datecreated"));
            }
        }

        [Fact]
        public void BadStatementSetsLastErrorAndLogsIt()
        {
            using (SqlStmt stmt = new SqlStmt("MainConn"))
            {
                stmt.Mess = Stands.Log;
                // A failing statement returns false and puts the database's message in LastError.
                // It also writes "SQL Error - " and the statement text to the Mess log.
                Assert.False(stmt.DoSQL("SELECT nosuchcolumn FROM azteca.request"));
                Assert.Contains("nosuchcolumn", stmt.LastError);
            }
            Assert.Contains("SQL Error - SELECT nosuchcolumn FROM azteca.request", Stands.LogText());

            // Parameters of a statement that could not connect are not carried to the next one.
            int id = Stands.AddRequest(1001, 3, "Main St");
            // This connection string has "User ID" without a value, so the first DoSQL cannot
            // connect.
            using (SqlConn conn = new SqlConn("Data Source=127.0.0.1:3307;User ID"))
            {
                SqlStmt stmt = new SqlStmt(conn);
                stmt.Add("@r", 1);
                Assert.False(stmt.DoSQL("SELECT problocation FROM azteca.request WHERE requestid = @r"));
                // reOpen switches the same SqlConn to the MainConn settings.
                conn.reOpen("MainConn");
                stmt.Add("@r", id);
                // This query finds the seeded row, so @r holds the new id and not the 1 added
                // before the failed call.
                Assert.True(stmt.DoSQL("SELECT problocation FROM azteca.request WHERE requestid = @r"));
                Assert.Equal("Main St", stmt.fetch("problocation"));
            }
        }

        [Fact]
        public void SysdateMinusDaysIsADateBeforeNow()
        {
            int recent = Stands.AddRequest(1001, 3, "recent");
            Stands.AddRequest(1001, 200, "old");
            using (SqlStmt stmt = new SqlStmt("MainConn"))
            {
                // "sysdate - 120" means 120 days back, so only the row 3 days old qualifies and
                // the one 200 days old does not.
                Assert.True(stmt.DoSQL("SELECT requestid FROM azteca.request WHERE datetimeinit > sysdate - 120"));
                Assert.Equal(recent, stmt.ifetch("requestid"));
                Assert.False(stmt.dbSkip());
            }
        }

        [Fact]
        public void GetDetailsRendersARowAgainstItsForm()
        {
            customForms.DefForm = customForms.GetJsonLayoutFile(System.IO.Path.Combine(MessLog.ApplicationPath(), "formsLayout.pjson"));
            using (SqlStmt stmt = new SqlStmt("MainConn"))
            {
                // The query builds a single row from literals. This gives GetDetails column values
                // without needing a table.
                Assert.True(stmt.DoSQL("SELECT 40 AS length, 7 AS depth, 12 AS opt, 'Deep one' AS notes FROM dual"));
                string text;
                customForms.form f = customForms.GetDetails(stmt, 1, false, out text, true);
                Assert.Equal("Pothole", f.name);
                // Each field is written as a label and its value, separated by '|'. The opt value
                // 12 appears as the form's labels ("Gravel" and "YES"), and notes gets its heading
                // and text as separate entries.
                Assert.Equal("Length:  40|Depth:  7|Surface:  Gravel|Lane blocked  YES|Notes|Deep one|", text);
            }
        }
    }
}
