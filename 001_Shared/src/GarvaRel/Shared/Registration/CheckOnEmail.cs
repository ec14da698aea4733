/*
 * Holds signed keys and a timestamp; Login copies them into VerifiedEmail.
 */
namespace GarvaRel.Shared.Registration
{
    public class CheckOnEmail
    {
        public string SignedAccessDbKey { get; set; }
        public string SignedAccessKey { get; set; }
        public string TimeStamp { get; set; }
    }
}
