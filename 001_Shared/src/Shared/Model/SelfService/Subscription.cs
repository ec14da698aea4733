/*
 * Holds an organisation subscription whose start and end dates are stored as raw strings and
 * formatted on each read, plus lists of active and available subscriptions. StartDate and EndDate
 * parse the stored text and format it with ToDateString; Duration joins the two formatted values
 * as start - end.
 */
using GarvaRel.Shared.Utils;
using Res;
using System;
using System.Collections.Generic;

namespace Shared.Model.SelfService
{
    public class OrgSubscription
    {
        string startdate;
        string enddate;
        public string OrgCode { get; set; }
        public string OrganizationName { get;  set; }
        public string StartDate
        {
            get
            {
                return GetFormattedDate(startdate, string.Empty);
            }
            set
            {
                startdate = value;
            }
        }
        public string EndDate
        {
            get
            {
                return GetFormattedDate(enddate, strings.none);
            }
            set
            {
                enddate = value;
            }
        }
        public string Duration { get { return GetDuration(StartDate, EndDate); } }

        /// <summary>
        /// Null or empty gives an empty string; text that does not parse gives defaultValue, so a
        /// bad end date reads as strings.none but a bad start date as empty.
        /// </summary>
        string GetFormattedDate(string dateString, string defaultValue)
        {
            if (!string.IsNullOrEmpty(dateString))
            {
                DateTime parsedDate;
                if (DateTime.TryParse(dateString, out parsedDate))
                {
                    return parsedDate.ToDateString();
                }
                return defaultValue;
            }
            return string.Empty;
        }

        /// <summary>
        /// Receives already formatted values and parses them again; an empty end becomes
        /// strings.none, so a subscription without an end date reads as the start date, a dash and
        /// the none text.
        /// </summary>
        string GetDuration(string start, string end)
        {
            DateTime parsedDate;
            if (DateTime.TryParse(start, out parsedDate))
            {
                start = parsedDate.ToDateString();
            }
            if (!string.IsNullOrEmpty(end))
            {
                DateTime parsedEndDate;
                if (DateTime.TryParse(end, out parsedEndDate))
                {
                    end = parsedEndDate.ToDateString();
                }
            }
            else
            {
                end = strings.none;
            }

            return string.Format("{0} - {1}", start, end);
        }
    }

    public class Subscription
    {
        public List<OrgSubscription> ActiveSubscriptions { get; set; }
        public List<OrgSubscription> AvailableSubscriptions { get; set; }
    }
}
