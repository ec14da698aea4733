/*
 * Works with files in a working folder that comes from the environment in the DI container,
 * covering moves, deletes, copies and streaming HTTP content to disk. SaveFile moves a temp file
 * into place, replacing any file already there, and then calls the abstract HandleNewFile with the
 * full path so each platform subclass can react. FileEntry is a SQLite-mapped entity that stores
 * only a file name. Its constructor moves the temp file in through the resolved IFileManager, and
 * the full path is rebuilt from that name each time it is read.
 */
using SQLite;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using GarvaRel.Shared.Db;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Utils;
using Shared.Interface;

namespace GarvaRel.Shared.FileManager
{
	public abstract class BaseFileManager : IFileManager
	{
		/// <summary>
		/// Resolved on every access rather than cached, so it always reflects the environment
		/// registered at call time.
		/// </summary>
		public virtual string FilePath
		{
			get
			{
				return DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>().WorkingFolderPath();
			}
		}

		public virtual void DeleteFileEntry(FileEntry fileEntry)
		{
			System.IO.File.Delete(System.IO.Path.Combine(FilePath, fileEntry.FileName));
		}

		public virtual string GetFullFileName(string fileName)
		{
			return System.IO.Path.Combine(FilePath, fileName);
		}

		/// <summary>
		/// Returns destFileName unchanged, not the full path. For example, SaveFile("/tmp/x.jpg",
		/// "a.jpg") moves the file to &lt;working folder&gt;/a.jpg and returns "a.jpg".
		/// </summary>
		public virtual string SaveFile(string tempPath, string destFileName)
		{
			var DestFilePath = System.IO.Path.Combine(FilePath, destFileName);

			// File.Move throws when the destination exists, so an older file with the same name is
			// removed first.
			if (System.IO.File.Exists(DestFilePath))
			{
				System.IO.File.Delete(DestFilePath);
			}

			System.IO.File.Move(tempPath, DestFilePath);
			// Runs only after the move succeeds and receives the full destination path.
			HandleNewFile(DestFilePath);

			return destFileName;
		}

		public virtual string GetFileName(string filePath)
		{
			return System.IO.Path.GetFileName(filePath);
		}

		/// <summary>
		/// Returns false without creating a file when response is not an HttpResponseMessage.
		/// File.Create truncates any existing file at filePath.
		/// </summary>
		public virtual async Task<bool> CopyHttpResponseToFileAsync(object response, string filePath, bool isVideoFile = false)
		{
			bool isFileCopied = false;
			if(response is HttpResponseMessage)
			{
				using (System.IO.FileStream writer = System.IO.File.Create(filePath))
				{
					await (response as HttpResponseMessage).Content.CopyToAsync(writer);
					isFileCopied = true;
				}
			}
			return isFileCopied;
		}

		/// <summary>
		/// Any failure to open is swallowed and turns into a null return, so callers must check for
		/// null.
		/// </summary>
		public virtual StreamContent GetStreamContent(string filePath, bool isVideoFile = false)
		{
			try
			{
				return new StreamContent(System.IO.File.OpenRead(filePath));
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Data);
			}
			return null;
		}

		public async Task<FileCopyStatus> CopyFileAsync(string sourceFilePath, string destFilePath)
		{
			try
			{
				// File.OpenWrite does not truncate, so without this delete a shorter source would
				// leave stale trailing bytes from the old file.
				if (System.IO.File.Exists(destFilePath))
				{
					System.IO.File.Delete(destFilePath);
				}

				using (var sourceFile = System.IO.File.OpenRead(sourceFilePath))
				using (var destinationFile = System.IO.File.OpenWrite(destFilePath))
				{
					await sourceFile.CopyToAsync(destinationFile);
					return FileCopyStatus.SUCCESS;
				}	
			}
			catch(Exception ex)
			{
				Logger.Error("Exception in copying file " + ex.Message);
				return FileCopyStatus.FAILURE;
			}
		}

		public abstract Task<FileCopyStatus> CopyFileAsync(string sourceFilePath, string destFileName, Action refreshUI, Action initializeDownloading, Func<string, Task<int>> fileAlreadyExistAsync, string directoryUriString = null, string mediaMimeType = null);

		public abstract void HandleNewFile(string filePath);
		public abstract long GetFileSize(string filePath);
	}

	/// <summary>
	/// Persisted in the "file_entry" table; only FileName holds state, since FullFileName is
	/// computed.
	/// </summary>
	[TableAttribute("file_entry")]
	public class FileEntry : EntityWithAssociations
	{
		public string FileName { get; set; }

		public string FullFileName { get { 
				return DiContainer.Default.Resolve<IFileManager>().GetFullFileName(FileName);
			} }

		public FileEntry()
		{
		}

		/// <summary>
		/// Moves the file when the object is built, so an exception from the move propagates out of
		/// the constructor.
		/// </summary>
		public FileEntry(string tempFileName, string newFileName)
		{
			var fileMgr = DiContainer.Default.Resolve<IFileManager>();
			FileName = fileMgr.SaveFile(tempFileName, newFileName);
		}

		public override void AfterInsert(ISQLiteConnectionWrapper db)
		{
			base.AfterInsert(db);
			db.Add(this); //addition of this entity to db is delayed, so that file will be deleted only if record save to DB succeeds
		}

		public override void AfterDelete(ISQLiteConnectionWrapper db)
		{
			db.Delete(this);
			base.AfterDelete(db);
		}
	}
}
