/*
 * Registration outcomes; Finished is 0 and therefore the default.
 */
namespace GarvaRel.Shared.Registration
{
    public enum RegistrationResult
    {
        Finished,
        Cancelled,
        Error,
        VerifiedButNotRegistered,
        Unknown
    }
}
