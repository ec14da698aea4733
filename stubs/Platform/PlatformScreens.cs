// Stands in for the app projects' screen plumbing that the dialog stand-ins (the *IntimationUi / *Ui classes, IVersionUpdateUI) hand to the view models they create.
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;

namespace GarvaRel.Stubs.Platform
{
    // The host sets these the same way it sets them on its own screens' view models.
    public static class PlatformScreens
    {
        // Shows a dialog and returns the index of the button pressed (DialogModel.FirstButtonPressed, ...).
        public static Func<IDialogModel, Task<int>> DialogCallback { get; set; }

        public static Action<Action> RunOnUiThreadCallback { get; set; } = action => action();

        public static Action OpenLocationSettingsCallback { get; set; } = () => GarvaRel.Shared.Logger.Info("Platform: open the location settings");

        // What the app does when the user picks "upgrade" on the version-expiry dialog.
        public static Action OpenStore { get; set; } = () => GarvaRel.Shared.Logger.Info("Platform: open the app store");

        // What the app does when it has to close (version expired, device compromised).
        public static Action TerminateApplication { get; set; } = () => GarvaRel.Shared.Logger.Info("Platform: terminate the application");

        internal static T Prepare<T>(T viewModel) where T : GarvaRel.Shared.ViewModel.ViewModel
        {
            viewModel.DialogCallback = DialogCallback ?? throw new InvalidOperationException("PlatformScreens.DialogCallback has not been set by the host.");
            viewModel.RunOnUiThreadCallback = RunOnUiThreadCallback;
            viewModel.OpenLocationSettingsCallback = OpenLocationSettingsCallback;
            viewModel.BusyIndicatorFactory = DiContainer.Default.Resolve<IBusyIndicatorFactory>();
            return viewModel;
        }
    }
}
