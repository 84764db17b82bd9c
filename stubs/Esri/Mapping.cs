// Stand-in for ArcGIS Runtime's Esri.ArcGISRuntime.Mapping namespace, not the real thing.
// A map keeps its basemap, operational layers, initial viewpoint and scale range. Loading a map loads its
// basemap and takes the spatial reference from it (Esri's basemaps and tiled services are Web Mercator); the
// stand-in draws nothing, so basemap and tiled layers hold their source and ask no tile service. A feature
// layer loads its feature table (which reads its feature service).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Security;
using Esri.ArcGISRuntime.Symbology;

namespace Esri.ArcGISRuntime.Mapping
{
    /// <summary>
    /// When neither the map nor its basemap gives a spatial reference, loading a map loads its
    /// operational layers in order, ignores their failures, and takes the first spatial reference
    /// one reports.
    /// </summary>
    public enum BasemapType
    {
        Imagery, ImageryWithLabels, Streets, Topographic, TerrainWithLabels, LightGrayCanvas, NationalGeographic, Oceans, DarkGrayCanvasVector
    }

    public enum ViewpointType { CenterAndScale = 0, BoundingGeometry = 1 }

    public sealed class Viewpoint
    {
        public Viewpoint(MapPoint center, double scale) { TargetGeometry = center ?? throw new ArgumentNullException(nameof(center)); TargetScale = scale; }
        public Viewpoint(double latitude, double longitude, double scale) : this(new MapPoint(longitude, latitude, SpatialReferences.Wgs84), scale) { }
        public Viewpoint(Geometry.Geometry targetExtent) { TargetGeometry = targetExtent ?? throw new ArgumentNullException(nameof(targetExtent)); TargetScale = double.NaN; }

        public Geometry.Geometry TargetGeometry { get; }
        public double TargetScale { get; }

        /// <summary>Scale of a level of detail of the standard Web Mercator tiling scheme.</summary>
        internal static double ScaleOfLevel(int level) => 591657527.591555 / Math.Pow(2, level);
    }

    /// <summary>A layer's legend entry.</summary>
    public sealed class LegendInfo
    {
        internal LegendInfo(string name, Symbol symbol) { Name = name; Symbol = symbol; }
        public string Name { get; }
        public Symbol Symbol { get; }
    }

    public abstract class Layer : ILoadable
    {
        internal readonly Loader loader;

        internal Layer()
        {
            loader = new Loader(this, LoadCoreAsync);
            loader.Changed += (s, e) => LoadStatusChanged?.Invoke(this, e);
        }

        public string Name { get; set; } = "";
        internal SpatialReference SpatialReference { get; set; }

        public LoadStatus LoadStatus => loader.Status;
        public Exception LoadError => loader.Error;
        public event EventHandler<LoadStatusEventArgs> LoadStatusChanged;
        public Task LoadAsync() => loader.LoadAsync();
        public Task RetryLoadAsync() => loader.RetryLoadAsync();
        public void CancelLoad() => loader.Cancel();

        internal abstract Task LoadCoreAsync(CancellationToken token);
    }

    public sealed class LayerCollection : Collection<Layer>
    {
        /// <summary>Raised for a layer put into the collection (a map view showing the map loads it).</summary>
        internal event Action<Layer> Added;

        protected override void InsertItem(int index, Layer item) { base.InsertItem(index, item); Added?.Invoke(item); }
        protected override void SetItem(int index, Layer item) { base.SetItem(index, item); Added?.Invoke(item); }
    }

    public class FeatureLayer : Layer
    {
        readonly List<Feature> selected = new List<Feature>();

        public FeatureLayer(FeatureTable featureTable) { FeatureTable = featureTable ?? throw new ArgumentNullException(nameof(featureTable)); }

        public FeatureTable FeatureTable { get; }

        public void SelectFeature(Feature feature) { if (feature != null && !selected.Contains(feature)) selected.Add(feature); }
        public void ClearSelection() => selected.Clear();

        internal override async Task LoadCoreAsync(CancellationToken token)
        {
            await FeatureTable.LoadAsync().ConfigureAwait(false);
            SpatialReference = FeatureTable.SpatialReference;
            if (string.IsNullOrEmpty(Name)) Name = FeatureTable.DisplayName;
        }
    }

    /// <summary>A tiled map service or local tile package; its tiles are imagery for a renderer, which this stand-in is not.</summary>
    public class ArcGISTiledLayer : Layer
    {
        public ArcGISTiledLayer(Uri uri) { Source = uri ?? throw new ArgumentNullException(nameof(uri)); }
        public ArcGISTiledLayer(TileCache tileCache) { TileCache = tileCache ?? throw new ArgumentNullException(nameof(tileCache)); }

        public Uri Source { get; }
        public TileCache TileCache { get; }
        public Credential Credential { get; set; }

