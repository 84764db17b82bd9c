// Stand-in for Microsoft.AppCenter (Crashes, Analytics): no service here, so each call is written to the log (stderr).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// The appSecret is ignored and no service starts, unlike the real SDK, which configures
        /// and starts the given services.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Console.Error.WriteLine("[appcenter] start " + string.Join(", ", services.Select(s => s.Name)));
        }

        internal static void Log(string kind, string text, IDictionary<string, string> properties)
        {
            var props = properties == null ? string.Empty : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Console.Error.WriteLine("[appcenter] " + kind + ": " + text + props);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AppCenter.Log("error", exception?.ToString(), properties);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Log("event", name, properties);
        }
    }
}
