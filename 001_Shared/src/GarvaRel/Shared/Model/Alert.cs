/*
 * Models an alert event as a SQLite row. List and object fields are marked Ignore and are stored
 * through companion columns: JSON for RawGeoJson and RawSsaObjects, RawStatus, PriorityCode,
 * CategoryCode, and RecipientId with RecipientName. Response options live in their own table, and
 * AfterInsert, AfterDelete and AfterLoad keep it in step with the alert's Id; AfterLoad also
 * refills AlertAttachments. Update merges in a newer copy of the same alert, and IsFull decides
 * whether it takes only Status or every field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvaRel.Shared.Db;
using GarvaRel.Shared.ErrorManagement;
using static GarvaRel.Shared.ErrorManagement.ErrorHandler;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Location;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;
using GeoJSON.Net.Feature;
using Newtonsoft.Json;
using Res;
using SQLite;

namespace GarvaRel.Shared.Model
{
    /// <summary>
    /// Alert event.
    /// </summary>
    [Table("alert")]
    public class Alert : OrganizationRelatedEvent
    {
        [Ignore]
        public override EventType Type { get { return EventType.Alert; } }

        #region QueryFields

        public override string OriginatorText { get { return SystemName; } }

        public string Title { get; set; }
        
        public string Body { get; set; }
        public string OrgCode { get; set; }

        /// <summary>
        /// Acknowledged alerts show the localized acknowledged text. Otherwise the chosen option is
        /// looked up in Responses by RepliedResponseRemoteId, and the result is null when no option
        /// matches, for example before any reply.
        /// </summary>
        public string SelectedResponseString
        {
            get
            {
                if (Status == AlertStatus.Acknowledged)
                    return strings.acknowledged;

                var response = Responses.Find(r => r.RemoteId == RepliedResponseRemoteId);
                if (response == null) return null;
                return response.Text;
            }
        }

        /// <summary>
        /// Uses the same lookup as SelectedResponseString but has no acknowledged shortcut, so it
        /// gives null unless a matching option exists, and then that option's number.
        /// </summary>
        public string SelectedCallBridgeNumber
        {
            get
            {
                var response = Responses.Find(r => r.RemoteId == RepliedResponseRemoteId);
                if (response == null) return null;
                return response.CallBridgeNumber;
            }
        }

        /// <summary>
        /// True as soon as any option has a non-null call bridge number.
        /// </summary>
        public bool HasCallBridgeNumber
        {
            get
            {
                foreach (var response in Responses)
                {
                    if (response.CallBridgeNumber != null)
                        return true;
                }
                return false;
            }
        }

        public bool IsRead { get; set; }
        /// <summary>
        /// Both acknowledging and responding count as a reply; AlertUpdater checks this to skip a
        /// second acknowledgement.
        /// </summary>
        public bool HasReplied { get { return Status == AlertStatus.Acknowledged || Status == AlertStatus.Response; } }
        /// <summary>
        /// Compares against UTC now, so End is expected in UTC.
        /// </summary>
        public bool HasEnded { get { return End <= DateTime.UtcNow; } }
        [Ignore]
        public bool IsSendingResponse { get; set; } // This is an in-memory flag
        public bool HasSsaObjects { get { return SsaObjects != null && SsaObjects.Any(); } }
        public long Checkpoint { get; set; }

        [Ignore]
        public AlertPriority? Priority { get; set; } // Don't need to conserve this, it's deprecated.
        /// <summary>
        /// Maps the nullable enum to -1 and back: a null Priority stores -1, while a stored 2 reads
        /// back as (AlertPriority)2. CategoryCode below follows the same -1 rule for Category.
        /// </summary>
        public int PriorityCode { get { return Priority.HasValue ? (int)Priority : -1; } set { Priority = value != -1 ? (AlertPriority?)value : null; } }
        public int CategoryCode { get { return Category.HasValue ? (int)Category : -1; } set { Category = value != -1 ? (AlertCategory?)value : null; } }

        [Ignore]
        public AlertCategory? Category { get; set; } // Don't need to conserve this, it's deprecated.

        public bool HasRelatedInfo { get { return HasMap; } }

        public bool HasResponseOptions { get { return Responses.Count > 0; } }

        public bool HasAdditionalInfo { get { return !string.IsNullOrEmpty(Url); } }

        [Indexed]
        public string RemoteId { get; set; }
        public DateTime End { get; set; }

        public DateTime Replied { get; set; }

        /// <summary>
        /// Takes Max of the base update time and Replied, so a later reply counts as the latest
        /// change.
        /// </summary>
        public override DateTime LastUpdateTime { get { return base.LastUpdateTime.Max(Replied); } }

        public int RepliedResponseRemoteId { get; set; }
        public string MessageId { get; set; }
        
        public string ExternalDeviceId { get; set; }

        /// <summary>
        /// Used by client to display Responses box with Call button as first button.
        /// </summary>
        public bool IsEmergency { get; set; }

        /// <summary>
        /// RawGeoJson is null exactly when GeoJson is null, so this checks that a collection exists
        /// before counting its features.
        /// </summary>
        [Ignore]
        public bool HasMap { get { return RawGeoJson != null && GeoJson.Features.Count > 0; } }

        public string Url { get; set; }

        public string SystemName { get; set; }

        [Ignore]
        public FeatureCollection GeoJson { get; set; }
        /// <summary>
        /// Stored JSON form of GeoJson. Each read serializes again, each write replaces GeoJson,
        /// and null passes through as null.
        /// </summary>
        public string RawGeoJson
        {
            get { return GeoJson == null ? null : JsonConvert.SerializeObject(GeoJson); }
            set { GeoJson = value == null ? null : JsonConvert.DeserializeObject<FeatureCollection>(value); }
        }

        [Ignore]
        public List<string> SsaObjects { get; set; }
        public string AttachmentType { get; set; }
        /// <summary>
        /// Same JSON round trip as RawGeoJson, applied to the SsaObjects list.
        /// </summary>
        public string RawSsaObjects
        {
            get { return SsaObjects == null ? null : JsonConvert.SerializeObject(SsaObjects); }
            set { SsaObjects = value == null ? null : JsonConvert.DeserializeObject<List<string>>(value); }
        }

        [Ignore]
        public List<ResponseOption> Responses { get; set; }

        /// <summary>
        /// Built from the two stored columns. A null RecipientId yields no recipient, and assigning
        /// null clears both columns.
        /// </summary>
        [Ignore]
        public Recipient Recipient
        {
            get { return RecipientId != null ? new Recipient { Id = RecipientId, Name = RecipientName } : null; }
            set
            {
                RecipientId = value == null ? null : value.Id;
                RecipientName = value == null ? null : value.Name;
            }
        }

        public string Publisher { get; set; }
        public string RecipientId { get; set; }
        public string RecipientName { get; set; }

        [Ignore]
        public List<AlertAttachmentFile> AlertAttachments { get; set; }

        [Ignore]
        public AlertStatus Status { get; set; }

        /// <summary>
        /// Persisted form of Status. Parsing ignores case, and unknown text becomes
        /// AlertStatus.Other.
        /// </summary>
        public string RawStatus 
        { 
            get
            {
                return Status.Value;
            }
            set
            {
                Status = AlertStatus.Parse(value);
            }
        }

        #endregion QueryFields

        /// <summary>
        /// False after the parameterless constructor, and true for alerts built with an
        /// organization id or loaded from the database. Update copies more than Status only from
        /// full alerts.
        /// </summary>
        [Ignore]
        public bool IsFull { get; set; }

        public static readonly string ForceCrashTitle = "WARNING! This Alert will crash the GarvaRel Notifier App!";

        public Alert()
        {
        }

        public Alert(int organizationId)
            : base(organizationId)
        {
            IsFull = true;
        }

        /// <summary>
        /// Merges another copy of the same alert. Status is always taken, and the remaining fields
        /// only when the source is full. IsRead is ORed, so a read alert never turns unread here.
        /// </summary>
        public void Update(Alert alert)
        {
            if (alert.RemoteId != RemoteId)
                throw new InvalidOperationException(string.Format("Can't update alert using an alert with a different RemoteId. Original alert RemoteId=[{0}], other alert RemoteId=[{1}]", RemoteId, alert.RemoteId));

            Status = alert.Status;

            if (!alert.IsFull)
                return;

            Start = alert.Start;
            Title = alert.Title;
            Body = alert.Body;
            End = alert.End;
            RepliedResponseRemoteId = alert.RepliedResponseRemoteId;
            Replied = alert.Replied;
            IsEmergency = alert.IsEmergency;
            Url = alert.Url;
            SystemName = alert.SystemName;
            Responses = alert.Responses;
            Recipient = alert.Recipient;
            Publisher = alert.Publisher;
            Url = alert.Url;
            Priority = alert.Priority;
            Category = alert.Category;
            SsaObjects = alert.SsaObjects;
            IsRead = IsRead || alert.IsRead;
            OrgCode = alert.OrgCode;
            AttachmentType = alert.AttachmentType;
            AlertAttachments = alert.AlertAttachments;
        }

        /// <summary>
        /// Replaces the stored options with the current Responses, each stamped with this alert's
        /// Id. Deleting first keeps a single set of option rows per alert Id.
        /// </summary>
        public override void AfterInsert(ISQLiteConnectionWrapper db)
        {
            base.AfterInsert(db);

            DeleteAssociations(db);
            Responses.ForEach(r => r.AlertId = Id);
            db.InsertAll(Responses);
        }

        void DeleteAssociations(ISQLiteConnectionWrapper db)
        {
            db.DeleteAll<ResponseOption>(r => r.AlertId == Id);
        }

        /// <summary>
        /// Removes this alert's option rows so that none are left pointing at a deleted alert.
        /// </summary>
        public override void AfterDelete(ISQLiteConnectionWrapper db)
        {
            DeleteAssociations(db);
            base.AfterDelete(db);
        }

        /// <summary>
        /// Options are ordered by RemoteId so their order is stable. Attachments are matched by the
        /// alert's RemoteId, not by the local Id, and a loaded alert counts as full.
        /// </summary>
        public override void AfterLoad(ISQLiteConnectionWrapper db)
        {
            base.AfterLoad(db);

            var ros = db.FindAll<ResponseOption>(o => o.AlertId == Id).OrderBy(o => o.RemoteId);
            Responses = new List<ResponseOption>(ros);

            var attachments = db.FindAll<AlertAttachmentFile>(o => o.AlertRemoteId == RemoteId);
            AlertAttachments = new List<AlertAttachmentFile>(attachments);

            IsFull = true;
        }
    }
}
