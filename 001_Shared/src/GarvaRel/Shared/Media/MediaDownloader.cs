/*
 * Downloads one media resource of the type its MediaInfo names and stores it as an SsaMedia row.
 * It then marks the MediaInfo Ready, or Failed on any exception. MediaProvider waits on that
 * status and then reads the row back by remote id, so the insert must come first.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Network;
using static GarvaRel.Shared.ErrorManagement.ErrorHandler;
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.Media
{
	public class MediaDownloader
	{
		/// <summary>
		/// Static and shared by all MediaDownloader instances, capping their concurrent transfers
		/// at two, independent of the attachment downloader's throttle.
		/// </summary>
		public static readonly SemaphoreSlim DownloadThrottle = new SemaphoreSlim(2, 2);
		readonly CancellationToken token;
		readonly MediaInfo mediaInfo;
		readonly OrganizationService service;
		readonly IDao dao;
		readonly int organizationId;
		
		public MediaDownloader(int organizationId, OrganizationService service, IDao dao, MediaInfo mediaInfo,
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
			// The wait ignores the token; only the transfer itself can be cancelled.
			await DownloadThrottle.WaitAsync();
			try
			{
				// Unlike the attachment downloader, it passes the MediaInfo's own resource type.
				return await service.DownloadResourceAsync(mediaInfo.Id, mediaInfo.ResourceType, token);
			}
			finally
			{
				DownloadThrottle.Release();
			}
		}

		public async Task DownloadAsync()
		{
			try
			{
				var fileInfo = await ThrottledDownloadAsync();
				Logger.Verbose($"Finished download of media with id=" + mediaInfo.Id);

				var ssaMedia = new SsaMedia(organizationId, mediaInfo.Id, fileInfo, mediaInfo.ResourceType);
				// Inserted before Status is set, so a waiter woken by Ready finds the row.
				await dao.Insert(ssaMedia);

				mediaInfo.Status = MediaInfo.MediaStatus.Ready;

                // This lookup only feeds the log line below; it changes no state.
                var alertAttachmentListModel = await dao.FindAll<AlertAttachmentList>(o => o.MediaId == mediaInfo.Id);

                // With several matches, only the first one's alert remote id is logged.
                if(alertAttachmentListModel.Count()>0)
                    Logger.Info($"Downloaded media with id {mediaInfo.Id} corresponding to Alert Remote Id {alertAttachmentListModel.First().AlertRemoteId}");
			}
			catch (Exception ex)
			{
				await LoggingErrorHandler.HandleAsync(ex);
				mediaInfo.Status = MediaInfo.MediaStatus.Failed;
			}
		}
	}
}
