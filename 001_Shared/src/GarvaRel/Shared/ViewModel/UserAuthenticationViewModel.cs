/*
 * Reacts to the organization switching its user authentication method, and asks the user what to
 * do after certificate authentication fails.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel
{
    public class UserAuthenticationViewModel : ViewModel
    {
        public UserAuthenticationViewModel()
        {
        }

        public async Task ShowAsync()
        {
            // Without an organization connection there is nothing to compare, so the call does
            // nothing.
            if (OrganizationConnection.Instance == null)
                return;

            if (OrganizationConnection.Instance.Configuration.PrevUserAuthMethod != OrganizationConnection.Instance.Configuration.UserAuthMethod)
            {
                Logger.Info("User Authentication type changed from " + OrganizationConnection.Instance.Configuration.PrevUserAuthMethod + " to " + OrganizationConnection.Instance.Configuration.UserAuthMethod);

                // Stored tokens are deleted before the previous method is updated, so if deletion
                // throws, the mismatch remains and the next call retries.
                await OrganizationConnection.Instance.GetAPIContext().DeleteAccessTokenFromDBAsync(OrganizationConnection.Instance.Configuration.Code);

                Logger.Info("Access token and refresh token deleted from Db for connected org");

                // Recording the current method as the previous one and saving the configuration
                // makes later calls do nothing until the method changes again.
                OrganizationConnection.Instance.Configuration.PrevUserAuthMethod = OrganizationConnection.Instance.Configuration.UserAuthMethod;
                await DiContainer.Default.Resolve<IDao>().Update(OrganizationConnection.Instance.Configuration);

                var isAppSupportsBiometricAuth = await DiContainer.Default.Resolve<IUserBiometricAuthentication>().IsAppSupportsBiometricAuthAsync();

                // Only when the app supports biometrics and the user has enabled them is the user
                // told, and the biometric setting then turned off.
                if (isAppSupportsBiometricAuth && DiContainer.Default.Resolve<IUserBiometricAuthentication>().UserSettingsForBiometricAuthentication)
                {
                    await ShowDialogAsync(Res.strings.smart_card_authentication_title, Res.strings.smart_card_authentication_message, new[] { Res.strings.OK }, null);
                    await DiContainer.Default.Resolve<IUserBiometricAuthentication>().UpdateBiometricSettingInDBAsync(false);
                }
            }
        }

        public async Task<int> ShowAuthFailureDialogAsync()
        {
            if (OrganizationConnection.Instance != null)
            {
                Logger.Info("Certificate authentication fails, check user wants to continue using Username and Password");
                // The dialog content comes from the API context's smart card error code; the
                // dialog's result is returned, or -1 when no organization is connected.
                IDialogModel authDenied = new DialogModel(Errors.BySpecialStatusCode(OrganizationConnection.Instance.GetAPIContext().SmartCardAuthError));
                return await ShowDialogAsync(authDenied);
            }
            return -1;
        }

    }
}
