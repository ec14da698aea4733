/*
 * Events that may carry a LocationPod, with a flag saying whether one is present.
 */
using GarvaRel.Shared.Location;

namespace GarvaRel.Shared.Model
{
    public interface IEventWithLocation
    {
        bool HasLocation { get; }
        LocationPod Location { get; set; }
    }
}
