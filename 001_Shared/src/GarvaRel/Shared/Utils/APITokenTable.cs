/*
 * SQLite row type mapped to table APITokenTable, holding IWSID, OrgCode, ProviderID, UserID and a
 * token pair as strings.
 */
using GarvaRel.Shared.Db;
using SQLite;

namespace GarvaRel.Shared.Utils
{
    [Table("APITokenTable")]
    public class APITokenTable : Entity
    {
        public string IWSID { get; set; }
        public string OrgCode { get; set; }
        public string ProviderID { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string UserID { get; set; }
    }
}
