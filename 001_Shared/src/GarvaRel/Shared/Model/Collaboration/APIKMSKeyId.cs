/*
 * Maps the JSON fields of the same names to the ScsKmsKey string and a collaboration-manager role
 * flag.
 */
using System;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.Collaboration
{
    public class APIKMSKeyId
    {
        [JsonProperty("ScsKmsKey")]
        public string ScsKmsKey { get; set; }

        [JsonProperty("HasCollaborationManagerRole")]
        public Boolean HasCollaborationManagerRole { get; set; }
    }
}
