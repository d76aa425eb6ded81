/*
 * Tests WebService.Token's login. Each test starts from a cleared database and log and an empty
 * held token, so the first Token read logs in. That login writes its request path to the test log
 * and keeps a 32-character token together with an expiry that later reads check.
 */
using System;
using Xunit;

namespace CityWorksService.Tests
{
    /// <summary>Job 2: WebService.Token against the Cityworks stand-in.</summary>
    public class LoginTests : IDisposable
    {
        public LoginTests()
        {
            Stands.Config["NewCityWorks"] = false;
            Stands.ClearDatabase();
            Stands.ClearLog();
            // Token writes its requests and errors through messLog, so pointing it at Stands.Log
            // lets LogText() check them.
            WebService.messLog = Stands.Log;
            // An empty token with a MinValue expiry makes the next Token read log in.
            Stands.SetToken(string.Empty, DateTime.MinValue);
        }

        public void Dispose()
        {
            Stands.Config["NewCityWorks"] = false;
            // This restores the password that ClearDatabase seeds for PATROLSERVICE, so a later
            // test that changed the setting cannot break logins in the next one.
            Stands.Config["cityWorksPassword"] = "patrol-pass";
            Stands.SetToken(string.Empty, DateTime.MinValue);
        }

        [Fact]
        public void LogsInWithTheOlderAndTheNewerApi()
        {
            string older = WebService.Token;
            Assert.Equal(32, older.Length);
            Assert.Contains("/cw/Services/Authentication/Authenticate", Stands.LogText());

            // The token is cleared again so the NewCityWorks switch takes effect; a held token
            // would be returned unchanged.
            Stands.SetToken(string.Empty, DateTime.MinValue);
            Stands.Config["NewCityWorks"] = true;
            string newer = WebService.Token;
            Assert.Equal(32, newer.Length);
            Assert.NotEqual(older, newer);
            Assert.Contains("/cw/Services/General/Authentication/Authenticate", Stands.LogText());
        }

        [Fact]
        public void LogsInAgainOnlyWhenUnderTwelveHoursRemain()
        {
            // With 13 hours left the held token is kept; with 11 left Token logs in again, and the
            // third read reuses the renewed token.
            Stands.SetToken("held", DateTime.UtcNow.AddHours(13));
            Assert.Equal("held", WebService.Token);
            Stands.SetToken("held", DateTime.UtcNow.AddHours(11));
            string renewed = WebService.Token;
            Assert.NotEqual("held", renewed);
            Assert.Equal(renewed, WebService.Token);
        }

        [Fact]
        public void PasswordIsSentAsGivenAndAWrongOneRefused()
        {
            // The characters &, + and # would change a form or URL value if sent unencoded, so a
            // successful login shows the password reaches the server intact.
            Stands.Sql("UPDATE azteca.employee SET password = @p WHERE loginname = 'PATROLSERVICE'", "@p", "p&ss+word#1");
            Stands.Config["cityWorksPassword"] = "p&ss+word#1";
            Assert.Equal(32, WebService.Token.Length);

            Stands.SetToken(string.Empty, DateTime.MinValue);
            Stands.Config["cityWorksPassword"] = "wrong";
            // A refused login yields an empty token and logs the server's status and message.
            Assert.Equal(string.Empty, WebService.Token);
            Assert.Contains("Token err status: 1 Mess: Invalid login name or password", Stands.LogText());
        }
    }
}
