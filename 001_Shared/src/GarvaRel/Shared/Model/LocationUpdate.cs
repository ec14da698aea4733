/*
 * Pairs a LocationPod with a DateTime; being a struct, it is copied by value.
 */
using System;
using GarvaRel.Shared.Location;

namespace GarvaRel.Shared.Model
{
    public struct LocationUpdate
    {
        public LocationPod Position;
        public DateTime Time;
    }
}
