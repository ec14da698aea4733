/*
 * Describes a polyline geo object with its type fixed to Polyline, styles for its start point, end
 * point and line, and Coordinates read from Polyline.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GarvaRel.Shared.Model.Ssa
{
    public class PolylineSsaGeoObject : SsaGeoObject
    {
        public override SsaGeoObjectType Type { get { return SsaGeoObjectType.Polyline; } }
        [JsonIgnore]
        public List<List<double>> Coordinates
        {
            get { return Polyline.Coordinates; }
        }

        public PolyCoordinates Polyline { get; set; }

        /// <summary>
        /// Uses the JSON name BeginPointStyle, while EndPointStyle keeps its property name.
        /// </summary>
        [JsonProperty("BeginPointStyle")]
        public SsaPointStyle StartPointStyle { get; set; }

        public SsaPointStyle EndPointStyle { get; set; }

        [JsonProperty("PolylineStyle")]
        public SsaLineStyle LineStyle { get; set; }
    }
}
