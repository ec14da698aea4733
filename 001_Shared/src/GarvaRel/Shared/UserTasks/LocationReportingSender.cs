/*
 * Builds check-in and check-out events for the connection's organization and sends each one
 * through a user task runner together with a location request. Both send paths run in the same
 * order: build a location request from the organization's check-in accuracy and timeout, build a
 * titled report for the event type, wrap both in a send task, await the runner, then return the
 * event object that was sent. A null result means no report could be built and nothing was sent.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Location;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.UserTasks
{
    /// <summary>
    /// Sends a "Checkin" or "Checkout" event.
    /// </summary>
    public class LocationReportingSender
    {
        private readonly UserTaskRunner runner;
        private readonly OrganizationConnection orgConnection;
        private readonly Organization organization;
       
        public LocationReportingSender(OrganizationConnection orgConnection)
        {
            this.runner = new UserTaskRunner(orgConnection);
            this.orgConnection = orgConnection;
            // Configuration is read once here, so later location requests use this captured object
            // rather than reading the connection again.
            organization = orgConnection.Configuration;
        }

        private ILocationRequest CreateLegacyLocationRequest(int desiredAccuracy, TimeSpan timeout)
        {
            return new LegacyLocationRequest(desiredAccuracy, timeout);
        }

        public async Task<CheckinEvent> SendCheckinAsync()
        {
            var locationRequest = GetLocationRequest();

            Report report = GetReport(EventType.Checkin);
            if (report == null)
                return null;

            var checkinEvent = new CheckinEvent(orgConnection.OrganizationId, report);
            var sendCheckInCheckOut = new SendCheckInCheckOutWithLocation(orgConnection, checkinEvent, locationRequest);
            await runner.UserTaskExecuteAsync(sendCheckInCheckOut);
            return checkinEvent;
        }

        public async Task<CheckoutEvent> SendCheckoutAsync()
        {
            // Check-out reuses the check-in accuracy and timeout settings, because this class
            // reads no separate check-out values.
            var locationRequest = GetLocationRequest();

            Report report = GetReport(EventType.Checkout);
            if (report == null)
                return null;

            var checkoutEvent = new CheckoutEvent(orgConnection.OrganizationId, report);
            var sendCheckInCheckOut = new SendCheckInCheckOutWithLocation(orgConnection, checkoutEvent, locationRequest);
            await runner.UserTaskExecuteAsync(sendCheckInCheckOut);
            return checkoutEvent;
        }

        private Report GetReport(EventType eventType)
        {
            // Each event type maps to its category from the connection and a localized title, and
            // the report's second argument is always an empty string here. Any other type is
            // logged and yields null, which both send methods turn into a null return without
            // sending.
            switch (eventType)
            {
                case EventType.Checkin:
                    return new Report(
                        orgConnection.EventCategories.Checkin,
                        string.Empty)
                    {
                        Title = Res.strings.checked_in
                    };
                case EventType.Checkout:
                    return new Report(
                        orgConnection.EventCategories.CheckOut,
                        string.Empty)
                    {
                        Title = Res.strings.checked_out
                    };
                default:
                    Logger.Error($"Can't create report, invalid event {eventType} type.");
                    return null;
            }
        }

        private ILocationRequest GetLocationRequest()
        {
            return CreateLegacyLocationRequest(organization.CheckinLocationDesiredAccuracy,
                organization.CheckinLocationTimeout);
        }
    }
}
