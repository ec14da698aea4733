// Stand-in for the NuGet package GeoJSON.Net (not served by the registry): only the members GarvaRel calls.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeoJSON.Net.Geometry
{
    // Reads and writes a GeoJSON geometry object: {"type": ..., "coordinates": ...}, positions as [longitude, latitude(, altitude)].
    internal class GeometryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(IGeometryObject).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Null)
            {
                return null;
            }
            var type = (string)token["type"];
            var coordinates = token["coordinates"] as JArray
                ?? throw new JsonSerializationException($"GeoJSON geometry '{type}' has no coordinates array.");
            switch (type)
            {
                case "Point": return ReadPoint(coordinates);
                case "MultiPoint": return new MultiPoint(List(coordinates, ReadPoint));
                case "LineString": return ReadLineString(coordinates);
                case "MultiLineString": return new MultiLineString(List(coordinates, ReadLineString));
                case "Polygon": return ReadPolygon(coordinates);
                case "MultiPolygon": return new MultiPolygon(List(coordinates, ReadPolygon));
                default: throw new JsonSerializationException($"Unsupported GeoJSON geometry type '{type}'.");
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            var geometry = (IGeometryObject)value;
            new JObject
            {
                ["type"] = geometry.Type.ToString(),
                ["coordinates"] = WriteCoordinates(geometry)
            }.WriteTo(writer);
        }

        private static ReadOnlyCollection<T> List<T>(JArray array, Func<JArray, T> read) =>
            array.Select(item => read(item as JArray ?? throw new JsonSerializationException("GeoJSON coordinates are not nested arrays.")))
                .ToList().AsReadOnly();

        private static Position ReadPosition(JArray array)
        {
            if (array.Count < 2)
            {
                throw new JsonSerializationException("A GeoJSON position needs a longitude and a latitude.");
            }
            // Any third element, the altitude, is dropped here, whereas GeoJSON.Net reads it into
            // the position's Altitude.
            return new Position((double)array[1], (double)array[0]);
        }

        private static Point ReadPoint(JArray array) => new Point(ReadPosition(array));

        private static LineString ReadLineString(JArray array) => new LineString(List(array, ReadPosition));

        private static Polygon ReadPolygon(JArray array) => new Polygon(List(array, ReadLineString));

        /// <summary>
        /// Only longitude and latitude are written, whereas GeoJSON.Net also writes the altitude as
        /// a third element when a position has one.
        /// </summary>
        private static JArray WritePosition(Position position) => new JArray(position.Longitude, position.Latitude);

        private static JArray WriteCoordinates(IGeometryObject geometry)
        {
            switch (geometry)
            {
                case Point point: return WritePosition(point.Coordinates);
                case MultiPoint multiPoint: return new JArray(multiPoint.Coordinates.Select(WriteCoordinates));
                case LineString lineString: return new JArray(lineString.Coordinates.Select(WritePosition));
                case MultiLineString multiLineString: return new JArray(multiLineString.Coordinates.Select(WriteCoordinates));
                case Polygon polygon: return new JArray(polygon.Coordinates.Select(WriteCoordinates));
                case MultiPolygon multiPolygon: return new JArray(multiPolygon.Coordinates.Select(WriteCoordinates));
                default: throw new JsonSerializationException($"Unsupported GeoJSON geometry {geometry.GetType().Name}.");
            }
        }
    }
}
