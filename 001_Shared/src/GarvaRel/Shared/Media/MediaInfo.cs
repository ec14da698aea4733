/*
 * Tracks one download's id, resource type, attachment role and status. It also exposes IsReady, a
 * task that completes once Status is set to Ready or Failed. Downloaders set Status when they
 * finish, and readers await IsReady.
 */
using System.Threading.Tasks;
using GarvaRel.Shared.Network;
using static GarvaRel.Shared.Media.AlertAttachmentFileDownloader;

namespace GarvaRel.Shared.Media
{
	public class MediaInfo
	{
		readonly string id;
		MediaStatus status;
        public string remoteId;
		/// <summary>
		/// Backs IsReady; it completes once, with the first Ready or Failed value.
		/// </summary>
		readonly TaskCompletionSource<MediaStatus> tcs;
		readonly ResourceType resourceType;
		readonly AlertAttachmentFileType fileType;

		public string Id => id;

		public MediaStatus Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
				// InPrgress leaves the task pending.
				switch (value)
				{
					case MediaStatus.Ready:
						// SetResult succeeds only once: a second assignment of Ready or Failed
						// throws InvalidOperationException.
						tcs.SetResult(MediaStatus.Ready);
						break;
					case MediaStatus.Failed:
						tcs.SetResult(MediaStatus.Failed);
						break;
				}
			}
		}

		public Task<MediaStatus> IsReady => tcs.Task;

		public ResourceType ResourceType => resourceType;

		public AlertAttachmentFileType AttachmentFileType => fileType;

		public MediaInfo(string id, MediaStatus status, ResourceType resourceType)
		{
			this.resourceType = resourceType;
			this.id = id;
			tcs = new TaskCompletionSource<MediaStatus>();
			// Assigned through the property, so an object created as Ready or Failed already has
			// IsReady completed.
			Status = status;
		}

		/// <summary>
		/// Attachment constructor: the resource type is always Media. The first constructor leaves
		/// remoteId null and fileType at its default, MainMedia.
		/// </summary>
		public MediaInfo(string remoteId, string mediaId, MediaStatus status, AlertAttachmentFileType fileType)
		{
			this.remoteId = remoteId;
			this.resourceType = ResourceType.Media;
			this.fileType = fileType;
			this.id = mediaId;
			tcs = new TaskCompletionSource<MediaStatus>();
			Status = status;
		}

		public override string ToString()
		{
			// Leaves out remoteId and the attachment type.
			return $"[MediaInfo: id={id}, status={status}, resourceType={resourceType}]";
		}

		public enum MediaStatus
		{
			InPrgress,
			Ready,
			Failed,
		}
	}
}
