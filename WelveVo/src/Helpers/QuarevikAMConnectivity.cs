/*
 * Counts as connected only when Xamarin.Essentials reports full internet access.
 */
using Xamarin.Essentials;

namespace WelveVo.Helpers
{
    public static class QuarevikAMConnectivity
    {
        public static bool IsConnected()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
