using System;
using System.Collections.Generic;
using System.Linq;

using WelveVo.Services;
using WelveVo.Models.Common;

namespace WelveVo.Helpers
{
    public static class QuarevikAMCaption
    {
        /// <summary>
        /// Falls back to the field key itself when there is no match, when an input is empty, or
        /// when the lookup throws, so callers always get displayable text.
        /// </summary>
        public static string Get(string module, string field)
        {
            try
            {
                LookupService LookupService = LookupService.Instance;

                if (!string.IsNullOrEmpty(module) && !string.IsNullOrEmpty(field))
                {
                    // Both sides are trimmed, so stray whitespace in stored module or label names
                    // still matches.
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
