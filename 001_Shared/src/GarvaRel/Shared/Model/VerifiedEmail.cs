/*
 * Stored verified email record, unique by lower-cased address, with the registration key, signed
 * keys and timestamp kept for it. Hash is copied from the signed access key at construction.
 */
using GarvaRel.Shared.Db;
using GarvaRel.Shared.Utils;
using SQLite;

namespace GarvaRel.Shared.Model
{
    [Table("verified_email")]
    public class VerifiedEmail : Entity
    {
        private string email;

        [Unique]
        public string Email
        {
            // Lower-casing on both get and set keeps the unique column and lookups
            // case-insensitive, so a mixed-case value is stored and returned in lower case.
            get { return email.ToLower(); }
            set { email = value.ToLower(); }
        }
        public string Hash { get; set; }
        
        public string EmailRegistrationKey { get; set; }

        public string SignedAccessDbKey { get; set; }

        public string SignedAccessKey { get; set; }

        public string TimeStamp { get; set; }

        public VerifiedEmail(string email, string emailRegistrationKey, string signedAccessDbKey = null, string signedAccessKey = null, string timeStamp = null)
        {
            Email = email;
            EmailRegistrationKey = emailRegistrationKey;
            SignedAccessDbKey = signedAccessDbKey;
            SignedAccessKey = signedAccessKey;
            TimeStamp = timeStamp;

            Hash = signedAccessKey;
        }

        public VerifiedEmail()
        {
        }
    }
}
