// Stands in for the app projects' IAppCenter: crash reporting and analytics events, kept in memory instead of sent to App Center.
using System.Collections.Generic;
using GarvaRel.Shared.Interface;

namespace GarvaRel.Stubs.Platform
{
    public class StandInAppCenter : IAppCenter
    {
        private static readonly List<string> events = new List<string>();

        public static bool CrashHandlersInitialized { get; private set; }

        // The analytics events sent so far, oldest first.
        public static IReadOnlyList<string> SentEvents
        {
            get { lock (events) { return events.ToArray(); } }
        }

        public void InitializeCrashHandlers() => CrashHandlersInitialized = true;

        public void SendAnalyticsEvent(string eventName)
        {
            lock (events)
            {
                events.Add(eventName);
            }
            GarvaRel.Shared.Logger.Info("Analytics event: " + eventName);
        }
    }
}
