/*
 * Map drawing built from AHLatLng points: a line is a list of points, a polygon is a list of
 * rings, and a multipolygon is a list of polygons. The polygon, multipoint and multipolygon calls
 * also take a center point.
 */
using System.Collections.Generic;

namespace GarvaRel.Shared.ViewModel.MapModel
{
    public interface IMapDrawer
    {
        void DrawPoint(AHLatLng point);
        void DrawLineString(List<AHLatLng> line);
        void DrawPolygon(List<List<AHLatLng>> polygon, AHLatLng center);
        void DrawMultiPoint(List<AHLatLng> points, AHLatLng center);
        void DrawMultiLineString(List<List<AHLatLng>> lines);
        void DrawMultiPolygon(List<List<List<AHLatLng>>> polygons, AHLatLng center);
    }
}
