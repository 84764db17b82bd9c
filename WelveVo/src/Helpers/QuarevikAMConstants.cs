/*
 * Holds icon glyph strings and the shared exception helper. Handle first reports an exception to
 * App Center, then turns it into a user message picked by exact type name. Reporting is skipped
 * when offline, for connectivity and ArcGIS errors, and for the logged-out message. GIS error
 * texts and success messages come from QuarevikAMCaption, so they fall back to the caption key
 * when no caption is stored.
 */
using System;
namespace WelveVo.Helpers
{
    /// <summary>
    /// Each value is a single code point in the Unicode Private Use Area, so a label shows the
    /// intended icon only when its font defines that code point. The fields are static and not
    /// readonly, so an assignment anywhere changes the glyph for every later reader.
    /// </summary>
    public class QuarevikAMFont
    {
        public QuarevikAMFont()
        {
        }

        /// <summary>
        /// Several names share a code point (Navigation and Quarevik_GIS_Layers, BaseMap and
        /// Quarevik_BaseMap, Zoom and Quarevik_Search, Quarevik_GIS_Point and Quarevik_Barcode), so
        /// changing one entry can change what another name shows.
        /// </summary>
        public static string
        Quarevik_Assets = "\uE654",
        Quarevik_Work_Order = "\uE606",
        Quarevik_GIS = "\uE621",
        Quarevik_Gauge = "\uE636",
        Quarevik_Service_Request = "\uE60A",
        Quarevik_Inspection = "\uE624",
        Quarevik_Parts_Inventory = "\uE61A",
        Quarevik_Condition_Assessment = "\uE62E",
        Quarevik_Setup = "\uE609",
        Quarevik_Logo = "\uE61F",
        Quarevik_Type = "\uE663",
        Quarevik_Calender = "\uE6DE",
        Quarevik_User = "\uE6E6",
        Quarevik_Building_O = "\uE6CD",
        Quarevik_Ticket2 = "\uE6DA",
        Quarevik_Plus = "\uE669",
        Quarevik_Remove_Fill = "\uE67A",
        Quarevik_Address = "\uE627",
        Quarevik_Location = "\uE694",
        Quarevik_Asset_Inventory = "\uE656",
        Quarevik_Credit = "\uE6CF",
        Quarevik_Cancel_Fill = "\uE67E",
        Quarevik_Ok_Fill = "\uE67C",
        Quarevik_Sort_Alpha_Asc = "\uE6C6",
        Quarevik_Sort_Alpha_Desc = "\uE6C7",
        Quarevik_Filter = "\uE698",
        Quarevik_Refresh = "\uE63F",
        Quarevik_Labor = "\uE623",
        Quarevik_Vendor_Contractor = "\uE607",
        Quarevik_Equipment = "\uE628",
        Quarevik_Note = "\uE65B",
        Quarevik_Chevron_Left = "\uE650",
        Quarevik_Chevron_Right = "\uE651",
        Quarevik_Chevron_Left2 = "\uE66B",
        Quarevik_Chevron_Right2 = "\uE66C",
        Quarevik_Parts_Inventory2 = "\uE619",
        Quarevik_Check = "\uE6B6",
        Quarevik_Radio_Unchecked = "\uE65E",
        Quarevik_Cross = "\uE684",
        Quarevik_Warning = "\uE6E8",
        Quarevik_Email_Forward = "\uE68E",
        Quarevik_Delete2 = "\uE676",
        Quarevik_File = "\uE696",
        Quarevik_File_PDF = "\uE6A1",
        Quarevik_File_DOC = "\uE6A2",
        Quarevik_File_XLS = "\uE6A3",
        Quarevik_File_TXT = "\uE6A6",
        Quarevik_File_JPG = "\uE6A7",
        Quarevik_File_7z = "\uE6AD",
        Quarevik_File_GIF = "\uE6A9",
        Quarevik_File_PNG = "\uE6A8",
        Quarevik_File_RAR = "\uE6AF",
        Quarevik_File_ZIP = "\uE6AE",
        Quarevik_Drag_Handle = "\uE050",
        Quarevik_Chevron_Bottom = "\uE66E",
        Quarevik_Chevron_Top = "\uE66D",
        Quarevik_Search = "\uE610",
        Quarevik_List = "\uE673",
        Quarevik_Chat = "\uE67F",
        Quarevik_Edit = "\uE671",
        Quarevik_Add_Fill = "\uE678",
        Quarevik_Link = "\uE683",
        Quarevik_Barcode = "\uE900",
        Quarevik_Alert = "\uE641",
        Quarevik_Purchase_Order = "\uE613",
        Quarevik_Projects = "\uE614",
        Quarevik_Preventive = "\uE616",
        Quarevik_Scheduler = "\uE611",
        Quarevik_Timesheet = "\uE608",
        Quarevik_Training = "\uE64D",
        Quarevik_Help = "\uE625",
        Quarevik_Switch = "\uE6D9",
        Quarevik_Upload = "\uE686",
        Quarevik_More = "\uE660",
        Quarevik_Drag_Handle_Single = "\uE674",
        Quarevik_Phone = "\uE664",
        Quarevik_Email = "\uE667",
        Quarevik_Minus = "\uE66A",
        Quarevik_Notice = "\uE6B4",
        Quarevik_Print = "\uE662",
        Quarevik_Crew = "\uE62D",
        Quarevik_Flow_Tree = "\uE6D0",
        Quarevik_Cirlce = "\uE64C",
        Quarevik_Pin = "\uE6C5",
        Quarevik_Check2 = "\uE6B7",
        Quarevik_Attachment = "\uE6DC",
        Quarevik_Checklist = "\uE633",
        Quarevik_Task = "\uE6E2",
        Quarevik_Resource = "\uE60F",
        Quarevik_Navigation = "\uE902",
        Quarevik_Sort_Attributes_Alt = "\uE648",
        Quarevik_Sort_Attributes = "\uE649",
        Quarevik_Grid_2 = "\uE051",
        Quarevik_Calculate = "\uE6D4",
        Quarevik_Save = "\uE000",
        Quarevik_BaseMap = "\uE638",
        Quarevik_Toggle = "\uE6BF",
        Quarevik_Users = "\uE6E7",
        Quarevik_Customer = "\uE629",
        Quarevik_Exit = "\uE635",
        Identify = "\uE658",
        Navigation = "\uE902",
        Point = "\uE63B",
        Polygon = "\uE63C",
        Layers = "\uE675",
        Save = "\uE001",
        RefreshMap = "\uE691",
        Legend = "\uE681",
        BaseMap = "\uE638",
        Zoom = "\uE610",
        Globe = "\uE697",
        Download = "\uE685",
        Quarevik_GIS_Refresh = "\uE904",
        Quarevik_GIS_Point = "\uE900",
        Quarevik_GIS_Flow_Tree = "\uE905",
        Quarevik_GIS_Polygon = "\uE903",
        Quarevik_GIS_Layers = "\uE902",
        Quarevik_GIS_Identify = "\uE90A",
        Quarevik_GIS_BaseMap = "\uE90F",
        Quarevik_GIS_AddSR = "\uE910",
        Quarevik_GIS_Edit = "\uE909",
        Quarevik_GIS_Download = "\uE90D";
    }

