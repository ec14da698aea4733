/*
 * SSA geometry kinds: point, polyline or polygon.
 */
namespace GarvaRel.Shared.Model.Ssa
{
    public enum SsaGeoObjectType
    {
        Point,
        Polyline,
        Polygon
    }
}
