/*
 * Wraps one REST service reached through an injected IRestClientFactory. IsAPIAvailable queries a
 * product list at the organization's configured base URL and writes the API base, version path,
 * authorization and token URLs into the shared Settings singleton. Every other request builds its
 * address from Settings.Instance.UrlAPI and UrlAPIVersion, so it depends on that discovery having
 * run first. Each request method resolves a new factory into the shared client property, attaches
 * a bearer header, sends one request and wraps the outcome in a RemoteIWSAPIResponse whose error
 * fields report failures caught inside its try block. The distribution-list request also caches
 * the raw lists, and the hierarchy request reuses them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model.AO;
using GarvaRel.Shared.Model.Collaboration;
using GarvaRel.Shared.Model.Common;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Model.Publish;
using GarvaRel.Shared.Model.Reporting;
using GarvaRel.Shared.Network.DataTransfer.Iws;
using GarvaRel.Shared.Services.AuthService;
using GarvaRel.Shared.Utils;
using Res;
using Shared.Network.DataTransfer.Iws;

namespace GarvaRel.Shared.Network.IWSAPI
{
    /// <summary>
    /// An instance keeps state between calls: the organization it was built with, the most recently
    /// resolved client, and the cached distribution lists.
    /// </summary>
    public class IWSApiServer
    {
        #region Members
        /// <summary>
        /// May be null. IsAPIAvailable then queries an empty base URL, and the collaboration header
        /// then carries no token after the scheme.
        /// </summary>
        private OrganizationConnection organization;
        /// <summary>
        /// Reassigned by every request method just before use. CreateRestClient configures the base
        /// URL and headers, and the later Get, Put or Post call sends through that configuration.
        /// </summary>
        protected IRestClientFactory client { get; set; }
        /// <summary>
        /// Always true here. It is formatted into the template query, so bool.ToString places
        /// "True" in the URL.
        /// </summary>
        private bool AvailableForMobile = true;
        /// <summary>
        /// Raw lists from the last successful GetDistributionListsUsingAPIAsync call. It starts
        /// empty, so the first hierarchy request has to fetch the lists itself.
        /// </summary>
        private List<DistributionListAPIModel> tempDistributionList = new List<DistributionListAPIModel>();
        #endregion

        /// <summary>
        /// Only stores the organization; no request is sent until a method is called.
        /// </summary>
        public IWSApiServer(OrganizationConnection connectedorg)
        {
            organization = connectedorg;
        }
        /// <summary>
        /// Returns true when at least one returned product has a non-empty UrlAPI. Unlike the other
        /// methods, this one logs any failure and rethrows it instead of packaging an error code.
        /// </summary>
        public async Task<bool> IsAPIAvailable()
        {
            // With no organization the empty string is used as the base URL.
            string IWSUrl = "";

            if(organization != null)
            {
                IWSUrl = organization.Configuration.IwsBaseUrl;
            }

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            client.CreateRestClient(IWSUrl, null);
            try
            {
                // The path is relative to the organization's base URL. It does not go to
                // Settings.Instance.UrlAPI, which has not been discovered at this point.
                IWSProducts response = await client.GetAsync<IWSProducts>($"garvarel-iws/products/",
               null,
               CancellationToken.None,
               null,
               "");
                // Settings are written before availability is judged. Products that carry only
                // authentication or token URLs still update Settings even when this method then
                // returns false.
                SetURLsForApp(response);
                return CheckIfAPIAvailable(response);
            }
            catch (Exception e)
            {
                Logger.Info("IWSApiServer:API Availability Exception :" + e.Message);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }
        /// <summary>
        /// A null response gives false. Otherwise it returns true at the first product whose UrlAPI
        /// is non-empty, and an empty product list gives false.
        /// </summary>
        bool CheckIfAPIAvailable(IWSProducts response)
        {
            if(response == null)
            {
                return false;
            }

            foreach(var x in response.Products)
            {
                if(! string.IsNullOrEmpty(x.UrlAPI))
                {
                    return true;
                }
            }
            return false;
        }

        void SetURLsForApp(IWSProducts response)
        {
            if(response == null)
            {
                return;
            }
            foreach(var x in response.Products)
            {
                if(!string.IsNullOrEmpty(x.UrlAPI))
                {
                    // The Uri constructor throws on a relative or malformed string. That exception
                    // reaches IsAPIAvailable's catch and is rethrown to the caller.
                    var uri = new Uri(x.UrlAPI);
                    // Replace removes every occurrence of the path text from the URL, leaving the
                    // scheme and host as the base address.
                    Settings.Instance.UrlAPI = x.UrlAPI.Replace(uri.LocalPath, "");
                    // The trailing slash lets request paths such as "orgs/..." be appended
                    // directly.
                    Settings.Instance.UrlAPIVersion = uri.LocalPath.TrimStart('/') + "/";
                }
                if (!string.IsNullOrEmpty(x.UrlAuthentication))
                {
                    Settings.Instance.UrlAuthorization = x.UrlAuthentication;
                }

                if (!string.IsNullOrEmpty(x.UrlToken))
                {
                    Settings.Instance.UrlToken = x.UrlToken;
                }
            }
        }

        /// <summary>
        /// Creates a new UserAuthenticationService for each call and asks it for a token for the
        /// given org code. Every caller awaits this before its try block, so a failure here
        /// propagates to the caller instead of becoming an error code.
        /// </summary>
        private async Task<NameValueCollection> CreateAPIHeader(string orgCode)
        {
            UserAuthenticationService authenticationService = new UserAuthenticationService();
            string accesstoken = await authenticationService.GetAccessTokenAsync(orgCode);

            NameValueCollection Header = new NameValueCollection { {"Authorization", "Bearer " + accesstoken} };

            return Header;
        }

        #region APIEventDetailsAsync
        /// <summary>
        /// Shows the pattern that the request methods below repeat. On success, Result holds the
        /// deserialized body and ErrorStatusCode is IWSAPIResponseSuccess. A GarvaRelException
        /// stores its own Error, and any other exception stores UnknownGeneric; in both cases
        /// Result keeps its default and the message is logged.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<APIEventDetailsDTO>> GetAPIEventDetailsAsync(string orgCode,string eventId)
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<APIEventDetailsDTO> pkgdResponse = new RemoteIWSAPIResponse<APIEventDetailsDTO>();
            // The base address is the discovered host, and the version prefix goes into the
            // relative URL below.
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {

                // For orgCode "ORG1", eventId "42" and version "api/v1/", this gives
                // "api/v1/orgs/ORG1/AccountEvents/42". The values are inserted without URL
                // encoding.
                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/AccountEvents/{1}", orgCode, eventId);

                APIEventDetailsDTO APIEventDetailsDTO = await client.GetAsync<APIEventDetailsDTO>(url,
                     null,
                     CancellationToken.None,
                     null,
                     "");
                pkgdResponse.Result = APIEventDetailsDTO;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;

        }
        #endregion

        #region APIEventUsersSummaryAsync
        /// <summary>
        /// Same request pattern, aimed at the event's StatusSummary resource.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<APIEventUsersSummaryDTO>> GetAPIEventUsersSummaryAsync(string orgCode, string eventId)
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<APIEventUsersSummaryDTO> pkgdResponse = new RemoteIWSAPIResponse<APIEventUsersSummaryDTO>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {

                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/AccountEvents/{1}/StatusSummary", orgCode, eventId);

                APIEventUsersSummaryDTO APIEventUsersSummaryDTO = await client.GetAsync<APIEventUsersSummaryDTO>(url,
                     null,
                     CancellationToken.None,
                     null,
                     "");
                pkgdResponse.Result = APIEventUsersSummaryDTO;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }
        #endregion

        #region APIEventUserListAsync
        /// <summary>
        /// Fetches one page of event users from the offset StartPoint, optionally narrowed to one
        /// status. Unlike most methods here, it passes the caller's cancellation token to the
        /// request.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<APIUserListModel>> GetAPIEventUserListAsync(string orgCode, string eventId, string selectedCommonName, int StartPoint, CancellationToken cancellationToken = default(CancellationToken))
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<APIUserListModel> pkgdResponse = new RemoteIWSAPIResponse<APIUserListModel>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {
                string tempName = selectedCommonName;
                // A null name, or one equal to the upper-cased "all" resource string, is sent as
                // an empty status value. Any other text, including other casings of that word, is
                // sent as given.
                if (tempName == null || (!string.IsNullOrEmpty(tempName) && tempName.Equals(strings.all.ToUpper())))
                {
                    tempName = string.Empty;
                }

                Logger.Verbose("Selected Event User Status Value: " + tempName);

                // Only the status value is URL-encoded. For status "On Site" and offset 20, the
                // query ends "eventUserStatusValue=On+Site&offset=20".
                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/AccountEvents/{1}/EventUsers?eventUserStatusValue={2}&offset={3}", orgCode, eventId, System.Net.WebUtility.UrlEncode(tempName), StartPoint.ToString());

                APIUserListModel APIEventUsersList = await client.GetAsync<APIUserListModel>(url,
                     null,
                     cancellationToken,
                     null,
                     "");

                var UserList = new List<AOUser>();
                // The filter is then repeated locally. A null name, or any casing of "all", keeps
                // every returned user. Otherwise only users whose status CommonName equals
                // tempName exactly, with case respected, are kept.
                if (selectedCommonName == null || selectedCommonName.Equals(strings.all, StringComparison.InvariantCultureIgnoreCase))
                    UserList = APIEventUsersList.UserList.ToList();
                else
                    UserList = APIEventUsersList.UserList.Where(u => u.EventUserStatus.CommonName.Equals(tempName)).ToList();

                APIEventUsersList.UserList = UserList;
                // TotalRecords is replaced by the number of users kept in this response. For
                // example, 50 users returned with 12 matching gives 12.
                APIEventUsersList.TotalRecords = UserList.Count;

                pkgdResponse.Result = APIEventUsersList;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }
        #endregion

        #region UpdateAPIEventUserStatus
        /// <summary>
        /// Sends one status change as a PUT and returns the list that the server sends back.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<List<APIUpdateStatusModel>>> UpdateAPIEventUserStatus(string orgCode, string eventId, string loginId, string statusCommonName, string comments)
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<List<APIUpdateStatusModel>> pkgdResponse = new RemoteIWSAPIResponse<List<APIUpdateStatusModel>>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);
            try
            {
                // The body is a one-element list that BuildBody assembles from the three values.
                var StatusObject = BuildBody(loginId, statusCommonName, comments);

                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/AccountEvents/{1}/EventUserStatus", orgCode, eventId);

                var result = await client.PutAsync<List<APIUpdateStatusModel>>(url, StatusObject);
                pkgdResponse.Result = result;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }
        #endregion

        #region GetUserDetails
        /// <summary>
        /// Fetches one user's details within an event. loginId and userPropParameters are placed in
        /// the path and query without URL encoding, so any encoding must be done by the caller.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<UserHistoryDetails>> GetAOAPIUserDetailAsync(string orgCode, string eventId,string loginId, string userPropParameters)
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<UserHistoryDetails> pkgdResponse = new RemoteIWSAPIResponse<UserHistoryDetails>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {
                Logger.Verbose("Selected Org's Details Value: " + orgCode);

                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/AccountEvents/{1}/Users/{2}?UserProperties={3}", orgCode,eventId,loginId, userPropParameters);

                UserHistoryDetails APIUserDetails = await client.GetAsync<UserHistoryDetails>(url,
                     null,
                     CancellationToken.None,
                     null,
                     "");
                pkgdResponse.Result = APIUserDetails;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }
        #endregion

        #region GetOrgDevicesDetails
        /// <summary>
        /// Fetches the organization's devices as an array and returns them as a list.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<List<Devices>>> GetAPIOrgDevicesDetailAsync(string orgCode)
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<List<Devices>> pkgdResponse = new RemoteIWSAPIResponse<List<Devices>>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {
                Logger.Verbose("Selected Org's Details Value: " + orgCode);

                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/devices", orgCode);

                Devices[] APIDevices = await client.GetAsync<Devices[]>(url,
                     null,
                     CancellationToken.None,
                     null,
                     "");
                // If the body deserializes to null, ToList throws ArgumentNullException. The
                // general catch turns that into UnknownGeneric.
                pkgdResponse.Result = APIDevices.ToList();
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Wraps a single status update in a list, because the PUT body is sent as a list.
        /// </summary>
        private List<APIUpdateStatusModel> BuildBody(string loginId, string statusCommonName, string comments)
        {
            var loginIDBody = new List<APIUpdateStatusModel>();

            loginIDBody.Add(new APIUpdateStatusModel() { LOGIN_ID = loginId, EventUserStatusValue = statusCommonName, Comments = comments });

            return loginIDBody;
        }
        #endregion

        #region Collaborate

        /// <summary>
        /// Takes the bearer token from the organization's stored configuration instead of fetching
        /// one. This is synchronous, so header creation here cannot fail asynchronously before the
        /// try block.
        /// </summary>
        private NameValueCollection CreateAPIHeaderForCollaborate(string orgCode)
        {
            string accesstoken = "";

            if(organization != null)
            {
                accesstoken = organization.Configuration.ConfigIwsAccessToken;
            }

            NameValueCollection Header = new NameValueCollection { { "Authorization", "Bearer " + accesstoken } };

            return Header;
        }

        /// <summary>
        /// Collaboration request that uses the configuration token header. Otherwise it follows the
        /// same packaging pattern as the other methods.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<APIScsUserId>> GetAPISCSUserIdAsync(string orgCode)
        {
            NameValueCollection header = new NameValueCollection();
            header = CreateAPIHeaderForCollaborate(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<APIScsUserId> pkgdResponse = new RemoteIWSAPIResponse<APIScsUserId>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {
                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/collaboration/GetSCSUserId", orgCode);

                APIScsUserId APIScsUserId = await client.GetAsync<APIScsUserId>(url,
                        null,
                        CancellationToken.None,
                        null,
                        "");
                pkgdResponse.Result = APIScsUserId;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Collaboration request for the GetKmsKey resource, with the same header source and error
        /// packaging as GetAPISCSUserIdAsync.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<APIKMSKeyId>> GetAPIKMSKeyIdAsync(string orgCode)
        {
            NameValueCollection header = new NameValueCollection();
            header = CreateAPIHeaderForCollaborate(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<APIKMSKeyId> pkgdResponse = new RemoteIWSAPIResponse<APIKMSKeyId>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {
                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/collaboration/GetKmsKey", orgCode);

                APIKMSKeyId APIKMSKeyId = await client.GetAsync<APIKMSKeyId>(url,
                        null,
                        CancellationToken.None,
                        null,
                        "");
                pkgdResponse.Result = APIKMSKeyId;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Collaboration request for a fixed set of system configuration values.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<APISystemConfigs>> GetAPISystemConfigsAsync(string orgCode)
        {
            NameValueCollection header = new NameValueCollection();
            header = CreateAPIHeaderForCollaborate(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<APISystemConfigs> pkgdResponse = new RemoteIWSAPIResponse<APISystemConfigs>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {
                // The four names are passed as repeated paramName query keys. To add or remove a
                // value, edit this string.
                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/collaboration/GetSystemConfigs?paramName=DOMAIN_ID&paramName=ENDED_COLLABORATION_SHOW_DAYS&paramName=IS_SCS_PRODUCTION&paramName=SCS_DISCOVERY_URL", orgCode);

                APISystemConfigs APISystemConfigs = await client.GetAsync<APISystemConfigs>(url,
                        null,
                        CancellationToken.None,
                        null,
                        "");
                pkgdResponse.Result = APISystemConfigs;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }
        #endregion Collaborate

        /// <summary>
        /// Adds an IWSAPIException handler to the usual pattern. Because it is listed first, it is
        /// matched before the broader handlers below.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<AlertReportSummary>> GetAlerSummaryAsync(string orgCode, string alertUID)
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<AlertReportSummary> pkgdResponse = new RemoteIWSAPIResponse<AlertReportSummary>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {
                Logger.Verbose("Selected Org's Details Value: " + orgCode);

                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/alerts/{1}/reports/alertsummary", orgCode, alertUID);

                AlertReportSummary AlertReportSummary = await client.GetAsync<AlertReportSummary>(url,
                     null,
                     CancellationToken.None,
                     null,
                     "");
                pkgdResponse.Result = AlertReportSummary;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (IWSAPIException e)
            {
                // The exception is stored whole without logging. ErrorStatusCode keeps its
                // default, so callers must check IWSAPIError.
                pkgdResponse.IWSAPIError = e;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Fetches response details for one alert response, with RecipientType fixed to User and
        /// the requested fields passed through. This method has no IWSAPIException handler, so such
        /// an exception is handled by one of the two catches below.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<AlertReportSummaryUsersDetails>> GetAlertSummaryUsersDetailsAsync(string orgCode, string alertUID, string responseId, string userProperties)
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<AlertReportSummaryUsersDetails> pkgdResponse = new RemoteIWSAPIResponse<AlertReportSummaryUsersDetails>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {
                Logger.Verbose("Selected Org's Details Value: " + orgCode);

                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/alerts/{1}/report/alertresponsedetail?Details={2}&RecipientType=User&Fields={3}", orgCode, alertUID, responseId, userProperties);

                // The wrapper is created before the request, and only its UserDetails is filled.
                // The body is deserialized as an untyped object.
                AlertReportSummaryUsersDetails alertReportSummaryUsersDetails = new AlertReportSummaryUsersDetails();
                alertReportSummaryUsersDetails.UserDetails = await client.GetAsync<object>(url,
                     null,
                     CancellationToken.None,
                     null,
                     "");
                pkgdResponse.Result = alertReportSummaryUsersDetails;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }

        #region Common Publish APIs
        /// <summary>
        /// Fetches alert templates filtered by AvailableForMobile and maps them to scenario
        /// summaries through PublishingAPIMapper.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<List<ScenarioSummary>>> GetMobileTemplatesUsingAPIAsync(string orgCode)
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<List<ScenarioSummary>> pkgdResponse = new RemoteIWSAPIResponse<List<ScenarioSummary>>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {
                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/alerttemplates?AvailableForMobile={1}", orgCode, AvailableForMobile);

                ScenarioListItems APITemplates = await client.GetAsync<ScenarioListItems>(url,
                     null,
                     CancellationToken.None,
                     null,
                     "");
                pkgdResponse.Result = PublishingAPIMapper.MapToScenarioSummaryList(APITemplates);
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (IWSAPIException e)
            {
                pkgdResponse.IWSAPIError = e;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Fetches publish-context distribution lists, maps them to targets and keeps the raw array
        /// for later hierarchy building.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<List<Target>>> GetDistributionListsUsingAPIAsync(string orgCode)
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<List<Target>> pkgdResponse = new RemoteIWSAPIResponse<List<Target>>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {
                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/lists?context=publish", orgCode);

                DistributionListAPIModel[] APIDistributionLists = await client.GetAsync<DistributionListAPIModel[]>(url,
                     null,
                     CancellationToken.None,
                     null,
                     "");
                pkgdResponse.Result = PublishingAPIMapper.MapToDistributionList(APIDistributionLists);
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
                // The cache is replaced only after the mapping and the success code are set, so an
                // exception thrown before this point leaves the previous cache in place.
                tempDistributionList = APIDistributionLists.ToList();
            }
            catch (IWSAPIException e)
            {
                pkgdResponse.IWSAPIError = e;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Builds the list hierarchy from the cached raw lists and sends a request only while the
        /// cache is empty. The cache does not record which orgCode filled it, so once filled it is
        /// used for any orgCode passed. An empty server result leaves the cache empty, so the next
        /// call requests again.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<List<RemoteHierarchyNode>>> GetDistributionListsHierarchyUsingAPIAsync(string orgCode)
        {
            RemoteIWSAPIResponse<List<RemoteHierarchyNode>> pkgdResponse = new RemoteIWSAPIResponse<List<RemoteHierarchyNode>>();

            if (tempDistributionList.Count == 0)
            {
                var listResponse = await GetDistributionListsUsingAPIAsync(orgCode);
                // On a failed fetch both error fields are copied from the inner response and
                // Result stays unset.
                if (!listResponse.IsResponseSuccess())
                {
                    pkgdResponse.IWSAPIError = listResponse.IWSAPIError;
                    pkgdResponse.ErrorStatusCode = listResponse.ErrorStatusCode;
                    return pkgdResponse;
                }
            }

            pkgdResponse.Result = PublishingAPIMapper.MapToDistributionListHierarchyList(tempDistributionList.ToArray());
            pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            return pkgdResponse;
        }

        /// <summary>
        /// Uses the same devices endpoint as GetAPIOrgDevicesDetailAsync, but deserializes into a
        /// different model and maps the devices to publish targets.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<List<TargetDevice>>> GetDevicesUsingAPIAsync(string orgCode)
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<List<TargetDevice>> pkgdResponse = new RemoteIWSAPIResponse<List<TargetDevice>>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {
                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/devices", orgCode);

                APIOrgDevices[] APIOrgDevices = await client.GetAsync<APIOrgDevices[]>(url,
                     null,
                     CancellationToken.None,
                     null,
                     "");
                pkgdResponse.Result = PublishingAPIMapper.MapToTargetDeviceList(APIOrgDevices);
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (IWSAPIException e)
            {
                pkgdResponse.IWSAPIError = e;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Note the parameter order: scenarioID comes first, then orgCode. The template content is
        /// mapped to a RemoteScenario.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<RemoteScenario>> GetScenarioUsingAPIAsync(string scenarioID, string orgCode)
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<RemoteScenario> pkgdResponse = new RemoteIWSAPIResponse<RemoteScenario>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {
                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/alerttemplates/{1}", orgCode, scenarioID);
                ScenarioContentAPIModel APIScenarioContent = await client.GetAsync<ScenarioContentAPIModel>(url,
                     null,
                     CancellationToken.None,
                     null,
                     "");
                pkgdResponse.Result = PublishingAPIMapper.MapToRemoteScenario(APIScenarioContent);
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (IWSAPIException e)
            {
                pkgdResponse.IWSAPIError = e;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Posts a new alert built from the scenario. Unexpected exceptions, including a null
        /// scenario or template that fails while the body is built inside the try block, are
        /// reported as IWSAPIGenericPublishFailed rather than UnknownGeneric.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<AlertData>> PublishUsingAPIAsync(string orgCode, Scenario scenario)
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<AlertData> pkgdResponse = new RemoteIWSAPIResponse<AlertData>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);
            try
            {
                var publishRequest = BuildPublishRequestBody(scenario);

                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/alerts", orgCode);

                // The second argument is passed as null, and the body object is the request built
                // above.
                var result = await client.PostAsync<AlertData>(url, null, publishRequest);
                pkgdResponse.Result = result;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (IWSAPIException e)
            {
                pkgdResponse.IWSAPIError = e;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.IWSAPIGenericPublishFailed;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Maps the scenario to the request model. scenario.Id becomes TemplateCommonName, the
        /// template Title becomes Header, and response options and target users are converted by
        /// PublishingAPIMapper.
        /// </summary>
        private ScenarioContentAPIModel BuildPublishRequestBody(Scenario scenario)
        {
            return new ScenarioContentAPIModel()
            {
                TemplateCommonName = scenario.Id,
                AlertTemplateDetails = new RemoteAlertTemplateContentAPIModel()
                {
                    Header = scenario.AlertTemplate.Title,
                    Body = scenario.AlertTemplate.Body,
                    Severity = scenario.AlertTemplate.Severity,
                    Type = scenario.AlertTemplate.Type,
                    ResponseOptions = PublishingAPIMapper.MapResponseOptionsToPublishAPIRequestBody(scenario.AlertTemplate).ToArray()
                },
                TargetUsers = PublishingAPIMapper.MapTargetUsersForPublishing(scenario),
            };
        }

        /// <summary>
        /// Fetches the alert severity list and converts it to a dictionary through
        /// PublishingAPIMapper, with the usual three-way error packaging.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<Dictionary<string, string>>> GetSeverityListUsingAPIAsync(string orgCode)
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<Dictionary<string, string>> pkgdResponse = new RemoteIWSAPIResponse<Dictionary<string, string>>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {
                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/alert/Severity", orgCode);

                var SeverityList = await client.GetAsync<List<SeverityAPIModel>>(url,
                     null,
                     CancellationToken.None,
                     null,
                     "");
                pkgdResponse.Result = PublishingAPIMapper.MapSeverityListToDictionary(SeverityList);
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (IWSAPIException e)
            {
                pkgdResponse.IWSAPIError = e;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Fetches the alert type list the same way as the severity list and converts it to a
        /// dictionary through PublishingAPIMapper.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<Dictionary<string, string>>> GetTypeListUsingAPIAsync(string orgCode)
        {
            NameValueCollection header = await CreateAPIHeader(orgCode);

            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<Dictionary<string, string>> pkgdResponse = new RemoteIWSAPIResponse<Dictionary<string, string>>();
            client.CreateRestClient(Settings.Instance.UrlAPI, header);

            try
            {
                string url = Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}/alert/Types", orgCode);

                var TypeList = await client.GetAsync<List<TypeAPIModel>>(url,
                     null,
                     CancellationToken.None,
                     null,
                     "");
                pkgdResponse.Result = PublishingAPIMapper.MapTypeListToDictionary(TypeList);
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (IWSAPIException e)
            {
                pkgdResponse.IWSAPIError = e;
            }
            catch (GarvaRelException e)
            {
                pkgdResponse.ErrorStatusCode = e.Error;
                Logger.Error(e.Message);
            }
            catch (Exception exp)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(exp.Message);
            }
            return pkgdResponse;
        }
        #endregion
    }
}
