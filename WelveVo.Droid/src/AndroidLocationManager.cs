/*
 * Finds the map's starting point. It begins with the coordinates held in Config. When location is
 * off and the map is online, it geocodes the user's saved default address, or the configured
 * default address if none is saved. It then writes the result back into Config.Longitude and
 * Config.Latitude.
 */
using Android.App;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Tasks.Geocoding;
using WelveVo.Helpers;
using WelveVo.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace WelveVo.Droid
{
    public class AndroidLocationManager 
    {
        LookupService lookupService;

        public AndroidLocationManager()
        {
            lookupService = LookupService.Instance;
        }
        /// <summary>
        /// Holds the point produced by the most recent GetDefaultLocation call.
        /// </summary>
        Esri.ArcGISRuntime.Geometry.MapPoint location;

        public async Task<MapPoint> GetDefaultLocation()
        {
            try
            {
                // Config coordinates are the fallback, so a failed or empty geocode still returns
                // a usable point.
                location = new Esri.ArcGISRuntime.Geometry.MapPoint(Config.Longitude, Config.Latitude, new SpatialReference(Config.Spatial_Reference));

                if (Config.IsLocationOn == false && Config.isMapOffline == false)
                {
                    string defaultAddress = Config.Default_Quarevik_Address;
                    var mLocatorTask = await MapHelper.InitializeGeoCodeTask();

                    // An empty or null saved address falls back to
                    // Config.Default_Quarevik_Address.
                    string GetUserDefaultAddress = QuarevikAMMapPreferences.GetDefaultAddress();

                    if (String.IsNullOrEmpty(GetUserDefaultAddress))
                    {
                        defaultAddress = Config.Default_Quarevik_Address;
                    }
                    else
                    {
                        defaultAddress = GetUserDefaultAddress;
                    }

                    var results = await mLocatorTask.GeocodeAsync(defaultAddress);
                    if (results != null && results.Any())
                    {
                        // Only the first candidate is used. With no candidates, the Config point
                        // from above is kept.
                        location = results[0].DisplayLocation;
                    }

                    // Storing the result in Config makes the next call start from the geocoded
                    // point.
                    Config.Longitude = location.X;
                    Config.Latitude = location.Y;
                }
                return location;        
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
