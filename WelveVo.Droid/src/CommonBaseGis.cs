/*
 * Static map helpers. They build points and symbols and turn hex strings into colours. They also
 * download parts of feature services into local geodatabase files. Parsed colours feed the symbol
 * factories, and two selectors choose a point, line or fill symbol by geometry type.
 * CreateOfflineData groups the selected layers by service and downloads one timestamped
 * geodatabase per service, one after another. It records each file path in Config.LocalGeoDBPaths
 * and in Preferences.
 */
using Android.Nfc;
using Android.Service.QuickSettings;
using Android.Util;
using Esri.ArcGISRuntime;
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Geometry;
using Esri.ArcGISRuntime.Http;
using Esri.ArcGISRuntime.Portal;
using Esri.ArcGISRuntime.Symbology;
using Esri.ArcGISRuntime.Tasks;
using Esri.ArcGISRuntime.Tasks.Geoprocessing;
using Esri.ArcGISRuntime.Tasks.Offline;
using Esri.ArcGISRuntime.UI;
using Java.Text;
using Newtonsoft.Json.Linq;
using WelveVo.Models.GIS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Java.Util.Jar.Attributes;
using Color = System.Drawing.Color;
using Exception = System.Exception;
using GraphicsOverlay = Esri.ArcGISRuntime.UI.GraphicsOverlay;
using Preferences = Xamarin.Essentials.Preferences;

namespace WelveVo.Droid
{
    public static class CommonBaseGis
    {
        /// <summary>
        /// Longitude becomes X and latitude becomes Y, in the spatial reference set by
        /// Config.Spatial_Reference.
        /// </summary>
        public static MapPoint GenerateAddressGeometry(double longitude, double latitude)
        {
            return new MapPoint(longitude, latitude, new SpatialReference(Config.Spatial_Reference));
        }

