/*
 * Abstract SSA object: a remote id read from the JSON field Id, a checkpoint, geometry, and a type
 * that each subclass supplies.
 */
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.Ssa
{
    public abstract class SsaObject
    {
        [JsonProperty("Id")]
        public string RemoteId { get; set; }

        public long Checkpoint { get; set; }

        public SsaGeoObject GeoObject { get; set; }

        public abstract SsaObjectType Type { get; }
    }
}
