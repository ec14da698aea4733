/*
 * Platform hook that installs crash handlers and sends named analytics events.
 */
namespace GarvaRel.Shared.Interface
{
    public interface IAppCenter
    {
        void InitializeCrashHandlers();
        void SendAnalyticsEvent(string eventName);
    }
}
