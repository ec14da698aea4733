// Stand-in for the NuGet package modernhttpclient (not served by the registry): only the members GarvaRel calls.
using System.Net.Http;

namespace ModernHttpClient
{
    // The package swapped in the phone's native HTTP stack; here the runtime's own handler does the work.
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
