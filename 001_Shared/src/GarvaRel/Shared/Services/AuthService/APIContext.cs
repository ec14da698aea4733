/*
 * Runs OAuth sign-in for the IWS API through one shared instance and reports outcomes as Error
 * values. AuthenticateAPIUserAsync builds an authenticator and starts a web login or a smart card
 * flow through IEnvironment. It then waits on a TaskCompletionSource that the authenticator's
 * Completed or ErrorOccurred handler settles. Successful logins and refreshes both end in
 * StoreTokensAsync. GetAccessTokenUsingRefreshTokenAsync reads the stored row back by org code,
 * IWS id and user id, and sends its refresh token.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Network.IWSAPI;
using GarvaRel.Shared.Utils;
using Shared.Interface;
using Shared.Services.AuthService;
using Xamarin.Auth;

namespace GarvaRel.Shared.Services.AuthService
{
    public class APIContext : BaseAPIContext
    {
        /// <summary>
        /// Asks for OpenID Connect sign-in plus offline_access, the scope under which OAuth servers
        /// issue a refresh token.
        /// </summary>
        const string Scope = "openid offline_access";

        /// <summary>
        /// Certificate errors that CertificateErrorFor compares against an ErrorCodes lookup; a
        /// code outside this list maps to CertificateAuthenticationFails.
        /// </summary>
        static readonly Error[] CertificateErrors =
        {
            Error.CertificateInvalidRedirectUri, Error.CertificateInvalidOrgCode, Error.CertificateMTLSNotConfigured, Error.CertificateInvalid,
            Error.CertificateUserNotFound, Error.CertificateUserNotActive, Error.CertificateServiceError, Error.CertificateAuthCancelled
        };

        /// <summary>
        /// Set only while a smart card sign-in is awaited, so that OnPageLoading forwards page
        /// loads to it; it is null otherwise.
        /// </summary>
        CustomOAuth2Authenticator smartCardAuthenticator;

        /// <summary>
        /// Shared instance; the private constructor keeps it the only one.
        /// </summary>
        public static APIContext Instance { get; } = new APIContext();

        APIContext()
        {
        }

        /// <summary>
        /// Resolved from the platform on each read, not cached.
        /// </summary>
        public string ClientId => DiContainer.Default.Resolve<IPlatformFeatures>().IWSAPIClientID();

        public string GrantType => "authorization_code";

        public override Uri RedirectionEndpoint => new Uri(DiContainer.Default.Resolve<IPlatformFeatures>().IWSAPIRedirectURI());

        public override Uri AccessTokenEndPoint => new Uri(Settings.Instance.UrlToken);

        public override Error SmartCardAuthError { get; set; }

        /// <summary>
        /// Can return CannotConnect, IWSAPIAuthenticationSuccess, IWSAPICancelled,
        /// IWSAPIErrorUnauthorized, IWSAPICannotSaveTokensInDb or CertificateAuthenticationFails,
        /// depending on which path runs.
        /// </summary>
        public override async Task<Error> AuthenticateAPIUserAsync(string orgCode)
        {
            // Checked first, so no authenticator or login page is created when the API cannot be
            // reached.
            if (!await IsAPIAvailable())
            {
                Logger.Info("APIContext : IWS API not available");
                return Error.CannotConnect;
            }

            // Smart card is used only when it is configured and the connection is not in fallback
            // mode. In fallback mode the username and password path runs even for smart card
            // organizations.
            bool smartCard = OrganizationConnection.Instance.Configuration.UserAuthMethod == UserAuthenticationMethod.SMARTCARD
                && !OrganizationConnection.Instance.IsUserAuthenticationInFallbackMode;
            // Both event handlers, and the catch below, settle this one task; TrySetResult lets
            // the first result win and ignores later ones.
            var completion = new TaskCompletionSource<Error>();
            // Set on the authenticator type, not on an instance, before the authenticator is
            // created.
            CustomOAuth2Authenticator.Tenant = orgCode;
            CustomOAuth2Authenticator authenticator = CreateAuthenticator();
            // A null account becomes IWSAPICancelled in OnAuthenticatedAsync. The result is set
            // only after token storage finishes, so the awaiting caller sees the tokens already
            // saved.
            authenticator.Completed += async (sender, e) => completion.TrySetResult(await OnAuthenticatedAsync(orgCode, e.Account));
            authenticator.ErrorOccurred += (sender, e) =>
            {
                Logger.Error("APIContext : authentication failed: " + e.Message);
                // Only the smart card path matches the message against certificate codes; the web
                // path always reports IWSAPIErrorUnauthorized. Example: on the smart card path, a
                // message equal to CertificateAuthCancelled's code yields IWSAPICancelled.
                completion.TrySetResult(smartCard ? OnSmartCardError(CertificateErrorFor(e.Message)) : Error.IWSAPIErrorUnauthorized);
            };

            IEnvironment environment = DiContainer.Default.Resolve<IEnvironment>();
            if (!smartCard)
            {
                Logger.Info("APIContext : authenticate using username and password");
                environment.OAuthLogin(authenticator);
                // The web path returns here and never sets smartCardAuthenticator.
                return await completion.Task;
            }

            Logger.Info("APIContext : authenticate using smart card");
            // Stored before the smart card flow starts, so page loads reported through
            // OnPageLoading during the flow reach this authenticator.
            smartCardAuthenticator = authenticator;
            try
            {
                // Awaits the initial authorization URL before handing it to the platform's smart
                // card flow.
                await environment.SmartCardAuthenticationAsync(await authenticator.GetInitialUrlAsync());
            }
            catch (GarvaRelException e)
            {
                // A GarvaRelException from starting the flow settles the result through
                // OnSmartCardError; if an event already set a result, that result is kept.
                completion.TrySetResult(OnSmartCardError(e.Error));
            }

            // Waits for the authenticator events, then clears the field whether the wait returns
            // or throws.
            try
            {
                return await completion.Task;
            }
            finally
            {
                smartCardAuthenticator = null;
            }
        }

        /// <summary>
        /// Does nothing when no smart card sign-in is running.
        /// </summary>
        public override void OnPageLoading(Uri uri)
        {
            smartCardAuthenticator?.OnPageLoaded(uri);
        }

        /// <summary>
        /// Exchanges the stored refresh token for a new access token and returns the resulting
        /// status. On IWSAPIErrorUnauthorized the stored tokens are deleted, so the next refresh
        /// finds none.
        /// </summary>
        public override async Task<Error> GetAccessTokenUsingRefreshTokenAsync(string connectedOrgCode)
        {
            if (!await IsAPIAvailable())
            {
                return Error.CannotConnect;
            }

            IDao dao = DiContainer.Default.Resolve<IDao>();
            // The org code is lowercased only for this lookup; the delete and store calls receive
            // connectedOrgCode as given.
            string orgCode = connectedOrgCode.ToLower();
            string iwsId = OrganizationConnection.Instance.Configuration.IwsID;
            string userId = OrganizationConnection.Instance.User.UserId;
            // The row must match the org code, the IWS id and the current user, so
            // OrganizationConnection must have a user here, because User is dereferenced.
            APITokenTable apiTokenTable = await dao.Find<APITokenTable>(x => x.OrgCode == orgCode && x.IWSID == iwsId && x.UserID == userId);
            // With no row or an empty refresh token, leftover tokens are deleted and
            // IWSAPIErrorUnauthorized is returned without a network call.
            if (apiTokenTable == null || string.IsNullOrEmpty(apiTokenTable.RefreshToken))
            {
                Logger.Info("APIContext : no refresh token");
                await DeleteAccessTokenFromDBAsync(connectedOrgCode);
                return Error.IWSAPIErrorUnauthorized;
            }

            // OAuth refresh grant form carrying the grant type, refresh token and client id, with
            // no client secret.
            var requestBody = new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", apiTokenTable.RefreshToken },
                { "client_id", ClientId }
            };
            RemoteIWSAPIResponse<Dictionary<string, string>> response;
            try
            {
                // A new authenticator is built just to send this request; any exception, not only
                // a network failure, is reported as CannotConnect.
                response = await CreateAuthenticator().GetAccessTokenUsingRefreshTokenOrChangeOrg(requestBody);
            }
            catch (Exception e)
            {
                Logger.Error("APIContext : refresh token request failed", e);
                return Error.CannotConnect;
            }

            string accessToken = null;
            // A success without access_token is downgraded to IWSAPIErrorUnauthorized so it takes
            // the delete branch below. Result must be non-null whenever the response reports
            // success.
            if (response.IsResponseSuccess() && !response.Result.TryGetValue("access_token", out accessToken))
            {
                response.ErrorStatusCode = Error.IWSAPIErrorUnauthorized;
            }
            Logger.Info("APIContext : refresh access token: " + response.ErrorStatusCode);
            // Other failure codes leave the stored tokens as they are.
            if (response.ErrorStatusCode == Error.IWSAPIErrorUnauthorized)
            {
                await DeleteAccessTokenFromDBAsync(connectedOrgCode);
            }
            else if (response.IsResponseSuccess())
            {
                string refreshToken;
                response.Result.TryGetValue("refresh_token", out refreshToken);
                // When the server sends no new refresh token, the old one is kept. Example: a
                // reply with only access_token stores the new access token beside the existing
                // refresh token.
                await StoreTokensAsync(connectedOrgCode, accessToken, string.IsNullOrEmpty(refreshToken) ? apiTokenTable.RefreshToken : refreshToken);
            }
            return response.ErrorStatusCode;
        }

        /// <summary>
        /// Each call builds a new authenticator from the current client id, authorization URL,
        /// redirect URI and token URL, with a null client secret.
        /// </summary>
        CustomOAuth2Authenticator CreateAuthenticator()
        {
            return new CustomOAuth2Authenticator(ClientId, null, Scope, new Uri(Settings.Instance.UrlAuthorization), RedirectionEndpoint, AccessTokenEndPoint);
        }

        async Task<Error> OnAuthenticatedAsync(string orgCode, Account account)
        {
            string accessToken = null;
            // A null account is treated as a cancelled sign-in.
            if (account == null)
            {
                Logger.Info("APIContext : authentication cancelled");
                return Error.IWSAPICancelled;
            }
            // A missing or empty access token counts as a failure even though the login completed.
            if (!account.Properties.TryGetValue("access_token", out accessToken) || string.IsNullOrEmpty(accessToken))
            {
                Logger.Error("APIContext : no access token received");
                return Error.IWSAPIErrorUnauthorized;
            }

            string refreshToken;
            // The refresh token is optional; when it is absent, null is passed on to storage.
            account.Properties.TryGetValue("refresh_token", out refreshToken);
            try
            {
                // A storage failure gets its own error code instead of a success with no tokens
                // saved.
                await StoreTokensAsync(orgCode, accessToken, refreshToken);
            }
            catch (Exception e)
            {
                Logger.Error("APIContext : cannot save tokens", e);
                return Error.IWSAPICannotSaveTokensInDb;
            }
            Logger.Info("APIContext : authentication successful");
            return Error.IWSAPIAuthenticationSuccess;
        }

        /// <summary>
        /// Records the detailed certificate error in SmartCardAuthError, then returns the coarse
        /// result: IWSAPICancelled for a cancellation and CertificateAuthenticationFails for
        /// anything else.
        /// </summary>
        Error OnSmartCardError(Error error)
        {
            SmartCardAuthError = error;
            return error == Error.CertificateAuthCancelled ? Error.IWSAPICancelled : Error.CertificateAuthenticationFails;
        }

        /// <summary>
        /// Reverse lookup that scans CertificateErrors in order for the first Error whose
        /// ErrorCodes string equals the message. Example: a message matching no listed code gives
        /// CertificateAuthenticationFails.
        /// </summary>
        static Error CertificateErrorFor(string code)
        {
            var errorCodes = new ErrorCodes();
            foreach (Error error in CertificateErrors)
            {
                if (errorCodes[error] == code)
                {
                    return error;
                }
            }
            return Error.CertificateAuthenticationFails;
        }

        /// <summary>
        /// The delete step runs before the save, so the old row is removed before the new pair is
        /// written; if the save then throws, the old tokens are already gone.
        /// </summary>
        async Task StoreTokensAsync(string orgCode, string accessToken, string refreshToken)
        {
            await DeleteAccessTokenFromDBAsync(orgCode);
            await SaveAccessTokenInDB(orgCode, accessToken, refreshToken);
        }
    }
}
