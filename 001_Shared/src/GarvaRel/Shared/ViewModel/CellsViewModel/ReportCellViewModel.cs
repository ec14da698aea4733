/*
 * Presents a ReportEvent in a list cell, deriving which buttons and indicators show from its
 * status, and lets the user cancel or retry the send.
 */
using System;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.UserTasks;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class ReportCellViewModel : BaseCellViewModel
    {        

        public ReportCellViewModel(ReportEvent reportEvent)
            : base(reportEvent)
        {
            UpdateEvent(reportEvent);
        }

        public void UpdateEvent(ReportEvent ev)
        {
            reportEvent = ev;
        }

        #region Properties
        private ReportEvent reportEvent;

        /// <summary>
        /// Cancel shows only while in progress, retry only after a failure or cancellation, and the
        /// media flags apply only to completed reports.
        /// </summary>
        public bool IsCancelVisible { get { return (reportEvent.Status == UserEventStatus.InProgress); }}
        public bool IsRetryVisible { get { return (reportEvent.Status == UserEventStatus.Failed || reportEvent.Status == UserEventStatus.Cancelled); } }
        public bool IsMediaInProgress { get { return (reportEvent.Status == UserEventStatus.Completed && reportEvent.HasMediaInProgress); } }
        public bool IsFailedMedia { get { return (reportEvent.Status == UserEventStatus.Completed && reportEvent.HasFailedMedia); } }

        public string OriginatorText { get { return reportEvent.OriginatorText; } }

        /// <summary>
        /// Reports event title
        /// </summary>
        public string Title
        {
            get { return reportEvent.Report.Title; }
        }
        /// <summary>
        /// Reports event status
        /// </summary>
        public UserEventStatus Status { get { return reportEvent.Status; } }
        #endregion

        #region Public API
        public void CancelReport()
        {
            // Signals cancellation on the event's own token source.
            reportEvent.TokenSource.Cancel();
        }
        #endregion

        #region TimeStamp
        public string Start
        {
            // Elapsed time since the report's last update, formatted for display.
            get { return reportEvent.LastUpdateTime.ToTimeSinceString(); }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Reports event status sending
        /// </summary>
        public override string FromName
        {
            get
            {
                // Sending, failed and cancelled reports replace the sender name with a status
                // message; other statuses keep the base name.
                if (Status == UserEventStatus.Sending)
                    return Res.strings.report_sending;
                if (Status == UserEventStatus.Failed)
                    return Res.strings.report_unable_to_send;
                if (Status == UserEventStatus.Cancelled)
                    return Res.strings.report_cancelled;
                return base.FromName;
            }
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Location and media indicators show only once sending has completed or failed, through
        /// ReportSendingEndedOrFailed.
        /// </summary>
        public bool HasLocation { get { return ReportSendingEndedOrFailed && reportEvent.HasLocation; } }

        public bool HasMedia { get { return ReportSendingEndedOrFailed && reportEvent.HasMedia; } }

        #endregion

        private bool ReportSendingEndedOrFailed
        {
            get { return reportEvent.Status == UserEventStatus.Completed || reportEvent.Status == UserEventStatus.Failed; }
        }

        /// <summary>
        /// Runs fire-and-forget from the view; an exception from the resend is passed to
        /// ErrorHandler, because an async void method cannot hand it to its caller.
        /// </summary>
        public async void RetrySendReport()
        {
            try
            {
                var manager = new ReportSender(Utils.OrganizationConnection.Instance);
                await manager.SendReportEventAsync(reportEvent);
            }
            catch (Exception ex)
            {
                ErrorHandler.Handle(ex);
            }
        }
    }
}
