// Stand-in for the NuGet package Plugin.Fingerprint (not served by the registry): only the members GarvaRel calls.
namespace Plugin.Fingerprint.Abstractions
{
    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }
        public string ErrorMessage { get; set; } = string.Empty;
    }

    public enum FingerprintAuthenticationResultStatus
    {
        Succeeded,
        Failed,
        Canceled,
        TooManyAttempts,
        UnknownError
    }

    public enum FingerprintAvailability
    {
        Available,
        NoFingerprint
    }
}
