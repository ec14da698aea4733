/*
 * A resolver that returns a country code asynchronously and names its own Type.
 */
using System.Threading.Tasks;

namespace GarvaRel.Shared.Services.EmergencyNumber
{
    public interface ICountryCodeResolver
    {
        string Type { get; }
        Task<string> ResolveAsync();
    }
}
