/*
 * Caches whether the product API is available and keeps access tokens in the local database. The
 * tokens are stored, read and deleted through the resolved IDao, matched on lower-cased org code,
 * IWS ID and current user ID. Subclasses supply the endpoints, the authenticate and refresh-token
 * flows and page-loading handling, and call SaveAccessTokenInDB once they hold tokens. The public
 * read and delete methods use the same three key values, so they find what was saved. Saving and
 * deleting both end by awaiting UpdateLogOutFeatureAsync on the shared organization connection.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network.IWSAPI;
using GarvaRel.Shared.Utils;

namespace Shared.Services.AuthService
{
    public abstract class BaseAPIContext : IAPIContext
    {
        /// <summary>
        /// Three-state cache. NOT_INITIALIZED means the server must be asked; YES and NO hold the
        /// last answer the server gave.
        /// </summary>
        private enum ProductAPIAvailable
        {
            NOT_INITIALIZED,
            YES,
            NO
        }

        public abstract Uri RedirectionEndpoint { get; }
        public abstract Uri AccessTokenEndPoint { get; }
        public abstract Error SmartCardAuthError { get; set;  }

        /// <summary>
        /// Starts as NOT_INITIALIZED because that is the enum's first and default member.
        /// </summary>
        private ProductAPIAvailable IsProductAPIAvailable { get; set; }

        public abstract Task<Error> AuthenticateAPIUserAsync(string orgCode);

        protected BaseAPIContext(){}

        /// <summary>
        /// Resets the cache so the next IsAPIAvailable call asks the server again instead of
        /// reusing YES or NO.
        /// </summary>
        public void ProductApiInitialization()
        {
            IsProductAPIAvailable = ProductAPIAvailable.NOT_INITIALIZED;
            Logger.Info("APIContext : Product API Available: " + IsProductAPIAvailable.ToString());
        }

        /// <summary>
        /// Asks the server only while the cache is NOT_INITIALIZED. After that, YES returns true
        /// and NO falls through to the final false without a network call. An exception resets the
        /// cache to NOT_INITIALIZED, so a failed check is retried on the next call rather than
        /// stored as NO.
        /// </summary>
        public async Task<bool> IsAPIAvailable()
        {
            try
            {
                if (IsProductAPIAvailable == ProductAPIAvailable.NOT_INITIALIZED)
                {
                    IWSApiServer iwsApiServer = new IWSApiServer(OrganizationConnection.Instance);
                    bool resultValue = await iwsApiServer.IsAPIAvailable();
                    if (resultValue)
                    {
                        IsProductAPIAvailable = ProductAPIAvailable.YES;
                    }
                    else
                    {
                        IsProductAPIAvailable = ProductAPIAvailable.NO;
                    }
                    return resultValue;
                }
                else if (IsProductAPIAvailable == ProductAPIAvailable.YES)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Info(ex.Message);
                IsProductAPIAvailable = ProductAPIAvailable.NOT_INITIALIZED;
                Logger.Info("Product API Available: " + IsProductAPIAvailable.ToString());
            }
            return false;
        }

        /// <summary>
        /// OrgCode is written lower-cased so the lower-cased lookups in the read and delete methods
        /// match it; for example "ABC" is saved as "abc". A null orgCode throws before anything is
        /// written.
        /// </summary>
        protected async Task SaveAccessTokenInDB(string orgCode, string accesToken, string refreshToken)
        {
            Logger.Info("Save Access Token in DB");
            IDao dao = DiContainer.Default.Resolve<IDao>();
            APITokenTable apiTokenTable = new APITokenTable()
            {
                IWSID = OrganizationConnection.Instance.Configuration.IwsID,
                OrgCode = orgCode.ToLower(),
                ProviderID = " ",
                AccessToken = accesToken,
                RefreshToken = refreshToken,
                UserID = OrganizationConnection.Instance.User.UserId
            };
            await dao.InsertOrReplace(apiTokenTable);

            //should be called in Foreground thread
            await OrganizationConnection.Instance.UpdateLogOutFeatureAsync();
        }

        public async Task DeleteAccessTokenFromDBAsync(string orgCode)
        {
            IDao dao = DiContainer.Default.Resolve<IDao>();
            // Matches on the same three values SaveAccessTokenInDB writes. A missing row is not an
            // error, and the logout feature update still runs.
            APITokenTable apiTokenTable = await dao.Find<APITokenTable>(x => x.OrgCode == orgCode.ToLower() && x.IWSID == OrganizationConnection.Instance.Configuration.IwsID && x.UserID == OrganizationConnection.Instance.User.UserId);
            if (apiTokenTable != null)
            {
                await dao.Delete(apiTokenTable);
            }

            //should be called in Foreground thread
            await OrganizationConnection.Instance.UpdateLogOutFeatureAsync();
        }

        public async Task<string> GetAccessTokenFromDBAsync(string orgCode)
        {
            Logger.Info("Get Access Token from DB");
            IDao dao = DiContainer.Default.Resolve<IDao>();
            // Returns null when no row matches, which IsAuthenticationAccessTokenAvailable reads
            // as no token.
            APITokenTable apiTokenTable = await dao.Find<APITokenTable>(x => x.OrgCode == orgCode.ToLower() && x.IWSID == OrganizationConnection.Instance.Configuration.IwsID && x.UserID == OrganizationConnection.Instance.User.UserId);
            if (apiTokenTable != null)
                return apiTokenTable.AccessToken;
            return null;
        }

        public abstract Task<Error> GetAccessTokenUsingRefreshTokenAsync(string connectedOrgCode);

        public async Task<bool> IsAuthenticationAccessTokenAvailable(string orgCode)
        {
            string accessToken = await GetAccessTokenFromDBAsync(orgCode);
            // Only a missing row gives false; a stored empty token string still counts as
            // available.
            if(accessToken == null)
            {
                return false;
            }
            return true;
        }

        public abstract void OnPageLoading(Uri uri);

        public bool IsOrgCodeIsForConnectedOrg(string orgCode)
        {
            // Lower-cases both sides, so "ABC" and "abc" match. A null orgCode throws
            // NullReferenceException.
            if (orgCode.ToLower().Equals(OrganizationConnection.Instance.Configuration.Code.ToLower()))
                return true;
            return false;
        }
    }
}
