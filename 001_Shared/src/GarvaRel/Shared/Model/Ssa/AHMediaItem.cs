/*
 * Plain data for one media entry: its path, type, ids, text, and flags marking whether it came
 * from an alert or collab attachment.
 */
namespace GarvaRel.Shared.Model.Ssa
{
 public   class AHMediaItem
    {
        public string MediaPath { get; set; }
        public MediaType Type { get; set; }
        public string MediaId { get; set; }
        public string ThumbnailId { get; set; }
        public string Text { get; set; }
        public bool MediaFromAlertAttachment { get; set; }

        public string AlertRemoteId { get; set; }
        public bool MediaFromCollabAttachment { get; set; }
    }
}
