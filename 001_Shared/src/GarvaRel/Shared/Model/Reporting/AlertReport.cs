/*
 * Data shapes for an alert report: a summary per alert identifier with its status and delivery
 * counts per recipient type, each with its list of responses, plus a responded user with grouped
 * phone and email entries. The first three types map to JSON through explicit Newtonsoft property
 * names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GarvaRel.Shared.Model.Reporting
{
    public class AlertReportSummary
    {
        /// <summary>
        /// Each JsonProperty fixes the JSON key, so renaming a property doesn't change the
        /// serialized name.
        /// </summary>
        [JsonProperty("Recipient")]
        public List<Recipient> Recipient { get; set; }
        [JsonProperty("Auid")]
        public string Auid { get; set; }
        [JsonProperty("AlertStatus")]
        public string AlertStatus { get; set; }
    }

    public class Respons
    {
        [JsonProperty("Id")]
        public string Id { get; set; }
        [JsonProperty("Response")]
        public string Response { get; set; }
        [JsonProperty("Count")]
        public int Count { get; set; }
    }

    public class Recipient
    {
        [JsonProperty("RecipientType")]
        public string RecipientType { get; set; }
        [JsonProperty("Targeted")]
        public int Targeted { get; set; }
        [JsonProperty("Sent")]
        public int Sent { get; set; }
        [JsonProperty("NoResponse")]
        public int NoResponse { get; set; }
        [JsonProperty("Responded")]
        public int Responded { get; set; }
        [JsonProperty("Responses")]
        public List<Respons> Responses { get; set; }
    }

    public class RespondedUser
    {
        /// <summary>
        /// Both groups start as empty dictionaries, so a new instance has neither one null unless a
        /// setter assigns null.
        /// </summary>
        public RespondedUser()
        {
            PhoneGroup = new Dictionary<string, System.Tuple<string, string>>();
            EmailGroup = new Dictionary<string, System.Tuple<string, string>>();
        }
        public string Status { get; set; }
        public string LOGIN_ID { get; set; }
        public string DisplayName { get; set; }

        public Dictionary<string, System.Tuple<string, string>> PhoneGroup { get; set; }
        public Dictionary<string, System.Tuple<string, string>> EmailGroup { get; set; }
    }
}
