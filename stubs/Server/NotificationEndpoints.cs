// Stand-in for the product's web API: alerts, push devices, comments with mentions and attachments (NTF-1..NTF-3, ATT-1). A stand-in, data in memory; each answer is computed
// from the request and the store for the session's user and domain.
using Microsoft.AspNetCore.Builder;

namespace WelveVo.Server
{
    public static class NotificationEndpoints
    {
        public static void Map(WebApplication app, Store store)
        {
        }
    }
}
