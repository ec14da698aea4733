/*
 * An awaitable UI prompt for sending location with a response.
 */
using System.Threading.Tasks;

namespace GarvaRel.Shared.Utils
{
    public interface ISendLocationWithResponseUi
    {
        Task ShowAsync();
    }
}
