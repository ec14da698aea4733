/*
 * Wraps the PSS calls used during registration: creating and checking an email registration,
 * discovering the regional PSS URL by mapped domain or by organization code, and verifying a
 * user's device. Each method builds a body or route values and awaits the server. On a non-OK
 * response it logs a warning and throws RemoteReturnedNotOkException; otherwise it returns the
 * result. Emails and organization codes are Base64-encoded through TextUtils before they are sent.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Network.DataTransfer;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Network
{
    public class RegistrationService
    {

        private readonly PssServer server;

        /// <summary>
        /// A null pssUrl throws NullReferenceException when Length is read. An empty URL gives a
        /// server built with an empty URL, and so does any other URL passed through unchanged.
        /// </summary>
        public RegistrationService(string pssUrl = "")
        {

            if (pssUrl.Length > 0)
            {
                server = new PssServer(pssUrl);
            }
            else
            {
                server = new PssServer("");
            }
        }

        public async Task<string> RegisterWithEmail(string email, string udid, CancellationToken token = default(CancellationToken))
        {
            var body = new RemoteEmailRegistration { email = email, udid = udid };

            var result = await server.PostAsync<RegistrationKey>("api/users/createemail", null, body, token);
            if (!result.IsOkResponse())
            {
                Logger.Warn($"Email Verification/Confirmation Failed - {result.StatusCodeString}");
                throw RemoteReturnedNotOkException.FromResponse(result);
            }

            // Only the email registration key is returned from the registration result.
            return result.Result.EmailRegistrationKey;
        }

        public async Task<CheckOnEmail> VerifyEmail(string email, string registrationKey, CancellationToken token = default(CancellationToken))
        {
            // The dictionary keys match the {registrationKey} and {email} placeholders in the
            // route. The email is sent Base64-encoded and the key is sent as given.
            var parameters = new Dictionary<string, object>
            {
                {"registrationKey", registrationKey},
                {"email", TextUtils.Base64Encode(email)}
            };

            var result = await server.GetAsync<CheckOnEmail>("api/users/CheckOnEmailVerification/{registrationKey}/{email}",parameters, token);
            if (!result.IsOkResponse())
            {
                Logger.Warn($"Email Verification/Confirmation Failed - {result.StatusCodeString}");
                throw RemoteReturnedNotOkException.FromResponse(result);
            }
            return result.Result;
        }

        public async Task<RegionalPssInfo> DiscoverPSSUrlViaMappedDomain(string accessKey, string email, CancellationToken token)
        {
            Logger.Info("Discover PSS Url (mapped domains)");

            // The access key is sent unchanged, and only the email is encoded.
            var body = new DiscoverPSSMappedDomain
                { accessKey = accessKey, emailAddressBase64 = TextUtils.Base64Encode(email) };

            var result = await server.PostAsync<RegionalPssInfo>("api/users/discoverpssurlViaMappedDomain", null, body, token);

            if (!result.IsOkResponse())
            {
                Logger.Warn($"Discover PSS Url (mapped domains) failed - {result.StatusCodeString}");
                throw RemoteReturnedNotOkException.FromResponse(result);
            }
            return result.Result;
        }

        public async Task<RegionalPssInfo> DiscoverPSSUrlViaOrgCode(string accessKey, string orgCode, CancellationToken token)
        {
            Logger.Info("Discover PSS Url via org code");

            var body = new DiscoverPSSViaOrgCode
                { accessKey = accessKey, orgCodeBase64 = TextUtils.Base64Encode(orgCode) };

            var result = await server.PostAsync<RegionalPssInfo>("api/users/discoverpssurlviaorgcode", null, body, token);

            if (!result.IsOkResponse())
            {
                Logger.Warn($"Discover PSS Url failed - {result.StatusCodeString}");
                throw RemoteReturnedNotOkException.FromResponse(result);
            }
            return result.Result;
        }


        public async Task<Registration.OrganizationUser> VerifyUserDevice(string deviceType, string keyName, string accessKey, string timeStamp,
            string email, string orgCode, CancellationToken token)
            {
            Logger.Info("Verifying device address");

            // The device type, key name, access key and timestamp are sent as given, with no
            // formatting or validation here.
            var body = new VerifyDevice
            {
                deviceType = deviceType,
                keyName = keyName,
                accessKey= accessKey,
                timestamp = timeStamp,
                // encode these two strings
                emailAddressBase64 = TextUtils.Base64Encode(email),
                orgCodeBase64 = TextUtils.Base64Encode(orgCode)
            };

            var result = await server.PostAsync<VerifyDeviceAddressResult>("api/users/VerifyUserDevice", null, body, token);

            if (!result.IsOkResponse())
            {
                Logger.Warn($"Verify Device Address Failed - {result.StatusCodeString}");
                throw RemoteReturnedNotOkException.FromResponse(result);
            }
            // Map converts the wire result into the registration model's OrganizationUser.
            return result.Result.Map();
        }

        /// <summary>
        /// The token is encoded as UTF-8 and then as standard Base64, so "ab" becomes "YWI=". A
        /// null token throws from GetBytes.
        /// </summary>
        private static string EncodeOrganizationToken(string organizationToken)
        {
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(organizationToken));
        }
    }
}
