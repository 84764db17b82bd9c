/*
 * Talks to the GIS endpoints of the server and to external map services. It covers layer lists,
 * nearby and selected assets, the user's saved layers and base map, base map service metadata,
 * layer listings and tokens, and adding an asset to a work order. Layers come from the lookup
 * service only when both the map and the app are offline. Everything else goes through
 * ApiService's plain, external, GIS or token calls. Most methods pass errors on, but the
 * saved-layer read falls back to an empty list.
 */
using WelveVo.Models.AssetInventory;
using WelveVo.Models.GIS;
using System;
using System.Collections.Generic;
using System.Net.Http;
using WelveVo.Models.WorkOrder;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Linq;

namespace WelveVo.Services
{
    public class GisService
    {
        ApiService apiService;
        LookupService lookupService;
        private static GisService _Instance = null;

        public static GisService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new GisService();
                }
                return _Instance;
            }
        }

        public GisService()
        {
            apiService = ApiService.Instance;
            lookupService = LookupService.Instance;
        }

        public async Task<List<AssetShapeFileVM>> FetchSyncedLayers()
        {
            try
            {
                List<AssetShapeFileVM> result = new List<AssetShapeFileVM>();
                if (Config.isMapOffline && Config.IS_OFFLINE)
                {
                    // Both offline flags must be set to use the lookup service. If that call
                    // returns a different list type, the as cast yields null, and the null is
                    // returned as is.
                    result = await lookupService.FetchLayers() as List<AssetShapeFileVM>;
                }
                else
                {
                    result = await apiService.GetAsync<List<AssetShapeFileVM>>("/api/mobile/GIS/GetAssetsLayer");
                }
                return result;
            }
            catch(Exception)
            {
                throw;
            }
        }

        public async Task<AssetMasterVM> GetNearByAssetsForGIS(MapFilterVM filters)
        {
            try
            {
                var result = new AssetMasterVM();
                var serializedString = JsonConvert.SerializeObject(filters);
                var apiResult = await apiService.PostAsync<WelveVo.Models.Common.DataSourceResult>("/api/mobile/GIS/GetAssets", serializedString);
                // Asset data arrives in DataSourceResult.Data without a fixed type, so it is
                // round-tripped through JSON into AssetListVM items. Total is carried over as
                // Count.
                var gisAssets = JsonConvert.DeserializeObject<IEnumerable<AssetListVM>>(JsonConvert.SerializeObject(apiResult.Data));
                result = new AssetMasterVM()
                {
                    Count = apiResult.Total,
                    Assets = gisAssets.ToList()
                };
                return result;
            }
            catch(Exception)
            {
                throw;
            }
        }

        public async Task<List<AssetListVM>> GetAssetsForGIS(List<string> uniqueValues)
        {
            try
            {
                var serializedString = JsonConvert.SerializeObject(uniqueValues);
                // The unique values are posted as a JSON string array, and the matching assets
                // come back as a list.
                return await apiService.PostAsync<List<AssetListVM>>("/api//mobile/GIS/Assets", serializedString);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<AssetListVM> GetAssetForUniqueValue(string uniqueValue)
        {
            try
            {
                // The unique value is appended directly as the last path segment.
                return await apiService.GetAsync<AssetListVM>("/api/mobile/GIS/GetAsset/" + uniqueValue);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<int>> GetUserPreferenceLayers()
        {
            try
            {
                // Any failure gives an empty list, so a user with no saved layers and a failed
                // request look alike to the caller.
                return await apiService.GetAsync<List<int>>("/api/mobile/GIS/GetGisLayerIds");
            }
            catch(Exception)
            {
                return new List<int>();
            }
        }

        public async Task SaveUserLayers(List<int> layerIds)
        {
            try
            {
                // The layer ids are posted as a JSON array, and the response is ignored.
                var serializedLayerIDs = JsonConvert.SerializeObject(layerIds);
                await apiService.PostAsync<string>("/api/mobile/GIS/SaveGisLayerIds", serializedLayerIDs);
            }
            catch(Exception)
            {
                throw;
            }
        }

        public async Task<string> GetUserBaseMap()
        {
            try
            {
                return await apiService.GetAsync<string>("/api/mobile/GIS/GetBasemap");
            }
            catch(Exception)
            {
                throw;
            }
        }

        public async Task SaveUserBaseMap(string baseMap)
        {
            try
            {
                // The base map name is sent as a path segment of a GET request, and the response
                // is ignored.
                await apiService.GetAsync<string>("/api/mobile/GIS/SaveGisBasemap/" + baseMap); 
            }
            catch(Exception)
            {
                throw;
            }
        }

        public async Task<BaseMapServiceVM> GetBaseMapServices(string token)
        {
            try
            {
                // Requests metadata for the configured tiled base map service as pretty-printed
                // JSON (f=pjson), with the token passed in the query string.
                return await apiService.ExternalGetAsync<BaseMapServiceVM>(Config.TILED_BASEMAP_SERVICE_URI + "?f=pjson&token=" + token);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<WorkOrderVM> AddAssetToWO(int assetID, int WOID)
        {
            try
            {
                // The endpoint expects a list of asset ids, so the single id is wrapped, e.g. 42
                // is sent as [42]. The updated work order is returned.
                var serializedString = JsonConvert.SerializeObject(new List<int> { assetID });
                return await apiService.PostAsync<WorkOrderVM>("/api/mobile/workOrders/" + WOID + "/woasset", serializedString);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<GISAllLayersVM> GetAllGISLayers(string baseMapURL, string token)
        {
            try
            {
                // With a token such as abc, the URL ends in /layers?f=pjson&token=abc. A null or
                // empty token leaves out the token parameter.
                var tokenSuffix = string.IsNullOrEmpty(token) ? "/layers?f=pjson" : "/layers?f=pjson&token=" + token;
                return await apiService.GetGISAsync<GISAllLayersVM>(baseMapURL + tokenSuffix);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public async Task<GISTokenVM> GetGISToken(string baseMapURL, string username, string password, string referer)
        {
            try
            {
                // The credentials and referer are handed unchanged to ApiService.GetGISToken.
                return await apiService.GetGISToken(baseMapURL, username, password, referer);
            }
            catch(Exception ex)
            {
                throw;
            }
        }
    }
}
