/*
 * Alert data: ids, type, message title, body and URL, start and end dates as longs, an emergency
 * flag, publisher and system labels, priority, category and a GeoJson string. It also holds lists
 * of response options, attachments and alert attachments, plus accountability data. No property
 * has an initializer, so any list or nested object can be null.
 */
using System.Collections.Generic;

namespace GarvaRel.Shared.Network.DataTransfer
{
    public class RemoteAlert
    {
        public string AlertId { get; set; }
        public string AlertMessageId { get; set; }
        public string AlertType { get; set; }
        public string MessageTitle { get; set; }
        public string MessageBody { get; set; }
        public string MessageUrl { get; set; }
        public long StartDate { get; set; }
        public long EndDate { get; set; }
        public bool Emergency { get; set; }
        public string Publisher { get; set; }
        public string SystemName { get; set; }
        public string Priority { get; set; }
        public string Category { get; set; }
        public string GeoJson { get; set; }
        public List<RemoteResponseOption> ResponseOptions { get; set; }
        public List<RemoteAttachment> Attachments { get; set; }
        public List<RemoteAlertAttachment> AlertAttachments { get; set; }
        public RemotePersonnelAccountabilityInfo PaEventInfo { get; set; }
        public RemoteAccountabilityOfficerInfo AccountabilityOfficerInfo { get; set; }
    }
}
