/*
 * Login methods: username and password, or smart card.
 */
namespace GarvaRel.Shared.Utils
{
    public enum UserAuthenticationMethod{
        USERNAME_PASSWORD,
        SMARTCARD
    }
}
