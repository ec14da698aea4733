// Stands in for the app projects' ILocalNotification: the notifications the app posts in the device's notification tray.
using System.Collections.Generic;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;

namespace GarvaRel.Stubs.Platform
{
    public class StandInLocalNotification : ILocalNotification
    {
        public class Notification
        {
            public int EventId { get; set; }
            public string Title { get; set; }
            public string Message { get; set; }
            // Null for the alert-button state notification.
            public EventType? EventType { get; set; }
        }

        private static readonly List<Notification> tray = new List<Notification>();

        // The notifications in the tray now, oldest first.
        public static IReadOnlyList<Notification> Tray { get { lock (tray) { return tray.ToArray(); } } }

        public void ShowLocalNotification(int eventId, string title, string message, EventType eventType)
        {
            lock (tray)
            {
                tray.Add(new Notification { EventId = eventId, Title = title, Message = message, EventType = eventType });
            }
        }

        // One button-state notification at a time: a new one replaces the last.
        public void ShowButtonStateNotification(string title, string message)
        {
            lock (tray)
            {
                tray.RemoveAll(n => n.EventType == null);
                tray.Add(new Notification { Title = title, Message = message });
            }
        }

        public void CancelEmergencyNotification()
        {
            lock (tray)
            {
                tray.RemoveAll(n => n.EventType == EventType.Emergency);
            }
        }

        // Collaboration notifications come from push messages, which never reach this device; nothing of them is in the tray.
        public void CancelCollabNotification()
        {
        }
    }
}
