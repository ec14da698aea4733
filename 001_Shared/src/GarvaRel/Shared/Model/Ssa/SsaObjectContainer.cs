/*
 * Database row (table ssa_object) that stores one SsaObject as JSON, together with its
 * organization and remote id.
 */
using GarvaRel.Shared.Db;
using GarvaRel.Shared.Network;
using Newtonsoft.Json;
using SQLite;

namespace GarvaRel.Shared.Model.Ssa
{
    [Table("ssa_object")]
    public class SsaObjectContainer : Entity
    {
        private static readonly SsaObjectsParser parser = new SsaObjectsParser();

        [Indexed]
        public int OrganizationId { get; set; }

        public string RemoteId { get; set; }

        /// <summary>
        /// sqlite-net skips this property, so the object is stored only through SsaObjectJson.
        /// </summary>
        [Ignore]
        public SsaObject SsaObject { get; set; }

        /// <summary>
        /// The getter serializes on every read, and the setter parses with the shared parser. A
        /// null value stays null in both directions.
        /// </summary>
        public string SsaObjectJson
        {
            get { return SsaObject == null ? null : JsonConvert.SerializeObject(SsaObject); }
            set { SsaObject = value == null ? null : parser.Deserialize<SsaObject>(value); }
        }

        public SsaObjectContainer()
        {
        }

        public SsaObjectContainer(int organizationId, SsaObject ssaObject)
        {
            OrganizationId = organizationId;
            RemoteId = ssaObject.RemoteId;
            SsaObject = ssaObject;
        }
    }
}
