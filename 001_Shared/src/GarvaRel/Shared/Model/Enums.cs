/*
 * Shared enums for event kinds, upload and media progress, media file types, check-in state,
 * connection changes, tracking events and schedule running state.
 */
using StringEnum;

namespace GarvaRel.Shared.Model
{
	public enum EventType
	{
		/// <summary>
		/// Each EventType member has a StringValue attribute whose text matches the member's name.
		/// </summary>
		[StringValue("Alert")]
		Alert,
		[StringValue("Checkin")]
		Checkin,
		[StringValue("Checkout")]
		Checkout,
		[StringValue("Report")]
		Report,
        [StringValue("Emergency")]
        Emergency,
		[StringValue("Tracking")]
		Tracking,
		[StringValue("ConnectedToOrganization")]
		ConnectedToOrganization,
		[StringValue("Publish")]
		Publish,
        [StringValue("PersonnelAccountabilityEvent")]
        PersonnelAccountabilityEvent,
        [StringValue("AccountabilityOfficerEvent")]
        AccountabilityOfficerEvent
    }

	public enum UploadStatus
	{
		/// <summary>
		/// Numbering starts at 1, so a default UploadStatus of 0 matches no member.
		/// </summary>
		StatusUploading = 1,
		StatusSuccess = 2,
		StatusFailedAutoRetry = 3,
		StatusFailedButton = 4,
		StatusFailed = 5,
		StatusCanceling = 6,
		StatusCanceled = 7
	}

	public enum MediaStatus
	{
		WaitingToSend,
		InProgress,
		Completed,
		Failed,
		Cancelled
	}

	public enum MediaType
	{
		Photo = 0,
		Video = 1,
		Text = 2,
		Pdf = 3,
		Document = 4,
		Excel = 5,
		Audio = 6,
		Xml = 7,
		Html = 8,
		Kml = 9,
		Other = 10,
		/// <summary>
		/// Image is an alias with the value 0, equal to Photo, so the two cannot be told apart at
		/// runtime.
		/// </summary>
		Image = Photo
	}

    public enum CheckinCheckoutStatus
    {
        CheckOut,
        CheckIn
    }

    public enum ConnectionState
    {
        ManualConnect,
        ManualDisconnect,
        AutoConnect,
        AutoDisconnect
    }

    public enum TrackingEventType
    {
        TrackingStarted,
        TrackingStopped,
        /// <summary>
        /// Start is an alias of TrackingStarted, and both equal 0.
        /// </summary>
        Start = TrackingStarted
    }

    public enum ScheduleRunningState
    {
        TOBEPROCESSED,
        STARTED,
        STOPPED,
        PAUSED
    }
}
