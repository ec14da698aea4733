/*
 * Dao makes one instance of this wrapper per transaction over the shared connection. Entity hooks
 * receive it, so they can run further operations and record files through Add and Delete within
 * the same transaction. Reads pass their results through Loaded, so AfterLoad runs on each
 * returned entity. Writes call BeforeInsert and AfterInsert, AfterUpdate or AfterDelete around the
 * sqlite-net call. The bulk methods loop over the single-entity ones, so hooks run once per
 * entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using GarvaRel.Shared.FileManager;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Utils;
using SQLite;

namespace GarvaRel.Shared.Db
{
    // Runs entity operations on one open connection and calls the association hooks of the entities.
    // Files of entries added in a transaction are removed if it rolls back; files of deleted entries once it commits.
    public class SQLiteConnectionWrapper : ISQLiteConnectionWrapper
    {
        private readonly SQLiteConnection connection;
        /// <summary>
        /// Files recorded while the transaction runs. DeleteFiles clears each list after handling
        /// it.
        /// </summary>
        private readonly List<FileEntry> addedFiles = new List<FileEntry>();
        private readonly List<FileEntry> deletedFiles = new List<FileEntry>();

        public SQLiteConnectionWrapper(SQLiteConnection connection)
        {
            this.connection = connection;
        }

        public void Add(FileEntry fileName)
        {
            addedFiles.Add(fileName);
        }

        public void Delete(FileEntry fileName)
        {
            deletedFiles.Add(fileName);
        }

        public void Commit()
        {
            DeleteFiles(deletedFiles);
        }

        public void Rollback()
        {
            DeleteFiles(addedFiles);
        }

        /// <summary>
        /// Resolves the file manager on each call. If one file fails to delete, a warning is logged
        /// and the loop goes on. Clearing the list afterwards means a second Commit or Rollback
        /// deletes nothing.
        /// </summary>
        private static void DeleteFiles(List<FileEntry> entries)
        {
            var fileManager = DiContainer.Default.Resolve<IFileManager>();
            foreach (var entry in entries)
            {
                try
                {
                    fileManager.DeleteFileEntry(entry);
                }
                catch (Exception e)
                {
                    Logger.Warn("Could not delete file " + entry.FileName + ": " + e.Message);
                }
            }
            entries.Clear();
        }

        /// <summary>
        /// Loads the matching rows first, so each one passes through Delete and its AfterDelete
        /// hook runs, rather than running one bulk SQL delete. Returns how many rows were removed.
        /// </summary>
        public int DeleteAll<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : new()
        {
            var entities = connection.Table<TEntity>().Where(predicate).ToList();
            DeleteAll<TEntity>(entities);
            return entities.Count;
        }

        public List<TEntity> LoadAll<TEntity>() where TEntity : new()
        {
            return Loaded(connection.Table<TEntity>().ToList());
        }

        /// <summary>
        /// Copies the sequence into a list first, so a query over the table is read completely
        /// before any row is deleted.
        /// </summary>
        public void DeleteAll<TEntity>(IEnumerable<TEntity> entities)
        {
            foreach (var entity in entities.ToList())
            {
                Delete(entity);
            }
        }

        public void Delete<TEntity>(TEntity entity)
        {
            // The hook runs after the row is gone, so it can remove associated data for an entity
            // that no longer exists.
            connection.Delete(entity);
            (entity as IEntityWithAssociations)?.AfterDelete(this);
        }

        public void DeleteAll<TEntity>() where TEntity : new()
        {
            DeleteAll<TEntity>(connection.Table<TEntity>().ToList());
        }

        public void Insert<TEntity>(TEntity entity)
        {
            (entity as IEntityWithAssociations)?.BeforeInsert(this);
            connection.Insert(entity);
            (entity as IEntityWithAssociations)?.AfterInsert(this);
        }

        public void Update<TEntity>(TEntity entity)
        {
            connection.Update(entity);
            (entity as IEntityWithAssociations)?.AfterUpdate(this);
        }

        public TEntity Find<TEntity>(object pk) where TEntity : class, new()
        {
            return Loaded(connection.Find<TEntity>(pk));
        }

        public TEntity Find<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : class, new()
        {
            return Loaded(connection.Table<TEntity>().Where(predicate).FirstOrDefault());
        }

        public IEnumerable<TEntity> FindAll<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : new()
        {
            return Loaded(connection.Table<TEntity>().Where(predicate).ToList());
        }

        /// <summary>
        /// Id 0 means not stored yet: such an entity goes through plain Insert, so the
        /// auto-increment key is assigned. Otherwise the row with that Id is replaced, with the
        /// same hooks around it as an insert. Example: Id 0 takes the Insert path, and Id 7
        /// replaces row 7.
        /// </summary>
        public void InsertOrReplace<TEntity>(TEntity entity) where TEntity : Entity
        {
            if (entity.Id == 0)
            {
                Insert(entity);
                return;
            }
            (entity as IEntityWithAssociations)?.BeforeInsert(this);
            connection.InsertOrReplace(entity);
            (entity as IEntityWithAssociations)?.AfterInsert(this);
        }

        /// <summary>
        /// Example: if predicate matches a row with Id 12, entity.Id becomes 12 and that row is
        /// replaced. With no match, the entity keeps its own Id, and Id 0 is inserted as new.
        /// </summary>
        public void InsertOrReplace<TEntity>(TEntity entity, Expression<Func<TEntity, bool>> predicate) where TEntity : Entity, new()
        {
            var existing = connection.Table<TEntity>().Where(predicate).FirstOrDefault();
            if (existing != null)
            {
                entity.Id = existing.Id;
            }
            InsertOrReplace(entity);
        }

        public void InsertAll<TEntity>(IEnumerable<TEntity> entities) where TEntity : new()
        {
            foreach (var entity in entities)
            {
                Insert(entity);
            }
        }

        public void InsertOrReplaceAll<TEntity>(IEnumerable<TEntity> entities) where TEntity : Entity, new()
        {
            foreach (var entity in entities)
            {
                InsertOrReplace(entity);
            }
        }

        /// <summary>
        /// A null entity passes through unchanged, because the cast gives null and the hook call is
        /// skipped. This lets Find return null when nothing is found.
        /// </summary>
        private TEntity Loaded<TEntity>(TEntity entity)
        {
            (entity as IEntityWithAssociations)?.AfterLoad(this);
            return entity;
        }

        private List<TEntity> Loaded<TEntity>(List<TEntity> entities)
        {
            entities.ForEach(e => Loaded(e));
            return entities;
        }
    }
}
