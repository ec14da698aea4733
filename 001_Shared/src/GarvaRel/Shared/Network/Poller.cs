/*
 * Runs periodic background polls against the server. DummyPoller does nothing at all.
 * Poller<TRemoteResult> starts its timer after a delay chosen by a subclass hook, and each tick
 * fetches data newer than the stored checkpoint. The checkpoint that HandleResponseAsync returns
 * is sent with the next fetch. Polls run under a shared async lock, and errors from timer ticks
 * are reported through HandleError.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Network.DataTransfer;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Network
{
	public class DummyPoller : IPoller
	{
		public Task StartAsync()
		{
			return Task.FromResult(0);
		}

		public Task RefreshAsync()
		{
			return Task.FromResult(0);
		}

		public void Dispose() { }

		public void ChangeInterval(TimeSpan interval) { }
	}

	/// <summary>
	/// Subclasses supply the fetch, the response handling and the error reporting. The base class
	/// owns the timer, the checkpoint and cancellation.
	/// </summary>
	public abstract class Poller<TRemoteResult> : IPoller
	{
		protected enum InitResult
		{
			RefreshSynchronously,
			WaitRandomTime,
			RefreshNow,
			RefreshAfterLaunchFromKill
		}

		private TimeSpan interval;
		private const int MIN_DELAY_AFTER_LAUNCH_FROM_KILL_SEC = 180;
		private const int MAX_RANDOM_DELAY_AFTER_LAUNCH_FROM_KILL_SEC = 300;
		private const int MAX_RANDOM_DELAY_SEC = 45;

		private readonly Timer timer;
		private readonly AuthorizedPssServer server;
		private readonly CancellationTokenSource tokenSource;
		private long checkpoint;

		protected Poller(AuthorizedPssServer server, TimeSpan interval)
		{
			this.server = server;
			this.interval = interval;
			tokenSource = new CancellationTokenSource();
			// This constructor form creates the timer without scheduling it, so nothing fires
			// until StartAsync calls Change.
			timer = new Timer(TimerCallback);
		}

		protected virtual Task<InitResult> InitAsync()
		{
			return Task.FromResult(InitResult.RefreshSynchronously);
		}

		protected abstract Task<long> HandleResponseAsync(RemoteResponse<TRemoteResult> response, CancellationToken token);

		protected abstract Task<RemoteResponse<TRemoteResult>> GetAsync(AuthorizedPssServer server, long checkpoint, CancellationToken token);

		protected abstract void HandleError(Exception e);

		protected void SetCheckpoint(long lastCheckpoint)
		{
			checkpoint = lastCheckpoint;
		}

		/// <summary>
		/// Picks the first due time from InitAsync. RefreshSynchronously polls once inline and then
		/// waits a full interval. WaitRandomTime waits a random delay under 45 seconds, and
		/// RefreshNow fires at once. RefreshAfterLaunchFromKill waits 180 seconds plus a random
		/// extra below 300.
		/// </summary>
		public async Task StartAsync()
		{
			var random = new RandomGenerator();
			var initResult = await InitAsync();
			TimeSpan startDelay = interval;
			switch (initResult)
			{
				case InitResult.WaitRandomTime:
					startDelay = TimeSpan.FromSeconds(random.Next(0, MAX_RANDOM_DELAY_SEC));
					break;
				case InitResult.RefreshSynchronously:
					await PollAsync();
					break;
				case InitResult.RefreshNow:
					startDelay = TimeSpan.Zero;
					break;
				case InitResult.RefreshAfterLaunchFromKill:
					startDelay =
						TimeSpan.FromSeconds(
							MIN_DELAY_AFTER_LAUNCH_FROM_KILL_SEC + random.Next(0, MAX_RANDOM_DELAY_AFTER_LAUNCH_FROM_KILL_SEC));
					break;
				default:
					throw new InvalidOperationException("Unhandled init status code");
			}
			Logger.Verbose($"Init status code {initResult}, delay call for {startDelay}");
			timer?.Change(startDelay, interval);
		}

		/// <summary>
		/// An exception from the poll propagates to the caller, and the timer reset and shortcut
		/// creation are then skipped. On success the next tick is pushed a full interval out.
		/// </summary>
		public async Task RefreshAsync()
		{
			await PollAsync();
			timer.Change(interval, interval);
			DiContainer.Default.Resolve<IAppShortcut>().CreateAppShortcuts();
		}

		private static AsyncLock locker = PollerLock.Instance;

		protected async Task PollAsync()
		{
			using (await locker.Lock())
			{
				// The checkpoint travels with the request so the server can return only changes
				// since the last handled response.
				var response = await GetAsync(server, checkpoint, tokenSource.Token);
				if (null == response)
					return;
				if (!response.IsOkResponse())
				{
					throw new RemoteReturnedNotOkException(response.StatusCode);
				}
				checkpoint = await HandleResponseAsync(response, tokenSource.Token);
			}
		}

		/// <summary>
		/// This is async void, so every exception must be caught here or it would escape the timer.
		/// A cancellation caused by Dispose is expected and is not reported.
		/// </summary>
		private async void TimerCallback(object state)
		{
			try
			{
				await OnTimerEvent();
			}
			catch (TaskCanceledException canceled)
			{
				if (!tokenSource.IsCancellationRequested)
				{
					HandleError(canceled);
				}
			}

			catch (Exception e)
			{
				HandleError(e);
			}
		}

		protected virtual async Task OnTimerEvent()
		{
			await PollAsync();
		}

		public void Dispose()
		{
			// Cancelling before disposing the timer lets an in-flight poll end with cancellation
			// that TimerCallback then ignores.
			tokenSource.Cancel();
			timer.Dispose();
		}

		public virtual void ChangeInterval(TimeSpan newInterval)
		{
			if (interval == newInterval)
			{
				return;
			}
			interval = newInterval;
			// The new interval is also used as the next due time, so the coming tick is
			// rescheduled from now.
			timer.Change(newInterval, newInterval);
		}
	}
}
