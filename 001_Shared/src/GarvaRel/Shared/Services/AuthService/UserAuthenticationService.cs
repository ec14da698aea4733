/*
 * Chooses how to authenticate the user for an organization and runs that method. Smartcard
 * configurations use derived credentials, with an optional username and password fallback.
 * Otherwise, biometrics are used when the app supports them and the user has enabled them, and the
 * user is asked when only the biometric preference flag is set. Username and password cover every
 * other case. Results come back as Error values, and the biometric and username paths update
 * IsAuthenticatedViaBiometric.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Services.AuthService
{
    public class UserAuthenticationService : BaseAPIService
    {
        public async Task<Error> PerformAuthenticationIfNeededAsync(string orgCode, Func<Task<int>> checkUserPrefAsync, 
            Func<Task<bool>> checkFallbackAuthenticationPrefAsync, bool blnCheckBiometricAuth = true)
        {
            // Assigned before branching because the derived-credentials path authenticates through
            // this inherited context.
            context = OrganizationConnection.Instance.GetAPIContext();

            if (OrganizationConnection.Instance.Configuration.UserAuthMethod == UserAuthenticationMethod.SMARTCARD)
            {
                return await AuthenticateUserUsingDerivedCredentialsAsync(orgCode,checkFallbackAuthenticationPrefAsync);
            }
            
            // With biometric checks turned off, authentication goes straight to username and
            // password, even when biometrics are enabled.
            if (!blnCheckBiometricAuth)
            {
                return await AuthenticateUserUsingUsernamePasswordAsync(orgCode);
            }
            var isSupportedBiometric = await IsAppSupportedBiometricAuthentication();
            // An enabled biometric setting takes priority over asking the user.
            if (isSupportedBiometric && DiContainer.Default.Resolve<IUserBiometricAuthentication>().UserSettingsForBiometricAuthentication)
            {
                return await AuthenticateUserUsingBiometricAsync();
            }

            if (isSupportedBiometric &&
                DiContainer.Default.Resolve<IUserBiometricAuthentication>().UserPreferenceForBiometricAuth)
            {
                // checkUserPrefAsync must be non-null here, because awaiting a null delegate
                // result throws NullReferenceException. A result of 0 means yes, and any other
                // value means don't use.
                int status = await checkUserPrefAsync?.Invoke();
                if (status == 0)
                {
                    Logger.Info("User preference of using Touch ID/Face ID: Yes");
                    // A yes leads to API sign-in, and only a successful sign-in turns the
                    // biometric setting on. The sign-in result is returned either way.
                    var isSucessfulAuth = await APIContext.Instance.AuthenticateAPIUserAsync(OrganizationConnection.Instance.Configuration.Code);
                    if (isSucessfulAuth == Error.IWSAPIAuthenticationSuccess)
                    {
                        await DiContainer.Default.Resolve<IUserBiometricAuthentication>()
                            .UpdateBiometricSettingInDBAsync(true);
                    }

                    return isSucessfulAuth;
                }

                Logger.Info("User preference of using Touch ID/Face ID: Don't use");
                // Records the refusal before falling back to username and password.
                await DiContainer.Default.Resolve<IUserBiometricAuthentication>()
                    .UpdateUserPreferenceForBiometricAuthInDBAsync(false);

                return await AuthenticateUserUsingUsernamePasswordAsync(orgCode);
            }

            return await AuthenticateUserUsingUsernamePasswordAsync(orgCode);
        }

        public async Task<bool> IsAppSupportedBiometricAuthentication()
        {
            var isSupportBiometric = await DiContainer.Default.Resolve<IUserBiometricAuthentication>()
                .IsAppSupportsBiometricAuthAsync();
            Logger.Verbose("App supports biometric authentication:" + isSupportBiometric.ToString());
            return isSupportBiometric;
        }

        public async Task UpdateUserBiometricAuthSettingsAsync(bool bioAuthStatus, Action<bool> handleFirstTimeAuth)
        {
            // Enabling requires a successful API sign-in first; on failure the callback gets false
            // and the stored setting stays unchanged. Disabling skips the sign-in and is saved at
            // once.
            if (bioAuthStatus)
            {
                if (await APIContext.Instance.AuthenticateAPIUserAsync(OrganizationConnection.Instance.Configuration.Code) !=
                    Error.IWSAPIAuthenticationSuccess)
                {
                    Logger.Info("Sign in using username and password failed,  did not enable biometric authentication");
                    handleFirstTimeAuth?.Invoke(false);
                    return;
                }

                Logger.Info("Sign in using username and password successful, enabled biometric authentication");
            }
            await DiContainer.Default.Resolve<IUserBiometricAuthentication>().UpdateBiometricSettingInDBAsync(bioAuthStatus);

            handleFirstTimeAuth?.Invoke(bioAuthStatus);
        }

        async Task<Error> AuthenticateUserUsingBiometricAsync()
        {
            Logger.Info("Authenticate using Biometric");

            Error biomatricAuthenticationStatus = await DiContainer.Default.Resolve<IUserBiometricAuthentication>()
                .AuthenticateUserUsingBiometricAsync();
            if (biomatricAuthenticationStatus == Error.IWSAPIAuthenticationSuccess)
            {
                Logger.Info("Biometric Authentication: Successful");
                // Set only on success; a failed biometric attempt leaves the flag as it was and
                // returns the error unchanged.
                DiContainer.Default.Resolve<IUserBiometricAuthentication>().IsAuthenticatedViaBiometric = true;
            }
            else
            {
                Logger.Info("Biometric Authentication :" + biomatricAuthenticationStatus.ToString());
            }

            return biomatricAuthenticationStatus;
        }

        async Task<Error> AuthenticateUserUsingUsernamePasswordAsync(string orgCode)
        {
            Logger.Info("Authenticate using username and password");
            // Cleared before authenticating, so the flag stops reporting biometric sign-in
            // whatever the outcome.
            DiContainer.Default.Resolve<IUserBiometricAuthentication>().IsAuthenticatedViaBiometric = false;

            return await AuthenticateIfNeededAsync(orgCode);
        }

        async Task<Error> AuthenticateUserUsingDerivedCredentialsAsync(string orgCode, Func<Task<bool>> checkFallbackAuthenticationPrefAsync)
        {
            Logger.Info("Authenticate using derived credentials");

            var result = await context.AuthenticateAPIUserAsync(orgCode);

            // Only certificate failure or cancellation offers the fallback, and any other result
            // is returned as is. Declining the fallback returns IWSAPICancelled.
            // checkFallbackAuthenticationPrefAsync must be non-null on this path.
            if (result == Error.CertificateAuthenticationFails || result == Error.IWSAPICancelled)
            {
                if (await checkFallbackAuthenticationPrefAsync?.Invoke())
                {
                    // The fallback-mode flag is set only while the username and password attempt
                    // runs, then reset.
                    OrganizationConnection.Instance.IsUserAuthenticationInFallbackMode = true;
                    result = await AuthenticateUserUsingUsernamePasswordAsync(orgCode);

                    OrganizationConnection.Instance.IsUserAuthenticationInFallbackMode = false;
                }
                else
                {
                    result = Error.IWSAPICancelled;
                }
            }

            return result;
        }


    }
}
