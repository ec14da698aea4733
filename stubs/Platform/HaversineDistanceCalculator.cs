// Stands in for the app projects' IDistanceCalculator (Shared.Interface): great-circle distance in metres by the haversine formula.
using System;
using Plugin.Geolocator.Abstractions;
using Shared.Interface;

namespace GarvaRel.Stubs.Platform
{
    public class HaversineDistanceCalculator : IDistanceCalculator
    {
        private const double EarthRadiusMetres = 6371000;

        public double Distance(Position p1, Position p2)
        {
            var lat1 = ToRadians(p1.Latitude);
            var lat2 = ToRadians(p2.Latitude);
            var dLat = lat2 - lat1;
            var dLon = ToRadians(p2.Longitude - p1.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusMetres * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180;
    }
}
