/*
 * Keeps per-user map switches in Xamarin.Essentials Preferences, as a JSON dictionary stored under
 * the current user's id, which is itself read from the "UserID" preference. SetMapPreferences
 * seeds five module keys with 1, and 1 is the value the readers treat as enabled.
 * GetMapPreferences and SaveMapPreferences read and update that dictionary.
 * GetMapPreferenceForModule and IsMapEnabled translate a module name into one of the keys.
 * IsGISMapEnabled combines a permission check, a company option and the configured data source.
 * GisUserPermission reads per-layer rights from a separate "GisPermission" preference.
 */
using Newtonsoft.Json;
using WelveVo.Helpers;
using WelveVo.Models.GIS;
using WelveVo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WelveVo.Droid
{
    public static class MapPreferences
    {
        /// <summary>
        /// Seeds defaults only for a logged-in user (id not 0) with nothing stored yet, so existing
        /// choices are never overwritten.
        /// </summary>
        public static void SetMapPreferences()
        {
            try
            {
                int UserID = Preferences.Get("UserID", 0);
                var mapPreferences = Preferences.Get(UserID.ToString(), string.Empty);
                if (UserID != 0 && mapPreferences == string.Empty)
                {
                    Dictionary<string, int> dict = new Dictionary<string, int>();
                    dict.Add("GISAsset", 1);
                    dict.Add("GISWorkOrder", 1);
                    dict.Add("GISServiceRequest", 1);
                    dict.Add("GISConditionAssessment", 1);
                    dict.Add("GISInspection", 1);
                    string dictString = JsonConvert.SerializeObject(dict);
                    Preferences.Set(UserID.ToString(), dictString);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns a new dictionary, which is empty when nothing is stored or when the stored JSON
        /// deserializes to null.
        /// </summary>
        public static Dictionary<string, int> GetMapPreferences()
        {
            Dictionary<string, int> dict = new Dictionary<string, int>();
            try
            {
                int UserID = Preferences.Get("UserID", 0);
                var mapPreferences = Preferences.Get(UserID.ToString(), string.Empty);
                if (!string.IsNullOrEmpty(mapPreferences))
                {
                    Dictionary<string, int> mapPreferencesDict = JsonConvert.DeserializeObject<Dictionary<string, int>>(mapPreferences);
                    if (mapPreferencesDict != null)
                    {
                        foreach (var keypair in mapPreferencesDict)
                        {
                            // The value is already an int, so the string round trip returns the
                            // same number; for example, 1 becomes "1" and then 1 again.
                            dict.Add(keypair.Key, Convert.ToInt32(keypair.Value.ToString()));
                        }
                    }
                }
                return dict;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only keys already present are changed; an unknown key leaves the values as they were,
        /// though the JSON is written back anyway. With no stored string the deserializer yields
        /// null, ContainsKey throws, and the catch rethrows.
        /// </summary>
        public static void SaveMapPreferences(string key, int value)
        {
            try
            {
                int UserID = Preferences.Get("UserID", 0);
                var mapPreferences = Preferences.Get(UserID.ToString(), string.Empty);
                Dictionary<string, int> mapPreferencesDict = JsonConvert.DeserializeObject<Dictionary<string, int>>(mapPreferences);
                if (mapPreferencesDict.ContainsKey(key))
                {
                    mapPreferencesDict[key] = value;
                }

                string dictString = JsonConvert.SerializeObject(mapPreferencesDict);
                Preferences.Set(UserID.ToString(), dictString);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns 1 when no user is logged in or nothing is stored, and 0 for an unrecognised
        /// module name. The indexers throw KeyNotFoundException if the stored JSON lacks the
        /// module's key.
        /// </summary>
        public static int GetMapPreferenceForModule(string moduleName)
        {
            try
            {
                int UserID = Preferences.Get("UserID", 0);
                if (UserID != 0)
                {
                    string mapPreferences = Preferences.Get(UserID.ToString(), string.Empty);
                    if (mapPreferences != string.Empty)
                    {
                        Dictionary<string, int> mapPreferencesDict = JsonConvert.DeserializeObject<Dictionary<string, int>>(mapPreferences);
                        if (mapPreferencesDict != null)
                        {
                            int IsMapEnabled = 0;
                            switch (moduleName)
                            {
                                case "AssetInventory":
                                    IsMapEnabled = mapPreferencesDict["GISAsset"];
                                    break;
                                case "WorkOrder":
                                    IsMapEnabled = mapPreferencesDict["GISWorkOrder"];
                                    break;
                                case "Inspection":
                                    IsMapEnabled = mapPreferencesDict["GISInspection"];
                                    break;
                                case "ConditionAssessment":
                                    IsMapEnabled = mapPreferencesDict["GISConditionAssessment"];
                                    break;
                                case "ServiceRequest":
                                    IsMapEnabled = mapPreferencesDict["GISServiceRequest"];
                                    break;
                            }

                            return IsMapEnabled;
                        }
                    }
                }
                return 1;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The map is allowed only if the user may view GIS and the company option "GIS" equals
        /// "true" in any case. If Config has no data source or resource name, at least one synced
        /// layer must define both. Otherwise the app must be online, or offline with an offline
        /// map. Any exception gives false.
        /// </summary>
        public static async Task<bool> IsGISMapEnabled()
        {
            try
            {
                bool isGisPermission = QuarevikAMPermission.IsUserAllowed("GIS", Config.ACTION_VIEW);
                string googleAPIkeyEnabled = QuarevikAMMapPreferences.GetCompanyOptions("GIS");
                bool mapEnabled = isGisPermission && googleAPIkeyEnabled != null && googleAPIkeyEnabled.ToLower() == "true";

                if (string.IsNullOrEmpty(Config.DataSourceDefination) || string.IsNullOrEmpty(Config.ResourceName))
                {
                    List<AssetShapeFileVM> layers = await GisService.Instance.FetchSyncedLayers();
                    mapEnabled = mapEnabled && layers != null && layers.Any(t => !string.IsNullOrEmpty(t.DataSourceDefinition) && !string.IsNullOrEmpty(t.ResourceDefinition));
                }
                else
                {
                    // For example, IS_OFFLINE true with isMapOffline false makes the result false.
                    mapEnabled = mapEnabled && (!Config.IS_OFFLINE || (Config.IS_OFFLINE && Config.isMapOffline));
                }
                return mapEnabled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns 0 when offline without an offline map, when no user is logged in, or when
        /// nothing is stored. "GIS" reads the same key as "AssetInventory". When the stored flag is
        /// 1, a company option of "true" gives 1; otherwise it gives 0 only if Config.GoogleAPIKey
        /// is empty. For example, flag 1, option "false" and a key that is set still return 1. Any
        /// other stored value is returned as it is.
        /// </summary>
        public static int IsMapEnabled(string moduleName)
        {
            try
            {
                string googleAPIkeyEnabled = "False";
                if (!Config.IS_OFFLINE || (Config.IS_OFFLINE && Config.isMapOffline))
                {
                    int UserID = Preferences.Get("UserID", 0);
                    if (UserID != 0)
                    {
                        string mapPreferences = Preferences.Get(UserID.ToString(), string.Empty);
                        if (mapPreferences != string.Empty)
                        {
                            Dictionary<string, int> mapPreferencesDict = JsonConvert.DeserializeObject<Dictionary<string, int>>(mapPreferences);
                            if (mapPreferences != null)
                            {
                                int IsMapEnabled = 0;
                                switch (moduleName)
                                {
                                    case "GIS":
                                    case "AssetInventory":
                                        IsMapEnabled = mapPreferencesDict["GISAsset"];
                                        break;
                                    case "WorkOrder":
                                        IsMapEnabled = mapPreferencesDict["GISWorkOrder"];
                                        break;
                                    case "Inspection":
                                        IsMapEnabled = mapPreferencesDict["GISInspection"];
                                        break;
                                    case "ConditionAssessment":
                                        IsMapEnabled = mapPreferencesDict["GISConditionAssessment"];
                                        break;
                                    case "ServiceRequest":
                                        IsMapEnabled = mapPreferencesDict["GISServiceRequest"];
                                        break;
                                }

                                if (IsMapEnabled == 1)
                                {
                                    googleAPIkeyEnabled = QuarevikAMMapPreferences.GetCompanyOptions(moduleName);
                                    if (googleAPIkeyEnabled != null && googleAPIkeyEnabled.ToLower() == "true")
                                    {
                                        return 1;
                                    }
                                    else if (string.IsNullOrEmpty(Config.GoogleAPIKey))
                                    {
                                        return 0;
                                    }
                                }
                                return IsMapEnabled;
                            }
                        }
                    }
                }
                return 0;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Scans every permission entry, so when several share the layer id, the last one decides.
        /// An unrecognised PermissionType leaves the result false, and any exception while reading
        /// or parsing also gives false.
        /// </summary>
        public static bool GisUserPermission(int LayerID, string PermissionType)
        {
            try
            {
                bool permission = false;
                var permissions = JsonConvert.DeserializeObject<List<GISLayerPermissionsVM>>(Preferences.Get("GisPermission", null));
                if (permissions != null)
                {
                    foreach (var item in permissions)
                    {
                        if (LayerID == item.LayerID)
                        {
                            switch (PermissionType)
                            {
                                case "Add":
                                    permission = item.AllowAdd;
                                    break;
                                case "Edit":
                                    permission = item.AllowEdit;
                                    break;
                                case "Delete":
                                    permission = item.AllowDelete;
                                    break;
                                case "Sync":
                                    permission = item.AllowSync;
                                    break;
                            }
                        }
                    }
                }
                return permission;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
