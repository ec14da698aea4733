// Stands in for the app projects' IUserAuthenticationIntimationUi: shows the project's UserAuthenticationViewModel.
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;

namespace GarvaRel.Stubs.Platform
{
    public class StandInUserAuthenticationIntimationUi : IUserAuthenticationIntimationUi
    {
        public Task ShowDialogAsync()
        {
            return Screen.Attach(new UserAuthenticationViewModel()).ShowAsync();
        }

        public Task<int> ShowAuthFailureDialogAsync()
        {
            return Screen.Attach(new UserAuthenticationViewModel()).ShowAuthFailureDialogAsync();
        }
    }
}
