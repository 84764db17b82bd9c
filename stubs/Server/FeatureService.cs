// Stand-in for the GIS feature service the app's map reads (MapOptions: DataSourceDefinition
// "{host}/arcgis/rest/services", ResourceDefinition "Assets", FeatureServer true). A stand-in: one
// point layer made from the store's assets (x = Address.Longitude, y = Address.Latitude, wkid 4326)
// and the features added to it through applyEdits (kept in memory, as are the attachments).
//
//   GET  {Root}, {Root}/layers  -> {currentVersion, layers:[{id:0, name:"Assets", parentLayerId:-1, subLayers:[]}], ...}
//                                  (GisService.GetAllGISLayers reads {Root}/layers?f=pjson)
//   GET  {Root}/0               -> layer info: {id, name, type:"Feature Layer", geometryType:"esriGeometryPoint",
//                                  objectIdField:"OBJECTID", displayField, fields:[{name, type, alias, editable, length?}],
//                                  capabilities:"Query,Create,Update,Delete,Editing,Uploads", hasAttachments:true,
//                                  templates:[{name, prototype:{attributes}}], extent:{xmin, ymin, xmax, ymax, spatialReference:{wkid}}, spatialReference}
//   GET|POST {Root}/0/query     -> {objectIdFieldName, geometryType, spatialReference, fields,
//                                  features:[{attributes:{OBJECTID, FACILITYID, ...}, geometry:{x, y}}], exceededTransferLimit}
//     parameters (query string or form): where (default 1=1), geometry (envelope "xmin,ymin,xmax,ymax" or
//     {"xmin":..,"ymin":..,"xmax":..,"ymax":..}), objectIds ("1,2"), outFields ("*" or "A,B"; OBJECTID always),
//     returnGeometry (true), returnCountOnly -> {count}, returnIdsOnly -> {objectIdFieldName, objectIds},
//     resultOffset, resultRecordCount.
//     where: comparisons field|number|'text' (=, <>, !=, <, <=, >, >=), field LIKE '%x%' (also NOT LIKE),
//     joined by AND / OR, with parentheses; 1=1 selects all. Field names ignore case, text compares ignore case.
//   POST {Root}/0/applyEdits    form adds=[{attributes, geometry}], updates=[{attributes (with OBJECTID), geometry}],
//                                  deletes="1,2" -> {addResults, updateResults, deleteResults:[{objectId, success, error?:{code, description}}]}
//     An update of an asset's feature changes the asset (FACILITYID -> UniqueValue, AssetNumber, AssetName, AMClass,
//     Category, Address -> Address1, Status -> IsActive, geometry -> Address longitude and latitude); a delete of an
//     asset's feature takes the asset's location away (the asset stays). Added features take the next OBJECTID.
//   GET  {Root}/0/{oid}/attachments        -> {attachmentInfos:[{id, parentObjectId, name, contentType, size}]}
//   GET  {Root}/0/{oid}/attachments/{id}   -> the file
//   POST {Root}/0/{oid}/addAttachment      multipart "attachment" -> {addAttachmentResult:{objectId, success}}
//   POST {Root}/0/{oid}/deleteAttachments  attachmentIds="1,2" -> {deleteAttachmentResults:[{objectId, success, error?}]}
//   A bad request answers HTTP 400 {error:{code:400, message, details:[...]}}; an unknown feature {error:{code:404, ...}}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using WelveVo.Models.AssetInventory;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    public static class FeatureService
    {
        public const string Root = "/arcgis/rest/services/Assets/FeatureServer";

        internal static readonly object SpatialReference = new { wkid = 4326, latestWkid = 4326 };

        /// <summary>A Web Mercator point (wkid 3857, 102100) as WGS84 longitude and latitude.</summary>
        internal static (double x, double y) ToWgs84(double x, double y) =>
            (x / 6378137 * 180 / Math.PI, (2 * Math.Atan(Math.Exp(y / 6378137)) - Math.PI / 2) * 180 / Math.PI);

        static readonly (string name, string type, int? length)[] Fields =
        {
            ("OBJECTID", "esriFieldTypeOID", null), ("FACILITYID", "esriFieldTypeString", 50), ("AssetID", "esriFieldTypeInteger", null),
            ("AssetNumber", "esriFieldTypeString", 50), ("AssetName", "esriFieldTypeString", 255), ("AMClass", "esriFieldTypeString", 100),
            ("Category", "esriFieldTypeString", 100), ("DomainID", "esriFieldTypeInteger", null), ("Address", "esriFieldTypeString", 255),
            ("Status", "esriFieldTypeString", 20)
        };

        public static void Map(WebApplication app, Store store)
        {
            var added = new List<Row>();
            var attachments = new Dictionary<long, List<(long id, string name, string contentType, byte[] data)>>();
            long lastAttachmentId = 0;
            IEnumerable<Row> All() => Features(store.Assets).Concat(added);
            var layers = new[] { new { currentVersion = 10.81, id = 0, name = "Assets", parentLayerId = -1, hasAttachments = true, geometryType = "esriGeometryPoint", subLayers = new object[0] } };
            // This root answers only these few properties, and no handler here reads f, so every
            // answer is JSON; an ArcGIS Server feature service root also lists things such as
            // maxRecordCount and capabilities, and it answers HTML when f=html.
            app.MapGet(Root, () => Json(new { currentVersion = 10.81, serviceDescription = "Assets (stand-in)", spatialReference = SpatialReference, layers }));
            app.MapGet(Root + "/layers", () => Json(new { layers, tables = new object[0] }));

            app.MapGet(Root + "/0", () =>
            {
                var points = All().Select(f => f.geometry).ToList();
                return Json(new
                {
                    currentVersion = 10.81, id = 0, name = "Assets", type = "Feature Layer", geometryType = "esriGeometryPoint",
                    objectIdField = "OBJECTID", displayField = "AssetName", fields = FieldInfo(null), spatialReference = SpatialReference,
                    capabilities = "Query,Create,Update,Delete,Editing,Uploads", hasAttachments = true, allowGeometryUpdates = true,
                    templates = new[] { new { name = "Asset", description = "A new asset point", drawingTool = "esriFeatureEditToolPoint",
                        prototype = new { attributes = Fields.Where(f => f.type != "esriFieldTypeOID" && f.name != "AssetID").ToDictionary(f => f.name, f => f.name == "Status" ? (object)"Active" : null) } } },
                    extent = new
                    {
                        xmin = points.Select(p => p.x).DefaultIfEmpty().Min() - 0.01, ymin = points.Select(p => p.y).DefaultIfEmpty().Min() - 0.01,
                        xmax = points.Select(p => p.x).DefaultIfEmpty().Max() + 0.01, ymax = points.Select(p => p.y).DefaultIfEmpty().Max() + 0.01,
                        spatialReference = SpatialReference
                    }
                });
            });

            app.MapMethods(Root + "/0/query", new[] { "GET", "POST" }, async (HttpRequest request) =>
            {
                // outSR, inSR and spatialRel are never read, so results stay in wkid 4326 and a
                // point counts when it lies inside the envelope, edges included; ArcGIS Server
                // projects results to outSR and reads the query geometry in inSR.
                var Arg = await GeocodeEndpoints.Args(request);
                bool Flag(string name, bool missing) => string.IsNullOrEmpty(Arg(name)) ? missing : Arg(name).Equals("true", StringComparison.OrdinalIgnoreCase);
                try
                {
                    var where = Where.Parse(string.IsNullOrWhiteSpace(Arg("where")) ? "1=1" : Arg("where"));
                    var envelope = Envelope(Arg("geometry"));
                    var ids = Arg("objectIds").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(i => long.Parse(i.Trim())).ToList();
                    var found = All().Where(f => where(f.attributes)
                        && (envelope == null || (f.geometry.x >= envelope[0] && f.geometry.y >= envelope[1] && f.geometry.x <= envelope[2] && f.geometry.y <= envelope[3]))
                        && (ids.Count == 0 || ids.Contains(Convert.ToInt64(f.attributes["OBJECTID"])))).ToList();
                    if (Flag("returnCountOnly", false))
                        return Json(new { count = found.Count });
                    if (Flag("returnIdsOnly", false))
                        return Json(new { objectIdFieldName = "OBJECTID", objectIds = found.Select(f => f.attributes["OBJECTID"]) });
                    int.TryParse(Arg("resultOffset"), out var offset);
                    // There is no maxRecordCount cap here: without resultRecordCount every match
                    // comes back in one page and exceededTransferLimit stays false, whereas ArcGIS
                    // Server cuts each page at the layer's maxRecordCount.
                    var count = int.TryParse(Arg("resultRecordCount"), out var c) && c > 0 ? c : int.MaxValue;
                    var outFields = string.IsNullOrWhiteSpace(Arg("outFields")) || Arg("outFields").Trim() == "*" ? null
                        : Arg("outFields").Split(',').Select(n => n.Trim()).Append("OBJECTID").ToList();
                    var page = found.Skip(offset).Take(count).ToList();
                    var withGeometry = Flag("returnGeometry", true);
                    return Json(new
                    {
                        objectIdFieldName = "OBJECTID", geometryType = "esriGeometryPoint", spatialReference = SpatialReference,
                        fields = FieldInfo(outFields),
                        features = page.Select(f => new
                        {
                            attributes = f.attributes.Where(a => outFields == null || outFields.Contains(a.Key, StringComparer.OrdinalIgnoreCase)).ToDictionary(a => a.Key, a => a.Value),
                            geometry = withGeometry ? f.geometry : null
                        }),
                        exceededTransferLimit = offset + page.Count < found.Count
                    });
                }
                catch (FormatException ex)
                {
                    return Json(new { error = new { code = 400, message = "Unable to complete operation.", details = new[] { ex.Message } } }, 400);
                }
            });

            app.MapPost(Root + "/0/applyEdits", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                // Each edit here stands on its own, so one that fails leaves the others applied;
                // ArcGIS Server's applyEdits defaults to rollbackOnFailure true and then applies
                // none of them when any one fails.
                try
                {
                    JArray Edits(string name) => string.IsNullOrWhiteSpace(form[name]) ? new JArray() : JArray.Parse(form[name]);
                    var addResults = Edits("adds").Select(edit =>
                    {
                        var row = new Row { attributes = Fields.ToDictionary(f => f.name, f => (object)null), geometry = new Point() };
                        var error = edit["geometry"] is JObject ? Apply(row, (JObject)edit, null) : "A new feature needs its point.";
                        if (error != null) return Result(0, 400, error);
                        row.attributes["OBJECTID"] = All().Select(f => Convert.ToInt64(f.attributes["OBJECTID"])).DefaultIfEmpty(0).Max() + 1;
                        row.attributes["AssetID"] = null;
                        added.Add(row);
                        return Result(Convert.ToInt64(row.attributes["OBJECTID"]), 0, null);
                    }).ToList();
                    var updateResults = Edits("updates").Select(edit =>
                    {
                        var oid = (long?)edit["attributes"]?["OBJECTID"] ?? 0;
                        var asset = store.Assets.FirstOrDefault(a => a.AssetID == oid && a.Address?.Longitude != null && a.Address.Latitude != null);
                        var row = asset != null ? Features(new[] { asset }).First() : added.FirstOrDefault(f => Convert.ToInt64(f.attributes["OBJECTID"]) == oid);
                        if (row == null) return Result(oid, 404, "Feature " + oid + " not found.");
                        return Result(oid, 400, Apply(row, (JObject)edit, asset));
                    }).ToList();
                    var deleteResults = form["deletes"].ToString().Trim('[', ']').Split(',', StringSplitOptions.RemoveEmptyEntries).Select(t => long.Parse(t.Trim())).Select(oid =>
                    {
                        var asset = store.Assets.FirstOrDefault(a => a.AssetID == oid && a.Address?.Longitude != null && a.Address.Latitude != null);
                        if (asset != null) asset.Address.Longitude = asset.Address.Latitude = null;
                        var gone = asset != null || added.RemoveAll(f => Convert.ToInt64(f.attributes["OBJECTID"]) == oid) > 0;
                        if (gone) attachments.Remove(oid);
                        return Result(oid, gone ? 0 : 404, gone ? null : "Feature " + oid + " not found.");
                    }).ToList();
                    return Json(new { addResults, updateResults, deleteResults });
                }
                catch (Exception ex) when (ex is FormatException || ex is Newtonsoft.Json.JsonException || ex is InvalidCastException)
                {
                    return Json(new { error = new { code = 400, message = "Unable to complete operation.", details = new[] { ex.Message } } }, 400);
                }
            });

            bool Exists(long oid) => All().Any(f => Convert.ToInt64(f.attributes["OBJECTID"]) == oid);
            IResult NotFound(long oid) => Json(new { error = new { code = 404, message = "Feature " + oid + " not found.", details = new string[0] } }, 404);
            List<(long id, string name, string contentType, byte[] data)> Files(long oid) =>
                attachments.TryGetValue(oid, out var list) ? list : attachments[oid] = new List<(long, string, string, byte[])>();

            app.MapGet(Root + "/0/{oid:long}/attachments", (long oid) => !Exists(oid) ? NotFound(oid) : Json(new
            {
                attachmentInfos = Files(oid).Select(a => new { a.id, parentObjectId = oid, a.name, a.contentType, size = a.data.Length })
            }));
            app.MapGet(Root + "/0/{oid:long}/attachments/{id:long}", (long oid, long id) =>
                Files(oid).FirstOrDefault(a => a.id == id) is var a && a.data != null ? Results.Bytes(a.data, a.contentType, a.name) : NotFound(oid));
            app.MapPost(Root + "/0/{oid:long}/addAttachment", async (HttpRequest request, long oid) =>
            {
                if (!Exists(oid)) return NotFound(oid);
                var file = request.HasFormContentType ? (await request.ReadFormAsync()).Files["attachment"] : null;
                if (file == null) return Json(new { error = new { code = 400, message = "Unable to add attachment.", details = new[] { "No file in \"attachment\"." } } }, 400);
                using var data = new System.IO.MemoryStream();
                await file.CopyToAsync(data);
                var id = ++lastAttachmentId;
                Files(oid).Add((id, file.FileName, string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType, data.ToArray()));
                return Json(new { addAttachmentResult = Result(id, 0, null) });
            });
            app.MapPost(Root + "/0/{oid:long}/deleteAttachments", async (HttpRequest request, long oid) =>
            {
                if (!Exists(oid)) return NotFound(oid);
                var ids = (await request.ReadFormAsync())["attachmentIds"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
                return Json(new
                {
                    deleteAttachmentResults = ids.Select(t => long.TryParse(t.Trim(), out var id) ? id : 0).Select(id =>
                        Files(oid).RemoveAll(a => a.id == id) > 0 ? Result(id, 0, null) : Result(id, 404, "Attachment " + id + " not found.")).ToList()
                });
            });
        }

        /// <summary>An edit's answer: success, or the error with its code.</summary>
        static object Result(long objectId, int code, string error) =>
            error == null ? (object)new { objectId, success = true } : new { objectId, success = false, error = new { code, description = error } };

        /// <summary>
        /// Writes an edit's attributes and geometry into the feature, and into its asset when it has one; the fields are
        /// checked first (known, text within its length). Returns the error, or null.
        /// </summary>
        static string Apply(Row row, JObject edit, AssetVM asset)
        {
            // The object id and the asset id are not editable: the values sent for them are left as they are.
            var attributes = new JObject((edit["attributes"] as JObject ?? new JObject()).Properties().Where(p => !new[] { "OBJECTID", "AssetID" }.Contains(p.Name, StringComparer.OrdinalIgnoreCase)));
            foreach (var p in attributes.Properties())
            {
                var field = Fields.FirstOrDefault(f => f.name.Equals(p.Name, StringComparison.OrdinalIgnoreCase));
                if (field.name == null) return "Field " + p.Name + " not found.";
                if (field.length != null && p.Value.Type == JTokenType.String && ((string)p.Value).Length > field.length) return "Field " + p.Name + " is longer than " + field.length + ".";
            }
            var point = edit["geometry"] as JObject;
            if (point != null && (point["x"]?.Type != JTokenType.Float && point["x"]?.Type != JTokenType.Integer || point["y"]?.Type != JTokenType.Float && point["y"]?.Type != JTokenType.Integer))
                return "The geometry is not a point.";
            foreach (var p in attributes.Properties())
            {
                var name = Fields.First(f => f.name.Equals(p.Name, StringComparison.OrdinalIgnoreCase)).name;
                var value = ((JValue)p.Value).Value;
                row.attributes[name] = value;
                if (asset == null) continue;
                var text = value?.ToString();
                switch (name)
                {
                    case "FACILITYID": asset.UniqueValue = text; break;
                    case "AssetNumber": asset.AssetNumber = text; break;
                    case "AssetName": asset.AssetName = text; break;
                    case "AMClass": asset.AMClass = text; break;
                    case "Category": asset.Category = text; break;
                    case "Address": asset.Address.Address1 = text; break;
                    case "Status": asset.IsActive = string.Equals(text, "Active", StringComparison.OrdinalIgnoreCase); break;
                }
            }
            if (point != null)
            {
                double x = (double)point["x"], y = (double)point["y"];
                var wkid = (int?)point["spatialReference"]?["wkid"];
                // Only wkid 102100 and 3857 are converted here; any other wkid is stored as if it
                // were already longitude and latitude, whereas ArcGIS Server projects an edit's
                // geometry from its spatial reference into the layer's.
                if (wkid == 102100 || wkid == 3857)
                    (x, y) = ToWgs84(x, y);
                row.geometry = new Point { x = x, y = y };
                if (asset != null) { asset.Address.Longitude = x; asset.Address.Latitude = y; }
            }
            return null;
        }

        /// <summary>An asset detail's GISVariables: the layer's fields and the asset's feature (FACILITYID = its number, in its domain); null without one.</summary>
        static IEnumerable<object> FieldInfo(List<string> outFields) =>
            Fields.Where(f => outFields == null || outFields.Contains(f.name, StringComparer.OrdinalIgnoreCase))
                .Select(f => f.length == null ? (object)new { f.name, f.type, alias = f.name, editable = f.type != "esriFieldTypeOID" && f.name != "AssetID" }
                    : new { f.name, f.type, alias = f.name, editable = true, f.length });

        public class Point
        {
            public double x { get; set; }
            public double y { get; set; }
        }

        /// <summary>A feature of the layer: its attributes (every field) and its point.</summary>
        public class Row
        {
            public Dictionary<string, object> attributes { get; set; }
            public Point geometry { get; set; }
        }

        static IEnumerable<Row> Features(IEnumerable<AssetVM> assets) =>
            assets.Where(a => a.Address?.Longitude != null && a.Address.Latitude != null).Select(a => new Row { attributes = new Dictionary<string, object>
            {
                ["OBJECTID"] = a.AssetID, ["FACILITYID"] = a.UniqueValue, ["AssetID"] = a.AssetID, ["AssetNumber"] = a.AssetNumber,
                ["AssetName"] = a.AssetName, ["AMClass"] = a.AMClass, ["Category"] = a.Category, ["DomainID"] = a.DomainID,
                ["Address"] = a.Address.Address1, ["Status"] = a.IsActive ? "Active" : "Inactive"
            }, geometry = new Point { x = a.Address.Longitude.Value, y = a.Address.Latitude.Value } });

        /// <summary>The asset's GIS variables as the asset detail carries them: the layer's fields and the asset's feature (none without a location).</summary>
        public static GISAttributesVM GisVariables(AssetVM asset) =>
            Features(new[] { asset }).Select(f => new GISAttributesVM
            {
                fields = Fields.Select(d => new Field { name = d.name, alias = d.name, type = d.type, length = d.length ?? 0 }).ToList(),
                features = new List<Features> { new Features { attributes = JObject.FromObject(f.attributes) } }
            }).FirstOrDefault();

        static double[] Envelope(string geometry)
        {
            if (string.IsNullOrWhiteSpace(geometry))
                return null;
            try
            {
                // Only envelopes are accepted here, and a JSON envelope's spatialReference is
                // ignored, so "x,y" or a point fails with a FormatException; ArcGIS Server also
                // takes points, polylines and polygons and projects them from their own spatial
                // reference.
                var values = geometry.TrimStart().StartsWith("{")
                    ? new[] { "xmin", "ymin", "xmax", "ymax" }.Select(k => (double)JObject.Parse(geometry)[k]).ToArray()
                    : geometry.Split(',').Select(v => double.Parse(v.Trim(), CultureInfo.InvariantCulture)).ToArray();
                if (values.Length == 4)
                    return values;
            }
            catch (Exception) { }
            throw new FormatException("Invalid envelope geometry: " + geometry);
        }

        /// <summary>Parses the where clause into a test on a feature's attributes (recursive descent: OR, AND, comparison).</summary>
        class Where
        {
            static readonly Regex TokenPattern = new Regex(@"\s*(?:(?<s>'(?:[^']|'')*')|(?<n>-?\d+(?:\.\d+)?)|(?<o><>|!=|<=|>=|=|<|>)|(?<p>[()])|(?<w>[A-Za-z_][A-Za-z0-9_.]*))");
            readonly List<(string kind, string text)> tokens = new List<(string, string)>();
            int at;

            public static Func<Dictionary<string, object>, bool> Parse(string clause)
            {
                var where = new Where();
                var position = 0;
                for (var m = TokenPattern.Match(clause); m.Success && m.Length > 0; m = m.NextMatch())
                {
                    if (m.Index != position)
                        break;
                    var kind = new[] { "s", "n", "o", "p", "w" }.First(g => m.Groups[g].Success);
                    where.tokens.Add((kind, m.Groups[kind].Value));
                    position = m.Index + m.Length;
                }
                if (clause.Substring(position).Trim().Length > 0)
                    throw new FormatException("Invalid where clause near: " + clause.Substring(position));
                var test = where.Or();
                if (where.at != where.tokens.Count)
                    throw new FormatException("Invalid where clause near: " + where.tokens[where.at].text);
                return test;
            }

            bool IsWord(string word) => at < tokens.Count && tokens[at].kind == "w" && tokens[at].text.Equals(word, StringComparison.OrdinalIgnoreCase);

            (string kind, string text) Next() => at < tokens.Count ? tokens[at++] : throw new FormatException("Where clause ends too soon.");

            Func<Dictionary<string, object>, bool> Or()
            {
                var left = And();
                while (IsWord("OR")) { at++; var l = left; var r = And(); left = a => l(a) || r(a); }
                return left;
            }

            Func<Dictionary<string, object>, bool> And()
            {
                var left = Comparison();
                while (IsWord("AND")) { at++; var l = left; var r = Comparison(); left = a => l(a) && r(a); }
                return left;
            }

            /// <summary>
            /// This grammar knows only comparisons, LIKE, NOT LIKE, AND, OR and parentheses, so IS
            /// NULL, IN, BETWEEN, a leading NOT and functions such as UPPER all end in a
            /// FormatException; ArcGIS Server's standardized SQL accepts them.
            /// </summary>
            Func<Dictionary<string, object>, bool> Comparison()
            {
                if (at < tokens.Count && tokens[at].text == "(")
                {
                    at++;
                    var inner = Or();
                    if (Next().text != ")")
                        throw new FormatException("Missing ) in where clause.");
                    return inner;
                }
                var left = Operand();
                var negate = IsWord("NOT");
                if (negate) at++;
                if (IsWord("LIKE"))
                {
                    at++;
                    var pattern = Operand();
                    return a =>
                    {
                        var value = left(a);
                        var like = pattern(a)?.ToString();
                        var match = value != null && like != null && Regex.IsMatch(value.ToString(),
                            "^" + Regex.Escape(like).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        return match != negate;
                    };
                }
                var op = Next();
                if (negate || op.kind != "o")
                    throw new FormatException("Expected a comparison, found: " + op.text);
                var right = Operand();
                return a =>
                {
                    object x = left(a), y = right(a);
                    if (x == null || y == null)
                        return false;
                    // Two values that both read as numbers are compared as numbers even in text
                    // fields: FACILITYID > '9' holds here for '10' because 10 > 9, while SQL
                    // compares the text '10' as less than '9' and leaves that row out.
                    var order = double.TryParse(x.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var dx) && double.TryParse(y.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var dy)
                        ? dx.CompareTo(dy) : string.Compare(x.ToString(), y.ToString(), StringComparison.OrdinalIgnoreCase);
                    switch (op.text)
                    {
                        case "=": return order == 0;
                        case "<>": case "!=": return order != 0;
                        case "<": return order < 0;
                        case "<=": return order <= 0;
                        case ">": return order > 0;
                        default: return order >= 0;
                    }
                };
            }

            Func<Dictionary<string, object>, object> Operand()
            {
                var token = Next();
                switch (token.kind)
                {
                    case "s":
                        var text = token.text.Substring(1, token.text.Length - 2).Replace("''", "'");
                        return a => text;
                    case "n":
                        var number = double.Parse(token.text, CultureInfo.InvariantCulture);
                        return a => number;
                    case "w":
                        var field = Fields.Select(f => f.name).FirstOrDefault(f => f.Equals(token.text, StringComparison.OrdinalIgnoreCase))
                            ?? throw new FormatException("Invalid field: " + token.text);
                        return a => a[field];
                    default:
                        throw new FormatException("Unexpected in where clause: " + token.text);
                }
            }
        }
    }
}
