using System.Threading.Tasks;
using SQLite;

namespace GarvaRel.Shared.Db.Upgrade
{
    /// <summary>
    /// One named migration step, prepared by Init on a SQLite connection and run by Upgrade.
    /// </summary>
    public interface IDbMigrationStrategy
    {
        string Name
        {
            get;
        }

        // True - the migration using the method ShouldUpgrade()
        // False - if there is a new column added
        bool ShouldRunOnEveryUpgrade
        {
            get;
        }

        bool Init(SQLiteConnection db);

        Task Upgrade();
    }
}
