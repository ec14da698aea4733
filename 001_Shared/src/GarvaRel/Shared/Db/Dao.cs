/*
 * Gives async database access over one shared sqlite-net connection. Each operation runs on a
 * thread-pool task through Task.Run and takes connectionLock, so at most one runs at a time and
 * InitilizeDB cannot swap the connection in the middle of a call. Every entity method goes through
 * ExecuteInTransactionAsync, which makes a fresh SQLiteConnectionWrapper for each call, so its
 * file lists and entity hooks belong to that transaction alone. InitilizeDB must be called first,
 * because connection is null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using SQLite;

namespace GarvaRel.Shared.Db
{
    // IDao over one sqlite-net connection; every call runs in its own transaction, one at a time.
    public class Dao : IDao
    {
        /// <summary>
        /// Set only by InitilizeDB and read under connectionLock by every operation.
        /// </summary>
        private SQLiteConnection connection;
        private readonly object connectionLock = new object();

        public SQLiteConnection Connection => connection;

        /// <summary>
        /// Closes any earlier connection before opening the given file path, so calling it again
        /// switches databases.
        /// </summary>
        public void InitilizeDB(string DatabaseFilePath)
        {
            lock (connectionLock)
            {
                connection?.Close();
                connection = new SQLiteConnection(DatabaseFilePath);
            }
        }

        /// <summary>
        /// RunInTransaction commits or rolls back the SQL work, while the wrapper's Commit and
        /// Rollback only handle files. Commit runs after the transaction has succeeded, so files of
        /// deleted rows are removed only once the deletes are stored.
        /// </summary>
        public Task<TResult> ExecuteInTransactionAsync<TResult>(Func<ISQLiteConnectionWrapper, TResult> func)
        {
            return Task.Run(() =>
            {
                lock (connectionLock)
                {
                    var wrapper = new SQLiteConnectionWrapper(connection);
                    TResult result = default(TResult);
                    try
                    {
                        connection.RunInTransaction(() => result = func(wrapper));
                    }
                    catch
                    {
                        // Removes the files recorded as added during this call, then rethrows so
                        // the returned task faults with the original exception.
                        wrapper.Rollback();
                        throw;
                    }
                    wrapper.Commit();
                    return result;
                }
            });
        }

        /// <summary>
        /// Turns the action into a function with a dummy bool result, so both overloads share one
        /// path.
        /// </summary>
        public Task ExecuteInTransactionAsync(Action<ISQLiteConnectionWrapper> action)
        {
            return ExecuteInTransactionAsync<bool>(db =>
            {
                action(db);
                return true;
            });
        }

        /// <summary>
        /// Runs the SQL directly, without a transaction or a wrapper, so no entity hooks or file
        /// handling apply.
        /// </summary>
        public Task<T> ExecuteScalarAsync<T>(string sql, params object[] args)
        {
            return Task.Run(() =>
            {
                lock (connectionLock)
                {
                    return connection.ExecuteScalar<T>(sql, args);
                }
            });
        }

        public Task<List<TEntity>> LoadAll<TEntity>() where TEntity : new()
        {
            return ExecuteInTransactionAsync(db => db.LoadAll<TEntity>());
        }

        public Task DeleteAll<TEntity>(IEnumerable<TEntity> entities)
        {
            return ExecuteInTransactionAsync(db => db.DeleteAll(entities));
        }

        public Task Delete<TEntity>(TEntity entity)
        {
            return ExecuteInTransactionAsync(db => db.Delete(entity));
        }

        public Task DeleteAll<TEntity>() where TEntity : new()
        {
            return ExecuteInTransactionAsync(db => db.DeleteAll<TEntity>());
        }

        public Task DeleteAll<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : new()
        {
            return ExecuteInTransactionAsync(db => db.DeleteAll(predicate));
        }

        public Task Insert<TEntity>(TEntity entity) where TEntity : Entity
        {
            return ExecuteInTransactionAsync(db => db.Insert(entity));
        }

        /// <summary>
        /// Replaces the first row that matches predicate by copying its Id into entity. With no
        /// match, the entity is inserted or replaced by its own Id.
        /// </summary>
        public Task Insert<TEntity>(TEntity entity, Expression<Func<TEntity, bool>> predicate) where TEntity : Entity, new()
        {
            return ExecuteInTransactionAsync(db => db.InsertOrReplace(entity, predicate));
        }

        public Task Update<TEntity>(TEntity entity)
        {
            return ExecuteInTransactionAsync(db => db.Update(entity));
        }

        public Task<TEntity> Find<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : class, new()
        {
            return ExecuteInTransactionAsync(db => db.Find(predicate));
        }

        public Task<TEntity> Find<TEntity>(object pk) where TEntity : class, new()
        {
            return ExecuteInTransactionAsync(db => db.Find<TEntity>(pk));
        }

        public Task<IEnumerable<TEntity>> FindAll<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : new()
        {
            return ExecuteInTransactionAsync(db => db.FindAll(predicate));
        }

        public Task InsertOrReplace<TEntity>(TEntity entity) where TEntity : Entity
        {
            return ExecuteInTransactionAsync(db => db.InsertOrReplace(entity));
        }

        public Task InsertOrReplaceAll<TEntity>(List<TEntity> entities) where TEntity : Entity, new()
        {
            return ExecuteInTransactionAsync(db => db.InsertOrReplaceAll(entities));
        }

        public Task InsertAll<TEntity>(List<TEntity> entities) where TEntity : new()
        {
            return ExecuteInTransactionAsync(db => db.InsertAll(entities));
        }
    }
}
