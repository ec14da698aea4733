/*
 * An awaitable ShowAsync for the jailbreak notice UI.
 */
using System.Threading.Tasks;

namespace GarvaRel.Shared.JailbreakDetection
{
    public interface IJailbreakIntimationUi
    {
        Task ShowAsync();
    }
}
