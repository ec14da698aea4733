/*
 * sqlite-net table row holding a user's collaboration settings and flags.
 */
using SQLite;
using GarvaRel.Shared.Db;

namespace GarvaRel.Shared.Model.Collaboration
{
    /// <summary>
    /// The Table attribute fixes the table name; each public property becomes a column.
    /// </summary>
    [Table("CollaborationUserAttribute")]
    public class CollaborationUserAttribute : Entity
    {
        public string IWSID { get; set; }
        public string OrgCode { get; set; }
        public string ProviderID { get; set; }
        public string EndPointID { get; set; }
        public string ScsUserID { get; set; }
        public string KmsKey { get; set; }
        public string UserID { get; set; }
        public string DomainID { get; set; }
        /// <summary>
        /// Stored as a string, not a number.
        /// </summary>
        public string EndedCollaborationShowDays { get; set; }
        public bool HasCollaborationManagerRole { get; set; }
        public bool IsSCSProduction { get; set; }
        public string RegID { get; set; }
        public string SCSDiscoveryURL { get; set; }
        /// <summary>
        /// A plain boolean column; nothing in this class sets it.
        /// </summary>
        public bool IsAutoEnrollForCollabTried { get; set; }
    }
}
