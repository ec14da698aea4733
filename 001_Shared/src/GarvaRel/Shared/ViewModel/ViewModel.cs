/*
 * Base view model that routes dialogs, busy indicators and UI-thread work to callbacks set by the
 * platform layer. Errors passed to ErrorHandler become dialog models shown through DialogCallback.
 * The dialog helpers build DialogModel instances and return or test the index of the pressed
 * button. The callbacks are invoked without null checks, so each must be assigned before any
 * method that uses it runs.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.JailbreakDetection;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Services.AuthService;
using GarvaRel.Shared.Utils;
using Res;
using Shared.Utils;
using DiContainer = GarvaRel.Shared.Utils.DiContainer;

namespace GarvaRel.Shared.ViewModel
{
    public class ViewModel
    {
        /// <summary>
        /// The public field and the read-only property expose the same handler instance.
        /// </summary>
        public ErrorHandler errorHandler;
        public ErrorHandler ErrorHandler => errorHandler;

        public IBusyIndicatorFactory BusyIndicatorFactory { get; set; }

        /// <summary>
        /// Resolves to the index of the button the user pressed.
        /// </summary>
        public Func<IDialogModel, Task<int>> DialogCallback { get; set; }

        public Action<Action> RunOnUiThreadCallback { get; set; }

        //this is handled separately because user can retry after opening settings
        public Action OpenLocationSettingsCallback { get; set; }

        /// <summary>
        /// Reports true when there is no OrganizationConnection; the setter writes to the instance,
        /// so one must exist.
        /// </summary>
        public bool IsCollabInitCompleted
        {
            get { return OrganizationConnection.Instance == null || OrganizationConnection.Instance.IsCollabInitCompleted; }
            set { OrganizationConnection.Instance.IsCollabInitCompleted = value; }
        }

        public ViewModel()
        {
            // Errors reported through this handler are shown with this view model's
            // DialogCallback.
            errorHandler = new ErrorHandler(ShowErrorDialogAsync);
        }

        private async Task ShowErrorDialogAsync(ErrorInfo errorInfo)
        {
            var dialogModel = new DialogModel(errorInfo, (Action)null);
            await DialogCallback.Invoke(dialogModel);
        }

        public async Task<int> ShowDialogAsync(IDialogModel model)
        {
            return await DialogCallback.Invoke(model);
        }

        public async Task ShowLocationServicesDisabledDialogAsync(Action OnBackPressed = null)
        {
            IDialogModel model = new DialogModel(
                Errors.ByStatusCode(Error.LocationServicesDisabled),
                strings.settings, OnBackPressed);

            var buttonPressed = await DialogCallback.Invoke(model);
            // A result of 0 opens the location settings through OpenLocationSettingsCallback; any
            // other result does nothing.
            if (buttonPressed == 0)
            {
                OpenLocationSettingsCallback.Invoke();
            }
        }

        public async Task ShowLocationServicesDisabledDialog(string rightBtnLabel, Action OnBackPressed = null)
        {
            IDialogModel model = new DialogModel(
                Errors.ByStatusCode(Error.LocationServicesDisabled),
                strings.settings, rightBtnLabel, OnBackPressed);
            var buttonPressed = await DialogCallback.Invoke(model);
            if (buttonPressed == 0)
            {
                OpenLocationSettingsCallback.Invoke();
            }
        }

        /// <summary>
        /// Returns the raw button index so the caller decides what each button does.
        /// </summary>
        public async Task<int> ShowLocationServicesDisabledDialogReport(string Message, string rightBtnLabel, Action OnBackPressed = null)
        {
            IDialogModel model = new DialogModel(
                errors.location_services_disabled_title,
                Message,
                strings.settings, rightBtnLabel, OnBackPressed);
            return await DialogCallback.Invoke(model);
        }

        public async Task<int> ShowLocationDisabledDialogAsync()
        {

            IDialogModel model = new DialogModel(
                Errors.ByStatusCode(Error.LocationServicesDisabled),
                strings.settings, (Action)null);
            return await DialogCallback.Invoke(model);

        }

        /// <summary>
        /// Opens the settings directly, with no dialog shown first.
        /// </summary>
        public void showSettingsDialog()
        {
            OpenLocationSettingsCallback.Invoke();
        }

        public async Task<int> ShowDialogAsync(string title, string message, string[] buttonLabels, Action onClose = null)
        {
            IDialogModel model = new DialogModel(title, message, buttonLabels, onClose);
            return await ShowDialogAsync(model);
        }

        public void ShowDialog(IDialogModel model)
        {
            // The returned task is not awaited, so the pressed-button index is discarded.
            DialogCallback.Invoke(model);
        }

        public void ShowDialog(string title, string message, string dismissLabel)
        {
            DialogCallback.Invoke(new DialogModel(title, message, new[] { dismissLabel }, (Action)null));
        }

        public async Task<bool> ShowConfirmDialogAsync(IDialogModel model)
        {
            // True only when the button at index 0 is pressed.
            return await DialogCallback.Invoke(model) == 0;
        }

        public async Task<bool> ShowConfirmDialogAsync(string title, string message, string leftButtonLabel = null, string rightButtonLabel = null)
        {
            // Null labels fall back to the localized cancel and OK strings.
            IDialogModel model = new DialogModel(title, message,
                new[] { leftButtonLabel ?? strings.cancel, rightButtonLabel ?? strings.OK }, (Action)null
            );

            return await ShowConfirmDialogAsync(model);
        }

        public async Task<IBusyIndicator> CreateBusyIndicator(string message = null, Action onCancel = null)
        {
            return await BusyIndicatorFactory.CreateAsync(message, onCancel);
        }

        public void RunOnUiThread(Action action)
        {
            RunOnUiThreadCallback.Invoke(action);
        }

        public async Task DisplayBiometricFailedDialog()
        {
            Logger.Info("Biometric authentication failed/cancelled");
            // Failures from the dialog or from disabling are logged and swallowed, so callers
            // always see the task complete.
            try
            {
                var data = await ShowDialogAsync(errors.biometric_auth_failed_title, errors.biometric_auth_failed_message,
                    new[] { strings.disable, strings.OK });
                // Only a result of 1 disables biometric authentication; any other button just
                // closes the dialog.
                if (data == 1)
                {
                    await PerformDisableBiometricAuthentication();
                }
            }
            catch (Exception exe)
            {
                Logger.Error(exe.Message);
            }
        }
        /// <summary>
        /// Disables biometrics first through UserAuthenticationService, then through
        /// IUserBiometricAuthentication. The awaits run in order, so if the first call fails the
        /// second is skipped.
        /// </summary>
        private async Task PerformDisableBiometricAuthentication()
        {
            UserAuthenticationService userAuthService = new UserAuthenticationService();
            await userAuthService.UpdateUserBiometricAuthSettingsAsync(false, null);
            await DiContainer.Default.Resolve<IUserBiometricAuthentication>().UpdateUserPreferenceForBiometricAuthInDBAsync(false);
            Logger.Info("User disabled biometric authentication");
        }

        /// <summary>
        /// Returns the raw button index without acting on it, leaving the choice to the caller.
        /// </summary>
        public async Task<int> CheckBiometricUserPrefAsync()
        {
            Logger.Info("Check biometric user preferance");
            var data = await ShowDialogAsync(strings.access_biometric_authentication_title, strings.access_biometric_authentication_message
                   , new[] { strings.do_not_use, strings.OK });
            return data;

        }

        /// <summary>
        /// Delegates entirely to ChangeConfigurationManager and passes its result through
        /// unchanged.
        /// </summary>
        public async Task<bool> CheckFallbackAuthenticationPrefAsync()
        {
            var data = await ChangeConfigurationManager.Instance.CreateQueueOperationForUserAuthFailure();
            return data;

        }

    }
}
