/*
 * Maps upper-case JSON keys to a domain id, a count of days for showing ended collaborations (held
 * as a string), a production flag and a discovery URL.
 */
using System;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.Collaboration
{
    public class APISystemConfigs
    {
        [JsonProperty("DOMAIN_ID")]
        public string DomainID { get; set; }

        [JsonProperty("ENDED_COLLABORATION_SHOW_DAYS")]
        public string EndedCollaborationShowDays { get; set; }

        [JsonProperty("IS_SCS_PRODUCTION")]
        public Boolean isSCSProduction { get; set; }

        [JsonProperty("SCS_DISCOVERY_URL")]
        public string scsDiscoveryUrl { get; set; }
    }
}
