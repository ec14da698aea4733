/*
 * JSON-mapped attachment of an SSA object. The JSON field MediaType fills MimeType. IsDownloadable
 * is not serialized and is true only when MediaId is non-empty.
 */
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.Ssa
{
    public class SsaAttachment
    {
        public string MediaId { get; set; }
        public string ThumbnailId { get; set; }

        [JsonProperty("MediaType")]
        public string MimeType { get; set; }

        public string Text { get; set; }
        public string MediaSentTime { get; set; }

        [JsonIgnore]
        public bool IsDownloadable => !string.IsNullOrEmpty(MediaId);
    }
}
