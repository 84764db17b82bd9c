// Stand-in for the product's web API: parts and warehouses: stock and non-stock parts on work orders, collect, return, transfer (PRT-1..PRT-3). A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
using Microsoft.AspNetCore.Builder;

namespace WelveVo.Server
{
    public static class PartEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
        }
    }
}
