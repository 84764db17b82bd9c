// Stand-in for the product's web API: the map's layer lists, user layer choices, selected assets and basemaps (GIS-1..GIS-6). A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
using Microsoft.AspNetCore.Builder;

namespace WelveVo.Server
{
    public static class GisEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
        }
    }
}
