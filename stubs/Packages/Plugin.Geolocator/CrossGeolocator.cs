// Stand-in for the NuGet package Xam.Plugin.Geolocator (not served by the registry): only the members GarvaRel calls.
using System;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    // The platform sets Current to the device's geolocator; reading it before that is a wiring error.
    public static class CrossGeolocator
    {
        private static IGeolocator current;

        public static IGeolocator Current
        {
            get => current ?? throw new InvalidOperationException("CrossGeolocator.Current has not been set by the platform.");
            set => current = value;
        }
    }
}
