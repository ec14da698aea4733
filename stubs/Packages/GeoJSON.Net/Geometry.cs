// Stand-in for the NuGet package GeoJSON.Net (not served by the registry): only the members GarvaRel calls.
using System.Collections.ObjectModel;

namespace GeoJSON.Net.Geometry
{
    public interface IGeometryObject
    {
        GeoJSONObjectType Type { get; }
    }

    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class Point : IGeometryObject
    {
        public Point(Position coordinates)
        {
            Coordinates = coordinates;
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.Point;
        public Position Coordinates { get; }
    }

    public class MultiPoint : IGeometryObject
    {
        public MultiPoint(ReadOnlyCollection<Point> coordinates)
        {
            Coordinates = coordinates;
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.MultiPoint;
        public ReadOnlyCollection<Point> Coordinates { get; }
    }

    public class LineString : IGeometryObject
    {
        public LineString(ReadOnlyCollection<Position> coordinates)
        {
            Coordinates = coordinates;
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.LineString;
        public ReadOnlyCollection<Position> Coordinates { get; }
    }

    public class MultiLineString : IGeometryObject
    {
        public MultiLineString(ReadOnlyCollection<LineString> coordinates)
        {
            Coordinates = coordinates;
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.MultiLineString;
        public ReadOnlyCollection<LineString> Coordinates { get; }
    }

    public class Polygon : IGeometryObject
    {
        public Polygon(ReadOnlyCollection<LineString> coordinates)
        {
            Coordinates = coordinates;
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.Polygon;
        public ReadOnlyCollection<LineString> Coordinates { get; }
    }

    public class MultiPolygon : IGeometryObject
    {
        public MultiPolygon(ReadOnlyCollection<Polygon> coordinates)
        {
            Coordinates = coordinates;
        }

        public GeoJSONObjectType Type => GeoJSONObjectType.MultiPolygon;
        public ReadOnlyCollection<Polygon> Coordinates { get; }
    }
}
