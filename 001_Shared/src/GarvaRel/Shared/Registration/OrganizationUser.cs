/*
 * Holds a registered user's identity and auth token and performs two login flows that find the
 * user's regional PSS and verify the device. Both flows discover a PSS URL first, build a
 * RegistrationService for it and call VerifyUserDevice. They store the discovered URL in Settings
 * only after verification returns. AuthToken is kept out of JSON; EncryptedAuthToken is the
 * serialized form and decrypts on assignment.
 */
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;
using Newtonsoft.Json;
using GarvaRel.Shared.ErrorManagement;

namespace GarvaRel.Shared.Registration
{
    public class OrganizationUser
    {
        [JsonIgnore]
        public string AuthToken { get;  set; }

        public bool IsOperator { get; set; }

        public long OperatorId { get; set; }

        public string OperatorUserName { get; set; }

        public string Pin { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// The getter always encrypts with Encrypt. When UsedNewAlgoForAuthToken is false the
        /// setter reads the value with Decrypt_ECB, then passes the plain text through Encrypt and
        /// Decrypt before assigning it.
        /// </summary>
        public string EncryptedAuthToken
        {
            get => new Encryption().Encrypt(AuthToken);
            set
            {
                var encryption = new Encryption();
                if (Settings.Instance.UsedNewAlgoForAuthToken)
                {
                    AuthToken = encryption.Decrypt(value);
                    return;
                }

                var tmp = encryption.Decrypt_ECB(value);
                var a = encryption.Encrypt(tmp);
                AuthToken = encryption.Decrypt(a);
            }
        }

        //Authentication function for which additional registration will be performed                        
        public static async Task<OrganizationUser> Login(VerifiedEmail verifiedEmail, CancellationToken token = default(CancellationToken))
        {
            // Created with an empty base URL since the PSS URL is only known once discovery
            // returns.
            var remote = new RegistrationService("");

            try
            {
                var remotePSSInfo = await remote.DiscoverPSSUrlViaMappedDomain(verifiedEmail.SignedAccessKey, verifiedEmail.Email, token);
                remote = new RegistrationService(remotePSSInfo.PSSUrl);
                OrganizationUser user = await remote.VerifyUserDevice("Email", verifiedEmail.SignedAccessDbKey, verifiedEmail.SignedAccessKey,
                                                                                                               verifiedEmail.TimeStamp, verifiedEmail.Email, remotePSSInfo.OrgCode, token);
                // The global URL is changed only after VerifyUserDevice succeeds, so a failed
                // login leaves it as it was.
                Settings.Instance.RemotePssUrl = remotePSSInfo.PSSUrl;
                return user;
            }
            catch (RemoteReturnedNotOkException e)
            {
                // Unmapped domains and inactive users return null instead of throwing; any other
                // server error is rethrown to the caller.
                if (e.Error == Error.FailedToDiscoverPssUrlViaMappedDomain)
                {
                    Logger.Info($"Email domain not mapped. Response from PSS: {e.Message}");
                    return null;
                }
                if (e.Error == Error.UserNotActive)
                {
                    Logger.Info($"User not active. Response from PSS: {e.Message}");
                    return null;
                }
                throw e;
            }
        }

        //Authentication function for which additional registration will be performed OR required when the "Search by Org Code" search is performed
        public static async Task<OrganizationUser> Login(VerifiedEmail verifiedEmail, string orgCode, CancellationToken token = default(CancellationToken))
        {
            string strRemotePss = "";
            var dao = DiContainer.Default.Resolve<IDao>();
            // when upgrading from an older app version
            if (Settings.Instance.UpgradeToNewRegistrationFlow && string.IsNullOrEmpty(verifiedEmail.SignedAccessKey))
            {
                // Only when upgrading and no signed key is stored: fetches keys by email and hash,
                // and replaces and stores the verified email only if a key comes back; otherwise
                // the keyless object is used below.
                var remote = new RegistrationService("");
                var checkOnEmail = await remote.VerifyEmail(verifiedEmail.Email, verifiedEmail.Hash);
                if(checkOnEmail != null && !string.IsNullOrEmpty(checkOnEmail.SignedAccessKey))
                {
                    verifiedEmail = new VerifiedEmail(verifiedEmail.Email, verifiedEmail.Hash, checkOnEmail.SignedAccessDbKey, checkOnEmail.SignedAccessKey, checkOnEmail.TimeStamp);
                    await dao.Insert(verifiedEmail, ue => ue.Email.Equals(verifiedEmail.Email));
                }
            }

            // A stored organization with this email and code supplies the base URL for discovery;
            // otherwise discovery starts from an empty URL.
            var org = await dao.Find<Organization>(o => o.VerifiedEmailId == verifiedEmail.Id && o.Code == orgCode);
            if(org != null && !string.IsNullOrEmpty(org.RemotePssUrl))
            {
                strRemotePss = org.RemotePssUrl;
            }

            var service = new RegistrationService(strRemotePss);
            var pssInfo = await service.DiscoverPSSUrlViaOrgCode(verifiedEmail.SignedAccessKey, orgCode, token);
            strRemotePss = pssInfo.PSSUrl;
            
            var reg = new RegistrationService(strRemotePss);
            OrganizationUser user = await reg.VerifyUserDevice("Email", verifiedEmail.SignedAccessDbKey, verifiedEmail.SignedAccessKey,
                                                                                                           verifiedEmail.TimeStamp, verifiedEmail.Email, orgCode, token);
            // Unlike the domain flow, errors are not caught here and reach the caller.
            Settings.Instance.RemotePssUrl = pssInfo.PSSUrl;
            return user;
        }
    }
}
