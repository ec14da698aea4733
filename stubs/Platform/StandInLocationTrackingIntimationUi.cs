// Stands in for the app projects' ILocationTrackingIntimationUi: the notice LocationTrackingViewModel has shown when an admin schedules location tracking.
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;

namespace GarvaRel.Stubs.Platform
{
    public class StandInLocationTrackingIntimationUi : ILocationTrackingIntimationUi
    {
        public const string Title = "Location tracking";

        // An OK-only dialog with the project's location disclaimer for the active schedule's interval.
        public Task ShowDialogAsync()
        {
            var minutes = LocationTrackingViewModel.Instance.LocationTrackingIntervalInMinutes;
            var message = string.Format(global::Shared.Utils.ResourceManager.location_disclaimer_1, minutes == 1 ? "minute" : minutes + " minutes");
            var screen = Screen.Attach(new GarvaRel.Shared.ViewModel.ViewModel());
            return screen.ShowDialogAsync(Title, message, new[] { Res.strings.OK });
        }
    }
}
