/*
 * Holds the app's shared settings as members of one static class: relative server API paths with
 * format placeholders, map and geocoding service settings, sign-in state, login message texts,
 * module and action names, and label lookup tables. Nearly every member is a public static field
 * that is set up once, when the type is first used. Any code can read or overwrite these fields,
 * and every later reader sees the new value. The module names are compile-time constants, and the
 * EntityType table uses several of them as keys. LocalTime is the only member computed on each
 * read.
 */
using WelveVo.Models;
using WelveVo.Models.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace WelveVo
{
    public static class Config
    {
        #region Common
        /// <summary>
        /// Composite format string: string.Format fills {0} with the parent item's number, so an
        /// argument of 12 yields "...bearing #12 has failed."; formatting it with no argument
        /// throws FormatException.
        /// </summary>
        public static string RETRY_SYNC_FAILED_MSG = "Cannot process the request as the parent item bearing #{0} has failed.";
        /// <summary>
        /// Starts empty and nothing in this class fills it, so code that opens the database must
        /// have assigned it first.
        /// </summary>
        public static string QUAREVIK_DB_PATH = string.Empty;
        /// <summary>
        /// Plain shared flags with no change notification; code that needs a new value must read
        /// the field again.
        /// </summary>
        public static bool IS_OFFLINE = false;
        public static bool SYNC_COMPLETED = false;
        public static string PROTOCOL = "http://";
        /// <summary>
        /// Positional placeholders: string.Format(AUTH_URL, "u1", "p1") gives
        /// "/api/authentication/Login?username=u1&amp;password=p1". string.Format does no URL
        /// encoding, so a value containing &amp; or = changes the query unless it is escaped first.
        /// </summary>
        public static string AUTH_URL = "/api/authentication/Login?username={0}&password={1}";
        /// <summary>
        /// A null int? argument formats as an empty string, so a missing domain gives
        /// "...ChangeDomain?domainID=" rather than an exception.
        /// </summary>
        public static string DOMAIN_URL = "/api/authentication/ChangeDomain?domainID={0}";
        public static string REMOVE_USER_URL = "/api/authentication/RemoveUser?userId={0}";
        /// <summary>
        /// ImagePath and MapPath end with '/' but ErrorLogs does not, so code that joins a file
        /// name to ErrorLogs must add the separator itself.
        /// </summary>
        public static string ImagePath = "Images/";
        public static string MapPath = "Maps/";
        public static string ErrorLogs = "ErrorLogs";
        /// <summary>
        /// The ID starts at 0 and the name starts empty; these are two separate fields, so code
        /// must set both to keep them matching.
        /// </summary>
        public static int CurrentEmployeeID = 0;
        public static string CurrentEmployeeName = string.Empty;
        /// <summary>
        /// DateTime.Now.Year is read once, when the type initializer runs, so this text keeps the
        /// same year for the life of the process, even if the year changes while it runs.
        /// </summary>
        public static string COPYRIGHT_TEXT = "Copyright © " + DateTime.Now.Year.ToString() + " QUAREVIK Asset Management. All rights reserved.";
        //DataSource defination for Quarevik developer.
        public static string DataSourceDefination = string.Empty;
        public static string ResourceName = string.Empty;

        //DataSource defination for ultimate end users.
        public static string DataSourceDefination2 = string.Empty;
        public static string EsriLicenseKey = "YOUR_ESRI_LICENSE_KEY";

        public static string GoogleAPIKey = string.Empty;
        public static string ONE_SIGNAL_PHONE_APP_ID = "YOUR_ONESIGNAL_PHONE_APP_ID";
        public static string ONE_SIGNAL_TAB_APP_ID = "YOUR_ONESIGNAL_TAB_APP_ID";
        public static string APP_CENTER_ID = "YOUR_APP_CENTER_ID";
        public static string QuarevikHelpUrl = "https://desk.zoho.com/portal/nexgenam";
        public static string QuarevikAndroidHelpUrl = "https://www.nexgenam.example/cs/";
        /// <summary>
        /// These Esri fields start as empty strings, not null, so checks for an unset value must
        /// test for emptiness.
        /// </summary>
        public static string EsriUserName = string.Empty;
        public static string EsriPassword = string.Empty;
        public static string EsriServerUrl = string.Empty;
        public static string EsriTokenUrl = string.Empty;
        public static string GeoCodeUrl = string.Empty;
        public static string OfflineBasemapUrl = string.Empty;
        public static string EsriUrl = string.Empty;
        public static bool IsArcGisOnline = false;
        public static bool isRouteEnabled = false;
        /// <summary>
        /// Ends with '/', so a path appended to it should not start with one, or the result
        /// contains "//".
        /// </summary>
        public static string ArcGisAuthUrl = "https://www.arcgis.com/sharing/rest/";

        //ADFS Login Variables
        public static bool IsADFSEnabled = false;
        public static string ADFSAuthority = string.Empty;
        public static string ADFSClientID = string.Empty;
        public static string ADFSClientSecret = string.Empty;
        public static string ADFSAccessToken = string.Empty;
        public static string ADFSIdToken = string.Empty;
        public static string ADFSUserEmail = string.Empty;
        public static string ADFSAuthUrl = "/api/authentication/login-with-adfs";


        //added for arcGis Url
        public static string GEOCODE_URI = "https://geocode.arcgis.com/arcgis/rest/services/World/GeocodeServer";
        /// <summary>
        /// Absolute HTTPS endpoints, unlike the relative API paths above; GeoCodeUrl is a separate
        /// field and does not change when GEOCODE_URI is reassigned.
        /// </summary>
        public static string TILED_BASEMAP_SERVICE_URI = "https://tiledbasemaps.arcgis.com/arcgis/rest/services";
        public static string ROUTE_SERVICE_URI = "https://route.arcgis.com/arcgis/rest/services/World/Route/NAServer/Route_World";
        public static string ESRI_SERVICE_USERNAME = "YOUR_ESRI_SERVICE_USERNAME";
        public static string ESRI_SERVICE_PASSWORD = "YOUR_ESRI_SERVICE_PASSWORD";
        /// <summary>
        /// Decimal degrees, with longitude held separately from latitude; the d suffix makes these
        /// double literals.
        /// </summary>
        public static double Longitude = -93.344095676254647d;
        public static double Latitude = 44.943299889892214d;
        public static bool IsLocationOn = false;
        public static string Default_Quarevik_Address = "100 Sample Way, Springfield, CA 00000, United States";
        /// <summary>
        /// 4326 is the well-known ID for WGS 84 longitude/latitude, which matches the degree units
        /// of Longitude and Latitude above.
        /// </summary>
        public static int Spatial_Reference = 4326;
        public static int Map_Level_Of_Detail = 14;
        /// <summary>
        /// Separate from PROTOCOL even though HTTP has the same text; reassigning PROTOCOL leaves
        /// HTTP and HTTPS as they were.
        /// </summary>
        public static string HTTPS = "https://";
        public static string HTTP = "http://";
        // Caption keys of the service request screen (a key with no caption shows as itself), and its icon font.
        public static string BtnOk = "BtnOk";
        public static string BtnConfirmCancel = "BtnConfirmCancel";
        public static string LblDate = "LblDate";
        public static string LblNo = "LblNo";
        public static string LblNoTypeMapped = "LblNoTypeMapped";
        public static string MsgSRStatusConfirm = "MsgSRStatusConfirm";
        public static string TitleServiceRequestConfirm = "TitleServiceRequestConfirm";
        public static string DeleteServiceRequestMsg = "DeleteServiceRequestMsg";
        public static string TitleDeleteServiceRequest = "TitleDeleteServiceRequest";
        public static string ServiceRequestDeleteFailMsg = "ServiceRequestDeleteFailMsg";
        public static string fontName = "quarevik.ttf";
        /// <summary>
        /// Nullable, so null is kept apart from any real domain ID; reading .Value while it is null
        /// throws InvalidOperationException.
        /// </summary>
        public static int? DomainID = null;
        /// <summary>
        /// Has no initializer, so it is null until assigned; calling Start or reading Elapsed
        /// before that throws NullReferenceException.
        /// </summary>
        public static Stopwatch spt;


        //added for offline layer
        public static string OfflineLayers = "OfflineLayers";

        //added for login page
        public static string LOGIN_STATUS = string.Empty;
        /// <summary>
        /// Uses the default case-sensitive comparer: ["LOGIN_FAILED"] finds its text, but
        /// "login_failed" throws KeyNotFoundException. TryGetValue with a fallback such as
        /// DEFAULT_ERROR avoids the throw. ADFS_ACCOUNT contains {0} and needs string.Format. A
        /// duplicate key here would throw inside the type initializer and make every member of
        /// Config unusable.
        /// </summary>
        public static Dictionary<string, string> LOGIN_MESSAGES = new Dictionary<string, string> {
                {"USERNAME_REQUIRED", "Username cannot be empty"},
                {"PASSWORD_REQUIRED", "Password cannot be empty"},
                {"PASSWORD_EMAIL_SENT", "An updated password has been sent to your email."},
                {"PASSWORD_UNMATCH", "Password does not match" },
                {"PASSWORD_ANSWER_REQUIRED", "Password Answer is required" },
                {"USER_NOT_FOUND", "Username does not exist" },
                {"ACCESS_DENIED", "Access Denied" },
                {"INCORRECT_USERNAME_PASSWORD", "Incorrect Username or Password." },
                {"INCORRECT_PASSWORD_ANSWER", "Passwords are case sensitive, Please try again." },
                {"INVALID_USERNAME_PASSWORD", "Please Enter Valid Username or Password." },
                {"LOGIN_FAILED", "Unable to Login, Please check Settings or contact system administrator." },
                {"LICENSE_EXPIRED", "Your License has Expired." },
                {"NO_PERMISSIONS", "Domain not Assigned." },
                {"NO_NETWORK_CONNECTION", "Internet Connection Not Available at this moment." },
                {"DEVICE_UPDATE", "The version of the app you are running is outdated. Please uninstall this app and go to the app store to download the latest version." },
                {"SERVER_UPDATE", "Server Update needed, Please contact system administrator." },
                {"LOGGED_OUT", "You've been signed out. The same login credentials are being used by someone else." },
                {"SESSION_TIMEOUT", "Session Timed Out." },
                {"DEFAULT_ERROR", "An error has occurred. Please try again later or contact system administrator." },
                {"NOT_FOUND", "Page Not Found." },                
                {"FORBIDDEN", "Please Check if SSL is enabled or contact system administrator"},
                {"INACTIVE_USER", "Your Account is Inactive." },
                {"ACCOUNT_LOCKED", "Your Account has been locked due to too many failed attempts." +
                    "Please contact your administrator to unlock your account."},
                {"PASSWORD_INTERVAL", "Your account has been locked due to inactivity. Please contact your administrator to unlock your account." },
                {"RESET_PASSWORD", "Please reset your current password."},
                {"NOT_REGISTERED", "This user is not registered in Quarevik. Please contact your administrator."},
                {"ADFS_ACCOUNT", "ADFS Account for {0} has been detected. In order to complete Quarevik Registration you must link your Quarevik Account to ADFS Account. Please contact your administrator."}
            };

        /// <summary>
        /// Created once during type initialization; assigning a new object replaces it for later
        /// readers, but code that already holds the old reference keeps using that object.
        /// </summary>
        public static MasterLookupVM MasterLookups = new MasterLookupVM();

        public static string DeviceID = null;
        #endregion

        #region Application Actions and modules

        /// <summary>
        /// const values are copied into the code that uses them at compile time, so changing one
        /// means rebuilding that code; being const also lets them serve as switch case labels.
        /// </summary>
        public const string MODULE_WO = "WorkOrder";
        public const string MODULE_GIS = "GIS";
        public const string MODULE_SR = "ServiceRequest";
        public const string MODULE_AI = "AssetInventory";
        public const string MODULE_WI = "PartsInventory";
        public const string MODULE_CA = "ConditionAssesment";
        public const string MODULE_PM = "PreventiveMaintainance";
        public const string MODULE_INS = "Inspection";
        public const string MODULE_FLUSH = "Flushing";
        public const string MODULE_DASH = "Dashboard";
        public const string MODULE_CUST = "Customer";
        public const string MODULE_EMP = "Employee";
        public const string MODULE_WO_ASSET = "WorkOrderAssets";
        public const string MODULE_DOC_LIBRARY = "DocumentLibrary";

        //actions
        public static string ACTION_ADD = "Add";
        /// <summary>
        /// Action names are static fields, not const, so they can be reassigned at run time but
        /// cannot be switch case labels.
        /// </summary>
        public static string ACTION_DELETE = "Delete";
        public static string ACTION_MODIFY = "Modify";
        public static string ACTION_UPLOAD = "UploadFiles";
        public static string ACTION_VIEW = "View";
        public static string ACTION_SEARCH = "Search";
        public static string ACTION_SHOWRATES = "ShowRates";
        public static string ACTION_DELETE_READING = "DeleteMeterReading";
        public static string ACTION_DELETE_COMMENT = "DeleteComment";
        public static string ACTION_RESET_METER = "ResetMeter";
        public static string ACTION_GIS_ATT = "UpdateGISAttributes";
        public static string ACTION_REOPEN = "Reopen";
        public static string ACTION_TOTAL_COST = "ShowTotalCost";
        public static string ACTION_INVENTORY_UPDATE = "AllowInventoryUpdate";
        public static string ACTION_PARTS_TRANSFER = "TransferPart";

        #endregion


        #region Geo DB
        public static bool isLayerOffline = false;
        public static bool isMapOffline = false;
        public static string Geodatabase = "GeoDatabase";
        public static string LocalGeoDBPath = String.Empty;
        /// <summary>
        /// A single shared List&lt;T&gt; with no synchronization; adding to it from two threads at
        /// once is not supported by List&lt;T&gt;.
        /// </summary>
        public static List<string> LocalGeoDBPaths = new List<string>();
        /// <summary>
        /// The readonly-free field and its array elements can both be overwritten, changing the
        /// values for all readers; the first set has six status names and the second has two, and
        /// both sets include Close and Open.
        /// </summary>
        public static string[] ACTION_STATUS_WO_SR = new string[] { "Complete", "Close", "Cancel", "Hold", "Deny", "Open" };
        public static string[] ACTION_STATUS_CA_INS = new string[] { "Close", "Open" };

        #endregion

        /// <summary>
        /// Four keys come from MODULE_ constants, so changing one of those constants' text changes
        /// which key matches here. The Inspection key maps to its own name.
        /// </summary>
        public static Dictionary<string, string> EntityType = new Dictionary<string, string>
        {
            { MODULE_WO, "Work Order" },
            { MODULE_AI, "Asset" },
            { "ConditionAssessment", "Condition Assessment" },
            { MODULE_INS, MODULE_INS },
            { "Warehouse", "Warehouse" },
            { MODULE_SR, "Service Request" }
        };

        /// <summary>
        /// Turns uppercase process codes into labels, for example "ASSET_COMPLETE" becomes "Asset
        /// Completed"; an unknown code throws KeyNotFoundException from the indexer.
        /// </summary>
        public static Dictionary<string, string> ProcessType = new Dictionary<string, string>
        {
            { "ADD", "Added" },
            { "UPDATE", "Updated" },
            { "ASSET_ADD", "Asset Added" },
            { "ASSET_UPDATE", "Asset Updated" },
            { "ASSET_COMPLETE", "Asset Completed" },
            { "RESOURCE_ADD", "Resource Added" },
            { "RESOURCE_UPDATE", "Resource Updated" },
            { "PART_ADD", "Part Added" },
            { "MISCCOST_ADD", "Miscellaneous Cost Added" },
            { "ATTACHMENT_IMG_ADD", "Attachment Image Added" },
            { "ATTACHMENT_URL_ADD", "Attachment Url Added" },
            { "COMMENT_ADD", "Comment Added" },
            { "WO_FROM_SR", "Work Order From Service Request" },
            { "WO_FROM_INS", "Work Order from Inspection" },
            { "CHECKLIST_COMPLETE", "CheckList Completed" },
            { "METERREADING_ADD", "Meter Reading Added" }
        };

        public static DateTime LocalTime
        {
            get
            {
                return DateTime.Now;
            }
        }
    }
}
