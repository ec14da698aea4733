/*
 * Generic SQLite data access for any entity type: find by primary key or predicate, insert,
 * update, delete and insert-or-replace, singly or in bulk, plus Add and Delete for FileEntry
 * records.
 */
using GarvaRel.Shared.Db;
using GarvaRel.Shared.FileManager;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace GarvaRel.Shared.Interface
{
	public interface ISQLiteConnectionWrapper
	{
		void Add(FileEntry fileName);
		void Delete(FileEntry fileName);
        /// <summary>
        /// The predicate form returns an int, while the parameterless DeleteAll below removes every
        /// row of the type and returns nothing.
        /// </summary>
        int DeleteAll<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : new();
        List<TEntity> LoadAll<TEntity>() where TEntity : new();
		void DeleteAll<TEntity>(IEnumerable<TEntity> entities);
		void Delete<TEntity>(TEntity entity);
		void DeleteAll<TEntity>() where TEntity : new();
		void Insert<TEntity>(TEntity entity);
		void Update<TEntity>(TEntity entity);
		TEntity Find<TEntity>(object pk) where TEntity : class, new();
		TEntity Find<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : class, new();
		IEnumerable<TEntity> FindAll<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : new();
		/// <summary>
		/// Insert-or-replace requires TEntity to derive from Entity, and the predicate overload
		/// also requires a parameterless constructor.
		/// </summary>
		void InsertOrReplace<TEntity>(TEntity entity) where TEntity : Entity;
		void InsertOrReplace<TEntity>(TEntity entity, Expression<Func<TEntity, bool>> predicate) where TEntity : Entity, new();
		void InsertAll<TEntity>(IEnumerable<TEntity> entities) where TEntity : new();
		void InsertOrReplaceAll<TEntity>(IEnumerable<TEntity> entities) where TEntity : Entity, new();
	}
}
