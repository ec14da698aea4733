/*
 * Contract that BaseAPIContext implements: endpoints, the authenticate and refresh-token flows,
 * stored token lookup and deletion by org code, a settable SmartCardAuthError and a page-loading
 * hook.
 */
using GarvaRel.Shared.ErrorManagement;
using System;
using System.Threading.Tasks;

namespace Shared.Services.AuthService
{
    public interface IAPIContext
    {
        Uri RedirectionEndpoint
        {
            get;
        }

        Uri AccessTokenEndPoint
        {
            get;
        }

        Task<String> GetAccessTokenFromDBAsync(string orgCode);
        Task<Error> AuthenticateAPIUserAsync(string orgCode);
        Task<Error> GetAccessTokenUsingRefreshTokenAsync(string connectedOrgCode);
        Task DeleteAccessTokenFromDBAsync(string orgCode);
        Error SmartCardAuthError { get; set; }
        void OnPageLoading(Uri uri);
    }
}
