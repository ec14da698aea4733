/*
 * Gives callers one entry point for sending reports, emergencies and media for an organization
 * connection. Report sends wrap the report in an event and run it as a SendReportWithLocation task
 * through a UserTaskRunner, then send all attached media through MediaSender. Emergencies are
 * added to the connection's events before sending, and their send task is returned unawaited.
 * Single media items are added to the report's media list and then sent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Subjects;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.UserTasks
{
    public class ReportSender
    {
        private readonly UserTaskRunner runner;
        private readonly OrganizationConnection orgConnection;
        private readonly Organization organization;

        public ReportSender(OrganizationConnection orgConnection)
        {
            runner = new UserTaskRunner(orgConnection);
            this.orgConnection = orgConnection;
            this.organization = orgConnection.Configuration;
        }
        
        public async Task<ReportEvent> SendReportAsync(Report report, ILocationRequest locationRequest = null)
        {
            var reportEvent = new ReportEvent(orgConnection.OrganizationId, report);
            return await SendReportEventAsync(reportEvent, locationRequest);
        }

        public async Task<ReportEvent> SendReportEventAsync(ReportEvent reportEvent, ILocationRequest locationRequest = null)
        {
            // A missing location request is replaced by a StaticLocationRequest built with null.
            // SendReportWithLocation rejects a null request with an ArgumentException.
            if (locationRequest == null)
            {
                locationRequest = new StaticLocationRequest(null);
            }
            var sendReportTask = new SendReportWithLocation(orgConnection, reportEvent, locationRequest);
            await runner.ExecuteAsync(sendReportTask);
            // Media is sent only after the runner has finished with the report itself.
            await SendAllMedia(reportEvent);
            return reportEvent;
        }

        /// <summary>
        /// Returns as soon as the send has started. Callers who need the outcome can await
        /// emergencyEvent.SendTask.
        /// </summary>
        public async Task<EmergencyEvent> SendEmergencyAsync(ILocationRequest locationRequest, bool isEmergencyFromBLEButton)
        {
            var report = new Report(orgConnection.EventCategories.Panic, "", null)
            {
                Title = Res.strings.emergency
            };
            var emergencyEvent = new EmergencyEvent(orgConnection.OrganizationId, report, isEmergencyFromBLEButton);
            
            await orgConnection.Events.AddEvent(emergencyEvent);

            var sendReportTask = new SendReportWithLocation(orgConnection, emergencyEvent, locationRequest);
            emergencyEvent.SendTask = runner.ExecuteAsync(sendReportTask); // separating the send function from the awaiting part in order to be able to await on the result of the send task in the future
            return emergencyEvent;
        }

        public async Task SendMediaInfoAsync<TEvent>(TEvent reportEvent, ReportMediaInfo media)
            where TEvent :EventWithReport, new()
        {
            // Locking on the event stops two concurrent calls from both adding the same item to
            // the media list. The Contains check also lets an item that is already attached be
            // resent without being added twice.
            lock (reportEvent)
            {
                if(!reportEvent.Report.Media.Contains(media))
                    reportEvent.Report.Media.Add(media);
            }
            var sender = new MediaSender(orgConnection);
            await sender.SendMediaInfoAsync(reportEvent, media);   
        }

        /// <summary>
        /// Free text is sent as a Text media item. MediaSender posts such items as the report
        /// description.
        /// </summary>
        public async Task SendDescriptionAsync(EmergencyEvent emergencyEvent, string text)
        {
            var media = ReportMediaInfo.CreateTextInfo(text);
            await this.SendMediaInfoAsync<EmergencyEvent>(emergencyEvent, media);
        }

        private async Task SendAllMedia(ReportEvent reportEvent)
        {
            var sender = new MediaSender(orgConnection);
            await sender.SendAllMediaAsync(reportEvent);
        }
    }
}
