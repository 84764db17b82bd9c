// Stand-in for the product's web API: the map's layer lists, user layer choices, selected assets and basemaps. A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
//   GET  /api/mobile/GIS/GetAssetsLayer          the domain's map layers (Lookups.Layers), service paths absolute on this host
//   GET  /api/mobile/GIS/GetGisLayerIds          the layer ids the user saved (empty: none saved)
//   POST /api/mobile/GIS/SaveGisLayerIds         body: JSON array of layer ids of the domain; answers "Saved"
//   GET  /api/mobile/GIS/GetBasemap              the basemap name the user saved ("" when none)
//   GET  /api/mobile/GIS/SaveGisBasemap/{name}   saves it; answers the name
//   POST /api/mobile/GIS/GetAssets               body: MapFilterVM; the domain's assets of those unique values, sorted, page Page (50 a page; 0 = all), {Data, Total}
//   POST /api/mobile/GIS/Assets                  body: JSON array of unique values; those assets of the domain as list rows
//   GET  /api/mobile/GIS/GetAsset/{value}        the domain's asset of that unique value as a list row (null when none)
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using WelveVo.Mappers;
using WelveVo.Models.AssetInventory;
using WelveVo.Models.Common;
using WelveVo.Models.GIS;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    public static class GisEndpoints
    {
        const int PageSize = 50;

        /// <summary>Each user's saved layer ids and basemap (the store class has no place for them).</summary>
        class Choices
        {
            public readonly Dictionary<(int user, int domain), List<int>> Layers = new Dictionary<(int, int), List<int>>();
            public readonly Dictionary<(int user, int domain), string> Basemaps = new Dictionary<(int, int), string>();
        }

        public static void Map(WebApplication app, Store store)
        {
            var chosen = new Choices();
            (int, int) Key(HttpContext c) => (Session.Of(c).User.UserID, Session.Of(c).DomainID);
            IEnumerable<AssetVM> Assets(HttpContext c, IEnumerable<string> values)
            {
                var wanted = new HashSet<string>((values ?? Enumerable.Empty<string>()).Where(v => v != null), StringComparer.OrdinalIgnoreCase);
                return store.Assets.Where(a => a.DomainID == Session.Of(c).DomainID && a.UniqueValue != null && wanted.Contains(a.UniqueValue));
            }

            app.MapGet("/api/mobile/GIS/GetAssetsLayer", (HttpContext c) =>
            {
                var layers = JArray.FromObject(store.Lookups.Layers.Where(l => l.DomainID == 0 || l.DomainID == Session.Of(c).DomainID));
                foreach (var layer in layers.OfType<JObject>())
                    layer["DataSourceDefinition"] = Absolute(c.Request, (string)layer["DataSourceDefinition"]);
                return Json(layers);
            });

            app.MapGet("/api/mobile/GIS/GetGisLayerIds", (HttpContext c) =>
                Json(chosen.Layers.TryGetValue(Key(c), out var ids) ? ids : new List<int>()));

            app.MapPost("/api/mobile/GIS/SaveGisLayerIds", async (HttpContext c) =>
            {
                var ids = await Body<List<int>>(c.Request) ?? new List<int>();
                var known = store.Lookups.Layers.Where(l => l.DomainID == 0 || l.DomainID == Session.Of(c).DomainID).Select(l => l.ID).ToList();
                var unknown = ids.Where(id => !known.Contains(id)).ToList();
                if (unknown.Any())
                    return Fail("Unknown layer: " + string.Join(", ", unknown), 400);
                chosen.Layers[Key(c)] = ids.Distinct().ToList();
                return Json("Saved");
            });

            app.MapGet("/api/mobile/GIS/GetBasemap", (HttpContext c) =>
                Json(chosen.Basemaps.TryGetValue(Key(c), out var name) ? name : string.Empty));

            app.MapGet("/api/mobile/GIS/SaveGisBasemap/{name}", (HttpContext c, string name) =>
            {
                chosen.Basemaps[Key(c)] = name;
                return Json(name);
            });

            app.MapPost("/api/mobile/GIS/GetAssets", async (HttpContext c) =>
            {
                var filter = await Body<MapFilterVM>(c.Request) ?? new MapFilterVM();
                var rows = Assets(c, filter.UniqueValues).Select(AssetInventoryMappers.Map_AssetVM_AssetListVM).ToList();
                var property = typeof(AssetListVM).GetProperty(string.IsNullOrEmpty(filter.SortBy) ? "AssetNumber" : filter.SortBy)
                    ?? typeof(AssetListVM).GetProperty("AssetNumber");
                var sorted = string.Equals(filter.SortOrder, "desc", StringComparison.OrdinalIgnoreCase)
                    ? rows.OrderByDescending(r => property.GetValue(r)) : rows.OrderBy(r => property.GetValue(r));
                var page = filter.Page > 0 ? sorted.Skip((filter.Page - 1) * PageSize).Take(PageSize) : sorted;
                return Json(new DataSourceResult { Data = page.ToList(), Total = rows.Count });
            });

            app.MapPost("/api/mobile/GIS/Assets", async (HttpContext c) =>
                Json(Assets(c, await Body<List<string>>(c.Request)).Select(AssetInventoryMappers.Map_AssetVM_AssetListVM).ToList()));

            app.MapGet("/api/mobile/GIS/GetAsset/{value}", (HttpContext c, string value) =>
            {
                var asset = Assets(c, new[] { value }).FirstOrDefault();
                return Json(asset == null ? null : AssetInventoryMappers.Map_AssetVM_AssetListVM(asset));
            });
        }
    }
}
