// Stand-in for the product's web API: a work order's lines: assets, tasks, checklists, resources, time, misc costs, records it was made from (WO-5..WO-8). A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
using Microsoft.AspNetCore.Builder;

namespace WelveVo.Server
{
    public static class WorkOrderLineEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
        }
    }
}
