/*
 * Runs on a thread-pool task: it builds the database path in the environment's working folder and
 * creates a table for each discovered entity type over a connection that is disposed at the end of
 * the block. Only then does it hand the same path to the registered IDao and log it. Failures
 * surface through the returned task.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GarvaRel.Shared.Db;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Utils;
using Shared.Interface;
using SQLite;

namespace GarvaRel.Shared.Controllers
{
    // Creates (or brings up to date) a table for every entity class of the app, then opens the database for IDao.
    public class DbInit
    {
        public const string DatabaseFileName = "garvarel.db";

        public Task InitAsync()
        {
            return Task.Run(() =>
            {
                var path = Path.Combine(DiContainer.Default.Resolve<IEnvironment>().WorkingFolderPath(), DatabaseFileName);
                using (var connection = new SQLiteConnection(path))
                {
                    foreach (var type in EntityTypes())
                    {
                        connection.CreateTable(type);
                    }
                }
                DiContainer.Default.Resolve<IDao>().InitilizeDB(path);
                Logger.Info("Database initialized: " + path);
            });
        }

        private static Type[] EntityTypes()
        {
            // Only the assembly that defines Entity is scanned. A type is picked if it is a
            // concrete, non-generic class with a public parameterless constructor and either
            // derives from Entity or carries [Table].
            return typeof(Entity).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition
                            && (typeof(Entity).IsAssignableFrom(t) || t.GetCustomAttribute<TableAttribute>() != null)
                            && t.GetConstructor(Type.EmptyTypes) != null)
                .ToArray();
        }
    }
}
