// Stand-in for the geocode service the app's map searches with (MapOptions: GeocodeServerURL
// "{host}/arcgis/rest/services/Addresses/GeocodeServer", ArcGIS GeocodeServer's REST shape). A stand-in: its
// addresses are the ones the store holds with coordinates (assets', work orders' and service requests'
// addresses, x = Longitude, y = Latitude, wkid 4326); the same street line held twice is one address.
//
//   GET|POST {Root}/findAddressCandidates  SingleLine, maxLocations (default 20)
//       -> {spatialReference, candidates:[{address, location:{x, y}, score, attributes:{Match_addr, City, Region, Postal}}]}
//   GET|POST {Root}/suggest                text, maxSuggestions (default 5) -> {suggestions:[{text, magicKey, isCollection}]}
//   GET|POST {Root}/reverseGeocode         location ("x,y" in WGS84, or {"x":..,"y":..,"spatialReference":{"wkid":..}} in
//       WGS84 or Web Mercator), distance (metres, default 100)
//       -> {address:{Match_addr, LongLabel, ShortLabel, Address, City, Region, Postal, CountryCode}, location:{x, y, spatialReference}}
//   A search matches an address when each typed word begins a word of its street, city, state, zip or country,
//   and one of them a word of its street; the score is the share of its street's words so begun (best first).
//   A reverse geocode answers the nearest address within the distance. Nothing found: no candidates, no
//   suggestions, or {} (no address). A location that is not one answers HTTP 400 {error:{code, message, details}}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using WelveVo.Models.Common;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    public static class GeocodeEndpoints
    {
        public const string Root = "/arcgis/rest/services/Addresses/GeocodeServer";

        public static void Map(WebApplication app, Store store)
        {
            app.MapMethods(Root + "/findAddressCandidates", new[] { "GET", "POST" }, async (HttpRequest request) =>
            {
                var args = await Args(request);
                var found = Found(store, args("SingleLine")).Take(Number(args("maxLocations"), 20));
                return Json(new
                {
                    spatialReference = FeatureService.SpatialReference,
                    candidates = found.Select(f => new
                    {
                        address = f.address.Address1, location = new { x = f.address.Longitude, y = f.address.Latitude }, score = f.score,
                        attributes = new { Match_addr = f.address.Address1, f.address.City, Region = f.address.State, Postal = f.address.Zip }
                    })
                });
            });

            app.MapMethods(Root + "/suggest", new[] { "GET", "POST" }, async (HttpRequest request) =>
            {
                var args = await Args(request);
                var found = Found(store, args("text")).Take(Number(args("maxSuggestions"), 5));
                return Json(new { suggestions = found.Select(f => new { text = f.address.Address1, magicKey = f.address.Address1, isCollection = false }) });
            });

            app.MapMethods(Root + "/reverseGeocode", new[] { "GET", "POST" }, async (HttpRequest request) =>
            {
                var args = await Args(request);
                var at = Location(args("location"));
                if (at == null)
                    return Json(new { error = new { code = 400, message = "Cannot perform query. Invalid query parameters.", details = new[] { "Invalid location: " + args("location") } } }, 400);
                var within = double.TryParse(args("distance"), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 100;
                var nearest = Held(store).Select(a => (address: a, metres: Metres(at.Value, (a.Longitude.Value, a.Latitude.Value))))
                    .Where(n => n.metres <= within).OrderBy(n => n.metres).Select(n => n.address).FirstOrDefault();
                if (nearest == null)
                    return Json(new { });
                return Json(new
                {
                    address = new
                    {
                        Match_addr = nearest.Address1, LongLabel = string.Join(", ", new[] { nearest.Address1, nearest.City, nearest.State, nearest.Zip, nearest.Country }.Where(p => !string.IsNullOrEmpty(p))),
                        ShortLabel = nearest.Address1, Address = nearest.Address1, nearest.City, Region = nearest.State, Postal = nearest.Zip, CountryCode = nearest.Country
                    },
                    location = new { x = nearest.Longitude, y = nearest.Latitude, spatialReference = FeatureService.SpatialReference }
                });
            });
        }

        /// <summary>The request's parameters by name: a form field, else the query's.</summary>
        internal static async System.Threading.Tasks.Task<Func<string, string>> Args(HttpRequest request)
        {
            var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
            return name => form != null && form.ContainsKey(name) ? form[name].ToString() : request.Query[name].ToString();
        }

        static int Number(string text, int missing) => int.TryParse(text, out var n) && n > 0 ? n : missing;

        /// <summary>The addresses the store holds with coordinates, in store order.</summary>
        static IEnumerable<AddressVM> Held(Store store) =>
            store.Assets.Select(a => a.Address).Concat(store.WorkOrders.Select(w => w.Address)).Concat(store.ServiceRequests.Select(s => s.IncidentAddress))
                .Where(a => a != null && !string.IsNullOrWhiteSpace(a.Address1) && a.Latitude != null && a.Longitude != null);

        static string[] Words(string text) => Regex.Matches((text ?? string.Empty).ToLowerInvariant(), @"[\p{L}\p{N}&]+").Select(m => m.Value).ToArray();

        /// <summary>The held addresses the text matches, one per street line, best score first.</summary>
        static IEnumerable<(AddressVM address, int score)> Found(Store store, string text)
        {
            var typed = Words(text);
            return Held(store).GroupBy(a => string.Join(" ", Words(a.Address1))).Select(g => g.First()).Select(a =>
            {
                var street = Words(a.Address1);
                var all = street.Concat(Words($"{a.City} {a.State} {a.Zip} {a.Country}")).ToList();
                var score = typed.Length > 0 && typed.All(t => all.Any(w => w.StartsWith(t))) ? 100 * street.Count(w => typed.Any(t => w.StartsWith(t))) / street.Length : 0;
                return (address: a, score);
            }).Where(f => f.score > 0).OrderByDescending(f => f.score).ThenBy(f => f.address.Address1).ToList();
        }

        /// <summary>A location parameter as WGS84 longitude and latitude (Web Mercator is unprojected), or null.</summary>
        static (double lon, double lat)? Location(string text)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(text))
                    return null;
                if (!text.TrimStart().StartsWith("{"))
                {
                    var xy = text.Split(',').Select(v => double.Parse(v.Trim(), CultureInfo.InvariantCulture)).ToArray();
                    return xy.Length == 2 ? (xy[0], xy[1]) : ((double, double)?)null;
                }
                var json = JObject.Parse(text);
                double x = (double)json["x"], y = (double)json["y"];
                var wkid = (int?)(json["spatialReference"]?["latestWkid"] ?? json["spatialReference"]?["wkid"]) ?? 4326;
                if (wkid == 3857 || wkid == 102100 || wkid == 102113)
                    return FeatureService.ToWgs84(x, y);
                return wkid == 4326 ? (x, y) : ((double, double)?)null;
            }
            catch (Exception) { return null; }
        }

        static double Metres((double lon, double lat) a, (double lon, double lat) b)
        {
            var k = Math.PI / 180;
            var dx = (b.lon - a.lon) * k * Math.Cos((a.lat + b.lat) / 2 * k);
            var dy = (b.lat - a.lat) * k;
            return 6371000 * Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
