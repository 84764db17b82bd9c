// Stand-in for ArcGIS Runtime's Esri.ArcGISRuntime.UI and Esri.ArcGISRuntime.UI.Controls namespaces, not the real thing.
//
// MapView is a view of the Android stand-in (it can be inflated from a layout). It draws nothing: it holds its
// map, graphics overlays and viewpoint (centre and scale in the map's spatial reference) on a screen of
// Width x Height pixels at 96 dpi, so screen points and map locations convert into each other.
// Setting Map loads the map after the host operation in progress, goes to the map's initial viewpoint, loads
// its operational layers and raises DrawStatusChanged (InProgress, then Completed); a layer added to the map
// shown is loaded as it comes.
//
// DEVICE API (a tap on the map; the app's GeoViewTapped handlers run as they would on a phone):
//   mapView.PerformTap(MapPoint location)          tap at a map location (any spatial reference; projected)
//   mapView.PerformTap(double longitude, double latitude)   tap at a WGS84 location
//   mapView.PerformTap(PointF screenPoint)         tap at a screen point (pixels from the view's top left)
//   mapView.PerformClick()                         tap at the centre of the view (the device's `tap ID`)
//   mapView.LocationToScreen / ScreenToLocation    convert between the two
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Location;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.UI.Controls;

namespace Esri.ArcGISRuntime.UI
{
    public enum GraphicsRenderingMode { Dynamic = 0, Static = 1 }

    public enum DrawStatus { InProgress = 0, Completed = 1 }

    public enum LocationDisplayAutoPanMode { Off = 0, Recenter = 1, Navigation = 2, CompassNavigation = 3 }

    public sealed class DrawStatusChangedEventArgs : EventArgs
    {
        internal DrawStatusChangedEventArgs(DrawStatus status) { Status = status; }
        public DrawStatus Status { get; }
    }

    public class Graphic : GeoElement
    {
        public Graphic() : this(null, null) { }
        public Graphic(Geometry.Geometry geometry) : this(geometry, null) { }
        public Graphic(Geometry.Geometry geometry, Symbol symbol) { Geometry = geometry; Symbol = symbol; }

        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>();
        public Geometry.Geometry Geometry { get; set; }
        public Symbol Symbol { get; set; }
    }

    public sealed class GraphicCollection : Collection<Graphic> { }

    public class GraphicsOverlay
    {
        public GraphicCollection Graphics { get; } = new GraphicCollection();
        public GraphicsRenderingMode RenderingMode { get; set; } = GraphicsRenderingMode.Dynamic;
    }

    public sealed class GraphicsOverlayCollection : Collection<GraphicsOverlay> { }

    public sealed class IdentifyGraphicsOverlayResult
    {
        internal IdentifyGraphicsOverlayResult(GraphicsOverlay overlay, IReadOnlyList<Graphic> graphics) { GraphicsOverlay = overlay; Graphics = graphics; }
        public GraphicsOverlay GraphicsOverlay { get; }
        public IReadOnlyList<Graphic> Graphics { get; }
    }

    /// <summary>Shows the device's position on a map view. There is no positioning hardware here, so no location arrives.</summary>
    public sealed class LocationDisplay
    {
        bool enabled;
        internal LocationDisplay() { }
        public LocationDataSource DataSource { get; set; } = new SystemLocationDataSource();
        public LocationDisplayAutoPanMode AutoPanMode { get; set; }
        public bool IsEnabled
        {
            get => enabled;
            set { enabled = value; if (value) _ = DataSource?.StartAsync(); else _ = DataSource?.StopAsync(); }
        }
    }
}

namespace Esri.ArcGISRuntime.UI.Controls
{
    public sealed class GeoViewInputEventArgs : EventArgs
    {
        internal GeoViewInputEventArgs(PointF position, MapPoint location) { Position = position; Location = location; }
        /// <summary>Screen point of the tap, in pixels from the view's top left.</summary>
        public PointF Position { get; }
        /// <summary>Map location of the tap, in the map's spatial reference.</summary>
        public MapPoint Location { get; }
    }

    public abstract class GeoView : Android.Views.ViewGroup
    {
        protected GeoView(Context context) : base(context) { }
        protected GeoView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>The view's size in pixels (a phone screen).</summary>
        public int Width { get; set; } = 1080;
        public int Height { get; set; } = 1920;

        public GraphicsOverlayCollection GraphicsOverlays { get; } = new GraphicsOverlayCollection();

        public event EventHandler<GeoViewInputEventArgs> GeoViewTapped;
        public event EventHandler<GeoViewInputEventArgs> GeoViewDoubleTapped;
        public event EventHandler<DrawStatusChangedEventArgs> DrawStatusChanged;

        /// <summary>Input is delivered at once here, so nothing is ever pending.</summary>
        public void CancelPendingInputEvents() { }

