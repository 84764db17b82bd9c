// Stand-in for the product's web API: work orders: create, edit, status, cost, delete, quick pick (WO-2..WO-4). A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
using Microsoft.AspNetCore.Builder;

namespace WelveVo.Server
{
    public static class WorkOrderEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
        }
    }
}
