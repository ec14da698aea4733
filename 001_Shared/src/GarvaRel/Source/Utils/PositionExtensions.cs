/*
 * Formats a Position as one log line of latitude, longitude, altitude, accuracy and timestamp, or
 * the text null when the position is null.
 */
using Plugin.Geolocator.Abstractions;

namespace GarvaRel.Source.Utils
{
    public static class PositionExtensions
    {
        public static string ToLogString(this Position position)
        {
            if (position == null)
                return "null";

            return $"lat={position.Latitude}, lng={position.Longitude}, alt={position.Altitude}, accuracy={position.Accuracy}, timestamp={position.Timestamp}";
        }
    }
}
