// Stands in for the app projects' IJailbreakIntimationUi: shows the project's JailbreakDetectionViewModel; the app closes once the user has read it.
using System.Threading.Tasks;
using GarvaRel.Shared.JailbreakDetection;
using GarvaRel.Shared.ViewModel;

namespace GarvaRel.Stubs.Platform
{
    public class StandInJailbreakIntimationUi : IJailbreakIntimationUi
    {
        public Task ShowAsync()
        {
            return Screen.Attach(new JailbreakDetectionViewModel(() => PlatformActions.TerminateApplication())).ShowAsync();
        }
    }
}
