/*
 * Resolves display captions by module and label through the LookupService singleton, falling back
 * to the label text itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WelveVo.Services;
using WelveVo.Models.Common;

namespace WelveVo.Helpers
{
    public static class QuarevikAMCaption
    {
        // Module and key names of common captions; a key with no caption shows as itself.
        public const string KEY_COMMON = "Common";
        public const string KEY_COMMON_TITLE_ERROR = "TitleError";
        public const string KEY_COMMON_TITLE_SETTINGS = "TitleSettings";
        public const string KEY_COMMON_BTN_CANCEL = "BtnCancel";
        public const string KEY_COMMON_BTN_MAP = "BtnMap";
        public const string KEY_COMMON_LBL_LOAD_LOOKUPS = "LblLoadLookups";
        public const string KEY_COMMON_LBL_LOAD_LOOKUPS_MESSAGE = "LblLoadLookupsMessage";
        public const string KEY_COMMON_MSG_LOAD_LOOKUPS_SUCCESS = "MsgLoadLookupsSuccess";

        /// <summary>
        /// Both sides are trimmed before comparing, so " Common " finds a caption stored under
        /// "Common". When several rows match, the first one returned wins. An empty module or
        /// field, no match, or any exception during lookup all return field unchanged, so a null
        /// field comes back as null.
        /// </summary>
        public static string Get(string module, string field)
        {
            try
            {
                LookupService LookupService = LookupService.Instance;

                if (!string.IsNullOrEmpty(module) && !string.IsNullOrEmpty(field))
                {
                    List<ViewCaptionVM> captions = LookupService.FetchViewCaptions(t => t.Module.Trim() == module.Trim() && t.Label.Trim() == field.Trim());

                    if (captions.Any())
                        return captions.FirstOrDefault().Caption;
                }
                return field;
            }
            catch (Exception ex)
            {
                return field;
            }
        }
    }
}
