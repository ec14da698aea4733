/*
 * A location fetch that hands its result to a callback as a LocationPod.
 */
using System;

namespace GarvaRel.Shared.Location
{
    public interface ILocationFetcher
    {
        void fetchLocation(Action<LocationPod> locationCallback);
    }
}
