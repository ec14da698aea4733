/*
 * Builds the header row of an event's details screen. The constructor checks the event's concrete
 * type once and fills in the sender, title, time stamp, icon and visibility flags. Alerts are read
 * directly. Check-in, checkout, report, emergency and tracking events go through their own view
 * models so that their sender and title text is reused. The flags do not change after
 * construction, and only a report event can turn on cancel or retry. OnCancel and OnRetry act on
 * the report held in DescriptorEvent. Any other event type keeps the defaults set at the top of
 * the constructor.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.UserTasks;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class HeaderCellViewModel : DetailsRowDescriptor
    {
        public override GeneralRowType RowType { get { return GeneralRowType.HeaderCell; } }

        public string From { get; set; }
        public string Title { get; set; }
        public string TimeStamp { get; set; }
        public string ImageName { get; set; }
        public string UpdatedTimeStamp { get; set; }

        /// <summary>
        /// Cancels the report's token source, which stops any sending work that watches that token.
        /// This expects the event to be a ReportEvent.
        /// </summary>
        public void OnCancel()
        {
            (DescriptorEvent as ReportEvent).TokenSource.Cancel();
        }

        public void OnRetry()
        {
            // Starts the resend on a thread-pool task and returns at once. The caller is not told
            // when the resend finishes; failures are dealt with inside RetrySendReport.
            Task.Run(async () => await RetrySendReport());
        }

        /// <summary>
        /// Sends the whole report again through a new ReportSender bound to the current
        /// organization connection. Any exception is passed to ErrorHandler instead of escaping the
        /// background task.
        /// </summary>
        async Task RetrySendReport()
        {
            try
            {
                var repSender = new ReportSender(OrganizationConnection.Instance);
                await repSender.SendReportEventAsync(DescriptorEvent as ReportEvent);
            }
            catch (Exception e)
            {
                ErrorHandler.Handle(e);
            }
        }

        public bool IsCancelVisible { get; private set; }
        public bool IsRetryVisible { get; private set; }
        public bool IsPaIconVisible { get; private set; }
        public bool IsMediaInProgress { get; private set; }
        public bool IsFailedMedia { get; private set; }
        public bool HasAttachment { get; private set; }
        public bool IsAOEvent { get; private set; }

        public HeaderCellViewModel(IEvent ev)
        {
            DescriptorEvent = ev;
            // Every flag starts as false and the image starts as the default user icon, so each
            // branch below only needs to set what applies to its event type.
            IsCancelVisible = false;
            IsRetryVisible = false;
            IsMediaInProgress = false;
            IsFailedMedia = false;
            IsPaIconVisible = false;
            HasAttachment = false;
            ImageName = "ic_default_user";
            IsAOEvent = false;
            // The first matching branch wins. A PersonnelAccountabilityEvent is handled inside the
            // Alert branch, not in a branch of its own.
            if (ev is Alert)
            {
                Alert alert = ev as Alert;
                From = alert.SystemName.Trim();
                Title = alert.Title.Trim();
                TimeStamp = alert.Start.ToLocalizedString();
                // The icon follows the alert's priority. For accountability events it may be
                // replaced just below.
                ImageName = OrgSeverityViewModel.OrgSeverityIconImageFileName(alert.Priority);
                if (ev is PersonnelAccountabilityEvent)
                {
                    // A target of "opr" (in any case) marks the officer's view: the AO icon
                    // replaces the priority icon and the PA badge stays hidden. Other
                    // accountability alerts show the badge.
                    if (((PersonnelAccountabilityEvent)ev).PersonnelAccountabilityInfo.Target.ToLower().Equals("opr"))
                    {
                        IsAOEvent = true;
                        IsPaIconVisible = false;
                        ImageName = OrgSeverityViewModel.AOIconImageFileName();
                    }
                    else
                    {
                        IsPaIconVisible = true;
                    }
                }
                // When the alert has media, HasAlertAttachment decides the value. Otherwise any
                // non-empty AlertAttachments list sets it to true, and a null or empty list leaves
                // it false.
                if (alert.HasMediaAttachment())
                {
                    HasAttachment = alert.HasAlertAttachment();
                }
                else if (alert.AlertAttachments != null && alert.AlertAttachments.Count > 0)
                {
                    HasAttachment = true;
                }
                else
                {
                    HasAttachment = false;
                }
            }
            else if (ev is CheckinEvent)
            {
                CheckinEvent checkinEvent = ev as CheckinEvent;
                // The cell view model is built only so its FromName and EventTitle can be reused
                // as the header's sender and title.
                var vm = new CheckinCellViewModel(checkinEvent);

                From = vm.FromName;
                Title = vm.EventTitle;
                TimeStamp = checkinEvent.Start.ToLocalizedString();
            }
            else if (ev is CheckoutEvent)
            {
                CheckoutEvent checkoutEvent = ev as CheckoutEvent;
                var vm = new CheckoutCellViewModel(checkoutEvent);

                From = vm.FromName;
                Title = vm.EventTitle;
                TimeStamp = checkoutEvent.Start.ToLocalizedString();
            }
            else if (ev is ReportEvent)
            {
                ReportEvent reportEvent = ev as ReportEvent;
                var vm = new EventDetailReportViewModel(reportEvent);

                From = vm.SystemNameText;
                Title = vm.ReportTitle;
                TimeStamp = reportEvent.Start.ToLocalizedString();

                // Cancel shows only while the report is InProgress. Retry shows for Failed or
                // Cancelled reports, so a Cancelled report shows retry but not cancel.
                IsCancelVisible = reportEvent.Status == UserEventStatus.InProgress;
                IsRetryVisible  = (reportEvent.Status == UserEventStatus.Failed || reportEvent.Status == UserEventStatus.Cancelled);
                // The media flags apply only after the report itself has completed.
                IsMediaInProgress = reportEvent.Status == UserEventStatus.Completed && reportEvent.HasMediaInProgress;
                IsFailedMedia = reportEvent.Status == UserEventStatus.Completed && reportEvent.HasFailedMedia;
            }
            else if (ev is EmergencyEvent)
            {
                EmergencyEvent emergencyEvent = ev as EmergencyEvent;
                var vm = new EmergencyCellViewModel(emergencyEvent);

                
                From = vm.FromName;
                Title = vm.EventHeaderTitle ;
                UpdatedTimeStamp = null;
                // A failed emergency shows only its start time. Otherwise the time with location
                // is preferred, and DateTime.MinValue is treated as not set, which makes the text
                // fall back to the time without location.
                if (emergencyEvent.Status == UserEventStatus.Failed)
                {
                    TimeStamp = emergencyEvent.Start.ToLocalizedLongString();
                }
				else
                {
					if (emergencyEvent.EventTimeWithLocation != DateTime.MinValue)
						TimeStamp = string.Format(Res.strings.timestamp_with_location, emergencyEvent.EventTimeWithLocation.ToLocalizedLongString());
                    else
						TimeStamp = string.Format(Res.strings.timestamp_without_location, emergencyEvent.EventTimeWithoutLocation.ToLocalizedLongString());

					// The updated-location stamp is added only when that time is set; otherwise
					// UpdatedTimeStamp stays null.
					if (emergencyEvent.EventUpdateWithLocation != DateTime.MinValue)
						UpdatedTimeStamp = string.Format(Res.strings.timestamp_updated_location, emergencyEvent.EventUpdateWithLocation.ToLocalizedLongString());
                }
                IsMediaInProgress = emergencyEvent.Status == UserEventStatus.Completed && emergencyEvent.HasMediaInProgress;
                IsFailedMedia = emergencyEvent.Status == UserEventStatus.Completed && emergencyEvent.HasFailedMedia;
            }
            else if (ev is TrackingEvent)
            {
				TrackingEvent trackingEvent = ev as TrackingEvent;
				// The tracking title comes from a details view model built against the current
				// organization connection.
				var trackMeViewModel = new TrackMeDetailsViewModel(trackingEvent, OrganizationConnection.Instance);

				From = trackingEvent.OriginatorText;
				Title = trackMeViewModel.Title;
				TimeStamp = trackingEvent.Start.ToLocalizedString();
			}
        }
    }
}
