// The IWS sign-in service of the stand-in: the organizations' IWS user accounts (operators), the OAuth2 authorization
// codes (PKCE) handed out by the authorize endpoint, and the access and refresh tokens the token endpoint issues for them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GarvaRel.Stubs.Server
{
    // An IWS user of an organization. A PSS user registered with the same e-mail address is the account's operator
    // on the phone (VerifyUserDevice: IsOperator, OperatorId, OperatorUsername).
    public class IwsAccount
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public long OperatorId { get; set; }
        public string OrgCode { get; set; }
        // What the operator logs in to the SDK listener with (older IWS servers, see StandInServer.SdkListener).
        public string Password { get; set; }
    }

    // Who an IWS API request acts for: the holder of an operator sign-in token (Account set), or the PSS user whose
    // organization-configuration token it is (User set; Account set too when that user is an operator).
    public class IwsCaller
    {
        public string OrgCode { get; set; }
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public IwsAccount Account { get; set; }
        public User User { get; set; }
    }

    // A token the token endpoint issued, by grant type ("authorization_code" or "refresh_token").
    public class IwsGrant
    {
        public string OrgCode { get; set; }
        public string Username { get; set; }
        public string GrantType { get; set; }
        public string ClientId { get; set; }
        public DateTimeOffset Issued { get; set; }
    }

    public class IwsTokens
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public int ExpiresIn { get; set; }
    }

    public partial class Store
    {
        public static readonly TimeSpan IwsSignInTokenLifetime = TimeSpan.FromHours(1);

        private class AuthorizationCode
        {
            public IwsAccount Account;
            public string ClientId;
            public string RedirectUri;
            public string CodeChallenge;
            public DateTimeOffset Expires;
        }

        private class SignInToken
        {
            public IwsAccount Account;
            public string ClientId;
            public DateTimeOffset Expires;
        }

        private readonly Dictionary<string, AuthorizationCode> authorizationCodes = new Dictionary<string, AuthorizationCode>();
        private readonly Dictionary<string, SignInToken> signInAccessTokens = new Dictionary<string, SignInToken>();
        private readonly Dictionary<string, SignInToken> signInRefreshTokens = new Dictionary<string, SignInToken>();
        private readonly List<IwsGrant> grants = new List<IwsGrant>();
        private long nextOperatorId = 501;

        // How long a code from the authorize endpoint can be exchanged at the token endpoint.
        public TimeSpan AuthorizationCodeLifetime { get; set; } = TimeSpan.FromMinutes(1);

        public IReadOnlyList<IwsGrant> IwsGrants { get { lock (gate) return grants.ToList(); } }

        // The IWS management console's "add operator": an IWS account of the organization for the e-mail address.
        // A user who registers the address afterwards is the account's operator.
        public IwsAccount AddIwsAccount(string orgCode, string email, string username = null, string displayName = null)
        {
            var org = FindOrganizationByCode(orgCode) ?? throw new ArgumentException("No organization " + orgCode);
            lock (gate)
            {
                var account = new IwsAccount
                {
                    OrgCode = org.Code,
                    Email = email.Trim().ToLowerInvariant(),
                    Username = username ?? email.Trim().ToLowerInvariant(),
                    DisplayName = displayName ?? email.Substring(0, email.IndexOf('@')),
                };
                org.IwsAccounts.Add(account);
                NumberIwsAccounts();
                return account;
            }
        }

        // The accounts from data.json get their organization and operator id on first use. (Called under the gate.)
        private void NumberIwsAccounts()
        {
            foreach (var org in organizations)
            {
                foreach (var account in org.IwsAccounts)
                {
                    account.OrgCode = org.Code;
                    if (account.OperatorId == 0)
                    {
                        account.OperatorId = nextOperatorId++;
                    }
                }
            }
        }

        // Makes a newly registered user the operator of the organization's IWS account with the same address.
        // (Called under the gate.)
        private void LinkIwsAccount(User user, Organization org)
        {
            NumberIwsAccounts();
            var account = org.IwsAccounts.FirstOrDefault(a => string.Equals(a.Email, user.Email, StringComparison.OrdinalIgnoreCase));
            if (account != null)
            {
                user.IsOperator = true;
                user.OperatorId = account.OperatorId;
                user.OperatorUsername = account.Username;
            }
        }

        public IwsAccount FindIwsAccount(string orgCode, string username)
        {
            var org = FindOrganizationByCode(orgCode);
            lock (gate)
            {
                NumberIwsAccounts();
                return org?.IwsAccounts.FirstOrDefault(a => string.Equals(a.Username, username?.Trim(), StringComparison.OrdinalIgnoreCase));
            }
        }

        public IwsAccount FindIwsAccountByEmail(string orgCode, string email)
        {
            var org = FindOrganizationByCode(orgCode);
            lock (gate)
            {
                NumberIwsAccounts();
                return org?.IwsAccounts.FirstOrDefault(a => string.Equals(a.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
            }
        }

        public string CreateAuthorizationCode(IwsAccount account, string clientId, string redirectUri, string codeChallenge)
        {
            var code = NewKey(24);
            lock (gate)
            {
                authorizationCodes[code] = new AuthorizationCode
                {
                    Account = account,
                    ClientId = clientId,
                    RedirectUri = redirectUri,
                    CodeChallenge = codeChallenge,
                    Expires = DateTimeOffset.UtcNow + AuthorizationCodeLifetime
                };
            }
            return code;
        }

        // The authorization-code grant: the code is used up; it must not have expired, and the client, redirect URI
        // and PKCE verifier must match the authorize request. Null when refused.
        public IwsTokens RedeemAuthorizationCode(string code, string clientId, string redirectUri, string codeVerifier, string issuer)
        {
            AuthorizationCode issued;
            lock (gate)
            {
                if (code == null || !authorizationCodes.Remove(code, out issued))
                {
                    return null;
                }
            }
            if (issued.Expires <= DateTimeOffset.UtcNow || issued.ClientId != clientId
                || NormalizeRedirect(issued.RedirectUri) != NormalizeRedirect(redirectUri)
                || string.IsNullOrEmpty(codeVerifier) || CodeChallengeOf(codeVerifier) != issued.CodeChallenge)
            {
                return null;
            }
            return IssueSignInTokens(issued.Account, clientId, "authorization_code", issuer);
        }

        // The refresh-token grant: the refresh token is used up and replaced. Null when refused.
        public IwsTokens RedeemRefreshToken(string refreshToken, string clientId, string issuer)
        {
            SignInToken issued;
            lock (gate)
            {
                if (refreshToken == null || !signInRefreshTokens.TryGetValue(refreshToken, out issued) || issued.ClientId != clientId)
                {
                    return null;
                }
                signInRefreshTokens.Remove(refreshToken);
            }
            return IssueSignInTokens(issued.Account, clientId, "refresh_token", issuer);
        }

        private IwsTokens IssueSignInTokens(IwsAccount account, string clientId, string grantType, string issuer)
        {
            var now = DateTimeOffset.UtcNow;
            var expires = now + IwsSignInTokenLifetime;
            var accessToken = CreateJwt(new Dictionary<string, object>
            {
                { "iss", issuer },
                { "sub", account.Username },
                { "client_id", clientId },
                { "USERNAME", account.Username },
                { "DISPLAYNAME", account.DisplayName },
                { "OrgCode", account.OrgCode },
                { "jti", NewKey(12) },
                { "nbf", now.ToUnixTimeSeconds() },
                { "exp", expires.ToUnixTimeSeconds() }
            });
            var refreshToken = NewKey(32);
            lock (gate)
            {
                signInAccessTokens[accessToken] = new SignInToken { Account = account, ClientId = clientId, Expires = expires };
                signInRefreshTokens[refreshToken] = new SignInToken { Account = account, ClientId = clientId };
                grants.Add(new IwsGrant { OrgCode = account.OrgCode, Username = account.Username, GrantType = grantType, ClientId = clientId, Issued = now });
            }
            return new IwsTokens { AccessToken = accessToken, RefreshToken = refreshToken, ExpiresIn = (int)IwsSignInTokenLifetime.TotalSeconds };
        }

        // Ends the account's sign-in access tokens now, as their lifetime running out would; the refresh tokens stay valid.
        public void ExpireIwsSignInTokens(string orgCode, string username)
        {
            lock (gate)
            {
                foreach (var token in signInAccessTokens.Values.Where(t => t.Account.OrgCode == orgCode
                                                                         && string.Equals(t.Account.Username, username, StringComparison.OrdinalIgnoreCase)))
                {
                    token.Expires = DateTimeOffset.UtcNow;
                }
            }
        }

        // The caller behind an IWS API bearer token: an operator's sign-in token or a user's organization-configuration
        // token, while it has not expired. Null for any other token.
        public IwsCaller FindIwsCaller(string accessToken)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                return null;
            }
            lock (gate)
            {
                if (signInAccessTokens.TryGetValue(accessToken, out var signIn))
                {
                    return signIn.Expires > DateTimeOffset.UtcNow
                        ? new IwsCaller { OrgCode = signIn.Account.OrgCode, Username = signIn.Account.Username, DisplayName = signIn.Account.DisplayName, Account = signIn.Account }
                        : null;
                }
            }
            User user;
            lock (gate)
            {
                user = users.FirstOrDefault(u => u.IwsAccessToken == accessToken && u.IwsAccessTokenExpires > DateTimeOffset.UtcNow);
            }
            if (user == null)
            {
                return null;
            }
            return new IwsCaller
            {
                OrgCode = user.OrgCode,
                Username = user.Email,
                DisplayName = user.DisplayName,
                User = user,
                Account = user.IsOperator ? FindIwsAccount(user.OrgCode, user.OperatorUsername) : null
            };
        }

        private static string NormalizeRedirect(string uri)
        {
            return (uri ?? "").TrimEnd('/');
        }

        private static string CodeChallengeOf(string codeVerifier)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(codeVerifier)))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
