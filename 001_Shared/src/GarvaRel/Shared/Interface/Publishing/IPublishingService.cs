/*
 * Async calls for publishing alerts: an access token by organization code, template, distribution
 * list and device lists, scenario loading, severity and type dictionaries, and publishing itself.
 * Every method except the token call takes an executeOnError callback that receives an Error and
 * returns Task<bool>, accepts an optional cancellation token, and wraps its data in
 * RemoteIWSAPIResponse.
 */
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Network.DataTransfer.Iws;
using GarvaRel.Shared.Network.IWSAPI;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Interface.Publishing
{
    public interface IPublishingService
    {
        /// <summary>
        /// Unlike the other methods, this takes no error callback or token and returns the token as
        /// a plain string.
        /// </summary>
        Task<string> GetPublishAccessTokenAsync(string orgCode);

        /// <summary>
        /// arg1 is optional and defaults to null, and GetMobileTemplatesAsync uses the same shape.
        /// </summary>
        Task<RemoteIWSAPIResponse<List<ScenarioSummary>>> GetPublishingTemplatesAsync(
            Func<Error, Task<bool>> executeOnError, string arg1 = null, CancellationToken token = default);

        Task<RemoteIWSAPIResponse<List<ScenarioSummary>>> GetMobileTemplatesAsync(
            Func<Error, Task<bool>> executeOnError, string arg1 = null, CancellationToken token = default);

        Task<RemoteIWSAPIResponse<List<Target>>> GetDistributionListsAsync(Func<Error, Task<bool>> executeOnError, CancellationToken token = default);

        Task<RemoteIWSAPIResponse<List<RemoteHierarchyNode>>> GetDistributionListsHierarchy(Func<Error, Task<bool>> executeOnError, CancellationToken token = default);

        Task<RemoteIWSAPIResponse<List<TargetDevice>>> GetDevices(Func<Error, Task<bool>> executeOnError, CancellationToken token = default);

        Task<RemoteIWSAPIResponse<RemoteScenario>> GetScenarioAsync(string scenarioId, Func<Error, Task<bool>> executeOnError, CancellationToken token = default);

        /// <summary>
        /// Returns a Model.Iws.Scenario, not the RemoteScenario that GetScenarioAsync returns.
        /// </summary>
        Task<RemoteIWSAPIResponse<Model.Iws.Scenario>> SimpleGetScenarioAsync(string scenarioId, Func<Error, Task<bool>> executeOnError, CancellationToken token = default);

        Task<RemoteIWSAPIResponse<AlertData>> PublishAsync(Model.Iws.Scenario scenario, Func<Error, Task<bool>> executeOnError, CancellationToken token = default);

        /// <summary>
        /// Publishes from a scenario id with a separate template and response options, where the
        /// overload above takes a whole scenario.
        /// </summary>
        Task<RemoteIWSAPIResponse<AlertData>> PublishAsync(string scenarioId, AlertTemplate alertTemplate,
                List<ResponseOption> responses, Func<Error, Task<bool>> executeOnError, CancellationToken token = default);

        Task<RemoteIWSAPIResponse<Dictionary<string, string>>> GetAlertSeverityDictionaryAsync(Func<Error, Task<bool>> executeOnError, CancellationToken token = default);

        Task<RemoteIWSAPIResponse<Dictionary<string, string>>> GetAlertTypeDictionaryAsync(Func<Error, Task<bool>> executeOnError, CancellationToken token = default);
    }
}
