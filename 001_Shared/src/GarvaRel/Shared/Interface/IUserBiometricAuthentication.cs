/*
 * Biometric login support: checking whether the app supports it, running authentication that
 * yields an Error, and saving the setting and the user's preference to the database, with flags
 * for each.
 */
using GarvaRel.Shared.ErrorManagement;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Interface
{
    public interface IUserBiometricAuthentication
    {
        Task<bool> IsAppSupportsBiometricAuthAsync();
        Task<Error> AuthenticateUserUsingBiometricAsync();
        Task UpdateBiometricSettingInDBAsync(bool biometricAuthStatus);
        bool IsAuthenticatedViaBiometric { get; set; }
        Task UpdateUserPreferenceForBiometricAuthInDBAsync(bool userPref);
        bool UserPreferenceForBiometricAuth { get; }
        bool UserSettingsForBiometricAuthentication { get; }
    }
}
