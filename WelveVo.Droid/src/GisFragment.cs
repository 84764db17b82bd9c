/*
 * Shows the ArcGIS map for several modules and decides what each map tap does from the current
 * tool index. InitializeMap reads the offline flags from preferences and loads the layers and
 * basemap. Once the map is assigned it plots either one detail record through Plot or the module's
 * whole list through PlotList. Tool methods such as PointClicked, PolygonClickedAsync,
 * GisEditAttributeClicked and GetFeatureLayers set selectedTabIndex, and OnMapClick then routes
 * each tap to drawing, spatial queries, reverse geocoding, attribute lookup or feature editing
 * before identifying plotted graphics. Query hits fill the shared GisHelper.gisAssets list behind
 * the assets button. Feature editing carries state through selectedFeatureTable, newFeature,
 * featureMapPoints and polygonCorners until SaveFeature applies the edits and ResetMap redraws,
 * while SaveMapOffline exports a tile package that its job callback can switch the map to.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Esri.ArcGISRuntime.Data;
using Field = Esri.ArcGISRuntime.Data.Field;
using LoadStatus = Esri.ArcGISRuntime.LoadStatus;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Location;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.Tasks.Geocoding;
using Esri.ArcGISRuntime.Tasks.Offline;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using WelveVo.Helpers;
using WelveVo.Mappers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Models.GIS;
using WelveVo.Models.Inspection;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Color = System.Drawing.Color;
using Environment = System.Environment;
using Path = System.IO.Path;
using Newtonsoft.Json;
using Debug = System.Diagnostics.Debug;
using Esri.ArcGISRuntime.Security;
using WelveVo.Services;

namespace WelveVo.Droid
{
    /// <summary>
    /// Members such as gisService, lookupService, userLayers, gisLayers, geocodeTask, myMap,
    /// graphicsOverlay, features, isDetail and the module records are not declared in this class
    /// and come through BaseGisFragment. This class connects that state to the map view, to the
    /// host EsriMapFragment's toolbar and to the user's taps.
    /// </summary>
    public class GisFragment : BaseGisFragment
    {
        /// <summary>
        /// Assigned in OnCreateView. Nearly every method here dereferences it without a null check,
        /// so they may run only after the view has been inflated.
        /// </summary>
        public MapView mapView;
        /// <summary>
        /// GetFeatureLayers refills this from userLayers on every call and uses it to decide which
        /// configured GIS layers are offered for feature creation.
        /// </summary>
        public List<AssetShapeFileVM> selectedLayers = new List<AssetShapeFileVM>();
        /// <summary>
        /// GetFeatureLayers rebuilds this list and hands it to FeatureLayerSelectionActivity
        /// through that activity's static field, not through the intent.
        /// </summary>
        public List<GISSublayerVM> hierarchySublayers = new List<GISSublayerVM>();

        /// <summary>
        /// Holds the basemap services fetched in the background by UpdateSL. It keeps its previous
        /// value, initially an empty list, when the device is offline or the fetch fails.
        /// </summary>
        public List<ServiceVM> serviceList = new List<ServiceVM>();

        /// <summary>
        /// Holds the feature currently being edited or just created. OnDrawHybrid and both
        /// CreateFeature overloads replace it, while ProcessFeature, DrawFeatureItems, SaveFeature
        /// and CreateAsset read it. Those readers therefore need it set first.
        /// </summary>
        public ArcGISFeature newFeature;
        /// <summary>
        /// Its nullness chooses the mode. OnDrawHybrid queries existing features and SaveFeature
        /// updates when it is null. A non-null value makes OnDrawHybrid draw new geometry and
        /// SaveFeature add the feature.
        /// </summary>
        public GISSublayerVM selectedLayer;

        /// <summary>
        /// The table being edited. LoadSelectedFeatureTable sets it from a layer URL for new
        /// features, and ProcessFeature sets it from newFeature's table for existing ones.
        /// CreateFeature, SaveMapClick, OnDrawHybrid and SaveFeature then read its geometry type
        /// and capabilities.
        /// </summary>
        private ServiceFeatureTable selectedFeatureTable;
        /// <summary>
        /// GetAddressSuggestions replaces this with a new list for each non-empty term and returns
        /// that same list instance to the caller.
        /// </summary>
        private List<string> searchItems;

        public FeatureType selectedFeatureType;

        public FeatureTemplate selectedFeatureTemplate;
        private GraphicsOverlay searchOverlay;
        /// <summary>
        /// Corners tapped in polygon mode, in tap order. The polygon query tool and polygon feature
        /// drawing both append here through OnDrawPolygon, which is why CreateFeature checks this
        /// list as well as featureMapPoints.
        /// </summary>
        private IList<MapPoint> polygonCorners = new List<MapPoint>();
        /// <summary>
        /// Vertices for the feature being drawn. OnDrawFeaturePoint replaces it with one point and
        /// OnDrawPolyline appends to it. CanAddFeature and GisEditAttributeClicked reset it so that
        /// a new drawing starts empty.
        /// </summary>
        private List<MapPoint> featureMapPoints = new List<MapPoint>();
        private PolylineBuilder polylineBuilder;
        /// <summary>
        /// Assigned only once OnDrawPolyline has at least two vertices. CreateFeature reads it for
        /// polyline layers, so an earlier drawing's line remains here until a new one replaces it.
        /// </summary>
        private Polyline polylineGeometry;
        /// <summary>
        /// OnDrawPolygon replaces this on every tap. OnSaveDraw and CreateFeature call ToGeometry
        /// on it, so at least one OnDrawPolygon tap must come before either of them.
        /// </summary>
        private PolygonBuilder polygonBuilder;

        /// <summary>
        /// Rebuilt on each multipoint tap, and used only to produce the geometry of the drawn
        /// graphic.
        /// </summary>
        MultipointBuilder multipointBuilder;

        /// <summary>
        /// Created by MultiPointClickedAsync in the map's spatial reference. The multipoint tool
        /// must therefore be started before any tap reaches OnDrawMultiPoint, which appends to this
        /// collection.
        /// </summary>
        PointCollection pointCollection;

        /// <summary>
        /// Set by SaveMapOffline from GetTilePath. The export job writes the tile package to this
        /// path.
        /// </summary>
        string _tilePath;

        private ProgressBar progressBar;

        private TextView progressBarText;

        /// <summary>
        /// Made visible with a navigation icon only for the AssetInventory module on the online
        /// path of InitializeMap. Otherwise it is hidden.
        /// </summary>
        private TextView btnGisGoToLocation;

        /// <summary>
        /// Shows the count of assets selected by the last query. Tapping it opens the asset list,
        /// whose result returns with request code 105.
        /// </summary>
        private TextView btnGisAssets;
        /// <summary>
        /// SaveFeature makes it visible when the user may add assets, and ClearMapGraphics hides
        /// it. Its click runs CreateAsset.
        /// </summary>
        public TextView btnAddAsset;
        /// <summary>
        /// Appended to geocoder suggestion terms. Only the AssetInventory online setup fills it, so
        /// other modules append an empty string after a space.
        /// </summary>
        private string defaultAddress = string.Empty;
        /// <summary>
        /// The current tap tool. -1 means no tool is armed, so map taps only identify plotted
        /// graphics. The tool methods below set the other values.
        /// </summary>
        public int selectedTabIndex = -1;

        /// <summary>
        /// Shared by OnMapClick and SaveMapOffline. Job_JobChanged dismisses whichever dialog this
        /// field refers to when the export finishes.
        /// </summary>
        Android.App.ProgressDialog progressDialog;

        /// <summary>
        /// Taken from AssetInventoryService.Instance when the fragment is constructed.
        /// </summary>
        public AssetInventoryService assetService;

        /// <summary>
        /// Android re-creates the fragment through this constructor, without its module.
        /// </summary>
        public GisFragment() : this(string.Empty)
        {
        }
        /// <summary>
        /// Stores the module that decides plotting, identify popups and which buttons get handlers.
        /// The names compared in this class are AssetInventory, WorkOrder, WorkOrderAssets,
        /// ServiceRequest, Inspection, ConditionAssesment and ConditionAssessment, plus the empty
        /// name.
        /// </summary>
        public GisFragment(string module)
        {
            this.moduleName = module;
            assetService = AssetInventoryService.Instance;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Inflates the layout, caches the views and picks the local geodatabase path. Map loading
        /// itself happens later, in InitializeMap. On an exception the error is shown and whatever
        /// view had been inflated, possibly null, is still returned.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = null;
            try
            {
                view = inflater.Inflate(WelveVo.Droid.Resource.Layout.gis_layout, container, false);
                mapView = view.FindViewById<MapView>(WelveVo.Droid.Resource.Id.gisMapView);
                progressBar = view.FindViewById<ProgressBar>(WelveVo.Droid.Resource.Id.progressBar);
                progressBarText = view.FindViewById<TextView>(WelveVo.Droid.Resource.Id.progressBarText);
                btnGisGoToLocation = view.FindViewById<TextView>(WelveVo.Droid.Resource.Id.btnGisLocation);

                // The local geodatabase file is named after the company code. "demo.geodatabase"
                // is used when no code is stored.
                string code = Preferences.Get("CompanyCode", string.Empty);
                // Codes made only of whitespace also fall back to the demo file, so the path
                // always ends in a usable file name.
                if (!string.IsNullOrEmpty(code) && !string.IsNullOrWhiteSpace(code))
                {
                    localGeoDBPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), $"{code}.geodatabase");
                }
                else
                {
                    localGeoDBPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "demo.geodatabase");
                }

                // Starts the background basemap-service fetch. It returns immediately when the
                // device is disconnected or the offline flag is set.
                UpdateSL();


                btnGisAssets = view.FindViewById<TextView>(WelveVo.Droid.Resource.Id.btnGisAssets);
                btnAddAsset = view.FindViewById<TextView>(WelveVo.Droid.Resource.Id.btnAddAsset);

                // Styles the assets button before hiding it. QueryFeatures makes it visible again
                // once a query selects assets, and HideSelectedAssetsButton updates its count.
                CustomColor.SetRoundedTextView(Activity, btnGisAssets, ShapeType.Rectangle, 18f, WelveVo.Droid.Resource.Color.white, WelveVo.Droid.Resource.Color.white, 0);

                (btnGisAssets as View).Visibility = ViewStates.Gone;

                // The asset buttons get click handlers only in work order detail, asset inventory,
                // or when the module name is empty.
                if ((isDetail && moduleName == "WorkOrder") || moduleName == "AssetInventory" || moduleName == "")
                {

                    // Sends the work order ID and the module name in the "data" bundle. The asset
                    // list answers in OnActivityResult under request code 105, where RemoveAsset
                    // and assetId are handled.
                    btnGisAssets.Click += (sender, e) =>
                    {
                        try
                        {
                            var detailActivity = new Intent(Activity.BaseContext, typeof(GisAssetListDisplayActivity));
                            var bundle = new Bundle();
                            // 0 is sent as the work order ID when there is no work order.
                            bundle.PutInt("WOID", workOrder != null ? workOrder.WOID : 0);
                            bundle.PutString("moduleName", moduleName);
                            detailActivity.PutExtra("data", bundle);
                            StartActivityForResult(detailActivity, 105);
                        }
                        catch (Exception exe)
                        {
                            var msg = QuarevikAMExceptionHelper.Handle(exe);
                            DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
                        }
                    };

                    // Offers to turn the last saved GIS feature into an inventory asset.
                    // SaveFeature reveals this button after writing a feature.
                    btnAddAsset.Click += (object s, EventArgs e2) =>
                    {
                        try
                        {
                            CreateAsset();
                        }
                        catch (Exception exe)
                        {
                            var msg = QuarevikAMExceptionHelper.Handle(exe);
                            DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
                        }
                    };
                }

            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
            return view;
        }

        /// <summary>
        /// Links the last saved GIS feature to a new inventory asset. It finds the user layer whose
        /// URI equals the feature's table source, reads that layer's unique column from the
        /// feature, and opens AddAssetActivity pre-filled only when no asset already uses that
        /// value. Each failed precondition shows the same toast asking for the GIS details. As an
        /// async void method, it handles its own errors in the catch below, and they never reach
        /// the click handler.
        /// </summary>
        private async void CreateAsset()
        {
            try
            {
                // newFeature is whatever was last created or edited. The asset is keyed on that
                // feature's value in the layer's unique column.
                var serviceFeatureTable = newFeature.FeatureTable as ServiceFeatureTable;
                if (serviceFeatureTable != null && serviceFeatureTable.Source != null && !string.IsNullOrEmpty(serviceFeatureTable.Source.AbsoluteUri))
                {
                    var uri = serviceFeatureTable.Source.AbsoluteUri;
                    // The layer is matched by exact string equality of the absolute URIs, so any
                    // difference in path text between the stored layer and the table source means
                    // no layer is found.
                    var layer = userLayers.Where(p => !string.IsNullOrEmpty(p.AbsoluteUri) && p.AbsoluteUri == uri).FirstOrDefault();
                    if (layer != null && !string.IsNullOrEmpty(layer.UniqueColumnName))
                    {
                        // The unique column is matched case-insensitively. A missing column gives
                        // a default pair, whose Value is null.
                        var assetNO = newFeature.Attributes.Where(p => p.Key.ToLower() == layer.UniqueColumnName.ToLower()).FirstOrDefault();

                        if (assetNO.Value == null)
                        {
                            Toast.MakeText(Activity, "Please insert and save the required details for ESRI GIS", ToastLength.Short).Show();

                        }
                        else
                        {
                            // A new asset is offered only when no existing asset already has this
                            // unique value, which prevents duplicates.
                            if (await gisService.GetAssetForUniqueValue(assetNO.Value.ToString()) == null)
                            {
                                var bundle = new Bundle();
                                bundle.PutBoolean("addNew", true);
                                bundle.PutBoolean("addNewChild", false);
                                bundle.PutBoolean("showUpdateAddressCells", true);
                                var model = new WelveVo.Models.AssetInventory.AssetVM();
                                // ShapeFileId ties the new asset to the matched user layer's ID,
                                // not to its ShapeFileID.
                                model.ShapeFileId = layer.ID;
                                // Both the unique value and the asset name are pre-filled with the
                                // GIS value.
                                model.UniqueValue = model.AssetName = assetNO.Value.ToString();
                                // The model travels as JSON in the "model" string, inside the
                                // "data" bundle, together with the three boolean flags above.
                                bundle.PutString("model", JsonConvert.SerializeObject(model));
                                var detailActivity = new Intent(Activity, typeof(AddAssetActivity));

                                detailActivity.PutExtra("data", bundle);
                                StartActivity(detailActivity);

                            }
                            else
                            {
                                Toast.MakeText(Activity, "Asset for the unique value already exists", ToastLength.Short).Show();

                            }
                        }
                    }
                    else
                    {
                        Toast.MakeText(Activity, "Please insert and save the required details for ESRI GIS", ToastLength.Short).Show();
                    }
                }
                else
                {
                    Toast.MakeText(Activity, "Please insert and save the required details for ESRI GIS", ToastLength.Short).Show();
                }
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Resets the inherited search box, when present, to an empty, unfocused query. The false
        /// argument means the empty query is not submitted as a search.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            try
            {
                if (searchView != null)
                {
                    searchView.SetQuery("", false);
                    searchView.ClearFocus();
                }
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Sets up the map. It picks where the layer list comes from by the offline flag. It then
        /// builds either an offline map from Basemap.tpk or an online map with geocoding,
        /// credentials, geodatabases and user layers, and finally hooks the double-tap and
        /// draw-status events. Handlers are attached with +=, so each run, including a retry from
        /// the error dialog, adds another set.
        /// </summary>
        public override async Task InitializeMap()
        {
            try
            {
                // Offline flags are reread from preferences on every initialisation, because other
                // screens and the export job persist them.
                Config.isMapOffline = Preferences.Get("IsMapOffline", false);
                Config.IS_OFFLINE = Preferences.Get("isOffline", false);
                Config.isLayerOffline = Preferences.Get("IsLayerOffline", false);

                await QuarevikAMMapPreferences.SetMapOptions();

                QuarevikAMMapPreferences.SetBaseMapOptions();

                // When the device is flagged offline, the shape-file layer list comes from the
                // local lookup repository. Online, it is refreshed from the server first.
                if (Config.IS_OFFLINE)
                {
                    assetLayers = await lookupRepository.GetAssetLayers();
                }
                else
                {
                    // Only the ShapeFiles group of the master lookups is requested, and the
                    // refreshed Config.MasterLookups.ShapeFiles is then read as the layer list.
                    await lookupService.FetchMasterLookups(false, new string[] { "ShapeFiles" });
                    assetLayers = Config.MasterLookups.ShapeFiles;
                    // Permissions are fetched only when online. They are cached as JSON in
                    // preferences for later use when offline.
                    if (!Config.IS_OFFLINE && QuarevikAMConnectivity.IsConnected())
                    {
                        var gisPermissions = await lookupService.FetchGISLayerPermissions();
                        Preferences.Set("GisPermission", JsonConvert.SerializeObject(gisPermissions));
                    }
                }

                // Offline-map mode sets up no geocoding, credentials or load-status handler, and
                // this branch never calls PlotList. A detail record is still plotted through the
                // ReloadLayers call inside LoadOfflineMap.
                if (Config.isMapOffline)
                {
                    // Restores the GIS layer list from preferences, because this branch does not
                    // ask the server for layers.
                    GetUserLayers();
                    defaultLocation = await locationManager.GetDefaultLocation();

                    // OnMapClick reads graphicsOverlay.Graphics on every tap, so an overlay must
                    // exist before the tap handler below can fire.
                    graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };

                    // Offline taps go through the same OnMapClick routing as online taps.
                    mapView.GeoViewTapped += async (sender, e) => { await OnMapClick(sender, e); };

                    // In offline-map mode the map is usable only when the exported Basemap.tpk
                    // exists. Otherwise an error is shown and no map is loaded.
                    if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Basemap.tpk")))
                    {
                        await LoadOfflineMap();
                    }
                    else
                    {
                        DialogAlert.Show(this.Activity, QuarevikAMCaption.Get("Common", "MsgMapNotAvailable"), QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                }
                else
                {
                    // The progress bar covers the slow online steps. The DrawStatusChanged handler
                    // attached further down hides it once drawing completes.
                    DisplayProgressBar(QuarevikAMCaption.Get("Common", "LblLoading"));

                    await FetchAdditionalLayers();

                    if (Config.isLayerOffline)
                    {
                        // For each user layer, the geodatabase path stored under "GeoDatabase" +
                        // ResourceDefinition is opened. Layers sharing a resource definition share
                        // the first geodatabase opened.
                        geoDatabases = new Dictionary<string, Geodatabase>();
                        foreach (var userlayer in userLayers)
                        {

                            var path = Preferences.Get("GeoDatabase" + userlayer.ResourceDefinition, string.Empty);
                            if (File.Exists(path))
                            {
                                var geodatabase = await Geodatabase.OpenAsync(path);
                                if (!geoDatabases.ContainsKey(userlayer.ResourceDefinition))
                                {
                                    geoDatabases.Add(userlayer.ResourceDefinition, geodatabase);
                                }
                            }



                        }
                    }

                    // geocodeTask serves OnApplySearch, the address suggestions and
                    // OnLocationClick's reverse geocode, and it is created only on this online
                    // path.
                    geocodeTask = await MapHelper.InitializeGeoCodeTask();
                    defaultLocation = await locationManager.GetDefaultLocation();

                    if (!string.IsNullOrEmpty(Config.EsriUrl))
                    {
                        await MapHelper.AddCredentials();
                    }
                    // The custom basemap option is offered only online with a second data source
                    // configured. ContainsKey guards against adding it twice on reinitialisation.
                    if (!string.IsNullOrEmpty(Config.DataSourceDefination2) && !Config.isLayerOffline)
                    {
                        QuarevikAMMapPreferences.customBasemapName = await gisService.GetUserBaseMap();
                        if (!QuarevikAMMapPreferences.baseMaps.ContainsKey("custom")) { QuarevikAMMapPreferences.baseMaps.Add("custom", "Custom Basemap"); }
                    }
                    // A fresh overlay is made here. Plot or PlotList fills it after the map loads,
                    // and the load handler attaches it.
                    graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };

                    // ReloadMap is given defaultLocation and the user layers are applied before
                    // the map is handed to the view, so the map arrives with its layers.
                    await ReloadMap(defaultLocation);
                    await ApplyLayersToMap();
                    mapView.Map = myMap;
                    // Plotting waits for the map to finish loading. Any other status only attaches
                    // the overlay.
                    mapView.Map.LoadStatusChanged += async (sender, e) =>
                    {

                        if (e.Status == LoadStatus.Loaded)
                        {

                            // Detail screens plot one record and zoom to it. List screens plot
                            // every record of the module.
                            if (isDetail)
                            {
                                await Plot();
                                ShowDetailItem();
                            }
                            else
                            {
                                await PlotList();
                            }
                        }
                        else
                        {
                            mapView.GraphicsOverlays.Add(graphicsOverlay);
                        }
                    };

                    mapView.GeoViewTapped += async (sender, e) => { await OnMapClick(sender, e); };

                    // The go-to-location button and defaultAddress are set up only for
                    // AssetInventory. Every other module gets the button hidden.
                    if (moduleName == "AssetInventory")
                    {
                        (btnGisGoToLocation as View).Visibility = ViewStates.Visible;

                        // Draws the navigation glyph from the bundled font in RoyalBlue at size 22
                        // as the button's left compound drawable.
                        btnGisGoToLocation.SetCompoundDrawables(new FontDrawable(this.Activity, QuarevikFont.Navigation, Android.Graphics.Color.RoyalBlue, 22, "quarevik.ttf"), null, null, null);
                        (btnGisGoToLocation as View).Click += (sender, e) => { ShowDeviceLocation(mapView); };
                        defaultAddress = QuarevikAMMapPreferences.GetDefaultAddress();
                    }
                    else
                    {
                        (btnGisGoToLocation as View).Visibility = ViewStates.Gone;
                    }



                }

                // A double tap goes through the same click handling. The event args are stored so
                // that the error retry can replay the tap.
                mapView.GeoViewDoubleTapped += async (sender, e) =>
                {
                    mapSender = sender;
                    mapInputEventArgs = e;
                    await OnGeoViewTapped(mapSender, mapInputEventArgs);
                };

                // Toggles the progress bar as drawing starts and stops. The work is marshalled
                // through RunOnUiThread because the event may be raised off the UI thread, and
                // Activity is checked first because the fragment can already be detached.
                mapView.DrawStatusChanged += (sender, e) =>
                {
                    try
                    {
                        if(Activity != null)
                        {
                            Activity.RunOnUiThread(() =>
                            {
                                if (e.Status == DrawStatus.InProgress)
                                {
                                    DisplayProgressBar(QuarevikAMCaption.Get("Common", "LblLoading"));
                                }
                                else
                                {
                                    HideProgressBar();
                                }
                            });
                        }
                       
                    }
                    catch (Exception e1)
                    {

                        var msg = QuarevikAMExceptionHelper.Handle(e1);
                        DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
                    }
                };
            }

            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                // The error dialog offers a retry that reruns the whole initialisation.
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await InitializeMap(); });

            }
        }

        /// <summary>
        /// Plots the single detail record for the current module. The matching list is reduced to
        /// that one item so that identify in OnMapClick can find it, and the helper's returned
        /// location goes into foccusLocation for ShowDetailItem. A module name outside the five
        /// cases plots nothing and leaves foccusLocation unchanged.
        /// </summary>
        private async Task Plot()
        {
            try
            {
                DisableMapClick();

                // Disabled layers are reset before plotting a single item.
                disabledLayers = new Dictionary<string, List<int>>();

                // The detail view matches "ConditionAssesment" while PlotList matches
                // "ConditionAssessment", so the spelling sets which branch runs.
                switch (moduleName)
                {
                    case "AssetInventory":
                        // Each list is cleared and refilled with one mapped item, because
                        // OnMapClick matches a tapped graphic's Id against these lists to choose a
                        // popup.
                        assetList.Clear();
                        assetList.Add(AssetMapper.Map_AssetListVM_AssetVM(asset));
                        foccusLocation = await PlotAsset(asset);
                        break;
                    case "WorkOrder":
                        workOrders.Clear();
                        workOrders.Add(WorkOrderMapper.Map_WorkOrderVM_WorkOrderListVM(workOrder));
                        foccusLocation = await PlotWorkOrder(workOrder);
                        break;
                    case "ServiceRequest":
                        serviceRequests.Clear();
                        serviceRequests.Add(ServiceRequestMappers.Map_ServiceRequestVM_ServiceRequestLisVM(serviceRequest));
                        foccusLocation = await PlotServiceRequest(serviceRequest);
                        break;
                    case "Inspection":
                        insList.Clear();

                        insList.Add(InspectionMapper.Map_InspectionVM_InspectionListVM(inspection));
                        foccusLocation = await PlotInspection(inspection);
                        break;
                    case "ConditionAssesment":
                        assessmentList.Clear();
                        assessmentList.Add(ConditionAssessmentMapper.Map_ConditionAssesmentVM_ConditionAssesmentListVM(assessment));
                        foccusLocation = await PlotCA(assessment);
                        break;
                }




            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }

        }

        /// <summary>
        /// Makes graphicsOverlay the only overlay and zooms to the plotted item. When no location
        /// was found, the viewpoint and IsPlotted stay as they were.
        /// </summary>
        private void ShowDetailItem()
        {
            mapView.GraphicsOverlays.Clear();
            mapView.GraphicsOverlays.Add(graphicsOverlay);

            if (foccusLocation != null)
            {
                // Focuses on the plotted item at a scale of 1:2500.
                mapView.SetViewpoint(new Viewpoint(foccusLocation, 2500));
                IsPlotted = true;
            }
        }

        /// <summary>
        /// Arms single-point selection as case 0 in OnMapClick and removes drawn graphics. The next
        /// tap runs OnDrawPoint.
        /// </summary>
        public void PointClicked()
        {
            try
            {
                selectedTabIndex = 0;
                mapView.GraphicsOverlays.Clear();
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await InitializeMap(); });

            }
        }

        /// <summary>
        /// Runs the multipoint tool in two presses. The first press starts collecting taps into a
        /// new pointCollection, and the second queries around every collected tap. As an async void
        /// method, its errors surface only through the catch below.
        /// </summary>
        public async void MultiPointClickedAsync(bool reload)
        {
            try
            {

                // With reload the tool just restarts. Otherwise the second press runs the query
                // for the collected points, or starts fresh when there are none.
                if (reload)
                {
                    pointCollection = new PointCollection(mapView.SpatialReference);
                    selectedTabIndex = 1;
                    mapView.GraphicsOverlays.Clear();
                }
                else
                {
                    if (pointCollection != null && pointCollection.Any())
                    {
                        await OnMultipointSaveDraw();
                        // QueryFeatures disarms the tool after any hit. After a miss the index
                        // stays 1, so further taps start collecting this fresh set of points.
                        pointCollection = new PointCollection(mapView.SpatialReference);
                    }
                    else
                    {
                        pointCollection = new PointCollection(mapView.SpatialReference);
                        selectedTabIndex = 1;
                        mapView.GraphicsOverlays.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await InitializeMap(); });

            }
        }

        /// <summary>
        /// Runs the polygon tool in the same two presses as the multipoint tool, with corners
        /// collected into polygonCorners and case 2 in OnMapClick.
        /// </summary>
        public async void PolygonClickedAsync(bool reload = false)
        {
            try
            {

                if (reload)
                {
                    polygonCorners = new List<MapPoint>();
                    selectedTabIndex = 2;
                    mapView.GraphicsOverlays.Clear();
                }
                else
                {
                    // The second press on the polygon tool queries the drawn shape. Pressing it
                    // with no corners starts a new drawing.
                    if (polygonCorners != null && polygonCorners.Any())
                    {
                        await OnSaveDraw();
                        // As with multipoint, a query that finds nothing leaves the index at 2, so
                        // the next taps begin a new polygon from an empty corner list.
                        polygonCorners = new List<MapPoint>();
                    }
                    else
                    {
                        polygonCorners = new List<MapPoint>();
                        selectedTabIndex = 2;
                        mapView.GraphicsOverlays.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await InitializeMap(); });

            }
        }

        /// <summary>
        /// Arms case 3. The next tap reverse-geocodes the point, pins it and opens the address
        /// dialog.
        /// </summary>
        public void CreateSRClicked()
        {
            try
            {
                selectedTabIndex = 3;
                mapView.GraphicsOverlays.Clear();
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await InitializeMap(); });

            }
        }

        /// <summary>
        /// Arms case 6. The next tap runs GetGISAttributes on a small envelope around the tapped
        /// point.
        /// </summary>
        public void GisAttributeClicked()
        {
            selectedTabIndex = 6;

            mapView.GraphicsOverlays.Clear();
        }

        /// <summary>
        /// Arms case 8 and empties featureMapPoints, so vertices from an earlier drawing are not
        /// reused while an existing feature is edited.
        /// </summary>
        public void GisEditAttributeClicked()
        {

            featureMapPoints = new List<MapPoint>();

            selectedTabIndex = 8;
            mapView.GraphicsOverlays.Clear();
        }

        /// <summary>
        /// Runs when the asset list screen returns RemoveAsset under request 105. It redraws from
        /// GisHelper.gisAssets as that list stands on return.
        /// </summary>
        public void RemoveSelectedAsset()
        {
            // Redraws from the cached features and the selected assets on a new overlay, so the
            // removed asset disappears.
            graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };

            PlotUniqueValueAssets(features, GisHelper.gisAssets);

            mapView.GraphicsOverlays.Clear();
            mapView.GraphicsOverlays.Add(graphicsOverlay);

            // Afterwards no tool is armed, and identify of plotted graphics is enabled.
            DisableMapClick();
            HideSelectedAssetsButton();
        }

        /// <summary>
        /// Keeps the assets button in step with GisHelper.gisAssets. It only updates the text or
        /// hides the button, and never makes it visible.
        /// </summary>
        public void HideSelectedAssetsButton()
        {
            if (GisHelper.gisAssets.Any())
            {
                // The button stays visible with an updated count while any selected assets remain.
                btnGisAssets.Text = GisHelper.gisAssets.Count.ToString() + QuarevikAMCaption.Get("Common", "LblAsset(s)");
            }
            else
            {
                (btnGisAssets as View).Visibility = ViewStates.Gone;
            }
        }
        #region Private Methods


        /// <summary>
        /// Runs in the background. RunOnUiThread queues an async lambda, so this method returns
        /// before the credential and the service list are fetched, and nothing waits for
        /// serviceList to be filled.
        /// </summary>
        internal void UpdateSL()
        {
            if (QuarevikAMConnectivity.IsConnected() && !Config.IS_OFFLINE)
            {
                Activity.RunOnUiThread(async () =>
                {
                    try
                    {

                        // ArcGIS Online without a token URL uses stored credentials. Otherwise the
                        // tiled basemap service URI is used as the offline basemap URL.
                        if (!string.IsNullOrEmpty(Config.OfflineBasemapUrl) && Config.IsArcGisOnline && string.IsNullOrEmpty(Config.EsriTokenUrl))
                        {
                            Config.ESRI_SERVICE_USERNAME = Config.EsriUserName;
                            // The stored password is kept encrypted and is decrypted only into the
                            // service password setting.
                            Config.ESRI_SERVICE_PASSWORD = Config.EsriPassword.DecryptStringAES();
                        }
                        else
                        {
                            // This overwrites OfflineBasemapUrl, which SaveMapOffline later uses
                            // as the base of the export URL.
                            Config.OfflineBasemapUrl = Config.TILED_BASEMAP_SERVICE_URI;
                        }


                        // The credential's token is what authorises the basemap service listing.
                        var credential = await MapHelper.GetCredential(new Uri(Config.OfflineBasemapUrl));
                        var tempServiceList = await gisService.GetBaseMapServices(credential.Token);
                        // Any failure is swallowed, leaving serviceList as it was.
                        serviceList = tempServiceList.services;
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Persists the given user layers and the current gisLayers as indented JSON under
        /// "UserLayers" and "GisLayers". GetUserLayers reads GisLayers back as the same
        /// List&lt;AssetShapeFileVM&gt; type, so both sides must agree on it.
        /// </summary>
        internal void SetUserLayers(List<AssetShapeFileVM> layers)
        {
            try
            {
                var json = JsonConvert.SerializeObject(layers, Newtonsoft.Json.Formatting.Indented);
                Preferences.Set("UserLayers", json);
                var gisLayerjson = JsonConvert.SerializeObject(gisLayers, Newtonsoft.Json.Formatting.Indented);
                Preferences.Set("GisLayers", gisLayerjson);
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Restores the layer state for offline-map use. OL_ProcessUserPrefLayers runs first, then
        /// gisLayers is replaced by whatever the stored "GisLayers" JSON yields.
        /// </summary>
        public void GetUserLayers()
        {
            OL_ProcessUserPrefLayers();
            gisLayers = new List<AssetShapeFileVM>();
            // Reads back the GisLayers JSON written by SetUserLayers.
            gisLayers = JsonConvert.DeserializeObject<List<AssetShapeFileVM>>(Preferences.Get("GisLayers", string.Empty));
        }

        /// <summary>
        /// Used by the double-tap handler. The retry replays the stored mapSender and
        /// mapInputEventArgs, which that handler sets to the same values it passes in.
        /// </summary>
        private async Task OnGeoViewTapped(object sender, GeoViewInputEventArgs e)
        {
            try
            {
                await OnMapClick(sender, e);
            }
            catch (Exception ex)
            {
                var msg = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), ex.GetType().ToString(), async () => { await OnGeoViewTapped(mapSender, mapInputEventArgs); });
            }
        }

        /// <summary>
        /// Adds the user's preferred layers. Any failure becomes an error dialog here, so callers
        /// carry on to plotting and overlay setup even when layers fail.
        /// </summary>
        private async Task ApplyLayersToMap()
        {
            try
            {

                await AddUserPreferenceLayers();
            }
            catch (Exception e)
            {
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Plots every record of the current module, then makes graphicsOverlay the only overlay
        /// and sets IsPlotted so that OnMapClick starts identifying. A module that matches no case
        /// plots nothing but still sets IsPlotted.
        /// </summary>
        public async Task PlotList()
        {
            try
            {
                switch (moduleName)
                {
                    case "AssetInventory":
                        await PlotAssets();
                        break;

                    case "WorkOrder":
                        await PlotWorkOrders();
                        break;
                    case "Inspection":
                        await PlotInspections();
                        break;
                    case "ConditionAssessment":
                        await PlotConditionAssessments();
                        break;
                    case "ServiceRequest":
                        PlotServiceRequests();
                        break;

                }

                mapView.GraphicsOverlays.Clear();
                mapView.GraphicsOverlays.Add(graphicsOverlay);
                IsPlotted = true;
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Drops the asset selection and every drawn graphic and hides both asset buttons. The view
        /// is left with one new, empty overlay.
        /// </summary>
        public void ClearMapGraphics()
        {
            try
            {
                GisHelper.gisAssets = new List<AssetListVM>();
                (btnGisAssets as View).Visibility = ViewStates.Gone;
                (btnAddAsset as View).Visibility = ViewStates.Gone;
                graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };
                mapView.GraphicsOverlays.Clear();
                mapView.GraphicsOverlays.Add(graphicsOverlay);
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Handles every single and double tap under one progress dialog. Tools read the tap from
        /// mapInputEventArgs rather than from a parameter, which is why each case stores it first.
        /// </summary>
        private async Task OnMapClick(object sender, GeoViewInputEventArgs e)
        {
            progressDialog = ProgressBarLoader.show(this.Activity, "Please wait...");
            try
            {
                // Tab indexes are set by the tool methods: 0 for a point (PointClicked), 1 for
                // multipoint, 2 for polygon, 3 for a service request location, 6 for attributes, 7
                // for adding a feature (GetFeatureLayers) and 8 for editing an attribute feature.
                // 4 is set by AddGisBaseMapAsync and is not handled here.
                switch (selectedTabIndex)
                {
                    case 0:
                        mapInputEventArgs = e;
                        await OnDrawPoint();
                        // EnableSave(true) is passed only for the tools that build a shape over
                        // several taps (cases 1, 2 and 7), so the host's save action can finish
                        // that shape.
                        EnableSave(false);
                        break;
                    case 1:
                        mapInputEventArgs = e;
                        OnDrawMultiPoint(e);
                        EnableSave(true);
                        break;
                    case 2:
                        mapInputEventArgs = e;
                        OnDrawPolygon(e);
                        EnableSave(true);
                        break;
                    case 3:
                        mapInputEventArgs = e;
                        await OnLocationClick();
                        EnableSave(false);
                        break;
                    case 6:
                        mapInputEventArgs = e;
                        await GetGISAttributes();
                        EnableSave(false);
                        break;
                    case 7:
                        mapInputEventArgs = e;
                        await OnDrawHybrid(e);
                        EnableSave(true);
                        break;
                    case 8:
                        // Edit mode clears selectedLayer so that OnDrawHybrid queries existing
                        // features instead of drawing new geometry.
                        selectedLayer = null;
                        mapInputEventArgs = e;
                        await OnDrawHybrid(e);
                        EnableSave(false);
                        break;
                }

                // Identify runs after the tool handling, so one tap can both draw and open a
                // detail popup. Only the top graphic within 10 pixels is used, and at most 2
                // results are requested.
                if (graphicsOverlay.Graphics.Any() && IsPlotted)
                {
                    var result = await mapView.IdentifyGraphicsOverlayAsync(graphicsOverlay, e.Position, 10, false, 2);

                    if (result != null && result.Graphics.Count > 0)
                    {
                        var graphic = result.Graphics.FirstOrDefault();

                        if (graphic.Attributes.Any())
                        {
                            // Plotted graphics are expected to carry an "Id" attribute. The same
                            // integer is then matched against service request, work order, asset,
                            // inspection and assessment IDs. When IDs coincide across lists, more
                            // than one popup can open.
                            int id = Convert.ToInt32(graphic.Attributes["Id"].ToString());

                            // Service requests are checked in every mode, before the
                            // module-specific checks below.
                            var SR = serviceRequests.FirstOrDefault(x => x.SRID == id);
                            if (SR != null)
                            {
                                SRMapViewFragment floatFragment = new SRMapViewFragment(SR);
                                floatFragment.Show(FragmentManager, floatFragment.Tag);
                            }

                            // In detail mode a work order asset match wins over a work order
                            // match, so only one of the two popups opens.
                            if (isDetail && workOrder != null)
                            {
                                var WA = workOrder.WorkOrderAssets.FirstOrDefault(x => x.AssetID == id);
                                var WO = workOrders.FirstOrDefault(x => x.WOID == id);

                                if (WA != null)
                                {
                                    AssetMapViewFragment floatFragment = new AssetMapViewFragment(WA, true, null);
                                    floatFragment.Show(FragmentManager, floatFragment.Tag);
                                }
                                else if (WO != null)
                                {
                                    WOMapViewFragment floatFragment = new WOMapViewFragment(WO);
                                    floatFragment.Show(FragmentManager, floatFragment.Tag);
                                }
                            }
                            else
                            {

                                var WO = workOrders.FirstOrDefault(x => x.WOID == id);
                                if (WO != null)
                                {
                                    WOMapViewFragment floatFragment = new WOMapViewFragment(WO);
                                    floatFragment.Show(FragmentManager, floatFragment.Tag);
                                }
                            }

                            if (isDetail)
                            {
                                if (inspection != null && inspection.Asset != null)
                                {
                                    AssetMapViewFragment floatFragment = new AssetMapViewFragment(null, false, AssetMapper.Map_AssetListVM_CommonVM(inspection.Asset));
                                    floatFragment.Show(FragmentManager, floatFragment.Tag);
                                }
                                else if (assessment != null && assessment.Asset != null)
                                {
                                    AssetMapViewFragment floatFragment = new AssetMapViewFragment(null, false, AssetMapper.Map_AssetListVM_CAVM(assessment.Asset));
                                    floatFragment.Show(FragmentManager, floatFragment.Tag);
                                }
                            }
                            else
                            {
                                var Ins = insList.FirstOrDefault(x => x.InspectionID == id);
                                if (Ins != null)
                                {
                                    CAInspectionMapViewFragment floatFragment = new CAInspectionMapViewFragment(Ins);
                                    floatFragment.Show(FragmentManager, floatFragment.Tag);
                                }

                                var CA = assessmentList.FirstOrDefault(x => x.AssesmentID == id);
                                if (CA != null)
                                {
                                    CAInspectionMapViewFragment floatFragment = new CAInspectionMapViewFragment(CA);
                                    floatFragment.Show(FragmentManager, floatFragment.Tag);
                                }
                            }

                            // Assets are checked last and in every mode, so an asset popup can
                            // open alongside one already opened above.
                            var A = assetList.FirstOrDefault(a => a.AssetID == id);
                            if (A != null)
                            {
                                AssetMapViewFragment floatFragment = new AssetMapViewFragment(null, false, A);
                                floatFragment.Show(FragmentManager, floatFragment.Tag);
                            }




                        }
                    }
                }
                ProgressBarLoader.Dismiss(progressDialog);
            }
            catch (Exception exe)
            {
                // Errors from a tool or from identify end here, and only the progress dialog is
                // dismissed. The user sees no message.
                ProgressBarLoader.Dismiss(progressDialog);
            }
        }

        /// <summary>
        /// Forwards to the host EsriMapFragment found by its tag. When that fragment is absent,
        /// nothing happens.
        /// </summary>
        private void EnableSave(bool v)
        {
            EsriMapFragment fragment = (EsriMapFragment)this.Activity.SupportFragmentManager.FindFragmentByTag("EsriMapFragment");

            fragment?.EnabledSave(v);
        }

        /// <summary>
        /// Returns suggestions for the search box from one of two sources, chosen by the
        /// ValidateGISAddress company option.
        /// </summary>
        public async Task<List<string>> GetAddressSuggestions(string searchTerm)
        {
            try
            {

                if (!string.IsNullOrEmpty(searchTerm))
                {
                    searchItems = new List<string>();

                    var validateGISAddress = lookupService.GetCompanyOption("ValidateGISAddress");

                    // The option is compared case-insensitively with "true". Any other value, or
                    // no option at all, uses the geocoder instead.
                    if (!string.IsNullOrEmpty(validateGISAddress) && validateGISAddress.ToLower() == "true")
                    {
                        // Validated addresses come from the lookup service, capped at 20 results.
                        var tempAddress = await lookupService.FetchAddresses(20, searchTerm);

                        if (tempAddress != null && tempAddress.Any())
                        {
                            searchItems.AddRange(tempAddress.Select(t => t.Address).ToList());
                        }
                    }
                    else
                    {
                        // Without GIS address validation, the default address is appended to the
                        // term to narrow the geocoder's suggestions.
                        string tempAddress = searchTerm + " " + defaultAddress;
                        if (geocodeTask != null)
                        {
                            // Each geocoder suggestion contributes only its label text, in the
                            // order the geocoder returned them.
                            foreach (SuggestResult item in await geocodeTask.SuggestAsync(tempAddress))
                            {
                                searchItems.Add(item.Label);
                            }
                        }
                    }

                }
                // An empty search term returns the previous searchItems, which may be null.
                return searchItems;
            }
            catch (Exception e)
            {
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await GetAddressSuggestions(searchTerm); });
                return null;
            }
        }

        /// <summary>
        /// Geocodes the search text, rebuilds the map centred on the first hit at 1:2500 and drops
        /// a pin there. For a service request with both coordinates, its marker goes on a separate
        /// overlay. The progress bar is hidden directly only on the no-result and error paths. On
        /// success the draw-status handler hides it.
        /// </summary>
        public async Task OnApplySearch()
        {
            try
            {
                // When the host is unreachable the method returns without any message or map
                // change.
                if (Connectivity.IsHostReachable())
                {
                    DisplayProgressBar(QuarevikAMCaption.Get("Common", "LblLoading"));
                    // geocodeTask is created only on the online path of InitializeMap.
                    IReadOnlyList<GeocodeResult> searchedLocation = await geocodeTask.GeocodeAsync(searchFilter);
                    if (searchedLocation != null && searchedLocation.Count > 0)
                    {
                        var bitmap = BitmapFactory.DecodeResource(this.Activity.Resources, Resource.Mipmap.ic_map_point);
                        // The pin is a 30 by 30 picture marker built from the bundled map-point
                        // bitmap.
                        PictureMarkerSymbol markerSymbol = await PictureMarkerSymbol.CreateAsync(ConvertBitMapToStream(bitmap));
                        markerSymbol.Height = 30;
                        markerSymbol.Width = 30;

                        // Only the first geocode result is used.
                        Graphic pointGraphic = new Graphic(searchedLocation[0].DisplayLocation, markerSymbol);

                        // The 2500 scale is applied here and again with SetViewpoint at the end,
                        // after the layers have been reapplied.
                        await ReloadMap(searchedLocation[0].DisplayLocation);
                        mapView.Map = myMap;
                        await mapView.SetViewpointScaleAsync(2500);


                        graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };
                        GraphicsOverlay SROverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };

                        if (moduleName == "ServiceRequest" && serviceRequest != null)
                        {
                            if (serviceRequest.IncidentAddress.Latitude.HasValue)
                            {
                                if (serviceRequest.IncidentAddress.Longitude.HasValue)
                                {
                                    IsPlotted = true;
                                    // Longitude is passed before latitude when the address
                                    // geometry is built.
                                    var geometry = CommonBaseGis.GenerateAddressGeometry(serviceRequest.IncidentAddress.Longitude.Value, serviceRequest.IncidentAddress.Latitude.Value);

                                    var marker = await GetBlueMarker();
                                    GenerateSRDetailMarker(geometry, serviceRequest, marker);

                                    Graphic WAGraphic = new Graphic(geometry, marker);
                                    WAGraphic.Attributes.Add("ID", serviceRequest.SRID);
                                    WAGraphic.Attributes.Add("SRNumber", serviceRequest.SRNumber);
                                    WAGraphic.Attributes.Add("Address", serviceRequest.IncidentAddress.Address);
                                    WAGraphic.Attributes.Add("SRStatus", serviceRequest.SRStatus);
                                    WAGraphic.Attributes.Add("SRStatusColor", serviceRequest.SRStatusColor);
                                    WAGraphic.Attributes.Add("SRDate", serviceRequest.SRDate);
                                    SROverlay.Graphics.Add(WAGraphic);
                                }
                            }

                        }

                        graphicsOverlay.Graphics.Add(pointGraphic);
                        searchOverlay = new GraphicsOverlay();
                        // searchOverlay refers to the same overlay object as graphicsOverlay, not
                        // a copy.
                        searchOverlay = graphicsOverlay;
                        await ApplyLayersToMap();
                        mapView.GraphicsOverlays.Clear();
                        mapView.GraphicsOverlays.Add(graphicsOverlay);
                        // SROverlay is added after graphicsOverlay, so the service request marker
                        // draws above the search pin.
                        mapView.GraphicsOverlays.Add(SROverlay);
                        mapView.SetViewpoint(new Viewpoint(searchedLocation[0].DisplayLocation, 2500d));
                    }
                    else
                    {
                        DialogAlert.Show(Activity, "Invalid Address", QuarevikAMCaption.Get("Common", "TitleError"));
                        HideProgressBar();
                    }
                }
            }
            catch (Exception e)
            {
                HideProgressBar();
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await OnApplySearch(); });
            }
        }

        /// <summary>
        /// Opens the layer picker. The choice comes back through OnActivityResult with request code
        /// 809.
        /// </summary>
        public void AddLayers()
        {
            try
            {
                // The layer picker is blocked while layers or the map are still loading.
                if (!IsLayersLoading && !isMapLoading)
                {
                    var data = new Bundle();
                    // The picker receives the full configured gisLayers list as JSON, not only the
                    // layers the user has already chosen.
                    data.PutString("hierarchySublayers", Newtonsoft.Json.JsonConvert.SerializeObject(gisLayers.ToList()));

                    Intent mapfilterActivity = new Intent(this.Activity, typeof(GisLayerSelectActivity));
                    mapfilterActivity.PutExtra("data", data);
                    StartActivityForResult(mapfilterActivity, 809);
                }
                else
                {
                    DialogAlert.Show(this.Activity, QuarevikAMCaption.Get("Common", "LblFeatureBeingApplied"), QuarevikAMCaption.Get("Common", "LblPleaseWait"));
                }
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Opens the basemap picker under request 810 with the saved basemap and the baseMaps
        /// dictionary, which includes the "custom" entry when InitializeMap added it.
        /// selectedTabIndex 4 matches no OnMapClick case, so taps only identify while this choice
        /// is pending.
        /// </summary>
        public async void AddGisBaseMapAsync()
        {
            try
            {
                selectedTabIndex = 4;
                // The saved basemap name is fetched so that the picker can preselect it.
                var baseMap = await gisService.GetUserBaseMap();
                var data = new Bundle();

                data.PutString("selectedBaseMap", baseMap);
                data.PutString("BaseMaps", Newtonsoft.Json.JsonConvert.SerializeObject(QuarevikAMMapPreferences.baseMaps));

                Intent mapfilterActivity = new Intent(this.Activity, typeof(GisBaseMapSelectActivity));
                mapfilterActivity.PutExtra("data", data);
                StartActivityForResult(mapfilterActivity, 810);
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Draws the pending point feature at the last tap. CreateFeature later takes a point's
        /// geometry from mapInputEventArgs as well, so the drawn marker and the created point sit
        /// at the same spot.
        /// </summary>
        private void OnDrawFeaturePoint()
        {
            try
            {
                graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };

                var markerSymbol = new SimpleMarkerSymbol { Color = Color.Red, Size = 10 };
                featureMapPoints = new List<MapPoint>();

                // This is a fresh single-point list, so a point feature keeps only the most recent
                // tap.
                featureMapPoints.Add(new MapPoint(mapInputEventArgs.Location.X, mapInputEventArgs.Location.Y));


                Graphic pointGraphic = new Graphic(mapInputEventArgs.Location, markerSymbol);
                graphicsOverlay.Graphics.Add(pointGraphic);

                mapView.GraphicsOverlays.Clear();
                mapView.GraphicsOverlays.Add(graphicsOverlay);
            }
            catch (Exception e)
            {
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), () => { OnDrawFeaturePoint(); });
            }

        }

        /// <summary>
        /// Adds one polyline vertex per tap for a new feature. Only the newest vertex marker and
        /// the full line are visible, because each tap creates a new overlay that holds just those
        /// two graphics.
        /// </summary>
        private void OnDrawPolyline(GeoViewInputEventArgs e)
        {
            try
            {
                // The polyline builder is rebuilt from every collected point on each tap.
                // polylineGeometry is only set once two or more points exist, and CreateFeature
                // relies on that.
                polylineBuilder = new PolylineBuilder(mapView.SpatialReference);
                // Points are appended and never removed here. A new drawing depends on
                // CanAddFeature or GisEditAttributeClicked resetting the list.
                featureMapPoints.Add(e.Location);

                var markerSymbol = new SimpleMarkerSymbol { Style = SimpleMarkerSymbolStyle.Circle, Color = Color.Red, Size = 10 };
                Graphic pointGraphic = new Graphic(e.Location, markerSymbol);
                graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };
                graphicsOverlay.Graphics.Add(pointGraphic);



                // For example, after the third tap the builder holds three vertices and the drawn
                // line has two segments. After the first tap only a marker appears.
                if (featureMapPoints.Count > 1)
                {
                    polylineBuilder.AddPoints(featureMapPoints);
                    polylineGeometry = polylineBuilder.ToGeometry();

                    var lineSymbol = new SimpleLineSymbol { Style = SimpleLineSymbolStyle.Solid, Color = Color.Red, Width = 2 };

                    var lineGraphic = new Graphic(polylineGeometry, lineSymbol);
                    graphicsOverlay.Graphics.Add(lineGraphic);
                }

                mapView.GraphicsOverlays.Clear();
                mapView.GraphicsOverlays.Add(graphicsOverlay);
            }
            catch (Exception exe)
            {
                HideProgressBar();
                var msg = QuarevikAMExceptionHelper.Handle(exe);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"), exe.GetType().ToString(), () => { OnDrawPolyline(e); });
            }
        }

        /// <summary>
        /// Selects assets near one tap. It queries a small envelope around mapInputEventArgs
        /// through QueryFeatures, which updates GisHelper.gisAssets and the assets button.
        /// </summary>
        private async Task OnDrawPoint()
        {
            try
            {
                DisplayProgressBar(QuarevikAMCaption.Get("Common", "LblLoading"));

                graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };

                QueryParameters queryParams = new QueryParameters();
                // The search tolerance is 5 screen pixels expressed in map units. For example, at
                // 2 map units per pixel the tolerance is 10, giving a 20 x 20 unit envelope
                // centred on the tap.
                double locationTolerance = 5 * mapView.UnitsPerPixel;
                var envlp = new Envelope(mapInputEventArgs.Location.X - locationTolerance, mapInputEventArgs.Location.Y - locationTolerance, mapInputEventArgs.Location.X + locationTolerance, mapInputEventArgs.Location.Y + locationTolerance, mapView.Map.SpatialReference);
                queryParams.Geometry = envlp;
                // Intersects returns any feature touching the envelope, not only features lying
                // fully inside it.
                queryParams.SpatialRelationship = SpatialRelationship.Intersects;
                // Query the feature table.  
                await QueryFeatures(queryParams, false);
                mapView.GraphicsOverlays.Clear();
                mapView.GraphicsOverlays.Add(graphicsOverlay);
                HideProgressBar();
            }
            catch (Exception e)
            {
                HideProgressBar();
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await OnDrawPoint(); });

            }

        }

        /// <summary>
        /// Appends the tap and redraws every collected point as one multipoint graphic. The query
        /// waits for the second press of the tool.
        /// </summary>
        private void OnDrawMultiPoint(GeoViewInputEventArgs e)
        {
            try
            {
                // Points are added in tap order, in the collection's spatial reference, which is
                // the map view's.
                pointCollection.Add(e.Location);

                graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };
                var multiPoint = new Multipoint(pointCollection);

                multipointBuilder = new MultipointBuilder(multiPoint);
                var markerSymbol = new SimpleMarkerSymbol { Style = SimpleMarkerSymbolStyle.Circle, Color = Color.Red, Size = 10 };
                var multipointGraphic = new Graphic(multipointBuilder.ToGeometry(), markerSymbol);
                graphicsOverlay.Graphics.Add(multipointGraphic);
                mapView.GraphicsOverlays.Clear();
                mapView.GraphicsOverlays.Add(graphicsOverlay);
            }
            catch (Exception exe)
            {
                var msg = QuarevikAMExceptionHelper.Handle(exe);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Queries around each collected point in turn. It has no catch of its own, so a failure
        /// propagates to MultiPointClickedAsync, whose catch shows the error.
        /// </summary>
        private async Task OnMultipointSaveDraw()
        {
            progressBarText.Text = QuarevikAMCaption.Get("Common", "LblQueryFeature");
            DisplayProgressBar(QuarevikAMCaption.Get("Common", "LblQueryFeature"));

            graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };
            // The selected-asset list is reset once before the loop. Assets from all the points
            // are appended to this one list.
            GisHelper.gisAssets = new List<AssetListVM>();

            foreach (var item in pointCollection)
            {
                QueryParameters queryParams = new QueryParameters();

                // UnitsPerPixel is read for each point, so the tolerance follows the scale at
                // query time rather than the scale when each point was tapped.
                double locationTolerance = 5 * mapView.UnitsPerPixel;

                // Each multipoint vertex gets its own 5-pixel envelope and its own query.
                // QueryFeatures is called with isMultipoint true so that results accumulate rather
                // than replace each other.
                var env = new Envelope(item.X - locationTolerance, item.Y - locationTolerance, item.X + locationTolerance, item.Y + locationTolerance, mapView.SpatialReference);

                // Unlike OnDrawPoint, no spatial relationship is set here, so the query parameters
                // keep their default.
                queryParams.Geometry = env;
                // The overlay is replaced on the map after every point, so the map updates as each
                // point's query completes.
                await QueryFeatures(queryParams, false, true);
                mapView.GraphicsOverlays.Clear();
                mapView.GraphicsOverlays.Add(graphicsOverlay);
            }

            HideProgressBar();
        }

        /// <summary>
        /// Serves both the polygon query tool and the drawing of a new polygon feature, which is
        /// why both write to polygonCorners.
        /// </summary>
        public void OnDrawPolygon(GeoViewInputEventArgs e)
        {
            try
            {
                // A new builder is created on every tap and filled with all corners collected so
                // far. The builder always holds the full polygon at that moment.
                polygonBuilder = new PolygonBuilder(mapView.SpatialReference);

                // The corner is added before the count check, so the second tap already draws the
                // first outline.
                polygonCorners.Add(e.Location);
                var markerSymbol = new SimpleMarkerSymbol { Style = SimpleMarkerSymbolStyle.Circle, Color = Color.Red, Size = 15 };
                Graphic pointGraphic = new Graphic(e.Location, markerSymbol);
                graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };
                graphicsOverlay.Graphics.Add(pointGraphic);

                // The outline is drawn only once there are at least two corners. With a single
                // corner, only its marker is drawn.
                if (polygonCorners.Count > 1)
                {
                    polygonBuilder.AddPoints(polygonCorners);
                    Polygon sampleGeometry = polygonBuilder.ToGeometry();
                    // Color.Empty gives the fill no colour, so only the red outline, 2 wide, is
                    // visible over the map.
                    SimpleFillSymbol sampleFillSymbol = new SimpleFillSymbol { Style = SimpleFillSymbolStyle.Solid, Color = Color.Empty, Outline = new SimpleLineSymbol { Style = SimpleLineSymbolStyle.Solid, Color = Color.Red, Width = 2 } };
                    Graphic sampleGraphic = new Graphic(sampleGeometry, sampleFillSymbol);
                    graphicsOverlay.Graphics.Add(sampleGraphic);
                }

                mapView.GraphicsOverlays.Clear();
                mapView.GraphicsOverlays.Add(graphicsOverlay);
            }
            catch (Exception exe)
            {
                var msg = QuarevikAMExceptionHelper.Handle(exe);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Runs the query for the drawn polygon. PolygonClickedAsync calls it only when
        /// polygonCorners has at least one point.
        /// </summary>
        private async Task OnSaveDraw()
        {
            try
            {

                progressBarText.Text = QuarevikAMCaption.Get("Common", "LblQueryFeature");
                DisplayProgressBar(QuarevikAMCaption.Get("Common", "LblQueryFeature"));

                graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };
                var polygon = polygonBuilder.ToGeometry();

                // Only the polygon's extent is used as the query geometry. Features inside the
                // bounding rectangle but outside the drawn shape are also returned.
                var queryParams = new QueryParameters
                {
                    Geometry = polygon.Extent
                };

                // This query replaces the asset selection, because isMultipoint keeps its default
                // of false.
                await QueryFeatures(queryParams, false);
                HideProgressBar();
                mapView.GraphicsOverlays.Clear();
                mapView.GraphicsOverlays.Add(graphicsOverlay);
                HideProgressBar();
            }
            catch (Exception e)
            {
                HideProgressBar();
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await OnSaveDraw(); });
            }
        }

        /// <summary>
        /// The query step shared by point, multipoint and polygon selection. QueryFeaturesAsync
        /// returns a result with Count and Assets, and isPaged is passed through unchanged. The
        /// asset list is replaced or extended, the button shows its count, and any hit disarms the
        /// tool.
        /// </summary>
        private async Task QueryFeatures(QueryParameters queryParams, bool isPaged, bool isMultipoint = false)
        {
            try
            {
                DisplayProgressBar(QuarevikAMCaption.Get("Common", "LblLoading"));

                var result = await QueryFeaturesAsync(queryParams, isPaged);

                if (result.Count > 0)
                {
                    // Selected assets are collected only for the WorkOrder, WorkOrderAssets and
                    // empty module names. In other modules the button count below reflects
                    // whatever the list already held.
                    if (moduleName == "WorkOrder" || moduleName == "WorkOrderAssets" || moduleName == "")
                    {

                        // In multipoint mode results are appended across repeated calls. Otherwise
                        // each query replaces the previous selection.
                        if (isMultipoint)
                        {
                            // AddRange keeps duplicates, so an asset found around two different
                            // multipoint taps is listed twice and counted twice on the button.
                            GisHelper.gisAssets.AddRange(result.Assets);
                        }
                        else
                        {
                            GisHelper.gisAssets = result.Assets;
                        }

                    }

                }
                if (GisHelper.gisAssets.Count > 0)
                {
                    btnGisAssets.Text = GisHelper.gisAssets.Count.ToString() + QuarevikAMCaption.Get("Common", "LblAsset(s)");
                    (btnGisAssets as View).Visibility = ViewStates.Visible;
                }
                else
                {
                    (btnGisAssets as View).Visibility = ViewStates.Gone;
                    // The no-asset toast also appears when features were found but none of them
                    // mapped to assets.
                    Toast.MakeText(Activity, QuarevikAMCaption.Get("Common", "LblNoAssetAvail"), ToastLength.Short).Show();
                }

                // Any hit ends the current drawing mode. DisableMapClick resets selectedTabIndex
                // to -1, so further taps draw nothing until a tool is picked again.
                if (result.Count > 0)
                {
                    DisableMapClick();

                }

                HideProgressBar();
            }
            catch (Exception e)
            {
                HideProgressBar();
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await OnSaveDraw(); });
            }


        }

        /// <summary>
        /// Besides disarming the tool, this sets IsPlotted, so identify in OnMapClick runs from
        /// then on even if nothing has been plotted yet.
        /// </summary>
        private void DisableMapClick()
        {
            try
            {
                // -1 matches no case in OnMapClick, so map taps only reach the plotted-graphic
                // identify step.
                selectedTabIndex = -1;

                // Setting IsPlotted here lets map taps reach the identify step of OnMapClick.
                IsPlotted = true;
            }
            catch (Exception e)
            {
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Reverse-geocodes the tap. When an address is found, it pins the spot and opens the
        /// address dialog with the module, the address label and the tap's offset from the view
        /// centre.
        /// </summary>
        private async Task OnLocationClick()
        {

            try
            {
                IReadOnlyList<GeocodeResult> selectedLocation = new List<GeocodeResult>();
                try
                {
                    // When the lookup throws, including when geocodeTask is unavailable, the inner
                    // catch shows the toast instead of the outer error dialog with its retry.
                    selectedLocation = await geocodeTask.ReverseGeocodeAsync(mapInputEventArgs.Location);
                }
                catch (Exception e)
                {

                    Toast.MakeText(this.Activity, QuarevikAMCaption.Get("GIS", "MsgLocationNotFound"), ToastLength.Short).Show();
                }
                // A reverse geocode that fails leaves the empty list, so nothing is drawn after
                // the toast.
                if (selectedLocation.Any())
                {
                    graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };

                    var bitmap = BitmapFactory.DecodeResource(this.Activity.Resources, Resource.Mipmap.ic_map_point);
                    PictureMarkerSymbol markerSymbol = await PictureMarkerSymbol.CreateAsync(ConvertBitMapToStream(bitmap));
                    markerSymbol.Height = 30;
                    markerSymbol.Width = 30;
                    Graphic pointGraphic = new Graphic(mapInputEventArgs.Location, markerSymbol);
                    graphicsOverlay.Graphics.Add(pointGraphic);
                    mapView.GraphicsOverlays.Clear();
                    mapView.GraphicsOverlays.Add(graphicsOverlay);
                    // GisAddressDisplayActivity is created and shown as a dialog through the
                    // support fragment manager, and it receives its data through Arguments.
                    var address = new GisAddressDisplayActivity();
                    var bundle = new Bundle();
                    bundle.PutString("moduleName", moduleName);
                    // Only the first reverse-geocode result's label is sent as the address.
                    bundle.PutString("address", selectedLocation[0].Label);
                    // Sends the tap position relative to the view centre. For example, a tap at
                    // x=900 on a 1080-wide view gives 900-540=360.
                    bundle.PutInt("x", (int)mapInputEventArgs.Position.X - mapView.Width / 2);
                    bundle.PutInt("y", (int)mapInputEventArgs.Position.Y - mapView.Height / 2);
                    address.Arguments = bundle;
                    address.Show(this.Activity.SupportFragmentManager, address.Tag);
                }
            }
            catch (Exception e)
            {
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await OnLocationClick(); });
            }
        }

        /// <summary>
        /// Applies the layer choice returned by the picker under request 809. selectedTabIndex is
        /// reset first, so no drawing tool stays armed while layers reload.
        /// </summary>
        public override async Task OnLayersSave()
        {
            try
            {
                selectedTabIndex = -1;
                if (Config.isMapOffline)
                {
                    // In offline-map mode the server is not used. The choice is written to
                    // preferences and read straight back.
                    SetUserLayers(selectedMapLayers);
                    GetUserLayers();
                }
                else
                {
                    // Online, the layer choice is saved to the server by ID. Offline, it is kept
                    // in preferences.
                    await gisService.SaveUserLayers(selectedMapLayers.Select(t => t.ID).ToList());
                    await ProcessUserPrefLayers();
                }

                // Clearing IsLayersLoaded makes ApplyLayersToMap load the layers again.
                IsLayersLoaded = false;

                await ReloadLayers();
            }
            catch (Exception e)
            {
                HideProgressBar();
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Re-adds the preferred layers, replots the detail record when isDetail is set, and ends
        /// with graphicsOverlay as the only overlay. List screens are not replotted here.
        /// </summary>
        public async Task ReloadLayers()
        {
            try
            {
                mapView.GraphicsOverlays.Clear();

                graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };
                await ApplyLayersToMap();

                if (isDetail)
                {
                    progressBarText.Text = QuarevikAMCaption.Get("Common", "LblPlotting");
                    await Plot();
                }

                mapView.GraphicsOverlays.Clear();
                mapView.GraphicsOverlays.Add(graphicsOverlay);
            }
            catch (Exception e)
            {
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Rebuilds the base map for the current mode, from the tile cache when offline or around
        /// defaultLocation when online. It then clears the asset selection, reapplies the layers
        /// and assigns myMap last. Offline geodatabases are reopened the same way as in
        /// InitializeMap.
        /// </summary>
        public async Task ResetMap()
        {
            try
            {
                DisplayProgressBar(QuarevikAMCaption.Get("Common", "LblLoading"));

                graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };

                if (Config.isMapOffline)
                {
                    await LoadOfflineMap();
                }
                else
                {
                    if (Config.isLayerOffline)
                    {
                        geoDatabases = new Dictionary<string, Geodatabase>();
                        foreach (var userlayer in userLayers)
                        {

                            var path = Preferences.Get("GeoDatabase" + userlayer.ResourceDefinition, string.Empty);
                            if (File.Exists(path))
                            {
                                var geodatabase = await Geodatabase.OpenAsync(path);
                                if (!geoDatabases.ContainsKey(userlayer.ResourceDefinition))
                                {
                                    geoDatabases.Add(userlayer.ResourceDefinition, geodatabase);
                                }
                            }


                        }
                    }
                    await ReloadMap(defaultLocation);
                }

                // Reset also clears the asset selection and hides its button.
                GisHelper.gisAssets.Clear();
                (btnGisAssets as View).Visibility = ViewStates.Gone;


                IsLayersLoaded = false;
                await ApplyLayersToMap();




                mapView.GraphicsOverlays.Clear();
                mapView.GraphicsOverlays.Add(graphicsOverlay);

                // On the online path this is the map ReloadMap produced. On the offline path it is
                // the map LoadOfflineMap has already assigned.
                mapView.Map = myMap;
            }
            catch (Exception e)
            {
                HideProgressBar();
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await ResetMap(); });
            }
        }

        /// <summary>
        /// Stores the basemap chosen in the picker, which OnActivityResult put into baseMap, on the
        /// server and then rebuilds the map with it.
        /// </summary>
        public async Task SaveBaseMap()
        {
            try
            {
                if (Connectivity.IsHostReachable())
                {
                    // Operational layers are removed before the basemap changes so that ResetMap
                    // starts from an empty layer list.
                    mapView.Map.OperationalLayers.Clear();
                    await gisService.SaveUserBaseMap(baseMap);
                    await ResetMap();
                }
                else
                {
                    // Saving the basemap needs a reachable host. Offline, the connectivity
                    // exception is shown with a retry.
                    throw new QuarevikAMConnectivityException();
                }
            }
            catch (Exception e)
            {
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await SaveBaseMap(); });
            }
        }
        /// <summary>
        /// Shows the attributes of the feature under a tap. Each table is queried in its own
        /// Task.Run, appending to the shared features list that ProcessAttributes and
        /// AttributesSelectionActivity later read by index.
        /// </summary>
        private async Task GetGISAttributes()
        {
            try
            {
                DisplayProgressBar(QuarevikAMCaption.Get("Common", "LblGettingFeature"));

                graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };
                QueryParameters queryParams = new QueryParameters();

                // The same 5-pixel tolerance as OnDrawPoint. For example, at 0.5 map units per
                // pixel the half-width is 2.5, so the box is 5 units wide.
                double pixelTolerance = 5 * mapView.UnitsPerPixel;
                var envl = new Envelope(mapInputEventArgs.Location.X - pixelTolerance, mapInputEventArgs.Location.Y - pixelTolerance, mapInputEventArgs.Location.X + pixelTolerance, mapInputEventArgs.Location.Y + pixelTolerance, mapView.Map.SpatialReference);
                queryParams.Geometry = envl;

                // features is replaced before the queries start, so later reads by index see only
                // this tap's hits.
                features = new List<Feature>();

                List<Task> tasks = new List<Task>();
                // Offline mode queries selectedFeatureTables and online mode queries
                // featureTables. Online tables are skipped unless fully loaded, while offline
                // tables are queried regardless of load status.
                if (Config.isMapOffline || Config.isLayerOffline)
                {
                    foreach (var table in selectedFeatureTables)
                    {
                        tasks.Add(Task.Run(async () => features.AddRange(await QueryOfflineFeatureTable(queryParams, table))));
                    }

                }
                else
                {
                    foreach (var table in featureTables)
                    {
                        if (table.LoadStatus == LoadStatus.Loaded)
                        {
                            tasks.Add(Task.Run(async () => features.AddRange(await QueryFeatureTable(queryParams, table))));
                        }
                    }
                }



                // WhenAll waits for every table query. If any one of them fails, the await throws
                // into the catch below, which offers a retry.
                await Task.WhenAll(tasks);

                if (features.Any())
                {
                    // With more than one hit the user picks a feature in another activity. The
                    // list and this fragment are handed over through static fields, not the
                    // intent.
                    if (features.Count > 1)
                    {
                        AttributesSelectionActivity.features = features;
                        AttributesSelectionActivity.gisFragment = this;

                        var attributeActivity = new Intent(Activity, typeof(AttributesSelectionActivity));
                        StartActivity(attributeActivity);
                    }
                    else if (features.Count == 1)
                    {
                        var attributes = ProcessAttributes(0);
                        if (attributes != null && attributes.Any())
                        {
                            var attributeActivity = new Intent(Activity.BaseContext, typeof(GisAttributeActivity));
                            attributeActivity.PutExtra("Attributes", JsonConvert.SerializeObject(attributes));
                            StartActivity(attributeActivity);
                        }
                        else
                        {
                            Toast.MakeText(Activity, QuarevikAMCaption.Get("Common", "MsgNoAttributes"), ToastLength.Short).Show();
                        }
                    }

                }
                else
                {
                    // No hit at all opens an information dialog with an empty title.
                    DialogAlert.Show(Activity, QuarevikAMCaption.Get("Common", "LblNoFeature"), string.Empty);
                }

                HideProgressBar();
            }
            catch (Exception e)
            {
                HideProgressBar();
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await GetGISAttributes(); });
            }
        }

        /// <summary>
        /// Builds the alias-to-text dictionary shown for features[row]. A field is listed only when
        /// its alias appears in the matching sublayer's DisplayField JSON and the feature has an
        /// attribute with that exact alias as its key. Returns an empty dictionary when nothing
        /// matches and null on error.
        /// </summary>
        public Dictionary<string, string> ProcessAttributes(int row)
        {
            try
            {
                // ElementAt throws for a row outside features, and the catch then offers a retry
                // of the whole attribute lookup.
                var feature = features.ElementAt(row);
                Dictionary<string, string> list = new Dictionary<string, string>();
                if (gisLayers != null && feature != null)
                {
                    var featureService = feature.FeatureTable as ServiceFeatureTable;

                    // When layers are offline, the feature is matched to a configured sublayer by
                    // the geodatabase table's ServiceLayerId against ShapeFileID. Online, it is
                    // matched by comparing the service table's URI.
                    long featureID = 0;

                    if (Config.isLayerOffline)
                    {
                        var geodatabaseTable = (feature.FeatureTable as GeodatabaseFeatureTable);

                        featureID = geodatabaseTable.ServiceLayerId;
                    }

                    foreach (var sublayer in gisLayers)
                    {
                        if (!string.IsNullOrEmpty(sublayer.DisplayField))
                        {
                            var displayFields = JsonConvert.DeserializeObject<List<DisplayFieldVM>>(sublayer.DisplayField);

                            if (displayFields != null)
                            {
                                // Sublayers whose display fields all lack an alias are skipped
                                // before any URL is built for them.
                                if (displayFields.Where(t => !string.IsNullOrEmpty(t.alias)).Any())
                                {
                                    var extension = sublayer.FeatureService ? "/FeatureServer/" : "/MapServer/";

                                    // The URL is rebuilt from the sublayer settings. For example,
                                    // ShapeFileID 3 on a feature service gives
                                    // {DataSourceDefinition}/{ResourceDefinition}/FeatureServer/3.
                                    Uri uri = new Uri(sublayer.DataSourceDefinition + "/" + sublayer.ResourceDefinition + extension + sublayer.ShapeFileID.ToString());

                                    // Online, the feature's table must be a ServiceFeatureTable
                                    // whose URI matches. Offline, featureService is null for
                                    // geodatabase tables, so only the ServiceLayerId comparison
                                    // can match.
                                    if ((featureService != null && featureService.Source.AbsoluteUri == uri.AbsoluteUri) || (Config.isLayerOffline && featureID == sublayer.ShapeFileID))
                                    {
                                        foreach (var field in displayFields.Where(t => !string.IsNullOrEmpty(t.alias)))
                                        {
                                            object value = null;
                                            if (features.ElementAt(row).Attributes.TryGetValue(field.alias, out value))
                                            {
                                                // TryAdd keeps the first value for a repeated alias.
                                                // A null attribute value becomes an empty string.
                                                list.TryAdd(field.alias, value != null ? value.ToString() : string.Empty);
                                            }

                                        }
                                        // Only the first matching sublayer contributes fields, and
                                        // later ones are ignored.
                                        break;
                                    }
                                }
                            }
                        }

                    }
                }
                return list;
            }
            catch (Exception e)
            {
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { await GetGISAttributes(); });
                return null;
            }
        }

        /// <summary>
        /// Starts add-feature mode. It lists the addable layers, arms case 7 and opens
        /// FeatureLayerSelectionActivity through a static field. With no addable layer a toast
        /// appears and selectedTabIndex is left unchanged.
        /// </summary>
        public void GetFeatureLayers()
        {
            try
            {
                hierarchySublayers = new List<GISSublayerVM>();
                selectedLayers = new List<AssetShapeFileVM>();
                if (userLayers != null && userLayers.Count > 0)
                {
                    // selectedLayers becomes the same list object as userLayers, not a separate
                    // copy.
                    selectedLayers = userLayers;
                }
                if (gisLayers != null)
                {
                    foreach (var parentSublayer in gisLayers)
                    {

                        // Only feature services that are also among the user's chosen layers,
                        // matched on both ResourceDefinition and ShapeFileID, are offered for
                        // feature creation.
                        if (parentSublayer.FeatureService && selectedLayers.Any(t => t.ResourceDefinition == parentSublayer.ResourceDefinition && t.ShapeFileID == parentSublayer.ShapeFileID))
                        {
                            // The URL always uses FeatureServer, because only layers with
                            // FeatureService set reach this line.
                            hierarchySublayers.Add(new GISSublayerVM { LayerID = parentSublayer.ID, ID = parentSublayer.ShapeFileID, Name = parentSublayer.ShapeFileName, isParent = true, Url = $"{parentSublayer.DataSourceDefinition}/{parentSublayer.ResourceDefinition}/FeatureServer/{parentSublayer.ShapeFileID}" });
                        }
                    }
                }
                mapView.GraphicsOverlays.Clear();
                if (hierarchySublayers.Any())
                {
                    // Case 7 is armed before the picker opens. OnDrawHybrid draws vertices only if
                    // selectedLayer is non-null by the time the user taps. Otherwise the tap picks
                    // existing features.
                    selectedTabIndex = 7;

                    var hierarchyActivity = new Intent(Activity, typeof(FeatureLayerSelectionActivity));
                    FeatureLayerSelectionActivity.hierarchySublayers = hierarchySublayers;
                    StartActivity(hierarchyActivity);
                }
                else
                {
                    Toast.MakeText(Activity, QuarevikAMCaption.Get("GIS", "MsgLayersNotFound"), ToastLength.Short).Show();
                }
            }
            catch (Exception e)
            {
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"), e.GetType().ToString(), async () => { GetFeatureLayers(); });
            }
        }

        /// <summary>
        /// Loads the layer at layerUrl into selectedFeatureTable and reports whether features can
        /// be added to it. Any exception yields false.
        /// </summary>
        public async Task<bool> CanAddFeature(string layerUrl)
        {
            try
            {
                bool isValid = true;
                await LoadSelectedFeatureTable(layerUrl);
                if (selectedFeatureTable != null && selectedFeatureTable.IsEditable && selectedFeatureTable.CanAdd())
                {
                    isValid = true;
                    if (selectedFeatureTable.FeatureTemplates != null && selectedFeatureTable.FeatureTemplates.Count > 0)
                    {
                        // A picker opens only for more than one template. With zero or one
                        // template, nothing opens here and SaveMapClick chooses later.
                        if (selectedFeatureTable.FeatureTemplates.Count > 1)
                        {

                            var layerActivity = new Intent(Activity, typeof(GISFeatureSelectionActivity));
                            GISFeatureSelectionActivity.featureTemplates = selectedFeatureTable.FeatureTemplates.ToList();
                            StartActivity(layerActivity);
                        }
                    }
                }
                else
                {
                    // A layer that cannot take new features also clears the selection and every
                    // drawn graphic.
                    ClearMapGraphics();
                    isValid = false;
                }
                // Clears the collected vertices so the new feature's geometry starts empty.
                featureMapPoints = new List<MapPoint>();

                return isValid;
            }
            catch (Exception e)
            {
                return false;
            }

        }

        /// <summary>
        /// Creates and loads a service table for the URL. Errors are swallowed, so callers judge
        /// the outcome from selectedFeatureTable's capabilities.
        /// </summary>
        private async Task LoadSelectedFeatureTable(string layerUrl)
        {
            try
            {
                // An invalid URL throws in the Uri constructor before selectedFeatureTable is
                // assigned, so the previously selected table stays in place.
                var serviceUri = new Uri(layerUrl);
                selectedFeatureTable = new ServiceFeatureTable(serviceUri);
                await selectedFeatureTable.LoadAsync();
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Serves both feature tools. In edit mode it picks existing features near the tap. In add
        /// mode it draws the next vertex by the selected table's geometry type. Its progress dialog
        /// is shown on top of the one OnMapClick already opened.
        /// </summary>
        private async Task OnDrawHybrid(GeoViewInputEventArgs e)
        {
            Android.App.ProgressDialog progress = ProgressBarLoader.show(this.Activity, "Please wait...");
            try
            {
                if (selectedLayer == null)
                {
                    graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };
                    QueryParameters queryParams = new QueryParameters();

                    // The tolerance here is 10 pixels, twice the 5 used by point selection and
                    // attribute lookup. Picking a feature to edit therefore accepts taps farther
                    // from the geometry.
                    double pixelTolerance = 10 * mapView.UnitsPerPixel;
                    var envl = new Envelope(mapInputEventArgs.Location.X - pixelTolerance, mapInputEventArgs.Location.Y - pixelTolerance, mapInputEventArgs.Location.X + pixelTolerance, mapInputEventArgs.Location.Y + pixelTolerance, mapView.Map.SpatialReference);
                    queryParams.Geometry = envl;

                    features = new List<Feature>();

                    List<Task> tasks = new List<Task>();
                    if (Config.isMapOffline || Config.isLayerOffline)
                    {
                        foreach (var table in selectedFeatureTables)
                        {
                            // Unlike GetGISAttributes, offline tables are skipped here unless they
                            // are fully loaded.
                            if (table.LoadStatus == LoadStatus.Loaded)
                            {
                                tasks.Add(Task.Run(async () => features.AddRange(await QueryOfflineFeatureTable(queryParams, table))));
                            }
                        }
                    }
                    else
                    {
                        foreach (var table in featureTables)
                        {
                            if (table.LoadStatus == LoadStatus.Loaded)
                            {
                                tasks.Add(Task.Run(async () => features.AddRange(await QueryFeatureTable(queryParams, table))));
                            }
                        }
                    }


                    await Task.WhenAll(tasks);
                    if (features.Any())
                    {
                        if (features.Count == 1)
                        {
                            newFeature = features[0] as ArcGISFeature;

                            ProcessFeature();
                        }
                        else
                        {
                            var selectActivity = new Intent(Activity, typeof(SelectLayerAttributesActivity));
                            SelectLayerAttributesActivity.features = features;
                            SelectLayerAttributesActivity.gisFragment = this;
                            StartActivity(selectActivity);
                        }
                    }
                    else
                    {
                        DialogAlert.Show(this.Activity, QuarevikAMCaption.Get("Common", "LblNoFeature"), string.Empty);
                    }
                }
                else
                {
                    // Drawing goes by the geometry type of the table loaded in
                    // LoadSelectedFeatureTable. Types other than Point, Polyline and Polygon draw
                    // nothing.
                    switch (selectedFeatureTable.GeometryType.ToString())
                    {
                        case "Point":
                            {
                                OnDrawFeaturePoint();
                                break;
                            }
                        case "Polyline":
                            {
                                OnDrawPolyline(e);
                                break;
                            }
                        case "Polygon":
                            {
                                OnDrawPolygon(e);
                                break;
                            }

                    }
                }
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception exe)
            {
                ProgressBarLoader.Dismiss(progress);
                var message = QuarevikAMExceptionHelper.Handle(exe);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Opens the attribute editor for newFeature after checking layer permission and table
        /// capability. isAdd chooses the Add permission and CanAdd for a newly created feature, or
        /// Edit and CanUpdate for an existing one. A feature whose table is not a
        /// ServiceFeatureTable, such as a geodatabase table, goes no further than the attachment
        /// helper.
        /// </summary>
        public void ProcessFeature(bool isAdd = false)
        {
            try
            {
                // The attachment helper receives the feature before any check, so it is set even
                // when the permission check later fails.
                EsriAttachmentHelper.arcGISFeature = newFeature;
                selectedFeatureTable = newFeature.FeatureTable as ServiceFeatureTable;

                if (selectedFeatureTable != null)
                {
                    {
                        var displayFields = new List<DisplayFieldVM>();
                        bool hasPermission = true;
                        string warningMsg = string.Empty;
                        // Every configured layer is checked, so the last matching layer decides
                        // the permission and the display fields. hasPermission stays true when no
                        // layer matches.
                        foreach (var layer in gisLayers)
                        {
                            // For example, a feature-service layer with ShapeFileID 3 gives
                            // {DataSourceDefinition}/{ResourceDefinition}/FeatureServer/3, the
                            // same form ProcessAttributes builds.
                            var layerUrl = $"{layer.DataSourceDefinition}/{layer.ResourceDefinition}/{(layer.FeatureService ? "FeatureServer" : "MapServer")}/{layer.ShapeFileID}";

                            // Uri.Equals accepts the string argument and compares it as a URI
                            // against the table's source.
                            if (selectedFeatureTable.Source.Equals(layerUrl))
                            {
                                // The permission checked is "Add" for a new feature and "Edit" for
                                // an existing one.
                                hasPermission = MapPreferences.GisUserPermission(layer.ShapeFileID, isAdd ? "Add" : "Edit");
                                warningMsg = layer.ShapeFileName;
                                if (!string.IsNullOrEmpty(layer.DisplayField))
                                {
                                    displayFields = JsonConvert.DeserializeObject<List<DisplayFieldVM>>(layer.DisplayField);
                                }
                            }


                        }
                        if (hasPermission)
                        {
                            var canEdit = false;
                            // canEdit needs both an editable table and the specific action to be
                            // allowed. An editable table that refuses updates still shows the
                            // not-editable message.
                            if (selectedFeatureTable.IsEditable)
                            {
                                if (isAdd)
                                {
                                    if (selectedFeatureTable.CanAdd())
                                        canEdit = true;
                                }
                                else
                                {
                                    if (selectedFeatureTable.CanUpdate(newFeature))
                                        canEdit = true;
                                }
                            }
                            if (canEdit)
                            {
                                // The attribute editor opens only when the layer has display
                                // fields configured. A layer without them shows "no attributes"
                                // even if it is editable.
                                if (displayFields.Any())
                                {
                                    // editableAttributeFields is static and shared with the
                                    // activity, so it is cleared before each feature's fields are
                                    // listed.
                                    GisFeatureAttributeActivity.editableAttributeFields.Clear();

                                    foreach (var attrfield in newFeature.Attributes)
                                    {
                                        // Attribute keys are matched to editable-field definitions
                                        // by exact, case-sensitive name.
                                        var editfield = selectedFeatureTable.EditableAttributeFields?.FirstOrDefault(p => p.Name == attrfield.Key);
                                        // A field with no editable-field definition is marked not
                                        // editable and typed as "String".
                                        GisFeatureAttributeActivity.editableAttributeFields.Add(attrfield.Key, new DisplayFieldVM { allowedit = editfield != null ? editfield.IsEditable : false, length = editfield?.Length, type = GetFieldType(editfield) });

                                    }

                                    var intent = new Intent(Activity, typeof(GisFeatureAttributeActivity));
                                    GisFeatureAttributeActivity.attributes = newFeature.Attributes;
                                    StartActivity(intent);
                                }
                                else
                                {
                                    DialogAlert.Show(this.Activity, QuarevikAMCaption.Get("Common", "MsgNoAttributes"), string.Empty);
                                }
                            }
                            else
                            {
                                DialogAlert.Show(this.Activity, QuarevikAMCaption.Get("GIS", "MsgLayerNotEditable"), string.Empty);
                            }

                            // The feature's geometry is highlighted whether or not the editor
                            // opened.
                            DrawFeatureItems();
                        }
                        else
                        {
                            // The message ends with the matched layer's ShapeFileName. When no
                            // layer matched, hasPermission stays true, so this branch is never
                            // reached with an empty name.
                            DialogAlert.Show(this.Activity, QuarevikAMCaption.Get("GIS", "MsgEditlayerPermission") + warningMsg + ".", "Warning");
                        }
                    }

                }
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Maps only date, float and 16- or 32-bit integer types. Every other type, a null field
        /// and any error all yield "String".
        /// </summary>
        private string GetFieldType(Field editfield)
        {
            try
            {
                if (editfield != null)
                {
                    switch (editfield.FieldType)
                    {
                        case FieldType.Date:
                            return "Date";
                        case FieldType.Float32:
                            return "Float32";
                        case FieldType.Float64:
                            return "Float64";
                        case FieldType.Int16:
                            return "Int16";
                        case FieldType.Int32:
                            return "Int32";
                    }
                }
                else
                {
                    return "String";
                }

                return "String";
            }
            catch (Exception e)
            {
                return "String";
            }
        }

        /// <summary>
        /// Finishes a drawn feature when the host's save action runs. A single template or type
        /// creates the feature directly. More than one opens GISFeatureSelectionActivity with the
        /// list in a static field.
        /// </summary>
        public void SaveMapClick()
        {
            // selectedFeatureTable must already be set by CanAddFeature or ProcessFeature, since
            // this method has no null check and no catch.
            if (selectedFeatureTable.IsEditable)
            {
                if (selectedFeatureTable.CanAdd())
                {
                    // Templates and types are checked one after the other. A table that has both
                    // can create a feature from each, or open the picker twice.
                    if (selectedFeatureTable.FeatureTemplates != null && selectedFeatureTable.FeatureTemplates.Count > 0)
                    {
                        if (selectedFeatureTable.FeatureTemplates.Count == 1)
                        {
                            CreateFeature(selectedFeatureTable.FeatureTemplates[0]);
                        }
                        else
                        {

                            var layerActivity = new Intent(Activity, typeof(GISFeatureSelectionActivity));
                            GISFeatureSelectionActivity.featureTemplates = selectedFeatureTable.FeatureTemplates.ToList();
                            StartActivity(layerActivity);
                        }
                    }

                    if (selectedFeatureTable.FeatureTypes != null && selectedFeatureTable.FeatureTypes.Count > 0)
                    {
                        if (selectedFeatureTable.FeatureTypes.Count == 1)
                        {
                            CreateFeature(selectedFeatureTable.FeatureTypes[0]);
                        }
                        else
                        {

                            var layerActivity = new Intent(Activity, typeof(GISFeatureSelectionActivity));
                            GISFeatureSelectionActivity.featureTypes = selectedFeatureTable.FeatureTypes.ToList();
                            StartActivity(layerActivity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Highlights newFeature's geometry in red. Points get a size-10 circle. Polylines and
        /// polygons share one solid line symbol of width 3.
        /// </summary>
        public void DrawFeatureItems()
        {
            try
            {
                graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };
                // GeometryType.ToString() gives enum names such as "Point". Other types draw
                // nothing, but the empty overlay still replaces the existing ones.
                switch (newFeature.Geometry.GeometryType.ToString())
                {
                    case "Point":
                        var marker = new SimpleMarkerSymbol { Color = Color.Red, Size = 10, Style = SimpleMarkerSymbolStyle.Circle };
                        var pointGraphic = new Graphic(newFeature.Geometry, marker);
                        graphicsOverlay.Graphics.Add(pointGraphic);
                        break;
                    case "Polyline":
                    case "Polygon":
                        var sampleFillSymbol = new SimpleLineSymbol();
                        sampleFillSymbol.Color = Color.Red;
                        sampleFillSymbol.Style = SimpleLineSymbolStyle.Solid;
                        sampleFillSymbol.Width = 3;
                        var sampleGraphic = new Graphic(newFeature.Geometry, sampleFillSymbol);
                        graphicsOverlay.Graphics.Add(sampleGraphic);
                        break;
                }

                mapView.GraphicsOverlays.Clear();
                mapView.GraphicsOverlays.Add(graphicsOverlay);
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Creates newFeature in selectedFeatureTable from the drawn geometry and then opens the
        /// editor through ProcessFeature(true). When no geometry is available it shows a message
        /// instead.
        /// </summary>
        public void CreateFeature(FeatureType featureType)
        {
            try
            {
                Geometry featureGeometry = null;
                // A point feature takes its geometry from the last tap, not from featureMapPoints,
                // so it sits where the user last tapped.
                switch (selectedFeatureTable.GeometryType.ToString())
                {

                    case "Point":
                        featureGeometry = mapInputEventArgs.Location;
                        break;
                    case "Polyline":
                        // For example, two polyline taps give a count of 2 and a polylineGeometry
                        // from OnDrawPolyline. After a single tap, featureGeometry stays null and
                        // the message appears.
                        if (featureMapPoints.Count > 1)
                        {
                            featureGeometry = polylineGeometry;
                        }
                        break;
                    case "Polygon":
                        // This type-based overload also accepts a polygon built from
                        // polygonCorners, as does the template overload below.
                        if (featureMapPoints.Count > 1 || polygonCorners.Count > 1)
                        {
                            featureGeometry = polygonBuilder.ToGeometry();
                        }
                        break;
                }

                if (featureGeometry != null)
                {
                    // The feature is created locally here. It is only written to the service by
                    // SaveFeature.
                    newFeature = selectedFeatureTable.CreateFeature(featureType, featureGeometry);
                    ProcessFeature(true);
                }
                else
                {
                    DialogAlert.Show(this.Activity, QuarevikAMCaption.Get("GIS", "MsgLayerRequiredOnMap"), "Quarevik AM");
                }
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Follows the same geometry rules as the FeatureType overload, but when there is no
        /// geometry it shows nothing.
        /// </summary>
        public void CreateFeature(FeatureTemplate featureTemplate)
        {
            try
            {
                Geometry featureGeometry = null;
                switch (selectedFeatureTable.GeometryType.ToString())
                {

                    case "Point":
                        featureGeometry = mapInputEventArgs.Location;
                        break;
                    case "Polyline":
                        if (featureMapPoints.Count > 1)
                        {
                            featureGeometry = polylineGeometry;
                        }
                        break;
                    case "Polygon":
                        if (featureMapPoints.Count > 1 || polygonCorners.Count > 1)
                        {
                            featureGeometry = polygonBuilder.ToGeometry();
                        }
                        break;
                }
                if (featureGeometry != null)
                {
                    newFeature = selectedFeatureTable.CreateFeature(featureTemplate, featureGeometry);
                    ProcessFeature(true);
                }
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Writes newFeature back to its table, rebuilds the map at the same view, highlights the
        /// feature and then offers the add-asset button.
        /// </summary>
        public async Task SaveFeature()
        {
            try
            {
                // With no table selected, only the map refresh and redraw below run.
                if (selectedFeatureTable != null)
                {
                    // A null selectedLayer marks edit mode (set in OnMapClick case 8), so the
                    // existing feature is updated. Otherwise it is a newly created feature and is
                    // added.
                    if (selectedLayer == null)
                    {
                        await selectedFeatureTable.UpdateFeatureAsync(newFeature);
                    }
                    else
                    {
                        await selectedFeatureTable.AddFeatureAsync(newFeature);

                    }
                    // ApplyEditsAsync sends the pending local edits to the service. Without it,
                    // the add or update stays local to the table.
                    await selectedFeatureTable.ApplyEditsAsync();
                }

                // The viewpoint is captured before ResetMap and restored afterwards, so saving
                // does not move the user away from the edited feature.
                var currentV = mapView.GetCurrentViewpoint(ViewpointType.CenterAndScale);
                // ResetMap replaces graphicsOverlay and clears the asset selection, which is why
                // the feature is drawn again below.
                await ResetMap();
                mapView.SetViewpoint(currentV);

                // ClearMapGraphics hides the add-asset button, so the button is shown again after
                // the redraw, depending on the add permission.
                ClearMapGraphics();
                DrawFeatureItems();

                (btnAddAsset as View).Visibility = QuarevikAMPermission.IsUserAllowed("AssetInventory", Config.ACTION_ADD) ? ViewStates.Visible : ViewStates.Gone;
                btnAddAsset.Text = string.Join(" ", QuarevikAMCaption.Get("WorkOrder", "LblMapSelAssetCreateNew") + " " + QuarevikAMCaption.Get("GIS", "LblAsset"));
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        public void GetUpdatedCustomFields(Dictionary<string, List<string>> customFieldDictionary, View _view)
        {

        }

        /// <summary>
        /// Shows the reason in a dialog before returning false. Callers only need to check the
        /// returned value.
        /// </summary>
        public bool IsApprovedZoomlevel()
        {
            var scale = mapView.MapScale;
            // The current scale must lie between 9027.977761 and 288895.2884 inclusive. A larger
            // scale denominator means zoomed further out. For example, a scale of 300000 is
            // rejected as too large and 5000 as too small.
            if (scale > 288895.2884)
            {
                DialogAlert.Show(Activity, QuarevikAMCaption.Get("GIS", "MsgMapZoomLarge"), QuarevikAMCaption.Get("Common", "TitleError"));
                return false;
            }
            else if (scale < 9027.977761)
            {
                DialogAlert.Show(Activity, QuarevikAMCaption.Get("GIS", "MsgMapZoomSmall"), QuarevikAMCaption.Get("Common", "TitleError"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Exports the visible area of the named tiled basemap to Basemap.tpk. The progress dialog
        /// opened here stays up until Job_JobChanged sees success or failure, or until the catch
        /// below dismisses it.
        /// </summary>
        public async Task SaveMapOffline(string baseMap)
        {
            progressDialog = ProgressBarLoader.show(this.Activity, "Please wait...");
            try
            {
                // For example, a baseMap of "Streets" gives {OfflineBasemapUrl}/Streets/MapServer.
                var tiledBasemapUri = new Uri(Config.OfflineBasemapUrl + "/" + baseMap + "/MapServer");
                var tiledBaseMapCred = await MapHelper.GetCredential(tiledBasemapUri);

                baseMapLayer = new ArcGISTiledLayer(tiledBasemapUri);
                baseMapLayer.Credential = tiledBaseMapCred;
                // Loading the layer first makes a bad basemap name or credential fail here, inside
                // the try, before any existing tile package is deleted.
                await baseMapLayer.LoadAsync();

                Viewpoint viewpoint = mapView.GetCurrentViewpoint(ViewpointType.CenterAndScale);

                var map = new Map(new Basemap(baseMapLayer));

                map.InitialViewpoint = viewpoint;
                // MaxScale 500000 and MinScale 10000000 are set on this local map, which is never
                // assigned to mapView. Only the viewpoint and the export parameters affect what is
                // downloaded.
                map.MaxScale = 500000;
                map.MinScale = 10000000;

                _tilePath = GetTilePath();

                // Any previous Basemap.tpk is deleted before the export writes to the same path.
                // InitializeMap and ResetMap treat the presence of this file as "an offline
                // basemap exists".
                if (File.Exists(_tilePath))
                {
                    File.Delete(_tilePath);
                }

                ExportTileCacheParameters parameters = GetExportParameters();

                // The credential is registered with the global AuthenticationManager as well as
                // set on the layer, so the export task's own requests can find it.
                AuthenticationManager.Current.AddCredential(baseMapLayer.Credential);

                // The export task is created against the same URI and credential as the layer.
                var task = await ExportTileCacheTask.CreateAsync(tiledBasemapUri, tiledBaseMapCred);

                // The job writes to _tilePath, the same file that LoadOfflineMap opens after a
                // successful export.
                var job = task.ExportTileCache(parameters, _tilePath);
                // The job finishes after this method returns. Dismissing progressDialog and
                // switching to the offline map happen in Job_JobChanged, not here.
                job.JobChanged += Job_JobChanged;
                job.Start();


                // The confirmation appears while the export is still running. The user reads it
                // while tiles download in the background.
                DialogAlert.ShowConfirmationPositiveClick(this.Activity, "If you wish to Query or use other GIS features without a internet connection, Please go to Settings -> Connectivity -> ‘Go Offline’ to Switch the Device to Offline Mode.", "Please Note"
                , () =>
                {
                });
            }
            catch (Exception e)
            {
                ProgressBarLoader.Dismiss(progressDialog);
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }
        /// <summary>
        /// InitializeMap builds this same path inline, so both must keep naming the same file.
        /// </summary>
        private string GetTilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Basemap.tpk");
        }

        private void Job_JobChanged(object sender, EventArgs e)
        {
            // JobChanged can fire off the UI thread, so all view and dialog work is marshalled to
            // the UI thread. It fires for every status change, and only Succeeded and Failed act
            // here.
            Activity.RunOnUiThread(async () =>
            {
                try
                {
                    var job = sender as ExportTileCacheJob;

                    if (job.Status == Esri.ArcGISRuntime.Tasks.JobStatus.Succeeded)
                    {
                        // LoadOfflineMap is called only when offline mode is not already on.
                        // LoadOfflineMap itself sets Config.isMapOffline and the IsMapOffline
                        // preference to true.
                        if (!Config.isMapOffline)
                        {
                            await LoadOfflineMap();
                        }
                        // Overlays are cleared after the switch, so search pins and selections
                        // from the online map disappear.
                        mapView.GraphicsOverlays.Clear();
                        ProgressBarLoader.Dismiss(progressDialog);
                    }
                    else if (job.Status == Esri.ArcGISRuntime.Tasks.JobStatus.Failed)
                    {
                        // A failed export turns offline-map mode off in both the in-memory config
                        // and the persisted preference, so the next InitializeMap goes back to the
                        // online path.
                        Config.isMapOffline = false;
                        Preferences.Set("IsMapOffline", false);
                        DialogAlert.Show(this.Activity, QuarevikAMCaption.Get("GIS", "MapDownloadFailMsg"), QuarevikAMCaption.Get("Common", "TitleError"));
                        ProgressBarLoader.Dismiss(progressDialog);
                    }
                }
                catch (Exception exe)
                {
                    ProgressBarLoader.Dismiss(progressDialog);
                    var msg = QuarevikAMExceptionHelper.Handle(exe);
                    DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
                }
            });
        }

        /// <summary>
        /// Switches the view to a map built on the local tile cache. It is called from
        /// InitializeMap, from ResetMap and after a successful export.
        /// </summary>
        private async Task LoadOfflineMap()
        {
            Android.App.ProgressDialog progress = ProgressBarLoader.show(this.Activity, "Please wait...");
            try
            {
                // The offline flag is set and persisted before the tile cache is opened. If the
                // cache fails to load after this point, the flag stays true.
                Config.isMapOffline = true;
                Preferences.Set("IsMapOffline", true);

                localBaseMapPath = GetTilePath();
                var cache = new TileCache(localBaseMapPath);

                await cache.LoadAsync();

                baseMapLayer = new ArcGISTiledLayer(cache);

                myMap = new Map(new Basemap(baseMapLayer));

                if (Config.isLayerOffline)
                {
                    geoDatabases = new Dictionary<string, Geodatabase>();
                    foreach (var userlayer in userLayers)
                    {

                        var path = Preferences.Get("GeoDatabase" + userlayer.ResourceDefinition, string.Empty);
                        if (File.Exists(path))
                        {
                            var geodatabase = await Geodatabase.OpenAsync(path);
                            if (!geoDatabases.ContainsKey(userlayer.ResourceDefinition))
                            {
                                geoDatabases.Add(userlayer.ResourceDefinition, geodatabase);
                            }
                        }


                    }
                }

                // Operational layers are removed from the current map before the new offline map
                // is assigned. ReloadLayers then re-adds the layers from the user preferences.
                ClearLayers();
                mapView.Map = myMap;

                await mapView.Map.LoadAsync();
                await ReloadLayers();
                // The address search box is hidden in offline-map mode. No geocoding is set up on
                // the offline path of InitializeMap.
                ShowHideSearchView(false);
                ProgressBarLoader.Dismiss(progress);
            }
            catch (Exception e)
            {
                ProgressBarLoader.Dismiss(progress);
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Reaches the search box through the host EsriMapFragment. In this class only
        /// LoadOfflineMap calls it, passing false.
        /// </summary>
        private void ShowHideSearchView(bool show)
        {
            try
            {
                if (Activity != null)
                {
                    EsriMapFragment fragment = (EsriMapFragment)this.Activity.SupportFragmentManager.FindFragmentByTag("EsriMapFragment");
                    if (fragment != null && fragment.searchView != null)
                    {
                        (fragment.searchView as View).Visibility = show ? ViewStates.Visible : ViewStates.Gone;
                    }

                }

            }
            catch (Exception e)
            {
                var message = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, message, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Does nothing when no map has been assigned yet.
        /// </summary>
        public void ClearLayers()
        {
            if (mapView.Map != null)
            {
                mapView.Map.OperationalLayers.Clear();
            }

        }

        private ExportTileCacheParameters GetExportParameters()
        {
            ExportTileCacheParameters parameters = new ExportTileCacheParameters();
            // The area of interest is the envelope of the current bounding-geometry viewpoint. Only
            // what is on screen when the user starts the export is downloaded.
            EnvelopeBuilder builder = new EnvelopeBuilder(mapView.GetCurrentViewpoint(ViewpointType.BoundingGeometry).TargetGeometry as Esri.ArcGISRuntime.Geometry.Envelope);

            parameters.AreaOfInterest = builder.ToGeometry();
            // A compression quality of 90 is passed to the export for the tile images.
            parameters.CompressionQuality = 90;

            // Adds level IDs 12 through 16, five levels in total. The loop bound is exclusive, so
            // 17 itself is never exported. Widening the range multiplies the tile count, because
            // each deeper level covers the same area with more tiles.
            for (int i = 12; i < 17; i++)
            {
                parameters.LevelIds.Add(i);
            }
            return parameters;
        }

        /// <summary>
        /// Dispatches the results of screens started from this fragment, plus request 712. As an
        /// async void override, it relies on its own catch for errors thrown after an await.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                if (resultCode == (int)Result.Ok)
                {
                    // 105, 809 and 810 are the request codes used by the asset list, layer picker
                    // and basemap picker started in this class.
                    if (requestCode == 105)
                    {
                        if (data != null)
                        {
                            // Both extras are checked independently, so one result can remove an
                            // asset and also open another asset's detail.
                            if (data.GetBooleanExtra("RemoveAsset", false))
                            {
                                RemoveSelectedAsset();
                            }
                            // A positive asset ID replaces this screen with that asset's detail,
                            // keeping the map on the back stack.
                            if (data.GetIntExtra("assetId", 0) > 0)
                            {
                                var id = data.GetIntExtra("assetId", 0);
                                Android.Support.V4.App.Fragment fragment = null;
                                fragment = new AssetDetailFragment(id);
                                Activity.SupportFragmentManager.BeginTransaction().AddToBackStack("EsriMapFragment")
                                    .Replace(Resource.Id.fragMainLayout, fragment, "AssetDetailFragment").Commit();
                            }

                        }
                    }
                    else if (requestCode == 809)
                    {
                        // The picker returns the chosen layers as JSON under "selectedLayers".
                        // They become selectedMapLayers for OnLayersSave.
                        selectedMapLayers = JsonConvert.DeserializeObject<List<AssetShapeFileVM>>(data.GetStringExtra("selectedLayers"));
                        await OnLayersSave();
                    }
                    else if (requestCode == 810)
                    {
                        baseMap = data.GetStringExtra("selectedBaseMap");
                        await SaveBaseMap();
                    }
                    else if (requestCode == 712)
                    {
                        ServiceRequestVM service = JsonConvert.DeserializeObject<ServiceRequestVM>(data.GetStringExtra("servicerequest"));
                        if (service != null)
                        {
                            // The fragment switches to service request detail for the rest of its
                            // life, so later Plot, PlotList and identify calls take the service
                            // request paths.
                            serviceRequest = service;
                            isDetail = true;
                            moduleName = "ServiceRequest";
                            await Plot();
                            ShowDetailItem();
                        }
                    }

                }
                else if (resultCode == (int)Result.Canceled && requestCode == 712)
                {
                    // Cancelling 712 returns to list mode with identify off, until PlotList or
                    // DisableMapClick sets IsPlotted again.
                    isDetail = false;
                    IsPlotted = false;
                }
            }
            catch (Exception e)
            {
                var msg = QuarevikAMExceptionHelper.Handle(e);
                DialogAlert.Show(this.Activity, msg, QuarevikAMCaption.Get("Common", "TitleError"));
            }
        }

        /// <summary>
        /// Cancels the map view's pending input events and any map load still running before the
        /// fragment pauses.
        /// </summary>
        public override void OnPause()
        {
            if (mapView != null)
            {
                mapView.CancelPendingInputEvents();
                if (mapView.Map != null)
                {
                    // Cancels a map load still in progress when the screen pauses.
                    mapView.Map.CancelLoad();
                }
            }
            base.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            if (mapView != null)
            {
                mapView.CancelPendingInputEvents();
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            try
            {
                if (Config.isMapOffline)
                {
                    // In offline mode the maps are replaced with empty ones, which releases the
                    // tile cache map when the view is destroyed.
                    mapView.Map = new Map();
                    myMap = new Map();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the bar and caption online. Either way it turns off the host's toolbar icons.
        /// </summary>
        public void DisplayProgressBar(string msg)
        {
            // In offline-map mode the progress bar is hidden instead of shown. The option tools
            // are disabled in both cases.
            if (Config.isMapOffline)
            {
                HideProgressBar();
            }
            else
            {
                progressBar.Visibility = ViewStates.Visible;
                progressBarText.Text = msg;
                progressBarText.Visibility = ViewStates.Visible;
            }
            // The icons stay disabled until HideProgressBar re-enables them, so each call here
            // needs a matching hide.
            EnableOptionTool(false);
        }

        /// <summary>
        /// Invisible keeps the bar's layout space, unlike Gone. It also re-enables the host's
        /// toolbar icons.
        /// </summary>
        public void HideProgressBar()
        {
            progressBar.Visibility = ViewStates.Invisible;
            progressBarText.Visibility = ViewStates.Invisible;
            EnableOptionTool(true);
        }

        /// <summary>
        /// The toolbar icons belong to the EsriMapFragment host. Nothing happens if that fragment
        /// is not found.
        /// </summary>
        private void EnableOptionTool(bool value)
        {
            EsriMapFragment fragment = (EsriMapFragment)this.Activity.SupportFragmentManager.FindFragmentByTag("EsriMapFragment");

            fragment?.EnabledActionIcon(value);
        }

        #endregion
    }
}
