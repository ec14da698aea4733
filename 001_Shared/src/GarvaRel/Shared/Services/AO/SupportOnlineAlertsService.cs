/*
 * Wraps IWSApiServer calls for an event's user status data. GetAOUsersSummaryAsync first reads the
 * event's status definitions from the local DAO; when none are stored, it fetches them from the
 * server and stores them. It then joins those definitions with the server's per-status user
 * counts. The other methods forward to the server, and the device call narrows its result to
 * enabled email and phone devices. Server failures come back as a RemoteIWSAPIResponse carrying
 * the error code rather than as exceptions from this code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.AO;
using GarvaRel.Shared.Network.IWSAPI;
using GarvaRel.Shared.Utils;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Services.AO
{
    public class APIUsersSummaryService : BaseAPIService
    {
        /// <summary>
        /// These fields hold the most recent server responses, and each call to
        /// GetAOUsersSummaryAsync overwrites them.
        /// </summary>
        private APIEventDetailsDTO eventDetailDto;
        private APIEventUsersSummaryDTO eventUsersSummartDto;
        private readonly IWSApiServer apiserver;
        public APIUsersSummaryService()
        {
            apiserver = new IWSApiServer(OrganizationConnection.Instance);
        }

        public async Task<RemoteIWSAPIResponse<APIEventSummaryModel>> GetAOUsersSummaryAsync(string eventOrgCode, string eventId,
            string arg3 = null, string arg4 = null, string arg5 = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var pkgdResponse = new RemoteIWSAPIResponse<APIEventSummaryModel>();
            var dao = DiContainer.Default.Resolve<IDao>();

            // The stored rows are keyed by org code, the connection's IWS id and event id, so
            // definitions stored under another IWS connection are not reused.
            var eventUserStatusDetails = await dao.FindAll<EventUserStatuses>(x => x.OrgCode == eventOrgCode && x.IWSID == OrganizationConnection.Instance.Configuration.IwsID && x.EventID == eventId);

            List<EventUserStatuses> eventStatuses = new List<EventUserStatuses>(eventUserStatusDetails).ToList();

            // Only an empty result triggers the event-details request. Once statuses are stored,
            // later calls use the stored list without asking the server.
            if (eventStatuses == null || eventStatuses.Count == 0)
            {
                var eventDetail = await apiserver.GetAPIEventDetailsAsync(eventOrgCode, eventId);

                if (eventDetail.IsResponseSuccess())
                {
                    eventDetailDto = eventDetail.Result;
                }
                else
                {
                    pkgdResponse.ErrorStatusCode = eventDetail.ErrorStatusCode;
                    // Returns with only ErrorStatusCode set; Result stays unset.
                    return pkgdResponse;
                }
                // Each server status becomes a row for this org, IWS id and event, with its Name
                // stored as StatusDescription plus its CommonName and SortOrder.
                foreach (UserStatus usr in eventDetailDto.UserStatusList)
                {
                    EventUserStatuses status = new EventUserStatuses();
                    status.IWSID = OrganizationConnection.Instance.Configuration.IwsID;
                    status.OrgCode = eventOrgCode;
                    status.EventID = eventId;
                    status.StatusDescription = usr.Name;
                    status.CommonName = usr.CommonName;
                    status.SortOrder = usr.SortOrder;
                    eventStatuses.Add(status);
                }
                await dao.InsertOrReplaceAll(eventStatuses);
            }

            var eventUsersSummary = await apiserver.GetAPIEventUsersSummaryAsync(eventOrgCode, eventId);

            if (eventUsersSummary.IsResponseSuccess())
            {
                eventUsersSummartDto = eventUsersSummary.Result;
            }
            else
            {
                pkgdResponse.ErrorStatusCode = eventUsersSummary.ErrorStatusCode;
                return pkgdResponse;
            }
            List<APIEventSummary> eventUsersSummaryList = new List<APIEventSummary>();
            // Inner join on CommonName, so a status without a count, or a count without a matching
            // status, is left out. For example, statuses A, B, C and counts A=3, C=5 yield two
            // rows: A with 3 and C with 5. A CommonName repeated on one side yields one row per
            // pair.
            eventUsersSummaryList = eventStatuses.Join(eventUsersSummartDto.UserStatusSummaryList,
                x => x.CommonName,  y => y.CommonName,
               (eus, us) => new APIEventSummary()
               {
                   StatusDescription = eus.StatusDescription,
                   CommonName = eus.CommonName,
                   UsersCount = us.UsersCount
               }).ToList();
           
            APIEventSummaryModel sm = new APIEventSummaryModel();
            sm.eventSummaryList = eventUsersSummaryList;
            // The total comes from AffectedUsers, not from summing the joined counts.
            sm.UsersCount = eventUsersSummartDto.AffectedUsers;

            pkgdResponse.Result = sm;
            pkgdResponse.ErrorStatusCode = ErrorManagement.Error.IWSAPIResponseSuccess;
            return pkgdResponse;

        }


        public async Task<RemoteIWSAPIResponse<APIUserListModel>> GetAOUserListAsync(string eventOrgCode, string eventId, string selectedCommonName,
            string page, string arg5 = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // page is parsed with Convert.ToInt32, so null becomes 0 and non-numeric text throws
            // FormatException.
            return await apiserver.GetAPIEventUserListAsync(eventOrgCode, eventId, selectedCommonName, Convert.ToInt32(page), cancellationToken);
        }

        public async Task<RemoteIWSAPIResponse<UserHistoryDetails>> GetAOAPIUserDetailAsync(string eventOrgCode, string eventId, string loginId,
            string propParameters, string arg5 = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await apiserver.GetAOAPIUserDetailAsync(eventOrgCode, eventId, loginId, propParameters);
        }

        public async Task<RemoteIWSAPIResponse<List<GarvaRel.Shared.Model.Common.Devices>>> GetAOAPIOrgDevicesDetailAsync(string eventOrgCode,
            string arg2 = null, string arg3 = null, string arg4 = null, string arg5 = null, CancellationToken cancellationToken = default(CancellationToken))
        {

            var deviceList = await apiserver.GetAPIOrgDevicesDetailAsync(eventOrgCode);

            if (deviceList.IsResponseSuccess())
            {
                // Keeps enabled devices whose group CommonName is Email in any letter case, then
                // appends enabled Phone devices. Email devices therefore come first, and each
                // group keeps server order. Status must equal Enabled exactly, and devices in
                // other groups are dropped.
                List<GarvaRel.Shared.Model.Common.Devices> tempDevices = new List<GarvaRel.Shared.Model.Common.Devices>(deviceList.Result).Where(p => p.Status.Equals("Enabled") && p.deviceGroup.CommonName.ToUpper().Equals("Email".ToUpper())).ToList();
                tempDevices.AddRange(new List<GarvaRel.Shared.Model.Common.Devices>(deviceList.Result).Where(p => p.Status.Equals("Enabled") && p.deviceGroup.CommonName.ToUpper().Equals("Phone".ToUpper())).ToList());
                // Replaces the server list only on success; a failed response is returned
                // unchanged.
                deviceList.Result = tempDevices;
            }
            return deviceList;
        }

        public async Task<RemoteIWSAPIResponse<List<APIUpdateStatusModel>>> UpdateUserStatus(string eventOrgCode, string
            eventId, string loginId, string statusCommonName, string comments, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await apiserver.UpdateAPIEventUserStatus(eventOrgCode, eventId, loginId, statusCommonName, comments);
        }
    }
}
