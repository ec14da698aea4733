/*
 * Sends publishing requests for the current organization to an IWSApiServer and returns its typed
 * responses: templates, distribution lists and their hierarchy, devices, scenarios, alert severity
 * and type dictionaries, and published alerts. Most public methods pass a private ...UsingAPIAsync
 * method, the caller's error callback, five string arguments and a cancellation token to the
 * inherited ProcessAPIRequest; the private method then calls the server held in apiserver. The
 * organization code is read from OrganizationConnection.Instance.Configuration.Code each time a
 * request starts. PublishAsync keeps its scenario in scenarioToBePublished, because the private
 * request methods take only string arguments. Access tokens come from a separate
 * UserAuthenticationService and do not go through ProcessAPIRequest.
 */
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface.Publishing;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Network.DataTransfer.Iws;
using GarvaRel.Shared.Network.IWSAPI;
using GarvaRel.Shared.Services;
using GarvaRel.Shared.Services.AuthService;
using GarvaRel.Shared.Utils;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Network.Iws
{
    public class PublishingAPIService : BaseAPIService, IPublishingService
    {
        /// <summary>
        /// Created once in the constructor from OrganizationConnection.Instance. The private
        /// request methods that reach the server use this same instance for the whole life of the
        /// service.
        /// </summary>
        private IWSApiServer apiserver;
        /// <summary>
        /// Each PublishingAPIService creates its own authentication service. Only
        /// GetPublishAccessTokenAsync uses it.
        /// </summary>
        UserAuthenticationService userAuthenticationService = new UserAuthenticationService();
        /// <summary>
        /// The connection singleton is read here, so the server is bound to the connection instance
        /// that exists when this service is constructed.
        /// </summary>
        public PublishingAPIService()
        {
            Logger.Info("Alert Publishing flow initiated through API.");
            this.apiserver = new IWSApiServer(OrganizationConnection.Instance);
        }

        /// <summary>
        /// Takes the org code from the caller rather than from the current configuration. It awaits
        /// the token directly, so it has no error callback and does not use ProcessAPIRequest's
        /// handling.
        /// </summary>
        public async Task<string> GetPublishAccessTokenAsync(string orgCode)
        {
            //Get the Auth token for the org code
            string accessToken = await userAuthenticationService.GetAccessTokenAsync(orgCode);
            return accessToken;
        }
        /// <summary>
        /// The current organization code goes in the first string slot, and the four nulls fill
        /// arg2 to arg5 of the private method. Because the code is read on every call, a change of
        /// organization affects the next request.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<List<ScenarioSummary>>> GetMobileTemplatesAsync(System.Func<Error, System.Threading.Tasks.Task<bool>> executeOnError, string arg1 = null, CancellationToken token = default(CancellationToken))
        {
            return await this.ProcessAPIRequest(GetMobileTemplatesUsingAPIAsync, executeOnError, OrganizationConnection.Instance.Configuration.Code, null, null, null, null, token); ;
        }

        /// <summary>
        /// The optional string parameters and the token give this method the same shape as the
        /// other private request methods, so it can be passed to ProcessAPIRequest. Only orgCode is
        /// sent to the server.
        /// </summary>
        private async Task<RemoteIWSAPIResponse<List<ScenarioSummary>>> GetMobileTemplatesUsingAPIAsync(string orgCode, string arg2 = null, string arg3 = null, string arg4 = null, string arg5 = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await apiserver.GetMobileTemplatesUsingAPIAsync(orgCode);
        }

        /// <summary>
        /// Uses the same arrangement as the template request: org code first, then four nulls and
        /// the token.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<List<Target>>> GetDistributionListsAsync(System.Func<Error, System.Threading.Tasks.Task<bool>> executeOnError, CancellationToken token = default(CancellationToken))
        {
            return await this.ProcessAPIRequest(GetDistributionListsUsingAPIAsync, executeOnError, OrganizationConnection.Instance.Configuration.Code, null, null, null, null, token); 
        }
        
        /// <summary>
        /// Returns the server's response object without changes, so its success and error state
        /// reach ProcessAPIRequest as they are.
        /// </summary>
        private async Task<RemoteIWSAPIResponse<List<Target>>> GetDistributionListsUsingAPIAsync(string orgCode, string arg2 = null, string arg3 = null, string arg4 = null, string arg5 = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            RemoteIWSAPIResponse<List<Target>> t = await apiserver.GetDistributionListsUsingAPIAsync(orgCode);
            return t;
        }
        
        /// <summary>
        /// Asks for distribution lists as RemoteHierarchyNode items rather than the flat Target
        /// list that GetDistributionListsAsync returns.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<List<RemoteHierarchyNode>>> GetDistributionListsHierarchy(System.Func<Error, System.Threading.Tasks.Task<bool>> executeOnError, CancellationToken token = default(CancellationToken))
        {
            return await this.ProcessAPIRequest(GetDistributionListsHierarchyUsingAPIAsync, executeOnError, OrganizationConnection.Instance.Configuration.Code, null, null, null, null, token); ;
        }

        private async Task<RemoteIWSAPIResponse<List<RemoteHierarchyNode>>> GetDistributionListsHierarchyUsingAPIAsync(string orgCode, string arg2 = null, string arg3 = null, string arg4 = null, string arg5 = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await this.apiserver.GetDistributionListsHierarchyUsingAPIAsync(orgCode);
        }

        /// <summary>
        /// Passes the current organization code so the server returns the devices for that
        /// organization.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<List<TargetDevice>>> GetDevices(System.Func<Error, System.Threading.Tasks.Task<bool>> executeOnError, CancellationToken token = default(CancellationToken))
        {
            return await this.ProcessAPIRequest(GetDevicesUsingAPIAsync, executeOnError, OrganizationConnection.Instance.Configuration.Code, null, null, null, null, token); ;
        }

        private async Task<RemoteIWSAPIResponse<List<TargetDevice>>> GetDevicesUsingAPIAsync(string orgCode, string arg2 = null, string arg3 = null, string arg4 = null, string arg5 = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            RemoteIWSAPIResponse<List<TargetDevice>> s =  await this.apiserver.GetDevicesUsingAPIAsync(orgCode);
            return s;
        }

        /// <summary>
        /// The scenario id goes in the first slot and the org code in the second, in the order of
        /// GetScenarioUsingAPIAsync's parameters. Swapping them would send the id as the
        /// organization code.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<RemoteScenario>> GetScenarioAsync(string scenarioId, System.Func<Error, System.Threading.Tasks.Task<bool>> executeOnError, CancellationToken token = default(CancellationToken))
        {
            return await this.ProcessAPIRequest(GetScenarioUsingAPIAsync, executeOnError, scenarioId, OrganizationConnection.Instance.Configuration.Code, null, null, null, token);
        }

        private async Task<RemoteIWSAPIResponse<RemoteScenario>> GetScenarioUsingAPIAsync(string scenarioId, string orgCode, string arg3 = null, string arg4 = null, string arg5 = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await this.apiserver.GetScenarioUsingAPIAsync(scenarioId, orgCode);
        }

        /// <summary>
        /// Carries the scenario from PublishAsync to PublishUsingAPIAsync, since the delegate
        /// signature has no Scenario parameter. Every call to PublishAsync overwrites it.
        /// </summary>
        private Scenario scenarioToBePublished { get; set; }
        public async Task<RemoteIWSAPIResponse<AlertData>> PublishAsync(Scenario scenario, System.Func<Error, System.Threading.Tasks.Task<bool>> executeOnError, CancellationToken token = default(CancellationToken))
        {
            // Set before ProcessAPIRequest runs so that the value is already in place when the
            // private publish method reads it.
            scenarioToBePublished = scenario;
            return await this.ProcessAPIRequest(PublishUsingAPIAsync, executeOnError, OrganizationConnection.Instance.Configuration.Code, null, null, null, null, token); 
        }

        private async Task<RemoteIWSAPIResponse<AlertData>> PublishUsingAPIAsync(string orgCode, string arg2 = null, string arg3 = null, string arg4 = null, string arg5 = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Sends the stored scenario together with the organization code, and returns the
            // server's AlertData response.
            return await this.apiserver.PublishUsingAPIAsync(orgCode,this.scenarioToBePublished);
        }

        /// <summary>
        /// Gets a string-to-string dictionary for the current organization through
        /// GetSeverityListUsingAPIAsync.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<Dictionary<string, string>>> GetAlertSeverityDictionaryAsync(System.Func<Error, System.Threading.Tasks.Task<bool>> executeOnError, CancellationToken token = default(CancellationToken))
        {
            return await this.ProcessAPIRequest(GetSeverityListUsingAPIAsync, executeOnError, OrganizationConnection.Instance.Configuration.Code, null, null, null, null, token); 
        }

        private async Task<RemoteIWSAPIResponse<Dictionary<string, string>>> GetSeverityListUsingAPIAsync(string orgCode, string arg2 = null, string arg3 = null, string arg4 = null, string arg5 = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await this.apiserver.GetSeverityListUsingAPIAsync(orgCode);
        }

        /// <summary>
        /// Works like the severity request, but gets the type dictionary through
        /// GetTypeListUsingAPIAsync.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<Dictionary<string, string>>> GetAlertTypeDictionaryAsync(System.Func<Error, System.Threading.Tasks.Task<bool>> executeOnError, CancellationToken token = default(CancellationToken))
        {
            return await this.ProcessAPIRequest(GetTypeListUsingAPIAsync, executeOnError, OrganizationConnection.Instance.Configuration.Code, null, null, null, null, token); 
        }

        private async Task<RemoteIWSAPIResponse<Dictionary<string, string>>> GetTypeListUsingAPIAsync(string orgCode, string arg2 = null, string arg3 = null, string arg4 = null, string arg5 = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await this.apiserver.GetTypeListUsingAPIAsync(orgCode);
        }

        /// <summary>
        /// Returns the list of the Publishing templates
        /// </summary>
        public async Task<RemoteIWSAPIResponse<List<ScenarioSummary>>> GetPublishingTemplatesAsync(System.Func<Error, System.Threading.Tasks.Task<bool>> executeOnError, string arg1 = null, CancellationToken token = default(CancellationToken))
        {
            // Fills the slots the same way as GetMobileTemplatesAsync: org code first, then nulls
            // and the token.
            return await this.ProcessAPIRequest(GetPublishingTemplatesUsingAPIAsync, executeOnError, OrganizationConnection.Instance.Configuration.Code, null, null, null, null, token); ;
        }

        private async Task<RemoteIWSAPIResponse<List<ScenarioSummary>>> GetPublishingTemplatesUsingAPIAsync(string orgCode, string arg2 = null, string arg3 = null, string arg4 = null, string arg5 = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return null;
        }

        public Task<RemoteIWSAPIResponse<AlertData>> PublishAsync(string scenarioId, AlertTemplate alertTemplate, List<ResponseOption> responses, System.Func<Error, System.Threading.Tasks.Task<bool>> executeOnError, CancellationToken token = default(CancellationToken))
        {
            return null;
        }

        /// <summary>
        /// Unlike GetScenarioAsync, only the scenario id is passed. The org code slot stays null
        /// and the response is typed as Scenario rather than RemoteScenario.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<Scenario>> SimpleGetScenarioAsync(string scenarioId, System.Func<Error, System.Threading.Tasks.Task<bool>> executeOnError, CancellationToken token = default(CancellationToken))
        {
            return await this.ProcessAPIRequest(SimpleGetScenarioUsingAPIAsync, executeOnError, scenarioId, null, null, null, null, token);
        }

        private async Task<RemoteIWSAPIResponse<Scenario>> SimpleGetScenarioUsingAPIAsync(string scenarioId, string arg2 = null, string arg3 = null, string arg4 = null, string arg5 = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return null;
        }       
    }
}
