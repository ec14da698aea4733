/*
 * Looks up the country code for a Position.
 */
using Plugin.Geolocator.Abstractions;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Utils
{
    public interface IGeocoder
    {
        Task<string> GetCountryCodeAsync(Position location);
    }
}
