/*
 * Point geometry whose Type is fixed to Point. Its coordinates live in the nested Point wrapper
 * and are only read through the JSON-ignored shortcut, and Style goes to and from JSON under the
 * name PointStyle.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.Ssa
{
    public class PointSsaGeoObject : SsaGeoObject
    {
        public override SsaGeoObjectType Type => SsaGeoObjectType.Point;

        [JsonIgnore]
        public List<Double> Coordinates => Point.Coordinates;
        public PointCoordinates Point { get; set; }

        [JsonProperty("PointStyle")]
        public SsaPointStyle Style { get; set; }

        public class PointCoordinates
        {
            public List<Double> Coordinates { get; set; }
        }
        
    }
}
