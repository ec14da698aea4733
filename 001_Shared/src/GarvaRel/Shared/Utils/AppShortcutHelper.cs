/*
 * Answers app-shortcut questions from the shared OrganizationConnection.Instance. The two
 * properties decide which shortcuts may be offered, and GetLatestLiveAlertForAppShortcut picks the
 * event a shortcut should open. Each member checks Instance for null first, so before a connection
 * exists they return false or null.
 */
using GarvaRel.Shared.Model;
using System;

namespace GarvaRel.Shared.Utils
{
    public static class AppShortcutHelper
    {

        public static bool CanCreatShortcutForAlertPublishing
        {
            get
            {
                // Publishing needs all three at once: a connection, an operator user, and
                // publishing enabled in the organization configuration.
                return OrganizationConnection.Instance != null && OrganizationConnection.Instance.User.IsOperator && OrganizationConnection.Instance.Configuration.IsPublishingEnabled;
            }
        }

        public static bool CanCreatShortcutForSendEmergency
        {
            get
            {
                return OrganizationConnection.Instance != null && OrganizationConnection.Instance.Configuration.IsEmergencyEnabled;
            }
        }

        public static IEvent GetLatestLiveAlertForAppShortcut()
        {
            IEvent result = null;

            // Returns the first event in Events.All enumeration order that is an Alert or a
            // PersonnelAccountabilityEvent and has not ended; other event types are skipped. If
            // events exist but none is live, the method returns null without writing the "No live
            // alerts." log.
            if (OrganizationConnection.Instance != null && OrganizationConnection.Instance.Events.All.Count > 0)
            {
                foreach (var evt in OrganizationConnection.Instance.Events.All)
                {
                    if (evt.Type == EventType.Alert)
                    {
                        var alert = (Alert)evt;
                        if (!alert.HasEnded)
                        {
                            result = alert;
                        }
                    }
                    else if (evt.Type == EventType.PersonnelAccountabilityEvent)
                    {
                        var paEvt = (PersonnelAccountabilityEvent)evt;
                        if (!paEvt.HasEnded)
                        {
                            result = paEvt;
                        }
                    }

                    if (result != null)
                    {
                        Logger.Info("Latest Live alert message ID for app shortcut:" + result.Id);
                        break;
                    }
                }
                return result;
            }

            Logger.Info("No live alerts.");
            return null;
        }
    }
}
