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
    /// The start, account and dashboard jobs as a user runs them: the app's own screens on the device
    /// host, against the server stand-in, on the test data folder. Past the log-in (whose licence
    /// answer stays in force) a job begins from the session a log-in would have written.
    /// </summary>
    /// <summary>The start, account and dashboard jobs.</summary>
    public class AccountJobTests : JobTestBase
    {
        public AccountJobTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public void SettingTheServerShowsTheLoginButton()
        {
            // With no server configured, the login screen has no btnLogin until a server URL is
            // saved.
            using var phone = Boot(withServer: false);
            Assert.DoesNotContain("btnLogin", phone.Screen());

            phone.Execute("tap btnSetting");
            phone.Execute("type edtServerUrl " + server.HostPort);
            var login = phone.Execute("tap btnSaveServer");

            Assert.StartsWith("== LoginActivity", login);
            Assert.Contains("btnLogin", login);
            Assert.Equal(server.HostPort, Preferences.Get("ServerUrl", string.Empty));
            Assert.Equal("http://", Preferences.Get("IsSSL", string.Empty));
        }

        [Fact]
        public void LogInStopsAtTheLicenceAnswer()
        {
            using var phone = Boot();
            // The first tap, with nothing typed, ends in a dialog that has to be dismissed before
            // typing.
            Assert.Contains("-- dialog", phone.Execute("tap btnLogin"));
            phone.Execute("dialog OK");

            phone.Execute("type edtUsername jdoe");
            phone.Execute("type edtPassword wrong");
            Assert.Contains("Incorrect Username or Password.", phone.Execute("tap btnLogin"));
            phone.Execute("dialog OK");

            // The right password from the seed passes the credential check but meets the licence
            // answer, so the app stays on LoginActivity and IsAuthenticated stays false.
            phone.Execute("type edtPassword " + server.Store.FindUser("jdoe").Password);
            var answer = phone.Execute("tap btnLogin");
            Assert.Contains("Your License has Expired.", answer);
            Assert.StartsWith("== LoginActivity", answer);
            Assert.False(Preferences.Get("IsAuthenticated", false));
        }

        [Fact]
        public void ForgotPasswordChecksTheAnswerAndReturnsToLogin()
        {
            using var phone = Boot();
            phone.Execute("tap txtForgotPwd");
            phone.Execute("type fld_username jdoe");
            // Saving a known user name shows that user's seeded security question.
            Assert.Contains(server.Store.FindUser("jdoe").PasswordQuestion, phone.Execute("tap toolbar_save"));

            phone.Execute("type fld_answer wrong");
            Assert.Contains("Invaild Answer.", phone.Execute("tap toolbar_save"));
            phone.Execute("dialog OK");

            phone.Execute("type fld_answer " + server.Store.FindUser("jdoe").PasswordAnswer);
            Assert.Contains("-- dialog: Success", phone.Execute("tap toolbar_save"));
            Assert.StartsWith("== LoginActivity", phone.Execute("dialog OK"));
        }

        [Fact]
        public void ResetPasswordSetsTheNewPassword()
        {
            using var phone = Boot();
            var user = server.Store.FindUser("asmith");
            // The UserID preference plus the isChangepwd extra open ForgotPasswordActivity in
            // change-password mode for that user, with no log-in.
            phone.Execute("pref UserID:int " + user.UserID);
            phone.Execute("start ForgotPasswordActivity isChangepwd:bool=true");
            phone.Execute("type fld_password Renewed2026");
            phone.Execute("type fld_confirmpassword Renewed2026");

            Assert.StartsWith("== LoginActivity", phone.Execute("tap toolbar_save"));
            // The server writes the new password into the same SeedUser object, so the change
            // stays in server.Store after this test.
            Assert.Equal("Renewed2026", user.Password);
        }

        [Fact]
        public void SwitchingTheCityReloadsTheDashboard()
        {
            using var phone = BootBehindLogIn();
            // The city menu item's title names the current domain, and row 0 of the domain list it
            // opens is the other domain, whose DomainID is 2.
            Assert.Contains("menu_city_switch(Lakeside Water)", phone.Execute("start MainActivity"));

            Assert.Contains("Lakeside Parks", phone.Execute("menu menu_city_switch"));
            var dashboard = phone.Execute("row lstDomains 0");

            Assert.Contains("menu_city_switch(Lakeside Parks)", dashboard);
            Assert.Equal(2, Preferences.Get("DomainID", 0));
            // The expected counts are fetched with the token now in Preferences, so they are the
            // new domain's counts; the dashboard shows each count in quotes on its own line.
            var counts = Dashboard(Preferences.Get("Token", string.Empty));
            Assert.Contains("\"" + counts["My Work Order"]["New"] + "\"", Line(dashboard, "myWoNew"));
            Assert.Contains("\"" + counts["My Service Request"]["Active"] + "\"", Line(dashboard, "mySrActive"));
        }

        /// <summary>
        /// Fetches the dashboard counts straight from the server, bypassing the app, as a JSON
        /// object keyed by section and then by state, e.g. counts["My Work Order"]["New"]; .Result
        /// blocks until the answer arrives.
        /// </summary>
        JObject Dashboard(string token)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Add("Authorization", "bearer " + token);
            return JObject.Parse(http.GetStringAsync("http://" + server.HostPort + "/api/mobile/LookUps/Dashboard").Result);
        }

        [Fact]
        public void RemovingALoggedInUserFreesASeat()
        {
            using var phone = BootBehindLogIn("pref isMaxUser:bool true");
            var seats = phone.Execute("start LoggedInUsersActivity");
            var others = server.Store.LoggedInUsers.Where(u => u.DomainID == 1).ToList();
            // The row's user name is the first word after "row 0:".
            var rowName = Line(seats, "row 0:").Split(':', 2)[1].Trim().Split(' ')[0];
            var first = Assert.Single(others, u => u.UserName == rowName);
            // The screen lists one row per domain-1 entry in the store's LoggedInUsers.
            Assert.Equal(others.Count, seats.Split('\n').Count(l => l.TrimStart().StartsWith("row ")));

            phone.Execute("row lstLoggedInUsers 0");
            // Confirming the removal takes the user out of the store's list and returns to
            // MainActivity.
            var after = phone.Execute("dialog OK");

            Assert.DoesNotContain(server.Store.LoggedInUsers, u => u.UserID == first.UserID && u.DomainID == 1);
            Assert.StartsWith("== MainActivity", after);
        }

        [Fact]
        public void LoggingOutReturnsToLogin()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            var jdoe = server.Store.FindUser("jdoe");
            // Adding a seat for the logged-in user gives the logout something visible to remove
            // from the store.
            server.Store.LoggedInUsers.Add(new WelveVo.Models.Common.UserVM { UserID = jdoe.UserID, UserName = jdoe.UserName, DomainID = 1 });

            Assert.StartsWith("== LoginActivity", phone.Execute("menu mnulogout"));
            Assert.DoesNotContain(server.Store.LoggedInUsers, u => u.UserID == jdoe.UserID && u.DomainID == 1);
        }

        [Fact]
        public void TheStartRestoresTheCachedSession()
        {
            // These preferences are set before Boot so that the start can read them into Config.
            Preferences.Set("DomainID", 2);
            Preferences.Set("EmployeeName", "John Doe");
            Preferences.Set("isOffline", true);
            using var phone = Boot();

            Assert.Equal(2, Config.DomainID);
            Assert.Equal("John Doe", Config.CurrentEmployeeName);
            Assert.True(Config.IS_OFFLINE);
            var login = phone.Screen();
            // An offline cached session disables the user name field and hides the server settings
            // button.
            Assert.Contains("[disabled]", Line(login, "edtUsername"));
            Assert.DoesNotContain("btnSetting", login);
            // IS_OFFLINE is static, so it is reset here to keep later tests online.
            Config.IS_OFFLINE = false;
        }

        [Fact]
        public void TheBottomNavigationFollowsThePermissions()
        {
            // This edits the shared role map in place, and the finally block restores View so that
            // other tests see the seeded permission.
            var workOrder = server.Store.Roles["Administrator"]["WorkOrder"];
            workOrder["View"] = false;
            try
            {
                using var phone = BootBehindLogIn();
                var items = Line(phone.Execute("start MainActivity"), "items:");
                Assert.Contains("mnuWO(Work Orders)[disabled]", items);
                Assert.Contains("mnuSR(Service Requests) ", items);
                Assert.False(WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("WorkOrder", Config.ACTION_VIEW));
                // A module with no entry in the permission map is denied.
                Assert.False(WelveVo.Helpers.QuarevikAMPermission.IsUserAllowed("NoSuchModule", Config.ACTION_VIEW));
            }
            finally
            {
                workOrder["View"] = true;
            }
        }

        [Fact]
        public void DashboardOpensTheCountedRecordsAndShowsTheRecentOne()
        {
            using var phone = BootBehindLogIn();
            var dashboard = phone.Execute("start MainActivity");
            // Any non-empty bearer token that is not one the server made resolves to the first
            // seeded user in his first domain, so these counts match the session BootBehindLogIn
            // writes.
            var counts = Dashboard("test-session");
            Assert.Contains("\"" + counts["My Work Order"]["New"] + "\"", Line(dashboard, "myWoNew"));
            Assert.Contains("\"" + counts["My Service Request"]["New"] + "\"", Line(dashboard, "mySrNew"));

            phone.Execute("tap myWoNew");
            var detail = phone.Execute("row recyclerView_common_list 0");
            Assert.Contains("WODetailFragment", detail.Split('\n')[0]);
            // The second '|'-separated field of the list's row 0 is the opened work order's
            // number.
            var number = Line(phone.Execute("tap workOrderToolbar"), "row 0:").Split('|')[1].Trim();

            // The record just opened is the dashboard's most recent row.
            Assert.Contains("| " + number + " |", Line(phone.Execute("menu mnuDashboard"), "row 0:"));
            // The active count's list is filtered by the domain's active statuses.
            Assert.Contains("- Chip \"Open\"", phone.Execute("tap myWoActive"));

            // A server that doesn't answer ends the loading state with the error.
            phone.Execute("pref ServerUrl 127.0.0.1:1");
            var failed = phone.Execute("start MainActivity");
            Assert.Contains("-- dialog: Error", failed);
            Assert.DoesNotContain("list_progress", failed);
            Line(failed, "listVw");
        }

        [Theory]
        [InlineData("myWoActive", "recyclerView_common_list"), InlineData("myWoClosed", "recyclerView_common_list")]
        [InlineData("mySrNew", "recyclerView"), InlineData("mySrActive", "recyclerView"), InlineData("mySrClosed", "recyclerView")]
        public void EachDashboardCountOpensAsManyRecords(string count, string list)
        {
            using var phone = BootBehindLogIn();
            // The shown count is the first quoted value on the count's line; for example, a line
            // ending "3" gives 3.
            var shown = int.Parse(Line(phone.Execute("start MainActivity"), count).Split('"')[1]);
            // Work-order counts open recyclerView_common_list and service-request counts open
            // recyclerView, so each case names the list to count.
            Assert.Equal(shown, Rows(phone.Execute("tap " + count), list));
        }
    }
}
