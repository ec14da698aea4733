using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.Model;
using static GarvaRel.Shared.Media.AlertAttachmentFileDownloader;

namespace GarvaRel.Shared.Media
{
    /// <summary>
    /// Waits on the repository until a resource is ready, then loads its row from the database.
    /// </summary>
    public class MediaProvider
    {
        readonly MediaRepository mediaRepository;
        readonly IDao dao;

        public MediaProvider(MediaRepository mediaRepository)
        {
            this.mediaRepository = mediaRepository;
            this.dao = DiContainer.Default.Resolve<IDao>();
        }

        /// <summary>
        /// Checks if a resource is ready
        /// </summary>
        /// <param name="id">The id of the requested resource</param>
        /// <returns>A boolean value indicating whether the request resource is ready</returns>
        public bool IsResourceReady(string id)
        {
            return mediaRepository.IsResourceReady(id);
        }

        /// <summary>
        /// Get a file with id type icon or image
        /// </summary>
        /// <param name="icon">The id of the icon to get</param>
        /// <param name="token">Used to cancel the request</param>
        /// <returns>A <see cref="SsaMedia"/> object</returns>
        public Task<SsaMedia> GetIconAsync(string icon, CancellationToken token = default(CancellationToken))
        {
            return GetResourceAsync(icon, ResourceType.Icon, token);
        }

        /// <summary>
        /// Gets a file with id type movie or audio
        /// </summary>
        /// <param name="media">The id of the media to get</param>
        /// <param name="token">Used to cancel the request</param>
        /// <returns>A <see cref="SsaMedia"/> object</returns>
        public Task<SsaMedia> GetMediaAsync(string media, CancellationToken token = default(CancellationToken))
        {
            return GetResourceAsync(media, ResourceType.Media, token);
        }

        /// <summary>
        /// Gets a file with id type Alert attachment Main media to get
        /// </summary>
        /// <param name="remoteId">The remote id of the alert to get</param>
        /// <param name="mediaId"></param>
        /// <param name="token">Used to cancel the request</param>
        /// <returns></returns>
        public Task<AlertAttachmentFile> GetAlertMainMediaAsync(string remoteId, string mediaId, CancellationToken token = default(CancellationToken))
        {
            return GetAlertResourceAsync(remoteId, mediaId, AlertAttachmentFileType.MainMedia, token);
        }

        /// <summary>
        /// Gets a file with id type Alert attachment Thumvnail media to get
        /// </summary>
        /// <param name="remoteId">The remote id of the alert to get</param>
        ///  <param name="mediaId"></param>
        /// <param name="token">Used to cancel the request</param>
        /// <returns></returns>
        public Task<AlertAttachmentFile> GetAlertThumbnailMediaAsync(string remoteId, string mediaId, CancellationToken token = default(CancellationToken))
        {
            return GetAlertResourceAsync(remoteId, mediaId, AlertAttachmentFileType.ThumbnailMedia, token);
        }
        /// <summary>
        /// Get a alert file with id type movie or image
        /// </summary>
        /// <param name="remoteId">The remote id of the alert to get</param>
        /// <param name="mediaId">Id of the media entity</param>
        /// <param name="attachmentType">attachment type main or thumbnail meadia</param>
        /// <param name="token">Used to cancel the request</param>
        /// <returns></returns>
        private Task<AlertAttachmentFile> GetAlertResourceAsync(string remoteId, string mediaId, AlertAttachmentFileType attachmentType, CancellationToken token = default(CancellationToken))
        {
            // The returned task comes from its own TaskCompletionSource, so cancelling the token
            // ends it at once even while the repository wait still runs. The Try calls let
            // whichever completion comes first win.
            var tcs = new TaskCompletionSource<AlertAttachmentFile>();
            token.Register(() => tcs.TrySetCanceled());
            // If the token is already cancelled, the body never runs, and the registration above
            // cancels the returned task.
            Task.Run(async () =>
            {
                try
                {
                    var mediaInfo = await mediaRepository.WaitForAttachmentResourceAsync(remoteId, mediaId, attachmentType);
                    // The repository wait takes no token, so cancellation is checked only after it
                    // returns.
                    if (token.IsCancellationRequested)
                    {
                        tcs.TrySetCanceled();
                        return;
                    }

                    // Failed or any other non-Ready status reaches the caller as an exception on
                    // the returned task.
                    if (mediaInfo.Status != MediaInfo.MediaStatus.Ready)
                    {
                        throw new InvalidOperationException("Media is not ready. Media status=" + mediaInfo.Status);
                    }
                    AlertAttachmentFile alertAttachmentFile;
                    // Main media is matched on MainMediaId. Every other type, such as thumbnail,
                    // is matched on ThumbnailId.
                    if (attachmentType == AlertAttachmentFileType.MainMedia)
                        alertAttachmentFile = await dao.Find<AlertAttachmentFile>(m => m.AlertRemoteId.Equals(remoteId) && m.MainMediaId.Equals(mediaId));
                    else
                        alertAttachmentFile = await dao.Find<AlertAttachmentFile>(m => m.AlertRemoteId.Equals(remoteId) && m.ThumbnailId.Equals(mediaId));

                    // A null result is treated as a missing row, which is separate from a failed
                    // download.
                    if (alertAttachmentFile == null)
                    {
                        throw new InvalidOperationException("Media is ready but was not found in the database");
                    }

                    tcs.TrySetResult(alertAttachmentFile);
                }
                catch (Exception ex)
                {
                    // Errors, including those thrown above, are delivered on the returned task
                    // instead of staying in the discarded Task.Run task.
                    tcs.TrySetException(ex);
                }
            }, token);
            return tcs.Task;
        }

        /// <summary>
        /// Get a file with id type movie or image
        /// </summary>
        /// <param name="id">The id of the resource to get</param>
        /// <param name="resourceType">The type of resource</param>
        /// <param name="token">Used to cancel the request</param>
        /// <returns>A <see cref="SsaMedia"/> object</returns>
        private Task<SsaMedia> GetResourceAsync(string id, ResourceType resourceType, CancellationToken token = default(CancellationToken))
        {
            var tcs = new TaskCompletionSource<SsaMedia>();
            token.Register(() => tcs.TrySetCanceled());
            Task.Run(async () =>
            {
                try
                {
                    var mediaInfo = await mediaRepository.WaitForResourceAsync(id, resourceType);
                    // The repository wait takes no token, so cancellation is checked after it
                    // returns.
                    if (token.IsCancellationRequested)
                    {
                        tcs.TrySetCanceled();
                        return;
                    }
                    if (mediaInfo.Status != MediaInfo.MediaStatus.Ready)
                    {
                        throw new InvalidOperationException("Media is not ready. Media status=" + mediaInfo.Status);
                    }
                    // The database row is matched by RemoteId against the MediaInfo id.
                    var result = await dao.Find<SsaMedia>(m => m.RemoteId.Equals(mediaInfo.Id));
                    if (result == null)
                    {
                        throw new InvalidOperationException("Media is ready but was not found in the database");
                    }
                    tcs.TrySetResult(result);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            }, token);
            return tcs.Task;
        }

        /// <summary>
        /// Gets the download status of an alert attachment media
        /// </summary>
        /// <param name="mediaID">The id of the media</param>
        /// <returns>The <see cref="MediaInfo.MediaStatus"/> of the media</returns>
        public async Task<MediaInfo.MediaStatus> GetAlertAttachmentMediaDownloadStatus(string mediaID)
        {
            return await mediaRepository.GetAlertAttachmentMediaDownloadStatus(mediaID);
        }
    }
}
