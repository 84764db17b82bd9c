using System;
using System.Linq;
using WelveVo.Device;
using WelveVo.Droid;
using WelveVo.Tests.Server;
using Xamarin.Essentials;
using Xunit;

namespace WelveVo.Tests.Jobs
{
    /// <summary>The HotSpot sheet's jobs: going offline, syncing, settings, quick search and help.</summary>
    public class SyncJobTests : JobTestBase
    {
        public SyncJobTests(ServerFixture server) : base(server)
        {
        }

        Phone GoOffline(params string[] extraPreferences)
        {
            var phone = BootBehindLogIn(extraPreferences);
            phone.Execute("start MainActivity");
            phone.Execute("tap fabHotSpot");
            phone.Execute("tap relativeOffline");
            return phone;
        }

        [Fact]
        public void GoingOfflineCachesTheRecordsAndSwitchesToOffline()
        {
            using var phone = GoOffline();
            Assert.True(Config.IS_OFFLINE);
            Assert.True(Preferences.Get("isOffline", false));
            Assert.Contains("hotSpot(", Line(phone.Screen(), "menu:"));

            // The work-order list now reads the local store the going-offline filled.
            var rows = Rows(phone.Execute("menu mnuWO"), "recyclerView_common_list");
            Assert.InRange(rows, 1, server.Store.WorkOrders.Count(w => w.DomainID == 1));
            Assert.Contains("\"Sync\"", Line(phone.Execute("menu hotSpot"), "lblOffline"));
        }

        [Fact]
        public void SyncStopsAtTheLogInAnswer()
        {
            using var phone = GoOffline("pref Password " + server.Store.FindUser("jdoe").Password);
            phone.Execute("menu hotSpot");
            var answer = phone.Execute("tap relativeOffline");

            Assert.Contains("-- dialog: Error", answer);
            Assert.Contains("An error has occurred due to invalid data.", answer);
            Assert.DoesNotContain("Sync complete", answer);
            Assert.False(Config.IS_OFFLINE);
        }

        [Fact]
        public void SettingsReloadLookupsAndSaveMapPreferences()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("tap fabHotSpot");
            phone.Execute("tap imgSetting");
            phone.Execute("tap RLLookup");
            Assert.Contains("toast: Lookups loaded", phone.Execute("dialog Yes"));
            Assert.Equal(server.Store.Lookups.WOTypes.Count(t => t.DomainID == null || t.DomainID == 1), Config.MasterLookups.WOTypes.Count);

            phone.Execute("tap fabHotSpot");
            phone.Execute("tap imgSetting");
            var lines = phone.Execute("tap RLMap_Preference").Split('\n').ToList();
            var toggle = lines[lines.FindIndex(l => l.Contains("\"View Map in Work Order\"")) + 1].Trim().Split(' ')[0];
            phone.Execute("check " + toggle);
            Assert.StartsWith("== SettingLookupActivity", phone.Execute("tap txtSave"));

            Assert.Equal(0, MapPreferences.GetMapPreferences()["GISWorkOrder"]);
            Assert.Equal(1, MapPreferences.GetMapPreferences()["GISAsset"]);
        }

        [Fact]
        public void QuickPanelSearchesByNumberAndCreates()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            var number = server.Store.WorkOrders.First(w => w.DomainID == 1).WONumber;
            phone.Execute("tap fabHotSpot");
            phone.Execute("tap btnWorkOrder");
            phone.Execute("type search_src_text " + number);
            var found = phone.Execute("enter search_src_text");
            Assert.Equal(1, Rows(found, "recyclerView_common_list"));
            Assert.Contains("| " + number + " |", Line(found, "row 0:"));

            phone.Execute("tap fabHotSpot");
            Assert.StartsWith("== ServiceRequestAddActivity", phone.Execute("tap fabServiceRequest"));
        }

        [Fact]
        public void HelpOpensTheHelpUrlInTheBrowser()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("tap fabHotSpot");
            var help = phone.Execute("tap imgHelp");

            var url = string.IsNullOrWhiteSpace(Config.QuarevikAndroidHelpUrl) ? Config.QuarevikHelpUrl : Config.QuarevikAndroidHelpUrl;
            Assert.Contains("\"" + url + "\"", Line(help, "txtHelpUrl"));
            Assert.Equal(new Uri(url), Browser.LastOpened);
        }
    }
}
