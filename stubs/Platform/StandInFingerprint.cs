// Stands in for the device's biometric reader behind Plugin.Fingerprint's CrossFingerprint.Current.
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace GarvaRel.Stubs.Platform
{
    public class StandInFingerprint : IFingerprint
    {
        // Whether the device has a biometric reader with an enrolled finger or face.
        public static FingerprintAvailability Availability { get; set; } = FingerprintAvailability.NoFingerprint;

        // What the next prompt ends with, and the message the OS gives with it.
        public static FingerprintAuthenticationResultStatus Result { get; set; } = FingerprintAuthenticationResultStatus.Succeeded;
        public static string ErrorMessage { get; set; } = string.Empty;

        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(Availability);

        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(Availability == FingerprintAvailability.Available);

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig)
        {
            if (Availability != FingerprintAvailability.Available)
            {
                return Task.FromResult(new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.UnknownError, ErrorMessage = "No biometrics enrolled." });
            }
            return Task.FromResult(new FingerprintAuthenticationResult { Status = Result, ErrorMessage = ErrorMessage ?? string.Empty });
        }
    }
}
