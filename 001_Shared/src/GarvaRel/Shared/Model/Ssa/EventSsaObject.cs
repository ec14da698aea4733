/*
 * Event object with a trimmed title and description, who and what details, a time, attachments and
 * an event subtype. Type is fixed to Event, so callers holding a base SsaObject can switch on it
 * and cast.
 */
using System;
using System.Collections.Generic;
using static GarvaRel.Shared.ErrorManagement.ErrorHandler;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;

namespace GarvaRel.Shared.Model.Ssa
{
    public class EventSsaObject : SsaObject
    {
        private string title;
        private string description;
        /// <summary>
        /// Who and What start as empty instances and their setters ignore null, so the getters
        /// never return null and callers can read nested fields without a check.
        /// </summary>
        private SsaWho who = new SsaWho();
        private SsaWhat what = new SsaWhat();

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value.SafeTrim();
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value.SafeTrim();
            }
        }

        public SsaWho Who
        {
            get
            {
                return who;
            }
            set
            {
                if (value != null)
                {
                    who = value;
                }
            }
        }

        public DateTime When { get; set; }

        public SsaWhat What
        {
            get
            {
                return what;
            }
            set
            {
                if (value != null)
                {
                    what = value;
                }
            }
        }
        public List<SsaAttachment> Attachments { get; set; }
        public override SsaObjectType Type
        {
            get { return SsaObjectType.Event; }
        }

        /// <summary>
        /// EventType is a separate subtype of the event, distinct from the Type discriminator
        /// above, which is always Event.
        /// </summary>
        public SsaEventType EventType { get; set; }
    }
}
