/*
 * Starts fire-and-forget downloads for one organization connection. Each queued MediaInfo gets its
 * own downloader run on the thread pool, sharing one OrganizationService, DAO and cancellation
 * source. Callers learn the outcome from the MediaInfo status, not from these methods.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;
using static GarvaRel.Shared.Media.AlertAttachmentFileDownloader;

namespace GarvaRel.Shared.Media
{
	public class MediaDownloadManager : IDisposable
	{
		readonly CancellationTokenSource tokenSource;
		readonly OrganizationService service;
		readonly int organizationId;
		readonly IDao dao;

		public MediaDownloadManager(OrganizationConnection connection)
		{
			tokenSource = new CancellationTokenSource();
			service = new OrganizationService(connection.User, connection.Configuration.RemotePssUrl);
			organizationId = connection.Configuration.Id;
			dao = DiContainer.Default.Resolve<IDao>();
		}

		public void QueueDownload(MediaInfo mediaInfo)
		{
			var downloader = new MediaDownloader(organizationId, service, dao, mediaInfo, tokenSource.Token);
			// The task is discarded; DownloadAsync catches its own exceptions and reports through
			// the MediaInfo status.
			var _ = Task.Run(async () => await downloader.DownloadAsync());
		}

		public void QueueAlertAttachmentDownload(MediaInfo mediaInfo)
		{
			var downloader = new AlertAttachmentFileDownloader(organizationId, service, dao, mediaInfo, tokenSource.Token);
			var _ = Task.Run(async () => await downloader.DownloadAsync());
		}

		public void Dispose()
		{
			// Cancels the token handed to every downloader this manager started, including ones
			// still running.
			tokenSource.Cancel();
		}
	}
}
