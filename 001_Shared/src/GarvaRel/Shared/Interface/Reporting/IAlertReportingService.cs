/*
 * Alert report queries: the delivery summary for one alert, per-user details for an alert and a
 * response filtered by a user-properties string, and the organization's devices. Each query takes
 * an error callback and an optional token, and its result is wrapped in RemoteIWSAPIResponse.
 */
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model.Common;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Model.Reporting;
using GarvaRel.Shared.Network.IWSAPI;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Interface.Reporting
{
    public interface IAlertReportingService
    {
        Task<RemoteIWSAPIResponse<DeliverySummary>> GetAlertReportSummaryAsync(string alertId, Func<Error, Task<bool>> executeOnError, CancellationToken token = default); 

        Task<RemoteIWSAPIResponse<AlertReportSummaryUsersDetails>> GetAlertReportSummaryUsersDetailsAsync(
            string alertUID, string responseId, string userProperties, Func<Error, Task<bool>> executeOnError, CancellationToken token = default);

        Task<RemoteIWSAPIResponse<List<Devices>>> GetOrgDevicesDetailAsync(Func<Error, Task<bool>> executeOnError, CancellationToken token = default);
    }
}
