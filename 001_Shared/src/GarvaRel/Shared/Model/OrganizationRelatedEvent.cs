/*
 * Base for stored events tied to an organization, keeping a Start time normalized to UTC and
 * ordering events by LastUpdateTime, newest first.
 */
using System;
using GarvaRel.Shared.Db;
using GarvaRel.Shared.Utils;
using SQLite;

namespace GarvaRel.Shared.Model
{
    public abstract class OrganizationRelatedEvent : EntityWithAssociations, IEvent
    {
        public abstract EventType Type { get; }

        public virtual string OriginatorText
        {
            get
            {
                return Res.strings.you;
            }
        }

        private DateTime start { get; set; }

        /// <summary>
        ///     Time when an event was initially sent (if any). If not sent - values of the event creation.
        /// </summary>
        public DateTime Start
        {
            get => start;
            set
            {
                if (value.Kind == DateTimeKind.Unspecified)
                {
                    // Unspecified values are relabelled UTC with no clock shift, and Local values
                    // stay Local.
                    start = DateTime.SpecifyKind(value, DateTimeKind.Utc);
                }
                else
                {
                    start = value;
                }
            }
        }

        public virtual DateTime LastUpdateTime { get { return Start; } }

        public virtual int CompareTo(OrganizationRelatedEvent other)
        {
            // Negated so that newer events sort first: an event updated at 12:00 compares as less
            // than one updated at 11:00.
            return -LastUpdateTime.CompareTo(other.LastUpdateTime);
        }
        /// <summary>
        ///     Organization that was active, when event was sent.
        /// </summary>
        [Indexed]
        public int OrganizationId { get; set; }

        protected OrganizationRelatedEvent(int organizationId)
        {
            OrganizationId = organizationId;
            // The parameterless constructor below sets neither, leaving OrganizationId at 0 and
            // Start at DateTime.MinValue until assigned.
            Start = DateTime.UtcNow;
        }

        protected OrganizationRelatedEvent()
        {
        }
    }
}
