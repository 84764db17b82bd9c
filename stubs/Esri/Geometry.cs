// Stand-in for ArcGIS Runtime's Esri.ArcGISRuntime.Geometry namespace, not the real thing.
// Geometries hold their coordinates and spatial reference. GeometryEngine does plain planar geometry
// (intersects, contains) and projects between WGS84 (4326) and Web Mercator (3857, alias 102100); other
// spatial references are kept as they are and cannot be projected here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Esri.ArcGISRuntime.Geometry
{
    /// <summary>
    /// Geometry types that each carry a spatial reference and do plain planar geometry, with
    /// projection only between WGS84 (4326) and Web Mercator (3857 and its older numbers). Points
    /// put into a PointCollection, a Multipoint, a Polyline, a Polygon or a builder are first
    /// brought into the owner's spatial reference by Builders.Into, which projects them through
    /// GeometryEngine.Project. GeometryEngine's relation tests project the second geometry into the
    /// first one's spatial reference, then test bounding boxes, vertices and segments.
    /// </summary>
    public enum GeometryType { Unknown = -1, Point = 1, Envelope = 2, Polyline = 3, Polygon = 4, Multipoint = 5 }

    public sealed class SpatialReference : IEquatable<SpatialReference>
    {
        public SpatialReference(int wkid) { Wkid = wkid; }

        public int Wkid { get; }
        /// <summary>
        /// Only 4326 counts as geographic here, whereas ArcGIS Runtime reports true for any
        /// geographic coordinate system, such as 4269.
        /// </summary>
        public bool IsGeographic => Wkid == 4326;

        /// <summary>3857 and its older numbers name the same Web Mercator reference.</summary>
        internal int Normalized => Wkid == 102100 || Wkid == 102113 || Wkid == 900913 ? 3857 : Wkid;

        /// <summary>Map units per metre-sized unit: degrees at the equator for geographic references, else metres.</summary>
        internal double MetersPerUnit => IsGeographic ? 111319.49079327357 : 1.0;

        public bool Equals(SpatialReference other) => other != null && other.Normalized == Normalized;
        public override bool Equals(object obj) => Equals(obj as SpatialReference);
        public override int GetHashCode() => Normalized;
        public override string ToString() => "wkid " + Wkid;
    }

    public static class SpatialReferences
    {
        public static SpatialReference Wgs84 { get; } = new SpatialReference(4326);
        public static SpatialReference WebMercator { get; } = new SpatialReference(3857);
    }

    public abstract class Geometry
    {
        protected Geometry(SpatialReference spatialReference) { SpatialReference = spatialReference; }

        public SpatialReference SpatialReference { get; }
        public abstract GeometryType GeometryType { get; }
        public abstract Envelope Extent { get; }
        public abstract bool IsEmpty { get; }

        /// <summary>Every vertex, in part order.</summary>
        internal abstract IEnumerable<MapPoint> Vertices { get; }
        /// <summary>The parts as point lists (rings of a polygon are closed implicitly).</summary>
        internal virtual IReadOnlyList<IReadOnlyList<MapPoint>> PartList => new[] { Vertices.ToList() };
    }

    public sealed class MapPoint : Geometry
    {
        public MapPoint(double x, double y) : this(x, y, null) { }
        public MapPoint(double x, double y, SpatialReference spatialReference) : base(spatialReference) { X = x; Y = y; }
        public MapPoint(double x, double y, double z, SpatialReference spatialReference) : base(spatialReference) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; } = double.NaN;
        public override GeometryType GeometryType => GeometryType.Point;
        public override Envelope Extent => new Envelope(X, Y, X, Y, SpatialReference);
        public override bool IsEmpty => double.IsNaN(X) || double.IsNaN(Y);
        internal override IEnumerable<MapPoint> Vertices { get { yield return this; } }
        public override string ToString() => $"MapPoint[X={X}, Y={Y}, {SpatialReference}]";
    }

    public sealed class Envelope : Geometry
    {
        public Envelope(double xMin, double yMin, double xMax, double yMax, SpatialReference spatialReference) : base(spatialReference)
        {
            XMin = Math.Min(xMin, xMax); XMax = Math.Max(xMin, xMax);
            YMin = Math.Min(yMin, yMax); YMax = Math.Max(yMin, yMax);
        }

        public double XMin { get; }
        public double YMin { get; }
        public double XMax { get; }
        public double YMax { get; }
        public double Width => XMax - XMin;
        public double Height => YMax - YMin;
        public MapPoint GetCenter() => new MapPoint((XMin + XMax) / 2, (YMin + YMax) / 2, SpatialReference);
        public override GeometryType GeometryType => GeometryType.Envelope;
        public override Envelope Extent => this;
        public override bool IsEmpty => double.IsNaN(XMin) || double.IsNaN(YMin);
        internal override IEnumerable<MapPoint> Vertices
        {
            get
            {
                yield return new MapPoint(XMin, YMin, SpatialReference);
                yield return new MapPoint(XMin, YMax, SpatialReference);
                yield return new MapPoint(XMax, YMax, SpatialReference);
                yield return new MapPoint(XMax, YMin, SpatialReference);
            }
        }
        public override string ToString() => $"Envelope[XMin={XMin}, YMin={YMin}, XMax={XMax}, YMax={YMax}, {SpatialReference}]";
    }

    /// <summary>An ordered list of points in one spatial reference.</summary>
    public class PointCollection : Collection<MapPoint>
    {
        public PointCollection(SpatialReference spatialReference) { SpatialReference = spatialReference; }
        public PointCollection(IEnumerable<MapPoint> points, SpatialReference spatialReference) : this(spatialReference)
        {
            foreach (var p in points) Add(p);
        }

        public SpatialReference SpatialReference { get; }

        protected override void InsertItem(int index, MapPoint item) => base.InsertItem(index, Builders.Into(item, SpatialReference));
        protected override void SetItem(int index, MapPoint item) => base.SetItem(index, Builders.Into(item, SpatialReference));
    }

    public sealed class Multipoint : Geometry
    {
        public Multipoint(IEnumerable<MapPoint> points) : this(points, (points as PointCollection)?.SpatialReference ?? points.FirstOrDefault()?.SpatialReference) { }
        public Multipoint(IEnumerable<MapPoint> points, SpatialReference spatialReference) : base(spatialReference)
        {
            Points = points.Select(p => Builders.Into(p, spatialReference)).ToList().AsReadOnly();
        }

        public IReadOnlyList<MapPoint> Points { get; }
        public override GeometryType GeometryType => GeometryType.Multipoint;
        public override Envelope Extent => Builders.ExtentOf(Points, SpatialReference);
        public override bool IsEmpty => Points.Count == 0;
        internal override IEnumerable<MapPoint> Vertices => Points;
        internal override IReadOnlyList<IReadOnlyList<MapPoint>> PartList => Points.Select(p => (IReadOnlyList<MapPoint>)new[] { p }).ToList();
    }

    /// <summary>Polyline and Polygon: one or more parts of points.</summary>
    public abstract class Multipart : Geometry
    {
        internal Multipart(IEnumerable<IEnumerable<MapPoint>> parts, SpatialReference spatialReference) : base(spatialReference)
        {
            Parts = parts.Select(part => (IReadOnlyList<MapPoint>)part.Select(p => Builders.Into(p, spatialReference)).ToList().AsReadOnly())
                         .Where(part => part.Count > 0).ToList().AsReadOnly();
        }

        /// <summary>
        /// Parts is internal here, while ArcGIS Runtime exposes a public Parts collection on
        /// polylines and polygons.
        /// </summary>
        internal IReadOnlyList<IReadOnlyList<MapPoint>> Parts { get; }
        public override Envelope Extent => Builders.ExtentOf(Vertices, SpatialReference);
        public override bool IsEmpty => Parts.Count == 0;
        internal override IEnumerable<MapPoint> Vertices => Parts.SelectMany(p => p);
        internal override IReadOnlyList<IReadOnlyList<MapPoint>> PartList => Parts;
    }

    public sealed class Polyline : Multipart
    {
        /// <summary>
        /// These constructors are internal here, so outside code gets a Polyline from
        /// PolylineBuilder or Project; ArcGIS Runtime has public Polyline constructors taking
        /// points and a spatial reference.
        /// </summary>
        internal Polyline(IEnumerable<MapPoint> points, SpatialReference spatialReference) : base(new[] { points }, spatialReference) { }
        internal Polyline(IEnumerable<IEnumerable<MapPoint>> parts, SpatialReference spatialReference) : base(parts, spatialReference) { }
        public override GeometryType GeometryType => GeometryType.Polyline;
    }

    public sealed class Polygon : Multipart
    {
        /// <summary>
        /// Internal here as well, unlike ArcGIS Runtime's public Polygon constructors taking points
        /// and a spatial reference.
        /// </summary>
        internal Polygon(IEnumerable<MapPoint> points, SpatialReference spatialReference) : base(new[] { points }, spatialReference) { }
        internal Polygon(IEnumerable<IEnumerable<MapPoint>> parts, SpatialReference spatialReference) : base(parts, spatialReference) { }
        public override GeometryType GeometryType => GeometryType.Polygon;
    }

    public sealed class PolylineBuilder
    {
        readonly List<MapPoint> points = new List<MapPoint>();
        public PolylineBuilder(SpatialReference spatialReference) { SpatialReference = spatialReference; }
        public SpatialReference SpatialReference { get; }
        public void AddPoint(MapPoint point) => points.Add(Builders.Into(point, SpatialReference));
        public void AddPoints(IEnumerable<MapPoint> points) { foreach (var p in points) AddPoint(p); }
        public Polyline ToGeometry() => new Polyline(points.ToList(), SpatialReference);
    }

    public sealed class PolygonBuilder
    {
        readonly List<MapPoint> points = new List<MapPoint>();
        public PolygonBuilder(SpatialReference spatialReference) { SpatialReference = spatialReference; }
        public SpatialReference SpatialReference { get; }
        public void AddPoint(MapPoint point) => points.Add(Builders.Into(point, SpatialReference));
        public void AddPoints(IEnumerable<MapPoint> points) { foreach (var p in points) AddPoint(p); }
        public Polygon ToGeometry() => new Polygon(points.ToList(), SpatialReference);
    }

    public sealed class MultipointBuilder
    {
        readonly List<MapPoint> points;
        /// <summary>
        /// This builder offers no Points collection or add method here, so ToGeometry only copies
        /// the input's points; ArcGIS Runtime's MultipointBuilder has a Points collection for
        /// editing.
        /// </summary>
        public MultipointBuilder(Multipoint multipoint)
        {
            SpatialReference = multipoint?.SpatialReference;
            points = multipoint?.Points.ToList() ?? new List<MapPoint>();
        }
        public SpatialReference SpatialReference { get; }
        public Multipoint ToGeometry() => new Multipoint(points.ToList(), SpatialReference);
    }

    public sealed class EnvelopeBuilder
    {
        double xMin, yMin, xMax, yMax;
        public EnvelopeBuilder(Envelope envelope)
        {
            if (envelope == null) throw new ArgumentNullException(nameof(envelope));
            SpatialReference = envelope.SpatialReference;
            xMin = envelope.XMin; yMin = envelope.YMin; xMax = envelope.XMax; yMax = envelope.YMax;
        }
        public SpatialReference SpatialReference { get; }
        public Envelope ToGeometry() => new Envelope(xMin, yMin, xMax, yMax, SpatialReference);
    }

    internal static class Builders
    {
        /// <summary>A point taken into a spatial reference: unchanged when it has none or the same, projected otherwise.</summary>
        internal static MapPoint Into(MapPoint p, SpatialReference sr)
        {
            if (p == null) throw new ArgumentNullException("point");
            if (sr == null || p.SpatialReference == null || p.SpatialReference.Equals(sr))
                return p.SpatialReference == null && sr != null ? new MapPoint(p.X, p.Y, sr) : p;
            return (MapPoint)GeometryEngine.Project(p, sr);
        }

        internal static Envelope ExtentOf(IEnumerable<MapPoint> points, SpatialReference sr)
        {
            var list = points.ToList();
            if (list.Count == 0) return new Envelope(double.NaN, double.NaN, double.NaN, double.NaN, sr);
            return new Envelope(list.Min(p => p.X), list.Min(p => p.Y), list.Max(p => p.X), list.Max(p => p.Y), sr);
        }
    }

    public static class GeometryEngine
    {
        const double R = 6378137.0;
        const double MaxLat = 85.0511287798066;

        /// <summary>The geometry in another spatial reference (4326 and 3857 only; a geometry with no spatial reference is returned as it is).</summary>
        public static Geometry Project(Geometry geometry, SpatialReference outputSpatialReference)
        {
            if (geometry == null) throw new ArgumentNullException(nameof(geometry));
            if (outputSpatialReference == null) throw new ArgumentNullException(nameof(outputSpatialReference));
            var from = geometry.SpatialReference;
            if (from == null || from.Equals(outputSpatialReference)) return geometry;
            Func<double, double, (double, double)> f;
            if (from.Normalized == 4326 && outputSpatialReference.Normalized == 3857) f = ToWebMercator;
            else if (from.Normalized == 3857 && outputSpatialReference.Normalized == 4326) f = ToWgs84;
            else throw new ArgumentException($"Projecting from wkid {from.Wkid} to wkid {outputSpatialReference.Wkid} is not available in this stand-in (only 4326 and 3857).");
            MapPoint P(MapPoint p) { var (x, y) = f(p.X, p.Y); return new MapPoint(x, y, outputSpatialReference); }
            switch (geometry)
            {
                case MapPoint p: return P(p);
                case Envelope e:
                    var lo = P(new MapPoint(e.XMin, e.YMin, from)); var hi = P(new MapPoint(e.XMax, e.YMax, from));
                    return new Envelope(lo.X, lo.Y, hi.X, hi.Y, outputSpatialReference);
                case Multipoint m: return new Multipoint(m.Points.Select(P).ToList(), outputSpatialReference);
                case Polyline l: return new Polyline(l.Parts.Select(part => part.Select(P)), outputSpatialReference);
                case Polygon g: return new Polygon(g.Parts.Select(part => part.Select(P)), outputSpatialReference);
                default: throw new ArgumentException("Unknown geometry type.");
            }
        }

        static (double, double) ToWebMercator(double lon, double lat)
        {
            lat = Math.Max(-MaxLat, Math.Min(MaxLat, lat));
            return (R * lon * Math.PI / 180, R * Math.Log(Math.Tan(Math.PI / 4 + lat * Math.PI / 360)));
        }

        static (double, double) ToWgs84(double x, double y) =>
            (x / R * 180 / Math.PI, (2 * Math.Atan(Math.Exp(y / R)) - Math.PI / 2) * 180 / Math.PI);

        /// <summary>Whether the two geometries share any point (geometry2 is projected into geometry1's spatial reference).</summary>
        public static bool Intersects(Geometry geometry1, Geometry geometry2)
        {
            var (a, b) = Same(geometry1, geometry2);
            if (a.IsEmpty || b.IsEmpty) return false;
            if (!BoxesTouch(a.Extent, b.Extent)) return false;
            if (a.Vertices.Any(p => Covers(b, p)) || b.Vertices.Any(p => Covers(a, p))) return true;
            foreach (var s in Segments(a)) foreach (var t in Segments(b)) if (SegmentsCross(s.Item1, s.Item2, t.Item1, t.Item2)) return true;
            return false;
        }

        /// <summary>Whether geometry1 holds all of geometry2 (geometry2 is projected into geometry1's spatial reference).</summary>
        public static bool Contains(Geometry geometry1, Geometry geometry2)
        {
            var (a, b) = Same(geometry1, geometry2);
            if (a.IsEmpty || b.IsEmpty) return false;
            if (!b.Vertices.All(p => Covers(a, p))) return false;
            if (!IsArea(a)) return true;
            // An area holds the other geometry when every vertex is inside and no edge of it leaves the area.
            foreach (var s in Segments(b))
                foreach (var t in Segments(a))
                    if (ProperCross(s.Item1, s.Item2, t.Item1, t.Item2)) return false;
            return true;
        }

        /// <summary>Planar distance between the geometries in geometry1's spatial reference (0 when they touch).</summary>
        internal static double Distance(Geometry geometry1, Geometry geometry2)
        {
            var (a, b) = Same(geometry1, geometry2);
            if (Intersects(a, b)) return 0;
            double best = double.MaxValue;
            foreach (var p in a.Vertices) best = Math.Min(best, DistanceTo(b, p));
            foreach (var p in b.Vertices) best = Math.Min(best, DistanceTo(a, p));
            return best;
        }

        static (Geometry, Geometry) Same(Geometry a, Geometry b)
        {
            if (a == null) throw new ArgumentNullException(nameof(a));
            if (b == null) throw new ArgumentNullException(nameof(b));
            if (a.SpatialReference != null && b.SpatialReference != null && !a.SpatialReference.Equals(b.SpatialReference)) b = Project(b, a.SpatialReference);
            return (a, b);
        }

        static bool IsArea(Geometry g) => g is Polygon || g is Envelope;

        static bool BoxesTouch(Envelope a, Envelope b) => a.XMin <= b.XMax && b.XMin <= a.XMax && a.YMin <= b.YMax && b.YMin <= a.YMax;

        static IEnumerable<(MapPoint, MapPoint)> Segments(Geometry g)
        {
            bool closed = IsArea(g);
            foreach (var part in g.PartList)
            {
                for (int i = 0; i + 1 < part.Count; i++) yield return (part[i], part[i + 1]);
                if (closed && part.Count > 2) yield return (part[part.Count - 1], part[0]);
            }
        }

        /// <summary>Whether the point lies in or on the geometry.</summary>
        static bool Covers(Geometry g, MapPoint p)
        {
            if (g is Envelope e) return p.X >= e.XMin && p.X <= e.XMax && p.Y >= e.YMin && p.Y <= e.YMax;
            if (Segments(g).Any(s => OnSegment(p, s.Item1, s.Item2))) return true;
            if (g is Polygon) return Inside(g.PartList, p);
            return g.Vertices.Any(v => v.X == p.X && v.Y == p.Y);
        }

        static double DistanceTo(Geometry g, MapPoint p)
        {
            if (Covers(g, p)) return 0;
            double best = double.MaxValue;
            foreach (var s in Segments(g)) best = Math.Min(best, SegmentDistance(p, s.Item1, s.Item2));
            foreach (var v in g.Vertices) best = Math.Min(best, Math.Sqrt((v.X - p.X) * (v.X - p.X) + (v.Y - p.Y) * (v.Y - p.Y)));
            return best;
        }

        static bool Inside(IReadOnlyList<IReadOnlyList<MapPoint>> rings, MapPoint p)
        {
            bool inside = false;
            foreach (var ring in rings)
                for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
                    if ((ring[i].Y > p.Y) != (ring[j].Y > p.Y) &&
                        p.X < (ring[j].X - ring[i].X) * (p.Y - ring[i].Y) / (ring[j].Y - ring[i].Y) + ring[i].X)
                        inside = !inside;
            return inside;
        }

        static double Cross(MapPoint o, MapPoint a, MapPoint b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);

        static bool OnSegment(MapPoint p, MapPoint a, MapPoint b)
        {
            var len = Math.Max(Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y));
            return Math.Abs(Cross(a, b, p)) <= 1e-12 * Math.Max(1, len * len)
                && p.X >= Math.Min(a.X, b.X) && p.X <= Math.Max(a.X, b.X) && p.Y >= Math.Min(a.Y, b.Y) && p.Y <= Math.Max(a.Y, b.Y);
        }

        static bool SegmentsCross(MapPoint a, MapPoint b, MapPoint c, MapPoint d) =>
            ProperCross(a, b, c, d) || OnSegment(a, c, d) || OnSegment(b, c, d) || OnSegment(c, a, b) || OnSegment(d, a, b);

        static bool ProperCross(MapPoint a, MapPoint b, MapPoint c, MapPoint d)
        {
            double d1 = Cross(c, d, a), d2 = Cross(c, d, b), d3 = Cross(a, b, c), d4 = Cross(a, b, d);
            return ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0));
        }

        static double SegmentDistance(MapPoint p, MapPoint a, MapPoint b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
            double t = len2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
            double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
            return Math.Sqrt(x * x + y * y);
        }
    }
}
