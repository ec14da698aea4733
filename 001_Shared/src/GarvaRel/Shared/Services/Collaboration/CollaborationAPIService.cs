/*
 * Fetches collaboration identifiers and system settings from the remote API server and keeps one
 * local database record of them per organization code, server id and signed-in user. The three
 * Get…Async calls only log and forward to the server, and SaveCollaborationUserAttributeInDBAsync
 * copies a CollaborationDTO built from their responses into the record. Lookups match the
 * lowercased org code plus the IwsID and UserId read from OrganizationConnection.Instance at call
 * time, so that connection's configuration and user must be set before any call. The Is…Available
 * and Get…FromDB methods read single fields of that record, and OnOrganizationDisconnected blanks
 * it and resets the auto-enrollment flag.
 */
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Collaboration;
using GarvaRel.Shared.Network.IWSAPI;
using GarvaRel.Shared.Utils;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Services.Collaboration
{
    /// <summary>
    /// CollaborationAPIService Class - Implements collaboration service methods.
    /// </summary>
    public class CollaborationAPIService: BaseAPIService
    {
        /// <summary>
        /// Server client created once per service instance and reused by the three remote calls
        /// below.
        /// </summary>
        private IWSApiServer apiserver;
        public CollaborationAPIService()
        {
            // Tied to whatever connection singleton exists when this service is constructed.
            apiserver = new IWSApiServer(OrganizationConnection.Instance);
        }

        /// <summary>
        /// Gets CollabSCSUserId as an asynchronous operation.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async Task<RemoteIWSAPIResponse<APIScsUserId>> GetCollabScsUserIdAsync(string orgCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            Logger.Verbose("Collaboration Service -> Get SCS user id");
            // The response is returned untouched; nothing is written to the database here, so the
            // caller decides whether and how to persist it.
            return await apiserver.GetAPISCSUserIdAsync(orgCode);
        }

        /// <summary>
        /// Gets CollabKMSKeyId as an asynchronous operation.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async Task<RemoteIWSAPIResponse<APIKMSKeyId>> GetCollabKmsKeyIdAsync(string orgCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            Logger.Verbose("Collaboration Service -> Get KMS Key");
            return await apiserver.GetAPIKMSKeyIdAsync(orgCode);
        }
        /// <summary>
        /// Gets System Config as an asynchronous operation.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async Task<RemoteIWSAPIResponse<APISystemConfigs>> GetCollabSystemConfigAsync(string orgCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            Logger.Verbose("Collaboration Service -> Get System Config");
            return await apiserver.GetAPISystemConfigsAsync(orgCode);
        }

        /// <summary>
        /// Overload for the user id response: loads the record for orgCode or starts an empty one,
        /// then overwrites only ScsUserID and HasCollaborationManagerRole and keeps every other
        /// field as loaded.
        /// </summary>
        private async Task SaveRollingCollabUserAttribute(string orgCode, APIScsUserId scsUseridData)
        {
            var collaborationUserAttribute = await GetCollaborationUserAttributeFromDBAsync(orgCode);

            if (collaborationUserAttribute == null)
                collaborationUserAttribute = new CollaborationUserAttribute();

            collaborationUserAttribute.ScsUserID = scsUseridData.ScsUserId;
            collaborationUserAttribute.HasCollaborationManagerRole = scsUseridData.HasCollaborationManagerRole;
            await DiContainer.Default.Resolve<IDao>().InsertOrReplace(collaborationUserAttribute);
        }
        /// <summary>
        /// Overload for the key response: only KmsKey is overwritten. On a freshly created record
        /// the key fields (OrgCode, IWSID, UserID) stay unset.
        /// </summary>
        private async Task SaveRollingCollabUserAttribute(string orgCode, APIKMSKeyId apiKmsKeyIdData)
        {
            var collaborationUserAttribute = await GetCollaborationUserAttributeFromDBAsync(orgCode);
            if (collaborationUserAttribute == null)
                collaborationUserAttribute = new CollaborationUserAttribute();

            collaborationUserAttribute.KmsKey = apiKmsKeyIdData.ScsKmsKey;

            await DiContainer.Default.Resolve<IDao>().InsertOrReplace(collaborationUserAttribute);
        }

        /// <summary>
        /// Overload for the system config response: overwrites DomainID, EndedCollaborationShowDays
        /// and IsSCSProduction; SCSDiscoveryURL is not copied here.
        /// </summary>
        private async Task SaveRollingCollabUserAttribute(string orgCode, APISystemConfigs apiSystemConfigData)
        {
            var collaborationUserAttribute = await GetCollaborationUserAttributeFromDBAsync(orgCode);
            if (collaborationUserAttribute == null)
                collaborationUserAttribute = new CollaborationUserAttribute();
            
            collaborationUserAttribute.DomainID = apiSystemConfigData.DomainID;
            collaborationUserAttribute.EndedCollaborationShowDays = apiSystemConfigData.EndedCollaborationShowDays;
            collaborationUserAttribute.IsSCSProduction = apiSystemConfigData.isSCSProduction;
            await DiContainer.Default.Resolve<IDao>().InsertOrReplace(collaborationUserAttribute);
        }

        /// <summary>
        /// Writes all fields of the DTO into the record and returns the row as reloaded by
        /// GetCollaborationUserAttributeFromDBAsync. A null orgCode, a null sub-object in the DTO
        /// or a failing DAO call lands in the catch block, so callers receive null for any failure.
        /// </summary>
        public async Task<CollaborationUserAttribute> SaveCollaborationUserAttributeInDBAsync(string orgCode, CollaborationDTO collaborationDTO)
        {
            bool firstTimeRecordCreation = false;
            Logger.Verbose("Collaboration Service -> Saving Collaboration API Data");
            try
            {
                var dao = DiContainer.Default.Resolve<IDao>();
                var collaborationUserAttribute = await GetCollaborationUserAttributeFromDBAsync(orgCode);

                // No matching row means this is the first save, so the flag later picks Insert
                // instead of Update.
                if (collaborationUserAttribute == null)
                {
                    collaborationUserAttribute = new CollaborationUserAttribute();
                    firstTimeRecordCreation = true;
                }
                // The three key fields are set from the current connection so that the reload at
                // the end matches the same row with the same filter.
                collaborationUserAttribute.IWSID = OrganizationConnection.Instance.Configuration.IwsID;
                // Stored lowercased because every lookup compares against orgCode.ToLower(); for
                // example "ABC" and "abc" both resolve to the row stored as "abc".
                collaborationUserAttribute.OrgCode = orgCode.ToLower();
                collaborationUserAttribute.UserID = OrganizationConnection.Instance.User.UserId;
                // ProviderID is always written as an empty string, here and in
                // UpdateAutoEnrollmentStatusInDBAsync.
                collaborationUserAttribute.ProviderID = "";
                collaborationUserAttribute.ScsUserID = collaborationDTO.CollabSCSUserIdData.ScsUserId;
                collaborationUserAttribute.KmsKey = collaborationDTO.CollabKMSKeyIdData.ScsKmsKey;
                // The manager-role flag is read from the key response in this method, while the
                // user id overload reads it from the user id response.
                collaborationUserAttribute.HasCollaborationManagerRole = collaborationDTO.CollabKMSKeyIdData.HasCollaborationManagerRole;
                collaborationUserAttribute.DomainID = collaborationDTO.CollabSystemConfigData.DomainID;
                collaborationUserAttribute.EndedCollaborationShowDays = collaborationDTO.CollabSystemConfigData.EndedCollaborationShowDays;
                collaborationUserAttribute.IsSCSProduction = collaborationDTO.CollabSystemConfigData.isSCSProduction;
                collaborationUserAttribute.SCSDiscoveryURL = collaborationDTO.CollabSystemConfigData.scsDiscoveryUrl;
                if(firstTimeRecordCreation)
                {
                    await dao.Insert(collaborationUserAttribute);
                }
                else
                {
                    await dao.Update(collaborationUserAttribute);
                }
                
                // Reading back instead of returning the local object gives the caller the row
                // exactly as the DAO finds it with the standard filter.
                return await GetCollaborationUserAttributeFromDBAsync(orgCode);

            }
            catch (System.Exception ex)
            {
                // Only the message is logged, and the exception is not rethrown.
                Logger.Error("SaveCollaborationUserAttributeInDBAsync Failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the single record whose lowercased org code, IwsID and UserId match the current
        /// connection, or null when none matches. Calling ToLower on a null orgCode throws before
        /// the query runs.
        /// </summary>
        public async Task<CollaborationUserAttribute> GetCollaborationUserAttributeFromDBAsync(string orgCode)
        {
            Logger.Verbose("Collaboration Service -> Get Collaboration User Attribute from DB");
            var collaborationUserAttribute = await DiContainer.Default.Resolve<IDao>().Find<CollaborationUserAttribute>(x =>
              x.OrgCode == orgCode.ToLower() && x.IWSID == OrganizationConnection.Instance.Configuration.IwsID && x.UserID == OrganizationConnection.Instance.User.UserId);
            if (collaborationUserAttribute != null)
                return collaborationUserAttribute;
            else
                return null;
        }

        /// <summary>
        /// Targets the currently connected organization through Configuration.Code rather than a
        /// parameter. When no row exists yet, nothing is created and the endpoint id is not stored.
        /// </summary>
        internal async Task UpdateEndPointIdForCollabUserAsync(string endPointId)
        {
            var dao = DiContainer.Default.Resolve<IDao>();
            var collaborationUserAttribute = await dao.Find<CollaborationUserAttribute>(x =>
                x.OrgCode == OrganizationConnection.Instance.Configuration.Code.ToLower() && x.IWSID == OrganizationConnection.Instance.Configuration.IwsID && x.UserID == OrganizationConnection.Instance.User.UserId);
            if (collaborationUserAttribute != null)
            {
                collaborationUserAttribute.EndPointID = endPointId;
                await dao.Update(collaborationUserAttribute);
            }
        }

        /// <summary>
        /// Same lookup as the endpoint update; RegID is saved only into an existing row.
        /// </summary>
        internal async Task UpdateRegIdForCollabUserAsync(string regID)
        {
            var dao = DiContainer.Default.Resolve<IDao>();
            var collaborationUserAttribute = await dao.Find<CollaborationUserAttribute>(x =>
                x.OrgCode == OrganizationConnection.Instance.Configuration.Code.ToLower() && x.IWSID == OrganizationConnection.Instance.Configuration.IwsID && x.UserID == OrganizationConnection.Instance.User.UserId);
            if (collaborationUserAttribute != null)
            {
                collaborationUserAttribute.RegID = regID;
                await dao.Update(collaborationUserAttribute);
            }
        }

        /// <summary>
        /// True only when a row exists and KmsKey is non-empty; after
        /// DeleteCollaborationDetailFromDBAsync sets it to "", this returns false.
        /// </summary>
        public async Task<bool> IsKmsKeyAvailableInDBAsync(string orgCode)
        {
            var kmskey = await DiContainer.Default.Resolve<IDao>().Find<CollaborationUserAttribute>(x =>
              x.OrgCode == orgCode.ToLower() && x.IWSID == OrganizationConnection.Instance.Configuration.IwsID && x.UserID == OrganizationConnection.Instance.User.UserId);
            if (kmskey != null && !(string.IsNullOrEmpty(kmskey.KmsKey)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as the key check, applied to ScsUserID.
        /// </summary>
        public async Task<bool> IsSCSUserIdAvailableInDBAsync(string orgCode)
        {
            var scsUserId = await DiContainer.Default.Resolve<IDao>().Find<CollaborationUserAttribute>(x =>
              x.OrgCode == orgCode.ToLower() && x.IWSID == OrganizationConnection.Instance.Configuration.IwsID && x.UserID == OrganizationConnection.Instance.User.UserId);
            if (scsUserId != null && !(string.IsNullOrEmpty(scsUserId.ScsUserID)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule again, applied to RegID, which the delete method also blanks.
        /// </summary>
        public async Task<bool> IsRegIdIdAvailableInDBAsync(string orgCode)
        {
            var regId = await DiContainer.Default.Resolve<IDao>().Find<CollaborationUserAttribute>(x =>
              x.OrgCode == orgCode.ToLower() && x.IWSID == OrganizationConnection.Instance.Configuration.IwsID && x.UserID == OrganizationConnection.Instance.User.UserId);
            if (regId != null && !(string.IsNullOrEmpty(regId.RegID)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false both when no row exists and when the stored flag is false, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        public async Task<bool> GetAutoEnrollmentTriedAsync(string orgCode)
        {
            var autoEnrollStatus = await DiContainer.Default.Resolve<IDao>().Find<CollaborationUserAttribute>(x =>
              x.OrgCode == orgCode.ToLower() && x.IWSID == OrganizationConnection.Instance.Configuration.IwsID && x.UserID == OrganizationConnection.Instance.User.UserId);
            if (autoEnrollStatus != null && autoEnrollStatus.IsAutoEnrollForCollabTried)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Returns "" when no row matches; otherwise it returns whatever EndPointID holds, which
        /// the delete method leaves untouched.
        /// </summary>
        public async Task<string> GetEndPointIDFromDBAsync(string orgCode)
        {
            var endPointId = await DiContainer.Default.Resolve<IDao>().Find<CollaborationUserAttribute>(x =>
              x.OrgCode == orgCode.ToLower() && x.IWSID == OrganizationConnection.Instance.Configuration.IwsID && x.UserID == OrganizationConnection.Instance.User.UserId);
            if (endPointId != null)
            {
                return endPointId.EndPointID;
            }
            return "";
        }
        
        /// <summary>
        /// Does not remove the row. It blanks the collaboration fields and keeps the key fields,
        /// EndPointID, SCSDiscoveryURL and the auto-enrollment flag, so later lookups still find
        /// the row.
        /// </summary>
        public async Task DeleteCollaborationDetailFromDBAsync(string orgCode)
        {
            var dao = DiContainer.Default.Resolve<IDao>();

            var availableCollabDetail= await dao.Find<CollaborationUserAttribute>(x =>
              x.OrgCode == orgCode.ToLower() && x.IWSID == OrganizationConnection.Instance.Configuration.IwsID && x.UserID == OrganizationConnection.Instance.User.UserId);

            if (availableCollabDetail != null)
            {
                availableCollabDetail.KmsKey = "";
                availableCollabDetail.RegID = "";
                availableCollabDetail.ScsUserID = "";
                availableCollabDetail.DomainID = "";
                availableCollabDetail.EndedCollaborationShowDays = "";
                availableCollabDetail.HasCollaborationManagerRole = false;
                availableCollabDetail.IsSCSProduction = false;
                await dao.Update(availableCollabDetail);
            }
        }

        /// <summary>
        /// Creates the row when missing and fills the key fields so later lookups find it. Because
        /// InsertOrReplace covers both the new and the existing case, no insert/update branch is
        /// needed here.
        /// </summary>
        public async Task UpdateAutoEnrollmentStatusInDBAsync(string orgCode,bool status)
        {
            var collaborationUserAttribute = await GetCollaborationUserAttributeFromDBAsync(orgCode);
            if (collaborationUserAttribute == null)
                collaborationUserAttribute = new CollaborationUserAttribute();

            collaborationUserAttribute.IWSID = OrganizationConnection.Instance.Configuration.IwsID;
            collaborationUserAttribute.OrgCode = orgCode.ToLower();
            collaborationUserAttribute.UserID = OrganizationConnection.Instance.User.UserId;
            collaborationUserAttribute.ProviderID = "";

            collaborationUserAttribute.IsAutoEnrollForCollabTried = status;

            await DiContainer.Default.Resolve<IDao>().InsertOrReplace(collaborationUserAttribute);
        }

        /// <summary>
        /// The operator name is read first and serves as the fallback. The pattern match succeeds
        /// only when DecodeAccessToken yields a non-null AccessTokenDecodedName.
        /// </summary>
        public string GetDisplayNameFromAccessToken(string collabAccessToken)
        {
            var operatorName = OrganizationConnection.Instance.User.OperatorUserName;
            if (DecodeAccessToken(collabAccessToken) is AccessTokenDecodedName accessToken)
                return accessToken.DISPLAYNAME;
            else
                return operatorName;
        }
        
        /// <summary>
        /// The order matters: details are blanked first, then the auto-enrollment update re-reads
        /// that blanked row (or creates one if none existed) and sets the flag to false, and only
        /// then are pending collaboration notifications cancelled.
        /// </summary>
        public static async Task OnOrganizationDisconnected(string orgCode)
        {
            var collabService = new CollaborationAPIService();
            await collabService.DeleteCollaborationDetailFromDBAsync(orgCode);
            await collabService.UpdateAutoEnrollmentStatusInDBAsync(orgCode, false);
            DiContainer.Default.Resolve<ILocalNotification>().CancelCollabNotification();
        }
    }
}
