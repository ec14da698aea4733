using DSoft.Messaging;
using System;
using System.Threading;

namespace GarvaRel.Shared.Utils
{
    public static class MessageBusExtensions
    {
        /// <summary>
        /// Registers a handler to a message bus event type, and removes it when the token is cancelled.
        /// </summary>
        public static void Register<T>(this MessageBus messageBus, Action handler, CancellationToken token) where T : MessageBusEvent, new()
        {
            // Kept in one variable so the same delegate instance is later passed to DeRegister.
            Action<object, MessageBusEvent> busHandler = (sender, e) =>
            {
                handler.Invoke();
            };
            messageBus.Register<T>(busHandler);
            // An already-cancelled token runs this callback at once, removing the handler
            // immediately.
            token.Register(() =>
            {
                MessageBus.Default.DeRegister<T>(busHandler);
            });
        }
    }
}
