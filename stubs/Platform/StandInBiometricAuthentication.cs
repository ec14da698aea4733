// Stands in for the app projects' IUserBiometricAuthentication: joins the interface to the project's BaseUserBiometricAuthentication (whose member names differ).
using System.Threading.Tasks;
using GarvaRel.Shared.BiometricAuthentication;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;

namespace GarvaRel.Stubs.Platform
{
    // The reading itself comes from the biometric reader, StandInFingerprint.
    public class StandInBiometricAuthentication : BaseUserBiometricAuthentication, IUserBiometricAuthentication
    {
        public Task<bool> IsAppSupportsBiometricAuthAsync() => IsAppSupportsBiometricAuthenticationAsync();

        public Task<Error> AuthenticateUserUsingBiometricAsync() => AuthenticateUsingBiometricAsync();

        public Task UpdateBiometricSettingInDBAsync(bool biometricAuthStatus) => UpdateBiometricAuthSettingInDBAsync(biometricAuthStatus);

        public bool IsAuthenticatedViaBiometric
        {
            get => IsUserAuthenticatedViaBiometric;
            set => IsUserAuthenticatedViaBiometric = value;
        }

        public Task UpdateUserPreferenceForBiometricAuthInDBAsync(bool userPref) => UpdateUserPrefForBiometricAuthInDBAsync(userPref);

        public bool UserPreferenceForBiometricAuth => UserPrefForBiometricAuth;

        public bool UserSettingsForBiometricAuthentication => UserSettingsForBiometricAuth;
    }
}
