/*
 * Creates the processing task for a ReportMediaInfo through the factory resolved from the DI
 * container and stores it on ProcessingTask before starting it, so the task is reachable while it
 * runs. Any exception from the started task, including cancellation, is logged and not rethrown.
 */
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Media
{
    public static class ReportMediaInfoExtensions
    {
        public static async Task InitMediaTask(this ReportMediaInfo mediaInfo, CancellationToken token = default(CancellationToken))
        {
            var factory = DiContainer.Default.Resolve<IMediaTaskFactory>();
            var task = factory.Create(mediaInfo);
            mediaInfo.ProcessingTask = task;
            try
            {
                await task.Start(token);
            }
            catch (System.Exception ex)
            {
                Logger.Error(LoggerParams.Create("Video encoding task failed: " + ex.Message));
            }
        }
    }
}
