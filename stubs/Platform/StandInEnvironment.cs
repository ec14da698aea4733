// Stands in for the app projects' IEnvironment (Shared.Interface): the device's platform, folders and system browser.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using GarvaRel.Shared;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Services.AuthService;
using GarvaRel.Shared.Utils;
using Shared.Interface;

namespace GarvaRel.Stubs.Platform
{
    public class StandInEnvironment : IEnvironment
    {
        private const int MaxRedirects = 10;

        private readonly string workingFolder;
        private readonly string documentsFolder;

        // "Android" or "iOS": the shared code branches on these two names.
        public static string Platform { get; set; } = "Android";

        // The platform's code: the PSS "appCode" header and the prefix of the error codes shown to the user.
        public static string Code { get; set; } = "A";

        public static string DeviceManufacturer { get; set; } = "Generic";

        public static bool DebugBuild { get; set; }

        // Test-automation e-mail addresses that register without a verification mail (AutomationEmailVerifier), by lower-case address.
        public static Dictionary<string, AutomationEmailVerifier.UserAndDevice> AutomationEmails { get; set; } = new Dictionary<string, AutomationEmailVerifier.UserAndDevice>();

        // The IWS user name the operator types into the sign-in page (sent as login_hint); null: the page is left unanswered.
        public static string OAuthUsername { get; set; }

        // The smart card in the reader: the client certificate presented to the smart-card sign-in page; null when no card is inserted.
        public static System.Security.Cryptography.X509Certificates.X509Certificate2 SmartCardCertificate { get; set; }

        public StandInEnvironment(string workingFolder)
        {
            this.workingFolder = Path.GetFullPath(workingFolder);
            documentsFolder = Path.Combine(this.workingFolder, "Documents");
            Directory.CreateDirectory(this.workingFolder);
            Directory.CreateDirectory(documentsFolder);
        }

        public Dictionary<string, AutomationEmailVerifier.UserAndDevice> EmailHashes => AutomationEmails;

        public bool IsDEBUG => DebugBuild;

        public string WorkingFolderPath() => workingFolder;

        public string WorkingDocumentsPath() => documentsFolder;

        public bool IsRefreshScreenRequired() => false;

        public void WriteToConsole(string value) => Console.WriteLine(value);

        public string PlatformCode() => Code;

        public string PlatformName() => Platform;

        public string Manufacturer() => DeviceManufacturer;

        // The system browser: opens the authorize page and follows its redirects until it reaches the app's redirect URL,
        // which it hands to the authenticator (the browser's "page loaded" callback on a phone). The user's sign-in is
        // OAuthUsername, sent with the first request; a page that stops short of the redirect (a sign-in form) cannot be
        // filled in here: the authenticator then gets an error redirect.
        public void OAuthLogin(CustomOAuth2Authenticator authenticator)
        {
            _ = BrowseOAuthAsync(authenticator);
        }

        private static async Task BrowseOAuthAsync(CustomOAuth2Authenticator authenticator)
        {
            Uri redirect = null;
            try
            {
                var url = await authenticator.GetInitialUrlAsync();
                if (!string.IsNullOrEmpty(OAuthUsername))
                {
                    url = new Uri(url.OriginalString + "&login_hint=" + Uri.EscapeDataString(OAuthUsername));
                }
                var redirectText = HttpUtility.ParseQueryString(url.Query)["redirect_uri"];
                redirect = string.IsNullOrEmpty(redirectText) ? null : new Uri(redirectText);
                using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                {
                    for (int i = 0; i <= MaxRedirects; i++)
                    {
                        if (!IsWebUrl(url) || (redirect != null && SameEndpoint(url, redirect)))
                        {
                            authenticator.OnPageLoaded(url);
                            return;
                        }
                        using (var response = await client.GetAsync(url))
                        {
                            if (response.Headers.Location == null)
                            {
                                FailOAuth(authenticator, redirect, $"{url.GetLeftPart(UriPartial.Path)} answered {(int)response.StatusCode} without redirecting to the app");
                                return;
                            }
                            url = new Uri(url, response.Headers.Location);
                        }
                    }
                }
                FailOAuth(authenticator, redirect, "too many redirects");
            }
            catch (Exception e)
            {
                FailOAuth(authenticator, redirect, e.Message);
            }
        }

        private static void FailOAuth(CustomOAuth2Authenticator authenticator, Uri redirect, string reason)
        {
            Logger.Error("OAuth browser: " + reason);
            if (redirect != null)
            {
                authenticator.OnPageLoaded(new Uri(redirect.GetLeftPart(UriPartial.Path) + "?error=access_denied&error_description=" + Uri.EscapeDataString(reason)));
            }
        }

        private static bool SameEndpoint(Uri a, Uri b) =>
            string.Equals(a.GetLeftPart(UriPartial.Path).TrimEnd('/'), b.GetLeftPart(UriPartial.Path).TrimEnd('/'), StringComparison.OrdinalIgnoreCase);

        // Loads the smart-card sign-in page presenting the card's certificate, following redirects, and hands the app's
        // redirect URL to the API context. Over plain HTTP the certificate goes in the Client-Cert header (RFC 9440), as
        // a TLS-terminating proxy passes it on.
        public async Task SmartCardAuthenticationAsync(Uri uri)
        {
            if (SmartCardCertificate == null)
            {
                throw new GarvaRelException(Error.CertificateAuthCancelled);
            }
            var handler = new HttpClientHandler { AllowAutoRedirect = false };
            handler.ClientCertificates.Add(SmartCardCertificate);
            using (var client = new HttpClient(handler))
            {
                client.DefaultRequestHeaders.Add("Client-Cert", ":" + Convert.ToBase64String(SmartCardCertificate.RawData) + ":");
                var url = uri;
                for (int i = 0; i < MaxRedirects && IsWebUrl(url); i++)
                {
                    using (var response = await client.GetAsync(url))
                    {
                        if (response.Headers.Location == null)
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                throw new GarvaRelException(Error.CertificateAuthenticationFails);
                            }
                            return;
                        }
                        url = new Uri(url, response.Headers.Location);
                    }
                }
                if (!IsWebUrl(url))
                {
                    OrganizationConnection.Instance.GetAPIContext().OnPageLoading(url);
                }
            }
        }

        private static bool IsWebUrl(Uri url) => url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps;
    }
}
