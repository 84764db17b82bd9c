// Stand-in for ArcGIS Runtime's Esri.ArcGISRuntime.Http namespace, not the real thing: ArcGISWebException, and
// the small ArcGIS REST client (JSON over HTTP, token from the AuthenticationManager) that the feature tables use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Security;

namespace Esri.ArcGISRuntime.Http
{
    /// <summary>An error answer of an ArcGIS REST service (an HTTP error, or a JSON body with "error").</summary>
    public class ArcGISWebException : Exception
    {
        public ArcGISWebException(string message, int code = 0, IReadOnlyList<string> details = null) : base(message)
        {
            Code = code;
            Details = details ?? new string[0];
        }
        public int Code { get; }
        public IReadOnlyList<string> Details { get; }
    }

    internal static class Rest
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        public static Task<JsonElement> GetAsync(Uri url, IDictionary<string, string> query, Credential credential, CancellationToken token = default)
        {
            var args = With(query, url, credential);
            var sep = url.Query.Length > 0 ? "&" : "?";
            var full = url.AbsoluteUri + sep + string.Join("&", args.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value ?? "")));
            return SendAsync(() => new HttpRequestMessage(HttpMethod.Get, full), url, token);
        }

        public static Task<JsonElement> PostAsync(Uri url, IDictionary<string, string> form, Credential credential, CancellationToken token = default) =>
            SendAsync(() => new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(With(form, url, credential)) }, url, token);

        public static Task<JsonElement> PostFileAsync(Uri url, string name, string contentType, byte[] data, Credential credential, CancellationToken token = default) =>
            SendAsync(() =>
            {
                var content = new MultipartFormDataContent();
                foreach (var kv in With(null, url, credential)) content.Add(new StringContent(kv.Value), kv.Key);
                var file = new ByteArrayContent(data ?? new byte[0]);
                file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType);
                content.Add(file, "attachment", name ?? "attachment");
                return new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
            }, url, token);

        public static async Task<byte[]> GetBytesAsync(Uri url, Credential credential, CancellationToken token = default)
        {
            var args = With(null, url, credential);
            args.Remove("f");
            var full = args.Count == 0 ? url.AbsoluteUri : url.AbsoluteUri + (url.Query.Length > 0 ? "&" : "?") + string.Join("&", args.Select(kv => kv.Key + "=" + Uri.EscapeDataString(kv.Value)));
            using (var response = await client.GetAsync(full, token).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode) throw new ArcGISWebException($"{(int)response.StatusCode} {response.ReasonPhrase}: {url}", (int)response.StatusCode);
                return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
        }

        static Dictionary<string, string> With(IDictionary<string, string> args, Uri url, Credential credential)
        {
            var all = new Dictionary<string, string>(args ?? new Dictionary<string, string>()) { ["f"] = "json" };
            var token = (credential as TokenCredential)?.Token ?? (AuthenticationManager.Current.FindCredential(url) as TokenCredential)?.Token;
            if (!string.IsNullOrEmpty(token)) all["token"] = token;
            return all;
        }

        static async Task<JsonElement> SendAsync(Func<HttpRequestMessage> request, Uri url, CancellationToken token)
        {
            string body;
            int status;
            try
            {
                using (var message = request())
                using (var response = await client.SendAsync(message, token).ConfigureAwait(false))
                {
                    status = (int)response.StatusCode;
                    body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode && !LooksLikeJsonError(body))
                        throw new ArcGISWebException($"{status} {response.ReasonPhrase}: {url}", status);
                }
            }
            catch (HttpRequestException e) { throw new ArcGISWebException($"{e.Message} ({url})", 0); }
            JsonElement root;
            try { using (var doc = JsonDocument.Parse(body)) root = doc.RootElement.Clone(); }
            catch (JsonException) { throw new ArcGISWebException($"The answer from {url} is not JSON.", status); }
            if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("error", out var error) && error.ValueKind == JsonValueKind.Object)
            {
                var code = error.TryGetProperty("code", out var c) && c.ValueKind == JsonValueKind.Number ? c.GetInt32() : status;
                var msg = error.TryGetProperty("message", out var m) ? m.GetString() : "Error";
                var details = error.TryGetProperty("details", out var d) && d.ValueKind == JsonValueKind.Array ? d.EnumerateArray().Select(x => x.ToString()).ToList() : new List<string>();
                throw new ArcGISWebException(details.Count > 0 ? msg + " " + string.Join(" ", details) : msg, code, details);
            }
            return root;
        }

        static bool LooksLikeJsonError(string body) => body != null && body.TrimStart().StartsWith("{") && body.Contains("\"error\"");

        // ---- JSON helpers ----

        public static string Str(this JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind != JsonValueKind.Null ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.ToString()) : null;

        public static bool? Bool(this JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) ? v.GetBoolean() : (bool?)null;

        public static JsonElement? Obj(this JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind != JsonValueKind.Null ? v : (JsonElement?)null;

        public static IEnumerable<JsonElement> Arr(this JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray() : Enumerable.Empty<JsonElement>();

        public static SpatialReference SpatialReferenceOf(JsonElement? sr)
        {
            if (sr == null) return null;
            var wkid = sr.Value.Str("latestWkid") ?? sr.Value.Str("wkid");
            return int.TryParse(wkid, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? new SpatialReference(id == 102100 ? 3857 : id) : null;
        }

        public static Geometry.Geometry GeometryOf(JsonElement? json, SpatialReference sr)
        {
            if (json == null || json.Value.ValueKind != JsonValueKind.Object) return null;
            var g = json.Value;
            sr = SpatialReferenceOf(g.Obj("spatialReference")) ?? sr;
            double D(JsonElement v) => v.ValueKind == JsonValueKind.Number ? v.GetDouble() : double.NaN;
            IEnumerable<MapPoint> Points(JsonElement list) => list.EnumerateArray().Select(p => new MapPoint(D(p[0]), D(p[1]), sr));
            if (g.TryGetProperty("x", out var x) && g.TryGetProperty("y", out var y)) return new MapPoint(D(x), D(y), sr);
            if (g.TryGetProperty("xmin", out var xmin))
                return new Envelope(D(xmin), D(g.GetProperty("ymin")), D(g.GetProperty("xmax")), D(g.GetProperty("ymax")), sr);
            if (g.TryGetProperty("points", out var pts)) return new Multipoint(Points(pts).ToList(), sr);
            if (g.TryGetProperty("paths", out var paths)) return new Polyline(paths.EnumerateArray().Select(Points).ToList(), sr);
            if (g.TryGetProperty("rings", out var rings)) return new Polygon(rings.EnumerateArray().Select(Points).ToList(), sr);
            return null;
        }

        public static object GeometryJson(Geometry.Geometry g)
        {
            object Sr() => g.SpatialReference == null ? null : new { wkid = g.SpatialReference.Wkid };
            double[][] Pts(IEnumerable<MapPoint> ps) => ps.Select(p => new[] { p.X, p.Y }).ToArray();
            switch (g)
            {
                case MapPoint p: return new { x = p.X, y = p.Y, spatialReference = Sr() };
                case Envelope e: return new { xmin = e.XMin, ymin = e.YMin, xmax = e.XMax, ymax = e.YMax, spatialReference = Sr() };
                case Multipoint m: return new { points = Pts(m.Points), spatialReference = Sr() };
                case Polyline l: return new { paths = l.Parts.Select(Pts).ToArray(), spatialReference = Sr() };
                case Polygon pg: return new { rings = pg.Parts.Select(part => Pts(part.Concat(new[] { part[0] }))).ToArray(), spatialReference = Sr() };
                default: return null;
            }
        }

        public static string Json(object value) => JsonSerializer.Serialize(value);

        public static string Number(double d) => d.ToString("R", CultureInfo.InvariantCulture);
    }
}
