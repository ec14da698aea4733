/*
 * Builds alert delivery reports from the IWS API for the current organization's code. Each public
 * method hands a private fetcher, the org code, positional arguments, the token and an error
 * callback to the inherited ProcessAPIRequest. The summary path reduces the API result to the USER
 * recipient's counts. The devices path keeps enabled Email and Phone devices and stores that
 * response in a field, which the user-details path reads to sort each user's contact properties
 * into phone and email groups. So the devices call must have succeeded on this instance first, or
 * user details come back unparsed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface.Reporting;
using GarvaRel.Shared.Model.Common;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Model.Reporting;
using GarvaRel.Shared.Network.IWSAPI;
using GarvaRel.Shared.Utils;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Services.Reporting
{
    public class APIAlertReportingService : BaseAPIService, IAlertReportingService
    {

        /// <summary>
        /// Client for the IWS API, bound to the shared organization connection in the constructor;
        /// every fetcher in this class calls through it.
        /// </summary>
        private GarvaRel.Shared.Network.IWSAPI.IWSApiServer apiserver;
        /// <summary>
        /// Last result of the devices call, with Result narrowed to enabled Email and Phone devices
        /// on success; null until GetAPIOrgDevicesDetailAsync runs.
        /// ParseAlertSummaryUsersDetailsResponse matches user property names against it.
        /// </summary>
        private RemoteIWSAPIResponse<System.Collections.Generic.List<GarvaRel.Shared.Model.Common.Devices>> deviceResponse;

        /// <summary>
        /// The constructor.
        /// </summary>
        public APIAlertReportingService()
        {
           
            apiserver = new IWSApiServer(OrganizationConnection.Instance);
        }

        /// <summary>
        /// The getAlertReportSummary.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellationToken.
        /// </param>
        /// <returns>
        /// The Task.
        /// </returns>
        public async Task<RemoteIWSAPIResponse<DeliverySummary>> GetAlertReportSummaryAsync(
            string alertId,
            Func<GarvaRel.Shared.ErrorManagement.Error, Task<bool>> executeOnError, 
            CancellationToken token = default(CancellationToken))
        {
            // The org code comes from the shared connection's configuration; the three nulls fill
            // the fetcher's extra string slots, which it declares so its parameter list lines up
            // with what the wrapper passes.
            return await ProcessAPIRequest(GetAlertSummaryAsync, executeOnError, OrganizationConnection.Instance.Configuration.Code, alertId, null, null, null, token);
        }

        /// <summary>
        /// The getAlertSummary.
        /// </summary>
        /// <param name="orgCode">
        /// The orgCode.
        /// </param>
        /// <param name="alertId">
        /// The alertId.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellationToken.
        /// </param>
        /// <returns>
        /// The Task.
        /// </returns>
        private async Task<RemoteIWSAPIResponse<DeliverySummary>> GetAlertSummaryAsync(
            string orgCode, 
            string alertId =null,
            string arg3 = null,
            string arg4 = null,
            string arg5 = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            
            var alertSummary = await this.apiserver.GetAlerSummaryAsync(orgCode, alertId);

            if (alertSummary != null && alertSummary.IsResponseSuccess())
            {
                // Only the first recipient whose type is exactly "USER" is used; if the result,
                // the recipient list or a match is missing, a new Recipient stands in, so the
                // summary carries whatever values a fresh Recipient holds instead of throwing.
                GarvaRel.Shared.Model.Reporting.Recipient recipient = alertSummary.Result?.Recipient?.ToList().Where(x => x.RecipientType == "USER").ToList().FirstOrDefault() ?? new GarvaRel.Shared.Model.Reporting.Recipient();

                // The API's Responded count becomes Acknowledged; each response entry maps to a
                // ResponseCount, and ResponseCounts stays null when the recipient has no
                // Responses.
                DeliverySummary deliverySummary = new DeliverySummary()
                {
                    Targeted = recipient.Targeted,
                    Sent = recipient.Sent,
                    Acknowledged = recipient.Responded,
                    NoResponse = recipient.NoResponse,
                    ResponseCounts = recipient?.Responses?.Select(rc => new ResponseCount
                    {
                        Id = rc.Id,
                        Text = rc.Response,
                        Count = rc.Count
                    }).ToList()
                };

                // Reported with the success code even though only the USER recipient's data was
                // kept.
                return new RemoteIWSAPIResponse<DeliverySummary>
                {
                    Result = deliverySummary,
                    ErrorStatusCode = Error.IWSAPIResponseSuccess
                };
            }
            // On failure the API's own status is passed on; a null response maps to
            // UnknownGeneric.
            return new RemoteIWSAPIResponse<DeliverySummary>
            {
                ErrorStatusCode = alertSummary?.ErrorStatusCode ?? Error.UnknownGeneric
            };
        }

        /// <summary>
        /// The getAlertReportSummaryUsersDetails.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellationToken.
        /// </param>
        /// <returns>
        /// The Task.
        /// </returns>
        public async Task<RemoteIWSAPIResponse<AlertReportSummaryUsersDetails>> GetAlertReportSummaryUsersDetailsAsync(
          string alertUID, string responseId, string userProperties,
            Func<GarvaRel.Shared.ErrorManagement.Error, Task<bool>> executeOnError,
            CancellationToken token = default(CancellationToken))
        {
            // The org code again comes from the shared connection; the alert UID, response id and
            // user properties take the next three positional slots.
            return await ProcessAPIRequest(GetAlertSummaryUsersDetailsAsync, executeOnError, OrganizationConnection.Instance.Configuration.Code, alertUID, responseId,
                    userProperties, null,
                    token);
        }


        /// <summary>
        /// The getAlertSummaryUsersDetails.
        /// </summary>
        /// <param name="cancellationToken">
        /// The cancellationToken.
        /// </param>
        /// <returns>
        /// The Task.
        /// </returns>
        private async Task<RemoteIWSAPIResponse<AlertReportSummaryUsersDetails>> GetAlertSummaryUsersDetailsAsync(
            string orgCode, 
            string alertUID, 
            string responseId, string userProperties,
            string arg5 = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var pkgdResponse = await this.apiserver.GetAlertSummaryUsersDetailsAsync(
                    orgCode,
                    alertUID,
                    responseId,
                       userProperties);
                     
           
            // Parsing depends on deviceResponse from an earlier GetOrgDevicesDetailAsync call; the
            // same response object is returned, filled in place.
            return await ParseAlertSummaryUsersDetailsResponse(pkgdResponse);
        }

        /// <summary>
        /// The getDeviceDetail.
        /// </summary>
        /// <param name="executeOnError">
        /// The on error call back function.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellationToken.
        /// </param>
        /// <returns>
        /// The Task.
        /// </returns>
        public async Task<RemoteIWSAPIResponse<System.Collections.Generic.List<GarvaRel.Shared.Model.Common.Devices>>> GetOrgDevicesDetailAsync(
                Func<GarvaRel.Shared.ErrorManagement.Error, Task<bool>> executeOnError, 
                System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
        {
            // Must finish successfully before user details are requested, since it fills the
            // deviceResponse field that the details parse reads.
            return await ProcessAPIRequest(GetAPIOrgDevicesDetailAsync, executeOnError, OrganizationConnection.Instance.Configuration.Code, null, null, null, null, 
                                           token);
        }

        /// <summary>
        /// The getDeviceDetail.
        /// </summary>
        /// <param name="orgCode">
        /// The orgCode.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellationToken.
        /// </param>
        /// <returns>
        /// The Task.
        /// </returns>
        private async Task<RemoteIWSAPIResponse<System.Collections.Generic.List<GarvaRel.Shared.Model.Common.Devices>>> GetAPIOrgDevicesDetailAsync(
            string orgCode,
            string arg2 = null,
            string arg3 = null,
            string arg4 = null,
            string arg5 = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
           
           
            // Stored in the field rather than a local so the later user-details parse can look up
            // devices by CommonName.
            this.deviceResponse = await this.apiserver.GetAPIOrgDevicesDetailAsync(orgCode);


            if (deviceResponse.IsResponseSuccess())
            {
                // Email devices come first, then Phone devices are appended, each limited to
                // Status "Enabled". Group names compare case-insensitively through ToUpper, so
                // "email" and "EMAIL" both match, while Status must match exactly.
                var devList = deviceResponse.Result.Where(p => p.Status.Equals("Enabled") && p.deviceGroup.CommonName.ToUpper().Equals("Email".ToUpper())).ToList();
                devList.AddRange(deviceResponse.Result.Where(p => p.Status.Equals("Enabled") && p.deviceGroup.CommonName.ToUpper().Equals("Phone".ToUpper())).ToList());
                // The filtered list replaces Result in place, so the caller and the field see only
                // these devices; on failure the response is stored and returned unfiltered.
                deviceResponse.Result = devList;
            }
           
            return deviceResponse;
        }

        /// <summary>
        /// The parseAlertSummaryUsersDetailsResponse.
        /// </summary>
        /// <returns>
        /// The Task.
        /// </returns>
        private async Task<RemoteIWSAPIResponse<AlertReportSummaryUsersDetails>> ParseAlertSummaryUsersDetailsResponse(RemoteIWSAPIResponse<AlertReportSummaryUsersDetails> pkgdResponse)
        {
            // The parse runs on a thread-pool task, and the method awaits it before returning the
            // same object.
            await Task.Run(() =>
            {
                // Nothing is parsed unless both the details response and the stored devices
                // response succeeded; otherwise pkgdResponse comes back as received.
                if (pkgdResponse != null && pkgdResponse.IsResponseSuccess() && this.deviceResponse != null && deviceResponse.IsResponseSuccess())
                {
                    if (pkgdResponse.Result.UserDetails != null)
                    {
                        // UserDetails is read as a JSON token through dynamic indexing, expecting
                        // ResponseDetails then Responses, holding Response, Count and Users.
                        pkgdResponse.Result.ResponseText = ((dynamic)pkgdResponse.Result.UserDetails)["ResponseDetails"]["Responses"]["Response"];
                        pkgdResponse.Result.ResponseCount = ((dynamic)pkgdResponse.Result.UserDetails)["ResponseDetails"]["Responses"]["Count"];

                        dynamic usersDetail = ((dynamic)pkgdResponse.Result.UserDetails)["ResponseDetails"]["Responses"]["Users"];

                        var children = ((dynamic)usersDetail).Children();

                        foreach (dynamic item in children)
                        {
                            // Each child of Users is treated as a JObject describing one user.
                            JObject eachComapany = ((JObject)item);
                            RespondedUser user = new RespondedUser();
                           
                            foreach (JProperty prop in eachComapany.Properties())
                            {

                                // A property counts as a contact only if its name equals the
                                // CommonName of one of the enabled Email or Phone devices kept
                                // earlier.
                                GarvaRel.Shared.Model.Common.Devices device = this.deviceResponse.Result.Where(t => t.CommonName == prop.Name).FirstOrDefault(); 
                         
                                // Device properties with null or blank values are skipped; such a
                                // property then falls through to the DisplayName and LOGIN_ID
                                // checks.
                                if (device != null && device.deviceGroup != null && device.deviceGroup.CommonName != null  
                                    && prop.Name != null && prop.Value != null && !String.IsNullOrWhiteSpace(prop.Value.ToString()))
                               {
                                   
                                    if (device.deviceGroup.CommonName.ToUpper().Equals("Phone".ToUpper()))
                                    {
                                        // Keyed by property name and holding the device's Name and
                                        // the value; for example, property "Mobile1" with value
                                        // "x" matching a Phone device named "Mobile" adds Mobile1
                                        // -> (Mobile, x).
                                        user.PhoneGroup.Add(prop.Name, new Tuple<string,string>(device.Name, prop.Value.ToString()));
                                    }
                                    else if (device.deviceGroup.CommonName.ToUpper().Equals("Email".ToUpper()))
                                    {
                                        user.EmailGroup.Add(prop.Name, new Tuple<string, string>(device.Name, prop.Value.ToString()));
                                    }
                                }
                                else if (prop.Name != null && prop.Name.Equals("DisplayName"))
                                {
                                    // Properties that match no device and are not named
                                    // DisplayName or LOGIN_ID are ignored.
                                    user.DisplayName = prop?.Value?.ToString();
                                }
                                else if (prop.Name != null && prop.Name.Equals("LOGIN_ID"))
                                {
                                    user.LOGIN_ID = prop?.Value?.ToString();
                                }
                            }

                            // Each user is added even if none of its properties matched.
                            pkgdResponse.Result.Users.Add(user);
                        }

                    }
                }
            });
            return pkgdResponse;
        }

    }
}