    /// <summary>
    /// Static helpers for reporting failures and building user-facing error and success texts.
    /// </summary>
    public class QuarevikAMExceptionHelper
    {
        /// <summary>
        /// Tracking runs first and swallows its own failures, so reporting problems never stop the
        /// message from being produced.
        /// </summary>
        public static string Handle(Exception exception)
        {
            TrackError(exception);
            return Error(exception);
        }

        /// <summary>
        /// Sends the exception to App Center twice: once as a crash report through
        /// Crashes.TrackError, and once as an analytics event named after its message. Both carry
        /// the type, message, parsed line number and stack trace. Type names are matched as full
        /// strings, so only these exact types are skipped, not their subclasses. The empty catch
        /// means no reporting failure ever reaches the caller.
        /// </summary>
        static void TrackError(Exception exception)
        {
            try
            {
                if (QuarevikAMConnectivity.IsConnected() && !Config.IS_OFFLINE && exception != null)
                {
                    switch (exception?.GetType().ToString())
                    {
                        case "WelveVo.Helpers.QuarevikAMConnectivityException":
                        case "Esri.ArcGISRuntime.ArcGISRuntimeException":
                        case "Esri.ArcGISRuntime.Http.ArcGISWebException":
                            break;
                        default:
                            // An exception whose message equals the configured logged-out text is
                            // a normal sign-out and is not reported.
                            if (!string.IsNullOrEmpty(exception.Message) && exception.Message.Equals(Config.LOGIN_MESSAGES["LOGGED_OUT"]))
                            {
                                return;
                            }

                            var properties = new System.Collections.Generic.Dictionary<string, string>
                            {
                                {  "Type", string.IsNullOrEmpty(exception?.GetType()?.FullName) ? string.Empty : exception?.GetType()?.FullName },
                                {  "Message", exception?.Message },
                                {  "Line Number", GetLineNumber(exception).ToString() },
                                {"StackTrace", exception?.StackTrace }
                            };

                            Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, properties);

                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(string.IsNullOrEmpty(exception.Message) ? string.Empty : exception.Message, properties);
                            break;
                    }
                }
            }
            catch (Exception crashException)
            {

            }
        }
        /// <summary>
        /// Matching is by exact full type name, so a derived type such as ObjectDisposedException
        /// gets the default text rather than the InvalidOperationException case.
        /// QuarevikAMException is the only type whose own message reaches the user. The two ArcGIS
        /// types show the "MsgFeatureNotSupported" caption from the "GIS" module.
        /// </summary>
        public static string Error(Exception exception)
        {
            switch (exception.GetType().ToString())
            {
                case "System.NullReferenceException":
                    return "An error has occurred. Please try again later or contact system admin";
                case "System.InvalidOperationException":
                    return "An error has occurred. Please try again later or contact system admin";
                case "System.BadImageFormatException":
                    return "An error has occurred. Invalid image format. Please try again";
                case "System.IndexOutOfRangeException":
                    return "An error has occurred. Please try again later or contact system admin";
                case "System.NotImplementedException":
                    return "An error has occurred. Please try again later or contact system admin";
                case "System.UnauthorizedAccessException":
                    return "An error has occurred. Not authorized to access the resource";
                case "System.ArgumentNullException":
                    return "An error has occurred due to invalid data. Please try again";
                case "System.Net.WebException":
                    return "An Error has ocurred. Invalid Settings. Please try again later or contact system admin";
                case "WelveVo.Helpers.QuarevikAMConnectivityException":
                    return "Please check your internet connection or try again.";
                case "Esri.ArcGISRuntime.ArcGISRuntimeException":
                case "Esri.ArcGISRuntime.Http.ArcGISWebException":
                    return QuarevikAMCaption.Get("GIS", "MsgFeatureNotSupported");
                case "WelveVo.Helpers.QuarevikAMException":
                    return exception.Message;
                default:
                    return "An error has occurred. Please try again later or contact system admin";
            }
        }

