/*
 * Provides an awaitable mutual-exclusion lock: Lock returns a disposable token, and disposing the
 * token releases the lock. Queued callers wait in FIFO order as TaskCompletionSource entries,
 * guarded by a plain monitor. Release hands ownership straight to the first waiter, so the locked
 * flag stays set throughout. A caller's token, a timeout, or disposing the AsyncLock cancels
 * pending waits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Utils
{
    class Lock : IDisposable
    {
        private readonly Action unlock;

        public Lock(Action unlock)
        {
            this.unlock = unlock;
        }
        public void Dispose()
        {
            unlock();
        }
    }

    public class AsyncLock : IDisposable
    {
        private readonly LinkedList<TaskCompletionSource<IDisposable>> waiters =
            new LinkedList<TaskCompletionSource<IDisposable>>();

        private readonly object locker = new object();
        private readonly CancellationTokenSource superCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// True while some caller holds a token; it is cleared only when a release finds no
        /// waiters.
        /// </summary>
        private bool locked;

        public AsyncLock()
        {
            this.locked = false;
        }

        private void CancelWaitForLock(TaskCompletionSource<IDisposable> tcs)
        {
            lock (locker)
            {
                tcs.TrySetCanceled();
                waiters.Remove(tcs);
            }
        }

        public Task<IDisposable> Lock(TimeSpan timeToWait, CancellationToken token = default)
        {
            CancellationTokenSource timeSpanCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, superCancellationTokenSource.Token);
            // The timeout becomes a cancellation: after timeToWait a queued wait ends as a
            // cancelled task, while a lock that is free right away is still granted.
            timeSpanCancellationTokenSource.CancelAfter(timeToWait);
            return Lock(timeSpanCancellationTokenSource.Token);
        }

        public Task<IDisposable> Lock(CancellationToken token = default)
        {
            CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(token, superCancellationTokenSource.Token);
            lock (locker)
            {
                if (locked)
                {
                    var tcs = new TaskCompletionSource<IDisposable>();
                    waiters.AddLast(tcs);

                    // A waiter cancelled while queued is removed under the monitor, so Release
                    // never dequeues it afterwards.
                    linkedCts.Token.Register(() =>
                    {
                        CancelWaitForLock(tcs);
                    });

                    return tcs.Task;
                }
                else
                {
                    locked = true;
                    return Task.FromResult<IDisposable>(
                        new Lock(Release));
                }
            }
        }

        private void Release()
        {
            lock (locker)
            {
                if (waiters.Any())
                {
                    var firstWaiter = waiters.First();
                    waiters.RemoveFirst();
                    firstWaiter.SetResult(new Lock(Release));
                }
                else
                {
                    locked = false;
                }
            }
        }

        public void Dispose()
        {
            // Cancels every pending wait through the linked tokens; the current holder keeps the
            // lock until it disposes its token.
            superCancellationTokenSource.Cancel();
        }
    }
}
