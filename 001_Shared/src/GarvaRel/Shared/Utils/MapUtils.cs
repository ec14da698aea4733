/*
 * Computes an approximate centre for map shapes by plain averaging of coordinates. A point list
 * averages its points, a polygon averages the centres of its rings, and a multipolygon averages
 * the centres of its polygons. Each child counts once at every level, however many points it
 * holds.
 */
using GarvaRel.Shared.ViewModel.MapModel;
using System.Collections.Generic;

namespace GarvaRel.Shared.Utils
{
    public static class MapUtils
    {
        /// <summary>
        /// Sums latitudes and longitudes into one AHLatLng, then divides both by the point count.
        /// </summary>
        public static AHLatLng GetCenter(List<AHLatLng> points)
        {
            var center = new AHLatLng(0, 0);

            foreach (var pt in points)
            {
                center.Lat += pt.Lat;
                center.Long += pt.Long;
            }

            var totalPoints = points.Count;
            center.Lat = center.Lat / totalPoints;
            center.Long = center.Long / totalPoints;

            return center;
        }

        public static AHLatLng GetCenter(List<List<AHLatLng>> polygon)
        {
            var center = new AHLatLng(0, 0);

            foreach (var listAHLatLng in polygon)
            {
                // Each ring counts once: a 3-point ring at Lat 0 and a 100-point ring at Lat 10
                // give Lat 5, not a point-weighted value.
                var ringCenter = GetCenter(listAHLatLng);
                center.Lat += ringCenter.Lat;
                center.Long += ringCenter.Long;
            }

            var totalPoints = polygon.Count;
            center.Lat = center.Lat / totalPoints;
            center.Long = center.Long / totalPoints;

            return center;
        }

        public static AHLatLng GetCenter(List<List<List<AHLatLng>>> multipolygons)
        {
            var center = new AHLatLng(0, 0);

            foreach (var polygon in multipolygons)
            {
                // Polygons are weighted equally in the same way as rings above.
                var polygonCenter = GetCenter(polygon);
                center.Lat += polygonCenter.Lat;
                center.Long += polygonCenter.Long;
            }

            var totalPoints = multipolygons.Count;
            center.Lat = center.Lat / totalPoints;
            center.Long = center.Long / totalPoints;

            return center;
        }
    }
}
