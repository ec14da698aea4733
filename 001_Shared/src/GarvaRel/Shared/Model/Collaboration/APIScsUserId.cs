/*
 * Maps the JSON fields of the same names to the ScsUserId string and a collaboration-manager role
 * flag.
 */
using System;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.Collaboration
{
    public class APIScsUserId
    {
        [JsonProperty("ScsUserId")]
        public string ScsUserId { get; set; }

        [JsonProperty("HasCollaborationManagerRole")]
        public Boolean HasCollaborationManagerRole { get; set; }
    }
}
