/*
 * Drives the map screens: the GIS view reached from the hot-spot menu, its selection, identify,
 * edit and add tools, the offline download screen, and the maps opened from the work order and
 * service request lists. OpenMap and OpenTool return a phone already on the map with the Assets
 * layer loaded and, for OpenTool, a tool chosen. NewFeature, DownloadTheLayer and BasemapButton
 * replay shared steps of the map's sheet, and Input finds a form field's input id. Assertions read
 * the screen text and, after saves, server.Store, the server's HTTP answers or files in
 * TestEnvironment.DataFolder. The offline tests write geodatabase and basemap files there and
 * delete them again through the app before they end.
 */
using System.IO;
using System.Linq;
using WelveVo.Device;
using WelveVo.Tests.Server;
using Xunit;

namespace WelveVo.Tests.Jobs
{
    /// <summary>The map jobs on the device against the server stand-in and its feature service.</summary>
    public class GisJobTests : JobTestBase
    {
        public GisJobTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// The map must report the Assets layer as loaded before the phone is returned, so every
        /// caller starts from a loaded layer.
        /// </summary>
        Phone OpenMap()
        {
            var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("tap fabHotSpot");
            Assert.Contains("layers Assets(Loaded)", phone.Execute("menu nav_mapview"));
            return phone;
        }

        /// <summary>
        /// The steps open the sheet, then the tool list, then tap the tool with the given id; the
        /// caller disposes the phone.
        /// </summary>
        Phone OpenTool(string tool)
        {
            var phone = OpenMap();
            phone.Execute("tap txtActionDone");
            phone.Execute("tap llSelection");
            phone.Execute("tap " + tool);
            return phone;
        }

        /// <summary>A feature of the first layer placed with the add tool at a map location ("lon lat"), and its attribute form.</summary>
        (Phone, string) NewFeature(string location)
        {
            // The add tool picks the first layer and saves that choice, then the map tap places
            // the feature at the location.
            var phone = OpenTool("llAddFeature");
            phone.Execute("row recyclerViewLayers 0");
            phone.Execute("tap tvSave");
            phone.Execute("maptap gisMapView " + location);
            // The screen after txtSave is the attribute form, returned with the phone so that
            // Input can read field ids from it.
            return (phone, phone.Execute("tap txtSave"));
        }

        /// <summary>The Assets layer downloaded for offline use, from the map's sheet.</summary>
        static void DownloadTheLayer(Phone phone)
        {
            // The steps open the offline list and download row 0, which lists Assets (see
            // TheOfflineListOffersTheSyncableLayers).
            phone.Execute("tap txtActionDone");
            phone.Execute("tap llDownload");
            phone.Execute("row recyclerview 0");
            phone.Execute("tap txtdownloadlayer");
        }

        /// <summary>The offline screen's basemap button (download, or delete when the basemap is offline).</summary>
        static string BasemapButton(Phone phone)
        {
            phone.Execute("tap txtActionDone");
            phone.Execute("tap llDownload");
            // The returned screen is either the basemap list or a delete confirmation, depending
            // on whether a basemap is already offline.
            return phone.Execute("tap txtDownloadDeleteMap");
        }

        /// <summary>The id of the input under a field's caption in the feature attribute form.</summary>
        static string Input(string form, string field)
        {
            // The caption line is found by its trimmed text, and the first word of the line after
            // it is the id: if a caption is followed by a line starting "field3 EditText", field3
            // is returned.
            var lines = form.Split('\n').ToList();
            return lines[lines.FindIndex(l => l.Trim() == "- TextView \"" + field + "\"") + 1].Trim().Split(' ')[0];
        }

        [Fact]
        public void TheWorkOrderMapPlotsItsRecordsAndSearchesAddresses()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            phone.Execute("menu mnuWO");
            phone.Execute("row recyclerView_common_list 0");
            var map = phone.Execute("menu wo_MapView");
            // The first screen line must name both EsriMapFragment and GisFragment.
            Assert.Contains("EsriMapFragment, GisFragment", map.Split('\n')[0]);
            // The absence of "graphics 0" shows that the order's records were drawn on the map.
            Assert.DoesNotContain("graphics 0", map);

