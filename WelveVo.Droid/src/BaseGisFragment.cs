using Android.Graphics;
using Android.OS;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.Tasks.Geocoding;
using Esri.ArcGISRuntime.UI;
using Esri.ArcGISRuntime.UI.Controls;
using Newtonsoft.Json;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.ConditionAssessment;
using WelveVo.Models.GIS;
using WelveVo.Models.Inspection;
using WelveVo.Models.ServiceRequest;
using WelveVo.Models.WorkOrder;
using WelveVo.Repository;
using WelveVo.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Color = System.Drawing.Color;

namespace WelveVo.Droid
{
    /// <summary>
    /// Base of the two map screens, EsriMapFragment (the toolbar, search and options around the map) and
    /// GisFragment (the map itself). It holds the state both of them and the list screens share: the module and
    /// its records to plot, the map, its layers and feature tables, the graphics overlay and the last tap. It
    /// loads the user's GIS layers onto the map, queries their features, and plots the module's records: an
    /// asset found in its GIS layer (by the layer's unique column) is drawn with its feature's geometry, any
    /// other record at its address. Every plotted graphic carries the record's ID in its "Id" attribute, which
    /// GisFragment's tap handling reads.
    /// InitializeMap runs once the fragment's view exists (OnActivityCreated); isMapLoading is true meanwhile.
    /// </summary>
    public class BaseGisFragment : Android.Support.V4.App.Fragment
    {
        // ---- module and records ----
        public string moduleName = string.Empty;
        public bool isDetail;
        /// <summary>True once the records are plotted (a detail's record also focused), so taps on graphics open their popups.</summary>
        public bool IsPlotted;

        public AssetVM asset;
        public List<AssetListVM> assetList = new List<AssetListVM>();
        public WorkOrderVM workOrder;
        public List<WorkOrderListVM> workOrders = new List<WorkOrderListVM>();
        public ServiceRequestVM serviceRequest;
        public List<ServiceRequestListVM> serviceRequests = new List<ServiceRequestListVM>();
        public InspectionVM inspection;
        public List<InspectionListVM> insList = new List<InspectionListVM>();
        public ConditionAssessmentVM assessment;
        public List<CAListVM> assessmentList = new List<CAListVM>();

        // ---- map ----
        public Map myMap;
        public GraphicsOverlay graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };
        public ArcGISTiledLayer baseMapLayer;
        /// <summary>The basemap name chosen (a key of QuarevikAMMapPreferences.baseMaps).</summary>
        public string baseMap;
        public MapPoint defaultLocation;
        public MapPoint foccusLocation;
        public LocatorTask geocodeTask;
        public string searchFilter;
        public Android.Support.V7.Widget.SearchView searchView;
        public object mapSender;
        public GeoViewInputEventArgs mapInputEventArgs;
        public bool isMapLoading;
        public bool isMapOffline;
        public string localBaseMapPath = string.Empty;
        public string localGeoDBPath = string.Empty;

        // ---- layers ----
        /// <summary>The asset layers of the master lookups (offline: of the local store).</summary>
        public List<ShapeFileVM> assetLayers = new List<ShapeFileVM>();
        /// <summary>Every GIS layer the company has (group layers included), as the server lists them.</summary>
        public List<AssetShapeFileVM> additionalLayers = new List<AssetShapeFileVM>();
        /// <summary>The GIS layers the user can choose from.</summary>
        public List<AssetShapeFileVM> gisLayers = new List<AssetShapeFileVM>();
        /// <summary>The layers the user chose to show (all of them when the user has not chosen).</summary>
        public List<AssetShapeFileVM> userLayers = new List<AssetShapeFileVM>();
        /// <summary>The layers picked in the layer screen, before they are saved.</summary>
        public List<AssetShapeFileVM> selectedMapLayers = new List<AssetShapeFileVM>();
        /// <summary>Per resource definition, the layer IDs left off the map.</summary>
        public Dictionary<string, List<int>> disabledLayers = new Dictionary<string, List<int>>();
        public bool IsLayersLoaded;
        public bool IsLayersLoading;
        /// <summary>The map the layers were put on (a new map, such as the offline basemap's, takes them again).</summary>
        Map layersMap;

