/*
 * Finds the country code from the device position. It checks that geolocation is enabled, reads
 * one position with a ten-second timeout and hands it to the IGeocoder service for the code. Every
 * failure comes out as InvalidOperationException, so the resolver chain moves on.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace GarvaRel.Shared.Services.EmergencyNumber
{
    public class LocationServicesCountryCodeResolver : ICountryCodeResolver
    {
        private readonly IGeolocator geolocator;
        private readonly IGeocoder geocoder;

        public string Type => "Location Services";

        public LocationServicesCountryCodeResolver()
        {
            geolocator = CrossGeolocator.Current;
            // DesiredAccuracy is in metres; 2000 m is coarse but enough to tell the country.
            geolocator.DesiredAccuracy = 2000;
            geocoder = DiContainer.Default.Resolve<IGeocoder>();
        }

        public async Task<string> ResolveAsync()
        {
            Logger.Info($"EmergencyNumberResolver - trying location services");
            if (!geolocator.IsGeolocationEnabled)
            {
                throw new InvalidOperationException($"Location services are disabled");
            }
            try
            {
                var position = await geolocator.GetPositionAsync(TimeSpan.FromSeconds(10), null, false);
                return await geocoder.GetCountryCodeAsync(position);
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception is not attached as an inner
                // exception.
                throw new InvalidOperationException($"Failed to initialize emergency number using location services: {ex.Message}");
            }
        }
    }
}
