// Stand-in for ArcGIS Runtime's Esri.ArcGISRuntime.Data namespace, not the real thing.
// A ServiceFeatureTable reads an ArcGIS REST feature service layer over HTTP: LoadAsync reads the layer's
// description ({url}?f=json: name, geometry type, fields, capabilities, types, templates), QueryFeaturesAsync
// posts {url}/query (where clause, the query geometry's envelope in the layer's spatial reference) and makes
// features with their attributes and geometry, edits are kept until ApplyEditsAsync posts {url}/applyEdits,
// and attachments use {url}/{objectId}/attachments. Nothing is cached or made up: what the service does not
// serve fails with its answer. A local geodatabase is the file GenerateGeodatabaseJob wrote (the layers'
// descriptions and the features it read, JSON): its tables load and query from it (a where clause of
// field = value terms joined by OR, and the query geometry). A tile package is the file ExportTileCacheJob
// wrote (its service, area and blank tiles): TileCache reads its service and extent from it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Http;
using Esri.ArcGISRuntime.Security;

namespace Esri.ArcGISRuntime.Data
{
    public enum FieldType { Int16 = 0, Int32 = 1, GlobalID = 2, Float32 = 3, Float64 = 4, Text = 5, Date = 6, Guid = 7, OID = 8, Geometry = 9, Blob = 10, Raster = 11, Xml = 12, Int64 = 13 }

    public enum SpatialRelationship { Unknown = -1, Relate = 0, Equals = 1, Disjoint = 2, Intersects = 3, Touches = 4, Crosses = 5, Within = 6, Contains = 7, Overlaps = 8, EnvelopeIntersects = 9, IndexIntersects = 10 }

    public enum QueryFeatureFields { IdsOnly = 0, Minimum = 1, LoadAll = 2 }

    /// <summary>Something with attributes and a geometry on a map (features and graphics).</summary>
    public interface GeoElement
    {
        IDictionary<string, object> Attributes { get; }
        Geometry.Geometry Geometry { get; set; }
    }

    public sealed class Field
    {
        internal Field(string name, FieldType type, int length, bool editable)
        {
            Name = name; FieldType = type; Length = length; IsEditable = editable;
        }
        public string Name { get; }
        public FieldType FieldType { get; }
        public int Length { get; }
        public bool IsEditable { get; }
    }

    public sealed class FeatureTemplate
    {
        internal FeatureTemplate(string name, IReadOnlyDictionary<string, object> prototype)
        {
            Name = name; PrototypeAttributes = prototype;
        }
        public string Name { get; }
        public IReadOnlyDictionary<string, object> PrototypeAttributes { get; }
    }

    public sealed class FeatureType
    {
        internal FeatureType(object id, string name, IReadOnlyList<FeatureTemplate> templates) { Id = id; Name = name; Templates = templates; }
        public object Id { get; }
        public string Name { get; }
        public IReadOnlyList<FeatureTemplate> Templates { get; }
    }

    public class QueryParameters
    {
        public string WhereClause { get; set; } = "";
        public Geometry.Geometry Geometry { get; set; }
        public SpatialRelationship SpatialRelationship { get; set; } = SpatialRelationship.Intersects;
    }

    /// <summary>The features a query found, in the order the service gave them.</summary>
    public sealed class FeatureQueryResult : IReadOnlyList<Feature>
    {
        readonly List<Feature> features;
        internal FeatureQueryResult(List<Feature> features) { this.features = features; }
        public int Count => features.Count;
        public Feature this[int index] => features[index];
        public IEnumerator<Feature> GetEnumerator() => features.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => features.GetEnumerator();
    }

    public sealed class EditResult
    {
        internal EditResult(long objectId, Exception error) { ObjectId = objectId; Error = error; }
        public long ObjectId { get; }
        public bool CompletedWithErrors => Error != null;
        public Exception Error { get; }
    }

