// Stand-in for the NuGet package GeoJSON.Net (not served by the registry): only the members GarvaRel calls.
namespace GeoJSON.Net
{
    public enum GeoJSONObjectType
    {
        Point,
        MultiPoint,
        LineString,
        MultiLineString,
        Polygon,
        MultiPolygon
    }
}
