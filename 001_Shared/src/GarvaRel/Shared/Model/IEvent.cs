/*
 * The common event shape: an id, start and last-update times, originator text and an EventType.
 */
using System;
using SQLite;

namespace GarvaRel.Shared.Model
{
    public interface IEvent
    {
        int Id { get; set; }
        string OriginatorText { get; }
        DateTime Start { get; set; }
        DateTime LastUpdateTime { get; }
        EventType Type { get; }
    }
}
