using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace WelveVo.Common.Constants
{
    /// <summary>
    /// Reads persisted caches: each cache is a JSON object of global domain name to its list, kept
    /// in the preferences under the cache's name.
    /// </summary>
    public class ProjectDAO
    {
        public Task<Dictionary<string, JToken>> GetPersistedData_PreCheckList(string cacheName, List<string> globalDomains)
        {
            var cache = JObject.Parse(Preferences.Get(cacheName, "{}"));
            return Task.FromResult(globalDomains.Where(d => cache[d] != null).ToDictionary(d => d, d => cache[d]));
        }
    }
}
