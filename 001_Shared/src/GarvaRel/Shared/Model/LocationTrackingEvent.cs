/*
 * Turns a JSON schedule message into the separate stored columns of a location-tracking schedule
 * row. It also expands the schedule into the times at which locations should be reported.
 * Assigning ScheduleInfoJson deserializes a ScheduleInfo, whose Start and End setters treat
 * unspecified-kind times as UTC. It then maps the event word to ScheduleState and copies the id,
 * interval, admin flag and split date and time parts onto the entity. Equals compares only a
 * subset of these columns.
 */
using SQLite;
using System;
using System.Collections.Generic;
using GarvaRel.Shared.Db;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model
{
    /// <summary>
    /// Row of the locationTrackingEvent table; every schedule field is its own column, so the
    /// parsed ScheduleInfo object itself is never stored.
    /// </summary>
    [Table("locationTrackingEvent")]
    public class LocationTrackingEvent : Entity
    {
        public LocationTrackingEvent() { }
        public string IWSID { get; set; }       
        public string OrgCode { get; set; }
        public string UserID { get; set; }
        public int ScheduleId { get; set; }
        public int ScheduleInterval { get; set; }
        public bool EnforceAdminPreference { get; set; }
        public DateTime ScheduleStartDate { get; set; }
        public DateTime ScheduleEndDate { get; set; }
        public TimeSpan ScheduleStartTime { get; set; }
        public TimeSpan ScheduleEndTime { get; set; }
        public ScheduleState ScheduleState { get; set; }
        public ScheduleRunningState ScheduleRunningState { get; set; }
        public int ScheduleUpdatedBy { get; set; }        
        /// <summary>
        /// Holds the last parsed message only in memory; it is private and ignored by the table
        /// mapping, so it is null again for a row read back from the database.
        /// </summary>
        [Ignore]
        private ScheduleInfo ScheduleInfo { get; set; }
        // Setting this will prevent saving to the database, but it's ok we are persisting eah separate property anyway
        [Ignore]
        public string ScheduleInfoJson

        {
            // Null clears ScheduleInfo but leaves every copied column with its previous value.
            set
            {
                if (value == null)
                {
                    ScheduleInfo = null;
                }
                else
                {
                    try
                    {
                        // A JSON parse failure, or a null Event or EnforceAdminPreference, throws
                        // here or below and is only logged. Columns assigned before the failure
                        // keep their new values and the rest keep their old ones.
                        ScheduleInfo = JsonConvert.DeserializeObject<ScheduleInfo>(value);
                        // The event word is matched case-insensitively; "START", "Start" and
                        // "start" all give ScheduleState.Start.
                        if (ScheduleInfo.Event.ToLower().Equals("start"))
                        {
                            ScheduleState = ScheduleState.Start;
                        }
                        else if (ScheduleInfo.Event.ToLower().Equals("update"))
                        {
                            ScheduleState = ScheduleState.Update;
                        }
                        else if (ScheduleInfo.Event.ToLower().Equals("delete"))
                        {
                            ScheduleState = ScheduleState.Delete;
                        }
                        else
                        {
                            // An unrecognised event leaves ScheduleState unchanged, but the
                            // remaining fields below are still copied.
                            Logger.Info("Unknown schedule event type");
                        }

                        this.ScheduleId = ScheduleInfo.ScheduleId;
                        this.ScheduleInterval = ScheduleInfo.Interval;
                        // Only "y" or "Y" counts as enforced; "yes", "N" or an empty string all
                        // give false.
                        this.EnforceAdminPreference = ScheduleInfo.EnforceAdminPreference.ToUpper().Equals("Y") ? true : false;
                        // Start and End are split into a date column and a time-of-day column,
                        // e.g. 2:30 PM on some day becomes that day at midnight plus 14:30:00.
                        this.ScheduleStartDate = ScheduleInfo.Start.Date;
                        this.ScheduleStartTime = ScheduleInfo.Start.TimeOfDay;
                        this.ScheduleEndDate = ScheduleInfo.End.Date;
                        this.ScheduleEndTime = ScheduleInfo.End.TimeOfDay;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error Deserialize ScheduleInfo: " + ex.Message);
                    }
                }

            }
        }

        /// <summary>
        /// Steps from start by ScheduleInterval minutes and includes every step that does not pass
        /// end. For example, 10:00 to 10:50 with an interval of 15 gives div = 3.33, so i runs 0..3
        /// and yields 10:00, 10:15, 10:30 and 10:45.
        /// </summary>
        public List<DateTime> CreateLocationUpdateTimeList(DateTime start, DateTime end)
        {
            List<DateTime> toReturn = new List<DateTime>();
            var div = (end - start).TotalMinutes / this.ScheduleInterval;
            for (int i = 0; i <= div; ++i)
            {
                toReturn.Add(start.AddMinutes(this.ScheduleInterval * i));
            }

            return toReturn;
        }

        /// <summary>
        /// Two events are equal when interval, end date, end time and the admin-enforcement flag
        /// all match; ScheduleId, start values and states are not compared.
        /// </summary>
        public override bool Equals(object value)
        {
            if (value == null)
            {
                return false;
            }

            var objAsLocationTrackingEvent = value as LocationTrackingEvent;
            if (objAsLocationTrackingEvent == null)
            {
                return false;
            }
            else if (ScheduleInterval.Equals(objAsLocationTrackingEvent.ScheduleInterval))
            {
                if(ScheduleEndDate.Equals(objAsLocationTrackingEvent.ScheduleEndDate))
                {
                    if(ScheduleEndTime.Equals(objAsLocationTrackingEvent.ScheduleEndTime))
                    {
                        return this.EnforceAdminPreference.Equals(objAsLocationTrackingEvent.EnforceAdminPreference);
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Shape of the incoming schedule JSON; EnforceAdminPreference arrives as a text flag and is
    /// turned into a bool by LocationTrackingEvent.
    /// </summary>
    public class ScheduleInfo
    {
        public string Event { get; set; }
        public int ScheduleId { get; set; }
        public int Interval { get; set; }
        public string EnforceAdminPreference { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// A value without a time-zone kind is labelled UTC without shifting its clock value; Local
        /// or Utc values are stored as given.
        /// </summary>
        public DateTime Start { get { return StartDate; } set { StartDate = value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Utc) : value; } }
        public DateTime End { get { return EndDate; } set { EndDate = value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Utc) : value; } }
    }
}
