/*
 * Map coordinate used by the drawers and map view models, built from a LocationPod, a two-element
 * array or a latitude and longitude pair.
 */
using GarvaRel.Shared.Location;
using Plugin.Geolocator.Abstractions;

namespace GarvaRel.Shared.ViewModel.MapModel
{
    /// <summary>
    /// Location information on a map
    /// </summary>
    public class AHLatLng : Position
    {
        public double Lat { get; set; }
        public double Long { get; set; }

        public AHLatLng(LocationPod pod)
        {
            Lat = pod.Latitude;
            Long = pod.Longitude;
        }

        /// <summary>
        /// Index 0 is read as latitude and index 1 as longitude; an array with fewer than two
        /// elements throws IndexOutOfRangeException.
        /// </summary>
        public AHLatLng(double[] arr)
        {
            Lat = arr[0];
            Long = arr[1];
        }

        public AHLatLng(double lat, double lng)
        {
            Lat = lat;
            Long = lng;
        }
    }
}
