// Stands in for the app projects' IGeocoder: the OS reverse-geocoding service, asked for the country at a position.
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using Plugin.Geolocator.Abstractions;

namespace GarvaRel.Stubs.Platform
{
    public class StandInGeocoder : IGeocoder
    {
        // The service's answer: ISO 3166 two-letter code of the country the device is in; null: the service finds no address.
        public static string CountryCode { get; set; }

        public Task<string> GetCountryCodeAsync(Position location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }
            if (CountryCode == null)
            {
                throw new InvalidOperationException($"No address found for {location.Latitude}, {location.Longitude}");
            }
            return Task.FromResult(CountryCode);
        }
    }
}
