// The IWS product discovery and the IWS sign-in service (OAuth2 authorization code with PKCE) the operator features
// sign in with, and the bearer-token check of the IWS REST API.
//   GET  garvarel-iws/products/            the product list: URLs of the REST API, the authorize and the token endpoint
//   GET  garvarel-iws/connect/authorize    signs in the IWS user named by login_hint (what the user types into the
//                                          sign-in page), or the holder of the smart card whose certificate comes in
//                                          the Client-Cert header (RFC 9440, as a TLS-terminating proxy passes it on);
//                                          redirects to redirect_uri with code and state, or with error
//   POST garvarel-iws/connect/token        exchanges a code (with its PKCE verifier) or a refresh token for a JWT
//                                          carrying USERNAME and DISPLAYNAME, and a new refresh token
// The IWS REST API is served under IwsApiPath; its endpoints take the bearer token through AuthorizeIws.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace GarvaRel.Stubs.Server
{
    public static partial class StandInServer
    {
        // The REST API's path below the server's base URL (the products' UrlAPI): the client's Settings.UrlAPIVersion.
        public const string IwsApiPath = "garvarel-iws/api/v2";

        private const string AuthorizePath = "garvarel-iws/connect/authorize";
        private const string TokenPath = "garvarel-iws/connect/token";

        // Certificate sign-in errors, by the codes the client knows (ErrorCodes: Certificate*).
        private const string CertificateInvalidRedirectUri = "1020";
        private const string CertificateInvalidOrgCode = "1030";
        private const string CertificateMTLSNotConfigured = "2010";
        private const string CertificateInvalid = "2030";
        private const string CertificateUserNotFound = "3010";

        private static void MapIwsAuth(WebApplication app)
        {
            app.MapGet("garvarel-iws/products", (HttpContext context) =>
            {
                var baseUrl = BaseUrl(context.Request);
                return Results.Json(new IwsProducts
                {
                    SystemId = context.Request.Host.ToString(),
                    ServerTime = DateTime.UtcNow,
                    Products = new List<IwsProduct>
                    {
                        new IwsProduct
                        {
                            ID = "IWS",
                            Name = "GarvaRel IWS",
                            UrlAPI = baseUrl + "/" + IwsApiPath,
                            UrlAuthentication = baseUrl + "/" + AuthorizePath,
                            UrlToken = baseUrl + "/" + TokenPath
                        }
                    }
                });
            });

            app.MapGet(AuthorizePath, (HttpContext context, Store store) =>
            {
                var query = context.Request.Query;
                string redirectUri = query["redirect_uri"];
                string certificate = context.Request.Headers["Client-Cert"];
                var smartCard = !string.IsNullOrEmpty(certificate);
                if (string.IsNullOrEmpty(redirectUri) || !Uri.TryCreate(redirectUri, UriKind.Absolute, out _))
                {
                    return Results.Text(smartCard ? CertificateInvalidRedirectUri : "invalid redirect_uri", "text/plain", Encoding.UTF8, StatusCodes.Status400BadRequest);
                }
                IResult Redirect(params (string Key, string Value)[] parameters)
                {
                    var all = parameters.Append((Key: "state", Value: (string)query["state"])).Where(p => !string.IsNullOrEmpty(p.Value));
                    var separator = redirectUri.Contains('?') ? "&" : "?";
                    return Results.Redirect(redirectUri + separator + string.Join("&", all.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value))));
                }

                var tenant = ((string)query["acr_values"] ?? "").Split(' ').FirstOrDefault(v => v.StartsWith("tenant:", StringComparison.Ordinal));
                var org = store.FindOrganizationByCode(tenant?.Substring("tenant:".Length));
                if (org == null)
                {
                    return Redirect(("error", smartCard ? CertificateInvalidOrgCode : "invalid_request"));
                }
                if (query["response_type"] != "code")
                {
                    return Redirect(("error", "unsupported_response_type"));
                }
                if (string.IsNullOrEmpty(query["code_challenge"]) || query["code_challenge_method"] != "S256")
                {
                    return Redirect(("error", "invalid_request"));
                }

                IwsAccount account;
                if (smartCard)
                {
                    var auth = org.Settings.OtherSettings.TryGetValue("Auth", out var value) ? value ?? "" : "";
                    if (!auth.Split(',').Any(a => a.Trim().Equals("CAC", StringComparison.OrdinalIgnoreCase)))
                    {
                        return Redirect(("error", CertificateMTLSNotConfigured));
                    }
                    var card = ReadClientCertificate(certificate);
                    if (card == null || card.NotBefore > DateTime.Now || card.NotAfter < DateTime.Now)
                    {
                        return Redirect(("error", CertificateInvalid));
                    }
                    account = store.FindIwsAccount(org.Code, card.GetNameInfo(X509NameType.SimpleName, false))
                              ?? store.FindIwsAccountByEmail(org.Code, card.GetNameInfo(X509NameType.EmailName, false));
                    if (account == null)
                    {
                        return Redirect(("error", CertificateUserNotFound));
                    }
                }
                else
                {
                    string username = query["login_hint"];
                    if (string.IsNullOrEmpty(username))
                    {
                        return Results.Text($"<html><body><h1>{org.Name}</h1><form method=\"get\">User name <input name=\"login_hint\"/>"
                                            + "<button>Sign in</button></form></body></html>", "text/html", Encoding.UTF8);
                    }
                    account = store.FindIwsAccount(org.Code, username);
                    if (account == null)
                    {
                        return Redirect(("error", "access_denied"), ("error_description", $"{username} is not a user of {org.Name}."));
                    }
                }
                var code = store.CreateAuthorizationCode(account, query["client_id"], redirectUri, query["code_challenge"]);
                Console.WriteLine($"[iws] {account.Username} signed in to {org.Code} ({(smartCard ? "smart card" : "user name")})");
                return Redirect(("code", code));
            });

            app.MapPost(TokenPath, async (HttpContext context, Store store) =>
            {
                if (!context.Request.HasFormContentType)
                {
                    return TokenError("invalid_request", "The token request is a form.");
                }
                var form = await context.Request.ReadFormAsync();
                var issuer = BaseUrl(context.Request);
                IwsTokens tokens;
                switch ((string)form["grant_type"])
                {
                    case "authorization_code":
                        tokens = store.RedeemAuthorizationCode(form["code"], form["client_id"], form["redirect_uri"], form["code_verifier"], issuer);
                        break;
                    case "refresh_token":
                        tokens = store.RedeemRefreshToken(form["refresh_token"], form["client_id"], issuer);
                        break;
                    default:
                        return TokenError("unsupported_grant_type", "Unknown grant_type.");
                }
                if (tokens == null)
                {
                    return TokenError("invalid_grant", "The code or refresh token is not valid for this client.");
                }
                return Results.Json(new Dictionary<string, object>
                {
                    { "access_token", tokens.AccessToken },
                    { "refresh_token", tokens.RefreshToken },
                    { "token_type", "Bearer" },
                    { "expires_in", tokens.ExpiresIn }
                });
            });
        }

        // Endpoint filter of the IWS REST API: the bearer token must be a valid sign-in or organization-configuration
        // token (else 401); the endpoint reads the caller with CurrentIwsCaller.
        public static async ValueTask<object> AuthorizeIws(EndpointFilterInvocationContext invocation, EndpointFilterDelegate next)
        {
            var context = invocation.HttpContext;
            string authorization = context.Request.Headers.Authorization;
            var token = authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? authorization.Substring("Bearer ".Length).Trim()
                : null;
            var caller = context.RequestServices.GetRequiredService<Store>().FindIwsCaller(token);
            if (caller == null)
            {
                return Results.Json(new Dictionary<string, string> { { "Message", "Authorization has been denied for this request." } },
                                    statusCode: StatusCodes.Status401Unauthorized);
            }
            context.Items[typeof(IwsCaller)] = caller;
            return await next(invocation);
        }

        public static IwsCaller CurrentIwsCaller(HttpContext context)
        {
            return (IwsCaller)context.Items[typeof(IwsCaller)];
        }

        private static IResult TokenError(string error, string description)
        {
            return Results.Json(new Dictionary<string, string> { { "error", error }, { "error_description", description } },
                                statusCode: StatusCodes.Status400BadRequest);
        }

        // RFC 9440: the DER certificate in base64 between colons.
        private static X509Certificate2 ReadClientCertificate(string header)
        {
            try
            {
                return X509CertificateLoader.LoadCertificate(Convert.FromBase64String(header.Trim().Trim(':')));
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                return null;
            }
        }
    }
}
