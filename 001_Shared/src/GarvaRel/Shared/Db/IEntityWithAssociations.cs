/*
 * Contract for a database entity with an integer Id and hooks run around insert, update, delete
 * and load, each given the open connection wrapper.
 */
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using SQLite;

namespace GarvaRel.Shared.Db
{
    public interface IEntityWithAssociations
    {
        int Id
        {
            get; set;
        }

        void BeforeInsert(ISQLiteConnectionWrapper db);

        void AfterInsert(ISQLiteConnectionWrapper db);

        void AfterUpdate(ISQLiteConnectionWrapper db);

        void AfterDelete(ISQLiteConnectionWrapper db);

        void AfterLoad(ISQLiteConnectionWrapper db);
    }
}
