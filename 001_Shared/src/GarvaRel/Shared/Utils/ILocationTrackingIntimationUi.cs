/*
 * An awaitable dialog for the location-tracking notice.
 */
using System.Threading.Tasks;

namespace GarvaRel.Shared.Utils
{
    public interface ILocationTrackingIntimationUi
    {
        Task ShowDialogAsync();
    }
}
