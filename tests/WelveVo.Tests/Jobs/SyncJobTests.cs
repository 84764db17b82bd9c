/*
 * Covers going offline from the quick sheet, replaying the offline queue, lookups and map
 * settings, quick search and help. GoOffline boots behind the stored session and taps the offline
 * control. The queue tests then call the app's services directly through Off, which runs each call
 * on the thread pool and waits for it. SyncAsOnOnline clears the offline state and asks the queue
 * service to sync. The results are checked in the server store and in the connectivity screen's
 * pending and completed lists.
 */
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

        /// <summary>
        /// Any extra preferences reach the boot behind the log-in; the sync test uses this to store
        /// a password.
        /// </summary>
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
            // Going offline must set both the in-memory flag and the stored preference, and must
            // add a hotSpot item to the menu.
            Assert.True(Config.IS_OFFLINE);
            Assert.True(Preferences.Get("isOffline", false));
            Assert.Contains("hotSpot(", Line(phone.Screen(), "menu:"));

            // The work-order list now reads the local store the going-offline filled.
            var rows = Rows(phone.Execute("menu mnuWO"), "recyclerView_common_list");
            // InRange allows the local copy to hold fewer than all of domain 1's work orders, but
            // requires at least one row.
            Assert.InRange(rows, 1, server.Store.WorkOrders.Count(w => w.DomainID == 1));
            // Once offline, the sheet's offline control is labelled Sync.
            Assert.Contains("\"Sync\"", Line(phone.Execute("menu hotSpot"), "lblOffline"));

            // The quick panel's asset search opens the list with no class or category filter and
            // only the assets whose number or name holds the text.
            phone.Execute("tap btnAsset");
            phone.Execute("type search_src_text HYD");
            var assets = phone.Execute("enter search_src_text");
            Assert.DoesNotContain("-- dialog", assets);
            // The expected count is active domain 1 assets whose number, a space and the name
            // together contain "HYD" in any case.
            Assert.Equal(server.Store.Assets.Count(a => a.DomainID == 1 && a.IsActive && (a.AssetNumber + " " + a.AssetName).Contains("HYD", StringComparison.OrdinalIgnoreCase)), Rows(assets, "recyclerView_id"));
        }

        [Fact]
        public void SyncStopsAtTheLogInAnswer()
        {
            // The user's password is stored from the store so that the sync attempts a log-in.
            using var phone = GoOffline("pref Password " + server.Store.FindUser("jdoe").Password);
            phone.Execute("menu hotSpot");
            var answer = phone.Execute("tap relativeOffline");

            // The sync must stop at an error dialog without reporting completion, yet the app must
            // end up no longer offline.
            Assert.Contains("-- dialog: Error", answer);
            Assert.Contains("An error has occurred due to invalid data.", answer);
            Assert.DoesNotContain("Sync complete", answer);
            Assert.False(Config.IS_OFFLINE);
        }

        /// <summary>Behind the log-in, as OnOnline goes on after Authenticate: the offline flag cleared, then the queue replayed.</summary>
        /// <summary>The app's own calls, off the phone's UI thread that the test holds.</summary>
        static T Off<T>(Func<System.Threading.Tasks.Task<T>> call) => System.Threading.Tasks.Task.Run(call).GetAwaiter().GetResult();
        /// <summary>
        /// Task.Run moves each call onto the thread pool. GetAwaiter().GetResult() blocks until the
        /// call ends and rethrows its exception directly rather than wrapped in an
        /// AggregateException.
        /// </summary>
        static void Off(Func<System.Threading.Tasks.Task> call) => System.Threading.Tasks.Task.Run(call).GetAwaiter().GetResult();

        static void SyncAsOnOnline()
        {
            // Both the in-memory flag and the stored preference are cleared before SyncData runs,
            // so the replay sees the app online.
            Config.IS_OFFLINE = false;
            Preferences.Set("isOffline", false);
            Off(() => Services.QueueService.Instance.SyncData());
        }

        [Fact]
        public void OfflineChangesReachTheServerWhenTheQueueSyncs()
        {
            // The asset is copied before going offline; the copy is refreshed and renamed offline
            // so that the update is queued.
            var asset = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.AssetInventory.AssetVM>(Newtonsoft.Json.JsonConvert.SerializeObject(server.Store.Assets.Single(a => a.AssetID == 2)));
            using var phone = GoOffline();
            var template = server.Store.WorkOrders.Single(w => w.WONumber == "WO-1003");
            // WO-1003 serves as a template. The copy gets no id, no service request, a new number
            // and its own description, and its child lists are emptied.
            var order = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.WorkOrder.WorkOrderVM>(Newtonsoft.Json.JsonConvert.SerializeObject(template));
            order.WOID = 0; order.SRID = null; order.WONumber = "WO-7001"; order.WODescription = "Made offline";
            order.WorkOrderAssets.Clear(); order.WorkOrderResource.Clear(); order.WorkOrderMiscCost.Clear();
            // A second copy of the new order differs only in its link to service request 1001 and
            // its description, which lets the two be found apart after the sync.
            var fromRequest = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.WorkOrder.WorkOrderVM>(Newtonsoft.Json.JsonConvert.SerializeObject(order));
            fromRequest.SRID = 1001; fromRequest.WODescription = "Made offline from SR-1001";
            var made = Off(() => Services.WorkOrderService.Instance.CreateWorkOrder(order));
            // The misc cost is tied to the id handed back by the offline create. After the sync,
            // the created order has a nonzero id and must own this cost.
            Off(() => Services.WorkOrderService.Instance.CreateWOMiscCost(new Models.WorkOrder.MiscCostVM { EntityID = made.WOID, Description = "Barricade hire", MiscUnits = 2, MiscUnitCost = 40, MiscTotalCost = 80, PurchaseDate = DateTime.Today }));
            Off(() => Services.WorkOrderService.Instance.CreateWorkOrder(fromRequest));
            var srs = Services.ServiceRequestService.Instance;
            var request = Off(() => srs.GetServiceRequest(1005, false));
            request.SRDescription = "Leak reported again offline";
            Off(() => srs.UpdateServiceRequest(request));
            Off(() => srs.CreateSRResource(new Models.ServiceRequest.ServiceRequestResourceVM { SRID = 1005, ResourceType = "Labor", ResourceID = 101, Units = 3, ResourceDate = DateTime.Today }));
            var assets = Services.AssetInventoryService.Instance;
            Off(() => assets.CreateMeterReading(new Models.AssetInventory.AssetReadingVM { AssetID = 4, MeterType = "Hours", Reading = 5000, ReadingDate = DateTime.Now }));
            Off(() => assets.RefreshAsset(asset));
            asset.AssetName = "Hydrant Pine Ave Offline";
            Off(() => assets.UpdateAsset(asset));

            SyncAsOnOnline();

            var created = server.Store.WorkOrders.Single(w => w.WODescription == "Made offline");
            Assert.NotEqual(0, created.WOID);
            Assert.Equal(80, created.WorkOrderMiscCost.Single().MiscTotalCost);
            Assert.Equal(1001, server.Store.WorkOrders.Single(w => w.WODescription == "Made offline from SR-1001").SRID);
            // Linking an order to request 1001 must leave that request's number unchanged.
            Assert.Equal("SR-1001", server.Store.ServiceRequests.Single(r => r.SRID == 1001).SRNumber);
            var synced = server.Store.ServiceRequests.Single(r => r.SRID == 1005);
            Assert.Equal("Leak reported again offline", synced.SRDescription);
            Assert.Contains(synced.SRResource, r => r.ResourceID == 101 && r.Units == 3);
            Assert.Contains(Off(() => assets.GetLastReading(4)), r => r.Reading == 5000);
            Assert.Equal("Hydrant Pine Ave Offline", server.Store.Assets.Single(a => a.AssetID == 2).AssetName);
            var screen = phone.Execute("start ConnectivityActivity");
            // An empty pending list means every queued change went through. The completed list
            // must show at least six rows.
            Assert.Equal(0, Rows(screen, "pendingListView"));
            Assert.True(Rows(screen, "completedListView") >= 6);
        }

        [Fact]
        public void AFailingRowStaysListedWhileTheOthersGoThrough()
        {
            using var phone = GoOffline();
            var srs = Services.ServiceRequestService.Instance;
            var gone = Off(() => srs.GetServiceRequest(1004, false));
            var kept = Off(() => srs.GetServiceRequest(1002, false));
            gone.SRDescription = "Edited while it was deleted";
            kept.SRDescription = "Edited offline and kept";
            Off(() => srs.UpdateServiceRequest(gone));
            Off(() => srs.UpdateServiceRequest(kept));
            // Request 1004 is removed from the server after both edits are queued, so only its
            // replay can fail.
            server.Store.ServiceRequests.RemoveAll(r => r.SRID == 1004);

            SyncAsOnOnline();

            Assert.Equal("Edited offline and kept", server.Store.ServiceRequests.Single(r => r.SRID == 1002).SRDescription);
            var screen = phone.Execute("start ConnectivityActivity");
            // Exactly one row stays pending, and the first line after the pending list's own line
            // must end with the failed request's number.
            Assert.Equal(1, Rows(screen, "pendingListView"));
            Assert.EndsWith("# SR-1004", screen.Split('\n').SkipWhile(l => !l.Contains("pendingListView")).ElementAt(1));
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
            // After reloading, the app holds the work order types that have no domain plus those
            // of domain 1.
            Assert.Equal(server.Store.Lookups.WOTypes.Count(t => t.DomainID == null || t.DomainID == 1), Config.MasterLookups.WOTypes.Count);

            phone.Execute("tap fabHotSpot");
            phone.Execute("tap imgSetting");
            var lines = phone.Execute("tap RLMap_Preference").Split('\n').ToList();
            // The switch's id is read from the line under its label, the same way FieldAfter does
            // in the inspection tests.
            var toggle = lines[lines.FindIndex(l => l.Contains("\"View Map in Work Order\"")) + 1].Trim().Split(' ')[0];
            phone.Execute("check " + toggle);
            Assert.StartsWith("== SettingLookupActivity", phone.Execute("tap txtSave"));

            // After the toggle, the work order map preference reads 0 while the asset map
            // preference stays 1.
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
            // Searching by the first domain 1 order number must return exactly one row, and that
            // row must be row 0 and show the number as a whole cell.
            Assert.Equal(1, Rows(found, "recyclerView_common_list"));
            Assert.Contains("| " + number + " |", Line(found, "row 0:"));

            phone.Execute("tap fabHotSpot");
            // The quick sheet's service request button must open the add service request screen.
            Assert.StartsWith("== ServiceRequestAddActivity", phone.Execute("tap fabServiceRequest"));
        }

        [Fact]
        public void HelpOpensTheHelpUrlInTheBrowser()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("tap fabHotSpot");
            var help = phone.Execute("tap imgHelp");

            // The Android help address is used when it is set; otherwise the general help address
            // is used.
            var url = string.IsNullOrWhiteSpace(Config.QuarevikAndroidHelpUrl) ? Config.QuarevikHelpUrl : Config.QuarevikAndroidHelpUrl;
            Assert.Contains("\"" + url + "\"", Line(help, "txtHelpUrl"));
            // Browser.LastOpened must hold the same address that the help screen shows.
            Assert.Equal(new Uri(url), Browser.LastOpened);
        }
    }
}
