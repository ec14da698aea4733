/*
 * A delegate that builds a RestClient for a base URL with optional headers, and an enum that tells
 * icon resources from media resources.
 */
using System.Collections.Specialized;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Network.IWSAPI;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Network
{
    public delegate RestClient RestClientFactory(string baseUrl, NameValueCollection headers = null);

    public enum ResourceType
    {
        Icon,
        Media
    }
}
