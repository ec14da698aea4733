/*
 * One response row of an alert report: the response text, its count and the users who gave it.
 * Users starts as an empty list.
 */
using System.Collections.Generic;
using GarvaRel.Shared.Model.Reporting;

namespace GarvaRel.Shared.Model.Iws
{
    public class AlertReportSummaryUsersDetails
    {
        public object UserDetails { get; set; }

        public string ResponseText { get; set; }

        public int ResponseCount { get; set; }

        public List<RespondedUser> Users { get; set; } = new List<RespondedUser>();
    }
}
