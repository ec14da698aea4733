using System.Threading;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Utils
{
    /// <summary>
    /// A utility class that allows an object instance to be returned before it is available for use.  
    /// This has been introduced to allow pages to render prior to object creation/initialization on a background thread, allowing the BIO 
    /// the performance benefits of asychronous object setup.
    /// </summary>
    /// <typeparam name="TInstance"></typeparam>
    public class FutureInstance<TInstance>
    {
        private readonly Task<TInstance> futureInstance;
        private readonly TaskCompletionSource<TInstance> source;

        public Task<TInstance> Instance => futureInstance;

        public FutureInstance(CancellationToken token)
        {
            source = new TaskCompletionSource<TInstance>();
            futureInstance = source.Task;
            // Both completions are Try*, so whichever of cancellation and SetInstance comes first
            // wins. The other is ignored.
            token.Register(() => source.TrySetCanceled());
        }

        /// <summary>
        /// Also true once cancelled, so being ready does not mean an instance was set.
        /// </summary>
        public bool IsReady => futureInstance.IsCompleted;

        public void SetInstance(TInstance instance)
        {
            // Later calls are ignored and the first instance stays.
            source.TrySetResult(instance);
        }
    }
}
