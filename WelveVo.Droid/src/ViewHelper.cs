/*
 * Decides whether a module's action or map view is available to the user. IsUserAllowed checks
 * QuarevikAMPermission only for status-change actions of the listed modules and shows a short
 * toast when it refuses. IsMapViewEnabled needs both MapPreferences.IsMapEnabled and a per-module
 * lookup option.
 */
using Android.Content;
using Android.Support.V7.App;
using Android.Widget;
using WelveVo.Helpers;
using WelveVo.Services;
using System;
using System.Linq;

namespace WelveVo.Droid
{
    public static class ViewHelper
    {
        /// <summary>
        /// Actions outside the module's status list, and every action of modules with no case, are
        /// always allowed. For example, WorkOrder with Close needs permission, while WorkOrder with
        /// Edit passes.
        /// </summary>
        public static bool IsUserAllowed(Context ctx, string module, string action)
        {
            try
            {
                string[] statuses = new string[] { };
                switch (module)
                {
                    case ("ConditionAssesment"):
                    case ("Inspection"):
                        statuses = new string[] { "Close", "Open" };
                        break;
                    case ("WorkOrder"):
                    case ("ServiceRequest"):
                        statuses = new string[] { "Complete",
                            "Hold",
                            "Reopen",
                            "Cancel",
                            "Close",
                            "Open",
                        };
                        break;
                }

                if (QuarevikAMPermission.IsUserAllowed(module, action) || !statuses.Contains(action))
                {
                    return true;
                }

                // The toast needs ctx to be an AppCompatActivity; a failed cast lands in the catch
                // below.
                Toast.MakeText((AppCompatActivity)ctx, QuarevikAMCaption.Get("Common", "MsgUserPermission"), ToastLength.Short).Show();
                return false;
            }
            catch (Exception ex)
            {
                var error = QuarevikAMExceptionHelper.Handle(ex);
                DialogAlert.Show((Android.App.Activity)ctx, error, "Error");
                return false;
            }
        }

        public static bool IsMapEnabled(string moduleName)
        {
            if (MapPreferences.IsMapEnabled(moduleName) == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Without an option name the result is true; otherwise only the exact lowercase string
        /// "true" from the lookup service counts.
        /// </summary>
        public static bool CheckIfEsriMapEnabled(LookupService lookupService, string moduleName, string optionName = null)
        {
            string googleAPIkeyEnabled = "true";
            if (optionName != null)
            {
                googleAPIkeyEnabled = lookupService.GetMapOption(optionName);
            }

            if (googleAPIkeyEnabled == "true")
            {
                return true;
            }
            return false;
        }

        public static bool IsMapViewEnabled(LookupService lookupService, string modulename)
        {
            // Modules with no case leave key null, so the lookup is skipped and MapPreferences
            // alone decides.
            string key = null;

            switch (modulename)
            {
                case "AssetInventory":
                    key = "ViewGISMapInAsset";
                    break;
                case "ServiceRequest":
                    key = "ViewGISMapInAsset";
                    break;
                case "WorkOrder":
                    key = "ViewGISMapInWO";
                    break;
                case "Inspection":
                    key = "ViewGISMapInIns";
                    break;
                case "ConditionAssessment":
                    key = "ViewGISMapInCA";
                    break;
            }
            if (IsMapEnabled(modulename) && CheckIfEsriMapEnabled(lookupService, modulename, key))
            {
                return true;
            }
            return false;
        }
    }
}
