/*
 * Fetches alert delivery reports from the IWS server and turns the reply payloads into model
 * objects. Each public method hands a private worker to ProcessRequestForPublishSDK together with
 * executeOnError. The worker posts a payload using the validation built from the session id and
 * maps failures to error codes instead of throwing. The instance keeps state between calls:
 * GetOrgDevicesDetailAsync fills the device list that GetAlertReportSummaryUsersDetailsAsync later
 * uses to sort user properties into phone and email groups, so the device call has to come first.
 */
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
            // validation is a base-class field sent with every PostAsync call in this class.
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
                // A null reply carries no summary and is reported as UnknownGeneric.
                if (remoteDeliverySummary != null)
                {
                    // Only the first alert is read; an empty Alerts list throws here and is
                    // reported through the generic catch as UnknownGeneric.
                    var remoteAlertTracking = remoteDeliverySummary.Alerts[0];
                    var trackingSummary = remoteAlertTracking.TrackingSummary;
                    var remoteResponseOptions = remoteAlertTracking.ResponseOptions;

                    // ResponseCounts maps each count to its option text by index: an entry with
                    // Index 2 and Count 5 becomes Count 5 with the text of ResponseOptions[2].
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
                // A GarvaRelException keeps its own Error code, and every other exception falls to
                // UnknownGeneric below. Both are logged and returned in the response, never
                // rethrown.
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

        /// <summary>
        /// Request parameters for GetAlertSummaryUsersDetailsAsync. The public method sets them
        /// before the call because the worker takes only the alert id and token, so they hold the
        /// values of the most recent call on this instance.
        /// </summary>
        private string responseId;
        private string userProperties;
        /// <summary>
        /// Filled by GetOrgDevicesAsync and read when sorting user properties. It stays null until
        /// that call succeeds, and a later failed call leaves the previous list in place.
        /// </summary>
        private System.Collections.Generic.List<Devices> devices;

        public async Task<RemoteIWSAPIResponse<AlertReportSummaryUsersDetails>> GetAlertReportSummaryUsersDetailsAsync(string alertUID, string responseId, string userProperties, ExecuteOnError executeOnError, Token token = default)
        {
            this.responseId = responseId;
            this.userProperties = userProperties;
            return await ProcessRequestForPublishSDK(GetAlertSummaryUsersDetailsAsync, executeOnError, alertUID, token);
        }

        private async Task<RemoteIWSAPIResponse<AlertReportSummaryUsersDetails>> GetAlertSummaryUsersDetailsAsync(string alertId, Token token = default)
        {
            var serverResponse = new RemoteIWSAPIResponse<AlertReportSummaryUsersDetails>();
            var request = new ResponseDetailRequestPayload(alertId, responseId, userProperties);

            try
            {
                var responseDetail = await iwsServer.PostAsync<ResponseDetailRequestPayload, ResponseDetailResponsePayload>(request, validation, Error.PublishingUnknownError, token);
                var usersDetails = new AlertReportSummaryUsersDetails
                {
                    UserDetails = responseDetail,
                    ResponseText = responseDetail.Response,
                    ResponseCount = responseDetail.Count
                };
                // Each remote user becomes one RespondedUser, built from its name/value
                // properties.
                foreach (var remoteUser in responseDetail.Users)
                {
                    var user = new RespondedUser();
                    foreach (var property in remoteUser.Properties)
                    {
                        // A property is matched to an org device by CommonName. While devices is
                        // still null nothing matches, and only DisplayName and LOGIN_ID are picked
                        // up.
                        var device = devices?.FirstOrDefault(d => d.CommonName == property.Name);
                        // A matched device needs a group name and a non-blank value; otherwise the
                        // property falls through to the DisplayName and LOGIN_ID checks.
                        if (device?.deviceGroup?.CommonName != null && !string.IsNullOrWhiteSpace(property.Value))
                        {
                            // Group names compare case-insensitively. Each entry is keyed by the
                            // property name and holds the device's display name and the value: a
                            // property MOBILE with value x, matching device MOBILE named Mobile in
                            // group phone, adds MOBILE → (Mobile, x) to PhoneGroup. Devices in
                            // other groups are skipped.
                            if (device.deviceGroup.CommonName.ToUpper().Equals("Phone".ToUpper()))
                            {
                                user.PhoneGroup.Add(property.Name, new Tuple<string, string>(device.Name, property.Value));
                            }
                            else if (device.deviceGroup.CommonName.ToUpper().Equals("Email".ToUpper()))
                            {
                                user.EmailGroup.Add(property.Name, new Tuple<string, string>(device.Name, property.Value));
                            }
                        }
                        else if (property.Name == "DisplayName")
                        {
                            user.DisplayName = property.Value;
                        }
                        else if (property.Name == "LOGIN_ID")
                        {
                            user.LOGIN_ID = property.Value;
                        }
                    }
                    usersDetails.Users.Add(user);
                }

                serverResponse.Result = usersDetails;
                serverResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException ex)
            {
                // Same error mapping as the summary request: the outcome is reported through
                // ErrorStatusCode and nothing is thrown to the caller.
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

        public async Task<RemoteIWSAPIResponse<System.Collections.Generic.List<Devices>>> GetOrgDevicesDetailAsync(ExecuteOnError executeOnError, Token token = default)
        {
            // No alert id applies here, so null fills the string slot that the other requests use
            // for the alert id.
            return await ProcessRequestForPublishSDK(GetOrgDevicesAsync, executeOnError, null, token);
        }

        // The organization's e-mail and phone devices, as the API twin keeps them.
        private async Task<RemoteIWSAPIResponse<System.Collections.Generic.List<Devices>>> GetOrgDevicesAsync(string arg = null, Token token = default)
        {
            var serverResponse = new RemoteIWSAPIResponse<System.Collections.Generic.List<Devices>>();

            try
            {
                var remoteDevices = await iwsServer.PostAsync<TargetDevicesRequestPayload, TargetDevicesResponsePayload>(new TargetDevicesRequestPayload(), validation, Error.PublishingUnknownError, token);
                // Only devices whose group common name is Email or Phone, in any case, are kept.
                // Each is mapped with Status fixed to Enabled and its group copied into a
                // DeviceGroup. The list is both stored in the field for later user-detail requests
                // and returned.
                devices = remoteDevices.Devices
                    .Where(d => d.DeviceGroupCommonName != null && (d.DeviceGroupCommonName.ToUpper().Equals("Email".ToUpper()) || d.DeviceGroupCommonName.ToUpper().Equals("Phone".ToUpper())))
                    .Select(d => new Devices
                    {
                        Status = "Enabled",
                        Name = d.DeviceName,
                        CommonName = d.DeviceCommonName,
                        deviceGroup = new DeviceGroup { CommonName = d.DeviceGroupCommonName, Name = d.DeviceGroupName }
                    }).ToList();
                serverResponse.Result = devices;
                serverResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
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
