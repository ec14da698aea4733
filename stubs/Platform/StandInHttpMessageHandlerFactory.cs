// Stands in for the app projects' IHttpMessageHandlerFactory: the HTTP stack under RestClient (ModernHttpClient's native handler).
using System.Net.Http;
using GarvaRel.Shared.Network;
using ModernHttpClient;

namespace GarvaRel.Stubs.Platform
{
    public class StandInHttpMessageHandlerFactory : IHttpMessageHandlerFactory
    {
        // RestClient handles "301 Moved" itself (PSS migration), so the handler must not follow redirects.
        public HttpMessageHandler Create() => new NativeMessageHandler { AllowAutoRedirect = false };
    }
}
