/*
 * Finds one feature on an ArcGIS feature or map service by a unique column value and keeps it,
 * with its table and layer, in static fields. It then lets callers list, fetch, add and delete
 * that feature's attachments and write edited form values back to it. HasAttachment must run first
 * because it sets featureTable and arcGISFeature, which every later method dereferences.
 * LoadAttachments fills attachments, and GetBitmap and DeleteAttachment index that list by
 * position; imageBytes caches downloaded bytes under the same positions. Add and delete push the
 * edit to the service through ApplyEditAsync, then reload the list so positions match the server
 * again.
 */
using Esri.ArcGISRuntime.Data;
using Esri.ArcGISRuntime.Mapping;
using System;
using System.Collections.Generic;
using Android.Graphics;
using WelveVo.Models.GIS;
using WelveVo.Services;
using System.Threading.Tasks;
using System.Linq;
using Esri.ArcGISRuntime.Security;
using WelveVo.Models.Common;
using Android.Views;
using Android.Widget;
using System.Globalization;

namespace WelveVo.Droid
{
    public static class EsriAttachmentHelper
    {
        /// <summary>
        /// Replaced as a whole by LoadAttachments, so positions always refer to the most recently
        /// loaded list.
        /// </summary>
        public static List<Attachment> attachments = new List<Attachment>();
        /// <summary>
        /// Caches decoded image bytes at the index of each attachment's position, and GetBitmap
        /// indexes this list by attachment position.
        /// </summary>
        public static List<byte[]> imageBytes = new List<byte[]>(); 
        /// <summary>
        /// Set by HasAttachment and used by ApplyEditAsync to stage and send edits.
        /// </summary>
        public static ServiceFeatureTable featureTable;
        public static QueryParameters queryParams;
        /// <summary>
        /// Holds the last feature returned by the HasAttachment query.
        /// </summary>
        public static Feature feature;
        /// <summary>
        /// The same object as feature cast with as, so it is null when the result is not an
        /// ArcGISFeature; the edit and attachment methods all read it.
        /// </summary>
        public static ArcGISFeature arcGISFeature;
        public static FeatureLayer featureLayer;
        public static int shapeFileID = 0;
        /// <summary>
        /// Layer index resolved by name in HasAttachment; if no layer name matches, it keeps its
        /// previous value, which is 0 after ClearStaticVariables.
        /// </summary>
        public static int layerID = 0;
        /// <summary>
        /// Filled by AddAuthentication only when a username and password are given, otherwise it
        /// keeps its previous value; it is passed to GetAllGISLayers.
        /// </summary>
        public static string tokenEsri = string.Empty;

        public static GISAllLayersVM gisAllLayers;

