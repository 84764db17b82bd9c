using System;

namespace WelveVo.Helpers.Extensions
{
    public static class DisplayExtensions
    {
        /// <summary>
        /// For a caption from QuarevikAMCaption.Get: when the lookup found no caption it returns the
        /// key itself, and then the default text is shown instead.
        /// </summary>
        public static string ToLabel(this string caption, string key, string defaultText)
        {
            return string.IsNullOrWhiteSpace(caption) || caption.Trim() == key?.Trim() ? defaultText : caption;
        }

        /// <summary>Date and time as the app's lists show them, e.g. "03/05/2021 02:30 PM".</summary>
        public static string ToDateTimeString(this DateTime value)
        {
            return value.ToString("MM/dd/yyyy hh:mm tt");
        }
    }
}