    public class Feature : GeoElement
    {
        internal Feature(FeatureTable table, IDictionary<string, object> attributes, Geometry.Geometry geometry)
        {
            FeatureTable = table;
            Attributes = new Dictionary<string, object>(attributes ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
            Geometry = geometry;
        }

        public IDictionary<string, object> Attributes { get; }
        public Geometry.Geometry Geometry { get; set; }
        public FeatureTable FeatureTable { get; }

        /// <summary>Brings the feature in line with its table; the stand-in keeps no separate copy, so there is nothing to reread.</summary>
        public void Refresh() { }

        internal long? ObjectId
        {
            get
            {
                var oidField = (FeatureTable as ArcGISFeatureTable)?.ObjectIdField;
                return oidField != null && Attributes.TryGetValue(oidField, out var v) && v != null ? Convert.ToInt64(v, CultureInfo.InvariantCulture) : (long?)null;
            }
        }
    }

    public class ArcGISFeature : Feature
    {
        internal readonly List<Attachment> addedAttachments = new List<Attachment>();
        internal readonly List<Attachment> deletedAttachments = new List<Attachment>();

        internal ArcGISFeature(ArcGISFeatureTable table, IDictionary<string, object> attributes, Geometry.Geometry geometry) : base(table, attributes, geometry) { }

        ArcGISFeatureTable Table => (ArcGISFeatureTable)FeatureTable;

        public bool CanEditAttachments => Table.HasAttachments && Table.CanUpdate(this);
        public bool CanUpdateGeometry => Table.CanUpdate(this) && Table.AllowGeometryUpdates;

