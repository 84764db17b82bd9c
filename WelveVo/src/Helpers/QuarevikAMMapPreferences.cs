/*
 * Loads map settings from LookupService into the static Config before maps are shown, and builds
 * the ArcGIS service URL from them. It also keeps the shared basemap list. SetBaseMapOptions
 * replaces that list, so calling it after SetMapOptions drops the "custom" entry that
 * SetMapOptions adds. Call SetBaseMapOptions first.
 */
using System;
using System.Collections.Generic;

using System.Threading.Tasks;


using WelveVo.Services;
using WelveVo.Models.Common;

namespace WelveVo.Helpers
{
    public static class QuarevikAMMapPreferences
    {
        /// <summary>
        /// Basemap key to display name, shared by all callers and replaced wholesale by
        /// SetBaseMapOptions.
        /// </summary>
        public static Dictionary<string, string> baseMaps = new Dictionary<string, string>();

        /// <summary>
        /// Set only when a second data source is configured and layers are online; otherwise it
        /// keeps its previous value.
        /// </summary>
        public static string customBasemapName = string.Empty;

        public static async Task SetMapOptions()
        {
            LookupService LookupService = LookupService.Instance;
            var gisService = GisService.Instance;

            try
            {
                Config.DataSourceDefination = LookupService.GetMapOption("DataSourceDefinition");
                Config.ResourceName = LookupService.GetMapOption("ResourceDefinition");
                Config.DataSourceDefination2 = LookupService.GetMapOption("DataSourceDefinition2");
                Config.GeoCodeUrl = LookupService.GetMapOption("GeocodeServerURL");
                Config.OfflineBasemapUrl = LookupService.GetCompanyOption("OfflineBasemapURL");

                string FeatureServer = LookupService.GetMapOption("FeatureServer");
                string _ArcGISOnline = LookupService.GetMapOption("ArcGISOnline");

                // Only the exact texts "True" and "true" enable this, so "TRUE" or " true" read as
                // false. The same rule applies to FeatureServer below.
                Config.IsArcGisOnline = _ArcGISOnline == "True" || _ArcGISOnline == "true" ? true : false;

                Config.EsriTokenUrl = LookupService.GetMapOption("TokenURL");
                Config.EsriUserName = LookupService.GetMapOption("ArcGISUserName");
                Config.EsriPassword = LookupService.GetMapOption("ArcGISPassword");

                // With DataSourceDefination "S" and ResourceName "R", this gives
                // "S/R/FeatureServer", or "S/R/MapServer" when FeatureServer is not true.
                if (FeatureServer == "True" || FeatureServer == "true")
                {
                    //ESRI Server URL
                    Config.EsriServerUrl = Config.DataSourceDefination + "/" + Config.ResourceName + "/FeatureServer";
                }
                else
                {
                    Config.EsriServerUrl = Config.DataSourceDefination + "/" + Config.ResourceName + "/MapServer";
                }

                if ((!string.IsNullOrEmpty(Config.DataSourceDefination2)) && (!Config.isLayerOffline))
                {
                    customBasemapName = await gisService.GetUserBaseMap();

                    // The guard keeps repeated calls from throwing on a duplicate key.
                    if (!baseMaps.ContainsKey("custom"))
                    {
                        baseMaps.Add("custom", "Custom Basemap");
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the original stack trace; Config values assigned before the
                // failure stay set.
                throw;
            }
        }

        /// <summary>
        /// Maps a module name to its map-visibility option key, accepting both spellings of
        /// condition assessment. Names are matched case-sensitively, and any other name returns an
        /// empty string.
        /// </summary>
        public static string GetCompanyOptions(string moduleName)
        {
            LookupService LookupService = LookupService.Instance;

            string setting = string.Empty;

            switch (moduleName)
            {
                case "AssetInventory":
                    setting = LookupService.GetMapOption("ViewGISMapInAsset");
                    break;
                case "WorkOrder":
                    setting = LookupService.GetMapOption("ViewGISMapInWO");
                    break;
                case "Inspection":
                    setting = LookupService.GetMapOption("ViewGISMapInIns");
                    break;
                case "ConditionAssesment":
                case "ConditionAssessment":
                    setting = LookupService.GetMapOption("ViewGISMapInCA");
                    break;
                case "ServiceRequest":
                    setting = LookupService.GetMapOption("ViewGISMapInSR");
                    break;
                case "GIS":
                    setting = LookupService.GetMapOption("ShowESRIMap");
                    break;
            }
            return setting;
        }

        /// <summary>
        /// Assigns a new dictionary instead of clearing the old one, so entries added earlier, such
        /// as "custom", are discarded.
        /// </summary>
        public static void SetBaseMapOptions()
        {
            baseMaps = new Dictionary<string, string>();
            baseMaps.Add("dark-gray", "Dark Gray Canvas");
            baseMaps.Add("gray", "Light Gray Canvas");
            baseMaps.Add("hybrid", "Imagery With Labels");
            baseMaps.Add("national-geographic", "National Geographic");
            baseMaps.Add("noBaseMap", "No Basemap");
            baseMaps.Add("oceans", "Oceans");
            baseMaps.Add("osm", "OpenStreetMap");
            baseMaps.Add("satellite", "Imagery");
            baseMaps.Add("streets", "Streets");
            baseMaps.Add("terrain", "Terrain With Labels");
            baseMaps.Add("topo", "Topographic");

        }

        /// <summary>
        /// Returns "city,state,country" unless all three are exactly empty. With only the city
        /// empty, state "X" and country "Y" give ",X,Y".
        /// </summary>
        public static string GetDefaultAddress()
        {
            try
            {
                LookupService LookupService = LookupService.Instance;

                var country = LookupService.GetCompanyOption("DefaultCountry");
                var state = LookupService.GetCompanyOption("DefaultState");
                var city = LookupService.GetCompanyOption("DefaultCity");

                if (city == string.Empty && country == string.Empty && state == string.Empty)
                    return string.Empty;
                else
                    return city + "," + state + "," + country;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
