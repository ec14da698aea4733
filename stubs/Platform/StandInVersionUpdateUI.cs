// Stands in for the app projects' IVersionUpdateUI: shows the project's VersionExpiryDialogViewModel.
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel.DialogViewModels;

namespace GarvaRel.Stubs.Platform
{
    public class StandInVersionUpdateUI : IVersionUpdateUI
    {
        public Task Show(DateTime expiryTime)
        {
            var viewModel = Screen.Attach(new VersionExpiryDialogViewModel(() => PlatformActions.OpenStore(), () => PlatformActions.TerminateApplication()));
            return viewModel.Show(expiryTime);
        }
    }
}
