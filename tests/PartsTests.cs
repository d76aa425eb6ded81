/*
 * Tests library parts that run without a server. These are SqlHelper's statement text, UTM and
 * EXIF GPS conversions, form layouts loaded from JSON, CSV export, the file and folder wrappers,
 * and WebService.BuildJSON. Each test builds its own inputs. Only the culture switch and the
 * static customForms.DefForm and WebService.messLog change shared state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using DataAPI.Models;
using NorleRio;
using Xunit;

namespace CityWorksService.Tests
{
    /// <summary>The library parts that need no server.</summary>
    public class PartsTests
    {
        [Fact]
        public void SqlHelperBuildsOracleStatements()
        {
            SqlHelper h = new SqlHelper(SqlHelper.dbType.Oracle);
            h.Add("RequestId", 5);
            h.Add("Name", "O'Hara");
            h.Add("Closed", new DateTime(2026, 3, 4, 5, 6, 7));
            h.Add("Resolution", (string)null);
            // Column names are lowercased and strings are quoted with embedded quotes doubled
            // ("O'Hara" becomes 'O''Hara'). DateTime values go through to_date, and a null string
            // becomes the bare word null.
            Assert.Equal("INSERT INTO t (requestid,name,closed,resolution) VALUES (5,'O''Hara',to_date('2026-03-04 05:06:07','YYYY-MM-DD HH24:MI:SS'),null)", h.BuildInsert("INSERT INTO t"));
            Assert.Equal("UPDATE t SET requestid=5,name='O''Hara',closed=to_date('2026-03-04 05:06:07','YYYY-MM-DD HH24:MI:SS'),resolution=null WHERE x=1", h.BuildUpdate("UPDATE t", "WHERE x=1"));

            SqlHelper w = new SqlHelper(SqlHelper.dbType.Oracle);
            // The true flag quotes list members, while the int list is written unquoted. The
            // string "null" with false becomes "is null", and SetCompare takes the value Add
            // returns to switch that column's operator from = to >.
            w.Add("status", new List<string> { "OPEN", "IP" }, true);
            w.Add("problemsid", new List<int> { 1001, 1002 });
            w.Add("resolution", "null", false);
            w.SetCompare(w.Add("requestid", 10), ">");
            Assert.Equal("SELECT * FROM r WHERE status in ('OPEN','IP') and problemsid in (1001,1002) and resolution is null and requestid>10",
                w.BuildWhere("SELECT * FROM r WHERE"));
            w.Remove("resolution");
            // Removing a column drops its condition, and with no prefix BuildWhere returns only
            // the conditions joined by "and".
            Assert.Equal("status in ('OPEN','IP') and problemsid in (1001,1002) and requestid>10", w.BuildWhere());

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German formatting writes 1.75 as "1,75", so the expected "1.75" proves amounts are
            // written with a period whatever the thread culture is.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                SqlHelper a = new SqlHelper(SqlHelper.dbType.Oracle);
                a.Add("srx", 1.5);
                a.AddAmount("srx", 0.25);
                a.Add("qty", (string)null);
                // AddAmount adds to the stored value: 1.5 + 0.25 = 1.75. On a null column it
                // starts from zero, so qty becomes 2.
                a.AddAmount("qty", 2);
                Assert.Equal("INSERT INTO t (srx,qty) VALUES (1.75,2)", a.BuildInsert("INSERT INTO t"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void UtmGoesBothWays()
        {
            double northing, easting, lat, lon;
            string zone;
            utm.FromLatLong(44.2312, -79.4421, out northing, out easting, out zone);
            // The zone number is floor((lon + 180) / 6) + 1, so (−79.4421 + 180) / 6 = 16.76 gives
            // 17. The letter T is the latitude band for 40° to 48° north.
            Assert.Equal("17T", zone);
            Assert.InRange(easting, 624000, 625000);
            Assert.InRange(northing, 4898000, 4899000);
            utm.ToLatLong(easting, northing, zone, out lat, out lon);
            Assert.Equal(44.2312, lat, 2);
            Assert.Equal(-79.4421, lon, 2);

            utm.FromLatLong(-33.86, 151.21, out northing, out easting, out zone);
            // Here (151.21 + 180) / 6 = 55.2 gives zone 56, and H is the band for 40° to 32°
            // south.
            Assert.Equal("56H", zone);
            utm.ToLatLong(easting, northing, zone, out lat, out lon);
            Assert.Equal(-33.86, lat, 2);
        }

        [Fact]
        public void GpsRationalHoldsDegreesMinutesSecondsAsExifBytes()
        {
            GPSRational g = new GPSRational(-79.4421);
            // Each value is a numerator and a denominator as 32-bit ints: 79.4421 is 79°, 0.4421 ×
            // 60 = 26.53 gives 26′, and 0.526 × 60 = 31.6 gives 32″. The sign is not kept.
            int[] expected = { 79, 1, 26, 1, 32, 1 };
            for (int i = 0; i < 6; i++)
                Assert.Equal(expected[i], BitConverter.ToInt32(g.bytes, i * 4));
            GPSRational back = new GPSRational(g.bytes);
            Assert.Equal(26d, back._minutes.ToDouble());
            Assert.Equal(32d, back._seconds.ToDouble());
        }

        [Fact]
        public void FormsLoadAndAreFound()
        {
            customForms.DefForm = customForms.GetJsonLayoutFile(Path.Combine(MessLog.ApplicationPath(), "formsLayout.pjson"));
            Assert.Null(customForms.DefForm.errorMsg);
            Assert.Equal("Sign damage", customForms.FindFormByProblemSID(1002).name);
            Assert.Equal(1001, customForms.FindFormByDeficiencyId(1).problemSid);
            // An unknown problem SID gives null rather than an exception.
            Assert.Null(customForms.FindFormByProblemSID(4242));

            customForms.aForm missing = customForms.GetJsonLayoutFile(Path.Combine(MessLog.ApplicationPath(), "nosuch.pjson"));
            Assert.Null(missing.forms);
            // A missing file gives a form with null forms and an errorMsg naming the file.
            Assert.Contains("nosuch.pjson", missing.errorMsg);
        }

        [Fact]
        public void ExportCsvWritesHeadingAndRows()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("Note");
            dt.Rows.Add(1, "one");
            dt.Rows.Add(2, DBNull.Value);
            dt.Rows.Add(3, "Smith, \"Bo\"");
            string dir = Path.Combine(Path.GetTempPath(), "export" + Guid.NewGuid().ToString("N"));
            // ExportCSV returns only the file name, not the full path.
            string fn = Export.ExportCSV(dt, dir);
            Assert.EndsWith(".csv", fn);
            // The folder and the name are joined with backslashes, as on Windows.
            Assert.Equal("Id,Note\n1,one\n2,\n3,\"Smith, \"\"Bo\"\"\"\n", File.ReadAllText(dir + "\\\\" + fn).Replace("\r", ""));
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), Path.ChangeExtension(fn, ".tmp"))));
            // An export to a folder that does not exist returns an empty string instead of
            // throwing.
            Assert.Equal(string.Empty, Export.ExportCSV(dt, Path.Combine(dir, "missing", "folder")));
        }

        [Fact]
        public void FilesAndFoldersSwallowTheirErrors()
        {
            string dir = Path.Combine(Path.GetTempPath(), "files" + Guid.NewGuid().ToString("N"));
            Assert.NotNull(myDirectory.Create(dir));
            string a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.txt");
            myFile.WriteAllText(a, "first", System.Text.Encoding.UTF8);
            Assert.True(myFile.Copy(a, b));
            // Copy returns false when the source is missing.
            Assert.False(myFile.Copy(Path.Combine(dir, "none.txt"), b));
            Assert.Equal(2, myDirectory.GetFiles(dir, "*.txt").Length);

            myFile.WriteAllText(a, "second", System.Text.Encoding.UTF8);
            // Move returns the target path and, with these flags, replaces the existing b.
            Assert.Equal(b, myFile.Move(a, b, false, true));
            Assert.False(myFile.Exists(a));
            Assert.Equal("second", File.ReadAllText(b));

            string bare = "backup" + Guid.NewGuid().ToString("N");
            File.WriteAllText(bare + ".txt", "kept");
            // BackUp copies the file to the name with "_1" added, and the original stays in place.
            Assert.Equal(bare + "_1.txt", myFile.BackUp(bare + ".txt"));
            Assert.Equal("kept", File.ReadAllText(bare + "_1.txt"));
            File.Delete(bare + ".txt");
            File.Delete(bare + "_1.txt");

            myDirectory.Delete(dir);
            // Deleting a folder that still holds b.txt fails without an exception, so the folder
            // remains.
            Assert.True(myDirectory.Exists(dir));
            myFile.Delete(b);
            myDirectory.Delete(dir);
            Assert.False(myDirectory.Exists(dir));
            // GetFiles on a folder that is gone returns an empty array.
            Assert.Empty(myDirectory.GetFiles(dir));
        }

        [Fact]
        public void BuildJsonWritesEachType()
        {
            // Setting messLog lets the unknown-type message checked below be read back from the
            // test log.
            WebService.messLog = Stands.Log;
            string json = WebService.BuildJSON(new List<NameValue>
            {
                new NameValue("Location", "12 \"King\" St"),
                new NameValue("RequestId", 5010),
                new NameValue("X", 612.5d),
                new NameValue("Sid", 9001L),
                new NameValue("SRX", 1.25m),
                new NameValue("ProjStartDate", new DateTime(2026, 12, 1, 8, 30, 0))
            });
            // Embedded quotes are escaped, and numbers are written bare. The DateTime is written
            // in ISO form without a zone.
            Assert.Equal("{\"Location\":\"12 \\\"King\\\" St\",\"RequestId\":5010,\"X\":612.5,\"Sid\":9001,\"SRX\":1.25,\"ProjStartDate\":\"2026-12-01T08:30:00\"}", json);

            Assert.Equal("{\"A\":1,\"B\":}", WebService.BuildJSON(new[] { new NameValue("A", 1), new NameValue("B", 1.5m) }));
            Assert.Contains("BuildJSON() unknown type: System.Decimal", Stands.LogText());
        }
    }
}
