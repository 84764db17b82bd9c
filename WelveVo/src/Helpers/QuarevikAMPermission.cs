using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace WelveVo.Helpers
{
    /// <summary>
    /// Reads the user's permissions that the master-lookup sync stores under "Permissions"
    /// (module name to action name to allowed). What is not listed is not allowed.
    /// </summary>
    public static class QuarevikAMPermission
    {
        public static bool IsUserAllowed(string module, string action)
        {
            var json = Preferences.Get("Permissions", string.Empty);
            if (string.IsNullOrEmpty(json))
                return false;
            var permissions = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, bool>>>(json);
            return permissions.TryGetValue(module, out var actions) && actions.TryGetValue(action, out var allowed) && allowed;
        }
    }
}
