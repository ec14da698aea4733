/*
 * Virtual hooks that do nothing here, for entities whose related data must be stored, removed or
 * loaded with them. SQLiteConnectionWrapper calls them around each operation and passes itself in.
 */
using GarvaRel.Shared.Interface;

namespace GarvaRel.Shared.Db
{
    public abstract class EntityWithAssociations : Entity, IEntityWithAssociations
    {
        public virtual void BeforeInsert(ISQLiteConnectionWrapper db)
        {
        }

        public virtual void AfterInsert(ISQLiteConnectionWrapper db)
        {
        }

        public virtual void AfterUpdate(ISQLiteConnectionWrapper db)
        {
        }

        public virtual void AfterDelete(ISQLiteConnectionWrapper db)
        {
        }

        public virtual void AfterLoad(ISQLiteConnectionWrapper db)
        {
        }
    }
}
