/*
 * Accountability alert stored in SQLite, with its info object persisted as a JSON text column and
 * its reminders held only in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvaRel.Shared.Utils;
using Newtonsoft.Json;
using SQLite;

namespace GarvaRel.Shared.Model
{
    [Table("personnelAccountabilityEvent")]
    public class PersonnelAccountabilityEvent : Alert
    {
        public override EventType Type => EventType.PersonnelAccountabilityEvent;
        public PersonnelAccountabilityEvent() { }

        public PersonnelAccountabilityEvent(int organizationId) : base(organizationId) { }

        [Ignore]
        public PersonnelAccountabilityInfo PersonnelAccountabilityInfo { get; set; }

        public string PersonnelAccountabilityInfoJson {
            get
            {
                // Serializes on every read, so a null info becomes the JSON text null, which the
                // setter turns back into null.
                return JsonConvert.SerializeObject(PersonnelAccountabilityInfo);
            }
            set
            {
                if (value == null)
                    PersonnelAccountabilityInfo = null;
                else
                    PersonnelAccountabilityInfo = JsonConvert.DeserializeObject<PersonnelAccountabilityInfo>(value);
            }
        }

        [Ignore]
        public IReadOnlyList<PersonnelAccountabilityInfo> Reminders { get; set; }

        /// <summary>
        /// Combines the base update time with the latest reminder time; when there is no reminder
        /// list, the reminder side is DateTime's default value.
        /// </summary>
        public override DateTime LastUpdateTime => base.LastUpdateTime.Max(Reminders?.Max(r => r.When) ?? default);

        public bool EventFromOldPSS { get; set; }
    }
}