            phone.Execute("type search_src_text 5 Lake Dr");
            var found = phone.Execute("enter search_src_text");
            // A found address adds one graphic and centres the map on it, and an unknown address
            // brings the Invalid Address message instead.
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
            // Row 0 of the layer list is Assets, and saving the layers goes back to MainActivity.
            Assert.Contains("row 0: Assets", phone.Execute("tap llLayer"));
            Assert.StartsWith("== MainActivity", phone.Execute("tap gisLayerSave"));
            phone.Execute("tap txtActionDone");
            var basemaps = phone.Execute("tap llBaseMap");
            // Basemap row 10 is Topographic, and picking it saves the basemap choice.
            Assert.Contains("row 10: Topographic", basemaps);
            phone.Execute("row childInput_recyclerView 10");

            // The bearer token matches the session token set by BootBehindLogIn, so these reads
            // return what the user saved: layer ids [1] and the basemap "topo" as a JSON string.
            using var http = new System.Net.Http.HttpClient();
            http.DefaultRequestHeaders.Add("Authorization", "bearer test-session");
            Assert.Equal("[1]", http.GetStringAsync("http://" + server.HostPort + "/api/mobile/GIS/GetGisLayerIds").Result);
            Assert.Equal("\"topo\"", http.GetStringAsync("http://" + server.HostPort + "/api/mobile/GIS/GetBasemap").Result);
        }

        [Fact]
        public void ThePointToolSelectsAssetsForANewWorkOrder()
        {
            using var phone = OpenTool("llPoint");
            // The point tool picks two assets near the tap, and the button shows their count.
            Assert.Contains("\"2 Asset(s)\"", Line(phone.Execute("maptap gisMapView -93.3452 44.9441"), "btnGisAssets"));
            var list = phone.Execute("tap btnGisAssets");
            Assert.Contains("Selected Assets (2)", list);
            Assert.Contains("HYD-0003", Line(list, "row 1:"));

            var add = phone.Execute("tap gisAssetCreateWO");
            // Creating a work order from the selection fills its asset field with the selected
            // assets.
            Assert.Contains("HYD-0001 - Hydrant Harbor St HYD-0003", Line(add, "txtWOAssets"));
        }

        [Fact]
        public void TheCreateSRToolRaisesARequestAtAHeldAddress()
        {
            using var phone = OpenTool("llSr");
            // With the request tool, a map tap shows the address held at that point, and creating
            // the request carries it into the form.
            Assert.Contains("\"48 Pine Ave\"", Line(phone.Execute("maptap gisMapView -93.3390 44.9418"), "txtAddress"));
            Assert.Contains("\"48 Pine Ave\"", Line(phone.Execute("tap BtnCreateSR"), "edtSRAddress1"));
            phone.Execute("select spnSRType 1");
            phone.Execute("type edtSRDescription Hydrant knocked over");
            Assert.StartsWith("== MainActivity", phone.Execute("tap btnSaveSR"));
            // The stored request must have that address as its incident address.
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
            // The map's graphic count must equal the number of rows in the request list.
            Assert.Contains("graphics " + Rows(list, "recyclerView") + ";", Line(phone.Execute("menu action_map"), "map:"));
            // Tapping the marker at SR-1004's position opens that request's summary fragment.
            var summary = phone.Execute("maptap gisMapView -93.3500 44.9475");
            Assert.Contains("SRMapViewFragment", summary.Split('\n')[0]);
            Assert.Contains("\"SR-1004\"", Line(summary, "txt_sr1"));
        }

        [Fact]
        public void IdentifyShowsTheFeatureAttributes()
        {
            using var phone = OpenTool("llAttribute");
            // Identify opens GisAttributeActivity, whose rows list each field name and value.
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
            // Picking the Assets row must not bring up the sync permission message.
            Assert.DoesNotContain("permission to sync", phone.Execute("row recyclerview 0"));
        }

        [Fact]
        public void AFeatureEditIsSavedAndIdentifiedAgain()
        {
            using var phone = OpenTool("llEditFeature");
            var form = phone.Execute("maptap gisMapView -93.342 44.943");
            // Input turns the AssetName caption into its input id before the new name is typed.
            phone.Execute("type " + Input(form, "AssetName") + " Valve Harbor and Pine North");
            Assert.Contains("toast: GIS Attributes updated", phone.Execute("tap gisFeatureSave"));
            // The edited feature is asset VLV-0001 in the store, so the save reached the asset
            // record.
            Assert.Equal("Valve Harbor and Pine North", server.Store.Assets.Single(a => a.AssetNumber == "VLV-0001").AssetName);

            // Leaving the edit tool and identifying at the same point must show the new name.
            phone.Execute("tap txtBack");
            phone.Execute("tap llAttribute");
            Assert.Contains("AssetName | Valve Harbor and Pine North", phone.Execute("maptap gisMapView -93.342 44.943"));
        }

