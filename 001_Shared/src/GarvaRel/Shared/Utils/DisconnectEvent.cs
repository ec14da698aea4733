/*
 * Message bus event whose identifier is its runtime type's short class name.
 */
using DSoft.Messaging;

namespace GarvaRel.Shared.Utils
{
    public class DisconnectEvent : MessageBusEvent
    {
        public override string EventId => GetType().Name;
    }
}
