namespace  GarvaRel.Shared.Services
{
    using GarvaRel.Shared.ErrorManagement;
    using GarvaRel.Shared.Interface;
    using GarvaRel.Shared.Model;
    using GarvaRel.Shared.Network.DataTransfer.Iws;
    using GarvaRel.Shared.Network.IWSAPI;
    using GarvaRel.Shared.Services.AuthService;
    using GarvaRel.Shared.Utils;
    using global::Shared.Services.AuthService;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.IdentityModel.Tokens.Jwt;
    using System.Linq;
    using System.Security.Claims;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// A abstract class to define all IWS API service connection .
    /// </summary>
    public abstract class BaseAPIService
    {
        #region Fields

        /// <summary>
        ///  The validation used for API requests
        /// </summary>
        protected Validation validation;

        /// <summary>
        /// Plugin Context.
        /// </summary>
        protected IAPIContext context;

        #endregion

        #region Private Methods

        /// <summary>
        /// Check if access token is available. If not then requests new access token.
        /// </summary>
        /// <param name="orgCode">organzation code</param>
        /// <returns>boolean value of true or false</returns>
        private async Task<bool> AccessTokenAvailableAsync(string orgCode)
        {
            // This only checks that a token is stored, not whether it has expired. An expired
            // token shows up later as an error code on the request.
            if (string.IsNullOrEmpty(await context.GetAccessTokenFromDBAsync(orgCode)))
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Setups the Device Authentication
        /// </summary>
        /// <param name="orgCode">Full org url to log into</param>
        /// <returns>Returns errors, if there are any</returns>
        public async Task<Error> AuthenticateIfNeededAsync(string orgCode)
        {
            // The context is read from the current connection on every call, so a change of
            // connection takes effect here.
            context = OrganizationConnection.Instance.GetAPIContext();
            if (await AccessTokenAvailableAsync(orgCode))
            {
                return Error.IWSAPIAuthenticationSuccess;
            }
            else
            {
                return await context.AuthenticateAPIUserAsync(orgCode);
            }
        }

        /// <summary>
        /// retry API after fetching access token from org config
        /// </summary>
        /// <typeparam name="TResult">RemoteIWSAPIResponseTask generic class</typeparam>
        /// <param name="request">the function to execute</param>
        /// <param name="executeOnError">function that defines custom logic that must execute when there is unauthorized error and before API is retried; returns false to abort authentication</param>
        /// <param name="arg1">first parameter to request</param>
        /// <param name="token">cancellation token with request id</param>
        /// <returns></returns>
        private async Task<RemoteIWSAPIResponse<TResult>> ProcessRequestUsingBiometricAuth<TResult>(
            Func<string, CancellationToken, Task<RemoteIWSAPIResponse<TResult>>> request,
            Func<Error, Task<bool>> executeOnError,
            string arg1 = null,
            CancellationToken token = default(CancellationToken))
        {
            // Retries at most once. This path reacts only to PublishingAPISessionExpired, not to
            // IWSAPIErrorUnauthorized.
            RemoteIWSAPIResponse<TResult> result = await request(arg1, token);
            if (result.ErrorStatusCode == Error.PublishingAPISessionExpired)
            {
                Error fetchAccessTokenErrorStatus = await FetchAccessTokenFromOrgConfigAsync();
                if (fetchAccessTokenErrorStatus == Error.Ok)
                {
                    string accessToken = GetAccessTokenFromOrgConfig(OrganizationConnection.Instance);
                    // Validation is replaced with the token from the refreshed configuration
                    // before the single retry.
                    validation = new Validation(accessToken, true);
                    result = await request(arg1, token);
                }
                else
                {
                    // If the configuration refresh fails, the original response is returned
                    // carrying the refresh error code.
                    result.ErrorStatusCode = fetchAccessTokenErrorStatus;
                }
            }

            return result;
        }

        /// <summary>
        /// retry API after renewing access token
        /// </summary>
        /// <typeparam name="TResult">RemoteIWSAPIResponseTask generic class</typeparam>
        /// <param name="request">the function to execute</param>
        /// <param name="executeOnError">function that defines custom logic that must execute when there is unauthorized error and before API is retried; returns false to abort authentication</param>
        /// <param name="arg1">first parameter to request</param>
        /// <param name="token">cancellation token with request id</param>
        /// <returns></returns>
        private async Task<RemoteIWSAPIResponse<TResult>> ProcessRequestUsingOAuth<TResult>(
            Func<string, CancellationToken, Task<RemoteIWSAPIResponse<TResult>>> request,
            Func<Error, Task<bool>> executeOnError,
            string arg1 = null,
            CancellationToken token = default(CancellationToken))
        {
            context = OrganizationConnection.Instance.GetAPIContext();
            string currentConnectedOrgCode = OrganizationConnection.Instance.Configuration.Code;
            bool authenticateagain = true;
            Error reauthStatus = Error.UnknownGeneric;
            // The request runs once, and again at most once after re-authentication. Only
            // PublishingAPISessionExpired starts the recovery.
            RemoteIWSAPIResponse<TResult> result = await request(arg1, token);
            if (result.ErrorStatusCode == Error.PublishingAPISessionExpired)
            {
                // When the API is unreachable, the expired response is returned unchanged and no
                // login is tried.
                if (!await IsAPIAvailable())
                {
                    return result;
                }

                // The refresh token is tried first. The callback is asked only when the refresh
                // returns Unauthorized, and a false answer skips login, leaving reauthStatus as
                // UnknownGeneric. After any other refresh result, AuthenticateIfNeededAsync
                // returns success at once if a token is still stored.
                if (await GetAccessTokenUsingRefreshTokenAsync(currentConnectedOrgCode) ==
                Error.IWSAPIErrorUnauthorized)
                {
                    authenticateagain = await executeOnError?.Invoke(result.ErrorStatusCode);
                }

                if (authenticateagain)
                {
                    reauthStatus = await AuthenticateIfNeededAsync(currentConnectedOrgCode);
                }

                // The retry reads the token for the current connection's org code, which is the
                // code that was just re-authenticated.
                if (reauthStatus == Error.IWSAPIAuthenticationSuccess)
                {
                    string accessToken = await context.GetAccessTokenFromDBAsync(OrganizationConnection.Instance.Configuration.Code);
                    validation = new Validation(accessToken, true);
                    result = await request(arg1, token);
                }
                else
                {
                    // A new response carries only the error code. Any Result from the first call
                    // is discarded.
                    result = new RemoteIWSAPIResponse<TResult>();
                    result.ErrorStatusCode = reauthStatus;
                }
            }

            return result;
        }

        /// <summary>
        /// retry API after renewing access token
        /// </summary>
        /// <typeparam name="TResult">RemoteIWSAPIResponseTask generic class</typeparam>
        /// <param name="request">the function to execute</param>
        /// <param name="executeOnError">function that defines custom logic that must execute when there is unauthorized error and before API is retried; returns false to abort authentication</param>
        /// <param name="arg1">first parameter to request</param>
        /// <param name="token">cancellation token with request id</param>
        /// <returns></returns>
        private async Task<RemoteIWSAPIResponse<TResult>> ProcessRequestUsingDerivedCredentials<TResult>(
            Func<string, CancellationToken, Task<RemoteIWSAPIResponse<TResult>>> request,
            Func<Error, Task<bool>> executeOnError,
            string arg1 = null,
            CancellationToken token = default(CancellationToken))
        {
            context = OrganizationConnection.Instance.GetAPIContext();
            string currentConnectedOrgCode = OrganizationConnection.Instance.Configuration.Code;
            RemoteIWSAPIResponse<TResult> result;
            Error reauthStatus = Error.UnknownGeneric;

            result = await request(arg1, token);

            if (result.ErrorStatusCode == Error.PublishingAPISessionExpired)
            {
                // The callback is notified before the smart card login. Its return value is not
                // used on this step.
                await executeOnError?.Invoke(result.ErrorStatusCode);

                reauthStatus = await context.AuthenticateAPIUserAsync(currentConnectedOrgCode);
                // After a certificate failure the callback decides whether to try one password
                // login. A false answer turns the failure into IWSAPICancelled.
                if (reauthStatus == Error.CertificateAuthenticationFails)
                {
                    if (await executeOnError?.Invoke(reauthStatus))
                    {
                        // The fallback flag makes APIContext take the username and password path.
                        // It is reset straight afterwards so the next login uses the smart card
                        // again.
                        OrganizationConnection.Instance.IsUserAuthenticationInFallbackMode = true;
                        reauthStatus = await AuthenticateIfNeededAsync(currentConnectedOrgCode);
                        OrganizationConnection.Instance.IsUserAuthenticationInFallbackMode = false;
                    }
                    else
                    {
                        reauthStatus = Error.IWSAPICancelled;
                    }
                }

                if (reauthStatus == Error.IWSAPIAuthenticationSuccess)
                {
                    string accessToken = await context.GetAccessTokenFromDBAsync(OrganizationConnection.Instance.Configuration.Code);
                    validation = new Validation(accessToken, true);
                    result = await request(arg1, token);
                }
                else
                {
                    result = new RemoteIWSAPIResponse<TResult>();
                    result.ErrorStatusCode = reauthStatus;
                }
            }

            return result;
        }

        /// <summary>
        /// method to determine parameters -- used for publishsdk
        /// </summary>
        /// <typeparam name="TResult">RemoteIWSAPIResponseTask generic class</typeparam>
        /// <param name="request">the function to execute</param>
        /// <param name="executeOnError">function that defines custom logic that must execute when there is unauthorized error and before API is retried; returns false to abort authentication</param>
        /// <param name="arg1">first parameter to request</param>
        /// <param name="token">cancellation token with request id</param>
        /// <returns></returns>
        public async Task<RemoteIWSAPIResponse<TResult>> ProcessRequestForPublishSDK<TResult>(
          Func<string, CancellationToken, Task<RemoteIWSAPIResponse<TResult>>> request,
          Func<Error, Task<bool>> executeOnError,
          string arg1 = null,
          CancellationToken token = default(CancellationToken))
        {
            // Biometric authentication takes priority over the smart card setting, and OAuth is
            // used only when neither applies.
            if (DiContainer.Default.Resolve<IUserBiometricAuthentication>().IsAuthenticatedViaBiometric)
            {
                return await ProcessRequestUsingBiometricAuth(request, executeOnError, arg1, token);
            }
            else if (OrganizationConnection.Instance.Configuration.UserAuthMethod == UserAuthenticationMethod.SMARTCARD)
            {
                return await this.ProcessRequestUsingDerivedCredentials(request, executeOnError, arg1, token);
            }
            else
            {
                return await this.ProcessRequestUsingOAuth(request, executeOnError, arg1, token);
            }
        }

        /// <summary>
        /// Checks the access token for refresh token.
        /// </summary>
        /// <typeparam name="TResult">The type of value expected from the API call</typeparam>
        /// <param name="request">the function to execute</param>
        /// <param name="executeOnError">function that defines custom logic that must execute when there is unauthorized error and before API is retried; returns false to abort authentication</param>
        /// <param name="arg1">first parameter to request</param>
        /// <param name="arg2">second parameter to request</param>
        /// <param name="arg3">third parameter to request</param>
        /// <param name="arg4">fourth parameter to request</param>
        /// <param name="arg5">fiveth parameter to request</param>
        /// <param name="cancellationToken">cancellation token with request id</param>
        /// <returns>return response from api</returns>
        public async Task<RemoteIWSAPIResponse<TResult>> ProcessAPIRequest<TResult>(
            Func<string, string, string, string, string, CancellationToken, Task<RemoteIWSAPIResponse<TResult>>> request,
           Func<Error, Task<bool>> executeOnError,
            string arg1,
            string arg2 = null,
            string arg3 = null,
            string arg4 = null,
            string arg5 = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Same dispatch order as ProcessRequestForPublishSDK. The five-argument paths react to
            // IWSAPIErrorUnauthorized, while the single-argument ones react to
            // PublishingAPISessionExpired.
            if (DiContainer.Default.Resolve<IUserBiometricAuthentication>().IsAuthenticatedViaBiometric)
            {
                return await this.ProcessAPIRequestAPIUsingBiometricAuth(request, executeOnError, arg1, arg2, arg3, arg4, arg5, cancellationToken);
            }
            else if (OrganizationConnection.Instance.Configuration.UserAuthMethod == UserAuthenticationMethod.SMARTCARD)
            {
                return await this.ProcessAPIRequestAPIUsingDerivedCredentials(request, executeOnError, arg1, arg2, arg3, arg4, arg5, cancellationToken);
            }
            else
            {
                return await this.ProcessRequest(request, executeOnError, arg1, arg2, arg3, arg4, arg5, cancellationToken);
            }
        }

        /// <summary>
        /// retry API after fetching access token from org config
        /// </summary>
        /// <typeparam name="TResult">RemoteIWSAPIResponseTask generic class</typeparam>
        /// <param name="request">the function to execute</param>
        /// <param name="executeOnError">function that defines custom logic that must execute when there is unauthorized error and before API is retried; returns false to abort authentication</param>
        /// <param name="arg1">first parameter to request</param>
        /// <param name="arg2">second parameter to request</param>
        /// <param name="arg3">third parameter to request</param>
        /// <param name="arg4">fourth parameter to request</param>
        /// <param name="arg5">fiveth parameter to request</param> 
        /// <param name="cancellationToken">cancellation token with request id</param>
        /// <returns></returns>
        private async Task<RemoteIWSAPIResponse<TResult>> ProcessAPIRequestAPIUsingBiometricAuth<TResult>(
            Func<string, string, string, string, string, CancellationToken, Task<RemoteIWSAPIResponse<TResult>>> request,
            Func<Error, Task<bool>> executeOnError,
            string arg1,
            string arg2,
            string arg3 = null,
            string arg4 = null,
            string arg5 = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Retries at most once, after the org configuration has been refreshed.
            RemoteIWSAPIResponse<TResult> result = await request(arg1, arg2, arg3, arg4, arg5, cancellationToken);

            if (result.ErrorStatusCode == Error.IWSAPIErrorUnauthorized)
            {
                Error fetchAccessTokenErrorStatus = await FetchAccessTokenFromOrgConfigAsync();
                if (fetchAccessTokenErrorStatus == Error.Ok)
                {
                    result = await request(arg1, arg2, arg3, arg4, arg5, cancellationToken);
                }
                else
                {
                    result.ErrorStatusCode = fetchAccessTokenErrorStatus;
                }
            }

            return result;
        }

        /// <summary>
        /// retry API after renewing access token
        /// </summary>
        /// <typeparam name="TResult">RemoteIWSAPIResponseTask generic class</typeparam>
        /// <param name="request">the function to execute</param>
        /// <param name="executeOnError">function that defines custom logic that must execute when there is unauthorized error and before API is retried; returns false to abort authentication</param>
        /// <param name="arg1">first parameter to request</param>
        /// <param name="arg2">second parameter to request</param>
        /// <param name="arg3">third parameter to request</param>
        /// <param name="arg4">fourth parameter to request</param>
        /// <param name="arg5">fifth parameter to request</param>
        /// <param name="cancellationToken">cancellation token with request id</param>
        /// <returns></returns>
        private async Task<RemoteIWSAPIResponse<TResult>> ProcessAPIRequestAPIUsingDerivedCredentials<TResult>(
            Func<string, string, string, string, string, CancellationToken, Task<RemoteIWSAPIResponse<TResult>>> request,
            Func<Error, Task<bool>> executeOnError,
            string arg1,
            string arg2,
            string arg3 = null,
            string arg4 = null,
            string arg5 = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            context = OrganizationConnection.Instance.GetAPIContext();
            // Requests on this path take the org code as their first argument.
            string orgCode = arg1;
            Error reauthStatus = Error.UnknownGeneric;

            RemoteIWSAPIResponse<TResult> result = await request(arg1, arg2, arg3, arg4, arg5, cancellationToken);

            if (result.ErrorStatusCode == Error.IWSAPIErrorUnauthorized)
            {
                // The callback is asked before any smart card attempt. A false answer leaves
                // reauthStatus as UnknownGeneric, and that code is returned.
                if (await executeOnError?.Invoke(result.ErrorStatusCode))
                {
                    reauthStatus = await context.AuthenticateAPIUserAsync(orgCode);
                }

                if (reauthStatus == Error.CertificateAuthenticationFails)
                {
                    if (await executeOnError?.Invoke(reauthStatus))
                    {
                        OrganizationConnection.Instance.IsUserAuthenticationInFallbackMode = true;
                        reauthStatus = await AuthenticateIfNeededAsync(orgCode);
                        OrganizationConnection.Instance.IsUserAuthenticationInFallbackMode = false;
                    }
                    else
                    {
                        reauthStatus = Error.IWSAPICancelled;
                    }
                }

                if (reauthStatus == Error.IWSAPIAuthenticationSuccess)
                {
                    result = await request(arg1, arg2, arg3, arg4, arg5, cancellationToken);
                }
                else
                {
                    // The original response object is kept and only its error code is replaced.
                    result.ErrorStatusCode = reauthStatus;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the access token for refresh token.
        /// </summary>
        /// <typeparam name="TResult">The type of value expected from the API call</typeparam>
        /// <param name="request">the function to execute</param>
        /// <param name="executeOnError">function that defines custom logic that must execute when there is unauthorized error and before API is retried; returns false to abort authentication</param>
        /// <param name="arg1">first parameter to request</param>
        /// <param name="arg2">second parameter to request</param>
        /// <param name="arg3">third parameter to request</param>
        /// <param name="arg4">fourth parameter to request</param>
        /// <param name="arg5">fiveth parameter to request</param>
        /// <param name="cancellationToken">cancellation token with request id</param>
        /// <returns>return response from api</returns>
        public async Task<RemoteIWSAPIResponse<TResult>> ProcessRequest<TResult>(
            Func<string, string, string, string, string, CancellationToken, Task<RemoteIWSAPIResponse<TResult>>> request,
           Func<Error, Task<bool>> executeOnError,
            string arg1,
            string arg2,
            string arg3 = null,
            string arg4 = null,
            string arg5 = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Recovery runs only on IWSAPIErrorUnauthorized and skips the availability check. It
            // first tries the refresh token, then a login if the callback allows it, then one
            // retry.
            string eventOrgCode = arg1; // we are passing organization url as first paramter to method
            bool authenticateagain = true;
            Error reauthStatus = Error.UnknownGeneric;
            RemoteIWSAPIResponse<TResult> result = await request(arg1, arg2, arg3, arg4, arg5, cancellationToken);
            if (result.ErrorStatusCode == Error.IWSAPIErrorUnauthorized)
            {
                // Only an Unauthorized refresh result asks the callback. Any other result goes
                // straight to AuthenticateIfNeededAsync.
                if (await GetAccessTokenUsingRefreshTokenAsync(eventOrgCode) ==
                Error.IWSAPIErrorUnauthorized)
                {
                    authenticateagain = await executeOnError?.Invoke(result.ErrorStatusCode);
                }

                if (authenticateagain)
                {
                    reauthStatus = await AuthenticateIfNeededAsync(eventOrgCode);
                }

                if (reauthStatus == Error.IWSAPIAuthenticationSuccess)
                {
                    result = await request(arg1, arg2, arg3, arg4, arg5, cancellationToken);
                }
                else
                {
                    // A new response carries only the error code, so any Result from the failed
                    // call is not returned.
                    result = new RemoteIWSAPIResponse<TResult>();
                    result.ErrorStatusCode = reauthStatus;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the access token using refresh token.
        /// </summary>
        /// <param name="currentConnectedOrgCode">currentConnectedOrgCode</param>
        /// <returns>Error</returns>
        private async Task<Error> GetAccessTokenUsingRefreshTokenAsync(string currentConnectedOrgCode)
        {
            // The context is refreshed first because the refresh can run before any other method
            // has set it.
            context = OrganizationConnection.Instance.GetAPIContext();
            return await context.GetAccessTokenUsingRefreshTokenAsync(currentConnectedOrgCode);
        }

        /// <summary>
        /// check if api is available
        /// </summary>
        /// <returns>set if available or note</returns>
        private async Task<bool> IsAPIAvailable()
        {
            // Availability is always checked through the APIContext singleton, whichever context
            // GetAPIContext returns.
            return await APIContext.Instance.IsAPIAvailable();
        }

        /// <summary>
        /// Returns validation error code if api connection is not availble
        /// </summary>
        /// <typeparam name="TResult">return type</typeparam>
        /// <returns>appropriate error code</returns>
        private async Task<RemoteIWSAPIResponse<TResult>> ReturnErrorCodesForAPIAvailability<TResult>()
        {
            RemoteIWSAPIResponse<TResult> result = new RemoteIWSAPIResponse<TResult>();
            if (!await this.IsAPIAvailable())
            {
                result.ErrorStatusCode = Error.CannotConnect;
            }
            else
            {
                result.ErrorStatusCode = Error.Ok;
            }

            return result;
        }

        /// <summary>
        /// retry API after fetching access token from org config
        /// </summary>
        /// <typeparam name="TResult">RemoteIWSAPIResponseTask generic class</typeparam>
        /// <param name="request">the function to execute</param>
        /// <param name="executeOnError">function that defines custom logic that must execute when there is unauthorized error and before API is retried; returns false to abort authentication</param>
        /// <param name="arg1">first parameter to request</param>
        /// <param name="cancellationToken">cancellation token with request id</param>
        /// <returns></returns>
        public async Task<RemoteIWSAPIResponse<TResult>> ProcessRequestForCollaboration<TResult>(
            Func<string, CancellationToken, Task<RemoteIWSAPIResponse<TResult>>> request,
            Func<Error, Task<bool>> executeOnError,
            string arg1, CancellationToken cancellationToken = default(CancellationToken))
        {
            string currentConnectedOrgCode = arg1;
            // The availability check runs before the request. CannotConnect is returned without
            // sending anything.
            RemoteIWSAPIResponse<TResult> result = await this.ReturnErrorCodesForAPIAvailability<TResult>();
            if (result.ErrorStatusCode != Error.Ok)
            {
                return result;
            }

            result = await request(currentConnectedOrgCode, cancellationToken);

            if (result.ErrorStatusCode == Error.IWSAPIErrorUnauthorized)
            {
                // An unauthorized response triggers one configuration refresh and then a single
                // retry.
                Error fetchAccessTokenErrorStatus = await FetchAccessTokenFromOrgConfigAsync();
                if (fetchAccessTokenErrorStatus == Error.Ok)
                {
                    result = await request(currentConnectedOrgCode, cancellationToken);
                }
                else
                {
                    result.ErrorStatusCode = fetchAccessTokenErrorStatus;
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Fetches the access token from org configuration.
        /// </summary>
        /// <returns>Error server has been reached successfully</returns>
        public async Task<Error> FetchAccessTokenFromOrgConfigAsync()
        {
            try
            {
                // When there is no connection instance, nothing is refreshed but Ok is still
                // returned.
                if (OrganizationConnection.Instance != null)
                {
                    await OrganizationConnection.Instance.RefreshConfigurationForAccessTokenAsync();
                }

                return Error.Ok;
            }
            catch (GarvaRelException e)
            {
                Logger.Error("FetchAccessTokenFromOrgConfigAsync:" + e.Message);
                // A GarvaRelException keeps its own error code. Any other exception maps to
                // CollaborationLoadError.
                return e.Error;
            }
            catch (Exception e)
            {
                Logger.Error("FetchAccessTokenFromOrgConfigAsync:" + e.Message);
                return Error.CollaborationLoadError;
            }
        }

        /// <summary>
        /// Returns Org Access token using  org config
        /// </summary>
        /// <param name="orgCode">the current org url</param>
        /// <returns>the access token</returns>
        public async Task<string> GetAccessTokenAsync(string orgCode)
        {
            // Biometric users take the token from the org configuration. Everyone else goes
            // through the database, which may start an interactive login.
            if (OrganizationConnection.Instance.IsUserAuthenticatedViaBiometric)
            {
                return GetAccessTokenFromOrgConfig(OrganizationConnection.Instance);
            }

            return await GetAccessTokenFromDb(orgCode);
        }

        /// <summary>
        /// Gets the access token from org config.
        /// </summary>
        /// <param name="organizationConnection">organization connection</param>
        /// <returns>access token</returns>
        protected string GetAccessTokenFromOrgConfig(OrganizationConnection organizationConnection)
        {
            return organizationConnection.Configuration.ConfigIwsAccessToken;
        }

        /// <summary>
        /// Gets the access token from data base.
        /// </summary>
        /// <param name="orgCode">full url of the organization</param>
        /// <returns>returns the accesss token from database</returns>
        private async Task<string> GetAccessTokenFromDb(string orgCode)
        {
            // This may start an interactive login when no token is stored. It returns null if that
            // login does not succeed.
            var error = await AuthenticateIfNeededAsync(orgCode);

            if (error == Error.IWSAPIAuthenticationSuccess)
            {
                return await context.GetAccessTokenFromDBAsync(orgCode);
            }

            return null;
        }

        /// <summary>
        /// Retries the api after fetching access token from org config.
        /// </summary>
        /// <typeparam name="TResult">the return type as specified in the parameter</typeparam>
        /// <param name="request">the function to execute</param>
        /// <param name="executeOnError">function that defines custom logic that must execute when there is unauthorized error and before API is retried; returns false to abort authentication</param>
        /// <param name="arg1">first parameter to request</param> 
        /// <param name="token"> token for cancel request</param> 
        /// <returns>the error when processing request for self service</returns>
        public async Task<RemoteIWSAPIResponse<TResult>> ProcessRequestForSelfService<TResult>(
            Func<string, CancellationToken, Task<RemoteIWSAPIResponse<TResult>>> request,
            Func<Error, Task<bool>> executeOnError,
            string arg1 = null, CancellationToken token = default(CancellationToken))
        {
            RemoteIWSAPIResponse<TResult> result = await this.ReturnErrorCodesForAPIAvailability<TResult>();
            if (result.ErrorStatusCode != Error.Ok)
            {
                return result;
            }

            result = await request(arg1, token);

            if (result.ErrorStatusCode == Error.IWSAPIErrorUnauthorized)
            {
                Error fetchAccessTokenErrorStatus = await FetchAccessTokenFromOrgConfigAsync();
                if (fetchAccessTokenErrorStatus == Error.Ok)
                {
                    result = await request(arg1, token);
                }
                else
                {
                    result.ErrorStatusCode = fetchAccessTokenErrorStatus;
                }
            }

            return result;
        }

        /// <summary>
        /// Decode Service using jwtsecuritytoken classname
        /// </summary>
        /// <param name="accessToken">get access token</param>
        /// <returns>AccessTokenDecodedName</returns>
        protected AccessTokenDecodedName DecodeAccessToken(string accessToken)
        {
            AccessTokenDecodedName decodedToken = null;
            try
            {
                // Empty input, or anything without exactly three dot-separated parts such as
                // "a.b.c", returns null without parsing.
                if (string.IsNullOrWhiteSpace(accessToken))
                {
                    return decodedToken;
                }
                if (accessToken.Split('.').Length != 3)
                {
                    return decodedToken;
                }

                var handler = new JwtSecurityTokenHandler();
                JwtSecurityToken tokenS = handler.ReadJwtToken(accessToken);

                // First throws when a claim is missing, and that is caught below. Claim type names
                // must match case exactly.
                string username = tokenS.Claims.First(claim => claim.Type == "USERNAME").Value;
                string displayname = tokenS.Claims.First(claim => claim.Type == "DISPLAYNAME").Value;
                decodedToken = new AccessTokenDecodedName();
                decodedToken.USERNAME = username;
                decodedToken.DISPLAYNAME = displayname;
                return decodedToken;
            }
            catch (JsonSerializationException ex)
            {
                Logger.Info(ex.Message);
                return decodedToken;
            }
            catch (Exception ex)
            {
                Logger.Info(ex.Message);
                return decodedToken;
            }
        }
    }
}