        [Fact]
        public void AFeatureAddedWithTheAddToolIsFound()
        {
            // The phone is taken into a using on the next line, so it is disposed when the test
            // ends.
            var (added, form) = NewFeature("-93.336 44.946");
            using var phone = added;
            phone.Execute("type " + Input(form, "FACILITYID") + " HYD-0200");
            phone.Execute("type " + Input(form, "AssetName") + " Hydrant Mill Rd");
            phone.Execute("tap gisFeatureSave");

            phone.Execute("tap txtBack");
            phone.Execute("tap llAttribute");
            var found = phone.Execute("maptap gisMapView -93.336 44.946");
            Assert.Contains("FACILITYID | HYD-0200", found);
            Assert.Contains("AssetName | Hydrant Mill Rd", found);
        }

        [Fact]
        public void CreateNewAssetOnAnAddedFeatureSavesTheAsset()
        {
            var (added, form) = NewFeature("-93.337 44.947");
            using var phone = added;
            phone.Execute("type " + Input(form, "FACILITYID") + " HYD-0210");
            phone.Execute("tap gisFeatureSave");

            // The add-asset button fills the asset name with the feature's FACILITYID.
            Assert.Contains("\"HYD-0210\"", Line(phone.Execute("tap btnAddAsset"), "edtAssetName"));
            phone.Execute("tap edtAssetClass");
            phone.Execute("row category_recyclerview 0");
            phone.Execute("row category_recyclerview 0");
            phone.Execute("tap textViewNext");
            phone.Execute("tap edtAssetCategory");
            phone.Execute("row category_recyclerview 0");
            phone.Execute("tap textViewNext");
            Assert.Contains("toast: Asset created successfully", phone.Execute("tap btnSaveAsset"));
            // Exactly one stored asset has HYD-0210 as its unique value, and a second add for the
            // same feature is refused.
            Assert.Single(server.Store.Assets, a => a.UniqueValue == "HYD-0210");
            Assert.Contains("toast: Asset for the unique value already exists", phone.Execute("tap btnAddAsset"));
        }

        [Fact]
        public void AssetsSelectedOnASecondWorkOrdersMapAreAddedToThatOrder()
        {
            using var phone = BootBehindLogIn();
            phone.Execute("start MainActivity");
            // Another order's map is opened and left first: the second map must still offer its tools.
            phone.Execute("row recyclerView_common_list " + InspectionJobTests.RowOf(phone.Execute("menu mnuWO"), "| WO-1001 |"));
            phone.Execute("menu wo_MapView");
            // Moving to the service request menu leaves the first order's map before the second
            // order is opened.
            phone.Execute("menu mnuSR");
            phone.Execute("row recyclerView_common_list " + InspectionJobTests.RowOf(phone.Execute("menu mnuWO"), "| WO-1004 |"));
            phone.Execute("menu wo_MapView");
            phone.Execute("tap txtActionDone");
            phone.Execute("tap llSelection");
            // The multipoint tool takes two taps, and txtSave ends the selection.
            phone.Execute("tap llMPoint");
            phone.Execute("maptap gisMapView -93.3452 44.9441");
            phone.Execute("maptap gisMapView -93.3453 44.9442");
            phone.Execute("tap txtSave");
            // On a work order's map the selected asset list offers adding the assets to that
            // order.
            Assert.Contains("gisAssetAddToWO", phone.Execute("tap btnGisAssets"));
            phone.Execute("tap gisAssetAddToWO");
            phone.Execute("dialog Yes");

            var assets = phone.Execute("select viewpager 1");
            Assert.Contains("HYD-0001 | Hydrant Harbor St", assets);
            Assert.Contains("HYD-0003 | Hydrant Lateral Harbor St", assets);
            // The stored WO-1004 must now hold HYD-0003.
            Assert.Contains(server.Store.WorkOrders.Single(w => w.WONumber == "WO-1004").WorkOrderAssets, a => a.AssetNumber == "HYD-0003");
        }

