/*
 * Base for stored entities, with an auto-incremented integer primary key Id.
 */
using SQLite;

namespace GarvaRel.Shared.Db
{
    public abstract class Entity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
    }
}
