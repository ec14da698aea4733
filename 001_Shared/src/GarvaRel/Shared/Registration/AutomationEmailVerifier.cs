/*
 * Completes email verification locally, without contacting a server, by reading a prepared hash
 * and device id from the environment's email map. Verify overrides the stored device id with the
 * entry's Udid, saves a VerifiedEmail built from the entry and returns it at once. HasEmail lets
 * callers check the map first. Pause, Cancel, VerifyNow and SendAnotherEmailAsync do nothing.
 */
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using Shared.Interface;
using GarvaRel.Shared.Interface;

namespace GarvaRel.Shared.Registration
{
    public class AutomationEmailVerifier : IEmailVerifier
    {
        readonly string email;

        public static bool HasEmail(string email) => DiContainer.Default.Resolve<IEnvironment>().EmailHashes.ContainsKey(email);

        public AutomationEmailVerifier(string email)
        {
            // Lowercased, so Verify looks up the lowercase key, while HasEmail checks the key
            // exactly as passed in.
            this.email = email.ToLowerInvariant();
        }

        public async Task<VerifiedEmail> Verify()
        {
            var emailHashes = DiContainer.Default.Resolve<IEnvironment>().EmailHashes;

            var data = emailHashes[email];
            Settings.Instance.OverrideUdid(data.Udid);
            var ue = new VerifiedEmail(email, data.Hash, null, null, null);
            await DiContainer.Default.Resolve<IDao>().Insert(ue, user => user.Email.Equals(email));
            return ue;
        }

        public class UserAndDevice
        {
            public string Udid { get; set; }
            public string Hash { get; set; }
        }

        public void Cancel()
        {
        }

        public void Pause()
        {
        }

        public Task SendAnotherEmailAsync()
        {
            return Task.FromResult(false);
        }

        public void VerifyNow()
        {
        }
    }
}
