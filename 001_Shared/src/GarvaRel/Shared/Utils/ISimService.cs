/*
 * A synchronous read of the SIM's country code.
 */
namespace GarvaRel.Shared.Utils
{
    public interface ISimService
    {
        string GetCountryCode();
    }
}
