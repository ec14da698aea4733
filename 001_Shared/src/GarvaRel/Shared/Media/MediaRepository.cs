/*
 * Tracks download state for two kinds of media under one lock: resources keyed by remote id and
 * alert attachments keyed by media id. Init seeds both maps with Ready entries from stored
 * records, and on a duplicate key it keeps the first entry. The Queue methods return the existing
 * entry or create an in-progress one and hand it to MediaDownloadManager. The Wait methods queue
 * as user-initiated and then await the entry's IsReady.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarvaRel.Shared.Media;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.Media
{
	public class MediaRepository
	{
		private readonly MediaDownloadManager mediaDownloadManager;
		/// <summary>
		/// Resource download state keyed by remote id.
		/// </summary>
		private readonly Dictionary<string, MediaInfo> media = new Dictionary<string, MediaInfo>();
		/// <summary>
		/// Attachment download state keyed by media id, with main media and thumbnails mixed in one
		/// map.
		/// </summary>
		private readonly Dictionary<string, MediaInfo> alertAttachmentDictionary = new Dictionary<string, MediaInfo>();
		/// <summary>
		/// Guards both dictionaries; the same lock covers the download manager hand-off.
		/// </summary>
		private readonly object mediasLock = new object();

		public MediaRepository(MediaDownloadManager mediaDownloadManager)
		{
			this.mediaDownloadManager = mediaDownloadManager;
		}

		public void Init(List<SsaMedia> resourceList)
		{
			lock (mediasLock)
			{
				// Dictionary.Add throws ArgumentException on a repeated RemoteId, which the catch
				// turns into a log entry so the first entry stays.
				resourceList.ForEach(m =>
				{
					var info = new MediaInfo(m.RemoteId, MediaInfo.MediaStatus.Ready, m.ResourceType);
					try
					{
						media.Add(m.RemoteId, info);
					}
					catch (ArgumentException)
					{
						Logger.Verbose($"MediaRepository - Duplicate media when initializing. Existing media: {media[m.RemoteId]}, other media: {info}. Will keep existing media.");
					}
				});
			}
		}

		public void Init(List<AlertAttachmentFile> attachmentList)
		{
			lock (mediasLock)
			{
				// Each record can add two entries, main and thumbnail, and each is added only if
				// its local file name is non-empty.
				attachmentList.ForEach(m =>
				{
					var mainMedia = new MediaInfo(m.AlertRemoteId, m.MainMediaId, MediaInfo.MediaStatus.Ready, AlertAttachmentFileDownloader.AlertAttachmentFileType.MainMedia);
					try
					{
						//Adding to the dictionary if local name exists
						//Local fileName will be null if the attachment doesnt exist in the device restored
						if(!string.IsNullOrEmpty(m.MainFileNameLocal))
						{
							alertAttachmentDictionary.Add(m.MainMediaId, mainMedia);
						}
					}
					catch (ArgumentException)
					{
						Logger.Verbose($"MediaRepository - Duplicate media when initializing. Existing media: {alertAttachmentDictionary[m.MainMediaId]}, other media: {mainMedia}. Will keep existing media.");
					}

					var thumbnailMedia = new MediaInfo(m.AlertRemoteId, m.ThumbnailId, MediaInfo.MediaStatus.Ready, AlertAttachmentFileDownloader.AlertAttachmentFileType.ThumbnailMedia);
					try
					{
						if (!string.IsNullOrEmpty(m.ThumbnailFileNameLocal))
						{
							alertAttachmentDictionary.Add(m.ThumbnailId, thumbnailMedia);
						}
					}
					catch (ArgumentException)
					{
						Logger.Verbose($"MediaRepository - Duplicate media when initializing. Existing media: {alertAttachmentDictionary[m.ThumbnailId]}, other media: {thumbnailMedia}. Will keep existing media.");
					}

				});

			}
		}

		/// <summary>
		/// The public overload queues as Automatic, so failed entries are returned as they are
		/// rather than retried.
		/// </summary>
		public MediaInfo QueueResourceDownload(string id, ResourceType resourceType) => QueueResourceDownload(id, resourceType, DownloadType.Automatic);

		MediaInfo QueueResourceDownload(string id, ResourceType resourceType, DownloadType downloadType)
		{
			lock (mediasLock)
			{
				media.TryGetValue(id, out MediaInfo mediaInfo);
				if (mediaInfo != null)
				{
					// We want to try to download failed media objects if initiated by user so as to avoid using low definition media in this case for naturalization and video encoding
					if (downloadType == DownloadType.Automatic || mediaInfo.Status != MediaInfo.MediaStatus.Failed)
					{
						return mediaInfo;
					}
					Logger.Verbose("MediaRepository - retrying failed media - " + mediaInfo.Id);
				}

				mediaInfo = new MediaInfo(id, MediaInfo.MediaStatus.InPrgress, resourceType);
				// The indexer overwrites a failed entry, where Add would throw.
				media[id] = mediaInfo;
				// Queued while the lock is still held, so another caller cannot queue the same id
				// twice.
				mediaDownloadManager.QueueDownload(mediaInfo);
				return mediaInfo;
			}
		}
		public MediaInfo QueueAttachmentResourceDownload(string remoteId, string mediaId, AlertAttachmentFileDownloader.AlertAttachmentFileType attachmentType) => QueueAttachmentResourceDownload(remoteId, mediaId, attachmentType, DownloadType.Automatic);

		MediaInfo QueueAttachmentResourceDownload(string remoteId, string mediaId, AlertAttachmentFileDownloader.AlertAttachmentFileType attachmentType, DownloadType downloadType)
		{
			lock (mediasLock)
			{
				alertAttachmentDictionary.TryGetValue(mediaId, out MediaInfo mediaInformation);
				if (mediaInformation != null)
				{
					// We want to try to download failed media objects if initiated by user so as to avoid using low definition media in this case for naturalization and video encoding
					if (downloadType == DownloadType.Automatic || mediaInformation.Status != MediaInfo.MediaStatus.Failed)
					{
						return mediaInformation;
					}
					Logger.Verbose("MediaRepository - retrying failed media - " + mediaInformation.Id);
				}

				mediaInformation = new MediaInfo(remoteId, mediaId, MediaInfo.MediaStatus.InPrgress, attachmentType);
				// Replaces any failed entry for this media id before queuing the new one.
				alertAttachmentDictionary[mediaId] = mediaInformation;
				mediaDownloadManager.QueueAlertAttachmentDownload(mediaInformation);

				return mediaInformation;
			}
		}
		public async Task<MediaInfo> WaitForAttachmentResourceAsync(string remoteId, string mediaId, AlertAttachmentFileDownloader.AlertAttachmentFileType attachmentType)
		{
			// User-initiated, so a previously failed attachment is downloaded again before the
			// await.
			var mediaInfo = QueueAttachmentResourceDownload(remoteId, mediaId, attachmentType, DownloadType.UserInitiated);
			await mediaInfo.IsReady;
			return mediaInfo;
		}

		public async Task<MediaInfo> WaitForResourceAsync(string id, ResourceType resourceType)
		{
			// User-initiated, so a previously failed resource is downloaded again before the
			// await.
			var mediaInfo = QueueResourceDownload(id, resourceType, DownloadType.UserInitiated);
			await mediaInfo.IsReady;
			return mediaInfo;
		}


		public bool IsResourceReady(string id)
		{
			lock (mediasLock)
			{
				// Throws KeyNotFoundException for an id never seeded or queued, and looks only at
				// resources, not attachments.
				return media[id].Status == MediaInfo.MediaStatus.Ready;
			}
		}

		/// <summary>
		/// Reads the attachment map without taking the lock. An unknown media id returns Failed at
		/// once; otherwise the call awaits that entry's IsReady and returns its status.
		/// </summary>
		public async Task<MediaInfo.MediaStatus> GetAlertAttachmentMediaDownloadStatus(string mediaID)
		{
			MediaInfo.MediaStatus status;
			if (alertAttachmentDictionary == null || (alertAttachmentDictionary != null && !alertAttachmentDictionary.ContainsKey(mediaID)))
			{
				// If attachment is not added to dictionary show failed. This is to protect from undesired exception
				status = MediaInfo.MediaStatus.Failed;
				return status;
			}

			status = await alertAttachmentDictionary[mediaID].IsReady;
			return status;
		}
	}
}
