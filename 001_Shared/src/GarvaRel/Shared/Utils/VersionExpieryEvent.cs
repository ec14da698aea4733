/*
 * A message-bus event that carries a version expiry date. The parameterless form uses
 * DateTime.MinValue, and the event id is the runtime type's full name.
 */
using DSoft.Messaging;
using System;

namespace GarvaRel.Shared.Utils
{
    public class VersionExpieryEvent : MessageBusEvent
    {
        public readonly DateTime ExpiryDate;
        public VersionExpieryEvent(DateTime ed)
        {
            ExpiryDate = ed;
        }
        public VersionExpieryEvent()
        {
            ExpiryDate = DateTime.MinValue;
        }
        public override string EventId => GetType().FullName;

    }
}
