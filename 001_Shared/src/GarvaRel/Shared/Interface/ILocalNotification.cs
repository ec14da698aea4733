/*
 * Platform notifications: shows event alerts by id and EventType and button-state notices, and
 * cancels emergency or collaboration ones.
 */
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using System;

namespace GarvaRel.Shared.Interface
{
    public interface ILocalNotification
    {
        void ShowLocalNotification(Int32 eventId, string title, string message, EventType eventType);
        void ShowButtonStateNotification(string title, string message);
        void CancelEmergencyNotification();
        void CancelCollabNotification();
    }
}