        public async Task<IReadOnlyList<Attachment>> GetAttachmentsAsync()
        {
            var list = new List<Attachment>();
            // A GeodatabaseFeatureTable's stored attachments are never read here, so its list
            // holds only the attachments added since the feature was made. ArcGIS Runtime reads
            // the attachments kept in the local geodatabase.
            if (Table.HasAttachments && ObjectId is long oid && Table is ServiceFeatureTable service && oid > 0)
            {
                var json = await Rest.GetAsync(new Uri(service.Source.AbsoluteUri.TrimEnd('/') + "/" + oid + "/attachments"), null, service.Credential).ConfigureAwait(false);
                foreach (var a in json.Arr("attachmentInfos"))
                {
                    long.TryParse(a.Str("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id);
                    long.TryParse(a.Str("size"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var size);
                    if (deletedAttachments.Any(d => d.Id == id)) continue;
                    list.Add(new Attachment(this, id, a.Str("name"), a.Str("contentType"), size, null));
                }
            }
            list.AddRange(addedAttachments);
            return list;
        }

        /// <summary>Adds the attachment to the feature; ApplyEditsAsync of its table sends it.</summary>
        public Task<Attachment> AddAttachmentAsync(string name, string contentType, byte[] data)
        {
            if (!CanEditAttachments) throw new InvalidOperationException("Attachments of this feature cannot be edited.");
            var attachment = new Attachment(this, 0, name, contentType, data?.Length ?? 0, data ?? new byte[0]);
            addedAttachments.Add(attachment);
            Table.NoteAttachmentEdit(this);
            return Task.FromResult(attachment);
        }

        /// <summary>Removes the attachment from the feature; ApplyEditsAsync of its table sends the removal.</summary>
        public Task DeleteAttachmentAsync(Attachment attachment)
        {
            if (!CanEditAttachments) throw new InvalidOperationException("Attachments of this feature cannot be edited.");
            if (!addedAttachments.Remove(attachment)) deletedAttachments.Add(attachment);
            Table.NoteAttachmentEdit(this);
            return Task.CompletedTask;
        }
    }

    public sealed class Attachment
    {
        readonly ArcGISFeature feature;
        internal byte[] LocalData { get; }

        internal Attachment(ArcGISFeature feature, long id, string name, string contentType, long size, byte[] localData)
        {
            this.feature = feature; Id = id; Name = name; ContentType = contentType ?? ""; Size = size; LocalData = localData;
        }

        public long Id { get; }
        public string Name { get; }
        public string ContentType { get; }
        public long Size { get; }

        public async Task<Stream> GetDataAsync()
        {
            if (LocalData != null) return new MemoryStream(LocalData, false);
            var table = (ServiceFeatureTable)feature.FeatureTable;
            var bytes = await Rest.GetBytesAsync(new Uri(table.Source.AbsoluteUri.TrimEnd('/') + "/" + feature.ObjectId + "/attachments/" + Id), table.Credential).ConfigureAwait(false);
            return new MemoryStream(bytes, false);
        }
    }

    public abstract class FeatureTable : ILoadable
    {
        internal readonly Loader loader;

        internal FeatureTable()
        {
            loader = new Loader(this, LoadCoreAsync);
            loader.Changed += (s, e) => LoadStatusChanged?.Invoke(this, e);
        }

        public string DisplayName { get; internal set; } = "";
        public GeometryType GeometryType { get; internal set; } = GeometryType.Unknown;
        public SpatialReference SpatialReference { get; internal set; }
        public IReadOnlyList<Field> Fields { get; internal set; } = new Field[0];
        public Envelope Extent { get; internal set; }

        public LoadStatus LoadStatus => loader.Status;
        public Exception LoadError => loader.Error;
        public event EventHandler<LoadStatusEventArgs> LoadStatusChanged;
        public Task LoadAsync() => loader.LoadAsync();
        public Task RetryLoadAsync() => loader.RetryLoadAsync();
        public void CancelLoad() => loader.Cancel();

        internal abstract Task LoadCoreAsync(CancellationToken token);

        public abstract Task<FeatureQueryResult> QueryFeaturesAsync(QueryParameters parameters);
    }

    public abstract class ArcGISFeatureTable : FeatureTable
    {
        internal string ObjectIdField { get; set; }
        internal bool AllowGeometryUpdates { get; set; } = true;
        internal HashSet<string> Capabilities { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public IReadOnlyList<Field> EditableAttributeFields => Fields.Where(f => f.IsEditable).ToList();
        public IReadOnlyList<FeatureTemplate> FeatureTemplates { get; internal set; } = new FeatureTemplate[0];
        public IReadOnlyList<FeatureType> FeatureTypes { get; internal set; } = new FeatureType[0];
        public string TypeIdField { get; internal set; } = "";
        public bool HasAttachments { get; internal set; }

        /// <summary>Whether the layer can be edited at all (its capabilities name Create, Update, Delete or Editing).</summary>
        public bool IsEditable => LoadStatus == LoadStatus.Loaded && Capabilities.Overlaps(new[] { "Create", "Update", "Delete", "Editing" });

        public bool CanAdd() => IsEditable && (Capabilities.Contains("Create") || Capabilities.Contains("Editing") && !Capabilities.Contains("Update"));
        public bool CanUpdate(Feature feature) => IsEditable && feature?.FeatureTable == this && (Capabilities.Contains("Update") || Capabilities.Contains("Editing") && !Capabilities.Contains("Create"));

        public ArcGISFeature CreateFeature(FeatureTemplate template, Geometry.Geometry geometry)
        {
            var feature = new ArcGISFeature(this, template?.PrototypeAttributes?.ToDictionary(kv => kv.Key, kv => kv.Value), geometry);
            return feature;
        }

        public ArcGISFeature CreateFeature(FeatureType featureType, Geometry.Geometry geometry)
        {
            var feature = CreateFeature(featureType?.Templates?.FirstOrDefault(), geometry);
            if (featureType != null && !string.IsNullOrEmpty(TypeIdField)) feature.Attributes[TypeIdField] = featureType.Id;
            return feature;
        }

        public Task<FeatureQueryResult> QueryFeaturesAsync(QueryParameters parameters, QueryFeatureFields queryFeatureFields) => QueryCoreAsync(parameters, queryFeatureFields);
        public override Task<FeatureQueryResult> QueryFeaturesAsync(QueryParameters parameters) => QueryCoreAsync(parameters, QueryFeatureFields.LoadAll);
        internal abstract Task<FeatureQueryResult> QueryCoreAsync(QueryParameters parameters, QueryFeatureFields fields);

        // ---- local edits, sent by ServiceFeatureTable.ApplyEditsAsync ----
        internal readonly List<ArcGISFeature> adds = new List<ArcGISFeature>();
        internal readonly List<ArcGISFeature> updates = new List<ArcGISFeature>();
        internal readonly List<ArcGISFeature> attachmentEdits = new List<ArcGISFeature>();

        /// <summary>
        /// Adding only records the feature for ServiceFeatureTable.ApplyEditsAsync, and the feature
        /// gets no object ID until the service answers. A GeodatabaseFeatureTable has no step that
        /// ever writes the recorded add, unlike ArcGIS Runtime, which stores an edit to a
        /// geodatabase table in the geodatabase.
        /// </summary>
        public Task AddFeatureAsync(Feature feature)
        {
            if (!(feature is ArcGISFeature f) || f.FeatureTable != this) throw new ArgumentException("The feature was not made by this table.");
            if (!CanAdd()) throw new InvalidOperationException($"Features cannot be added to {DisplayName}.");
            if (!adds.Contains(f)) adds.Add(f);
            return Task.CompletedTask;
        }

        /// <summary>
        /// An update is only queued: the table's data is not changed until
        /// ServiceFeatureTable.ApplyEditsAsync sends it, and a GeodatabaseFeatureTable's queued
        /// updates are never saved, unlike ArcGIS Runtime, which writes them to the local
        /// geodatabase.
        /// </summary>
        public Task UpdateFeatureAsync(Feature feature)
        {
            if (!(feature is ArcGISFeature f) || f.FeatureTable != this) throw new ArgumentException("The feature does not belong to this table.");
            if (!CanUpdate(f)) throw new InvalidOperationException($"Features of {DisplayName} cannot be updated.");
            if (!adds.Contains(f) && !updates.Contains(f)) updates.Add(f);
            return Task.CompletedTask;
        }

        internal void NoteAttachmentEdit(ArcGISFeature f) { if (!attachmentEdits.Contains(f)) attachmentEdits.Add(f); }

        /// <summary>Reads an ArcGIS REST layer description into this table.</summary>
        internal void Describe(JsonElement info)
        {
            DisplayName = info.Str("name") ?? "";
            GeometryType = GeometryTypeOf(info.Str("geometryType"));
            SpatialReference = Rest.SpatialReferenceOf(info.Obj("extent")?.Obj("spatialReference")) ?? Rest.SpatialReferenceOf(info.Obj("spatialReference"));
            var extent = Rest.GeometryOf(info.Obj("extent"), SpatialReference) as Envelope;
            Extent = extent;
            SpatialReference = SpatialReference ?? extent?.SpatialReference;
            Fields = info.Arr("fields").Select(f =>
            {
                var type = FieldTypeOf(f.Str("type"));
                int.TryParse(f.Str("length"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var length);
                var editable = f.Bool("editable") ?? (type != FieldType.OID && type != FieldType.GlobalID && type != FieldType.Geometry);
                return new Field(f.Str("name"), type, length, editable);
            }).ToList();
            ObjectIdField = info.Str("objectIdField") ?? Fields.FirstOrDefault(f => f.FieldType == FieldType.OID)?.Name;
            HasAttachments = info.Bool("hasAttachments") ?? false;
            AllowGeometryUpdates = info.Bool("allowGeometryUpdates") ?? true;
            Capabilities = new HashSet<string>((info.Str("capabilities") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()), StringComparer.OrdinalIgnoreCase);
            TypeIdField = info.Str("typeIdField") ?? "";
            FeatureTemplate Template(JsonElement t) => new FeatureTemplate(t.Str("name"),
                t.Obj("prototype")?.Obj("attributes") is JsonElement a ? Attributes(a) : new Dictionary<string, object>());
            FeatureTemplates = info.Arr("templates").Select(Template).ToList();
            FeatureTypes = info.Arr("types").Select(t => new FeatureType(Scalar(t.Obj("id")), t.Str("name"), t.Arr("templates").Select(Template).ToList())).ToList();
        }

        /// <summary>A feature's attributes, each value converted to its field's .NET type.</summary>
        internal Dictionary<string, object> Attributes(JsonElement attributes)
        {
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in attributes.EnumerateObject())
            {
                var field = Fields.FirstOrDefault(f => string.Equals(f.Name, p.Name, StringComparison.OrdinalIgnoreCase));
                result[p.Name] = Convert(p.Value, field?.FieldType);
            }
            return result;
        }

        static object Convert(JsonElement v, FieldType? type)
        {
            if (v.ValueKind == JsonValueKind.Null || v.ValueKind == JsonValueKind.Undefined) return null;
            var inv = CultureInfo.InvariantCulture;
            switch (type)
            {
                case FieldType.OID: case FieldType.Int64: return v.ValueKind == JsonValueKind.Number ? v.GetInt64() : long.Parse(v.ToString(), inv);
                case FieldType.Int32: return v.ValueKind == JsonValueKind.Number ? v.GetInt32() : int.Parse(v.ToString(), inv);
                case FieldType.Int16: return v.ValueKind == JsonValueKind.Number ? v.GetInt16() : short.Parse(v.ToString(), inv);
                case FieldType.Float32: return v.ValueKind == JsonValueKind.Number ? v.GetSingle() : float.Parse(v.ToString(), inv);
                case FieldType.Float64: return v.ValueKind == JsonValueKind.Number ? v.GetDouble() : double.Parse(v.ToString(), inv);
                case FieldType.Date: return v.ValueKind == JsonValueKind.Number ? DateTimeOffset.FromUnixTimeMilliseconds(v.GetInt64()) : (object)DateTimeOffset.Parse(v.ToString(), inv);
                case FieldType.Guid: case FieldType.GlobalID: return Guid.TryParse(v.ToString(), out var g) ? g : (object)v.ToString();
                case FieldType.Text: return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ToString();
                default: return Scalar(v);
            }
        }

        static object Scalar(JsonElement? e)
        {
            if (e == null) return null;
            var v = e.Value;
            switch (v.ValueKind)
            {
                case JsonValueKind.String: return v.GetString();
                case JsonValueKind.Number: return v.TryGetInt32(out var i) ? i : v.TryGetInt64(out var l) ? l : (object)v.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Null: return null;
                default: return v.ToString();
            }
        }

        internal static object JsonValue(object value)
        {
            switch (value)
            {
                case DateTimeOffset d: return d.ToUnixTimeMilliseconds();
                case DateTime d: return new DateTimeOffset(d.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(d, DateTimeKind.Utc) : d).ToUnixTimeMilliseconds();
                case Guid g: return g.ToString("B").ToUpperInvariant();
                default: return value;
            }
        }

        static GeometryType GeometryTypeOf(string esri)
        {
            switch (esri)
            {
                case "esriGeometryPoint": return GeometryType.Point;
                case "esriGeometryMultipoint": return GeometryType.Multipoint;
                case "esriGeometryPolyline": return GeometryType.Polyline;
                case "esriGeometryPolygon": return GeometryType.Polygon;
                case "esriGeometryEnvelope": return GeometryType.Envelope;
                default: return GeometryType.Unknown;
            }
        }

        static FieldType FieldTypeOf(string esri)
        {
            switch (esri)
            {
                case "esriFieldTypeOID": return FieldType.OID;
                case "esriFieldTypeSmallInteger": return FieldType.Int16;
                case "esriFieldTypeInteger": return FieldType.Int32;
                case "esriFieldTypeBigInteger": return FieldType.Int64;
                case "esriFieldTypeSingle": return FieldType.Float32;
                case "esriFieldTypeDouble": return FieldType.Float64;
                case "esriFieldTypeDate": return FieldType.Date;
                case "esriFieldTypeGUID": return FieldType.Guid;
                case "esriFieldTypeGlobalID": return FieldType.GlobalID;
                case "esriFieldTypeGeometry": return FieldType.Geometry;
                case "esriFieldTypeBlob": return FieldType.Blob;
                case "esriFieldTypeRaster": return FieldType.Raster;
                case "esriFieldTypeXML": return FieldType.Xml;
                default: return FieldType.Text;
            }
        }
    }

    /// <summary>A feature layer of an ArcGIS REST feature (or map) service, read over HTTP.</summary>
    public class ServiceFeatureTable : ArcGISFeatureTable
    {
        public ServiceFeatureTable() { }
        public ServiceFeatureTable(Uri uri) { Source = uri ?? throw new ArgumentNullException(nameof(uri)); }

        public Uri Source { get; }
        public Credential Credential { get; set; }

        internal override async Task LoadCoreAsync(CancellationToken token)
        {
            if (Source == null) throw new InvalidOperationException("The table has no service URL.");
            var info = await Rest.GetAsync(Source, null, Credential, token).ConfigureAwait(false);
            Describe(info);
        }

        internal override async Task<FeatureQueryResult> QueryCoreAsync(QueryParameters parameters, QueryFeatureFields fields)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            await LoadAsync().ConfigureAwait(false);
            var form = new Dictionary<string, string>
            {
                ["where"] = string.IsNullOrWhiteSpace(parameters.WhereClause) ? "1=1" : parameters.WhereClause,
                ["outFields"] = fields == QueryFeatureFields.LoadAll ? "*" : string.Join(",", new[] { ObjectIdField, TypeIdField }.Where(f => !string.IsNullOrEmpty(f))),
                ["returnGeometry"] = fields != QueryFeatureFields.IdsOnly ? "true" : "false",
            };
            if (SpatialReference != null) form["outSR"] = SpatialReference.Wkid.ToString(CultureInfo.InvariantCulture);
            Geometry.Geometry filter = null;
            if (parameters.Geometry != null && !parameters.Geometry.IsEmpty)
            {
                filter = SpatialReference != null && parameters.Geometry.SpatialReference != null ? GeometryEngine.Project(parameters.Geometry, SpatialReference) : parameters.Geometry;
                var e = filter.Extent;
                form["geometry"] = Rest.Json(new { xmin = e.XMin, ymin = e.YMin, xmax = e.XMax, ymax = e.YMax });
                form["geometryType"] = "esriGeometryEnvelope";
                if (filter.SpatialReference != null) form["inSR"] = filter.SpatialReference.Wkid.ToString(CultureInfo.InvariantCulture);
                form["spatialRel"] = "esriSpatialRel" + (parameters.SpatialRelationship == SpatialRelationship.Unknown ? "Intersects" : parameters.SpatialRelationship.ToString());
            }

            var answer = await Rest.PostAsync(new Uri(Source.AbsoluteUri.TrimEnd('/') + "/query"), form, Credential).ConfigureAwait(false);
            var sr = Rest.SpatialReferenceOf(answer.Obj("spatialReference")) ?? SpatialReference;
            var found = new List<Feature>();
            foreach (var f in answer.Arr("features"))
            {
                var attributes = f.Obj("attributes") is JsonElement a ? Attributes(a) : new Dictionary<string, object>();
                var geometry = Rest.GeometryOf(f.Obj("geometry"), sr);
                // The service filters by the query geometry's envelope; a finer geometry is applied here.
                if (filter != null && !(filter is Envelope) && geometry != null && !Matches(filter, geometry, parameters.SpatialRelationship)) continue;
                found.Add(new ArcGISFeature(this, attributes, geometry));
            }
            return new FeatureQueryResult(found);
        }

        internal static bool Matches(Geometry.Geometry filter, Geometry.Geometry geometry, SpatialRelationship relation)
        {
            switch (relation)
            {
                case SpatialRelationship.Contains: return GeometryEngine.Contains(geometry, filter);
                case SpatialRelationship.Within: return GeometryEngine.Contains(filter, geometry);
                case SpatialRelationship.Disjoint: return !GeometryEngine.Intersects(filter, geometry);
                default: return GeometryEngine.Intersects(filter, geometry);
            }
        }

        /// <summary>Sends the edits made since the last call (adds, updates, attachment changes) to the service.</summary>
        public async Task<IReadOnlyList<EditResult>> ApplyEditsAsync()
        {
            // The list is flat here: add, update and attachment results are all plain EditResult
            // entries, in the order the requests were made. ArcGIS Runtime returns one feature
            // edit result per feature, with that feature's attachment results nested inside it.
            var results = new List<EditResult>();
            var baseUri = Source.AbsoluteUri.TrimEnd('/');
            if (adds.Count > 0 || updates.Count > 0)
            {
                object Edit(ArcGISFeature f) => new
                {
                    attributes = f.Attributes.Where(kv => !string.Equals(kv.Key, ObjectIdField, StringComparison.OrdinalIgnoreCase) || adds.Contains(f) == false)
                                             .ToDictionary(kv => kv.Key, kv => JsonValue(kv.Value)),
                    geometry = f.Geometry == null ? null : Rest.GeometryJson(SpatialReference != null && f.Geometry.SpatialReference != null ? GeometryEngine.Project(f.Geometry, SpatialReference) : f.Geometry)
                };
                var form = new Dictionary<string, string>
                {
                    ["adds"] = Rest.Json(adds.Select(Edit).ToList()),
                    ["updates"] = Rest.Json(updates.Select(Edit).ToList()),
                    ["rollbackOnFailure"] = "false"
                };
                var sentAdds = adds.ToList();
                var answer = await Rest.PostAsync(new Uri(baseUri + "/applyEdits"), form, Credential).ConfigureAwait(false);
                adds.Clear();
                updates.Clear();
                int i = 0;
                foreach (var r in answer.Arr("addResults"))
                {
                    var result = Result(r);
                    if (i < sentAdds.Count && result.Error == null && ObjectIdField != null) sentAdds[i].Attributes[ObjectIdField] = result.ObjectId;
                    results.Add(result);
                    i++;
                }
                results.AddRange(answer.Arr("updateResults").Select(Result));
            }
            foreach (var f in attachmentEdits.ToList())
            {
                var oid = f.ObjectId;
                if (oid == null) continue;
                var featureUri = baseUri + "/" + oid;
                foreach (var a in f.addedAttachments.ToList())
                {
                    var answer = await Rest.PostFileAsync(new Uri(featureUri + "/addAttachment"), a.Name, a.ContentType, a.LocalData, Credential).ConfigureAwait(false);
                    if (answer.Obj("addAttachmentResult") is JsonElement r) results.Add(Result(r));
                    f.addedAttachments.Remove(a);
                }
                if (f.deletedAttachments.Count > 0)
                {
                    var ids = string.Join(",", f.deletedAttachments.Select(a => a.Id.ToString(CultureInfo.InvariantCulture)));
                    var answer = await Rest.PostAsync(new Uri(featureUri + "/deleteAttachments"), new Dictionary<string, string> { ["attachmentIds"] = ids }, Credential).ConfigureAwait(false);
                    results.AddRange(answer.Arr("deleteAttachmentResults").Select(Result));
                    f.deletedAttachments.Clear();
                }
                attachmentEdits.Remove(f);
            }
            return results;
        }

        static EditResult Result(JsonElement r)
        {
            long.TryParse(r.Str("objectId"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var oid);
            var ok = r.Bool("success") ?? false;
            var error = r.Obj("error");
            return new EditResult(oid, ok ? null : new ArcGISWebException(error?.Str("description") ?? "The edit failed.", int.TryParse(error?.Str("code"), out var c) ? c : 0));
        }
    }

    /// <summary>A table of a local (mobile) geodatabase: a layer as GenerateGeodatabaseJob read it.</summary>
    public class GeodatabaseFeatureTable : ArcGISFeatureTable
    {
        readonly JsonElement source;

        internal GeodatabaseFeatureTable(Geodatabase geodatabase, long serviceLayerId, JsonElement source) { Geodatabase = geodatabase; ServiceLayerId = serviceLayerId; this.source = source; }

        public Geodatabase Geodatabase { get; }
        public long ServiceLayerId { get; }

        internal override Task LoadCoreAsync(CancellationToken token)
        {
            Describe(source.Obj("info") ?? throw new InvalidDataException($"Layer {ServiceLayerId} of {Geodatabase.Path} has no description."));
            return Task.CompletedTask;
        }

        internal override async Task<FeatureQueryResult> QueryCoreAsync(QueryParameters parameters, QueryFeatureFields fields)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            await LoadAsync().ConfigureAwait(false);
            // The where clause: empty, 1=1, or field = 'text' | number terms joined by OR (the clauses the app writes).
            var terms = new List<(string field, string value)>();
            var clause = (parameters.WhereClause ?? "").Trim();
            if (clause.Length > 0 && clause != "1=1")
                foreach (var term in Regex.Split(clause, @"\s+OR\s+", RegexOptions.IgnoreCase))
                {
                    var m = Regex.Match(term, @"^\s*\(?\s*(\w+)\s*=\s*(?:'((?:[^']|'')*)'|(-?\d+(?:\.\d+)?))\s*\)?\s*$");
                    if (!m.Success) throw new NotSupportedException($"The where clause \"{parameters.WhereClause}\" is not one this stand-in's local table reads (field = value terms joined by OR).");
                    terms.Add((m.Groups[1].Value, m.Groups[2].Success ? m.Groups[2].Value.Replace("''", "'") : m.Groups[3].Value));
                }
            var query = source.Obj("query") ?? default;
            var sr = Rest.SpatialReferenceOf(query.Obj("spatialReference")) ?? SpatialReference;
            var filter = parameters.Geometry == null || parameters.Geometry.IsEmpty ? null
                : sr != null && parameters.Geometry.SpatialReference != null ? GeometryEngine.Project(parameters.Geometry, sr) : parameters.Geometry;
            var found = new List<Feature>();
            foreach (var f in query.Arr("features"))
            {
                var attributes = f.Obj("attributes") is JsonElement a ? Attributes(a) : new Dictionary<string, object>();
                var geometry = Rest.GeometryOf(f.Obj("geometry"), sr);
                if (terms.Count > 0 && !terms.Any(t => attributes.TryGetValue(t.field, out var v) && string.Equals(System.Convert.ToString(v, CultureInfo.InvariantCulture), t.value, StringComparison.OrdinalIgnoreCase))) continue;
                if (filter != null && (geometry == null || !ServiceFeatureTable.Matches(filter, geometry, parameters.SpatialRelationship))) continue;
                found.Add(new ArcGISFeature(this, attributes, geometry));
            }
            return new FeatureQueryResult(found);
        }
    }

    /// <summary>A local (mobile) geodatabase file, as this stand-in's GenerateGeodatabaseJob writes it.</summary>
    public sealed class Geodatabase
    {
        Geodatabase(string path) { Path = path; }

        public string Path { get; }
        public IReadOnlyList<GeodatabaseFeatureTable> GeodatabaseFeatureTables { get; private set; } = new GeodatabaseFeatureTable[0];
        public GeodatabaseFeatureTable GetGeodatabaseFeatureTable(long serviceLayerId) => GeodatabaseFeatureTables.FirstOrDefault(t => t.ServiceLayerId == serviceLayerId);

        public static async Task<Geodatabase> OpenAsync(string path)
        {
            var root = await ReadAsync(path, "geodatabase").ConfigureAwait(false);
            var geodatabase = new Geodatabase(path);
            geodatabase.GeodatabaseFeatureTables = root.Arr("layers").Select(l => new GeodatabaseFeatureTable(geodatabase, long.Parse(l.Str("id"), CultureInfo.InvariantCulture), l)).ToList();
            return geodatabase;
        }

        /// <summary>A local file (a geodatabase, a tile package) in this stand-in's own format.</summary>
        internal static async Task<JsonElement> ReadAsync(string path, string kind)
        {
            if (!File.Exists(path)) throw new FileNotFoundException(char.ToUpper(kind[0]) + kind.Substring(1) + " not found.", path);
            try { using (var doc = JsonDocument.Parse(await File.ReadAllTextAsync(path).ConfigureAwait(false))) return doc.RootElement.Clone(); }
            catch (JsonException) { throw new NotSupportedException($"{path} is not a {kind} this stand-in for ArcGIS Runtime wrote, so it cannot be read."); }
        }
    }

    /// <summary>A local tile package (.tpk) in this stand-in's own format, as its ExportTileCacheJob writes it; it reads no other.</summary>
    public sealed class TileCache : ILoadable
    {
        readonly Loader loader;

        public TileCache(string path)
        {
            Path = path;
            loader = new Loader(this, async token =>
            {
                var root = await Geodatabase.ReadAsync(path, "tile package").ConfigureAwait(false);
                Service = root.Str("service") is string service ? new Uri(service) : throw new NotSupportedException(path + " names no tiled service.");
                FullExtent = Rest.GeometryOf(root.Obj("areaOfInterest"), null) as Envelope;
            });
            loader.Changed += (s, e) => LoadStatusChanged?.Invoke(this, e);
        }

        public string Path { get; }
        /// <summary>The area the package covers (known once loaded).</summary>
        public Envelope FullExtent { get; private set; }
        /// <summary>Device API: the tiled service the package was exported from (known once loaded).</summary>
        public Uri Service { get; private set; }
        public LoadStatus LoadStatus => loader.Status;
        public Exception LoadError => loader.Error;
        public event EventHandler<LoadStatusEventArgs> LoadStatusChanged;
        public Task LoadAsync() => loader.LoadAsync();
        public Task RetryLoadAsync() => loader.RetryLoadAsync();
        public void CancelLoad() => loader.Cancel();
    }
}
