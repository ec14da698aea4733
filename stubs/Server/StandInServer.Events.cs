// The PSS calls of the user's own events (authKey): an emergency, check-in, check-out or report (api/events/), its
// upgraded location, its description and media (api/multimedia/), and the positions sent while tracked.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GarvaRel.Stubs.Server
{
    public static partial class StandInServer
    {
        private static readonly string[] UserEventTypes = { "Panic", "Checkin", "Checkout", "Report" };

        private static void MapEvents(RouteGroupBuilder api)
        {
            api.MapPost("events/", async (HttpContext context, Store store) =>
            {
                var body = (await ReadBody<PostEventBody>(context))?.MobileEvent;
                if (body == null || !UserEventTypes.Contains(body.Type))
                {
                    return Fail("PssPostEventNullParams", "The body holds no MobileEvent of type Panic, Checkin, Checkout or Report.");
                }
                var user = CurrentDevice(context).User;
                if (body.UserId != user.UserId)
                {
                    return Fail("Unauthorized", "The event's UserId is not the id of this device's user.");
                }
                var category = store.FindOrganizationByCode(user.OrgCode).EventCategories.FirstOrDefault(c => c.Id == body.PanicId);
                if (category == null || category.Type != body.Type)
                {
                    return Fail("PssPostEventFailure", $"The organization has no {body.Type} category with id {body.PanicId}.");
                }
                if (!IsValid(body.Location))
                {
                    return Fail("PssInvalidGeolocatoin", "The event's location is not a position on earth.");
                }
                var userEvent = store.AddUserEvent(user, body);
                Console.WriteLine($"[event] {user.Email}: {userEvent.Type} {userEvent.EventId} \"{userEvent.Title}\" at {Describe(userEvent.Location)}");
                return Ok(userEvent.EventId);
            });

            api.MapPost("events/location", async (HttpContext context, Store store) =>
            {
                var body = await ReadBody<UpdateEventLocationBody>(context);
                if (body?.Location == null)
                {
                    return Fail("PssPostEventNullParams", "The body holds no eventId and location.");
                }
                var userEvent = store.FindUserEvent(CurrentDevice(context).User, body.EventId);
                if (userEvent == null)
                {
                    return Fail("PssInvalidEventId", "The user sent no event with this id.");
                }
                if (!IsValid(body.Location))
                {
                    return Fail("PssInvalidGeolocatoin", "The location is not a position on earth.");
                }
                store.UpdateEventLocation(userEvent, body.Location);
                Console.WriteLine($"[event] {userEvent.EventId} moved to {Describe(body.Location)}");
                return Ok(userEvent.EventId);
            });

            api.MapPost("events/description", async (HttpContext context, Store store) =>
            {
                var body = await ReadBody<EventDescriptionBody>(context);
                if (body?.Description == null)
                {
                    return Fail("PssPostEventNullParams", "The body holds no eventId and description.");
                }
                var userEvent = store.FindUserEvent(CurrentDevice(context).User, body.EventId);
                if (userEvent == null)
                {
                    return Fail("PssInvalidEventId", "The user sent no event with this id.");
                }
                var description = WebUtility.UrlDecode(body.Description);
                if (description.Length > 2000)
                {
                    return Fail("InfraLongTextMaximumLength", "The description is longer than 2000 characters.");
                }
                store.AddEventDescription(userEvent, description);
                Console.WriteLine($"[event] {userEvent.EventId} described: {description}");
                return Ok(true);
            });

            api.MapPost("events/usertrackingevent", async (HttpContext context, Store store) =>
            {
                var body = await ReadBody<TrackingEventBody>(context);
                if (body?.Location == null)
                {
                    return Fail("PssPostUserTrackingNullParams", "The body holds no UserId and Location.");
                }
                var user = CurrentDevice(context).User;
                if (body.UserId != user.UserId)
                {
                    return Fail("Unauthorized", "The UserId is not the id of this device's user.");
                }
                if (!IsValid(body.Location))
                {
                    return Fail("PssInvalidGeolocatoin", "The location is not a position on earth.");
                }
                var position = store.AddTrackedPosition(user, body.Location);
                Console.WriteLine($"[track] {user.Email} at {Describe(body.Location)}");
                return Ok(position.Id);
            });

            // A file of an event, as multipart form: FeedId (the event id), Ext, Type, Comment, ContentType and file.
            api.MapPost("multimedia/", async (HttpContext context, Store store) =>
            {
                if (!context.Request.HasFormContentType)
                {
                    return Fail("PssPostMediaFormFailure", "The media is sent as a multipart form.");
                }
                var form = await context.Request.ReadFormAsync();
                var userEvent = store.FindUserEvent(CurrentDevice(context).User, form["FeedId"]);
                if (userEvent == null)
                {
                    return Fail("PssInvalidEventId", "The user sent no event with this FeedId.");
                }
                if (string.IsNullOrEmpty(form["Type"]))
                {
                    return Fail("PssMissingMediaType", "The form holds no Type.");
                }
                if (string.IsNullOrEmpty(form["ContentType"]))
                {
                    return Fail("PssMissingContentType", "The form holds no ContentType.");
                }
                var file = form.Files["file"];
                if (file == null)
                {
                    return Fail("PssFailureToAddMediaData", "The form holds no file.");
                }
                var data = new MemoryStream();
                await file.CopyToAsync(data);
                var eventMedia = store.AddEventMedia(userEvent, new EventMedia
                {
                    Type = form["Type"],
                    Comment = form["Comment"],
                    Ext = form["Ext"],
                    ContentType = form["ContentType"],
                    FileName = file.FileName
                }, data.ToArray());
                Console.WriteLine($"[event] {userEvent.EventId}: {eventMedia.Type} {eventMedia.FileName} ({eventMedia.Size} bytes) stored as {eventMedia.MediaId}");
                return Ok(true);
            });
        }

        // No location is valid (the event was sent without one).
        private static bool IsValid(EventLocation location)
        {
            return location == null || (Math.Abs(location.Latitude) <= 90 && Math.Abs(location.Longitude) <= 180);
        }

        private static string Describe(EventLocation location)
        {
            return location == null ? "no location" : $"{location.Latitude}, {location.Longitude}";
        }
    }
}
