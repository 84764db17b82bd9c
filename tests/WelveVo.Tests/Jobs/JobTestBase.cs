using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using WelveVo.Device;
using WelveVo.Server;
using WelveVo.Tests.Server;
using Xamarin.Essentials;
using Xunit;

namespace WelveVo.Tests.Jobs
{
    /// <summary>
    /// The jobs as a user runs them: the app's own screens on the device host, against the server
    /// stand-in, on the test data folder. Past the log-in (whose licence answer stays in force) a job
    /// begins from the session a log-in would have written.
    /// </summary>
    [Collection("App")]
    public abstract class JobTestBase : IClassFixture<ServerFixture>
    {
        protected readonly ServerFixture server;

        protected JobTestBase(ServerFixture server)
        {
            this.server = server;
            _ = TestEnvironment.DataFolder;
            Config.IS_OFFLINE = false;
            Preferences.Clear();
        }

        protected Phone Boot(bool withServer = true)
        {
            if (withServer)
            {
                Preferences.Set("ServerUrl", server.HostPort);
                Preferences.Set("IsSSL", Config.HTTP);
            }
            Environment.SetEnvironmentVariable(Phone.TiledBasemapSetting, "http://" + server.HostPort + "/arcgis/rest/services");
            return new Phone(TestEnvironment.DataFolder);
        }

        /// <summary>The session a log-in would have stored, as jdoe in Lakeside Water.</summary>
        protected Phone BootBehindLogIn(params string[] extraPreferences)
        {
            var phone = Boot();
            foreach (var line in new[] { "pref Token test-session", "pref Username jdoe", "pref IsAuthenticated:bool true", "pref DomainCached:bool true",
                "pref DomainID:int 1", "pref DomainName Lakeside Water", "pref CompanyCode LAKESIDE" }.Concat(extraPreferences))
                phone.Execute(line);
            return phone;
        }

        /// <summary>The screen line of a view (by id) or of a marker such as "row 0:".</summary>
        protected static string Line(string screen, string id) =>
            screen.Split('\n').FirstOrDefault(l => l.TrimStart().StartsWith(id + " ")) ?? throw new Xunit.Sdk.XunitException(id + " not on screen:\n" + screen);

        /// <summary>How many rows a list shows.</summary>
        protected static int Rows(string screen, string listId)
        {
            var lines = screen.Split('\n').ToList();
            var at = lines.FindIndex(l => l.TrimStart().StartsWith(listId + " "));
            return at < 0 ? 0 : lines.Skip(at + 1).TakeWhile(l => l.StartsWith("    row ")).Count();
        }
    }
}
