// Stand-in for the product's web API: service requests: create, edit, status, customers, resources (SR-1..SR-6). A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
using Microsoft.AspNetCore.Builder;

namespace WelveVo.Server
{
    public static class ServiceRequestEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
        }
    }
}
