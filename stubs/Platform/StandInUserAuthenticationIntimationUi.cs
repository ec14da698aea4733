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
            return PlatformScreens.Prepare(new UserAuthenticationViewModel()).ShowAsync();
        }

        public Task<int> ShowAuthFailureDialogAsync()
        {
            return PlatformScreens.Prepare(new UserAuthenticationViewModel()).ShowAuthFailureDialogAsync();
        }
    }
}
