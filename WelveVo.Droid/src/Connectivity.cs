using System;
using System.Net.Sockets;
using WelveVo.Helpers;
using Xamarin.Essentials;

namespace WelveVo.Droid
{
    /// <summary>
    /// Whether the app's server can be reached, not just whether the phone has a network (for that,
    /// QuarevikAMConnectivity). The screens of WelveVo.Droid call this Connectivity.
    /// </summary>
    public static class Connectivity
    {
        public const int TimeoutMilliseconds = 3000;

        /// <summary>
        /// True when the phone is online and the server setting ("host[:port]") accepts a
        /// connection; false without a network, without a server setting or when the server does
        /// not answer in time.
        /// </summary>
        public static bool IsHostReachable()
        {
            if (!QuarevikAMConnectivity.IsConnected())
                return false;
            var server = Preferences.Get("ServerUrl", string.Empty);
            if (string.IsNullOrWhiteSpace(server))
                return false;
            try
            {
                var secure = Preferences.Get("IsSSL", Config.HTTP).StartsWith("https", StringComparison.OrdinalIgnoreCase);
                var uri = new Uri((secure ? Config.HTTPS : Config.HTTP) + server.Trim().TrimEnd('/'));
                using (var client = new TcpClient())
                    return client.ConnectAsync(uri.Host, uri.Port).Wait(TimeoutMilliseconds) && client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
