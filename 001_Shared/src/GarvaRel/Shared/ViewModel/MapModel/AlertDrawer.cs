/*
 * Turns one alert's GeoJSON into calls on an IMapDrawer and tracks a bounding box over every point
 * it converts. The constructor looks the alert up by id among the organization's events of type
 * Alert or PersonnelAccountabilityEvent. Drawing walks each feature, converts its geometry into
 * nested AHLatLng lists and passes them to the matching IMapDrawer method. Every conversion widens
 * the shared minPoint and maxPoint fields, which GetAlertLocation reduces to a center and MinPoint
 * and MaxPoint expose. While those fields are still null, the two properties fill them from the
 * alert's SSA objects instead.
 */
using GarvaRel.Shared.Location;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Utils;
using GeoJSON.Net;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GarvaRel.Shared.ViewModel.MapModel
{
    /// <summary>
    /// Class to enable drawing of an alert on the map
    /// This will contains logic for every geojson type
    /// </summary>
    public class AlertDrawer
    {
        private IMapDrawer mapDrawer;
        /// <summary>
        /// Opposite corners of the bounding box. Both stay null until the first converted point or
        /// an SSA lookup sets them, and they persist across calls.
        /// </summary>
        private AHLatLng minPoint;
        private AHLatLng maxPoint;
        private Alert alert;

        public AlertDrawer(IMapDrawer mapDrawer, int eventId)
        {
            this.mapDrawer = mapDrawer;
            // Find returns null when no matching event has this id, and casting null to Alert
            // gives null. HasSsa and DrawAlertGeoJson check for that case.
            this.alert = (Alert)OrganizationConnection.Instance.Events.All.Find(e => (e.Type == EventType.PersonnelAccountabilityEvent || e.Type == EventType.Alert) && e.Id == eventId);
        }

        public AHLatLng MinPoint
        {
            get
            {
                // The SSA lookup runs only while the field is null. After a GeoJSON conversion the
                // GeoJSON box is returned instead. If the alert has no SSA objects, the result
                // stays null.
                if (minPoint == null)
                {
                    UpdateSsaMinMaxPoints();
                }
                return minPoint;
            }
        }

        public AHLatLng MaxPoint
        {
            get
            {
                // Same lazy rule as MinPoint; a single UpdateSsaMinMaxPoints call sets both
                // corners.
                if (maxPoint == null)
                {
                    UpdateSsaMinMaxPoints();
                }
                return maxPoint;
            }
        }

        public bool HasGeojson { get { return alert.GeoJson != null; } }

        /// <summary>
        /// Checks alert for null first, so this is false when the constructor's lookup found
        /// nothing.
        /// </summary>
        public bool HasSsa { get { return alert != null && alert.SsaObjects != null && alert.SsaObjects.Count > 0; } }

        /// <summary>
        /// Asks SsaHelper for a new list on every access rather than caching one.
        /// </summary>
        public List<SsaObject> SsaList { get { return SsaHelper.GetSsaFromAlert(alert); } }

        public static int FillColor
        {
            get
            {
                // NumberStyles.HexNumber parses the digits without a 0x prefix. Keep this text
                // identical to FillColorString so the int and string forms agree.
                string color = "7D6CB5FF";
                return int.Parse(color, NumberStyles.HexNumber);
            }
        }

        public static int StrokeColor
        {
            get
            {
                // Parsed the same way as FillColor; keep this text identical to StrokeColorString.
                string color = "7D254566";
                return int.Parse(color, NumberStyles.HexNumber);
            }
        }

        public static string FillColorString
        {
            get
            {
                // String form of FillColor; it must match the text parsed there.
                return "7D6CB5FF";
            }
        }

        public static string StrokeColorString
        {
            get
            {
                // String form of StrokeColor; it must match the text parsed there.
                return "7D254566";
            }
        }

        public static int StrokeWidth
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Returns the location data from a SSA Alert
        /// </summary>
        /// <returns>The alert location.</returns>
        public LocationPod GetAlertLocation()
        {
            // Walks the features only to widen minPoint and maxPoint; the converted lists are
            // thrown away, and nothing is drawn.
            foreach (var feature in alert.GeoJson.Features)
            {
                switch (feature.Geometry.Type)
                {
                    case GeoJSONObjectType.Point:
                        Position pos = (feature.Geometry as Point).Coordinates as Position;
                        AHLatLng pnt = new AHLatLng(pos.Latitude, pos.Longitude);
                        UpdateMinMaxPoints(pnt);
                        break;
                    case GeoJSONObjectType.LineString:
                        LineString line = feature.Geometry as LineString;
                        LineStringToAHLatLngArray(line);
                        break;
                    case GeoJSONObjectType.Polygon:
                        Polygon polygon = feature.Geometry as Polygon;
                        PolygonToAHLatLngArray(new List<LineString>(polygon.Coordinates));
                        break;
                    case GeoJSONObjectType.MultiPoint:
                        MultiPoint multiPoint = feature.Geometry as MultiPoint;
                        PointsToAHLatLngArray(new List<Point>(multiPoint.Coordinates));
                        break;
                    case GeoJSONObjectType.MultiLineString:
                        MultiLineString multiLineString = feature.Geometry as MultiLineString;
                        MultiLineStringToAHLatLngArray(new List<LineString>(multiLineString.Coordinates));
                        break;
                    case GeoJSONObjectType.MultiPolygon:
                        MultiPolygon multiPolygon = feature.Geometry as MultiPolygon;
                        MultiPolygonToAHLatLngArray(new List<Polygon>(multiPolygon.Coordinates));
                        break;
                }
            }
            LocationPod alertLocation = null;
            // Because the fields persist, a box already set by MinPoint, MaxPoint or an earlier
            // call is widened here, not replaced. If no point was ever seen, null is returned.
            if (minPoint != null && maxPoint != null)
            {
                // The center is the midpoint of the box: min (10, 20) and max (12, 26) give (11,
                // 23).
                alertLocation = new LocationPod(new AHLatLng((minPoint.Lat + maxPoint.Lat)/2, (minPoint.Long + maxPoint.Long)/2));
            }
            return alertLocation;
        }
        /// <summary>
        /// Draws the alert from the geojson
        /// </summary>
        #region Draw Alert from GeoJson
        public void DrawAlertGeoJson()
        {
            // Throws a plain Exception when the id lookup found no alert or no drawer was
            // supplied. An alert whose GeoJSON has no features draws nothing.
            if (alert == null)
            {
                throw new Exception("No Alert is available");
            }
            if (mapDrawer == null)
            {
                throw new Exception("Need to implement Drawer");
            }
            if(alert.GeoJson.Features == null)
            {
                return;
            }
            // Each listed geometry type maps to one IMapDrawer call. Any other type, such as
            // GeometryCollection, matches no case and is skipped.
            foreach (var feature in alert.GeoJson.Features)
            {
                switch (feature.Geometry.Type)
                {
                    case GeoJSONObjectType.Point:
                        Position pos = (feature.Geometry as Point).Coordinates as Position;
                        AHLatLng pnt = new AHLatLng(pos.Latitude, pos.Longitude);
                        // Points widen the box here directly; every other case widens it inside
                        // the conversion helpers.
                        UpdateMinMaxPoints(pnt);
                        mapDrawer.DrawPoint(pnt);
                        break;
                    case GeoJSONObjectType.LineString:
                        LineString line = feature.Geometry as LineString;
                        var pntsLineString = LineStringToAHLatLngArray(line);
                        mapDrawer.DrawLineString(pntsLineString);
                        break;
                    case GeoJSONObjectType.Polygon:
                        Polygon polygon = feature.Geometry as Polygon;
                        // Each ring becomes its own list, exterior ring first as GeoJSON orders
                        // them, and MapUtils.GetCenter computes the center passed along from those
                        // lists.
                        var pntsPolygon = PolygonToAHLatLngArray(new List<LineString>(polygon.Coordinates));
                        mapDrawer.DrawPolygon(pntsPolygon, MapUtils.GetCenter(pntsPolygon));
                        break;
                    case GeoJSONObjectType.MultiPoint:
                        MultiPoint multiPoint = feature.Geometry as MultiPoint;
                        var pntsMultiPoint = PointsToAHLatLngArray(new List<Point>(multiPoint.Coordinates));
                        mapDrawer.DrawMultiPoint(pntsMultiPoint, MapUtils.GetCenter(pntsMultiPoint));
                        break;
                    case GeoJSONObjectType.MultiLineString:
                        MultiLineString multiLineString = feature.Geometry as MultiLineString;
                        var pntsMultiLineString = MultiLineStringToAHLatLngArray(new List<LineString>(multiLineString.Coordinates));
                        mapDrawer.DrawMultiLineString(pntsMultiLineString);
                        break;
                    case GeoJSONObjectType.MultiPolygon:
                        MultiPolygon multiPolygon = feature.Geometry as MultiPolygon;
                        // The result is nested three deep: polygons, then rings, then points.
                        var pntsMultiPolygon = MultiPolygonToAHLatLngArray(new List<Polygon>(multiPolygon.Coordinates));
                        mapDrawer.DrawMultiPolygon(pntsMultiPolygon, MapUtils.GetCenter(pntsMultiPolygon));
                        break;
                }
            }
        }

        /// <summary>
        /// Converts a list of Polygons to a 3 dimensional array
        /// </summary>
        /// <returns>The polygon to AH lat lng array.</returns>
        /// <param name="polygons">Polygons.</param>
        private List<List<List<AHLatLng>>> MultiPolygonToAHLatLngArray(List<Polygon> polygons)
        {
            // Each polygon's rings go through the MultiLineString conversion. A MultiPolygon of
            // two polygons with 1 and 3 rings gives an outer list of 2 holding lists of 1 and 3
            // point lists.
            List<List<List<AHLatLng>>> multiPoints = new List<List<List<AHLatLng>>>();
            foreach (var polygon in polygons)
            {
                multiPoints.Add(MultiLineStringToAHLatLngArray(new List<LineString>(polygon.Coordinates)));
            }
            return multiPoints;
        }

        /// <summary>
        /// Converts a list of Linesrings to a 2 dimensional array
        /// </summary>
        /// <returns>The line string to AH lat lng array.</returns>
        /// <param name="lineString">Line string.</param>
        private List<List<AHLatLng>> MultiLineStringToAHLatLngArray(List<LineString> lineString)
        {
            // A MultiLineString and a polygon's rings are both lists of LineStrings, so they share
            // one conversion.
            return PolygonToAHLatLngArray(lineString);
        }

        /// <summary>
        /// Converts a list of Points to a list
        /// </summary>
        /// <returns>The points to AH lat lng array.</returns>
        /// <param name="pointsArray">Points.</param>
        private List<AHLatLng> PointsToAHLatLngArray(List<Point> pointsArray)
        {
            List<AHLatLng> points = new List<AHLatLng>();
            foreach (Point point in pointsArray)
            {
                // Each point widens the box as it is converted, so the box covers the points even
                // when the caller discards the returned list.
                Position pos = point.Coordinates as Position;
                AHLatLng pnt = new AHLatLng(pos.Latitude, pos.Longitude);
                UpdateMinMaxPoints(pnt);
                points.Add(pnt);
            }
            return points;
        }

        /// <summary>
        /// Converts a Linestring to a list
        /// </summary>
        /// <returns>The string to AH lat lng array.</returns>
        /// <param name="lineString">Line string.</param>
        private List<AHLatLng> LineStringToAHLatLngArray(LineString lineString)
        {
            List<AHLatLng> points = new List<AHLatLng>();
            // Positions are copied in order, so a closed ring keeps its repeated closing point.
            foreach (Position point in lineString.Coordinates)
            {
                var pnt = new AHLatLng(point.Latitude, point.Longitude);
                UpdateMinMaxPoints(pnt);
                points.Add(pnt);
            }
            return points;
        }

        /// <summary>
        /// Converts a list of Linesrings to a 2 dimensional array
        /// </summary>
        /// <returns>The to AH lat lng array.</returns>
        /// <param name="lineString">Line string.</param>
        private List<List<AHLatLng>> PolygonToAHLatLngArray(List<LineString> lineString)
        {
            // One point list per LineString, in input order; an empty input gives an empty outer
            // list.
            List<List<AHLatLng>> points = new List<List<AHLatLng>>();
            foreach (LineString point in lineString)
            {
                points.Add(LineStringToAHLatLngArray(point));
            }
            return points;
        }

        #endregion
        /// <summary>
        /// Updates the simple min max points.
        /// </summary>
        /// <param name="point">Point.</param>
        private void UpdateMinMaxPoints(AHLatLng point)
        {
            // The first point creates two separate copies, so later Min and Max updates neither
            // change the caller's point nor tie the two corners together. For example, points (5,
            // 7) and then (3, 9) give min (3, 7) and max (5, 9).
            if (minPoint == null && maxPoint == null)
            {
                minPoint = new AHLatLng(point.Lat, point.Long);
                maxPoint = new AHLatLng(point.Lat, point.Long);
            }
            else
            {
                minPoint.Lat = Math.Min(point.Lat, minPoint.Lat);
                minPoint.Long = Math.Min(point.Long, minPoint.Long);
                maxPoint.Lat = Math.Max(point.Lat, maxPoint.Lat);
                maxPoint.Long = Math.Max(point.Long, maxPoint.Long);
            }
        }

        /// <summary>
        /// Updates the ssa objects min max points.
        /// </summary>
        private void UpdateSsaMinMaxPoints()
        {
            // Does nothing when the alert has no SSA objects, which leaves both fields null.
            // Otherwise it replaces both corners with SsaHelper's result, reading index 0 as the
            // minimum and index 1 as the maximum.
            if (HasSsa)
            {
                var minMaxPoints = SsaHelper.GetMinMaxPoint(SsaHelper.GetSsaFromAlert(alert));
                minPoint = minMaxPoints[0];
                maxPoint = minMaxPoints[1];
            }
        }
    }
}
