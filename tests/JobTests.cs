/*
 * Every test starts from a reset state: NewCityWorks is off, the database and log are cleared and
 * the portal state is empty. Each test then seeds Cityworks rows through Stands.AddRequest or
 * Stands.Sql and portal data through SetPortal, makes one or two passes of Run, and checks
 * database rows through Db and the portal's JSON through Portal and Held. xUnit creates a new
 * instance for each test, so the constructor and Dispose run around every test, and Dispose resets
 * the NewCityWorks flag and the token that some tests change. One test instead launches the built
 * service under mono-service and checks its log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NorleRio;
using Xunit;

namespace CityWorksService.Tests
{
    /// <summary>
    /// The service's jobs, each through WorkProc as svcCityWorks runs it (RetrieveYardUsers, then
    /// DoWork), with the stand-ins seeded and the effects read back from them.
    /// </summary>
    public class JobTests : IDisposable
    {
        private const string Files = "/tmp/cityworks-stub/attachments";
        private readonly WorkProc worker;

        public JobTests()
        {
            Stands.Config["NewCityWorks"] = false;
            Stands.ClearDatabase();
            Stands.ClearLog();
            Stands.SetPortal(new { });
            worker = new WorkProc();
        }

        public void Dispose()
        {
            Stands.Config["NewCityWorks"] = false;
            Stands.SetToken(string.Empty, DateTime.MinValue);
        }

        private void Run()
        {
            worker.RetrieveYardUsers(Stands.Log);
            worker.DoWork(Stands.Log);
        }

        private static string Db(string sql, params object[] nameValues)
        {
            return Stands.Scalar(sql, nameValues);
        }

        private static JObject Held(int requestId)
        {
            // SingleOrDefault gives null when the portal holds no request with this id and throws
            // if two requests share it.
            return Stands.Portal()["requests"].Cast<JObject>().SingleOrDefault(r => (int)r["RequestId"] == requestId);
        }

        private static object Deficiency(int defId, string district, double lat, bool finished)
        {
            // A zero latitude also zeroes Lon, which gives the all-zero position that
            // CheckedInputsAreHandled relies on. A finished deficiency carries work order "9100",
            // which later tests expect to be linked. The CRLF in Details shows up as "|" in the
            // stored comment.
            return new { DefId = defId, DefType = 1, ProblemSid = 1001, ProbLocation = "Hwy 7 at Main St", Lat = lat, Lon = lat == 0 ? 0 : -79.4421,
                Details = "Length:  40\r\nDepth:  7", District = district, Finished = finished, WorkOrderId = finished ? "9100" : null };
        }

        [Fact]
        public void ServiceStartsTicksAndStops()
        {
            string bin = MessLog.ApplicationPath();
            string log = Path.Combine(bin, "log", "CityWorksService.log");
            File.Delete(log);
            string lockFile = Path.Combine(Path.GetTempPath(), "cityworks-test.lock");
            File.Delete(lockFile);
            // The service runs in the foreground, with a lock file in the temp folder and the
            // output folder as its working directory.
            Process svc = Process.Start(new ProcessStartInfo("mono-service", string.Format("--no-daemon -l:{0} -d:{1} CityWorksService.exe", lockFile, bin)) { UseShellExecute = false });
            // Polls at most 100 times at 200 ms, about 20 s in all, and stops early once the
            // awaited line appears; if it never appears, the test continues and the asserts below
            // fail.
            for (int i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).Contains("User Key SE Value 11")); i++)
                System.Threading.Thread.Sleep(200);
            // SIGTERM makes mono-service stop the service; the process then has 10 s to exit.
            Process.Start("kill", "-TERM " + svc.Id).WaitForExit();
            Assert.True(svc.WaitForExit(10000));

            string text = File.ReadAllText(log);
            Assert.Contains("Starting CityWorks Service", text);
            Assert.Contains("User Key SE Value 11", text);
            // EndsWith requires the stop message to be the last line written to the log.
            Assert.EndsWith("CityWorks Service Stopped" + Environment.NewLine, text);
        }

        [Fact]
        public void YardSupervisorBecomesSubmitTo()
        {
            Stands.SetPortal(new { deficiencies = new[] { Deficiency(7001, "SW", 44.2312, false) } });
            Run();
            // The request created for the SW deficiency must take employee "12", from the yard
            // users that RetrieveYardUsers loaded, as submitto.
            Assert.Equal("12", Db("SELECT submitto FROM azteca.request WHERE district = 'SW'"));
        }

        [Fact]
        public void ImageIsAttachedToItsRequest()
        {
            int sr = Stands.AddRequest(1001, 3, "Main St");
            // plain.png carries no property items at all.
            Stands.SetPortal(new { images = new[] { new { Id = 31, RequestId = sr, File = "pothole.png", Lat = 44.2312, Lon = -79.4421 },
                new { Id = 32, RequestId = sr, File = "plain.png", Lat = 44.2312, Lon = -79.4421 } } });
            Run();

            // The expected names are "D:/<request>/image<Id>.jpg", ordered by GROUP_CONCAT; for
            // request 5 this is "D:/5/image31.jpg,D:/5/image32.jpg".
            Assert.Equal("D:/" + sr + "/image31.jpg,D:/" + sr + "/image32.jpg",
                Db("SELECT GROUP_CONCAT(attachment ORDER BY attachment) FROM azteca.requestattachment WHERE requestid = @r AND attachedby = 'PATROLSERVICE'", "@r", sr));
            byte[] jpeg = File.ReadAllBytes(Path.Combine(Files, sr.ToString(), "image31.jpg"));
            // FF D8 is the JPEG start-of-image marker, so the stored file must be a JPEG even
            // though the portal sent "pothole.png".
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
            Assert.True((bool)Stands.Portal()["images"][0]["Done"]);
            // No copy may be left behind in the program's images folder.
            Assert.False(File.Exists(MessLog.ApplicationPath() + "images\\image31.jpg"));
        }

        [Fact]
        public void OpenRequestsGoToThePortalAndGoneOnesClose()
        {
            // Only this request should reach the portal; the next three differ by form (1003), by
            // the second argument (200, labelled too old) and by CLOSED status.
            int open = Stands.AddRequest(1001, 3, "Main St");
            Stands.AddRequest(1003, 3, "not on a shown form");
            Stands.AddRequest(1001, 200, "too old");
            Stands.Sql("UPDATE azteca.request SET status = 'CLOSED' WHERE requestid = @r", "@r", Stands.AddRequest(1002, 3, "closed"));
            Stands.Sql("INSERT INTO cwrca.cw_rca (requestid, rcaid) VALUES (@r, '7001')", "@r", open);
            Directory.CreateDirectory(Path.Combine(Files, open.ToString()));
            File.WriteAllText(Path.Combine(Files, open.ToString(), "site#1.jpg"), "photo bytes");
            Stands.Sql("INSERT INTO azteca.requestattachment (requestid, attachedby, attachment, comments, datetimeattached) VALUES (@r, 'JSMITH', @a, 'from the desk', SYSDATE)",
                "@r", open, "@a", "D:/" + open + "/site#1.jpg");
            // The portal already holds 999999, which has no Cityworks request; it must be kept but
            // marked Closed, and the new request is appended after it.
            Stands.SetPortal(new { requests = new[] { new { RequestId = 999999, Closed = false } } });
            Run();

            JObject portal = Stands.Portal();
            Assert.Equal(new[] { 999999, open }, portal["requests"].Select(r => (int)r["RequestId"]));
            Assert.True((bool)Held(999999)["Closed"]);
            Assert.Equal("7001", (string)Held(open)["OtherSystemId"]);
            // 612345.5 is the X that AddRequest seeds, copied into SRX.
            Assert.Equal(612345.5m, (decimal)Held(open)["SRX"]);

            // The "#" in the file name "site#1.jpg" is expected to be removed from the object key;
            // for request 5 the key is "public/CUST/5/site1.jpg".
            string key = "public/CUST/" + open + "/site1.jpg";
            // The upload is read back from the object store with the configured keys to compare
            // its bytes.
            Assert.Equal("photo bytes", System.Text.Encoding.ASCII.GetString(new myObjectStore(Stands.Config.amzAccessKey, Stands.Config.amzSecretKey, Stands.Config.amzUrl).getObject(Stands.Config.amzBucket, key, 60000)));
            Assert.Contains(key, (string)portal["attachments"].Single()["URL"]);
        }

        [Fact]
        public void NewerApiSearchesOpenRequests()
        {
            Stands.Config["NewCityWorks"] = true;
            int open = Stands.AddRequest(1002, 3, "Bay Rd");
            Stands.AddRequest(1003, 3, "not on a shown form");
            Run();
            Assert.Equal(open, (int)Stands.Portal()["requests"].Single()["RequestId"]);
        }

        [Fact]
        public void ChangedCommentsGoToThePortal()
        {
            int sr = Stands.AddRequest(1001, 3, "Main St");
            // The accented letter checks that text survives the round trip; the CRLF inside
            // comment 2 and the boundary between comments both become "|", in seqid order.
            Stands.Sql("INSERT INTO azteca.requestcomment (requestid, seqid, comments) VALUES (@r, 1, 'Signalé'), (@r, 2, @c)", "@r", sr, "@c", "Called back\r\nno answer");
            Run();
            Assert.Equal("Signalé|Called back|no answer", (string)Held(sr)["Comment"]);

            Stands.Config["NewCityWorks"] = true;
            Stands.Sql("INSERT INTO azteca.servicerequestcomment (requestid, comments, authorsid, datecreated) VALUES (@r, 'Checked', 10, @d), (@r, 'By Ann: earlier', 11, @d)",
                "@r", sr, "@d", new DateTime(2026, 12, 1, 9, 15, 0));
            Run();
            // Under the newer API the expected text starts with a "By <author>: <date>" header for
            // the sid 10 comment dated 2026-12-01 09:15, then each text joined by "|"; the text
            // already starting "By Ann:" gets no header of its own.
            Assert.Equal("By Sam PATROLSERVICE: 2026-12-01 09:15|Checked|By Ann: earlier", (string)Held(sr)["Comment"]);
        }

        [Fact]
        public void ChangedLocationsGoToThePortal()
        {
            int sr = Stands.AddRequest(1001, 3, "Main St");
            // The portal starts with the stale values 1, 2 and "old", which the run must replace
            // with the Cityworks values.
            Stands.SetPortal(new { requests = new[] { new { RequestId = sr, SRX = 1m, SRY = 2m, ProbLocation = "old" } } });
            Run();
            JObject held = Held(sr);
            Assert.Equal(612345.5m, (decimal)held["SRX"]);
            Assert.Equal(4812345.25m, (decimal)held["SRY"]);
            Assert.Equal("Main St", (string)held["ProbLocation"]);
        }

        [Fact]
        public void DeficiencyBecomesARequestLinkedToItsWorkOrder()
        {
            Stands.SetPortal(new { deficiencies = new[] { Deficiency(7002, "SE", 44.2312, true) } });
            Run();

            string sr = Db("SELECT requestid FROM azteca.request");
            // srx 624417.636849 is the X the service derives from Lat 44.2312 and Lon -79.4421,
            // stored with six decimals; submitto stays empty for district SE, unlike SW.
            Assert.Equal("SE|624417.636849|Hwy 7 at Main St|Hwy 7 at Main St|Patrol|",
                Db("SELECT CONCAT(district, '|', srx, '|', problocation, '|', probaddress, '|', resolution, '|', COALESCE(submitto, '')) FROM azteca.request"));
            Assert.Equal("7002", Db("SELECT rcaid FROM cwrca.cw_rca WHERE requestid = @r", "@r", sr));
            Assert.Equal("9100", Db("SELECT workorderid FROM azteca.requestworkorder WHERE requestid = @r", "@r", sr));
            Assert.Equal("Length:  40|Depth:  7", Db("SELECT comments FROM azteca.requestcomment WHERE requestid = @r", "@r", sr));
            Assert.Equal("7002", (string)Held(int.Parse(sr))["OtherSystemId"]);
            Assert.Equal(int.Parse(sr), (int)Stands.Portal()["deficiencies"][0]["RequestId"]);
        }

        [Fact]
        public void NewerApiLinksAndCommentsThroughTheApi()
        {
            Stands.Config["NewCityWorks"] = true;
            // Work order 9100 is seeded so that the newer API can link the new request to it.
            Stands.Sql("INSERT INTO azteca.workorder (workordersid, workorderid, wotemplateid) VALUES (9100, '9100', '1944')");
            Stands.SetPortal(new { deficiencies = new[] { Deficiency(7003, "SE", 44.2312, true) } });
            Run();

            string sr = Db("SELECT requestid FROM azteca.request");
            // The activitylink row must join the new request to work order sid 9100.
            Assert.Equal("3 9100 4 2", Db("SELECT CONCAT_WS(' ', sourcetype, destsid, desttype, linktype) FROM azteca.activitylink WHERE sourcesid = @r", "@r", sr));
            Assert.Equal("Length:  40|Depth:  7 by 10", Db("SELECT CONCAT(comments, ' by ', authorsid) FROM azteca.servicerequestcomment WHERE requestid = @r", "@r", sr));
            Assert.Equal("Patrol", Db("SELECT resolution FROM azteca.request"));
        }

        [Fact]
        public void WorkOrderRequestFindsOrCreatesTheDaysWorkOrder()
        {
            // The expected work order uses template 1944, category "RoadsSE" for district SE and
            // today's start date; the second pass with the same request must reuse it, so the
            // count stays 1 with the same id.
            object wanted = new { woRequests = new[] { new { ProjStartDate = DateTime.Today, WOType = 1, District = "SE" } } };
            Stands.SetPortal(wanted);
            Run();

            Assert.Equal("1944 SE RoadsSE " + DateTime.Today.ToString("yyyy-MM-dd"),
                Db("SELECT CONCAT_WS(' ', wotemplateid, district, wocategory, DATE_FORMAT(actualstartdate, '%Y-%m-%d')) FROM azteca.workorder"));
            string wo = Db("SELECT workorderid FROM azteca.workorder");
            Assert.Equal(wo, (string)Stands.Portal()["workOrders"].Single()["WorkOrderId"]);
            Assert.Empty(Stands.Portal()["woRequests"]);

            Stands.SetPortal(wanted);
            Run();
            Assert.Equal("1", Db("SELECT COUNT(*) FROM azteca.workorder"));
            Assert.Equal(wo, (string)Stands.Portal()["workOrders"].Single()["WorkOrderId"]);
        }

        [Fact]
        public void PortalCommentsAreAddedToCityworks()
        {
            int sr = Stands.AddRequest(1001, 3, "Main St");
            Stands.SetPortal(new { comments = new[] { new { RequestId = sr, Comments = "Filled|Rolled" } } });
            Run();
            // A "|" in a portal comment becomes CRLF in Cityworks, the reverse of
            // ChangedCommentsGoToThePortal, and the portal's comment queue is emptied afterwards.
            Assert.Equal("Filled\r\nRolled", Db("SELECT comments FROM azteca.requestcomment WHERE requestid = @r", "@r", sr));
            Assert.Empty(Stands.Portal()["comments"]);

            Stands.Config["NewCityWorks"] = true;
            Stands.SetPortal(new { comments = new[] { new { RequestId = sr, Comments = "Swept" } } });
            Run();
            Assert.Equal("Swept", Db("SELECT comments FROM azteca.servicerequestcomment WHERE requestid = @r", "@r", sr));
        }

        [Fact]
        public void PortalLocationEditsAreWrittenBack()
        {
            int sr = Stands.AddRequest(1001, 3, "Main St");
            Stands.SetPortal(new { requests = new[] { new { RequestId = sr, SRX = 612345.5m, SRY = 4812345.25m, ProbLocation = "Main St",
                Edit = new { X = 612400.5m, Y = 4812400.25m, ProbLocation = "Main St at 2nd" } } } });
            Run();
            // The edited location is written to both problocation and probaddress; srx and sry
            // show six decimals, and the portal's Edit is then removed.
            Assert.Equal("612400.500000 4812400.250000 Main St at 2nd Main St at 2nd",
                Db("SELECT CONCAT_WS(' ', srx, sry, problocation, probaddress) FROM azteca.request"));
            Assert.Null(Held(sr)["Edit"]);
        }

        [Fact]
        public void RequestsPatrolAskedToCloseAreClosed()
        {
            int sr = Stands.AddRequest(1001, 3, "Main St");
            int linked = Stands.AddRequest(1001, 3, "Side Rd");
            Stands.Sql("INSERT INTO azteca.requestworkorder (requestid, workorderid) VALUES (@r, '9000')", "@r", linked);
            // The first request has no work order, so it gets 9100; the second already has 9000
            // and must keep only that. Both are closed with resolution Patrol.
            Stands.SetPortal(new { requests = new[] { new { RequestId = sr }, new { RequestId = linked } },
                closeRequests = new[] { new { RequestId = sr, WorkOrderId = "9100" }, new { RequestId = linked, WorkOrderId = "9100" } } });
            Run();

            Assert.Equal("2", Db("SELECT COUNT(*) FROM azteca.request WHERE status = 'CLOSED' AND resolution = 'Patrol'"));
            Assert.Equal("9100", Db("SELECT workorderid FROM azteca.requestworkorder WHERE requestid = @r", "@r", sr));
            Assert.Equal("9000", Db("SELECT GROUP_CONCAT(workorderid) FROM azteca.requestworkorder WHERE requestid = @r", "@r", linked));
            Assert.True((bool)Held(sr)["Closed"]);
            Assert.Empty(Stands.Portal()["closeRequests"]);
        }

        [Fact]
        public void CheckedInputsAreHandled()
        {
            // A zero position, an unknown district "XX" and a work order request with a blank
            // district must each be handled without a failure.
            Stands.SetPortal(new { deficiencies = new[] { Deficiency(7004, "XX", 0, false) },
                woRequests = new[] { new { ProjStartDate = DateTime.Today, WOType = 1, District = "" } } });
            Run();
            // A zero position is stored as -9999 for both coordinates, and no submitto is set for
            // district XX.
            Assert.Equal("-9999.000000 -9999.000000 none", Db("SELECT CONCAT_WS(' ', srx, sry, COALESCE(submitto, 'none')) FROM azteca.request"));
            Assert.Contains("CheckForRequests() District is blank!", Stands.LogText());
            Assert.Equal("0", Db("SELECT COUNT(*) FROM azteca.workorder"));
        }

        [Fact]
        public void FailedStatusesStopTheJob()
        {
            // The failures entry makes api/SRCreate answer with "portal down"; the deficiency must
            // keep no RequestId.
            Stands.SetPortal(new { deficiencies = new[] { Deficiency(7005, "SE", 44.2312, false) }, failures = new JObject { ["api/SRCreate"] = "portal down" } });
            Run();
            Assert.Contains("CheckForDeficienies() api/SRCreate Status: 1 Mess: portal down", Stands.LogText());
            Assert.Null(Stands.Portal()["deficiencies"][0]["RequestId"]);

            Stands.ClearDatabase();
            // A forged token with a future expiry is rejected by Cityworks with status 2, so no
            // request is created.
            Stands.SetToken("forged", DateTime.UtcNow.AddDays(1));
            Run();
            Assert.Contains("ServiceRequest/create Status: 2 Mess: Invalid or expired token", Stands.LogText());
            Assert.Equal("0", Db("SELECT COUNT(*) FROM azteca.request"));
        }
    }
}
