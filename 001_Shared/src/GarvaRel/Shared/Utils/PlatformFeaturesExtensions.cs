/*
 * Static shortcuts that forward each question to the IPlatformFeatures registered in DiContainer,
 * so callers need no reference to the container. IsReportingApiSupported also reads as an
 * extension on PublishEvent.
 */
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.Utils
{
    // The build flavour's IPlatformFeatures, reached statically.
    public static class PlatformFeaturesExtensions
    {
        /// <summary>
        /// Resolved afresh on every call, so a later registration takes effect at once; calling
        /// before any registration throws InvalidOperationException.
        /// </summary>
        private static IPlatformFeatures Features => DiContainer.Default.Resolve<IPlatformFeatures>();

        public static bool IsMapFeatureEnabled() => Features.IsMapFeatureEnabled();
        public static bool EnablePersonalAlertButtonMenu() => Features.EnablePersonalAlertButtonMenu();
        public static bool IsJailbreakEnabledForVPS() => Features.IsJailbreakEnabledForVPS();
        public static bool IsCollaborationSupported() => Features.IsCollaborationSupported();
        public static bool IsMyProfileEnabled() => Features.IsMyProfileEnabled();
        public static bool IsReportingApiSupported(this PublishEvent publishEvent) => Features.IsReportingApiSupported(publishEvent);
    }
}
