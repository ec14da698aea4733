/*
 * A cancellable task that pushes T values to observers, a factory that builds media tasks from
 * ReportMediaInfo, and enums for the download trigger, media quality and media source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.Media
{
    public enum DownloadType
    {
        UserInitiated,
        Automatic
    }

    public interface IManagedTask<T> : IObservable<T>
    {
        Task Start(CancellationToken token = default(CancellationToken));
        void Cancel();
    }

    public interface IMediaTaskFactory
    {
        IMediaTask Create(ReportMediaInfo mediaInfo);
    }

    public enum MediaQuality
    {
        Low,
        High
    }

    public enum MediaSource
    {
        Gallery,
        Camera,
        None
    }
}