        public abstract Viewpoint GetCurrentViewpoint(ViewpointType viewpointType);
        public abstract void SetViewpoint(Viewpoint viewpoint);

        public abstract MapPoint ScreenToLocation(PointF screenPoint);
        public abstract PointF LocationToScreen(MapPoint location);

        /// <summary>The graphics of the overlay within tolerance pixels of the screen point, top-most first.</summary>
        public Task<IdentifyGraphicsOverlayResult> IdentifyGraphicsOverlayAsync(GraphicsOverlay graphicsOverlay, PointF screenPoint, double tolerance, bool returnPopupsOnly, long maximumResults)
        {
            if (graphicsOverlay == null) throw new ArgumentNullException(nameof(graphicsOverlay));
            var hits = new List<Graphic>();
            var at = ScreenToLocation(screenPoint);
            if (at != null)
            {
                var pixel = UnitsPerPixelCore;
                foreach (var g in graphicsOverlay.Graphics.Reverse())
                {
                    if (maximumResults > 0 && hits.Count >= maximumResults) break;
                    if (g?.Geometry == null || g.Geometry.IsEmpty) continue;
                    var geometry = g.Geometry.SpatialReference != null && at.SpatialReference != null ? GeometryEngine.Project(g.Geometry, at.SpatialReference) : g.Geometry;
                    if (GeometryEngine.Distance(geometry, at) <= tolerance * pixel) hits.Add(g);
                }
            }
            return Task.FromResult(new IdentifyGraphicsOverlayResult(graphicsOverlay, hits));
        }

        internal abstract double UnitsPerPixelCore { get; }

        // ---- device API ----

        public void PerformTap(PointF screenPoint) => Raise(GeoViewTapped, screenPoint, null);
        public void PerformTap(MapPoint location) => Raise(GeoViewTapped, LocationToScreen(location), location);
        public void PerformTap(double longitude, double latitude) => PerformTap(new MapPoint(longitude, latitude, SpatialReferences.Wgs84));
        public void PerformDoubleTap(double longitude, double latitude) { var at = new MapPoint(longitude, latitude, SpatialReferences.Wgs84); Raise(GeoViewDoubleTapped, LocationToScreen(at), at); }

        /// <summary>A tap at the centre of the view (false when the view is disabled or shows no loaded map).</summary>
        public override bool PerformClick()
        {
            var centre = new PointF(Width / 2f, Height / 2f);
            if (!Enabled || ScreenToLocation(centre) == null) return false;
            PerformTap(centre);
            return true;
        }

        void Raise(EventHandler<GeoViewInputEventArgs> handler, PointF screenPoint, MapPoint exact)
        {
            var location = ScreenToLocation(screenPoint);
            if (location == null) throw new InvalidOperationException("The map view has no loaded map to tap.");
            if (exact != null && exact.SpatialReference != null) location = (MapPoint)GeometryEngine.Project(exact, location.SpatialReference);
            handler?.Invoke(this, new GeoViewInputEventArgs(screenPoint, location));
        }

        internal void RaiseDrawn()
        {
            DeviceHost.Post(() =>
            {
                DrawStatusChanged?.Invoke(this, new DrawStatusChangedEventArgs(DrawStatus.InProgress));
                DrawStatusChanged?.Invoke(this, new DrawStatusChangedEventArgs(DrawStatus.Completed));
            });
        }
    }

    public class MapView : GeoView
    {
        const double MetersPerPixelAtScale1 = 0.0254 / 96;
        Map map;
        MapPoint center;
        double scale = double.NaN;
        Viewpoint pending;

        public MapView(Context context) : base(context) { }
        public MapView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public LocationDisplay LocationDisplay { get; } = new LocationDisplay();

        /// <summary>The map shown; setting it loads it (after the host operation in progress) and goes to its initial viewpoint.</summary>
        public Map Map
        {
            get => map;
            set
            {
                if (map == value) return;
                if (map != null) map.OperationalLayers.Added -= LoadAdded;
                map = value;
                if (value != null) value.OperationalLayers.Added += LoadAdded;
                center = null;
                scale = double.NaN;
                pending = value?.InitialViewpoint;
                if (value != null) DeviceHost.Post(() => _ = ShowAsync(value));
            }
        }

        async Task ShowAsync(Map shown)
        {
            await Task.Yield(); // the app subscribes to the map's events right after setting it, as on a phone
            if (map != shown) return;
            try { await shown.LoadAsync(); }
            catch (Exception) { RaiseDrawn(); return; } // the map's LoadStatus and LoadError say why
            if (map != shown) return;
            ApplyPending();
            foreach (var layer in shown.OperationalLayers.ToList()) _ = LoadQuietly(layer);
            RaiseDrawn();
        }

        void LoadAdded(Layer layer)
        {
            if (map?.LoadStatus == LoadStatus.Loaded) _ = LoadQuietly(layer); // before that, ShowAsync loads every layer
        }