        /// <summary>
        /// Parses the text after the last colon in the stack trace as an integer. A trace ending in
        /// ":42" gives 42. If there is no colon, or the text after it is not a whole integer, the
        /// result is 0.
        /// </summary>
        public static int  GetLineNumber(Exception ex)
        {
            var linenum = 0;
            var index = ex.StackTrace.LastIndexOf(":");
            if (index != -1)
            {
                var str = ex.StackTrace.Substring(index + ":".Length);
                int.TryParse(str, out linenum);
            }

            return linenum;
        }
        /// <summary>
        /// Joins the entity name and a "Common" caption with a space, so Success("Create", "Asset")
        /// gives "Asset " plus the MsgCreated caption. With no stored caption it gives "Asset
        /// MsgCreated". Task types are matched case-sensitively, and an unknown one returns an
        /// empty string.
        /// </summary>
        public static string Success(string taskType, string entity)
        {
            switch (taskType)
            {
                case "Create":
                    return string.Format("{0} {1}", entity, QuarevikAMCaption.Get("Common", "MsgCreated"));
                case "Delete":
                    return string.Format("{0} {1}", entity, QuarevikAMCaption.Get("Common", "MsgDeleted"));
                case "Update":
                    return string.Format("{0} {1}", entity, QuarevikAMCaption.Get("Common", "MsgUpdated"));
                case "Reset":
                    return string.Format("{0} {1}", entity, QuarevikAMCaption.Get("Common", "MsgReset"));
                case "Add":
                    return string.Format("{0} {1}", entity, QuarevikAMCaption.Get("Common", "MsgAdded"));
                case "Attach":
                    return string.Format("{0} {1}", entity, QuarevikAMCaption.Get("Common", "MsgAttached"));
                case "Detach":
                    return string.Format("{0} {1}", entity, QuarevikAMCaption.Get("Common", "MsgDeattached"));
                case "Transfer":
                    return string.Format("{0} {1}", entity, QuarevikAMCaption.Get("Common", "MsgItemTransfered"));
                case "Upload":
                    return string.Format("{0} {1}", entity, QuarevikAMCaption.Get("Common", "MsgUploaded"));


                    
                default:
                    return string.Empty;
            }
        }
    }
}