        /// <summary>
        /// Unlike the real layer, which reads the service or package metadata and can fail to load,
        /// this one sends no request, so any URL loads, and it always reports Web Mercator whatever
        /// the tiling scheme.
        /// </summary>
        internal override async Task LoadCoreAsync(CancellationToken token)
        {
            if (TileCache != null) await TileCache.LoadAsync().ConfigureAwait(false);
            SpatialReference = SpatialReferences.WebMercator;
        }
    }

    /// <summary>A dynamic map service; its images are for a renderer, which this stand-in is not.</summary>
    public class ArcGISMapImageLayer : Layer
    {
        public ArcGISMapImageLayer(Uri uri) { Source = uri ?? throw new ArgumentNullException(nameof(uri)); }
        public Uri Source { get; }
        public Credential Credential { get; set; }
        /// <summary>
        /// The real layer requests the service's metadata and fails on an unreachable URL. Here
        /// loading succeeds at once and leaves SpatialReference null, so this layer never gives its
        /// map a spatial reference.
        /// </summary>
        internal override Task LoadCoreAsync(CancellationToken token) => Task.CompletedTask;
    }

    public class Basemap : ILoadable
    {
        readonly Loader loader;

        public Basemap() : this((SpatialReference)null) { }
        public Basemap(Layer baseLayer) : this((SpatialReference)null) { if (baseLayer != null) BaseLayers.Add(baseLayer); }
        Basemap(SpatialReference spatialReference)
        {
            SpatialReference = spatialReference;
            loader = new Loader(this, async token =>
            {
                foreach (var layer in BaseLayers.ToList()) await layer.LoadAsync().ConfigureAwait(false);
                SpatialReference = SpatialReference ?? BaseLayers.Select(l => l.SpatialReference).FirstOrDefault(s => s != null);
            });
            loader.Changed += (s, e) => LoadStatusChanged?.Invoke(this, e);
        }

        /// <summary>One of Esri's online basemaps (Web Mercator), known by its type.</summary>
        internal static Basemap Of(BasemapType type) => new Basemap(SpatialReferences.WebMercator) { Name = type.ToString() };

        public string Name { get; set; } = "";
        public LayerCollection BaseLayers { get; } = new LayerCollection();
        internal SpatialReference SpatialReference { get; private set; }

        public LoadStatus LoadStatus => loader.Status;
        public Exception LoadError => loader.Error;
        public event EventHandler<LoadStatusEventArgs> LoadStatusChanged;
        public Task LoadAsync() => loader.LoadAsync();
        public Task RetryLoadAsync() => loader.RetryLoadAsync();
        public void CancelLoad() => loader.Cancel();
    }

    public class Map : ILoadable
    {
        readonly Loader loader;
        SpatialReference spatialReference;

        public Map() : this((Basemap)null) { }
        public Map(SpatialReference spatialReference) : this((Basemap)null) { this.spatialReference = spatialReference; }
        public Map(Basemap basemap)
        {
            Basemap = basemap;
            loader = new Loader(this, async token =>
            {
                if (Basemap != null) await Basemap.LoadAsync().ConfigureAwait(false);
                this.spatialReference = this.spatialReference ?? Basemap?.SpatialReference;
                if (this.spatialReference == null)
                {
                    foreach (var layer in OperationalLayers.ToList())
                    {
                        try { await layer.LoadAsync().ConfigureAwait(false); } catch (Exception) { }
                        if (layer.SpatialReference != null) { this.spatialReference = layer.SpatialReference; break; }
                    }
                }
            });
            loader.Changed += (s, e) => LoadStatusChanged?.Invoke(this, e);
        }
        /// <summary>
        /// The basemap built here has a name and Web Mercator but no base layers, unlike the real
        /// one, which holds the service's layers.
        /// </summary>
        public Map(BasemapType basemapType, double latitude, double longitude, int levelOfDetail) : this(Basemap.Of(basemapType))
        {
            InitialViewpoint = new Viewpoint(latitude, longitude, Viewpoint.ScaleOfLevel(levelOfDetail));
        }

        public Basemap Basemap { get; set; }
        public LayerCollection OperationalLayers { get; } = new LayerCollection();
        public Viewpoint InitialViewpoint { get; set; }
        public double MaxScale { get; set; }
        public double MinScale { get; set; }
        /// <summary>Known once the map has loaded (from its basemap, else its first layer), or when given.</summary>
        public SpatialReference SpatialReference => spatialReference;

        public LoadStatus LoadStatus => loader.Status;
        public Exception LoadError => loader.Error;
        public event EventHandler<LoadStatusEventArgs> LoadStatusChanged;
        public Task LoadAsync() => loader.LoadAsync();
        public Task RetryLoadAsync() => loader.RetryLoadAsync();
        public void CancelLoad() => loader.Cancel();
    }
}
