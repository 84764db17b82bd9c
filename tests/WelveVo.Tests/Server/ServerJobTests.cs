/*
 * Runs the app's service layer without any UI against a server started in the same process, and
 * checks the results against that server's Store. ServerFixture starts the server on a loopback
 * port that the OS picks, records its host and port, and resolves the Store from its services;
 * xUnit gives each test class one fixture and disposes it afterwards. Each test's constructor
 * points Preferences at that host and clears any session. WriteSession then writes what a log-in
 * would store and has AuthService load it, and every test calls it first. Forced lookup fetches
 * fill Config.MasterLookups, which the comment and map tests need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Tasks.Geocoding;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Models.Common;
using WelveVo.Models.WorkOrder;
using WelveVo.Server;
using WelveVo.Services;
using Xamarin.Essentials;
using Xunit;

namespace WelveVo.Tests.Server
{
    /// <summary>The server stand-in, started in-process on a free loopback port for the tests of one class.</summary>
    public sealed class ServerFixture : IDisposable
    {
        public WebApplication App { get; }
        public Store Store { get; }
        public string HostPort { get; }

        public ServerFixture()
        {
            // The DataFolder getter runs before the server is built, and its value is discarded.
            _ = TestEnvironment.DataFolder;
            // Port 0 lets the OS choose a free port, and App.Urls then reports the port actually
            // bound.
            App = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            // Start is blocked on, so the server is listening when the constructor returns.
            App.StartAsync().GetAwaiter().GetResult();
            HostPort = new Uri(App.Urls.First()).Authority;
            Store = App.Services.GetRequiredService<Store>();
        }

        public void Dispose() => App.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    /// <summary>
    /// The jobs the library runs without the UI, against the server stand-in, behind the licence check
    /// from a written session: the master look-ups, the dashboard, the paged lists, links and comments
    /// of records, and the map's layer list and geocoder.
    /// </summary>
    [Collection("App")]
    public class ServerJobTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;

        public ServerJobTests(ServerFixture server)
        {
            this.server = server;
            // Config and Preferences are static and shared by all tests. Each constructor
            // therefore resets online mode, the server address and the log-in state, and the App
            // collection keeps these tests from running in parallel.
            Config.IS_OFFLINE = false;
            Preferences.Set("ServerUrl", server.HostPort);
            Preferences.Set("IsSSL", Config.HTTP);
            Preferences.Remove("Token");
            Preferences.Set("IsAuthenticated", false);
        }

        /// <summary>The session a log-in would have stored, as jdoe in his first domain.</summary>
        void WriteSession()
        {
            var user = server.Store.FindUser("jdoe");
            // The domain is the first in the user's list, and the tests' expectations use domain
            // 1.
            var domain = server.Store.Company.Domains.First(d => d.DomainID == user.DomainIDs[0]);
            Preferences.Set("Token", "test-session");
            Preferences.Set("Username", user.UserName);
            Preferences.Set("IsAuthenticated", true);
            Preferences.Set("DomainCached", true);
            Preferences.Set("DomainID", domain.DomainID);
            Preferences.Set("DomainName", domain.DomainName);
            Preferences.Set("CompanyCode", server.Store.Company.CompanyCode);
            // SetCachedData is called only after every session preference has been written.
            AuthService.Instance.SetCachedData();
        }

        [Fact]
        public async Task MasterLookupsLoadTheSeedAndStoreTheSession()
        {
            WriteSession();
            var user = server.Store.FindUser("jdoe");
            var lookups = await LookupService.Instance.FetchMasterLookups(true);

            // Same shows the fetch returns the very object it stores in Config.MasterLookups.
            Assert.Same(Config.MasterLookups, lookups);
            Assert.Equal(server.Store.Lookups.WOStatus.Select(s => s.OptionID), lookups.WOStatus.Select(s => s.OptionID));
            // Crews come back limited to the session's domain, in the store's order.
            Assert.Equal(server.Store.Lookups.Crews.Where(c => c.DomainID == 1).Select(c => c.CrewName), lookups.Crews.Select(c => c.CrewName));
            Assert.Equal(user.EmployeeID, Preferences.Get("EmployeeID", 0));
            Assert.Equal("John Doe", Preferences.Get("EmployeeName", string.Empty));
            Assert.Equal(user.UserID, Preferences.Get("UserID", 0));
            var permissions = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, bool>>>(Preferences.Get("Permissions", string.Empty));
            Assert.True(permissions["WorkOrder"]["View"]);
            // The map data source must point at this test server's address.
            Assert.StartsWith("http://" + server.HostPort + "/arcgis/", lookups.MapOptions.DataSourceDefinition);
        }

        [Fact]
        public async Task MasterLookupsRefreshOnlyTheNamedEmptyLists()
        {
            WriteSession();
            // Causes is preset with one entry and Crews is left empty. A fetch without force that
            // names both fills only the empty Crews, so cause 99 survives.
            Config.MasterLookups = new MasterLookupVM { Causes = new List<CauseVM> { new CauseVM { CauseID = 99 } } };

            await LookupService.Instance.FetchMasterLookups(false, new[] { nameof(MasterLookupVM.Crews), nameof(MasterLookupVM.Causes) });

            Assert.Equal(server.Store.Lookups.Crews.Count(c => c.DomainID == 1), Config.MasterLookups.Crews.Count);
            Assert.Equal(99, Assert.Single(Config.MasterLookups.Causes).CauseID);
        }

        [Fact]
        public async Task DashboardCountsMyRecordsInTheStore()
        {
            WriteSession();
            var stats = await LookupService.Instance.FetchDashboardStats();

            // jdoe (employee 101) in domain 1: WO-1001/1002 new, WO-1003 open, WO-1005 closed today;
            // SR-1001 new, SR-1002 open, SR-1003 WO in progress, SR-1004 closed today.
            var wo = stats["My Work Order"];
            Assert.Equal((2, 1, 1), (wo.New, wo.Active, wo.Closed));
            var sr = stats["My Service Request"];
            Assert.Equal((1, 1, 1, 1), (sr.New, sr.Active, sr.Closed, sr.WOInProgress));
            // The server reports which service request statuses it counts as active.
            Assert.Equal("Open,Hold,Deny", sr.srActiveStatus);
        }

        [Fact]
        public async Task PagedWorkOrdersFilterInTheDomainKeepMineWhenAskedAndPage()
        {
            WriteSession();
            // A page size of 1 makes each page a single order, and the or-filter keeps orders that
            // are Open or Hold.
            DataSourceRequest Request(int page) => new DataSourceRequest
            {
                Page = page, PageSize = 1,
                CustomFilters = { new Helpers.Filters.EntityFilter { Logic = "or", CustomFilters = {
                    new Helpers.Paging.EntityFilterItem { Property = new[] { "WOStatus" }, Operator = Helpers.Paging.OperatorComparer.Equals, Value = "Open" },
                    new Helpers.Paging.EntityFilterItem { Property = new[] { "WOStatus" }, Operator = Helpers.Paging.OperatorComparer.Equals, Value = "Hold" } } } }
            };

            // Open or on hold in domain 1: WO-1003 (jdoe leads it) and WO-1004 (not his); WO-2001 is in domain 2.
            var mine = await WorkOrderService.Instance.FetchPagedWorkOrders(Request(1), "WODate", "desc", string.Empty, true);
            // With the last argument true only the user's own orders count, giving a total of 1
            // (WO-1003).
            Assert.Equal((1, "WO-1003"), (mine.Total, ((WelveVo.Models.WorkOrder.WorkOrderListVM)Assert.Single(mine.Data)).WONumber));
            var all = await WorkOrderService.Instance.FetchPagedWorkOrders(Request(2), "WODate", "desc", string.Empty, false);
            // Without it both orders count, and page 2 at size 1 holds the second in descending
            // WODate, WO-1004.
            Assert.Equal((2, "WO-1004"), (all.Total, ((WelveVo.Models.WorkOrder.WorkOrderListVM)Assert.Single(all.Data)).WONumber));
        }

        [Fact]
        public async Task AWorkOrderIsLinkedBackOnItsInspectionAndAssessment()
        {
            WriteSession();
            // Test 501 is an inspection. The same view model is then reused with the id of domain
            // 1's first condition assessment.
            var test = new WorkOrderTestVM { TestId = 501, WOIds = new List<int> { 1002 } };
            var inspection = await InspectionService.Instance.AddWOToInspection(test);
            Assert.Contains(inspection.WorkOrders, w => w.WOID == 1002);

            test.TestId = server.Store.ConditionAssessments.First(c => c.DomainID == 1).AssesmentID;
            await ConditionAssessmentService.Instance.AddWOToConditionAssessment(test);
            Assert.Contains(server.Store.ConditionAssessments.First(c => c.AssesmentID == test.TestId).WorkOrders, w => w.WOID == 1002);
        }

        [Fact]
        public async Task ACommentOnAnAssessmentIsKeptOnIt()
        {
            WriteSession();
            await LookupService.Instance.FetchMasterLookups(true);
            // The assessment module's object id is read from the lookups, so the forced fetch
            // above must come first.
            var module = LookupService.Instance.GetQuarevikObject("ConditionAssesment");

            await CommentService.Instance.AddComment(601, new CommentsVM { Body = "Paint is flaking", ObjectId = module.ObjectID });

            // The new comment must be the last one on assessment 601 when it is fetched again.
            Assert.Equal("Paint is flaking", (await ConditionAssessmentService.Instance.GetAssessmentForID(601)).CommentsVM.Last().Body);
        }

        [Fact]
        public async Task MapOptionsFromTheLookupsReachTheFeatureService()
        {
            WriteSession();
            await LookupService.Instance.FetchMasterLookups(true);
            // Map options must be set after the lookups load, and Config.EsriServerUrl is read
            // only after this call.
            await QuarevikAMMapPreferences.SetMapOptions();

            var layers = await GisService.Instance.GetAllGISLayers(Config.EsriServerUrl, null);

            // The feature service lists exactly one layer, named Assets.
            Assert.Equal("Assets", Assert.Single(layers.layers).name);
        }

        [Fact]
        public async Task ReverseGeocodeAnswersTheNearestHeldAddressWithinAHundredMetres()
        {
            WriteSession();
            await LookupService.Instance.FetchMasterLookups(true);
            await QuarevikAMMapPreferences.SetMapOptions();
            var locator = await LocatorTask.CreateAsync(new Uri(Config.GeoCodeUrl));

            // Pine Ave lies 14 m from the first point and 38 m from the second, 48 Pine Ave 32 m and 8 m; 5 Lake Dr 155 m south of the third.
            Assert.Equal("Pine Ave", Assert.Single(await locator.ReverseGeocodeAsync(new MapPoint(-93.3394, 44.9420, SpatialReferences.Wgs84))).Label);
            // This point lies 8 m from 48 Pine Ave, nearer than Pine Ave at 38 m, so the address
            // wins.
            Assert.Equal("48 Pine Ave", Assert.Single(await locator.ReverseGeocodeAsync(new MapPoint(-93.3389, 44.9417, SpatialReferences.Wgs84))).Label);
            // Nothing held lies within 100 metres of the third point, so the result is empty.
            Assert.Empty(await locator.ReverseGeocodeAsync(new MapPoint(-93.3500, 44.9489, SpatialReferences.Wgs84)));
        }
    }
}