        /// <summary>
        /// Returns false early when the unique column or value is empty, and on any exception. The
        /// order of steps is fixed: authenticate, list the service's layers, resolve the layer id
        /// by name, load the table, then query and select the feature. The result is the table's
        /// HasAttachments flag, so it reports whether the layer supports attachments, not how many
        /// this feature has.
        /// </summary>
        public static async Task<bool> HasAttachment(AssetShapeFileVM variables)
        {
            try
            {
                GisService gisService = GisService.Instance;

                if (string.IsNullOrEmpty(variables.UniqueColumnName) || string.IsNullOrEmpty(variables.UniqueValue))
                {
                    return false;
                }

                featureTable = new ServiceFeatureTable();
                // Single quotes in the value are doubled so it stays inside the literal; for
                // example, column NAME with value O'Neil gives NAME = 'O''Neil'.
                queryParams = new QueryParameters { WhereClause = variables.UniqueColumnName + " = '" + variables.UniqueValue.Replace("'", "''") + "'" };
                shapeFileID = variables.ShapeFileID;

                string serverType = variables.FeatureService ? "FeatureServer" : "MapServer";

                string tokenUrl;

                // Because a fallback is filled in here, AddAuthentication takes its
                // explicit-token-URL branch unless Config.EsriTokenUrl is itself empty.
                if (string.IsNullOrEmpty(variables.TokenURL))
                {
                    tokenUrl = Config.EsriTokenUrl;
                }
                else
                {
                    tokenUrl = variables.TokenURL;
                }

                // Must complete before the layer listing, because tokenEsri, which it sets, is
                // sent with that request.
                await AddAuthentication(variables.ArcGISUserName, variables.ArcGISPassword, variables.DataSourceDefinition, tokenUrl, variables.ArcGISOnline);
                
                // The service URL is DataSourceDefinition, then ResourceDefinition, then
                // /FeatureServer or /MapServer.
                gisAllLayers = await gisService.GetAllGISLayers(variables.DataSourceDefinition + variables.ResourceDefinition + "/" + serverType, tokenEsri);
                // Takes the first layer whose name exactly equals ShapeFileName; the match is
                // case-sensitive.
                var layer = gisAllLayers.layers.ToList().Where(l => l.name == variables.ShapeFileName).FirstOrDefault();

                if (layer != null)
                {
                    layerID = layer.id;
                }

                // Rebuilds the table against the layer endpoint, which is the service URL followed
                // by /layerID.
                featureTable = new ServiceFeatureTable(new Uri(variables.DataSourceDefinition + variables.ResourceDefinition + "/" + serverType + "/" + layerID.ToString()));

                await featureTable.LoadAsync();

                if (featureTable.LoadStatus == Esri.ArcGISRuntime.LoadStatus.Loaded)
                {
                    System.Collections.Generic.IReadOnlyList<Feature> qResults = await featureTable.QueryFeaturesAsync(queryParams, QueryFeatureFields.LoadAll);

                    // Find the required feature
                    System.Collections.Generic.IEnumerator<Feature> enumFeatures = qResults.GetEnumerator();
                    // The loop leaves feature set to the last result; when the query returns
                    // nothing, feature keeps whatever it held before.
                    while (enumFeatures.MoveNext()) { feature = enumFeatures.Current; }

                    // Clear map markers and create a new layer
                    if (featureLayer != null)
                    {
                        // The previous layer's selection is cleared before the field is replaced
                        // by a new layer over the freshly loaded table.
                        featureLayer.ClearSelection();
                    }

                    featureLayer = new FeatureLayer(featureTable);

                    featureLayer.SelectFeature(feature);
                    arcGISFeature = feature as ArcGISFeature;
                }
                return featureTable.HasAttachments;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs only when both the username and the password are non-empty. It registers the server
        /// with the runtime's AuthenticationManager, fetches a raw token into tokenEsri, then
        /// generates and adds a runtime credential. The stored password is decrypted with
        /// AESEncrypt.DecryptStringAES for each of the two requests. It returns esriUrl, which the
        /// on-premises branch may have shortened.
        /// </summary>
        private static async Task<string> AddAuthentication(string esriUsername, string esriPassword, string esriUrl, string tokenUrl, bool isArcGisOnline)
        {
            if (!string.IsNullOrEmpty(esriUsername) && !string.IsNullOrEmpty(esriPassword))
            {
                string authUrl = esriUrl;
                // An explicit token URL wins, and the credential is also generated against it.
                if (!string.IsNullOrEmpty(tokenUrl))
                {
                    authUrl = tokenUrl;
                }
                else if (isArcGisOnline)
                {
                    // ArcGIS Online: the token service is esriUrl plus /tokens/, and the
                    // credential is generated against Config.ArcGisAuthUrl.
                    tokenUrl = esriUrl + "/tokens/";
                    authUrl = Config.ArcGisAuthUrl;
                }
                else 
                {
                    // On-premises: removing /rest/services puts the token service at the server
                    // root, so a path ending in /arcgis/rest/services becomes /arcgis/tokens/.
                    esriUrl = esriUrl.Replace("/rest/services", "");
                    tokenUrl = esriUrl + "/tokens/";
                }

                // new Uri throws on a malformed URL; in HasAttachment that exception ends in a
                // false result.
                var serverInfo = new ServerInfo
                {
                    ServerUri = new Uri(esriUrl),
                    TokenAuthenticationType = TokenAuthenticationType.ArcGISToken,
                    TokenServiceUri = new Uri(tokenUrl)
                };

                // register the server with the AuthenticationManager
                AuthenticationManager.Current.RegisterServer(serverInfo);

                var server = isArcGisOnline ? "https://www.arcgis.com" : esriUrl;
                var url = !string.IsNullOrEmpty(tokenUrl) ? tokenUrl : (server.Replace("/rest/services", "") + (isArcGisOnline ? "/sharing/rest/generateToken" : "/tokens/generateToken"));
                // The host part of esriUrl is passed as the last argument of the token request.
                var tokenResponse = await GisService.Instance.GetGISToken(url, esriUsername, AESEncrypt.DecryptStringAES(esriPassword), (new Uri(esriUrl)).Host);
                tokenEsri = tokenResponse.token;

                // This second credential goes through AuthenticationManager so the runtime can
                // attach tokens to the feature table requests that follow.
                var tokenCredential = await AuthenticationManager.Current.GenerateCredentialAsync(new Uri(authUrl), esriUsername, AESEncrypt.DecryptStringAES(esriPassword));

                AuthenticationManager.Current.AddCredential(tokenCredential);
            }
            return esriUrl;
        }

        /// <summary>
        /// Requires arcGISFeature to be set, and rethrows any failure; it replaces the list
        /// reference rather than refilling it.
        /// </summary>
        public static async Task LoadAttachments()
        {
            try
            {
                attachments = (await arcGISFeature.GetAttachmentsAsync()).ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the shared list itself, not a copy; after the next LoadAttachments a caller
        /// still holding this reference sees the old list.
        /// </summary>
        public static List<Esri.ArcGISRuntime.Data.Attachment> GetAttachments()
        {
            try
            {
                return attachments;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Serves cached bytes first; otherwise it downloads the attachment when Size is positive,
        /// caches the bytes and decodes them to the requested width and height. It returns null for
        /// an empty attachment and on any exception, which includes a position outside the
        /// attachments list.
        /// </summary>
        public static async Task<Android.Graphics.Bitmap> GetBitmap(int position, int width, int height)
        {
            try
            {
                if (imageBytes.Count > position && imageBytes[position] != null && imageBytes[position].Count() > 0)
                {
                    // A cache hit needs the slot to exist and hold a non-empty array, so a null
                    // placeholder or a zero-length entry falls through to a new download.
                    return AttachmentHelper.DecodeByteArray(imageBytes[position], width, height);
                }

                if (attachments[position].Size > 0)
                {
                    var stream = await attachments[position].GetDataAsync();
                    if (stream != null)
                    {
                        // The buffer is sized from stream.Length, so its length equals the stream
                        // length.
                        var byteArray = new byte[stream.Length];
                        // The array is stored at the position index, with empty slots filled by
                        // null until that index exists.
                        while (imageBytes.Count <= position) { imageBytes.Add(null); }
                        // The array is cached before Read fills it; the cache and the decoder
                        // share the same array reference. For example, with two cached slots and
                        // position 4, the loop adds nulls at 2, 3 and 4, and the array goes in
                        // slot 4.
                        imageBytes[position] = byteArray;
                        stream.Read(byteArray, 0, byteArray.Length);
                        return AttachmentHelper.DecodeByteArray(byteArray, width, height);
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Each dictionary key is an Android view id written as a string and parsed with int.Parse.
        /// Item1 is the attribute name and Item2 the type name; Item3 selects entries to copy, and
        /// Item4 chooses a Spinner over an EditText. Empty input leaves the attribute unchanged.
        /// Any parse or lookup failure is rethrown, and attributes set earlier in the loop stay set
        /// on arcGISFeature.
        /// </summary>
        public static void GetUpdatedCustomFields(Dictionary<string, Tuple<string, string, bool, bool>> customFieldDictionary, View _view)
        {
            try
            {
                foreach (var keyValue in customFieldDictionary)
                {
                    if (keyValue.Value.Item3)
                    {
                        string value = string.Empty;
                        if (keyValue.Value.Item4)
                        {
                            // A spinner supplies the string form of its selected item.
                            value = _view.FindViewById<Spinner>(int.Parse(keyValue.Key)).SelectedItem.ToString();

                        }
                        else
                        {
                            value = _view.FindViewById<EditText>(int.Parse(keyValue.Key)).Text;
                        }
                        switch (keyValue.Value.Item2)
                        {
                            // All three float type names store a float parsed with the current
                            // culture.
                            case "Float":
                            case "Float32":
                            case "Float64":
                                {
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        arcGISFeature.Attributes[keyValue.Value.Item1] = float.Parse(value);
                                    }
                                    break;
                                }
                            case "Integer":
                            case "Int32":
                            case "Int64":
                            case "Int16":
                                {
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        // Int16, Int32 and Int64 each get a matching numeric type,
                                        // while "Integer" falls through to int; for example,
                                        // "Int64" with 5000000000 stores a long.
                                        if (keyValue.Value.Item2 == "Int16")
                                        {
                                            arcGISFeature.Attributes[keyValue.Value.Item1] = Int16.Parse(value);
                                        }
                                        else if (keyValue.Value.Item2 == "Int32")
                                        {
                                            arcGISFeature.Attributes[keyValue.Value.Item1] = Int32.Parse(value);
                                        }
                                        else if (keyValue.Value.Item2 == "Int64")
                                        {
                                            arcGISFeature.Attributes[keyValue.Value.Item1] = Int64.Parse(value);
                                        }
                                        else
                                        {
                                            arcGISFeature.Attributes[keyValue.Value.Item1] = int.Parse(value);
                                        }
                                    }
                                    break;
                                }
                            case "Double":
                            case "Double64":
                                {
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        arcGISFeature.Attributes[keyValue.Value.Item1] = double.Parse(value);
                                    }
                                    break;
                                }
                            case "Date":
                                {
                                    if (value != null && !string.IsNullOrEmpty(value))
                                    {
                                        // Text must match MM/dd/yy exactly, with a two-digit year
                                        // and the invariant culture, or ParseExact throws a
                                        // FormatException.
                                        DateTime dateValue = DateTime.ParseExact(value, "MM/dd/yy", CultureInfo.InvariantCulture);
                                        arcGISFeature.Attributes[keyValue.Value.Item1] = dateValue;
                                    }
                                    break;
                                }
                            // Any other type name, such as a text field, stores the raw string.
                            default:
                                {
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        arcGISFeature.Attributes[keyValue.Value.Item1] = value;
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs in two steps, and the order is required. UpdateFeatureAsync first stages the change
        /// in the table, and ApplyEditsAsync then sends the staged edits to the service. Refresh
        /// runs last to reload the feature. A failed step throws at its await and is rethrown to
        /// the caller.
        /// </summary>
        public static async Task ApplyEditAsync()
        {
            try
            {
                //First we update the feature on the local feature table (note: this is wihtout updateing the service)
                Task updateResult = featureTable.UpdateFeatureAsync(arcGISFeature);
                await updateResult;

                if (updateResult.IsCompletedSuccessfully)
                {
                    if (featureTable != null)
                    {
                        Task<IReadOnlyList<EditResult>> result = featureTable.ApplyEditsAsync();
                        await result;
                        if (result.IsCompletedSuccessfully)
                        {
                            arcGISFeature.Refresh();
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Does nothing when the feature does not allow attachment edits. Otherwise selectedImage
        /// becomes the attachment name and the content type defaults to image/jpeg. The edit is
        /// sent, then the list is reloaded so positions match the server.
        /// </summary>
        public static async Task Addattachment(string selectedImage, byte[] attachmentData, string contentType = "image/jpeg")
        {
            try
            {
                if (arcGISFeature.CanEditAttachments)
                {
                    Task<Attachment> addResult = arcGISFeature.AddAttachmentAsync(selectedImage, contentType, attachmentData);
                    await addResult;

                    if (addResult.IsCompletedSuccessfully)
                    {
                        await ApplyEditAsync();
                        await LoadAttachments();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// ElementAtOrDefault turns an out-of-range position into null, so an invalid index or a
        /// feature without attachment editing returns false. A true result comes only after the
        /// delete has been sent and the list reloaded.
        /// </summary>
        public static async Task<bool> DeleteAttachment(int position)
        {
            try
            {
                if (arcGISFeature.CanEditAttachments && attachments.ElementAtOrDefault(position) != null)
                {
                    Task deleteResult = arcGISFeature.DeleteAttachmentAsync(attachments[position]);
                    await deleteResult;

                    if (deleteResult.IsCompletedSuccessfully)
                    {
                        await ApplyEditAsync();
                        await LoadAttachments();
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Resets the shared feature state and both caches, but leaves tokenEsri and gisAllLayers
        /// as they are.
        /// </summary>
        public static void ClearStaticVariables()
        {
            featureTable = null;
            queryParams = null;
            feature = null;
            arcGISFeature = null;
            featureLayer = null;
            attachments.Clear();
            shapeFileID = 0;
            layerID = 0;
            imageBytes.Clear();
        }

        /// <summary>
        /// Code to get list of layer(FeatureType) for WO,SR,Asset created on server side
        /// </summary>
        /// <returns>
        /// A dictionary of LookupVM lists keyed by the type id field.
        /// </returns>
        public static Dictionary<string, List<LookupVM>> GetOptionValue()
        {
            try
            {
                var layerVClist = new List<LookupVM>();
                var layers = new Dictionary<string, List<LookupVM>>();
                // The null-conditional cast makes a missing feature, or a table that is not a
                // ServiceFeatureTable, produce an empty dictionary.
                var featureTbl = arcGISFeature?.FeatureTable as ServiceFeatureTable;
                if (featureTbl != null && featureTbl.FeatureTypes != null && featureTbl.FeatureTypes.Count > 0)
                {
                    // Ids are sequential positions (0, 1, 2, …) in FeatureTypes order, not the
                    // types' own ids.
                    int i = 0;
                    foreach (FeatureType type in featureTbl.FeatureTypes)
                    {
                        layerVClist.Add(new LookupVM()
                        {
                            Text = type.Name.ToLower().Contains("null") ? string.Empty : type.Name,
                            Id = i++
                        });
                    }
                    // The result holds at most one entry, keyed by the table's TypeIdField.
                    layers.Add(featureTbl.TypeIdField, layerVClist);
                }
                return layers;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
