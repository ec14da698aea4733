/*
 * Fetches alert-publishing data from a remote server and publishes alerts: scenario lists, mobile
 * scenario lists, distribution lists, the list hierarchy, devices, single scenarios and publish
 * requests. Each public method passes a private worker, the caller's error callback, one string
 * argument and a cancellation token to ProcessRequestForPublishSDK. Each worker posts a typed
 * request payload through server.PostAsync with the session validation, maps the reply into a
 * RemoteIWSAPIResponse, and records failures as an error code instead of throwing. Publishing
 * workers read their inputs from instance fields that the PublishAsync overloads set just before
 * starting the request. Severity and type dictionaries are built locally, with no server call.
 */
namespace GarvaRel.Shared.Network.Iws
{
    using GarvaRel.Shared.ErrorManagement;
    using GarvaRel.Shared.Interface;
    using GarvaRel.Shared.Interface.Publishing;
    using GarvaRel.Shared.Model;
    using GarvaRel.Shared.Model.Iws;
    using GarvaRel.Shared.Network.DataTransfer.Iws;
    using GarvaRel.Shared.Network.IWSAPI;
    using GarvaRel.Shared.Services;
    using GarvaRel.Shared.Services.AuthService;
    using GarvaRel.Shared.Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ResponseOption = GarvaRel.Shared.Network.DataTransfer.Iws.ResponseOption;

    /// <summary>
    /// Iws service facade
    /// </summary>
    /// <seealso cref="GarvaRel.Shared.Interface.Publishing.IPublishingService" />
    /// <seealso cref="GarvaRel.Shared.Services.BaseAPIService" />
    public class PublishingSDKService : BaseAPIService, IPublishingService
    {
        /// <summary>
        /// Each instance creates its own authentication service, used only to fetch access tokens
        /// by organisation code.
        /// </summary>
        private readonly UserAuthenticationService userAuthenticationService = new UserAuthenticationService();
        private readonly IwsServer server;

        /// <summary>
        /// Holds the input for publishing a whole scenario. PublishAsync(Scenario, ...) sets it,
        /// and PublishUsingSDKAsync reads it. It keeps its value after the call until the next
        /// publish replaces it.
        /// </summary>
        private Scenario scenario { get; set; }
        /// <summary>
        /// Holds the template for publishing by scenario id. It is set together with responses by
        /// the five-argument PublishAsync overload and read by PublishSDKAsync.
        /// </summary>
        private AlertTemplate alertTemplet { get; set; }
        private List<ResponseOption> responses { get; set; }

        /// <summary>
        /// Stores the server used for every remote call and builds the Validation from the session
        /// id and the accessToken flag. That Validation object goes with each PostAsync request.
        /// </summary>
        public PublishingSDKService(IwsServer server, string sessionId, bool accessToken =false)
        {
            Logger.Info("Alert Publishing flow initiated through SDK.");
            this.server = server;
            this.validation = new Validation(sessionId, accessToken);
        }

        /// <summary>
        /// Does not assign server or validation. Methods that post to the server need the other
        /// constructor, while the token and dictionary methods do not touch the server.
        /// </summary>
        public PublishingSDKService()
        {
        }

        /// <summary>
        /// Passes the organisation code to the authentication service and returns its token. The
        /// server and session are not involved.
        /// </summary>
        public async Task<string> GetPublishAccessTokenAsync(string orgCode)
        {
            return await this.userAuthenticationService.GetAccessTokenAsync(orgCode);
        }

