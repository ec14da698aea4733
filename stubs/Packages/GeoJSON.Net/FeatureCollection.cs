// Stand-in for the NuGet package GeoJSON.Net (not served by the registry): only the members GarvaRel calls.
using System.Collections.Generic;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;

namespace GeoJSON.Net.Feature
{
    public class FeatureCollection
    {
        [JsonProperty("type", Order = 0)]
        private string TypeName => "FeatureCollection";

        [JsonProperty("features", Order = 1)]
        public List<Feature> Features { get; } = new List<Feature>();
    }

    public class Feature
    {
        [JsonProperty("type", Order = 0)]
        private string TypeName => "Feature";

        [JsonProperty("geometry", Order = 1)]
        [JsonConverter(typeof(GeometryConverter))]
        public IGeometryObject Geometry { get; private set; }
    }
}
