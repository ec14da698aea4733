/*
 * Describes a polygon geo object whose type is always Polygon; Coordinates reads the vertex list
 * held by Polygon and is ignored by JSON, so the vertices are serialized only once.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GarvaRel.Shared.Model.Ssa
{
    public class PolygonSsaGeoObject : SsaGeoObject
    {
        public override SsaGeoObjectType Type { get { return SsaGeoObjectType.Polygon; } }

        [JsonIgnore]
        public List<List<double>> Coordinates
        {
            get { return Polygon.Coordinates; }
        }

        public PolyCoordinates Polygon { get; set; }

        /// <summary>
        /// Written to JSON under the name PolygonStyle.
        /// </summary>
        [JsonProperty("PolygonStyle")]
        public SsaPolygonStyle Style { get; set; }
    }
}
