/*
 * Stores one location fix as an Entity. Every constructor except the parameterless one sends its
 * input through Init, so each source fills the same five fields. ToPosition converts a stored fix
 * back to a geolocator Position.
 */
using GarvaRel.Shared.Db;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel.MapModel;
using Plugin.Geolocator.Abstractions;
using System;

namespace GarvaRel.Shared.Location
{
    public class LocationPod : Entity
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Accuracy { get; set; }
        public DateTime TimeStamp { get; set; }


        public LocationPod() { }

        /// <summary>
        /// Map coordinates carry no altitude or accuracy, so both become 0 and the timestamp is the
        /// current UTC time.
        /// </summary>
        public LocationPod(AHLatLng latlng)
        {
            Init(latlng.Lat, latlng.Long, 0, 0, DateTime.UtcNow);
        }


        public LocationPod(Position p)
        {
            // The Position's AltitudeAccuracy is narrowed to float and stored as Accuracy, and its
            // timestamp is converted to UTC.
            Init(p.Latitude, p.Longitude, p.Altitude, (float)p.AltitudeAccuracy, p.Timestamp.UtcDateTime);
        }

        public LocationPod(double lat, double lon, double alt, float altAcc, long ts)
        {
            // The long timestamp is converted by DateTimeExtensions.MsToDateTime.
            Init(lat, lon, alt, altAcc, DateTimeExtensions.MsToDateTime(ts));
        }

        public LocationPod(double lat, double lon, double alt, float acc, DateTime ts)
        {
            Init(lat, lon, alt, acc, ts);
        }

        private void Init(double lat, double lon, double alt, float acc, DateTime ts)
        {
            Latitude = lat;
            Longitude = lon;
            Altitude = alt;
            Accuracy = acc;
            TimeStamp = ts;
        }

        public override string ToString()
        {
            return "LAT: " + Latitude.ToString() + " LON: " + Longitude.ToString() + " ALT: " + Altitude.ToString() + "  timestampe:" + TimeStamp.ToString();
        }

        /// <summary>
        /// Accuracy is written back into AltitudeAccuracy, the same field it was read from in the
        /// Position constructor.
        /// </summary>
        public Position ToPosition()
        {
            return new Position
            {
                Latitude = Latitude,
                Longitude = Longitude,
                Altitude = Altitude = Altitude,
                AltitudeAccuracy = Accuracy,
                Timestamp = TimeStamp
            };
        }
    }
}
