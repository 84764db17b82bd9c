// Stand-in for the GIS feature service the app's map reads (MapOptions: DataSourceDefinition
// "{host}/arcgis/rest/services", ResourceDefinition "Assets", FeatureServer true). A stand-in: one
// point layer made from the store's assets (x = Address.Longitude, y = Address.Latitude, wkid 4326).
//
//   GET  {Root}, {Root}/layers  -> {currentVersion, layers:[{id:0, name:"Assets", parentLayerId:-1, subLayers:[]}], ...}
//                                  (GisService.GetAllGISLayers reads {Root}/layers?f=pjson)
//   GET  {Root}/0               -> layer info: {id, name, type:"Feature Layer", geometryType:"esriGeometryPoint",
//                                  objectIdField:"OBJECTID", displayField, fields:[{name, type, alias, length?}],
//                                  extent:{xmin, ymin, xmax, ymax, spatialReference:{wkid}}, spatialReference}
//   GET|POST {Root}/0/query     -> {objectIdFieldName, geometryType, spatialReference, fields,
//                                  features:[{attributes:{OBJECTID, FACILITYID, ...}, geometry:{x, y}}], exceededTransferLimit}
//     parameters (query string or form): where (default 1=1), geometry (envelope "xmin,ymin,xmax,ymax" or
//     {"xmin":..,"ymin":..,"xmax":..,"ymax":..}), objectIds ("1,2"), outFields ("*" or "A,B"; OBJECTID always),
//     returnGeometry (true), returnCountOnly -> {count}, returnIdsOnly -> {objectIdFieldName, objectIds},
//     resultOffset, resultRecordCount.
//     where: comparisons field|number|'text' (=, <>, !=, <, <=, >, >=), field LIKE '%x%' (also NOT LIKE),
//     joined by AND / OR, with parentheses; 1=1 selects all. Field names ignore case, text compares ignore case.
//   A bad request answers HTTP 400 {error:{code:400, message, details:[...]}}.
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

        static readonly object SpatialReference = new { wkid = 4326, latestWkid = 4326 };

        static readonly (string name, string type, int? length)[] Fields =
        {
            ("OBJECTID", "esriFieldTypeOID", null), ("FACILITYID", "esriFieldTypeString", 50), ("AssetID", "esriFieldTypeInteger", null),
            ("AssetNumber", "esriFieldTypeString", 50), ("AssetName", "esriFieldTypeString", 255), ("AMClass", "esriFieldTypeString", 100),
            ("Category", "esriFieldTypeString", 100), ("DomainID", "esriFieldTypeInteger", null), ("Address", "esriFieldTypeString", 255),
            ("Status", "esriFieldTypeString", 20)
        };

        public static void Map(WebApplication app, Store store)
        {
            var layers = new[] { new { currentVersion = 10.81, id = 0, name = "Assets", parentLayerId = -1, hasAttachments = false, geometryType = "esriGeometryPoint", subLayers = new object[0] } };
            app.MapGet(Root, () => Json(new { currentVersion = 10.81, serviceDescription = "Assets (stand-in)", spatialReference = SpatialReference, layers }));
            app.MapGet(Root + "/layers", () => Json(new { layers, tables = new object[0] }));

            app.MapGet(Root + "/0", () =>
            {
                var points = Features(store).Select(f => f.geometry).ToList();
                return Json(new
                {
                    currentVersion = 10.81, id = 0, name = "Assets", type = "Feature Layer", geometryType = "esriGeometryPoint",
                    objectIdField = "OBJECTID", displayField = "AssetName", fields = FieldInfo(null), spatialReference = SpatialReference,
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
                var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
                string Arg(string name) => form != null && form.ContainsKey(name) ? form[name].ToString() : request.Query[name].ToString();
                bool Flag(string name, bool missing) => string.IsNullOrEmpty(Arg(name)) ? missing : Arg(name).Equals("true", StringComparison.OrdinalIgnoreCase);
                try
                {
                    var where = Where.Parse(string.IsNullOrWhiteSpace(Arg("where")) ? "1=1" : Arg("where"));
                    var envelope = Envelope(Arg("geometry"));
                    var ids = Arg("objectIds").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(i => long.Parse(i.Trim())).ToList();
                    var found = Features(store).Where(f => where(f.attributes)
                        && (envelope == null || (f.geometry.x >= envelope[0] && f.geometry.y >= envelope[1] && f.geometry.x <= envelope[2] && f.geometry.y <= envelope[3]))
                        && (ids.Count == 0 || ids.Contains(Convert.ToInt64(f.attributes["OBJECTID"])))).ToList();
                    if (Flag("returnCountOnly", false))
                        return Json(new { count = found.Count });
                    if (Flag("returnIdsOnly", false))
                        return Json(new { objectIdFieldName = "OBJECTID", objectIds = found.Select(f => f.attributes["OBJECTID"]) });
                    int.TryParse(Arg("resultOffset"), out var offset);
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
        }

        /// <summary>An asset detail's GISVariables: the layer's fields and the asset's feature (FACILITYID = its number, in its domain); null without one.</summary>
        public static GISAttributesVM Attributes(Store store, AssetVM asset)
        {
            var feature = Features(store).FirstOrDefault(f => Equals(f.attributes["DomainID"], asset.DomainID)
                && string.Equals(f.attributes["FACILITYID"] as string, asset.AssetNumber, StringComparison.OrdinalIgnoreCase));
            return feature.attributes == null ? null : new GISAttributesVM
            {
                fields = Fields.Select(f => new Field { name = f.name, alias = f.name, type = f.type, length = f.length ?? 0 }).ToList(),
                features = new List<Features> { new Features { attributes = feature.attributes } }
            };
        }

        static IEnumerable<object> FieldInfo(List<string> outFields) =>
            Fields.Where(f => outFields == null || outFields.Contains(f.name, StringComparer.OrdinalIgnoreCase))
                .Select(f => f.length == null ? (object)new { f.name, f.type, alias = f.name } : new { f.name, f.type, alias = f.name, f.length });

        public class Point
        {
            public double x { get; set; }
            public double y { get; set; }
        }

        static IEnumerable<(Dictionary<string, object> attributes, Point geometry)> Features(Store store) =>
            store.Assets.Where(a => a.Address?.Longitude != null && a.Address.Latitude != null).Select(a => (new Dictionary<string, object>
            {
                ["OBJECTID"] = a.AssetID, ["FACILITYID"] = a.UniqueValue, ["AssetID"] = a.AssetID, ["AssetNumber"] = a.AssetNumber,
                ["AssetName"] = a.AssetName, ["AMClass"] = a.AMClass, ["Category"] = a.Category, ["DomainID"] = a.DomainID,
                ["Address"] = a.Address.Address1, ["Status"] = a.IsActive ? "Active" : "Inactive"
            }, new Point { x = a.Address.Longitude.Value, y = a.Address.Latitude.Value }));

        static double[] Envelope(string geometry)
        {
            if (string.IsNullOrWhiteSpace(geometry))
                return null;
            try
            {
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
