/*
 * Provides a cancellation token that is cancelled when a message of type T arrives on the default
 * message bus. The bus handler stays registered until Dispose cancels disposeSource, or until the
 * token passed to the constructor is cancelled, since disposeSource is linked to it.
 */
using DSoft.Messaging;
using System;
using System.Threading;

namespace GarvaRel.Shared.Utils
{
    /// <summary>
    /// A message bus cancellation token source - will cancel on receiving a message bus event.
    /// </summary>
    public class MessageBusCancellationTokenSource<T> : IDisposable where T : MessageBusEvent, new()
    {
        private readonly CancellationTokenSource eventSource = new CancellationTokenSource();
        private readonly CancellationTokenSource disposeSource;

        public CancellationTokenSource CancellationTokenSource => eventSource;
        public CancellationToken Token => eventSource.Token;

        public MessageBusCancellationTokenSource(CancellationToken token = default(CancellationToken))
        {
            disposeSource = CancellationTokenSource.CreateLinkedTokenSource(token);
            // Registration is tied to disposeSource.Token, so the Register extension deregisters
            // this handler once that token is cancelled.
            MessageBus.Default.Register<T>(() =>
            {
                Logger.Verbose($"MessageBusCancellationTokenSource - received event - cancelling");
                eventSource.Cancel();
            }, disposeSource.Token);
        }

        public void Dispose()
        {
            // Only stops listening; eventSource is neither cancelled nor disposed here, so Token
            // stays uncancelled unless the event already arrived.
            disposeSource.Cancel();
        }
    }
}
