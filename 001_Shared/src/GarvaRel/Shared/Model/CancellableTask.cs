/*
 * Pairs a running Task with the CancellationTokenSource that controls it, so holders can await the
 * task and request its cancellation through Cancel.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Model
{
    public class CancellableTask
    {
        private readonly CancellationTokenSource tokenSource;

        private readonly Task task;

        public Task Task => task;

        public void Cancel()
        {
            tokenSource.Cancel();
        }

        public CancellableTask(Task task, CancellationTokenSource tokenSource)
        {
            this.task = task;
            this.tokenSource = tokenSource;
        }
    }
}
