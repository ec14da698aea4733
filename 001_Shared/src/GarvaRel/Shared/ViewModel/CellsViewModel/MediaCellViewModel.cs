/*
 * Backs one media row in the event details, filled from either an SSA attachment or a report media
 * item. Whichever of the two properties is assigned last sets the shared display fields and
 * MediaCellType, and MediaCellType then decides where GetThumbnailFileName looks. Report media
 * rows can resend or cancel an upload through a MediaSender that each instance creates. The retry
 * and cancel flags come from the media status at the moment of assignment. SSA rows are always
 * shown as completed media with no actions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Ssa;
using Shared.Interface;
using GarvaRel.Shared.UserTasks;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class MediaCellViewModel : DetailsRowDescriptor
    {

		/// <summary>
		/// Each cell has its own sender, bound to the connection instance that is current when the
		/// cell is created.
		/// </summary>
		MediaSender mediaSender = new MediaSender(OrganizationConnection.Instance);

		public override GeneralRowType RowType { get { return GeneralRowType.MediaSendCell; } }

        public string Description { get; private set; }
        public string MediaURL { get; private set; }

        public MediaType Type { get; private set; }
        public MediaStatus Status { get; private set; }
        public int MediaIndex { get; set; }

        /// <summary>
        /// Resends InfoMedia under its event. Emergency events use their own overload; any other
        /// descriptor event is cast to ReportEvent. The method is async void, so callers cannot
        /// await its completion.
        /// </summary>
        public async void RetryAction()
        {
			if (DescriptorEvent is EmergencyEvent)
            {
				EmergencyEvent emergencyEvent = DescriptorEvent as EmergencyEvent;
                await mediaSender.SendMediaInfoAsync(emergencyEvent, InfoMedia);
            }
            else
            {
                await mediaSender.SendMediaInfoAsync((ReportEvent)DescriptorEvent, InfoMedia);
			}
		}

        public void CancelAction()
        {
			// This acts only when a token source exists and has not already been cancelled, so
			// repeated taps do nothing.
			if (InfoMedia.TokenSource!= null && !InfoMedia.TokenSource.IsCancellationRequested)
			{
				// On Android the token is cancelled on the calling thread. On other platforms
				// Cancel runs on a thread-pool task, so the token's registered callbacks run there
				// instead of on the caller's thread.
				if (DiContainer.Default.Resolve<IEnvironment>().PlatformName().Equals("Android"))
                {
					InfoMedia.TokenSource.Cancel();
                }
				else
                {
					Task.Run(InfoMedia.TokenSource.Cancel);
                }
			}
		}

        public bool IsCancelVisible { get; private set; }
        public bool IsRetryVisible { get; private set; }
        /// <summary>
        /// True when either action is shown, so the view can show or hide one shared action area.
        /// </summary>
        public bool IsRetryOrCancelVisible { get { return IsRetryVisible || IsCancelVisible; } }
        public MediaRowType CellType { get; private set; }
        public string Explanation { get; private set; }
        SsaAttachment infoSsa;
        public SsaAttachment InfoSsa
        {
            get
            {
				return infoSsa;
			}
            set
            {
				// Assigning an SSA attachment always produces a completed media row with no
				// actions, and it switches thumbnail lookup to the media provider.
				infoSsa = value;
                CellType = MediaRowType.Media;
                Type = value.MimeType.ToMediaType();
                Description = value.Text;
                Status = MediaStatus.Completed;
                IsCancelVisible = false;
				IsRetryVisible = false;
                MediaCellType = MediaCellType.SsaType;
                ThumbnailId = value.ThumbnailId;
                // MediaSentTime is converted to a long count of seconds, then to a DateTime, and
                // finally to relative text such as the time since sending.
                DateTime sentTime = Convert.ToInt64(value.MediaSentTime).SecToDateTime();
                Explanation = sentTime.ToTimeSinceString();
            }
        }
        public MediaCellType MediaCellType { get; private set; }
        public string ThumbnailId { get; private set; }
        ReportMediaInfo infoMedia;
        public ReportMediaInfo InfoMedia
        {
            get
            {
                return infoMedia;
            }
            set
            {
                // Report media starts as a text row. Only media whose Type is not Text gets a
                // thumbnail, a URL, an explanation and the Media row type.
                infoMedia = value;
                Type = value.Type;
                Status = value.Status;
                Description = value.Comment;
                MediaCellType = MediaCellType.ReportType;
                CellType = MediaRowType.Text;

                IsCancelVisible = Status == MediaStatus.InProgress;
				// Retry covers Cancelled, Failed and WaitingToSend, while cancel covers only
				// InProgress, so the two are never visible together.
				IsRetryVisible = Status == MediaStatus.Cancelled || Status == MediaStatus.Failed || Status == MediaStatus.WaitingToSend;
                if (Type != MediaType.Text)
                {
                    ThumbnailId = infoMedia.ThumbnailPath;
                    MediaURL = value.Path;

                    // Only Failed and Cancelled media get an explanation; any other status sets it
                    // to null.
                    switch (Status)
                    {
                        case MediaStatus.Failed:
							Explanation = Res.strings.media_could_not_be_sent;
                            break;
                        case MediaStatus.Cancelled:
							Explanation = Res.strings.media_cancelled;
							break;
                        default:
                            Explanation = null;
							break;
                    }
                    CellType = MediaRowType.Media;
                }
            }
        }

        /// <summary>
        /// SSA rows need an asynchronous fetch from the media provider, while report rows already
        /// hold a thumbnail path.
        /// </summary>
        public async Task<string> GetThumbnailFileName() {
            if (MediaCellType == MediaCellType.SsaType)
            {
                return await GetSsaAttachmentFileName();
            } 
            else
            {
                return GetEventMediaThumbnailFileName();
            }
        }

		async Task<string> GetSsaAttachmentFileName()
		{
			// This is a default token that can never be cancelled, so the fetch cannot be stopped
			// from here.
			CancellationToken t = new CancellationToken();
			SsaMedia data = await OrganizationConnection.Instance.MediaProvider.GetMediaAsync(ThumbnailId, t);
			// The full file name of the fetched media is used as the thumbnail file.
			return data.FullFileName; 
		}

        string GetEventMediaThumbnailFileName()
		{
			// The stored thumbnail path is returned as it is, without any fetch.
			return infoMedia.ThumbnailPath;
		}
    }
}
