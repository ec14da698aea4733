// The server's wire classes for the PSS calls of the user's own events, shaped after the client's EventService bodies
// (PostEventBody/RemoteEvent/RemoteLocation, RemoteUpdateEvent, RemoteDescriptionBody, RemoteTrackingEvent).
using System.Collections.Generic;

namespace GarvaRel.Stubs.Server
{
    public class PostEventBody
    {
        public MobileEventBody MobileEvent { get; set; }
    }

    // Type: Panic, Checkin, Checkout or Report; PanicId: the event category's Id.
    public class MobileEventBody
    {
        public string PhoneNumber { get; set; }
        public string PanicId { get; set; }
        public string Message { get; set; }
        public EventLocation Location { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string UserId { get; set; }
        // [{"Key":"NumberOfAttachments","Value":"2"}], left out when there are no media.
        public List<Dictionary<string, string>> EventParameters { get; set; }
    }

    // The client's RemoteLocation (no accuracy), RemoteUpdateLocation (no altitude, no time) and RemoteTrackingLocation.
    // TimeStamp: unix seconds.
    public class EventLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double AltitudeAccuracy { get; set; }
        public long TimeStamp { get; set; }
    }

    public class UpdateEventLocationBody
    {
        public string EventId { get; set; }
        public EventLocation Location { get; set; }
    }

    // Description: URL-encoded by the client.
    public class EventDescriptionBody
    {
        public string EventId { get; set; }
        public string Description { get; set; }
    }

    public class TrackingEventBody
    {
        public string UserId { get; set; }
        public EventLocation Location { get; set; }
    }
}
