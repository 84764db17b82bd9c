// Stand-in for the product's web API: inspections and condition assessments: create, edit, status, attributes, ratings (INS-1..INS-3, CA-1..CA-3). A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
using Microsoft.AspNetCore.Builder;

namespace WelveVo.Server
{
    public static class InspectionEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
        }
    }
}
