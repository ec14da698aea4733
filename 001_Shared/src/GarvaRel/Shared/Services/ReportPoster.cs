/*
 * Sends a report to the organization's server through an EventService, posting it as a new event
 * when it has no remote id and otherwise only updating its location.
 */
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Services
{
  public  class ReportPoster
    {
        private readonly EventService eventService;
        public ReportPoster(OrganizationConnection orgConnection)
        {
            eventService = new EventService(orgConnection.Server,orgConnection.Configuration.IsUpdateLocationAllowed);
        }

        public async Task PostAsync(Report report, CancellationToken token)
        {
            // A report that already has a remote id but no location is not sent at all.
            if(string.IsNullOrEmpty(report.RemoteId))
                await eventService.PostEventAsync(report, token);
            else if(report.Location!=null)
                await eventService.UpdateEventLocation(report, token);
        }
    }
}