        /// <summary>The feature tables of the user's layers on the map (online).</summary>
        public List<ServiceFeatureTable> featureTables = new List<ServiceFeatureTable>();
        /// <summary>The tables queried while the map or the layers are offline: the local geodatabase tables when
        /// the layers are offline, else the service tables.</summary>
        public List<FeatureTable> selectedFeatureTables = new List<FeatureTable>();
        public Dictionary<string, Geodatabase> geoDatabases = new Dictionary<string, Geodatabase>();
        /// <summary>Local geodatabase tables by "ResourceDefinition/ShapeFileID".</summary>
        public Dictionary<string, GeodatabaseFeatureTable> localFeatureTables = new Dictionary<string, GeodatabaseFeatureTable>();
        /// <summary>Feature layers on the map by layer ID.</summary>
        public Dictionary<long, FeatureLayer> featureLayerDict = new Dictionary<long, FeatureLayer>();
        /// <summary>The features the last query found.</summary>
        public List<Feature> features = new List<Feature>();

        // ---- services ----
        public GisService gisService = GisService.Instance;
        public LookupService lookupService = LookupService.Instance;
        public LookupRepository lookupRepository = LookupRepository.Instance;
        public AndroidLocationManager locationManager = new AndroidLocationManager();

        /// <summary>Feature tables opened for plotting, by service URL, so each layer is read once.</summary>
        readonly Dictionary<string, ServiceFeatureTable> plotTables = new Dictionary<string, ServiceFeatureTable>();

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            _ = LoadMap();
        }

        async Task LoadMap()
        {
            isMapLoading = true;
            try
            {
                await InitializeMap();
            }
            finally
            {
                isMapLoading = false;
            }
        }

        /// <summary>Builds the map; the map screen overrides it (the host screen has no map of its own).</summary>
        public virtual Task InitializeMap() => Task.CompletedTask;

        /// <summary>Saves the layer choice and reloads the layers; the map screen overrides it.</summary>
        public virtual Task OnLayersSave() => Task.CompletedTask;

        #region Settings

        /// <summary>
        /// Whether the company shows the Esri map for the module: the given map option ("ViewGISMapInWO" ...) is
        /// "true". No option name means no restriction.
        /// </summary>
        public bool CheckIfEsriMapEnabled(string module, string optionName)
        {
            if (string.IsNullOrEmpty(optionName))
            {
                return true;
            }
            return string.Equals(lookupService.GetMapOption(optionName), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Whether the map options name a GIS service (its data source and resource definitions).</summary>
        public bool CheckIfEsriSettingsAvailable()
        {
            return !string.IsNullOrWhiteSpace(lookupService.GetMapOption("DataSourceDefinition"))
                && !string.IsNullOrWhiteSpace(lookupService.GetMapOption("ResourceDefinition"));
        }

        #endregion

        #region Map and layers

        /// <summary>
        /// A new map centred on the location with the user's basemap. When the basemap choice cannot be read,
        /// the default basemap (Streets) is used, as MapHelper.SetBaseMap does for an unknown name. The layers
        /// have to be added to the new map again.
        /// </summary>
        public async Task ReloadMap(MapPoint center)
        {
            center = center ?? defaultLocation ?? CommonBaseGis.GenerateAddressGeometry(Config.Longitude, Config.Latitude);
            if (center.SpatialReference != null && !center.SpatialReference.IsGeographic)
            {
                center = (MapPoint)GeometryEngine.Project(center, SpatialReferences.Wgs84);
            }
            try
            {
                myMap = await MapHelper.SetBaseMap(center);
            }
            catch (Exception)
            {
                myMap = new Map(BasemapType.Streets, center.Y, center.X, Config.Map_Level_Of_Detail);
            }
        }

        /// <summary>Reads the company's GIS layers (the server's list, else the master lookups) and the user's choice among them.</summary>
        public async Task FetchAdditionalLayers()
        {
            List<AssetShapeFileVM> layers = null;
            try
            {
                layers = await gisService.FetchSyncedLayers();
            }
            catch (Exception)
            {
                layers = null;
            }
            if (layers == null || !layers.Any())
            {
                layers = Config.MasterLookups?.Layers ?? new List<AssetShapeFileVM>();
            }
            additionalLayers = layers;
            gisLayers = layers.ToList();
            await ProcessUserPrefLayers();
        }

        /// <summary>The user's layers (online): the layers whose IDs the user saved; all layers when the user saved none.</summary>
        public async Task ProcessUserPrefLayers()
        {
            var ids = await gisService.GetUserPreferenceLayers() ?? new List<int>();
            var layers = (gisLayers ?? new List<AssetShapeFileVM>()).Where(l => !l.IsGroup).ToList();
            userLayers = ids.Any() ? layers.Where(l => ids.Contains(l.ID)).ToList() : layers;
        }

        /// <summary>The user's layers while the map is offline: the list saved in the "UserLayers" preference (SetUserLayers).</summary>
        public void OL_ProcessUserPrefLayers()
        {
            var json = Preferences.Get("UserLayers", string.Empty);
            userLayers = string.IsNullOrEmpty(json) ? new List<AssetShapeFileVM>() : JsonConvert.DeserializeObject<List<AssetShapeFileVM>>(json) ?? new List<AssetShapeFileVM>();
        }

        /// <summary>
        /// Puts the user's layers on the map as feature layers: from the local geodatabase when the layers are
        /// offline, else from their feature service. A layer whose table fails to load stays listed with its
        /// LoadStatus (queries skip it). Does nothing when the layers are already on this map.
        /// </summary>
        public async Task AddUserPreferenceLayers()
        {
            if ((IsLayersLoaded && layersMap == myMap) || IsLayersLoading || myMap == null)
            {
                return;
            }
            IsLayersLoading = true;
            try
            {
                myMap.OperationalLayers.Clear();
                featureTables = new List<ServiceFeatureTable>();
                selectedFeatureTables = new List<FeatureTable>();
                featureLayerDict = new Dictionary<long, FeatureLayer>();

                foreach (var layer in (userLayers ?? new List<AssetShapeFileVM>()).Where(l => !l.IsGroup))
                {
                    if (disabledLayers != null && layer.ResourceDefinition != null && disabledLayers.TryGetValue(layer.ResourceDefinition, out var off) && off.Contains(layer.ShapeFileID))
                    {
                        continue;
                    }

                    FeatureTable table = null;
                    if (Config.isLayerOffline)
                    {
                        if (layer.ResourceDefinition != null && geoDatabases != null && geoDatabases.TryGetValue(layer.ResourceDefinition, out var geodatabase))
                        {
                            var local = geodatabase.GetGeodatabaseFeatureTable(layer.ShapeFileID);
                            if (local != null)
                            {
                                localFeatureTables[layer.ResourceDefinition + "/" + layer.ShapeFileID] = local;
                                selectedFeatureTables.Add(local);
                                table = local;
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(layer.AbsoluteUri))
                    {
                        var service = new ServiceFeatureTable(new Uri(layer.AbsoluteUri));
                        featureTables.Add(service);
                        selectedFeatureTables.Add(service);
                        table = service;
                    }

                    if (table != null)
                    {
                        try
                        {
                            await table.LoadAsync();
                        }
                        catch (Exception)
                        {
                            // The table's LoadStatus and LoadError say why; the other layers still load.
                        }
                        var featureLayer = new FeatureLayer(table) { Name = layer.ShapeFileName ?? string.Empty };
                        myMap.OperationalLayers.Add(featureLayer);
                        featureLayerDict[layer.ID] = featureLayer;
                    }
                }
                IsLayersLoaded = true;
                layersMap = myMap;
            }
            finally
            {
                IsLayersLoading = false;
            }
        }

        #endregion

        #region Queries

        public async Task<List<Feature>> QueryFeatureTable(QueryParameters queryParams, ServiceFeatureTable table)
        {
            return (await table.QueryFeaturesAsync(queryParams, QueryFeatureFields.LoadAll)).ToList();
        }

        public async Task<List<Feature>> QueryOfflineFeatureTable(QueryParameters queryParams, FeatureTable table)
        {
            return (await table.QueryFeaturesAsync(queryParams)).ToList();
        }

        /// <summary>
        /// Queries the loaded tables of the user's layers with the parameters, keeps the features found in
        /// <see cref="features"/>, asks the server for the assets whose unique values those features hold, draws
        /// the features of those assets on the graphics overlay, and returns the assets.
        /// </summary>
        public async Task<AssetMasterVM> QueryFeaturesAsync(QueryParameters queryParams, bool isPaged)
        {
            var tables = (Config.isMapOffline || Config.isLayerOffline) ? selectedFeatureTables.ToList() : featureTables.Cast<FeatureTable>().ToList();
            var found = new List<Feature>();
            foreach (var table in tables.Where(t => t.LoadStatus == Esri.ArcGISRuntime.LoadStatus.Loaded))
            {
                found.AddRange(table is ServiceFeatureTable service ? await QueryFeatureTable(queryParams, service) : await QueryOfflineFeatureTable(queryParams, table));
            }
            features = found;

            var values = found.Select(f => UniqueValueOf(f, LayerOf(f.FeatureTable))).Where(v => !string.IsNullOrEmpty(v)).Distinct().ToList();
            if (!values.Any())
            {
                return new AssetMasterVM();
            }
            var result = await gisService.GetNearByAssetsForGIS(new MapFilterVM { UniqueValues = values, Page = isPaged ? 1 : 0, SortBy = "AssetNumber", SortOrder = "asc" })
                         ?? new AssetMasterVM();
            result.Assets = result.Assets ?? new List<AssetListVM>();
            PlotUniqueValueAssets(found, result.Assets);
            return result;
        }

        /// <summary>The user's (else the company's) layer a feature table reads: by service URL, or by layer ID for a local table.</summary>
        AssetShapeFileVM LayerOf(FeatureTable table)
        {
            var layers = (userLayers ?? new List<AssetShapeFileVM>()).Concat(gisLayers ?? new List<AssetShapeFileVM>());
            if (table is ServiceFeatureTable service && service.Source != null)
            {
                return layers.FirstOrDefault(l => !string.IsNullOrEmpty(l.AbsoluteUri) && Uri.TryCreate(l.AbsoluteUri, UriKind.Absolute, out var u) && u.AbsoluteUri == service.Source.AbsoluteUri);
            }
            if (table is GeodatabaseFeatureTable local)
            {
                return layers.FirstOrDefault(l => l.ShapeFileID == local.ServiceLayerId);
            }
            return null;
        }

        /// <summary>The layer for an asset's ShapeFileId: the layer of that ID, else of that shape file ID.</summary>
        AssetShapeFileVM LayerOfAsset(double? shapeFileId)
        {
            if (shapeFileId == null)
            {
                return null;
            }
            var id = (int)shapeFileId.Value;
            var layers = (userLayers ?? new List<AssetShapeFileVM>()).Concat(gisLayers ?? new List<AssetShapeFileVM>()).Where(l => !l.IsGroup && !string.IsNullOrEmpty(l.UniqueColumnName)).ToList();
            return layers.FirstOrDefault(l => l.ID == id) ?? layers.FirstOrDefault(l => l.ShapeFileID == id);
        }

        static string UniqueValueOf(Feature feature, AssetShapeFileVM layer)
        {
            if (feature == null || layer == null || string.IsNullOrEmpty(layer.UniqueColumnName))
            {
                return null;
            }
            return feature.Attributes.TryGetValue(layer.UniqueColumnName, out var value) && value != null
                ? Convert.ToString(value, CultureInfo.InvariantCulture)
                : null;
        }

        #endregion

        #region Plotting

        /// <summary>Draws, in the highlight colour, each feature whose unique value is one of the assets', with the asset's ID.</summary>
        public void PlotUniqueValueAssets(List<Feature> featureList, List<AssetListVM> assets)
        {
            if (graphicsOverlay == null)
            {
                graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };
            }
            if (featureList == null || assets == null)
            {
                return;
            }
            var color = HighlightColor();
            foreach (var feature in featureList.Where(f => f?.Geometry != null))
            {
                var value = UniqueValueOf(feature, LayerOf(feature.FeatureTable));
                var match = value == null ? null : assets.FirstOrDefault(a => string.Equals(a.UniqueValue, value, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                {
                    var graphic = new Graphic(feature.Geometry, CommonBaseGis.GetMarkerSymbolForAssetFeatures(feature, color));
                    graphic.Attributes["Id"] = match.AssetID;
                    graphicsOverlay.Graphics.Add(graphic);
                }
            }
        }

        public async Task<MapPoint> PlotAsset(AssetVM assetVM)
        {
            if (assetVM == null)
            {
                return null;
            }
            var color = HighlightColor();
            return await PlotItems(new[] { new PlotItem(assetVM.AssetID, assetVM.ShapeFileId, assetVM.UniqueValue, assetVM.Address, CommonBaseGis.GetPointSymbol(color)) }, color);
        }

        public async Task PlotAssets()
        {
            var color = HighlightColor();
            await PlotItems((assetList ?? new List<AssetListVM>()).Select(a => new PlotItem(a.AssetID, a.ShapeFileId, a.UniqueValue, a.Address, CommonBaseGis.GetPointSymbol(color))), color);
        }

        /// <summary>The work order at its address and each of its assets; the first location found.</summary>
        public async Task<MapPoint> PlotWorkOrder(WorkOrderVM wo)
        {
            if (wo == null)
            {
                return null;
            }
            var color = HighlightColor();
            var items = new List<PlotItem> { new PlotItem(wo.WOID, null, null, wo.Address, CommonBaseGis.GetWOSymbol(ColorOf(wo.WOStatusColor))) };
            items.AddRange((wo.WorkOrderAssets ?? new List<WorkOrderAssetVM>()).Select(a => new PlotItem(a.AssetID, a.ShapeFileId, a.UniqueValue, a.Address, CommonBaseGis.GetPointSymbol(color))));
            return await PlotItems(items, color);
        }

        /// <summary>Each work order at its address, else at its incomplete asset.</summary>
        public async Task PlotWorkOrders()
        {
            var items = new List<PlotItem>();
            foreach (var wo in workOrders ?? new List<WorkOrderListVM>())
            {
                var symbol = CommonBaseGis.GetWOSymbol(ColorOf(wo.WOStatusColor));
                var assetOfWO = wo.IncompleteAsset ?? wo.WOIncompleteAsset;
                items.Add(HasLocation(wo.Address) || assetOfWO == null
                    ? new PlotItem(wo.WOID, null, null, wo.Address, symbol)
                    : new PlotItem(wo.WOID, assetOfWO.ShapeFileId, assetOfWO.UniqueValue, assetOfWO.Address, symbol));
            }
            await PlotItems(items, HighlightColor());
        }

        public async Task<MapPoint> PlotServiceRequest(ServiceRequestVM sr)
        {
            if (sr?.IncidentAddress?.Latitude == null || sr.IncidentAddress.Longitude == null)
            {
                return null;
            }
            var geometry = CommonBaseGis.GenerateAddressGeometry(sr.IncidentAddress.Longitude.Value, sr.IncidentAddress.Latitude.Value);
            GenerateSRDetailMarker(geometry, sr, CommonBaseGis.GetSRSymbol(ColorOf(sr.SRStatusColor)));
            return await Task.FromResult(geometry);
        }

        /// <summary>
        /// The listed service requests carry their address as text only, so each is placed where the geocoder
        /// finds that address (nowhere when there is no geocoder, it cannot be reached or it finds nothing). Void, as
        /// PlotList calls it without waiting: the requests appear as their addresses are found.
        /// </summary>
        public async void PlotServiceRequests()
        {
            if (geocodeTask == null)
            {
                return;
            }
            foreach (var sr in (serviceRequests ?? new List<ServiceRequestListVM>()).ToList())
            {
                var address = !string.IsNullOrWhiteSpace(sr.IncidentAddress) ? sr.IncidentAddress : sr.StreetAddress;
                if (string.IsNullOrWhiteSpace(address))
                {
                    continue;
                }
                IReadOnlyList<GeocodeResult> found;
                try
                {
                    found = await geocodeTask.GeocodeAsync(address);
                }
                catch (Exception)
                {
                    continue;
                }
                var location = found?.FirstOrDefault()?.DisplayLocation;
                if (location != null)
                {
                    var graphic = new Graphic(location, CommonBaseGis.GetSRSymbol(ColorOf(sr.StatusColor)));
                    graphic.Attributes["Id"] = sr.SRID;
                    graphicsOverlay.Graphics.Add(graphic);
                }
            }
        }

        public async Task<MapPoint> PlotInspection(InspectionVM ins)
        {
            if (ins == null)
            {
                return null;
            }
            var a = ins.Asset;
            return await PlotItems(new[] { new PlotItem(ins.InspectionID, a?.ShapeFileId, a?.UniqueValue, a?.Address, CommonBaseGis.GetINSSymbol(ColorOf(ins.InspectionStatusColor))) }, HighlightColor());
        }

        public async Task PlotInspections()
        {
            await PlotItems((insList ?? new List<InspectionListVM>()).Select(i => new PlotItem(i.InspectionID, i.Asset?.ShapeFileId, i.Asset?.UniqueValue, i.Asset?.Address, CommonBaseGis.GetINSSymbol(ColorOf(i.InspectionStatusColor)))), HighlightColor());
        }

        public async Task<MapPoint> PlotCA(ConditionAssessmentVM ca)
        {
            if (ca == null)
            {
                return null;
            }
            var a = ca.Asset;
            return await PlotItems(new[] { new PlotItem(ca.AssesmentID, a?.ShapeFileId, a?.UniqueValue, a?.Address, CommonBaseGis.GetCASymbol(ColorOf(ca.CAStatusColor))) }, HighlightColor());
        }

        public async Task PlotConditionAssessments()
        {
            await PlotItems((assessmentList ?? new List<CAListVM>()).Select(c => new PlotItem(c.AssesmentID,
                c.ShapeFileId ?? c.Asset?.ShapeFileId, !string.IsNullOrEmpty(c.UniqueValue) ? c.UniqueValue : c.Asset?.UniqueValue,
                HasLocation(c.Address) ? c.Address : c.Asset?.Address, CommonBaseGis.GetCASymbol(ColorOf(c.CAStatusColor)))), HighlightColor());
        }

        /// <summary>Adds the service request's marker (with its ID and details as attributes) to the graphics overlay.</summary>
        public void GenerateSRDetailMarker(MapPoint geometry, ServiceRequestVM sr, Symbol marker)
        {
            if (geometry == null || sr == null)
            {
                return;
            }
            var graphic = new Graphic(geometry, marker);
            graphic.Attributes["Id"] = sr.SRID;
            graphic.Attributes["SRNumber"] = sr.SRNumber;
            graphic.Attributes["SRStatus"] = sr.SRStatus;
            graphicsOverlay.Graphics.Add(graphic);
        }

        /// <summary>The map-point picture (Resource.Mipmap.ic_map_point) as a 30 x 30 marker.</summary>
        public async Task<PictureMarkerSymbol> GetBlueMarker()
        {
            var bitmap = BitmapFactory.DecodeResource(Resources, Resource.Mipmap.ic_map_point);
            return await CommonBaseGis.CreatePictureMarkerSymbol(ConvertBitMapToStream(bitmap));
        }

        public Stream ConvertBitMapToStream(Bitmap bitmap)
        {
            var stream = new MemoryStream();
            bitmap?.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
            stream.Position = 0;
            return stream;
        }

        /// <summary>Turns on the device-location display and keeps the map centred on it.</summary>
        public void ShowDeviceLocation(MapView mapView)
        {
            if (mapView == null)
            {
                return;
            }
            mapView.LocationDisplay.AutoPanMode = LocationDisplayAutoPanMode.Recenter;
            if (!mapView.LocationDisplay.IsEnabled)
            {
                mapView.LocationDisplay.IsEnabled = true;
            }
        }

        /// <summary>One record to plot: its feature in a GIS layer when it has one, else its address.</summary>
        sealed class PlotItem
        {
            public PlotItem(int id, double? shapeFileId, string uniqueValue, AddressVM address, Symbol addressSymbol)
            {
                Id = id; ShapeFileId = shapeFileId; UniqueValue = uniqueValue; Address = address; AddressSymbol = addressSymbol;
            }
            public int Id { get; }
            public double? ShapeFileId { get; }
            public string UniqueValue { get; }
            public AddressVM Address { get; }
            public Symbol AddressSymbol { get; }
        }

        /// <summary>
        /// Plots the items: each found in its layer (one query per layer, by the unique column) is drawn with
        /// its feature's geometry in the feature colour, the others at their address. Returns the first
        /// location plotted (the centre of a feature), or null.
        /// </summary>
        async Task<MapPoint> PlotItems(IEnumerable<PlotItem> items, Color featureColor)
        {
            if (graphicsOverlay == null)
            {
                graphicsOverlay = new GraphicsOverlay { RenderingMode = GraphicsRenderingMode.Dynamic };
            }
            var list = items.Where(i => i != null).ToList();
            var found = new Dictionary<PlotItem, Feature>();

            foreach (var group in list.Where(i => i.ShapeFileId != null && !string.IsNullOrEmpty(i.UniqueValue)).GroupBy(i => LayerOfAsset(i.ShapeFileId)).Where(g => g.Key != null))
            {
                var layer = group.Key;
                try
                {
                    var table = await PlotTable(layer);
                    if (table == null)
                    {
                        continue;
                    }
                    // A few values per query keeps the where clause short.
                    foreach (var chunk in group.Select(i => i.UniqueValue).Distinct().Select((v, n) => (v, n)).GroupBy(x => x.n / 25, x => x.v))
                    {
                        var where = string.Join(" OR ", chunk.Select(v => layer.UniqueColumnName + " = '" + v.Replace("'", "''") + "'"));
                        var result = await table.QueryFeaturesAsync(new QueryParameters { WhereClause = where }, QueryFeatureFields.LoadAll);
                        foreach (var feature in result.Where(f => f.Geometry != null))
                        {
                            var value = UniqueValueOf(feature, layer);
                            foreach (var item in group.Where(i => string.Equals(i.UniqueValue, value, StringComparison.OrdinalIgnoreCase) && !found.ContainsKey(i)))
                            {
                                found[item] = feature;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A layer that cannot be read leaves its records at their address.
                }
            }

            MapPoint first = null;
            foreach (var item in list)
            {
                Graphic graphic = null;
                MapPoint location = null;
                if (found.TryGetValue(item, out var feature))
                {
                    graphic = new Graphic(feature.Geometry, CommonBaseGis.GetMarkerSymbolForAssetFeatures(feature, featureColor));
                    location = feature.Geometry as MapPoint ?? feature.Geometry.Extent.GetCenter();
                }
                else if (HasLocation(item.Address))
                {
                    location = CommonBaseGis.GenerateAddressGeometry(item.Address.Longitude.Value, item.Address.Latitude.Value);
                    graphic = new Graphic(location, item.AddressSymbol);
                }
                if (graphic != null)
                {
                    graphic.Attributes["Id"] = item.Id;
                    graphicsOverlay.Graphics.Add(graphic);
                    first = first ?? location;
                }
            }
            return first;
        }

        async Task<ServiceFeatureTable> PlotTable(AssetShapeFileVM layer)
        {
            var url = layer.AbsoluteUri;
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            var onMap = featureTables.FirstOrDefault(t => t.Source != null && t.Source.AbsoluteUri == new Uri(url).AbsoluteUri);
            if (onMap != null && onMap.LoadStatus == Esri.ArcGISRuntime.LoadStatus.Loaded)
            {
                return onMap;
            }
            if (!plotTables.TryGetValue(url, out var table) || table.LoadStatus == Esri.ArcGISRuntime.LoadStatus.FailedToLoad)
            {
                table = new ServiceFeatureTable(new Uri(url));
                plotTables[url] = table;
            }
            await table.LoadAsync();
            return table;
        }

        static bool HasLocation(AddressVM address) => address?.Latitude != null && address.Longitude != null;

        /// <summary>The status colour of a record ("#RRGGBB"), blue when it has none or it cannot be read.</summary>
        static Color ColorOf(string hex)
        {
            try
            {
                return CommonBaseGis.GetColorForMapMarker(hex);
            }
            catch (Exception)
            {
                return Color.Blue;
            }
        }

        /// <summary>The company's GIS highlight colour (map option "GISHighlightColor", "#AARRGGBB" or "#RRGGBB"), cyan by default.</summary>
        Color HighlightColor()
        {
            var hex = (lookupService.GetMapOption("GISHighlightColor") ?? string.Empty).Replace("#", "");
            try
            {
                if (hex.Length == 8)
                {
                    var argb = int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    return Color.FromArgb(argb);
                }
                if (hex.Length == 6 || hex.Length == 3)
                {
                    return CommonBaseGis.GetColorForMapMarker(hex);
                }
            }
            catch (Exception)
            {
            }
            return Color.Cyan;
        }

        #endregion
    }
}
