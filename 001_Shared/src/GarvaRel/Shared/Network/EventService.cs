/*
 * Builds JSON request bodies for event, tracking, location-update and description calls and posts
 * them through AuthorizedPssServer; any non-OK response becomes a RemoteReturnedNotOkException.
 * The private Remote* classes exist only as serialization shapes. PostEventAsync writes the
 * server-assigned id onto the Report, and UpdateEventLocation and PostDescriptionAsync later send
 * that id as eventId. For that reason the event must be posted before either of those calls.
 * Multimedia uploads are serialized across all EventService instances by one static semaphore.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network.DataTransfer;
using GarvaRel.Shared.Utils;
using Newtonsoft.Json;
using Plugin.Geolocator.Abstractions;

namespace GarvaRel.Shared.Network
{
    /// <summary>
    /// Wraps the event so that it is serialized under a MobileEvent key.
    /// </summary>
    class PostEventBody
    {
        public RemoteEvent MobileEvent { get; set; }
    }

    class RemoteLocation
    {
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Altitude { get; set; }
        public long TimeStamp { get; set; }
    }

    class RemoteEvent
    {
        /// <summary>
        /// The backing field and its property are kept out of the JSON. The attachment count
        /// reaches the server only as an entry in EventParameters.
        /// </summary>
        [JsonIgnore]
        ushort _numberOfAttachments;

        public string PhoneNumber { get; set; }
        public string PanicId { get; set; }
        public string Message { get; set; }
        public RemoteLocation Location { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string UserId { get; set; }

        [JsonIgnore]
        public ushort NumberOfAttachments
        {
            get { return _numberOfAttachments; }
            // A zero count is ignored, which leaves EventParameters null so the property is left
            // out of the JSON. For example, 3 media give EventParameters =
            // [{"Key":"NumberOfAttachments","Value":"3"}].
            set
            {
                if (value > 0)
                {
                    _numberOfAttachments = value;
                    addToDictionary("NumberOfAttachments", _numberOfAttachments.ToString());
                }
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<Dictionary<string, string>> EventParameters { get; set; }

        void addToDictionary(string key, string value)
        {
            // Each call replaces the whole list, so EventParameters holds only the most recently
            // added key/value pair.
            EventParameters = new List<Dictionary<string, string>>();
            var parameters = new Dictionary<string, string>();
            if (parameters != null)
            {
                parameters.Add("Key", key);
                parameters.Add("Value", value);
            }
            EventParameters.Add(parameters);
        }
    }

    class RemoteTrackingLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
        public double Altitude { get; set; }
        public double AltitudeAccuracy { get; set; }
        public long TimeStamp { get; set; }
    }
    class PostTrackingBody
    {
        public RemoteTrackingEvent MobileEvent { get; set; }
    }

    class RemoteTrackingEvent
    {
        public string UserId { get; set; }
        public RemoteTrackingLocation Location { get; set; }
    }

    class RemoteUpdateEvent
    {
        public string eventId { get; set; }
        public RemoteUpdateLocation location { get; set; }
    }

    class RemoteUpdateLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
    }

    class RemoteDescriptionBody
    {
        public string eventId { get; set; }
        public string description { get; set; }
    }

    public class EventService
    {
        /// <summary>
        /// This is static, so one upload at a time runs in the process, no matter how many
        /// EventService instances exist.
        /// </summary>
        static readonly SemaphoreSlim UploadThrottle = new SemaphoreSlim(1, 1);
        readonly AuthorizedPssServer server;
        /// <summary>
        /// When false, location updates are skipped without sending a request.
        /// </summary>
        readonly bool isUpdateLocationAllowed;
        public EventService(AuthorizedPssServer server, bool isUpdateLocationAllowed)
        {
            this.server = server;
            this.isUpdateLocationAllowed = isUpdateLocationAllowed;
        }

        public async Task<string> PostEventAsync(Report report, CancellationToken token)
        {
            var postBody = BuildBody(report);
            var response = await server.PostAsync<string>("api/events/", null, postBody, token);
            if (!response.IsOkResponse())
            {
                throw RemoteReturnedNotOkException.FromResponse(response);
            }

            // The returned id is stored on the report, because the location-update and description
            // calls identify the event by report.RemoteId.
            report.RemoteId = response.Result;

            // Only these three category strings are logged; any other type is posted and returned
            // without a log line.
            if (report.CategoryType == "Checkin")
                Logger.Info("CheckIn event performed: Event ID: " + report.RemoteId);
            else if (report.CategoryType == "Panic")
                Logger.Info("Emergency event performed: Event ID: " + report.RemoteId);
            else if (report.CategoryType == "Report")
                Logger.Info("Report event performed: Event ID: " + report.RemoteId);
            return response.Result;
        }

        public async Task UpdateEventLocation(Report report, CancellationToken token)
        {
            if (!isUpdateLocationAllowed)
            {
                Logger.Info("Ignoring location update because IWS does not support location update.");
                // This returns normally rather than throwing, so callers cannot tell a skipped
                // update from a sent one.
                return;
            }
            var postBody = BuildBody(report.Location.ToPosition(), report.RemoteId);
            var response = await server.PostAsync<string>("api/events/location", null, postBody, token);
            if (!response.IsOkResponse())
            {
                throw RemoteReturnedNotOkException.FromResponse(response);
            }
        }

        public async Task<string> PostTrackingEventAsync(Position location, DateTime time, CancellationToken token = default)
        {
            var postBody = BuildBody(location, time);
            var response = await server.PostAsync<string>("api/events/usertrackingevent", null, postBody, token);
            if (!response.IsOkResponse())
            {
                throw RemoteReturnedNotOkException.FromResponse(response);
            }
            return response.Result;
        }

        /// <summary>
        /// Three private BuildBody overloads exist, and the compiler picks one by argument types:
        /// (Position, string) for location updates, (Position, DateTime) for tracking, and (Report)
        /// for new events.
        /// </summary>
        RemoteUpdateEvent BuildBody(Position currentLocation, string eventId)
        {
            RemoteUpdateLocation location = null;
            // A null position still produces a body, with a null location and the given eventId.
            if (currentLocation != null)
            {
                location = new RemoteUpdateLocation
                {
                    Latitude = currentLocation.Latitude,
                    Longitude = currentLocation.Longitude,
                    Accuracy = currentLocation.Accuracy
                };
            }
            return new RemoteUpdateEvent
            {
                eventId = eventId,
                location = location
            };
        }

        /// <summary>
        /// The tracking timestamp comes from the time argument, converted to UTC before ToUnixTime,
        /// not from the position.
        /// </summary>
        RemoteTrackingEvent BuildBody(Position currentLocation, DateTime time)
        {
            RemoteTrackingLocation location = null;
            if (currentLocation != null)
            {
                location = new RemoteTrackingLocation
                {
                    Latitude = currentLocation.Latitude,
                    Longitude = currentLocation.Longitude,
                    Accuracy = currentLocation.Accuracy,
                    Altitude = currentLocation.Altitude,
                    AltitudeAccuracy = currentLocation.AltitudeAccuracy,
                    TimeStamp = time.ToUniversalTime().ToUnixTime()
                };
            }
            return new RemoteTrackingEvent
            {
                UserId = server.User.UserId,
                Location = location
            };
        }

        PostEventBody BuildBody(Report report)
        {
            var body = new PostEventBody();
            RemoteLocation location = null;

            if (report.Location != null)
            {
                location = new RemoteLocation
                {
                    Altitude = report.Location.Altitude,
                    Longitude = report.Location.Longitude,
                    Latitude = report.Location.Latitude,
                    TimeStamp = report.Location.TimeStamp.ToUniversalTime().ToUnixTime()
                };
            }

            // A null phone number is sent as an empty string. The media count is cast to ushort
            // without a check, so in the default unchecked context 65536 wraps to 0, and the
            // setter then ignores 0.
            var remoteEvent = new RemoteEvent
            {
                Message = report.Message,
                PanicId = report.CategoryId,
                Location = location,
                PhoneNumber = report.PhoneNumber ?? "",
                Title = report.Title,
                Type = report.CategoryType,
                UserId = server.User.UserId,
                NumberOfAttachments = (ushort)(report.Media == null ? 0 : report.Media.Count)
            };

            body.MobileEvent = remoteEvent;

            return body;
        }

        public async Task PostFileAsync(Report report, ReportMediaInfo mediaInfo, CancellationToken token)
        {
            // The wait does not take the cancellation token, so a caller blocked behind another
            // upload cannot cancel while waiting. Only the upload itself gets the token.
            await UploadThrottle.WaitAsync();
            try
            {
                var response = await server.PostAsync<bool>("api/multimedia/", null, report, mediaInfo, token);
                if (!response.IsOkResponse())
                {
                    throw RemoteReturnedNotOkException.FromResponse(response);
                }
            }
            finally
            {
                // Releasing in finally frees the slot even when the post throws or is cancelled;
                // otherwise every later upload would wait forever.
                UploadThrottle.Release();
            }
        }

        /// <summary>
        /// Maps the three known media types to their wire names. Any other value, such as Other,
        /// throws InvalidOperationException.
        /// </summary>
        public string TypeString(MediaType mediaType)
        {
            switch (mediaType)
            {
                case MediaType.Photo:
                    return "Photo";
                case MediaType.Video:
                    return "Video";
                case MediaType.Text:
                    return "Text";
            }
            throw new InvalidOperationException("Unknown media type " + mediaType);
        }

        public async Task<bool> PostDescriptionAsync(Report report, string description, CancellationToken token)
        {
            // The 2000-character limit applies to the raw text, not the encoded form. A null
            // description throws NullReferenceException here.
            if (description.Length > 2000)
            {
                throw new ArgumentException("Description length is longer than 2000");
            }

            // The text is URL-encoded before it goes into the JSON body; for example, "fire at
            // gate 2" becomes "fire+at+gate+2", and "é" grows to "%C3%A9".
            var descriptionEncoded = WebUtility.UrlEncode(description);
            var postBody = new RemoteDescriptionBody { eventId = report.RemoteId, description = descriptionEncoded };
            var response = await server.PostAsync<bool>("api/events/description", null, postBody, token);
            if (!response.IsOkResponse())
            {
                throw RemoteReturnedNotOkException.FromResponse(response);
            }
            return response.Result;
        }
    }
}
