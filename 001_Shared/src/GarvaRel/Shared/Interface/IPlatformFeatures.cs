/*
 * Per-platform feature switches and API client values. IsReportingApiSupported is the only member
 * that takes input, the PublishEvent being checked.
 */
namespace GarvaRel.Shared.Interface
{
    public interface IPlatformFeatures
    {
        bool IsMapFeatureEnabled();
        bool EnablePersonalAlertButtonMenu();
        string IWSAPIClientID();
        string IWSAPIRedirectURI();
        bool IsReportingApiSupported(Model.PublishEvent publishEvent);
        bool IsJailbreakEnabledForVPS();
        bool IsCollaborationSupported();
        bool IsPublishingAPISupported();
        bool IsUserAuthenticationEnabled();
        bool IsMyProfileEnabled();
    }
}
