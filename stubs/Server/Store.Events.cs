// The stand-in's record of what users sent about themselves: their events (emergency, check-in, check-out, report) with
// upgraded locations, descriptions and media, and the positions their devices sent while tracked.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarvaRel.Stubs.Server
{
    public class UserEvent
    {
        public string EventId { get; set; }
        public string UserId { get; set; }
        public string OrgCode { get; set; }
        // Panic, Checkin, Checkout or Report.
        public string Type { get; set; }
        public string CategoryId { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string PhoneNumber { get; set; }
        public int NumberOfAttachments { get; set; }
        public EventLocation Location { get; set; }
        public DateTimeOffset Received { get; set; }
        // What was sent later, in the order received.
        public List<EventLocation> LocationUpdates { get; } = new List<EventLocation>();
        public List<string> Descriptions { get; } = new List<string>();
        public List<EventMedia> Media { get; } = new List<EventMedia>();
    }

    // A file sent for an event; its bytes are stored as MediaFile MediaId (GET api/multimedia/{MediaId}).
    public class EventMedia
    {
        public string MediaId { get; set; }
        // Photo, Video or Text.
        public string Type { get; set; }
        public string Comment { get; set; }
        public string Ext { get; set; }
        public string ContentType { get; set; }
        public string FileName { get; set; }
        public int Size { get; set; }
    }

    public class TrackedPosition
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string OrgCode { get; set; }
        public EventLocation Location { get; set; }
        public DateTimeOffset Received { get; set; }
    }

    public partial class Store
    {
        private readonly List<UserEvent> userEvents = new List<UserEvent>();
        private readonly List<TrackedPosition> trackedPositions = new List<TrackedPosition>();
        private long nextEventId = 70001;

        public IReadOnlyList<UserEvent> UserEvents { get { lock (gate) return userEvents.ToList(); } }

        public IReadOnlyList<TrackedPosition> TrackedPositions { get { lock (gate) return trackedPositions.ToList(); } }

        public UserEvent AddUserEvent(User user, MobileEventBody body)
        {
            var parameters = body.EventParameters ?? new List<Dictionary<string, string>>();
            var attachments = parameters.Where(p => p != null && p.TryGetValue("Key", out var key) && key == "NumberOfAttachments")
                                        .Select(p => p.TryGetValue("Value", out var value) && int.TryParse(value, out var n) ? n : 0)
                                        .FirstOrDefault();
            lock (gate)
            {
                var userEvent = new UserEvent
                {
                    EventId = (nextEventId++).ToString(),
                    UserId = user.UserId,
                    OrgCode = user.OrgCode,
                    Type = body.Type,
                    CategoryId = body.PanicId,
                    Title = body.Title,
                    Message = body.Message,
                    PhoneNumber = body.PhoneNumber,
                    NumberOfAttachments = attachments,
                    Location = body.Location,
                    Received = DateTimeOffset.UtcNow
                };
                userEvents.Add(userEvent);
                return userEvent;
            }
        }

        // One of the user's own events.
        public UserEvent FindUserEvent(User user, string eventId)
        {
            lock (gate) return userEvents.FirstOrDefault(e => e.EventId == eventId?.Trim() && e.UserId == user.UserId);
        }

        public void UpdateEventLocation(UserEvent userEvent, EventLocation location)
        {
            lock (gate) userEvent.LocationUpdates.Add(location);
        }

        public void AddEventDescription(UserEvent userEvent, string description)
        {
            lock (gate) userEvent.Descriptions.Add(description);
        }

        public EventMedia AddEventMedia(UserEvent userEvent, EventMedia eventMedia, byte[] data)
        {
            lock (gate)
            {
                eventMedia.MediaId = $"event-{userEvent.EventId}-{userEvent.Media.Count + 1}";
                eventMedia.Size = data.Length;
                media[eventMedia.MediaId] = new MediaFile
                {
                    Id = eventMedia.MediaId,
                    ContentType = eventMedia.ContentType,
                    FileName = eventMedia.FileName,
                    Data = data
                };
                userEvent.Media.Add(eventMedia);
                return eventMedia;
            }
        }

        public TrackedPosition AddTrackedPosition(User user, EventLocation location)
        {
            lock (gate)
            {
                var position = new TrackedPosition
                {
                    Id = "track-" + (trackedPositions.Count + 1),
                    UserId = user.UserId,
                    OrgCode = user.OrgCode,
                    Location = location,
                    Received = DateTimeOffset.UtcNow
                };
                trackedPositions.Add(position);
                return position;
            }
        }
    }
}
