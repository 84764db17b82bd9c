using System.Linq;
using WelveVo.Device;
using WelveVo.Tests.Server;
using Xunit;

namespace WelveVo.Tests.Jobs
{
    /// <summary>The map jobs (GIS-1..GIS-6) on the device against the server stand-in and its feature service.</summary>
    public class GisJobTests : JobTestBase
    {
        public GisJobTests(ServerFixture server) : base(server)
        {
        }

        Phone OpenMap()
        {
            var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("tap fabHotSpot");
            Assert.Contains("layers Assets(Loaded)", phone.Execute("menu nav_mapview"));
            return phone;
        }

        Phone OpenTool(string tool)
        {
            var phone = OpenMap();
            phone.Execute("tap txtActionDone");
            phone.Execute("tap llSelection");
            phone.Execute("tap " + tool);
            return phone;
        }

        [Fact]
        public void TheWorkOrderMapPlotsItsRecordsAndSearchesAddresses()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("menu mnuWO");
            phone.Execute("row recyclerView_common_list 0");
            var map = phone.Execute("menu wo_MapView");
            Assert.Contains("EsriMapFragment, GisFragment", map.Split('\n')[0]);
            Assert.DoesNotContain("graphics 0", map);

            phone.Execute("type search_src_text 5 Lake Dr");
            var found = phone.Execute("enter search_src_text");
            Assert.Contains("graphics 1; centre -93.35 44.9475", Line(found, "map:"));
            Assert.DoesNotContain("Invalid Address", found);
            phone.Execute("type search_src_text 999 Nowhere Blvd");
            Assert.Contains("Invalid Address", phone.Execute("enter search_src_text"));
        }

        [Fact]
        public void SavingTheLayersAndTheBasemapKeepsThemForTheUser()
        {
            using var phone = OpenMap();
            phone.Execute("tap txtActionDone");
            Assert.Contains("row 0: Assets", phone.Execute("tap llLayer"));
            Assert.StartsWith("== MainActivity", phone.Execute("tap gisLayerSave"));
            phone.Execute("tap txtActionDone");
            var basemaps = phone.Execute("tap llBaseMap");
            Assert.Contains("row 10: Topographic", basemaps);
            phone.Execute("row childInput_recyclerView 10");

            using var http = new System.Net.Http.HttpClient();
            http.DefaultRequestHeaders.Add("Authorization", "bearer test-session");
            Assert.Equal("[1]", http.GetStringAsync("http://" + server.HostPort + "/api/mobile/GIS/GetGisLayerIds").Result);
            Assert.Equal("\"topo\"", http.GetStringAsync("http://" + server.HostPort + "/api/mobile/GIS/GetBasemap").Result);
        }

        [Fact]
        public void ThePointToolSelectsAssetsForANewWorkOrder()
        {
            using var phone = OpenTool("llPoint");
            Assert.Contains("\"2 Asset(s)\"", Line(phone.Execute("maptap gisMapView -93.3452 44.9441"), "btnGisAssets"));
            var list = phone.Execute("tap btnGisAssets");
            Assert.Contains("Selected Assets (2)", list);
            Assert.Contains("HYD-0003", Line(list, "row 1:"));

            var add = phone.Execute("tap gisAssetCreateWO");
            Assert.Contains("HYD-0001 - Hydrant Harbor St HYD-0003", Line(add, "txtWOAssets"));
        }

        [Fact]
        public void TheCreateSRToolRaisesARequestAtAHeldAddress()
        {
            using var phone = OpenTool("llSr");
            Assert.Contains("\"48 Pine Ave\"", Line(phone.Execute("maptap gisMapView -93.3390 44.9418"), "txtAddress"));
            Assert.Contains("\"48 Pine Ave\"", Line(phone.Execute("tap BtnCreateSR"), "edtSRAddress1"));
            phone.Execute("select spnSRType 1");
            phone.Execute("type edtSRDescription Hydrant knocked over");
            Assert.StartsWith("== MainActivity", phone.Execute("tap btnSaveSR"));
            Assert.Equal("48 Pine Ave", server.Store.ServiceRequests.Single(s => s.SRDescription == "Hydrant knocked over").IncidentAddress.Address1);

            // The saved request reached the map, which left the tool: a second tap asks for no address.
            Assert.DoesNotContain("BtnCreateSR", phone.Execute("maptap gisMapView -93.3390 44.9418"));
        }

        [Fact]
        public void TheServiceRequestListMapPlotsEachRequestAndItsMarkerOpensTheSummary()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            var list = phone.Execute("menu mnuSR");
            Assert.Contains("graphics " + Rows(list, "recyclerView") + ";", Line(phone.Execute("menu action_map"), "map:"));
            var summary = phone.Execute("maptap gisMapView -93.3500 44.9475");
            Assert.Contains("SRMapViewFragment", summary.Split('\n')[0]);
            Assert.Contains("\"SR-1004\"", Line(summary, "txt_sr1"));
        }

        [Fact]
        public void IdentifyShowsTheFeatureAttributes()
        {
            using var phone = OpenTool("llAttribute");
            var attributes = phone.Execute("maptap gisMapView -93.3391 44.9418");
            Assert.StartsWith("== GisAttributeActivity", attributes);
            Assert.Contains("FACILITYID | HYD-0002", Line(attributes, "row 0:"));
            Assert.Contains("Hydrant Pine Ave", Line(attributes, "row 2:"));
        }

        [Fact]
        public void TheOfflineListOffersTheSyncableLayers()
        {
            using var phone = OpenMap();
            phone.Execute("tap txtActionDone");
            var layers = phone.Execute("tap llDownload");
            Assert.StartsWith("== DownloadOfflineMapLayersActivity", layers);
            Assert.Contains("row 0: Assets", layers);
            Assert.DoesNotContain("permission to sync", phone.Execute("row recyclerview 0"));
        }
    }
}
