using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Utils;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Res;
using Shared.Utils;
using System.Threading.Tasks;    

namespace GarvaRel.Shared.BiometricAuthentication
{
    public abstract class BaseUserBiometricAuthentication
    {
        private readonly System.Version MinBiometricAuthenicationSupportVersion = new System.Version(7, 10,0, 0);

        /// <summary>
        /// The null check on OrganizationConnection.Instance must come first, because both the
        /// version check and the role check dereference it. The checks short-circuit, so the plugin
        /// is never queried when the server version is too old.
        /// </summary>
        public async Task<bool> IsAppSupportsBiometricAuthenticationAsync()
        { 
            // Check whether IWS version supports biometric authentication
            if (OrganizationConnection.Instance == null || !IsIWSSupportedBiometricAuthentication())
            {
                return false;
            }           
            // Check whether user has enabled option biometric authentication on device setting. 
            if (!await IsBiometricEnabledInDeviceAsync())
            {
                return false;
            }      
            // Check whether org has the publishing feature enabled and if user has the Operator role.
            if (!OrganizationConnection.Instance.Configuration.IsPublishingEnabled || !OrganizationConnection.Instance.User.IsOperator)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both plugin queries must agree. GetAvailabilityAsync returns a detailed status, and only
        /// Available passes. The false argument asks about biometrics alone, without the device
        /// passcode as an alternative.
        /// </summary>
        private async Task<bool> IsBiometricEnabledInDeviceAsync()
        {          
            //Check biometric authentication is available on device
            if (await CrossFingerprint.Current.GetAvailabilityAsync(false) != FingerprintAvailability.Available)
            {
                return false;
            }
            if (!await CrossFingerprint.Current.IsAvailableAsync(false))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prompt text comes from resources. On iOS the prompt allows alternative authentication
        /// and shows a fallback title; on every other platform alternative authentication is off.
        /// The caller gets the mapped Error, not the raw plugin result.
        /// </summary>
        protected async Task<Error> AuthenticateUsingBiometricAsync()
        {           
            var authRequestConfig = new AuthenticationRequestConfiguration(ResourceManager.biometric_authentication_title, Res.strings.biometric_authentication_hint_text);
            
            // The platform name is compared case-sensitively with "iOS", so any other value takes
            // the Android branch, not only Android.
            if (DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>().PlatformName().Equals("iOS"))
            {
                authRequestConfig.FallbackTitle = Res.strings.biometric_auth_fallback_title;                
                authRequestConfig.AllowAlternativeAuthentication = true;         
            }
            else //Android
            {
                authRequestConfig.AllowAlternativeAuthentication = false;
            }   
            var result = await CrossFingerprint.Current.AuthenticateAsync(authRequestConfig);
            return MapErrorCode(result);    
        }

        /// <summary>
        /// Canceled maps to the user-cancel error and UnknownError maps to the system-cancel error.
        /// Failed is split further by its message, and every status not listed falls to
        /// BiometricAuthFailed.
        /// </summary>
        private Error MapErrorCode(FingerprintAuthenticationResult result)
        {
            switch (result.Status)
            {
                case FingerprintAuthenticationResultStatus.Canceled:
                    return Error.BiometricAuthCancelledByUser;
                case FingerprintAuthenticationResultStatus.Succeeded:
                    return Error.IWSAPIAuthenticationSuccess;
                case FingerprintAuthenticationResultStatus.TooManyAttempts:
                    return Error.BiometricTooManyAttempts;
                case FingerprintAuthenticationResultStatus.UnknownError:
                    return Error.BiometricUICancelledBySystem;
                // The message is trimmed and upper-cased before the comparison, so " Fingerprint
                // operation canceled. " matches and is reported as cancelled by the system rather
                // than as a failed attempt.
                case FingerprintAuthenticationResultStatus.Failed:
                    //On iOS we get error type as Failed and description as "PasscodeAuthentication" for error iOS.PluginExceptions.FingerprintDialogFallbackException 
                    if (string.Equals(result.ErrorMessage.Trim().ToUpper(), "FINGERPRINT OPERATION CANCELED."))
                    {
                        return Error.BiometricUICancelledBySystem;
                    }
                    else { return Error.BiometricAuthFailed; }
                default:
                    return Error.BiometricAuthFailed;
            }
        }

        /// <summary>
        /// Sets the flag on the in-memory configuration and then persists the whole configuration
        /// object. Exceptions are logged by message only and not rethrown, so the returned task
        /// completes normally even when the write fails.
        /// </summary>
        public async Task UpdateBiometricAuthSettingInDBAsync(bool biometricAuthStatus)
        {
            var dao = DiContainer.Default.Resolve<IDao>();
            try
            {
                if (OrganizationConnection.Instance.Configuration != null)
                {
                    OrganizationConnection.Instance.Configuration.UserSettingsForBiometricAuth = biometricAuthStatus;
                }
                await dao.Update(OrganizationConnection.Instance.Configuration);
                Logger.Info($"Biometric Authentication settings:{biometricAuthStatus}");
            }
            catch (System.Exception e)
            {
                Logger.Error(e.Message);
            }        
        }

        /// <summary>
        /// Same pattern as the settings update, but it writes UserPrefForBiometricAuth, a separate
        /// field from UserSettingsForBiometricAuth.
        /// </summary>
        public async Task UpdateUserPrefForBiometricAuthInDBAsync(bool userPref)
        {
            var dao = DiContainer.Default.Resolve<IDao>();
            try
            {
                if (OrganizationConnection.Instance.Configuration != null)
                {
                    OrganizationConnection.Instance.Configuration.UserPrefForBiometricAuth = userPref;
                }
                await dao.Update(OrganizationConnection.Instance.Configuration);
                Logger.Info($"Biometric Authentication Preference:{userPref}");
            }
            catch (System.Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Normalizes the configured server version with TextUtils.ParseSemVer before building a
        /// System.Version. A null value or a parse failure is logged and treated as unsupported.
        /// </summary>
        private bool IsIWSSupportedBiometricAuthentication()
        {            
            var iwsVersion = OrganizationConnection.Instance.Configuration.IwsVersion;
            try
            {
                Logger.Verbose($"IWS version: {iwsVersion}");
                var splittedVersion = new System.Version(TextUtils.ParseSemVer(iwsVersion));
                return splittedVersion >= MinBiometricAuthenicationSupportVersion;
            }
            catch (System.Exception e)
            {
                Logger.Error("Failed to parse IWS version.", e);
            }
            return false;
        }

        /// <summary>
        /// Reads and writes go straight to the shared connection instance, so every subclass
        /// instance sees the same value.
        /// </summary>
        public bool IsUserAuthenticatedViaBiometric
        {
            get
            {
                return OrganizationConnection.Instance.IsUserAuthenticatedViaBiometric;
            }
            set
            {
                OrganizationConnection.Instance.IsUserAuthenticatedViaBiometric = value;
            }
        }

        /// <summary>
        /// Reads the value last stored by UpdateUserPrefForBiometricAuthInDBAsync on the current
        /// configuration.
        /// </summary>
        public bool UserPrefForBiometricAuth
        {
            get
            {
                return OrganizationConnection.Instance.Configuration.UserPrefForBiometricAuth;
            }
        }

        /// <summary>
        /// Reads the value last stored by UpdateBiometricAuthSettingInDBAsync on the current
        /// configuration.
        /// </summary>
        public bool UserSettingsForBiometricAuth
        {
            get
            {
                return OrganizationConnection.Instance.Configuration.UserSettingsForBiometricAuth;
            }
        }
    }
}
