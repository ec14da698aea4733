/*
 * Holds a single email registration key string.
 */
namespace GarvaRel.Shared.Registration
{
    public class RegistrationKey
    {
        public string EmailRegistrationKey { get; set; }
    }    
}
