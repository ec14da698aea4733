/*
 * Asynchronous data access over a SQLite connection wrapper. It can load, find, insert, update and
 * delete entities by type, primary key or LINQ predicate, and run raw SQL that returns a scalar
 * value.
 */
using GarvaRel.Shared.Db;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Interface
{
    public interface IDao
    {
        Task<T> ExecuteScalarAsync<T>(string sql, params object[] args);
        /// <summary>
        /// Both transaction overloads hand the caller the connection wrapper; the Func form passes
        /// its return value back through the task.
        /// </summary>
        Task ExecuteInTransactionAsync(Action<ISQLiteConnectionWrapper> action);
        Task<TResult> ExecuteInTransactionAsync<TResult>(Func<ISQLiteConnectionWrapper, TResult> func);
        Task<List<TEntity>> LoadAll<TEntity>() where TEntity : new();
        Task DeleteAll<TEntity>(IEnumerable<TEntity> entities);
        Task Delete<TEntity>(TEntity entity);
        Task DeleteAll<TEntity>() where TEntity : new();
        Task DeleteAll<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : new();
        Task Insert<TEntity>(TEntity entity) where TEntity : Entity;
        Task Insert<TEntity>(TEntity entity, Expression<Func<TEntity, bool>> predicate) where TEntity : Entity, new();
        Task Update<TEntity>(TEntity entity);
        Task<TEntity> Find<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : class, new();
        Task<TEntity> Find<TEntity>(object pk) where TEntity : class, new();
        Task<IEnumerable<TEntity>> FindAll<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : new();
        Task InsertOrReplace<TEntity>(TEntity entity) where TEntity : Entity;
        Task InsertOrReplaceAll<TEntity>(List<TEntity> entities) where TEntity : Entity, new();
        Task InsertAll<TEntity>(List<TEntity> entities) where TEntity : new();
        /// <summary>
        /// The only synchronous member; it takes the database file path.
        /// </summary>
        void InitilizeDB(string DatabaseFilePath);
    }
}
