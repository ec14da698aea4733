using System;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface.Reporting;
using GarvaRel.Shared.Model.Common;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Model.Reporting;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Network.DataTransfer.Iws;
using GarvaRel.Shared.Network.IWSAPI;
using GarvaRel.Shared.Network.Iws;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;
using Token = System.Threading.CancellationToken;
using ExecuteOnError = System.Func<GarvaRel.Shared.ErrorManagement.Error, System.Threading.Tasks.Task<bool>>;
using DeliverySummaryRequestPayload = GarvaRel.Shared.Network.DataTransfer.Iws.DeliverySummaryRequestPayload;

namespace GarvaRel.Shared.Services.Reporting
{
    public class SDKAlertReportingService : BaseAPIService, IAlertReportingService
    {
        private readonly IwsServer iwsServer;

        public SDKAlertReportingService()
        {
        }

        public SDKAlertReportingService(IwsServer iwsServer, string sessionId, bool accessToken = false)
        {
            this.iwsServer = iwsServer;
            this.validation = new Validation(sessionId, accessToken);
        }

        public async Task<RemoteIWSAPIResponse<DeliverySummary>> GetAlertReportSummaryAsync(string alertId, ExecuteOnError executeOnError, Token token = default)
        {
            return await ProcessRequestForPublishSDK(GetAlertSummaryAsync, executeOnError, alertId, token);
        }

        private async Task<RemoteIWSAPIResponse<DeliverySummary>> GetAlertSummaryAsync(string alertId, Token token = default)
        {
            var serverResponse = new RemoteIWSAPIResponse<DeliverySummary>();
            var request = new DeliverySummaryRequestPayload(alertId);

            try
            {
                var remoteDeliverySummary = await iwsServer.PostAsync<DeliverySummaryRequestPayload, DeliverySummaryResponsePayload>(request, validation, Error.PublishingUnknownError, token);
                if (remoteDeliverySummary != null)
                {
                    var remoteAlertTracking = remoteDeliverySummary.Alerts[0];
                    var trackingSummary = remoteAlertTracking.TrackingSummary;
                    var remoteResponseOptions = remoteAlertTracking.ResponseOptions;

                    var deliverySummary = new DeliverySummary
                    {
                        Acknowledged = trackingSummary.Acknowledged,
                        NoResponse = trackingSummary.NoResponse,
                        Sent = trackingSummary.Sent,
                        Targeted = trackingSummary.Targeted,
                        ResponseCounts = trackingSummary.ResponseCounts.Select(rc =>
                        new ResponseCount { Count = rc.Count, Text = remoteResponseOptions[rc.Index].ResponseText }
                    ).ToList(),
                    };

                    serverResponse.Result = deliverySummary;
                    serverResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
                }
                else
                {
                    serverResponse.ErrorStatusCode = Error.UnknownGeneric;
                }
            }
            catch (GarvaRelException ex)
            {
                serverResponse.ErrorStatusCode = ex.Error;
                Logger.Error(ex.Message);
            }
            catch (Exception ex)
            {
                serverResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(ex.Message);
            }
            return serverResponse;
        }
    }
}
