/*
 * Plain Entity-derived record of event status fields (identifiers, organization code, status text,
 * common name and a numeric sort order), with no logic of its own.
 */
using GarvaRel.Shared.Db;
using SQLite;

namespace GarvaRel.Shared.Model
{
    public class EventUserStatuses : Entity
    {
        public EventUserStatuses()
        {
        }
        public string EventID { get; set; }
        public string IWSID { get; set; }
        public string OrgCode { get; set; }
        public string EventStatus { get; set; }
        public string StatusDescription { get; set; }
        public string CommonName { get; set; }
        public long SortOrder { get; set; }
    }
}
