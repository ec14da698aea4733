/*
 * Asks the user whether to send their location with alert responses, but only when the
 * organization has just turned that setting on. The choice is stored in the organization
 * configuration and passed to the caller's callback. PrevSendLocationWithResponse records the
 * setting value last handled, so an unchanged setting never shows the dialog again.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.DialogViewModels
{
    public class UserConsentDialogViewModel : ViewModel
    {
        readonly Action<bool> UserPerformedAction;

        public UserConsentDialogViewModel(Action<bool> userPerformedAction) 
        {
            UserPerformedAction = userPerformedAction;
        }

        public async Task ShowAsync()
        {
            if (OrganizationConnection.Instance == null)
            {
                return;
            }
            // When the organization turns the feature off, no dialog is shown. A false choice is
            // written only if the feature was previously on, which keeps the previous value in
            // step.
            if (!OrganizationConnection.Instance.Configuration.ShouldSendLocationWithResponse)
            {
                if (OrganizationConnection.Instance.Configuration.PrevSendLocationWithResponse)
                {
                    await UpdateValuesInDB(false);
                }
                return;
            }
            // Past this point the setting is on, so equal values mean the user has already
            // answered for it.
            if (OrganizationConnection.Instance.Configuration.ShouldSendLocationWithResponse == OrganizationConnection.Instance.Configuration.PrevSendLocationWithResponse)
            {
                return;
            }

            if (OrganizationConnection.Instance == null)
            {
                return;
            }

            if (OrganizationConnection.Instance.IsCollaborationAutoEnrolmentStarted)
            {
                // Waits 45 seconds while collaboration auto-enrolment is running. The flag is not
                // checked again after the wait.
                await Task.Delay(45000);
            }

            // The instance is checked again because it may have gone away during the delay.
            if (OrganizationConnection.Instance != null)
            {
                int selectedIndex = await ShowDialogAsync(
                    Res.strings.location_access_sending_with_alert_response_title,
                    Res.strings.location_access_sending_with_alert_response_message,
                    new[] { Res.strings.DENY, Res.strings.ALLOW },
                    OnDeny);
                // Result 0 stores true, and results 1 and 101 store a denial. Any other value
                // throws NotSupportedException.
                switch (selectedIndex)
                {
                    case 0:
                        Logger.Info("##### Send Location With Response ##### : User Allow Location update");
                        await UpdateValuesInDB(true);
                        break;
                    case 1:
                    case 101:
                        OnDeny();
                        break;
                    default:
                        throw new NotSupportedException("Unexpected result from Update location Dialog.");
                }
            }
        }
        /// <summary>
        /// Declared async void so it fits an Action parameter, which means callers cannot await it.
        /// </summary>
        private async void OnDeny()
        {
            Logger.Info("##### Send Location With Response ##### : User Deny Location update");
            await UpdateValuesInDB(false);
        }

        /// <summary>
        /// Copies the current setting into PrevSendLocationWithResponse so the dialog stays hidden
        /// until the setting changes again. It then saves the configuration through IDao, clears
        /// the dialog-showing flag and reports the choice.
        /// </summary>
        private async Task UpdateValuesInDB(bool sendLocation)
        {
            if (OrganizationConnection.Instance == null)
            {
                return;
            }
            var dao = DiContainer.Default.Resolve<IDao>();
            OrganizationConnection.Instance.Configuration.UserLocationPreference = sendLocation;
            OrganizationConnection.Instance.Configuration.PrevSendLocationWithResponse = OrganizationConnection.Instance.Configuration.ShouldSendLocationWithResponse;
            await dao.Update(OrganizationConnection.Instance.Configuration);
            OrganizationConnection.Instance.IsDialogOnOrgConfigChangeShowingForLocWithResponse = false;
            UserPerformedAction?.Invoke(sendLocation);
        }
    }
}
