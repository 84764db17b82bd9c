// Stand-in for the tiled basemap server the map's offline basemap is exported from (Config.TILED_BASEMAP_SERVICE_URI,
// which the device's setting points at "{host}/arcgis/rest/services"), and for this host's services directory. A
// renderer's tile service is not rebuilt: a tiled service describes its tiling scheme and serves no tiles.
//
//   GET /arcgis/rest/services                  -> {currentVersion, folders:[], services:[{name, type}]}: the seed's
//                                                  TiledBasemaps (MapServer) and this host's feature and geocode services
//   GET /arcgis/rest/services/{name}/MapServer -> {currentVersion, mapName, singleFusedMapCache:true, exportTilesAllowed:true,
//                                                  spatialReference:{wkid:102100, latestWkid:3857},
//                                                  tileInfo:{rows:256, cols:256, origin:{x, y}, lods:[{level, resolution, scale}]}}
//       Web Mercator, levels 0-19. A name the seed has no tiled basemap of answers HTTP 404 {error:{code:404, message}}.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using WelveVo.Models.GIS;
using static WelveVo.Server.ServerApp;

namespace WelveVo.Server
{
    public static class BasemapService
    {
        public const string Root = "/arcgis/rest/services";

        public static void Map(WebApplication app, Store store)
        {
            app.MapGet(Root, () => Json(new
            {
                currentVersion = 10.81,
                folders = new string[0],
                services = store.TiledBasemaps.Concat(new[] { FeatureService.Root, GeocodeEndpoints.Root }
                    .Select(root => root.Substring(Root.Length + 1).Split('/')).Select(path => new ServiceVM { name = path[0], type = path[1] }))
            }));

            app.MapGet(Root + "/{name}/MapServer", (string name) =>
            {
                if (!store.TiledBasemaps.Any(b => string.Equals(b.name, name, StringComparison.OrdinalIgnoreCase)))
                    return Json(new { error = new { code = 404, message = "Service " + name + "/MapServer not found.", details = new string[0] } }, 404);
                const double world = 20037508.342787, level0 = 156543.03392800014;
                return Json(new
                {
                    currentVersion = 10.81,
                    mapName = name,
                    singleFusedMapCache = true,
                    exportTilesAllowed = true,
                    spatialReference = new { wkid = 102100, latestWkid = 3857 },
                    tileInfo = new
                    {
                        rows = 256,
                        cols = 256,
                        origin = new { x = -world, y = world },
                        lods = Enumerable.Range(0, 20).Select(level => new { level, resolution = level0 / Math.Pow(2, level), scale = 591657527.591555 / Math.Pow(2, level) })
                    }
                });
            });
        }
    }
}
