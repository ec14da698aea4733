/*
 * Downloads one alert attachment file, either the main media or the thumbnail, saves it locally
 * under a name prefixed with the organization id, and writes that name onto the matching
 * AlertAttachmentFile row. The transfer first passes through a static two-slot throttle. The row
 * update then runs under a static one-slot lock. Afterwards it notifies the organization
 * connection and sets the MediaInfo status, which completes any task awaiting it. Any exception
 * marks the MediaInfo Failed instead.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using static GarvaRel.Shared.ErrorManagement.ErrorHandler;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.Model;
using static GarvaRel.Shared.Media.AlertAttachmentFileDownloader;

namespace GarvaRel.Shared.Media
{
	public class AlertAttachmentFileDownloader
	{
		/// <summary>
		/// Static, so every instance of this class shares it: at most two attachment transfers run
		/// at once. It is a separate field from MediaDownloader.DownloadThrottle, so the two
		/// classes do not count against each other.
		/// </summary>
		public static readonly SemaphoreSlim DownloadThrottle = new SemaphoreSlim(2, 2);
		// The main media and the thumbnail of an attachment are saved in one row: one download at a time reads and writes it.
		static readonly SemaphoreSlim RowLock = new SemaphoreSlim(1, 1);
		readonly CancellationToken token;
		readonly MediaInfo mediaInfo;
		readonly OrganizationService service;
		readonly IDao dao;
		readonly int organizationId;
		/// <summary>
		/// Chooses which column of the AlertAttachmentFile row a finished download fills.
		/// </summary>
		public enum AlertAttachmentFileType
		{
			MainMedia,
			ThumbnailMedia,
		}
		public AlertAttachmentFileDownloader(int organizationId, OrganizationService service, IDao dao, MediaInfo mediaInfo,
			CancellationToken token)
		{
			this.token = token;
			this.mediaInfo = mediaInfo;
			this.service = service;
			this.dao = dao;
			this.organizationId = organizationId;
		}

		/// <summary>
		/// Downloads a file and throttles the parallel downloads
		/// </summary>
		/// <returns></returns>
		private async Task<FileInfo> ThrottledDownloadAsync()
		{
			// Waiting for a slot does not observe the token; only the download call receives it.
			await DownloadThrottle.WaitAsync();
			try
			{
				// Always requests ResourceType.Media, whatever the MediaInfo holds.
				return await service.DownloadResourceAsync(mediaInfo.Id, ResourceType.Media, token);
			}
			finally
			{
				// Released in finally, so a failed or cancelled transfer still frees its slot.
				DownloadThrottle.Release();
			}
		}

		public async Task DownloadAsync()
		{
			try
			{
				// Runs before RowLock is taken, so two transfers can overlap and only the database
				// step is serialized.
				var fileInfo = await ThrottledDownloadAsync();
				Logger.Verbose($"Finished download of media with id {mediaInfo.Id} corresponding to Alert Remote id {mediaInfo.remoteId}");

				IFileManager fileManager = DiContainer.Default.Resolve<IFileManager>();

				// Without this, a main and a thumbnail download for the same row could each read
				// it, set their own column and call Update, and the later write would drop the
				// other's column.
				await RowLock.WaitAsync();
				try
				{
					AlertAttachmentFile alertFileEntity = null;

					if (mediaInfo.AttachmentFileType == AlertAttachmentFileType.MainMedia)
					{
						alertFileEntity = await dao.Find<AlertAttachmentFile>(a => a.OrganizationId.Equals(organizationId) && a.AlertRemoteId.Equals(mediaInfo.remoteId) && a.MainMediaId.Equals(mediaInfo.Id));

						// The local name is the organization id, a dash, then the server's file
						// name: organization 7 and "clip.mp4" give "7-clip.mp4".
						if (alertFileEntity != null)
							alertFileEntity.MainFileNameLocal = organizationId.ToString() + "-" + fileInfo.OriginalFileName;
					}
					else if (mediaInfo.AttachmentFileType == AlertAttachmentFileType.ThumbnailMedia)
					{
						alertFileEntity = await dao.Find<AlertAttachmentFile>(a => a.OrganizationId.Equals(organizationId) && a.AlertRemoteId.Equals(mediaInfo.remoteId) && a.ThumbnailId.Equals(mediaInfo.Id));

						if (alertFileEntity != null)
							alertFileEntity.ThumbnailFileNameLocal = organizationId.ToString() + "-" + fileInfo.OriginalFileName;
					}
					else
					{
						Logger.Error("File type of the downloaded file is not MainMedia or ThumbnailMedia");
						// Returns before saving the file or raising the event; the finally below
						// still releases RowLock.
						return;
	                }

					// The file is saved even when no row matched; only the row update depends on
					// the lookup.
					fileManager.SaveFile(fileInfo.DownloadedFileName, organizationId.ToString() + "-" + fileInfo.OriginalFileName);

					if (alertFileEntity != null)
					{
	                    // Only main media records a file size, read after SaveFile so the file
	                    // exists on disk.
	                    if (mediaInfo.AttachmentFileType == AlertAttachmentFileType.MainMedia)
						    alertFileEntity.MainMediaFileSize = fileManager.GetFileSize(alertFileEntity.MainMediaFullFileName);

						await dao.Update(alertFileEntity);
					}
				}
				finally
				{
					RowLock.Release();
				}

				// Raised after RowLock is released, so the event does not hold up other downloads.
				await OrganizationConnection.Instance.Events.UpdateAlertAttachment(mediaInfo.remoteId);

				mediaInfo.Status = MediaInfo.MediaStatus.Ready;
			}
			catch (Exception ex)
			{
				// Every exception, including one from cancellation or the database, ends with
				// Failed.
				await LoggingErrorHandler.HandleAsync(ex);
				mediaInfo.Status = MediaInfo.MediaStatus.Failed;
			}
		}
	}
}
