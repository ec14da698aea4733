/*
 * No-op IManagedTask: Start returns an already completed task, Cancel does nothing, and every
 * subscriber gets an immediate completion with no values.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Media;

namespace GarvaRel.Shared.Utils
{
	public class NopManagedTask<T> : IManagedTask<T>
	{
		private readonly IObservable<T> subject = Observable.Empty<T>();

		public Task Start(CancellationToken token = default(CancellationToken))
		{
			return Task.FromResult(0);
		}

		public void Cancel()
		{
		}

		/// <summary>
		/// Observable.Empty completes as soon as an observer subscribes.
		/// </summary>
		public IDisposable Subscribe(IObserver<T> observer)
		{
			return subject.Subscribe(observer);
		}
	}
}