        /// <summary>
        /// Accepts "RRGGBB" or "RGB", with or without '#'. Null or empty gives Blue. Any other
        /// length throws, and non-hex digits make int.Parse throw. Example: "#abc" becomes
        /// "aabbcc", giving R=170, G=187, B=204 with full alpha.
        /// </summary>
        public static Color GetColorForMapMarker(string hexValue)//"#255652"
        {
            if (string.IsNullOrEmpty(hexValue))
            {
                return Color.Blue;
            }

            // Every '#' is removed, not only a leading one, before the length checks.
            hexValue = hexValue.Replace("#", "");

            if (hexValue.Length == 3)
            {
                // Doubles each shorthand digit, so "f0a" becomes "ff00aa".
                hexValue = new string(new[] { hexValue[0], hexValue[0], hexValue[1], hexValue[1], hexValue[2], hexValue[2] });
            }

            if (hexValue.Length != 6)
            {
                throw new Exception("Invalid hex string");
            }
            // Each pair of characters is read as one base-16 byte, 00 to ff, for 0 to 255.
            int R = int.Parse(hexValue.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            int G = int.Parse(hexValue.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            int B = int.Parse(hexValue.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

            return Color.FromArgb(R, G, B);
        }

        /// <summary>
        /// The stream must still be readable when CreateAsync reads it. The symbol is fixed at 30
        /// by 30 whatever the image size.
        /// </summary>
        public static async Task<PictureMarkerSymbol> CreatePictureMarkerSymbol(Stream resourceStream)
        {
            //Refer blog https://github.com/Esri/arcgis-runtime-samples-dotnet/blob/master/src/Xamarin.Android/Android/Samples/Symbology/ChangeGraphicSymbology/ChangeGraphicSymbology.cs
            PictureMarkerSymbol customGraphicSymbol = await PictureMarkerSymbol.CreateAsync(resourceStream);
            customGraphicSymbol.Height = 30;
            customGraphicSymbol.Width = 30;
            return customGraphicSymbol;
        }

        /// <summary>
        /// Builds a size-20 triangle filled with the given colour and outlined in solid black,
        /// width 2. A new symbol comes back on every call.
        /// </summary>
        public static SimpleMarkerSymbol GetWOSymbol(Color markerColor)
        {
            SimpleMarkerSymbol markerSymbol = new SimpleMarkerSymbol
            {
                Style = SimpleMarkerSymbolStyle.Triangle,
                Size = 20,
                Color = markerColor,
                Outline = new SimpleLineSymbol
                {
                    Style = SimpleLineSymbolStyle.Solid,
                    Color = Color.Black,
                    Width = 2
                }
            };
            return markerSymbol;
        }
        /// <summary>
        /// Builds the same triangle symbol as GetWOSymbol, as a separate instance.
        /// </summary>
        public static SimpleMarkerSymbol GetINSSymbol(Color markerColor)
        {
            SimpleMarkerSymbol markerSymbol = new SimpleMarkerSymbol
            {
                Style = SimpleMarkerSymbolStyle.Triangle,
                Size = 20,
                Color = markerColor,
                Outline = new SimpleLineSymbol
                {
                    Style = SimpleLineSymbolStyle.Solid,
                    Color = Color.Black,
                    Width = 2
                }
            };
            return markerSymbol;
        }
        /// <summary>
        /// Builds the same triangle symbol as GetWOSymbol, as a separate instance.
        /// </summary>
        public static SimpleMarkerSymbol GetCASymbol(Color markerColor)
        {
            SimpleMarkerSymbol markerSymbol = new SimpleMarkerSymbol
            {
                Style = SimpleMarkerSymbolStyle.Triangle,
                Size = 20,
                Color = markerColor,
                Outline = new SimpleLineSymbol
                {
                    Style = SimpleLineSymbolStyle.Solid,
                    Color = Color.Black,
                    Width = 2
                }
            };
            return markerSymbol;
        }
        /// <summary>
        /// Builds the same triangle symbol as GetWOSymbol, as a separate instance.
        /// </summary>
        public static SimpleMarkerSymbol GetSRSymbol(Color markerColor)
        {
            SimpleMarkerSymbol markerSymbol = new SimpleMarkerSymbol
            {
                Style = SimpleMarkerSymbolStyle.Triangle,
                Size = 20,
                Color = markerColor,
                Outline = new SimpleLineSymbol
                {
                    Style = SimpleLineSymbolStyle.Solid,
                    Color = Color.Black,
                    Width = 2
                }
            };
            return markerSymbol;
        }

        /// <summary>
        /// A size-14 filled circle with no outline, used for point and multipoint geometries.
        /// </summary>
        public static SimpleMarkerSymbol GetPointSymbol(Color markerColor)
        {
            SimpleMarkerSymbol pointSymbol = new SimpleMarkerSymbol
            {
                Style = SimpleMarkerSymbolStyle.Circle,
                Size = 14,
                Color = markerColor,
            };
            return pointSymbol;
        }

        public static SimpleLineSymbol GetLineSymbol(Color markerColor)
        {
            SimpleLineSymbol lineSymbol = new SimpleLineSymbol
            {
                Style = SimpleLineSymbolStyle.Solid,
                Color = markerColor,
                Width = 5,
            };
            return lineSymbol;
        }
        /// <summary>
        /// A solid fill with no outline set, used for polygons, envelopes and unknown geometry.
        /// </summary>
        public static SimpleFillSymbol GetFillSymbol(Color markerColor)
        {
            SimpleFillSymbol simpleFillSymbol = new SimpleFillSymbol
            {
                Color = markerColor,
                Style = SimpleFillSymbolStyle.Solid
            };
            return simpleFillSymbol;
        }

        /// <summary>
        /// Reads feature.Geometry, so the feature must carry a geometry. Polylines get a line
        /// symbol. Polygons, envelopes and unknown types get a fill symbol. Points, multipoints and
        /// any other type get a point symbol.
        /// </summary>
        public static Symbol GetMarkerSymbolForAssetFeatures(Feature feature, Color markerColor)
        {
            Symbol markerSymbol;
            switch (feature.Geometry.GeometryType)
            {
                case GeometryType.Unknown:
                    markerSymbol = GetFillSymbol(markerColor);
                    break;
                case GeometryType.Polyline://line
                    markerSymbol = GetLineSymbol(markerColor);
                    break;
                case GeometryType.Polygon:
                    markerSymbol = GetFillSymbol(markerColor);
                    break;
                case GeometryType.Point://
                    markerSymbol = GetPointSymbol(markerColor);
                    break;
                case GeometryType.Envelope:
                    markerSymbol = GetFillSymbol(markerColor);
                    break;
                case GeometryType.Multipoint:
                    markerSymbol = GetPointSymbol(markerColor);
                    break;
                default:
                    markerSymbol = GetPointSymbol(markerColor);
                    break;
            }
            return markerSymbol;
        }

        /// <summary>
        /// Uses the same type-to-symbol mapping as GetMarkerSymbolForAssetFeatures, but takes the
        /// geometry type directly, so no feature is needed.
        /// </summary>
        public static Symbol GetMarkerSymbolToHighlight(GeometryType geometryType, Color markerColor)
        {
            Symbol markerSymbol;
            switch (geometryType)
            {
                case GeometryType.Unknown:
                    markerSymbol = GetFillSymbol(markerColor);
                    break;
                case GeometryType.Polyline://line
                    markerSymbol = GetLineSymbol(markerColor);
                    break;
                case GeometryType.Polygon:
                    markerSymbol = GetFillSymbol(markerColor);
                    break;
                case GeometryType.Point://
                    markerSymbol = GetPointSymbol(markerColor);
                    break;
                case GeometryType.Envelope:
                    markerSymbol = GetFillSymbol(markerColor);
                    break;
                case GeometryType.Multipoint:
                    markerSymbol = GetPointSymbol(markerColor);
                    break;
                default:
                    markerSymbol = GetPointSymbol(markerColor);
                    break;
            }
            return markerSymbol;
        }

        /// <summary>
        /// Each distinct ResourceDefinition is one service and gets one geodatabase limited to
        /// mapVisibleArea. All selected entries for that service become its layer list. The
        /// services are processed one at a time, and a failure in any one stops the rest and
        /// reaches the caller.
        /// </summary>
        public async static Task CreateOfflineData(Envelope mapVisibleArea, List<AssetShapeFileVM> selectedOfflineLayers = null)
        {
            try
            {
                //xoffline layers,checkbox selection layers (non related tables)
                List<AssetShapeFileVM> distinctOfflineList = selectedOfflineLayers.GroupBy(x => x.ResourceDefinition).Select(f => f.FirstOrDefault()).ToList();
                //create local_geodatabase for each layers

                foreach (AssetShapeFileVM offlineLayer in distinctOfflineList)
                {
                    string mapServiceConst = "/FeatureServer";
                    // The service URL is DataSourceDefinition, then "/", then ResourceDefinition,
                    // then "/FeatureServer". For example, "A" and "B" give "A/B/FeatureServer".
                    GeodatabaseSyncTask geodbSyncTask = await GeodatabaseSyncTask.CreateAsync(new Uri(offlineLayer.DataSourceDefinition + "/" + offlineLayer.ResourceDefinition + mapServiceConst));
                    // The defaults come from the service for the visible envelope. They are then
                    // narrowed below.
                    GenerateGeodatabaseParameters generateParameters = await geodbSyncTask.CreateDefaultGenerateGeodatabaseParametersAsync(mapVisibleArea);
                    generateParameters.ReturnAttachments = false;
                    // Clearing the default layer options means only the layers picked by the user
                    // are downloaded.
                    generateParameters.LayerOptions.Clear();
                    foreach (var shapeFileVM in selectedOfflineLayers.Where(s => s.ResourceDefinition == offlineLayer.ResourceDefinition).ToList())
                    {
                        // Each matching entry adds its ShapeFileID as a layer ID. If two entries
                        // share a service, both layers end up in the same file.
                        generateParameters.LayerOptions.Add(new GenerateLayerOption(shapeFileVM.ShapeFileID));
                    }
                    string timeString = GetTimestamp(DateTime.Now);
                    // The file sits in the Personal folder and is named from a 14-digit time
                    // prefix, ResourceDefinition with its slashes removed, and ".geodatabase". For
                    // example, "a/b" becomes "ab".
                    string geoDbPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), timeString + offlineLayer.ResourceDefinition.Replace("/", "") + ".geodatabase");
                    // Removing and re-adding an existing path keeps it once in the list and moves
                    // it to the end.
                    if (Config.LocalGeoDBPaths.Any(t => t == geoDbPath))
                    {
                        Config.LocalGeoDBPaths.Remove(geoDbPath);
                    }
                    Config.LocalGeoDBPaths.Add(geoDbPath);
                    // The key is "GeoDatabase" plus ResourceDefinition, so each download
                    // overwrites the stored path for that service.
                    Preferences.Set("GeoDatabase" + offlineLayer.ResourceDefinition, geoDbPath);
                    GenerateGeodatabaseJob generateGeodatabaseJob = geodbSyncTask.GenerateGeodatabase(generateParameters, geoDbPath);
                    generateGeodatabaseJob.JobChanged += OnGenerateGdbJobChanged;
                    // Awaiting the result finishes one file before the next service starts. A
                    // failed job throws here.
                    await generateGeodatabaseJob.GetResultAsync();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Logs each job change to the console. An Error is reported before the status is checked,
        /// and every status other than Succeeded or Failed prints "still running".
        /// </summary>
        private static void OnGenerateGdbJobChanged(object sender, EventArgs e)
        {
            try
            {
                // The handler is only attached to GenerateGeodatabaseJob instances, so the cast
                // matches the sender.
                GenerateGeodatabaseJob generateGdbJob = sender as GenerateGeodatabaseJob;
                // Check for job failure (writing the output was denied e.g.)
                if (generateGdbJob.Error != null)
                {
                    Console.WriteLine("Error creating geodatabase: " + generateGdbJob.Error.Message);
                    return;
                }
                else if (generateGdbJob.Status == JobStatus.Succeeded)
                {
                    Console.WriteLine("Created local geodatabase.");
                }
                else if (generateGdbJob.Status == JobStatus.Failed)
                {
                    Console.WriteLine("Unable to create local geodatabase.");
                }
                else
                {
                    Console.WriteLine("still running");
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        public static string GetTimestamp(DateTime value)
        {
            // Gives 14 digits, 24-hour and ordered by time. Calls within the same second give the
            // same string.
            return value.ToString("yyyyMMddHHmmss");
        }
    }
}
