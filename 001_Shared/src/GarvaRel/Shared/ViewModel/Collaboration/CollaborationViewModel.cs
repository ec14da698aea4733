/*
 * Sets up collaboration for the connected organization and reports the outcome through the success
 * and error callbacks given to the constructor. InitAsync checks connectivity, API availability
 * and the access token in that order. It then loads user attributes from the database cache, or
 * fetches the SCS user id, KMS key and system config from the API one after another. Those three
 * results are gathered in a shared DTO and saved. Initialization counts as fully successful only
 * once UpdateRegIdForCollabUserAsync runs. The class also builds URLs, checks file types and
 * recognizes collaboration error codes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model.Collaboration;
using GarvaRel.Shared.Network.IWSAPI;
using GarvaRel.Shared.Services;
using GarvaRel.Shared.Services.Collaboration;
using GarvaRel.Shared.Utils;
using Plugin.Connectivity;


namespace GarvaRel.Shared.ViewModel.Collaboration
{
    public class CollaborationViewModel:ViewModel
    {
        CollaborationAPIService CollabAPIService;
        /// <summary>
        /// Set by InitAsync. It is null when neither the cache nor the API chain produced
        /// attributes.
        /// </summary>
        public CollaborationUserAttribute FinalUserAttributeModel;
        /// <summary>
        /// Created fresh for each API fetch, and each fetch step fills in one part. It is shared
        /// between the step methods, so they must run in the order GetCollabAPIModelAsync uses.
        /// </summary>
        CollaborationDTO RollingCollabDTO;
        Action OnSuccessHandler;
        Action<Error> OnErrorHandler;

        /// <summary>
        /// Reset at the start of InitAsync. Only UpdateRegIdForCollabUserAsync sets it to true.
        /// </summary>
        public bool IsCollabSuccessfullyIntialized;

        public CollaborationViewModel(Action onSuccessHandler, Action<Error> onErrorHandler)
        {
            OnSuccessHandler = onSuccessHandler;
            // The wrapper sets IsCollabInitCompleted before forwarding, so every error path marks
            // initialization as finished. The caller's handler may be null.
            OnErrorHandler = error => { IsCollabInitCompleted = true; onErrorHandler?.Invoke(error); };
            CollabAPIService = new CollaborationAPIService();
        }

        /// <summary>
        /// Cached details are deleted first so GetCollabAPIModelAsync cannot return stale database
        /// values. The access token is then refetched, and only when that succeeds does
        /// initialization rerun.
        /// </summary>
        public async Task RetryAsync()
        {
            await DeleteCollaborationDetailsFromDBAsync();
            Error error = await CollabAPIService.FetchAccessTokenFromOrgConfigAsync();

            if (error == Error.Ok)
            {
                await InitAsync();
            }
            else
            {
                OnErrorHandler.Invoke(error);
            }
        }

        /// <summary>
        /// Each failed check reports its own Error (CannotConnect, InternalServerError or
        /// CollaborationLoadError) and stops. A success does not set IsCollabInitCompleted; that
        /// happens later in UpdateRegIdForCollabUserAsync.
        /// </summary>
        public async Task InitAsync()
        {
            IsCollabInitCompleted = false;
            IsCollabSuccessfullyIntialized = false;
            Logger.Info("CollaborationViewModel Initialization");
            if(!CrossConnectivity.Current.IsConnected)
            {
                Logger.Error("Device is not connected, skipping collab request");
                OnErrorHandler?.Invoke(Error.CannotConnect);
                return;
            }
            if (!await GarvaRel.Shared.Services.AuthService.APIContext.Instance.IsAPIAvailable())
            {
                Logger.Error("CollaborationViewModel : API NOT AVAILABLE... This should never come here. IWS Supporting collab should have APIs");
                OnErrorHandler?.Invoke(Error.InternalServerError);
                return;
            }

            if (string.IsNullOrEmpty(OrganizationConnection.Instance.Configuration.ConfigIwsAccessToken))
            {
                Logger.Error("Empty Collaboration Access Token");
                OnErrorHandler?.Invoke(Error.CollaborationLoadError);
                return;
            }

            FinalUserAttributeModel = await GetCollabAPIModelAsync();
            if (FinalUserAttributeModel != null)
            {
                OnSuccessHandler?.Invoke();
            }
            else
            {
                OnErrorHandler?.Invoke(Error.CollaborationLoadError);
            }
        }

        /// <summary>
        /// The cache is used only when both the KMS key and the SCS user id are stored. Otherwise
        /// the fetch chain stops at the first failing step and returns null. For example, if the
        /// SCS id succeeds but the KMS key fails, the system config is never requested.
        /// </summary>
        public async Task<CollaborationUserAttribute> GetCollabAPIModelAsync()
        {
            bool iSKMSKeyAvailable = await CollabAPIService.IsKmsKeyAvailableInDBAsync(OrganizationConnection.Instance.Configuration.Code);
            bool iSSCSUserIdAvailable = await CollabAPIService.IsSCSUserIdAvailableInDBAsync(OrganizationConnection.Instance.Configuration.Code);
            if (iSKMSKeyAvailable && iSSCSUserIdAvailable)
            {
                return await CollabAPIService.GetCollaborationUserAttributeFromDBAsync(OrganizationConnection.Instance.Configuration.Code);
            }

            Logger.Info("Fetching Collab User Attributes from API");
            RollingCollabDTO = new CollaborationDTO();
            bool isCollabAvailable = await GetAPIScsKeyAsync(OrganizationConnection.Instance.Configuration.Code);
            if (isCollabAvailable)
            {
                isCollabAvailable = await GetAPIKmsKeyAsync(OrganizationConnection.Instance.Configuration.Code);
            }
            if (isCollabAvailable)
            {
                isCollabAvailable = await GetSystemConfigAsync(OrganizationConnection.Instance.Configuration.Code);
            }
            if (!isCollabAvailable)
            {
                return null;
            }

            return await SaveAndGetFinalCollabUserAttributeModel(RollingCollabDTO);
        }

        /// <summary>
        /// An empty token is returned as null.
        /// </summary>
        public string GetAccessToken()
        {
            if (!string.IsNullOrEmpty(OrganizationConnection.Instance.Configuration.ConfigIwsAccessToken))
            {
                return OrganizationConnection.Instance.Configuration.ConfigIwsAccessToken;
            }
            return null;
        }

        public string CollabUserDisplayName
        {
            get
            {
                return CollabAPIService.GetDisplayNameFromAccessToken(OrganizationConnection.Instance.Configuration.ConfigIwsAccessToken);
            }
        }

        public string CollabAPIURLEndpoint
        {
            get
            {
                // No slash is added between the API version and "orgs/". With version "v1/" and
                // code "ABC", the result is UrlAPI + "/v1/orgs/ABC".
                return Settings.Instance.UrlAPI + "/" + Settings.Instance.UrlAPIVersion + string.Format("orgs/{0}", OrganizationConnection.Instance.Configuration.Code);
            }
        }

        public string MPNAddress
        {
            get
            {
                // Joins the MPN address and the user's auth token with a semicolon.
                return Settings.Instance.GetMPNAddress() + ';' + OrganizationConnection.Instance.User.AuthToken;
            }
        }

        public string BBMChatURL
        {
            get
            {
                // Returns null when UrlAPI is null. With no arguments, string.Format returns its
                // literal unchanged.
                return Settings.Instance.UrlAPI != null ? Settings.Instance.UrlAPI + string.Format("/garvarel-cdn/collaboration/collaboration.html") : null;
            }
        }

        /// <summary>
        /// Returns true only when enrollment has not been tried, no registration id is stored and
        /// the feature is enabled. In that case it sets the in-memory started flag and stores the
        /// tried flag in the database, so later calls return false.
        /// </summary>
        internal async Task<bool> ShouldStartAutoEnrollmentAsync(bool isCollaborationFeatureEnabled)
        {
            bool isAutoEnrollmentTried = await CollabAPIService.GetAutoEnrollmentTriedAsync(OrganizationConnection.Instance.Configuration.Code);
            bool isRegIDAvailable = await IsRegIDAvailableForUserAsync(OrganizationConnection.Instance.Configuration.Code);
            if (!isAutoEnrollmentTried && !isRegIDAvailable && isCollaborationFeatureEnabled)
            {
                OrganizationConnection.Instance.IsCollaborationAutoEnrolmentStarted = true;
                await CollabAPIService.UpdateAutoEnrollmentStatusInDBAsync(OrganizationConnection.Instance.Configuration.Code, true);
                return true;
            }
            return false;
        }

        async Task<bool> IsRegIDAvailableForUserAsync(string code)
        {
            return await CollabAPIService.IsRegIdIdAvailableInDBAsync(code);
        }

        /// <summary>
        /// The service runs the request with ExecuteOnError as its error callback. On success the
        /// SCS user id goes into the rolling DTO.
        /// </summary>
        async Task<bool> GetAPIScsKeyAsync(string connectedOrgCode)
        {
            var response = await CollabAPIService.ProcessRequestForCollaboration<APIScsUserId>(CollabAPIService.GetCollabScsUserIdAsync, ExecuteOnError, connectedOrgCode);

            if (response.IsResponseSuccess())
            {
                RollingCollabDTO.CollabSCSUserIdData = response.Result;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The KMS key step of the chain. On success it stores its result in the rolling DTO.
        /// </summary>
        public async Task<bool> GetAPIKmsKeyAsync(string connectedOrgCode)
        {
            var response = await CollabAPIService.ProcessRequestForCollaboration<APIKMSKeyId>(CollabAPIService.GetCollabKmsKeyIdAsync, ExecuteOnError, connectedOrgCode);

            if (response.IsResponseSuccess())
            {
                RollingCollabDTO.CollabKMSKeyIdData = response.Result;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The last step of the chain. On success it stores the system config in the rolling DTO.
        /// </summary>
        public async Task<bool> GetSystemConfigAsync(string connectedOrgCode)
        {
            var response = await CollabAPIService.ProcessRequestForCollaboration<APISystemConfigs>(CollabAPIService.GetCollabSystemConfigAsync, ExecuteOnError, connectedOrgCode);

            if (response.IsResponseSuccess())
            {
                RollingCollabDTO.CollabSystemConfigData = response.Result;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The entries are lowercase, and IsFileTypeSupported lowercases its input before
        /// comparing.
        /// </summary>
        List<string> SupportedFileTypes = new List<string>()
        {
            "pdf",
            "msword",
            "msexcel",
            "adobereader",
            "mspowerpoint",
            "contactcard",
            "calendar",
            "image",
            "audio",
            "voicenote",
            "video",
            "text"
        };
        /// <summary>
        /// Matching ignores case, so "PDF" and "pdf" both return true.
        /// </summary>
        public bool IsFileTypeSupported(string fileType)
        {
            Logger.Verbose("File Type to Open in Collab: " + fileType);
            return SupportedFileTypes.Contains(fileType.ToLower());
        }

        /// <summary>
        /// Whenever we will face any of these application specific error codes then we should clear cached files.
        /// Cached files are basically fetched from DB if we have and reprocessed.
        /// To Fix issues with CDN URL update/ KMS key changed etc.
        /// </summary>
        IDictionary<string, string> ApplicationSpecificErrorCodesDictionary = new Dictionary<string, string>()
        {
            { "1001","Error in getResources other then 401 on app"},
            { "1002","Error in SaveUser other then 401 on app"},
            { "1003","Error in fetch kms key for provider on console"},
            { "1004","Error in fetch SCS userId on console"},
            { "1005","Error in get token on console"},
            { "1006","Error in refresh token on console"},
            { "1007","Error in save SCS info"},
            { "1008","Error in getUsers api"},
            { "1009","Error in GetDistributionLists api"},
            { "1010","Error in GetCollabDLUsers api"},
            { "1011","Error in CreateCollaborationExport api"},
            { "1012","Error in SaveConversationExport api"},
            { "1013","Error in Max Participant while Create Collaboration"},
            { "1014","Error in 0 Participant while Create Collaboration"},
            { "1015","Error no org code defined"},
            { "1016","Can't upload file size more than 10 MB"},
            { "1017","Error in create collaboration. Please try again."},
            { "2001","Error in KMS key"},
            { "2002","Error in either domain or userid"},
            { "2003","Max session exceeds error"},
            { "2004","Error in sendMessage"},
            { "2005","Connectivity issue with SCS"},
            { "2006","No message received from scs while End Collaboration"},
            { "2007","fetchMessages api gives error while End Collaboration"}
        };

       /// <summary>
       /// Only the keys are checked and the descriptions are not used here. For example, "2003"
       /// returns true and "401" returns false.
       /// </summary>
       public bool IsApplicationSpecificErrorCode(string errorCode)
        {
            Logger.Verbose("Application specific error codes in Collab: " + errorCode);
            return ApplicationSpecificErrorCodesDictionary.Keys.Contains(errorCode);
        }

        /// <summary>
        /// Passes the error to the global ErrorHandler and always reports it as handled by
        /// returning true.
        /// </summary>
        public async Task<bool> ExecuteOnError(Error error)
        {
            await ErrorHandler.HandleAsync(error);
            return true;
        }

        public async Task<CollaborationUserAttribute> SaveAndGetFinalCollabUserAttributeModel(CollaborationDTO collaborationDTO)
        {
            CollaborationUserAttribute collabUserAttr = await CollabAPIService.SaveCollaborationUserAttributeInDBAsync(OrganizationConnection.Instance.Configuration.Code, collaborationDTO);
            // This clears only the local parameter. RollingCollabDTO still refers to the same
            // object.
            collaborationDTO = null;
            return collabUserAttr;
        }

        public async Task UpdateEndPointIdForCollabUserAsync(string endPointId)
        {
            Logger.Info("Set EndPoint ID:" + endPointId);
            await CollabAPIService.UpdateEndPointIdForCollabUserAsync(endPointId);
        }

        /// <summary>
        /// The final step of a successful setup. It clears the auto-enrolment flag and marks
        /// initialization as both completed and successful.
        /// </summary>
        public async Task UpdateRegIdForCollabUserAsync(string regID)
        {
            Logger.Info("Set Registration ID:" + regID);
            await CollabAPIService.UpdateRegIdForCollabUserAsync(regID);
            OrganizationConnection.Instance.IsCollaborationAutoEnrolmentStarted = false;
            IsCollabSuccessfullyIntialized = true;
            IsCollabInitCompleted = true;
        }

        public async Task DeleteCollaborationDetailsFromDBAsync()
        {
            Logger.Info("Deleting Collab Attributes for user");
            await CollabAPIService.DeleteCollaborationDetailFromDBAsync(OrganizationConnection.Instance.Configuration.Code);
        }
    }
}
