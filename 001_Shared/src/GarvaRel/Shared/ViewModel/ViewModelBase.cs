/*
 * Shows a security warning when the device is detected as jailbroken, then runs an action supplied
 * by the caller. ShowAsync does nothing without an OrganizationConnection. Otherwise it runs the
 * check on a thread-pool task and sets a shared flag on ChangeConfigurationManager while the
 * dialog is shown. The action is passed as the dialog's close callback and is also called after
 * the dialog returns.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Services.AuthService;
using GarvaRel.Shared.JailbreakDetection;
using GarvaRel.Shared.Utils;
using Res;
using static Shared.Utils.ResourceManager;
using ChangeConfigurationManager = GarvaRel.Shared.Utils.ChangeConfigurationManager;
using DiContainer = GarvaRel.Shared.Utils.DiContainer;

namespace GarvaRel.Shared.ViewModel
{
    public class JailbreakDetectionViewModel : ViewModel
    {
        private readonly Action UserPerformedAction;

        public JailbreakDetectionViewModel(Action userPerformedAction)
        {
            UserPerformedAction = userPerformedAction;
        }
        public async Task ShowAsync()
        {
            if (OrganizationConnection.Instance != null)
            {
                var jailbreakDetection = DiContainer.Default.Resolve<IJailbreakDetection>();
                await Task.Run(async () =>
                {
                    // The flag is tested first, so while it is set the detection call is skipped
                    // and the dialog is shown again. The flag is reset only in the catch block
                    // below.
                    if (ChangeConfigurationManager.Instance.IsDialogShowingForSecurity || jailbreakDetection.IsDeviceJailbroken())
                    {
                        try
                        {
                            ChangeConfigurationManager.Instance.IsDialogShowingForSecurity = true;
                            await ShowDialogAsync(strings.os_security_compromised_title, os_security_compromised_message, new[] { strings.OK }, HandleJailbreakDetection);
                            HandleJailbreakDetection();
                        }
                        catch (Exception exe)
                        {
                            // Clearing the flag on failure makes the next call run detection
                            // again.
                            ChangeConfigurationManager.Instance.IsDialogShowingForSecurity = false;
                            Logger.Error("Error in showing Device Rooted dialog " + exe.Message);
                        }
                    }
                });
            }
        }
        public void HandleJailbreakDetection()
        {
            UserPerformedAction?.Invoke();
        }
    }
}
