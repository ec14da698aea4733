/*
 * Static helpers that read SSA objects for display and for framing them on a map. An alert refers
 * to objects by remote id, and GetSsaFromAlert resolves those ids against
 * OrganizationConnection.Instance.SsaObjects.All; the alert attachment checks build on that.
 * Attachment and contact lookups switch on the concrete object type and treat types without such
 * data as empty. GetTitle and GetSubtitle choose text by SsaObjectType. GetMinMaxPoint computes a
 * bounding box over every coordinate of the objects' geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel.MapModel;

namespace GarvaRel.Shared.Model.Ssa
{
    public static class SsaHelper
    {
        public static List<SsaObject> GetSsaFromAlert(Alert alert)
        {
            // A null alert, or one without SSA objects, gives a new empty list rather than null.
            if (alert == null || !alert.HasSsaObjects)
            {
                return new List<SsaObject>();
            }
            return OrganizationConnection.Instance.SsaObjects.All
                .Where(o => alert.SsaObjects.Contains(o.RemoteId))
                .ToList();
        }

        /// <summary>
        /// Compares AttachmentType with the enum name ignoring case, so "alertattachment" also
        /// matches.
        /// </summary>
        public static bool HasAlertAttachment(this Alert alert)
        {
            return alert.HasSsaObjects
                   && string.Equals(alert.AttachmentType, SsaObjectType.AlertAttachment.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public static bool HasMediaAttachment(this Alert alert)
        {
            // True when any referenced object has at least one attachment, whether or not it can
            // be downloaded.
            return GetSsaFromAlert(alert).Any(ObjectHasAttachment);
        }

        public static bool ObjectHasAttachment(SsaObject ssaObject)
        {
            var attachments = GetAttachments(ssaObject);
            return attachments != null && attachments.Count > 0;
        }

        public static List<SsaAttachment> GetAllMedia(SsaObject ssaObject)
        {
            // Keeps only downloadable attachments. Alert attachments keep every type, while other
            // objects keep only photo, video and audio, so a PDF on an event is left out here and
            // returned by GetPDFAttachments instead.
            var attachments = (GetAttachments(ssaObject) ?? new List<SsaAttachment>()).Where(a => a.IsDownloadable);
            if (ssaObject.Type != SsaObjectType.AlertAttachment)
            {
                attachments = attachments.Where(a => IsMediaType(a, MediaType.Photo, MediaType.Video, MediaType.Audio));
            }
            return attachments.ToList();
        }

        public static List<SsaAttachment> GetPDFAttachments(SsaObject ssaObject)
        {
            return (GetAttachments(ssaObject) ?? new List<SsaAttachment>())
                .Where(a => a.IsDownloadable && IsMediaType(a, MediaType.Pdf))
                .ToList();
        }

        public static List<SsaContact> GetAllPhones(PersonSsaObject person)
        {
            return GetContacts(person, "Phone");
        }

        public static List<SsaContact> GetAllEmail(PersonSsaObject person)
        {
            return GetContacts(person, "Email");
        }

        public static string GetTitle(SsaObject ssaObject)
        {
            switch (ssaObject.Type)
            {
                case SsaObjectType.Person:
                    var person = (PersonSsaObject)ssaObject;
                    // Trim removes the gap left by a missing name part. Example: a null first name
                    // and the last name "Smith" give "Smith".
                    return $"{person.FirstName} {person.LastName}".Trim();
                case SsaObjectType.Event:
                    var ssaEvent = (EventSsaObject)ssaObject;
                    // Falls back to the title of What when the event's own title is empty.
                    return string.IsNullOrEmpty(ssaEvent.Title) ? ssaEvent.What.Title : ssaEvent.Title;
                case SsaObjectType.Shape:
                    return ((ShapeSsaObject)ssaObject).Title;
                case SsaObjectType.AlertAttachment:
                    return ((AlertAttachmentSsaObject)ssaObject).Title;
                default:
                    return string.Empty;
            }
        }

        public static string GetSubtitle(SsaObject ssaObject)
        {
            switch (ssaObject.Type)
            {
                case SsaObjectType.Person:
                    // Phones come before e-mails, so the first phone wins, then the first e-mail.
                    // With no contacts the result is empty.
                    var contact = GetAllPhones((PersonSsaObject)ssaObject).Concat(GetAllEmail((PersonSsaObject)ssaObject)).FirstOrDefault();
                    return contact == null ? string.Empty : contact.Value;
                case SsaObjectType.Event:
                    var ssaEvent = (EventSsaObject)ssaObject;
                    return string.IsNullOrEmpty(ssaEvent.Description) ? ssaEvent.What.Body : ssaEvent.Description;
                case SsaObjectType.Shape:
                    return ((ShapeSsaObject)ssaObject).Description;
                case SsaObjectType.AlertAttachment:
                    return ((AlertAttachmentSsaObject)ssaObject).Description;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns a two-element array of the smallest and the largest latitude and longitude, both
        /// null when no usable coordinate exists. Example: points at lng 10, lat 50 and lng 12, lat
        /// 48 give min (48, 10) and max (50, 12).
        /// </summary>
        public static AHLatLng[] GetMinMaxPoint(List<SsaObject> ssaObjects)
        {
            AHLatLng min = null;
            AHLatLng max = null;
            foreach (var coordinates in ssaObjects.SelectMany(o => GetCoordinates(o.GeoObject)))
            {
                // Skips null entries and those with fewer than two values. Index 0 is read as
                // longitude and index 1 as latitude.
                if (coordinates == null || coordinates.Count < 2)
                {
                    continue;
                }
                double lat = coordinates[1];
                double lng = coordinates[0];
                // The first point creates two separate instances, so later updates to min never
                // change max.
                if (min == null)
                {
                    min = new AHLatLng(lat, lng);
                    max = new AHLatLng(lat, lng);
                    continue;
                }
                min.Lat = Math.Min(min.Lat, lat);
                min.Long = Math.Min(min.Long, lng);
                max.Lat = Math.Max(max.Lat, lat);
                max.Long = Math.Max(max.Long, lng);
            }
            return new[] { min, max };
        }

        /// <summary>
        /// A point yields its single coordinate list, while a polyline or polygon yields its list
        /// of coordinates. Unset geometry, or any other type, yields nothing.
        /// </summary>
        private static IEnumerable<List<double>> GetCoordinates(SsaGeoObject geoObject)
        {
            switch (geoObject)
            {
                case PointSsaGeoObject point when point.Point != null:
                    return new[] { point.Coordinates };
                case PolylineSsaGeoObject polyline when polyline.Polyline != null && polyline.Coordinates != null:
                    return polyline.Coordinates;
                case PolygonSsaGeoObject polygon when polygon.Polygon != null && polygon.Coordinates != null:
                    return polygon.Coordinates;
                default:
                    return Enumerable.Empty<List<double>>();
            }
        }

        /// <summary>
        /// Returns null for types that have no attachments, and callers treat null as empty.
        /// </summary>
        private static List<SsaAttachment> GetAttachments(SsaObject ssaObject)
        {
            switch (ssaObject)
            {
                case EventSsaObject ssaEvent:
                    return ssaEvent.Attachments;
                case ShapeSsaObject shape:
                    return shape.Attachments;
                case AlertAttachmentSsaObject alertAttachment:
                    return alertAttachment.Attachments;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Matches the prefix ignoring case, so "PhoneWork" counts for "Phone". Contacts with a
        /// null Type are skipped, and a null person or a null contact list gives an empty list.
        /// </summary>
        private static List<SsaContact> GetContacts(PersonSsaObject person, string kind)
        {
            if (person == null || person.Contacts == null)
            {
                return new List<SsaContact>();
            }
            return person.Contacts
                .Where(c => c.Type != null && c.Type.StartsWith(kind, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        private static bool IsMediaType(SsaAttachment attachment, params MediaType[] mediaTypes)
        {
            // A null MimeType never matches. Otherwise ToMediaType converts it and the result is
            // checked against the given types.
            return attachment.MimeType != null && mediaTypes.Contains(attachment.MimeType.ToMediaType());
        }
    }
}
