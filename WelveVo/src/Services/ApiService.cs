/*
 * Wraps one shared HttpClient to call the app's server and external endpoints, and turns JSON
 * responses into typed models. Callers reach it through the lazily created Instance.
 * GetAuthenticationToken is meant to run first, because it starts the session stopwatch in
 * Config.spt and sets Config.PROTOCOL, which every server URL is built from. Most server calls
 * follow the same path: a session timeout check, a connectivity check, a bearer token from
 * Preferences, the request, ProcessResponse to turn error statuses into QuarevikAMException, and
 * DeserializeResponse to read the body. Headers live on the shared client, so values set by one
 * call stay in place for later calls until the External methods clear them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using WelveVo.Helpers;
using WelveVo.Models;
using WelveVo.Models.Common;
using WelveVo.Models.GIS;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace WelveVo.Services
{
    public class ApiService
    {
        #region Private Variables

        private static ApiService _Instance;
        /// <summary>
        /// Single client for all requests. Its DefaultRequestHeaders are shared state, so the
        /// Accept, Accept-Encoding and Authorization values set by one method are sent on every
        /// later request until ExternalGetAsync or ExternalPostAsync clears them.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Json.NET serializer with default settings, reused by DeserializeResponse for every
        /// response.
        /// </summary>
        private JsonSerializer _serializer;

        #endregion

        #region Public Properties

        /// <summary>
        /// Builds one ApiService on the first read and returns that same instance afterwards, so
        /// all callers share one client and its headers.
        /// </summary>
        public static ApiService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ApiService();
                }
                return _Instance;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Signs in over GET and returns the server's login result. It restarts the session clock
        /// by replacing Config.spt with a fresh running Stopwatch. It also sets Config.PROTOCOL
        /// from the "IsSSL" preference, falling back to Config.HTTP, so the other methods build
        /// their URLs with the protocol chosen here.
        /// </summary>
        public async Task<LoginResultVM> GetAuthenticationToken(string username, string password)
        {
            try
            {
                Config.spt = new Stopwatch();
                Config.spt.Start();
                Config.PROTOCOL = Preferences.Get("IsSSL", Config.HTTP);

                // The protocol, server address and Config.AUTH_URL are joined first, and the
                // result is used as the format pattern. Placeholders {0} and {1} in it receive the
                // username and the URL-encoded password. Encoding stops characters such as & or #
                // in a password from splitting the query string.
                var uriString = string.Format(Config.PROTOCOL + Preferences.Get("ServerUrl", string.Empty) + Config.AUTH_URL, username, WebUtility.UrlEncode(password));
                // Add appends rather than replaces, so each login adds these values to the shared
                // default headers again.
                _httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
                _httpClient.DefaultRequestHeaders.Add("Accept-Encoding", "gzip");

                HttpResponseMessage responseMessage;
                responseMessage = await _httpClient.GetAsync(uriString);

                // ProcessResponse is not called here, so the body is deserialized whatever the
                // status code and an error body reaches the caller as a LoginResultVM.
                return await DeserializeResponse<LoginResultVM>(responseMessage);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the ADFS login model as JSON and parses the login result. It does not set
        /// Config.PROTOCOL itself, so the URL uses whatever value Config.PROTOCOL holds at that
        /// point.
        /// </summary>
        public async Task<LoginResultVM> GetADFSAuthenticationToken(LoginADFSRequestVM loginRequestVM)
        {
            try
            {
                if (QuarevikAMConnectivity.IsConnected())
                {
                    var uriString = string.Format("{0}{1}", Config.PROTOCOL + Preferences.Get("ServerUrl", string.Empty), Config.ADFSAuthUrl);
                    var jsonContent = JsonConvert.SerializeObject(loginRequestVM);
                    HttpResponseMessage responseMessage = await _httpClient.PostAsync(uriString, new StringContent(jsonContent, Encoding.UTF8, "application/json"));

                    // Any non-2xx status throws HttpRequestException here, before ProcessResponse
                    // can map it. A 2xx other than 200 or 204 then fails inside ProcessResponse
                    // with the default error message.
                    responseMessage.EnsureSuccessStatusCode();
                    var content = await ProcessResponse(responseMessage);
                    // ProcessResponse returns the body text for 200 and an empty string for 204.
                    // That text is parsed with JsonConvert rather than the shared serializer.
                    return JsonConvert.DeserializeObject<LoginResultVM>(content);
                }
                else
                {
                    throw new QuarevikAMConnectivityException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Authenticated GET against the configured server, where url is a path appended to the
        /// protocol and server address. For url "/api/items" the request goes to Config.PROTOCOL +
        /// ServerUrl + "/api/items". PostAsync, PutAsync and DeleteAsync follow the same steps:
        /// timeout check, connectivity check, bearer header, request, status mapping,
        /// deserialization.
        /// </summary>
        public async Task<T> GetAsync<T>(string url)
        {
            try
            {
                // Updates SessionTimeoutFlag and restarts the clock while the session is live. It
                // does not stop the request in either case.
                this.SessionTimeoutCheck();
                var uriString = string.Format("{0}{1}", Config.PROTOCOL + Preferences.Get("ServerUrl", string.Empty), url);

                // When offline, throws QuarevikAMConnectivityException without touching the
                // network, which keeps lost connectivity apart from server errors.
                if (QuarevikAMConnectivity.IsConnected())
                {
                    // The token is read from Preferences on every call and replaces any earlier
                    // Authorization header, so a newly stored token is used on the next request.
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", Preferences.Get("Token", string.Empty));
                    HttpResponseMessage response = await _httpClient.GetAsync(uriString);
                    // Called only to throw on error statuses. The string it returns is discarded,
                    // and the body is read again as a stream below.
                    await ProcessResponse(response);
                    return await DeserializeResponse<T>(response);
                }
                else
                {
                    throw new QuarevikAMConnectivityException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Authenticated POST of an already serialized JSON string, sent as UTF-8 application/json
        /// to a server path as in GetAsync.
        /// </summary>
        public async Task<T> PostAsync<T>(string url, string postData)
        {
            try
            {
                this.SessionTimeoutCheck();
                this.SetActivityFeedHeader();
                if (QuarevikAMConnectivity.IsConnected())
                {
                    var uriString = string.Format("{0}{1}", Config.PROTOCOL + Preferences.Get("ServerUrl", string.Empty), url);
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", Preferences.Get("Token", string.Empty));
                    HttpResponseMessage response = await _httpClient.PostAsync(uriString, new StringContent(postData, Encoding.UTF8, "application/json"));
                    await ProcessResponse(response);
                    return await DeserializeResponse<T>(response);
                }
                else
                {
                    throw new QuarevikAMConnectivityException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same flow as PostAsync but with PUT; postData must already be JSON text.
        /// </summary>
        public async Task<T> PutAsync<T>(string url, string postData)
        {
            try
            {
                this.SessionTimeoutCheck();
                this.SetActivityFeedHeader();
                if (QuarevikAMConnectivity.IsConnected())
                {
                    var uriString = string.Format("{0}{1}", Config.PROTOCOL + Preferences.Get("ServerUrl", string.Empty), url);
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", Preferences.Get("Token", string.Empty));
                    HttpResponseMessage response = await _httpClient.PutAsync(uriString, new StringContent(postData, Encoding.UTF8, "application/json"));
                    await ProcessResponse(response);
                    return await DeserializeResponse<T>(response);
                }
                else
                {
                    throw new QuarevikAMConnectivityException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Authenticated DELETE that deserializes the JSON reply into T. DeleteByteAsync is the
        /// variant that reports only success.
        /// </summary>
        public async Task<T> DeleteAsync<T>(string url)
        {
            try
            {
                this.SessionTimeoutCheck();
                this.SetActivityFeedHeader();
                if (QuarevikAMConnectivity.IsConnected())
                {
                    var uriString = string.Format("{0}{1}", Config.PROTOCOL + Preferences.Get("ServerUrl", string.Empty), url);
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", Preferences.Get("Token", string.Empty));
                    HttpResponseMessage response = await _httpClient.DeleteAsync(uriString);
                    await ProcessResponse(response);
                    return await DeserializeResponse<T>(response);
                }
                else
                {
                    throw new QuarevikAMConnectivityException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Downloads raw bytes from a server path with the bearer token. GetByteArrayAsync throws
        /// HttpRequestException for a non-success status, so ProcessResponse and its messages are
        /// not involved.
        /// </summary>
        public async Task<byte[]> GetByteAsync<T>(string url)
        {
            try
            {
                this.SessionTimeoutCheck();
                if (QuarevikAMConnectivity.IsConnected())
                {
                    var uriString = string.Format("{0}{1}", Config.PROTOCOL + Preferences.Get("ServerUrl", string.Empty), url);
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", Preferences.Get("Token", string.Empty));
                    return await _httpClient.GetByteArrayAsync(uriString);
                }
                else
                {
                    throw new QuarevikAMConnectivityException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uploads image as a single-part multipart/form-data POST and deserializes the JSON reply.
        /// The name argument is used both as the form field name and as the file name in the
        /// Content-Disposition header.
        /// </summary>
        public async Task<T> UploadByteAsync<T>(byte[] image, string url, string name)
        {
            try
            {
                this.SessionTimeoutCheck();
                this.SetActivityFeedHeader();
                if (QuarevikAMConnectivity.IsConnected())
                {
                    var uriString = string.Format("{0}{1}", Config.PROTOCOL + Preferences.Get("ServerUrl", string.Empty), url);
                    MultipartFormDataContent formData = new MultipartFormDataContent();
                    var fileContent = new ContentDispositionHeaderValue("form-data");
                    fileContent.Name = name;
                    fileContent.FileName = name;
                    ByteArrayContent postFile = new ByteArrayContent(image);
                    postFile.Headers.ContentDisposition = fileContent;
                    formData.Add(postFile);
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", Preferences.Get("Token", string.Empty));

                    HttpResponseMessage response = await _httpClient.PostAsync(uriString, formData);

                    // Only success versus failure is checked here. Any 2xx is accepted, and errors
                    // surface as HttpRequestException rather than QuarevikAMException.
                    response.EnsureSuccessStatusCode();
                    return await DeserializeResponse<T>(response);
                }
                else
                {
                    throw new QuarevikAMConnectivityException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<bool> DeleteByteAsync(string url)
        {
            try
            {
                this.SessionTimeoutCheck();
                this.SetActivityFeedHeader();
                if (QuarevikAMConnectivity.IsConnected())
                {
                    var uriString = string.Format("{0}{1}", Config.PROTOCOL + Preferences.Get("ServerUrl", string.Empty), url);
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", Preferences.Get("Token", string.Empty));
                    HttpResponseMessage response = await _httpClient.DeleteAsync(uriString);

                    // A non-2xx status throws HttpRequestException here, so a call that returns
                    // normally yields true.
                    response.EnsureSuccessStatusCode();
                    if (response.IsSuccessStatusCode)
                        return true;
                    return false;
                }
                else
                {
                    throw new QuarevikAMConnectivityException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// GET to an absolute GIS URL, used as given without the server prefix. No Authorization
        /// header is set here, but one left on the shared client by an earlier call is still sent.
        /// </summary>
        public async Task<T> GetGISAsync<T>(string esriURL)
        {
            try
            {
                this.SessionTimeoutCheck();
                if (QuarevikAMConnectivity.IsConnected())
                {
                    HttpResponseMessage response = await _httpClient.GetAsync(esriURL);
                    await ProcessResponse(response);
                    return await DeserializeResponse<T>(response);
                }
                else
                {
                    throw new QuarevikAMConnectivityException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Requests a GIS token by form-posting the credentials to url with request=getToken,
        /// expiration=60, f=json and the given referer, then parses the JSON into GISTokenVM. The
        /// values travel URL-encoded in the body, not in the query string.
        /// </summary>
        public async Task<GISTokenVM> GetGISToken(string url, string username, string password, string referer)
        {
            try
            {
                this.SessionTimeoutCheck();
                this.SetActivityFeedHeader();
                if (QuarevikAMConnectivity.IsConnected())
                {
                    var postData = new List<KeyValuePair<string, string>>();
                    postData.Add(new KeyValuePair<string, string>("username", username));
                    postData.Add(new KeyValuePair<string, string>("password", password));
                    postData.Add(new KeyValuePair<string, string>("request", "getToken"));
                    postData.Add(new KeyValuePair<string, string>("expiration", "60"));
                    postData.Add(new KeyValuePair<string, string>("f", "json"));
                    postData.Add(new KeyValuePair<string, string>("referer", referer));
                    // The request message is built by hand so the form-encoded content is sent as
                    // a POST through SendAsync; the shared default headers still apply.
                    var req = new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(postData) };
                    HttpResponseMessage response = await _httpClient.SendAsync(req);
                    await ProcessResponse(response);
                    return await DeserializeResponse<GISTokenVM>(response);
                }
                else
                {
                    throw new QuarevikAMConnectivityException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unauthenticated GET to a full external URL. Clearing the default headers removes the
        /// bearer token and the Accept headers for this request and every later one. The next
        /// server call sets Authorization again but not Accept or Accept-Encoding.
        /// </summary>
        public async Task<T> ExternalGetAsync<T>(string url)
        {
            try
            {
                if (QuarevikAMConnectivity.IsConnected())
                {
                    _httpClient.DefaultRequestHeaders.Clear();
                    HttpResponseMessage response = await _httpClient.GetAsync(url);
                    // There is no status mapping, so an error body is parsed as T like any other.
                    return await DeserializeResponse<T>(response);
                }
                else
                {
                    throw new QuarevikAMConnectivityException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// POST counterpart of ExternalGetAsync, with the same header clearing and no status
        /// mapping; postData is sent as UTF-8 JSON.
        /// </summary>
        public async Task<T> ExternalPostAsync<T>(string url, string postData)
        {
            try
            {
                if (QuarevikAMConnectivity.IsConnected())
                {
                    _httpClient.DefaultRequestHeaders.Clear();
                    HttpResponseMessage response = await _httpClient.PostAsync(url, new StringContent(postData, Encoding.UTF8, "application/json"));
                    return await DeserializeResponse<T>(response);
                }
                else
                {
                    throw new QuarevikAMConnectivityException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Streams the body straight into the shared Json.NET serializer instead of building a
        /// string first. The using blocks dispose the reader chain and the content stream once T is
        /// built.
        /// </summary>
        public async Task<T> DeserializeResponse<T>(HttpResponseMessage httpResponseMessage)
        {
            using (Stream content = await httpResponseMessage.Content.ReadAsStreamAsync())
            using (StreamReader sr = new StreamReader(content))
            using (JsonTextReader reader = new JsonTextReader(sr))
            {
                return _serializer.Deserialize<T>(reader);
            }
        }

        #endregion

        #region Private Methods

        private HttpClient SetActivityFeedHeader()
        {
            return _httpClient;
        }

        /// <summary>
        /// Sets SessionTimeoutFlag when the minutes since Config.spt last restarted reach the
        /// "SessionTimeout" preference; a value of 0 or less turns the check off. The flag is
        /// cleared first, so a disabled check leaves it false.
        /// </summary>
        private void SessionTimeoutCheck()
        {
            // Any exception is swallowed and the flag stays false, including when Config.spt is
            // still null because GetAuthenticationToken has not run.
            try
            {
                Preferences.Set("SessionTimeoutFlag", false);
                if (Preferences.Get("SessionTimeout", 0) > 0)
                {
                    // ElapsedTicks / Frequency is long division, giving whole seconds. Dividing by
                    // 60.0 gives minutes as a double, and Convert.ToInt32 rounds to nearest with
                    // halves going to even. With a 2-minute timeout, 89 s gives 1.48, which rounds
                    // to 1 and restarts the clock, while 90 s gives 1.5, which rounds to 2 and
                    // sets the flag.
                    if (Convert.ToInt32((Config.spt.ElapsedTicks / Stopwatch.Frequency) / 60.0) >= Preferences.Get("SessionTimeout", 0))
                    {
                        Preferences.Set("SessionTimeoutFlag", true);
                    }
                    else
                    {
                        Preferences.Set("SessionTimeoutFlag", false);
                        // A live session restarts the clock, so the timeout measures idle time
                        // between requests rather than time since login.
                        Config.spt.Restart();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Turns the status code into either the body text or a QuarevikAMException carrying a
        /// message from Config.LOGIN_MESSAGES. 200 returns the body and 204 an empty string, while
        /// 403, 400, 404 and 500 get their own messages. Any other status, for example 201 or 401,
        /// throws with DEFAULT_ERROR.
        /// </summary>
        private async Task<string> ProcessResponse(HttpResponseMessage responseMessage)
        {
            // The body is read before the switch because the 500 branch inspects it.
            var content = await responseMessage.Content.ReadAsStringAsync();
            switch (responseMessage.StatusCode)
            {
                case HttpStatusCode.OK:
                    return content;
                case HttpStatusCode.NoContent:
                    return string.Empty;
                case HttpStatusCode.Forbidden:
                    throw new QuarevikAMException(Config.LOGIN_MESSAGES["FORBIDDEN"]);
                // A 400 is reported with the LOGGED_OUT message rather than as a generic bad
                // request.
                case HttpStatusCode.BadRequest:
                    throw new QuarevikAMException(Config.LOGIN_MESSAGES["LOGGED_OUT"]);
                case HttpStatusCode.InternalServerError:
                    // A 500 body containing either phrase is replaced with the default message.
                    // Any other 500 body is passed to the user unchanged as the exception message.
                    if (content.Contains("server error") || content.Contains("error has occurred"))
                    {
                        throw new QuarevikAMException(Config.LOGIN_MESSAGES["DEFAULT_ERROR"]);
                    }
                    else
                    {
                        throw new QuarevikAMException(content);
                    }
                case HttpStatusCode.NotFound:
                    throw new QuarevikAMException(Config.LOGIN_MESSAGES["NOT_FOUND"]);
                default:
                    throw new QuarevikAMException(Config.LOGIN_MESSAGES["DEFAULT_ERROR"]);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Public, so instances besides Instance can be created, each with its own client and
        /// headers.
        /// </summary>
        public ApiService()
        {
            // The native handler decompresses gzip and deflate bodies, matching the
            // Accept-Encoding: gzip header that GetAuthenticationToken adds.
            var nativeHttpHandlerWithCompression = new ModernHttpClient.NativeMessageHandler { AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip };
            // The 20-minute timeout applies to every request made through this client, uploads and
            // downloads included.
            _httpClient = new HttpClient(nativeHttpHandlerWithCompression) { Timeout = TimeSpan.FromMinutes(20) };
            _serializer = new JsonSerializer();
        }

        #endregion
    }
}
