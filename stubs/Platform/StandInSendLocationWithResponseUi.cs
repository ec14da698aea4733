// Stands in for the app projects' ISendLocationWithResponseUi: shows the project's UserConsentDialogViewModel (send the location with alert responses?).
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel.DialogViewModels;

namespace GarvaRel.Stubs.Platform
{
    public class StandInSendLocationWithResponseUi : ISendLocationWithResponseUi
    {
        // The user's choice is stored by the view model; no screen here shows the setting, so there is nothing to refresh.
        public Task ShowAsync()
        {
            return Screen.Attach(new UserConsentDialogViewModel(null)).ShowAsync();
        }
    }
}
