// Stand-in for the product's web API: going offline and syncing back, settings, global search (SYN-1..SYN-3, OTH-1). A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
using Microsoft.AspNetCore.Builder;

namespace WelveVo.Server
{
    public static class SyncEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
        }
    }
}
