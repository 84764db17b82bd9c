// Stand-in for ModernHttpClient: its native handler is the framework's own HttpClientHandler here.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
