// Stand-in for the NuGet package DSoft.Messaging (not served by the registry): only the members GarvaRel calls.
using System;
using System.Collections.Generic;

namespace DSoft.Messaging
{
    // Handlers are kept per event id (the EventId of the registered event type) and run on the posting thread.
    public class MessageBus
    {
        private readonly Dictionary<string, List<Action<object, MessageBusEvent>>> handlers = new Dictionary<string, List<Action<object, MessageBusEvent>>>();

        public static MessageBus Default { get; } = new MessageBus();

        public void Register<T>(Action<object, MessageBusEvent> action) where T : MessageBusEvent, new()
        {
            var eventId = new T().EventId;
            lock (handlers)
            {
                if (!handlers.TryGetValue(eventId, out var list))
                {
                    list = new List<Action<object, MessageBusEvent>>();
                    handlers[eventId] = list;
                }
                list.Add(action);
            }
        }

        public void DeRegister<T>(Action<object, MessageBusEvent> action) where T : MessageBusEvent, new()
        {
            var eventId = new T().EventId;
            lock (handlers)
            {
                if (handlers.TryGetValue(eventId, out var list))
                {
                    list.Remove(action);
                }
            }
        }

        public void Post(MessageBusEvent evnt)
        {
            if (evnt == null)
            {
                throw new ArgumentNullException(nameof(evnt));
            }
            Action<object, MessageBusEvent>[] targets;
            lock (handlers)
            {
                if (!handlers.TryGetValue(evnt.EventId, out var list))
                {
                    return;
                }
                targets = list.ToArray();
            }
            foreach (var target in targets)
            {
                target(this, evnt);
            }
        }

        public void Clear(string eventId)
        {
            lock (handlers)
            {
                handlers.Remove(eventId);
            }
        }
    }
}
