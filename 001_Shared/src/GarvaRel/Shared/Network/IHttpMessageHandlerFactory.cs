/*
 * A factory whose Create returns an HttpMessageHandler.
 */
using System.Net.Http;

namespace GarvaRel.Shared.Network
{
    public interface IHttpMessageHandlerFactory
    {
        HttpMessageHandler Create();
    }
}
