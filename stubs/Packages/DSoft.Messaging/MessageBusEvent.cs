// Stand-in for the NuGet package DSoft.Messaging (not served by the registry): only the members GarvaRel calls.
namespace DSoft.Messaging
{
    public abstract class MessageBusEvent
    {
        public abstract string EventId { get; }
    }
}