        static async Task LoadQuietly(Layer layer)
        {
            try { await layer.LoadAsync(); } catch (Exception) { } // the layer's LoadStatus and LoadError say why
        }

        public SpatialReference SpatialReference => map?.SpatialReference;

        /// <summary>The scale shown (NaN until a loaded map is shown).</summary>
        public double MapScale => scale;

        /// <summary>Map units (of the map's spatial reference) per screen pixel.</summary>
        public double UnitsPerPixel => UnitsPerPixelCore;
        internal override double UnitsPerPixelCore => SpatialReference == null || double.IsNaN(scale) ? double.NaN : scale * MetersPerPixelAtScale1 / SpatialReference.MetersPerUnit;

        /// <summary>The area shown, as a polygon in the map's spatial reference.</summary>
        public Polygon VisibleArea
        {
            get
            {
                if (center == null) return null;
                double w = Width * UnitsPerPixel / 2, h = Height * UnitsPerPixel / 2;
                var sr = SpatialReference;
                return new Polygon(new[]
                {
                    new MapPoint(center.X - w, center.Y - h, sr), new MapPoint(center.X - w, center.Y + h, sr),
                    new MapPoint(center.X + w, center.Y + h, sr), new MapPoint(center.X + w, center.Y - h, sr)
                }, sr);
            }
        }

        public override Viewpoint GetCurrentViewpoint(ViewpointType viewpointType)
        {
            if (center == null) return null;
            return viewpointType == ViewpointType.CenterAndScale ? new Viewpoint(center, scale) : new Viewpoint(VisibleArea.Extent);
        }

        public override void SetViewpoint(Viewpoint viewpoint)
        {
            if (viewpoint == null) throw new ArgumentNullException(nameof(viewpoint));
            pending = viewpoint;
            if (map?.LoadStatus == LoadStatus.Loaded && SpatialReference != null) { ApplyPending(); RaiseDrawn(); }
        }

        public Task<bool> SetViewpointScaleAsync(double scale)
        {
            if (center == null) return Task.FromResult(false);
            SetViewpoint(new Viewpoint(center, scale));
            return Task.FromResult(true);
        }

        void ApplyPending()
        {
            var sr = SpatialReference;
            var vp = pending;
            pending = null;
            if (sr == null) return;
            if (vp == null)
            {
                // No viewpoint asked for: the extent of the basemap's tile package, else of the first layer that knows one, else the whole world.
                var extent = (map.Basemap?.BaseLayers.OfType<ArcGISTiledLayer>().Select(l => l.TileCache?.FullExtent) ?? new Envelope[0])
                    .Concat(map.OperationalLayers.OfType<FeatureLayer>().Select(l => l.FeatureTable.Extent)).FirstOrDefault(e => e != null && !e.IsEmpty);
                vp = extent != null ? new Viewpoint(extent) : new Viewpoint(0, 0, Viewpoint.ScaleOfLevel(1));
            }
            var target = vp.TargetGeometry.SpatialReference == null ? vp.TargetGeometry : GeometryEngine.Project(vp.TargetGeometry, sr);
            if (target is MapPoint p)
            {
                center = new MapPoint(p.X, p.Y, sr);
                if (!double.IsNaN(vp.TargetScale)) scale = vp.TargetScale;
                else if (double.IsNaN(scale)) scale = Viewpoint.ScaleOfLevel(14);
            }
            else
            {
                var e = target.Extent;
                center = new MapPoint((e.XMin + e.XMax) / 2, (e.YMin + e.YMax) / 2, sr);
                var upp = Math.Max(e.Width / Width, e.Height / Height);
                scale = upp > 0 ? upp * sr.MetersPerUnit / MetersPerPixelAtScale1 : Viewpoint.ScaleOfLevel(18);
            }
            if (map.MinScale > 0 && scale > map.MinScale) scale = map.MinScale;
            if (map.MaxScale > 0 && scale < map.MaxScale) scale = map.MaxScale;
        }

        public override MapPoint ScreenToLocation(PointF screenPoint)
        {
            if (center == null) return null;
            var upp = UnitsPerPixel;
            return new MapPoint(center.X + (screenPoint.X - Width / 2.0) * upp, center.Y - (screenPoint.Y - Height / 2.0) * upp, SpatialReference);
        }

        public override PointF LocationToScreen(MapPoint location)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            if (center == null) throw new InvalidOperationException("The map view has no loaded map.");
            var p = location.SpatialReference == null ? location : (MapPoint)GeometryEngine.Project(location, SpatialReference);
            var upp = UnitsPerPixel;
            return new PointF((float)(Width / 2.0 + (p.X - center.X) / upp), (float)(Height / 2.0 - (p.Y - center.Y) / upp));
        }
    }
}
