/*
 * Static map setup helpers sharing process-wide state. They add a certificate check to
 * ServicePointManager. They register the ArcGIS token server and a credential with the
 * AuthenticationManager, retrying once on a WebException. They also turn the user's stored basemap
 * key into a Map, fill the key-to-display-name list of basemaps, and create the geocoding
 * LocatorTask. Registration inside AddCredentials comes before the credential lookup, so token
 * generation knows which token service to use.
 */
using Android.App;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Mapping;
using Esri.ArcGISRuntime.Security;
using AuthenticationManager = Esri.ArcGISRuntime.Security.AuthenticationManager;
using Esri.ArcGISRuntime.Tasks;
using Esri.ArcGISRuntime.Tasks.Geocoding;
using FluentValidation;
using WelveVo.Common;
using WelveVo.Models.GIS;
using WelveVo.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace WelveVo.Droid
{
    public static class MapHelper
    {
        /// <summary>
        /// Keys match the cases in SetBaseMap, and values are display names. "custom" is handled by
        /// SetBaseMap but is not offered in this list.
        /// </summary>
        public static Dictionary<string, string> baseMaps = new Dictionary<string, string>();
        public static string customBasemapName = string.Empty;
        public static void CertificateSetup()
        {
            // The callback is process-wide and accepts a certificate only when SslPolicyErrors is
            // None. Each call to CertificateSetup attaches one more handler.
            ServicePointManager.ServerCertificateValidationCallback +=
                (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
        }
        /// <summary>
        /// The credential generated by the most recent AddCredentials call that needed one. It
        /// stays unchanged when a credential for DataSourceDefination was already present.
        /// </summary>
        public static TokenCredential credential = null;
        /// <summary>
        /// Set only while the single retry runs. It is reset in finally, so a later call can retry
        /// again.
        /// </summary>
        private static bool retryingCredentials = false;
        /// <summary>
        /// The server is registered only if unknown. A credential is generated with
        /// Config.EsriUserName and Config.EsriPassword only if none exists for
        /// DataSourceDefination. ExceptionDispatchInfo keeps the original stack trace when the
        /// error is rethrown after the catch block.
        /// </summary>
        public async static Task AddCredentials()
        {
            ExceptionDispatchInfo capturedException = null;
            try
            {
                ServerInfo newServerInfo = new ServerInfo
                {
                    ServerUri = new Uri(Config.EsriUrl),
                    TokenAuthenticationType = TokenAuthenticationType.ArcGISToken,
                    TokenServiceUri = new Uri(Config.EsriTokenUrl)
                };
                // Call AuthenticationManager.Current.RegisterServer to indicate challenge handler should use token authentication
                //  - ServiceInfo must be provided to indicate the URI to be used and the authentication type
                // Note: this should be done once, when the app starts (and not every time a service is accessed).
                if (AuthenticationManager.Current.FindServerInfo(new System.Uri(Config.EsriUrl)) == null)
                {
                    // Registration happens at most once per server URI, because FindServerInfo is
                    // checked first.
                    AuthenticationManager.Current.RegisterServer(newServerInfo);
                }
                //if Token is blank or empty, first time user has logged in

                if (AuthenticationManager.Current.FindCredential(new System.Uri(Config.DataSourceDefination)) == null)
                {
                    // Needs the token service to be reachable. A network failure here is the
                    // WebException that triggers the retry below.
                    credential = await AuthenticationManager.Current.GenerateCredentialAsync(new System.Uri(Config.DataSourceDefination), Config.EsriUserName, Config.EsriPassword);
                    AuthenticationManager.Current.AddCredential(credential);
                }
            }
            catch (Exception ex)
            {
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }
            if (capturedException != null)
            {
                // Only a WebException triggers a retry, and only one retry is made; a failure
                // during that retry is rethrown to the caller.
                if (capturedException.SourceException.GetType().ToString() == "System.Net.WebException" && !retryingCredentials)
                {
                    // Example: the first WebException sets the flag and recurses. A second
                    // WebException then sees the flag and rethrows, finally clears the flag, and
                    // the error reaches the caller.
                    retryingCredentials = true;
                    try
                    {
                        await AddCredentials();
                    }
                    finally
                    {
                        retryingCredentials = false;
                    }
                }
                else
                {
                    capturedException.Throw();
                }
            }

        }
        /// <summary>
        /// Turns the user's stored basemap key into a Map centred with Y as latitude and X as
        /// longitude, at Config.Map_Level_Of_Detail. A null or unknown key falls to default and
        /// gives Streets.
        /// </summary>
        public static async Task<Map> SetBaseMap(MapPoint centerLocation)
        {
            String userMapBasemap = await GisService.Instance.GetUserBaseMap();
            switch (userMapBasemap)
            {
                case "dark-gray":
                    return new Map(BasemapType.DarkGrayCanvasVector, centerLocation.Y, centerLocation.X, Config.Map_Level_Of_Detail);
                case "gray":
                    return new Map(BasemapType.LightGrayCanvas, centerLocation.Y, centerLocation.X, Config.Map_Level_Of_Detail);
                case "hybrid":
                    return new Map(BasemapType.ImageryWithLabels, centerLocation.Y, centerLocation.X, Config.Map_Level_Of_Detail);
                case "national-geographic":
                    return new Map(BasemapType.NationalGeographic, centerLocation.Y, centerLocation.X, Config.Map_Level_Of_Detail);
                case "noBaseMap":
                    // "noBaseMap" gives an empty map in the Config spatial reference, opened at
                    // centerLocation at scale 70000 instead of a level of detail.
                    Viewpoint viewpoint = new Viewpoint(centerLocation, 70000);
                    return new Map(new SpatialReference(Config.Spatial_Reference)) { InitialViewpoint = viewpoint };
                case "oceans":
                    return new Map(BasemapType.Oceans, centerLocation.Y, centerLocation.X, Config.Map_Level_Of_Detail);
                case "osm":
                    // "osm" and "streets" both produce the Streets basemap.
                    return new Map(BasemapType.Streets, centerLocation.Y, centerLocation.X, Config.Map_Level_Of_Detail);
                case "satellite":
                    return new Map(BasemapType.Imagery, centerLocation.Y, centerLocation.X, Config.Map_Level_Of_Detail);
                case "streets":
                    return new Map(BasemapType.Streets, centerLocation.Y, centerLocation.X, Config.Map_Level_Of_Detail);
                case "terrain":
                    return new Map(BasemapType.TerrainWithLabels, centerLocation.Y, centerLocation.X, Config.Map_Level_Of_Detail);
                case "topo":
                    return new Map(BasemapType.Topographic, centerLocation.Y, centerLocation.X, Config.Map_Level_Of_Detail); 
                case "custom":
                    // "custom" uses a map image layer from Config.DataSourceDefination2 and
                    // ignores centerLocation.
                    return new Map(new Basemap(new ArcGISMapImageLayer(new Uri(Config.DataSourceDefination2))));                    
                default:
                    return new Map(BasemapType.Streets, centerLocation.Y, centerLocation.X, Config.Map_Level_Of_Detail);
            }
        }

        public static void SetBaseMapOptions()
        {
            // Replacing the dictionary first stops repeated calls from throwing on duplicate keys.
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

        public static async Task<LocatorTask> InitializeGeoCodeTask()
        {
            // Config.GeoCodeUrl wins when set. Config.GEOCODE_URI is used only when it is null or
            // empty.
            return await LocatorTask.CreateAsync(new Uri(string.IsNullOrEmpty(Config.GeoCodeUrl) ? Config.GEOCODE_URI : Config.GeoCodeUrl));
        }

        public static async Task<TokenCredential> GetCredential(Uri credentialServiceType)
        {
            // Unlike AddCredentials, this uses the ESRI_SERVICE account, and the credential is
            // neither added to AuthenticationManager nor stored.
            return await AuthenticationManager.Current.GenerateCredentialAsync(credentialServiceType, Config.ESRI_SERVICE_USERNAME, Config.ESRI_SERVICE_PASSWORD);
        }
    }
}