        /// <summary>
        /// Requests scenarios with an empty filter. Any GarvaRelException becomes its own Error,
        /// and any other exception becomes UnknownGeneric. In both cases the message is logged and
        /// Result stays unset.
        /// </summary>
        private async Task<RemoteIWSAPIResponse<List<ScenarioSummary>>> GetPublishingTemplatesUsingSDKAsync(string callingNameSpace = null, CancellationToken token = default)
        {
            var pkgdResponse = new RemoteIWSAPIResponse<List<ScenarioSummary>>();
            var payload = new ScenariosRequestPayload(new ScenariosFilter());
            try
            {
                // Passes the list-fetch error code to PostAsync with the request. A
                // GarvaRelException thrown inside the call lands in the first catch below.
                var responsePayload = await this.server.PostAsync<ScenariosRequestPayload, ScenariosResponsePayload>(payload, this.validation, Error.PublishingGenericScenarioListFetch, token);

                // convert the payload into UI Models
                var uiModel = responsePayload.Scenarios.Select(SimpleScenarioMapper.MapScenarioSummary);
                // ToList forces the lazy Select to run inside the try, so an exception while
                // mapping a scenario is caught and turned into an error code rather than escaping
                // later.
                pkgdResponse.Result = uiModel.ToList();
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException ex)
            {
                pkgdResponse.ErrorStatusCode = ex.Error;
                Logger.Error(ex.Message);
            }
            catch (Exception e)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(e.Message);
            }

            return pkgdResponse;
        }

        /// <summary>
        /// Works like the publishing-template fetch, but sends the mobile request payload and
        /// filter. It reads the reply as the same scenario response type and uses the same error
        /// code.
        /// </summary>
        private async Task<RemoteIWSAPIResponse<List<ScenarioSummary>>> GetMobileTemplatesUsingSDKAsync(string callingNameSpace = null, CancellationToken token = default)
        {
            var pkgdResponse = new RemoteIWSAPIResponse<List<ScenarioSummary>>();
            var payload = new MobileScenariosRequestPayload(new MobileScenariosFilter());
            try
            {
                var responsePayload = await this.server.PostAsync<MobileScenariosRequestPayload, ScenariosResponsePayload>(payload, this.validation, Error.PublishingGenericScenarioListFetch, token);

                // convert the payload into UI Models
                var uiModel = responsePayload.Scenarios.Select(SimpleScenarioMapper.MapScenarioSummary);
                pkgdResponse.Result = uiModel.ToList();
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException ex)
            {
                pkgdResponse.ErrorStatusCode = ex.Error;
                Logger.Error(ex.Message);
            }
            catch (Exception e)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(e.Message);
            }

