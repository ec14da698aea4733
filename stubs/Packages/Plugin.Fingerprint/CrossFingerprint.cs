// Stand-in for the NuGet package Plugin.Fingerprint (not served by the registry): only the members GarvaRel calls.
using System;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    // The platform sets Current to the device's biometric reader; reading it before that is a wiring error.
    public static class CrossFingerprint
    {
        private static IFingerprint current;

        public static IFingerprint Current
        {
            get => current ?? throw new InvalidOperationException("CrossFingerprint.Current has not been set by the platform.");
            set => current = value;
        }
    }
}
