// Stand-in for the product's web API: assets: tree, list, scan, detail, create/edit, meter readings (AST-1..AST-5). A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
using Microsoft.AspNetCore.Builder;

namespace WelveVo.Server
{
    public static class AssetEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
        }
    }
}
