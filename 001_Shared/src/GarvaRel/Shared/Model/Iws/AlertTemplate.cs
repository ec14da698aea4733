/*
 * Content and targeting settings of an alert: text fields, response options taken from the
 * data-transfer types, flags for sending responses and for targeting all users or by location, and
 * target devices keyed by string.
 */
using System.Collections.Generic;
using GarvaRel.Shared.Network.DataTransfer.Iws;

namespace GarvaRel.Shared.Model.Iws
{
    public class AlertTemplate
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public string Type { get; set; }
        public string Severity { get; set; }
        public string Url { get; set; }
        public List<Network.DataTransfer.Iws.ResponseOption> Responses { get; set; }
        public bool ShouldSendResponse { get; set; }
        public bool TargetAllUsers { get; set; }
        public bool TargetLocation { get; set; }
        public Dictionary<string, TargetDevice> Devices { get; set; }
    }
}
