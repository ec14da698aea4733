using GarvaRel.Shared.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarvaRel.Shared.Services
{
    public class EventsAggregator
    {

        public EventsAggregator()
        {
          
        }

        /// <summary>
        /// Non-PA events pass through untouched, PA events are replaced by their aggregated form,
        /// and the merged list is ordered by the events' own CompareTo.
        /// </summary>
        public List<OrganizationRelatedEvent> Aggregate(List<OrganizationRelatedEvent> rawEvents)
        {
            List<OrganizationRelatedEvent> alerts = rawEvents.Where(a => a.Type != EventType.PersonnelAccountabilityEvent).ToList();
            List<PersonnelAccountabilityEvent> paEvents = AggregateAlerts(rawEvents);

            List<OrganizationRelatedEvent> result = alerts.Union(paEvents).ToList();
            result.Sort((x, y) => x.CompareTo(y));
            return result;
        }

        private List<PersonnelAccountabilityEvent> AggregateAlerts(List<OrganizationRelatedEvent> rawEvents)
        {
            // Only PA events whose Target is "opr" or "usr" (any case) survive. PA events with any
            // other target are dropped from the output.
            List<PersonnelAccountabilityEvent> paEvents = rawEvents.Where(a => a.Type == EventType.PersonnelAccountabilityEvent).Cast<PersonnelAccountabilityEvent>().ToList();
            List<PersonnelAccountabilityEvent> paOrgEvents = paEvents.Where(a => a.PersonnelAccountabilityInfo.Target.ToLower() == "opr").ToList();
            // Organisation-level events are not grouped. One is returned per raw event, ordered by
            // When.
            paOrgEvents = paOrgEvents.OrderBy(arg => arg.PersonnelAccountabilityInfo.When).ToList();
            List<PersonnelAccountabilityEvent> paUserEvents = paEvents.Where(a => a.PersonnelAccountabilityInfo.Target.ToLower() == "usr").ToList().OrderBy(arg => arg.PersonnelAccountabilityInfo.When).ToList();
            List<PersonnelAccountabilityEvent> resultEvents = new List<PersonnelAccountabilityEvent>();

            // PA and PA Reminders are sent in different events.
            // In the presentation layer we want to only show the PA once with a list of reminders
            // AA Check in with reminders doesnt show PA reminders
            // PAR doesnt have uniquie identtifier so we have to search as Remote Id
            foreach (IGrouping<string, PersonnelAccountabilityEvent> evnts in paUserEvents.GroupBy(paEvent => paEvent.PersonnelAccountabilityInfo.RemoteId))
            {
                // A failure in one group is logged and only that group is left out. The remaining
                // groups are still aggregated.
                try
                {
                    // first event in the list is the primary event
                    List<PersonnelAccountabilityEvent> personnelAccountabilityEvents = evnts.OrderBy(e => e.Start).ToList();
                    // GroupBy never yields an empty group, so index 0 exists. The primary's own
                    // info is also included in Reminders.
                    PersonnelAccountabilityEvent primaryEvent = personnelAccountabilityEvents[0];
                    primaryEvent.Reminders = personnelAccountabilityEvents.Select(e => e.PersonnelAccountabilityInfo).ToList();
                    primaryEvent.End = CalculateEndDate(personnelAccountabilityEvents);
                    resultEvents.Add(primaryEvent);
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to aggregate PA reminders for PA id " + evnts.Key, ex);
                }
            }

            // Add Organizational Level Events
            return resultEvents.Union(paOrgEvents).ToList();
        }

        /// <summary>
        /// Precedence: an event from the old PSS wins, then a single close event, then an estimate
        /// from the latest event by When.
        /// </summary>
        private DateTime CalculateEndDate(List<PersonnelAccountabilityEvent> sortedEvents)
        {
            // The EventEndTime is set on SOAP meddages so if the event has been closed during an outage using the web 
            // then it will be marked in the SOAP messages
            PersonnelAccountabilityEvent outageEvent = sortedEvents.FirstOrDefault(e => e.EventFromOldPSS);
            if (outageEvent != null)
            {
                Logger.Verbose($"PA event is already marked as ended [{outageEvent.Title}] with id [{outageEvent.PersonnelAccountabilityInfo.RemoteId}], using its end time of [{outageEvent.End}]");
                return outageEvent.End;
            }

            // The event may be closed online so we need to look for a close event coming back over HTTP
            PersonnelAccountabilityEvent closeEvent = sortedEvents.SingleOrDefault(e => e.PersonnelAccountabilityInfo.Type.ToLowerInvariant() == "close");
            if (closeEvent != null)
            {
                Logger.Verbose($"Close event found for PA event [{closeEvent.Title}] with id [{closeEvent.PersonnelAccountabilityInfo.RemoteId}], using its end time of [{closeEvent.End}]");
                // if the close time is in the future use the current time
                if (closeEvent.PersonnelAccountabilityInfo.EventEndTime > DateTime.UtcNow)
                {
                    return DateTime.UtcNow;
                }
                return closeEvent.PersonnelAccountabilityInfo.EventEndTime;
            }

            // We didnt find an event or a close event so we have to try to figure it out
            List<PersonnelAccountabilityEvent> timeSortedEvents = sortedEvents.OrderBy(arg => arg.PersonnelAccountabilityInfo.When).ToList();
            DateTime proposedEnd = timeSortedEvents[sortedEvents.Count - 1].PersonnelAccountabilityInfo.EventEndTime;
            // Year 1 is default(DateTime), i.e. EventEndTime was never set.
            if (proposedEnd.Year == 1)
            { // this means its not set
                proposedEnd = timeSortedEvents[sortedEvents.Count - 1].End;
            }

            Logger.Verbose($"Close event not found for PA event [{sortedEvents[0].Title}] with id [{sortedEvents[0].PersonnelAccountabilityInfo.RemoteId}], using EventEndTime of [{proposedEnd}], using End of [{timeSortedEvents[sortedEvents.Count - 1].End}]");
            // if the close time is in the past or the last event has ended use the current time
            if (proposedEnd < DateTime.UtcNow)
            {
                proposedEnd = DateTime.UtcNow;
            }
            else if (timeSortedEvents[sortedEvents.Count - 1].End < DateTime.UtcNow)
            {
                proposedEnd = DateTime.UtcNow;
            }

            PersonnelAccountabilityEvent firstEvent = sortedEvents[0];
            Logger.Verbose($"Close event not found for PA event [{firstEvent.Title}] with id [{firstEvent.PersonnelAccountabilityInfo.RemoteId}], using max end time of [{proposedEnd}]");
            return proposedEnd;
        }
    }
}