        [Fact]
        public void TheAssetsLayerIsDownloadedReadOfflineAndDeleted()
        {
            // The first phone is disposed once the layer is downloaded, so the next map is a fresh
            // boot.
            using (var online = OpenMap())
                DownloadTheLayer(online);
            // Exactly one geodatabase file must be in the data folder after the download.
            Assert.Single(Directory.GetFiles(TestEnvironment.DataFolder, "*.geodatabase"));

            // The map opened again reads the local copy, which lacks an asset placed after the download.
            server.Store.Assets.Add(new WelveVo.Models.AssetInventory.AssetVM { AssetID = 950, DomainID = 1, AssetNumber = "HYD-0950", UniqueValue = "HYD-0950", AssetName = "Hydrant Late", IsActive = true,
                Address = new WelveVo.Models.Common.AddressVM { Address1 = "1 Mill Rd", Longitude = -93.333, Latitude = 44.949 } });
            using var phone = OpenTool("llAttribute");
            // The local copy has no feature at the new asset's point, and dismissing the message
            // lets the test go on.
            Assert.Contains("No feature found here.", phone.Execute("maptap gisMapView -93.333 44.949"));
            phone.Execute("dialog OK");
            phone.Execute("tap txtBack");
            phone.Execute("back");
            phone.Execute("tap txtActionDone");
            phone.Execute("tap llDownload");
            phone.Execute("tap txtdownloadlayer");
            phone.Execute("dialog Yes");
            Assert.Empty(Directory.GetFiles(TestEnvironment.DataFolder, "*.geodatabase"));

            // Without the local copy, identify reads the server's layer and finds the late asset.
            phone.Execute("tap txtActionDone");
            phone.Execute("tap llSelection");
            phone.Execute("tap llAttribute");
            Assert.Contains("FACILITYID | HYD-0950", phone.Execute("maptap gisMapView -93.333 44.949"));
        }

        [Fact]
        public void TheBasemapIsDownloadedRunOfflineAndDeleted()
        {
            // Basemap.tpk in the data folder is the file the basemap download writes.
            var package = Path.Combine(TestEnvironment.DataFolder, "Basemap.tpk");
            using (var online = OpenMap())
            {
                // The basemap button works once the layers are offline.
                DownloadTheLayer(online);
                online.Execute("type search_src_text 5 Lake Dr");
                online.Execute("enter search_src_text");
                // The offline basemap list shows three basemaps, and downloading with none picked
                // asks for a choice.
                Assert.Equal(3, Rows(BasemapButton(online), "offlineBasemapRecycler"));
                Assert.Contains("Select the basemap", online.Execute("tap offlineBasemapDownload"));
                online.Execute("dialog OK");
                online.Execute("row offlineBasemapRecycler 0");
                Assert.Contains("too small to download", online.Execute("tap offlineBasemapDownload"));
            }
            Assert.False(File.Exists(package));

            using (var online = OpenMap())
            {
                // On a fresh map without the search, the same download gives the Please Note
                // message and the map switches to Basemap.tpk.
                BasemapButton(online);
                online.Execute("row offlineBasemapRecycler 0");
                Assert.Contains("Please Note", online.Execute("tap offlineBasemapDownload"));
                Assert.Matches("layers Assets\\(Loaded\\);.*; basemap Basemap.tpk \\(Lakeside_Streets\\)", Line(online.Screen(), "map:"));
            }
            Assert.True(File.Exists(package));
            // The offline flag is kept in preferences, so the next boot starts on the package.
            Assert.True(Xamarin.Essentials.Preferences.Get("IsMapOffline", false));

            // Started again, the map runs on the package; a tap and a double tap identify from the offline layer.
            using var phone = OpenTool("llAttribute");
            // A new phone must come up on the package, and both a tap and a double tap must
            // identify HYD-0002 from the offline layer.
            Assert.Contains("basemap Basemap.tpk (Lakeside_Streets)", Line(phone.Screen(), "map:"));
            Assert.Contains("FACILITYID | HYD-0002", phone.Execute("maptap gisMapView -93.3391 44.9418"));
            phone.Execute("back");
            Assert.Contains("FACILITYID | HYD-0002", phone.Execute("mapdoubletap gisMapView -93.3391 44.9418"));
            phone.Execute("back");
            // The steps leave the tool and go back to the main map before the basemap button is
            // used again.
            phone.Execute("tap txtBack");
            phone.Execute("back");
            BasemapButton(phone);
            // Answering Yes deletes the package and brings the map back to the Streets basemap.
            Assert.Contains("basemap Streets", Line(phone.Execute("dialog Yes"), "map:"));
            Assert.False(File.Exists(package));
            // The downloaded layer is then deleted as well, so the test leaves neither file in the
            // data folder.
            phone.Execute("tap txtActionDone");
            phone.Execute("tap llDownload");
            phone.Execute("tap txtdownloadlayer");
            phone.Execute("dialog Yes");
        }
    }
}