            return pkgdResponse;
        }

        /// <summary>
        /// Maps each remote distribution list to a Target. A reply with no lists gives an empty
        /// Result that still counts as success.
        /// </summary>
        private async Task<RemoteIWSAPIResponse<List<Target>>> GetDistributionListsUsingSDKAsync(string callingNameSpace = null, CancellationToken token = default)
        {
            var pkgdResponse = new RemoteIWSAPIResponse<List<Target>>();
            var payload = new GetDistributionListsPayload();
            try
            {
                var responsePayload = await this.server.PostAsync<GetDistributionListsPayload, GetDistributionListsResponsePayload>(payload, this.validation, Error.PublishingUnknownError, token);

                // convert the payload into UI Models
                var uiModel = responsePayload.DistributionLists.Lists.Select((remoteList) =>
                {
                    // Copies the id, name, common name and type one to one from the remote list.
                    return new Target(
                        uid: remoteList.Id,
                        name: remoteList.Name,
                        commonName: remoteList.CommonName,
                        targetType: remoteList.Type);
                });
                // The list is built here, inside the try, so a fault in the mapping lambda above
                // is reported through ErrorStatusCode.
                pkgdResponse.Result = uiModel.ToList();
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException ex)
            {
                pkgdResponse.ErrorStatusCode = ex.Error;
                Logger.Error(ex.Message);
            }
            catch (Exception e)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(e.Message);
            }

            return pkgdResponse;
        }

        /// <summary>
        /// Returns the remote hierarchy nodes as received, with no mapping into UI models.
        /// </summary>
        private async Task<RemoteIWSAPIResponse<List<RemoteHierarchyNode>>> GetDistributionListsHierarchyUsingSDKAsync(string callingNameSpace = null, CancellationToken token = default)
        {
            var pkgdResponse = new RemoteIWSAPIResponse<List<RemoteHierarchyNode>>();
            try
            {
                var payload = new HierarchyRequestPayload();
                var responsePayload = await this.server.PostAsync<HierarchyRequestPayload, HierarchyResponsePayload>(payload, this.validation, Error.PublishingUnknownError, token);
                var uiModel = responsePayload.Hierarchy.ToList();
                pkgdResponse.Result = uiModel;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException ex)
            {
                pkgdResponse.ErrorStatusCode = ex.Error;
                Logger.Error(ex.Message);
            }
            catch (Exception e)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(e.Message);
            }

            return pkgdResponse;
        }

        /// <summary>
        /// Returns the device entries from the reply as received, with no mapping step.
        /// </summary>
        private async Task<RemoteIWSAPIResponse<List<TargetDevice>>> GetDevicesUsingSDKAsync(string callingNameSpace = null, CancellationToken token = default)
        {
            var pkgdResponse = new RemoteIWSAPIResponse<List<TargetDevice>>();
            try
            {
                var payload = new TargetDevicesRequestPayload();
                var responsePayload = await this.server.PostAsync<TargetDevicesRequestPayload, TargetDevicesResponsePayload>(payload, this.validation, Error.PublishingUnknownError, token);
                var uiModel = responsePayload.Devices.ToList();
                pkgdResponse.Result = uiModel;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException ex)
            {
                pkgdResponse.ErrorStatusCode = ex.Error;
                Logger.Error(ex.Message);
            }
            catch (Exception e)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(e.Message);
            }

            return pkgdResponse;
        }

        /// <summary>
        /// Returns the raw remote scenario. It is success only when the scenario carries an alert
        /// template; otherwise the code is UnknownGeneric.
        /// </summary>
        private async Task<RemoteIWSAPIResponse<RemoteScenario>> GetScenarioUsingSDKAsync(string scenarioId, CancellationToken token = default)
        {
            var pkgdResponse = new RemoteIWSAPIResponse<RemoteScenario>();
            try
            {
                var payload = new ScenarioRequestPayload(scenarioId);
                var responsePayload = await this.server.PostAsync<ScenarioRequestPayload, ScenarioResponsePayload>(payload, this.validation, Error.PublishingGenericScenarioFetch, token);
                // Result is assigned before the template check, so a caller can get a populated
                // Result alongside a failure code.
                pkgdResponse.Result = responsePayload.ScenarioResponse;

                // keep in mind this is an interim state that still needs to be mapped into UI Scenario
                if (pkgdResponse.Result.AlertTemplate != null)
                {
                    pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
                }
                else
                {
                    pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                }
            }
            catch (GarvaRelException ex)
            {
                pkgdResponse.ErrorStatusCode = ex.Error;
                Logger.Error(ex.Message);
            }
            catch (Exception e)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(e.Message);
            }

            return pkgdResponse;
        }

        /// <summary>
        /// Fetches the same scenario as GetScenarioUsingSDKAsync, but maps it through
        /// SimpleScenarioMapper into a UI Scenario before checking for an alert template.
        /// </summary>
        private async Task<RemoteIWSAPIResponse<Scenario>> SimpleGetScenarioUsingSDKAsync(string scenarioId, CancellationToken token = default)
        {
            var pkgdResponse = new RemoteIWSAPIResponse<Scenario>();
            try
            {
                var payload = new ScenarioRequestPayload(scenarioId);
                var responsePayload = await this.server.PostAsync<ScenarioRequestPayload, ScenarioResponsePayload>(payload, this.validation, Error.PublishingGenericScenarioFetch, token);

                // convert the payload into UI Models
                var uiModel = new SimpleScenarioMapper(responsePayload.ScenarioResponse).GetScenario();
                pkgdResponse.Result = uiModel;
                // A mapped scenario without an alert template is still returned in Result, but
                // flagged UnknownGeneric.
                if (pkgdResponse.Result.AlertTemplate != null)
                {
                    pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
                }
                else
                {
                    pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                }
            }
            catch (GarvaRelException ex)
            {
                pkgdResponse.ErrorStatusCode = ex.Error;
                Logger.Error(ex.Message);
            }
            catch (Exception e)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(e.Message);
            }

            return pkgdResponse;
        }

        /// <summary>
        /// Publishes the scenario held in the scenario field, which PublishAsync(Scenario, ...)
        /// must set first. The data argument only fills the delegate signature and is not read.
        /// </summary>
        private async Task<RemoteIWSAPIResponse<AlertData>> PublishUsingSDKAsync(string data = null, CancellationToken token = default)
        {
            var pkgdResponse = new RemoteIWSAPIResponse<AlertData>();

            try
            {
                // Titles shorter than 3 characters are rejected before any request. For example,
                // "Hi" (2) gives PublishingShortTitle, while "Fire" (4) goes on. A null scenario,
                // template or title throws here and ends as UnknownGeneric.
                var title = this.scenario.AlertTemplate.Title.Length;
                if(title < 3)
                {
                    // Thrown inside the try, so the catch below turns it into ErrorStatusCode =
                    // PublishingShortTitle, and the method still returns normally.
                    throw new GarvaRelException(Error.PublishingShortTitle);
                }
                // ContextMapper builds the publish payload from the full scenario, unlike
                // PublishSDKAsync, which builds it directly from a template and responses.
                var contextMapper = new ContextMapper(this.scenario);
                var payload = contextMapper.GetPublishRequestPayLoad();
                
                var responsePayload = await this.server.PostAsync<PublishRequestPayLoad, PublishResponsePayload>(payload, this.validation, Error.PublishingGenericScenarioPublish, token);
                pkgdResponse.Result = new AlertData()
                {
                    Id = responsePayload.Alert.Id,
                    Auid = responsePayload.Alert.Auid
                };
                // Success depends only on the reply carrying an Auid. A reply with an Id but a
                // null Auid is reported as UnknownGeneric, with both values kept in Result.
                if (pkgdResponse.Result.Auid != null)
                {
                    pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
                }
                else
                {
                    pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                }
            }
            catch (GarvaRelException ex)
            {
                pkgdResponse.ErrorStatusCode = ex.Error;
                Logger.Error(ex.Message);
            }
            catch (Exception e)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(e.Message);
            }

            return pkgdResponse;
        }

        /// <summary>
        /// Publishes by scenario id, using the alertTemplet and responses fields that the
        /// five-argument PublishAsync sets just before this runs.
        /// </summary>
        private async Task<RemoteIWSAPIResponse<AlertData>> PublishSDKAsync(string scenarioId, CancellationToken token = default)
        {
            var pkgdResponse = new RemoteIWSAPIResponse<AlertData>();

            try
            {
                // Applies the same minimum title length of 3 as the scenario-based publish. A null
                // template or title throws and is reported as UnknownGeneric.
                if (this.alertTemplet.Title.Length < 3)
                {
                    throw new GarvaRelException(Error.PublishingShortTitle);
                }
                // The payload is built from the scenario id plus the stored template and
                // responses.
                var payload = new PublishRequestPayLoad(scenarioId, this.alertTemplet, this.responses);
                var responsePayload = await this.server.PostAsync<PublishRequestPayLoad, PublishResponsePayload>(payload, this.validation, Error.PublishingGenericScenarioPublish, token);
                pkgdResponse.Result = new AlertData()
                {
                    Id = responsePayload.Alert.Id,
                    Auid = responsePayload.Alert.Auid
                };
                // As in the scenario-based publish, success is decided by whether an Auid is
                // present.
                if (pkgdResponse.Result.Auid != null)
                {
                    pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
                }
                else
                {
                    pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                }
            }
            catch (GarvaRelException ex)
            {
                pkgdResponse.ErrorStatusCode = ex.Error;
                Logger.Error(ex.Message);
            }
            catch (Exception e)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(e.Message);
            }

            return pkgdResponse;
        }
        #region Parameterized Methods
        /// <summary>
        /// Passes the caller's namespace string through as the delegate argument.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<List<ScenarioSummary>>> GetPublishingTemplatesAsync(Func<Error, Task<bool>> executeOnError, string callingNameSpace, CancellationToken token)
        {
            var listSummary= await this.ProcessRequestForPublishSDK(this.GetPublishingTemplatesUsingSDKAsync, executeOnError, callingNameSpace, token);
            return listSummary;
        }

        public async Task<RemoteIWSAPIResponse<List<ScenarioSummary>>> GetMobileTemplatesAsync(Func<Error, Task<bool>> executeOnError, string callingNameSpace, CancellationToken token)
        {
            var listSummary = await this.ProcessRequestForPublishSDK(this.GetMobileTemplatesUsingSDKAsync, executeOnError, callingNameSpace, token);
            return listSummary;
        }

        /// <summary>
        /// Distribution lists, hierarchy and devices need no extra argument, so null fills the
        /// string slot.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<List<Target>>> GetDistributionListsAsync(Func<Error, Task<bool>> executeOnError, CancellationToken token)
        {
            var listSummary = await this.ProcessRequestForPublishSDK(this.GetDistributionListsUsingSDKAsync, executeOnError, null, token);
            return listSummary;
        }

        public async Task<RemoteIWSAPIResponse<List<RemoteHierarchyNode>>> GetDistributionListsHierarchy(Func<Error, Task<bool>> executeOnError, CancellationToken token)
        {
            var listSummary = await this.ProcessRequestForPublishSDK(this.GetDistributionListsHierarchyUsingSDKAsync, executeOnError, null, token);
            return listSummary;
        }

        public async Task<RemoteIWSAPIResponse<List<TargetDevice>>> GetDevices(Func<Error, Task<bool>> executeOnError, CancellationToken token)
        {
            var listSummary = await this.ProcessRequestForPublishSDK(this.GetDevicesUsingSDKAsync, executeOnError, null, token);
            return listSummary;
        }


        /// <summary>
        /// Here the string slot carries the scenario id, which reaches GetScenarioUsingSDKAsync.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<RemoteScenario>> GetScenarioAsync(string scenarioId, Func<Error, Task<bool>> executeOnError, CancellationToken token)
        {
            var scenario = await this.ProcessRequestForPublishSDK(this.GetScenarioUsingSDKAsync, executeOnError, scenarioId, token);
            return scenario;
        }

        public async Task<RemoteIWSAPIResponse<Scenario>> SimpleGetScenarioAsync(string scenarioId, Func<Error, Task<bool>> executeOnError, CancellationToken token)
        {
            var scenario = await this.ProcessRequestForPublishSDK(this.SimpleGetScenarioUsingSDKAsync, executeOnError, scenarioId, token);
            return scenario;
        }

        /// <summary>
        /// The scenario must be stored before the request starts, because the worker reads it from
        /// the field rather than from an argument.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<AlertData>> PublishAsync(Scenario scenario, Func<Error, Task<bool>> executeOnError, CancellationToken token)
        {
            this.scenario = scenario;
            var status = await this.ProcessRequestForPublishSDK(this.PublishUsingSDKAsync, executeOnError, null, token);
            return status;
        }

        /// <summary>
        /// Stores the template and responses first, because PublishSDKAsync reads them from fields;
        /// only the scenario id travels as the delegate argument.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<AlertData>> PublishAsync(string scenarioId, AlertTemplate alertTemplate, List<ResponseOption> responses, Func<Error, Task<bool>> executeOnError, CancellationToken token)
        {
            this.alertTemplet = alertTemplate;
            this.responses = responses;
            var status = await this.ProcessRequestForPublishSDK(this.PublishSDKAsync, executeOnError, scenarioId, token);
            return status;
        }

        /// <summary>
        /// Completes synchronously with the local severity list and always reports success. The
        /// error callback and token are not used.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<Dictionary<string, string>>> GetAlertSeverityDictionaryAsync(Func<Error, Task<bool>> executeOnError, CancellationToken token = default)
        {
            return new RemoteIWSAPIResponse<Dictionary<string, string>>()
            {
                Result = EventUtils.GetListOfSeverity(),
                ErrorStatusCode = Error.IWSAPIResponseSuccess
            };
        }

        /// <summary>
        /// Returns the local alert-type list immediately, marked as success, with no server call
        /// and no use of the callback or token.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<Dictionary<string, string>>> GetAlertTypeDictionaryAsync(Func<Error, Task<bool>> executeOnError, CancellationToken token = default)
        {
            return new RemoteIWSAPIResponse<Dictionary<string, string>>()
            {
                Result = EventUtils.GetListOfType(),
                ErrorStatusCode = Error.IWSAPIResponseSuccess
            };
        }

    }
    #endregion Parameterized Methods
}
