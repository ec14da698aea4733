/*
 * Persistent SQLite row linking a media id to an alert's remote id within an organization, with
 * both lookup columns indexed; the parameterless constructor lets the mapper build rows.
 */
using GarvaRel.Shared.Db;
using SQLite;

namespace GarvaRel.Shared.Model
{
    [Table("AlertAttachmentList")]
    public class AlertAttachmentList : Entity
    {
        public int OrganizationId { get; set; }
        [Indexed]
        public string AlertRemoteId { get; set; }
        [Indexed]
        public string MediaId { get; set; }
        public AlertAttachmentList() { }
        public AlertAttachmentList(int organizationId, string mediaId, string alertRemoteId)
        {
            OrganizationId = organizationId;
            MediaId = mediaId;
            AlertRemoteId = alertRemoteId;
        }
    }


}
