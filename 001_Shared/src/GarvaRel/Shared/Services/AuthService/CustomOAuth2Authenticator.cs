/*
 * Extends the Xamarin.Auth OAuth2 flow with PKCE and tenant selection. While the initial authorize
 * URL is built, a random code verifier is generated, and its S256 challenge, the tenant and extra
 * options are added to the query. When the redirect brings back an authorization code, the code
 * and the stored verifier are exchanged at the APIContext token endpoint. The resulting properties
 * go to the base class, or an error is raised through OnError. A separate method posts refresh or
 * org-change requests to the same endpoint and maps the HTTP status to an Error code.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Network.IWSAPI;
using Newtonsoft.Json;
using Xamarin.Auth;

namespace GarvaRel.Shared.Services.AuthService
{
    public class CustomOAuth2Authenticator : OAuth2Authenticator
    {
        /// <summary>
        /// Static, so every instance shares one tenant value. It must be set before the initial URL
        /// is built, because OnCreatingInitialUrl reads it there.
        /// </summary>
        public static string Tenant;
        /// <summary>
        /// Written by CreateCodeChallenge while the authorize URL is built and read when the code
        /// is exchanged, so both steps must run on the same instance, in that order.
        /// </summary>
        string _codeVerifier;
        public CustomOAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false) : base(clientId, scope, authorizeUrl, redirectUrl, getUsernameAsync, isUsingNativeUI)
        {
        }

        public CustomOAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false) : base(clientId, clientSecret, scope, authorizeUrl, redirectUrl, accessTokenUrl, getUsernameAsync, isUsingNativeUI)
        {
        }

        public override Task<Uri> GetInitialUrlAsync(Dictionary<string, string> custom_query_parameters = null)
        {
            return base.GetInitialUrlAsync(custom_query_parameters);
        }

        protected override void OnCreatingInitialUrl(IDictionary<string, string> query)
        {
            query.Add("acr_values", "tenant:" + Tenant);
            // Generating the challenge also stores the matching verifier in _codeVerifier for the
            // later token request.
            query.Add("code_challenge", CreateCodeChallenge());
            query.Add("code_challenge_method", "S256");
            query.Add("supportRememberMe", "false");      
        }

        protected override async void OnRedirectPageLoaded(Uri url, IDictionary<string, string> query, IDictionary<string, string> fragment)
        {
            // Only a redirect carrying an authorization code is handled here; any other redirect
            // goes to the base implementation.
            if (query.ContainsKey("code"))
            {
               
                Dictionary<string, string> parameters = new Dictionary<string, string>();

                parameters.Add("grant_type",APIContext.Instance.GrantType);
                parameters.Add("code", query["code"]);
              
                parameters.Add("redirect_uri", APIContext.Instance.RedirectionEndpoint.ToString().Replace("///", "//"));
                parameters.Add("client_id", APIContext.Instance.ClientId);
                parameters.Add("code_verifier", _codeVerifier);

                Dictionary<string, string> accessTokenResult;
                try
                {
                    // Any exception during the exchange is reported through OnError with its
                    // message, and handling stops there.
                    accessTokenResult = await CustomRequestAccessTokenAsync(parameters);
                }
                catch (Exception ex)
                {
                    base.OnError(ex.Message);
                    return;
                }

                // A null result means the token endpoint did not answer 200 OK.
                if (accessTokenResult != null)
                {
                    // The whole parsed JSON object becomes the account properties passed to the
                    // base class.
                    OnRetrievedAccountProperties(accessTokenResult);
                }
                else
                {
                    base.OnError("Expected Access Token in response, but did not receive one.");
                }
            }
            else
            {
                base.OnRedirectPageLoaded(url, query, fragment);
            }
        }

        async Task<Dictionary<string, string>> CustomRequestAccessTokenAsync(Dictionary<string, string> body)
        {
            using (var content = new FormUrlEncodedContent(body))
            using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");

                HttpResponseMessage response = await client.PostAsync(APIContext.Instance.AccessTokenEndPoint, content);

                Logger.Verbose("#### Access Token request status code: " + response.StatusCode.ToString());
                Logger.Verbose("#### Access Token request grant type: " + body["grant_type"]);

                // Any status other than 200 returns null without reading the body; a 200 body is
                // parsed as a JSON object of string values.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string accessTokenResponseAsString = await response.Content.ReadAsStringAsync();

                    Dictionary<string, string> accessTokenResponse =
                        JsonConvert.DeserializeObject<Dictionary<string, string>>(accessTokenResponseAsString);

                    return accessTokenResponse;
                }
                return null;
            }
        }

        /// <summary>
        /// Does not turn HTTP errors into exceptions. A 200 sets Result and IWSAPIResponseSuccess,
        /// 400 and 401 map to IWSAPIErrorUnauthorized with no Result, and any other status maps to
        /// UnknownGeneric. Exceptions from PostAsync are not caught here.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<Dictionary<string, string>>> GetAccessTokenUsingRefreshTokenOrChangeOrg(Dictionary<string, string> requestBody)
        {
            using (var content = new FormUrlEncodedContent(requestBody))
            using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");

                HttpResponseMessage response = await client.PostAsync(APIContext.Instance.AccessTokenEndPoint, content);

                var responseBody = new RemoteIWSAPIResponse<Dictionary<string, string>>();

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string accessTokenResponseAsString = await response.Content.ReadAsStringAsync();

                    responseBody.Result =
                        JsonConvert.DeserializeObject<Dictionary<string, string>>(accessTokenResponseAsString);

                    responseBody.ErrorStatusCode = Error.IWSAPIResponseSuccess;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest ||
                    response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    responseBody.ErrorStatusCode = Error.IWSAPIErrorUnauthorized;
                } else
                {
                    responseBody.ErrorStatusCode = Error.UnknownGeneric;
                }
                return responseBody; 
            }
        }

        string CreateCodeChallenge()
        {
            // Thirty-two random bytes encode to 44 Base64 characters ending in one '='. The
            // URL-safe replacements and the padding removal leave a 43-character verifier.
            var randomBytes = new byte[32];
            new RNGCryptoServiceProvider().GetBytes(randomBytes);

            _codeVerifier = Convert.ToBase64String(randomBytes).Replace('+', '-')
                                                     .Replace('/', '_')
                                                     .Replace("=", "");

            // The challenge is the SHA-256 of the verifier's UTF-8 bytes, encoded the same
            // URL-safe way; the 32-byte hash also becomes 43 characters.
            SHA256Managed crypt = new SHA256Managed();
            crypt.ComputeHash(Encoding.UTF8.GetBytes(_codeVerifier));

            return Convert.ToBase64String(crypt.Hash).Replace('+', '-')
                                              .Replace('/', '_')
                                              .Replace("=", "");
        }
    }
}
