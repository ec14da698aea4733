/*
 * Static version of the working-folder operations that resolves the environment on each call.
 * SaveFile replaces any existing destination file, moves the temp file into place, notifies the
 * registered IFileHandler with the full path, and returns only the file name.
 */
using GarvaRel.Shared.Db;
using GarvaRel.Shared.Utils;
using Shared.Interface;
using System.IO;

namespace GarvaRel.Shared.FileManager
{
	public static class FileManager
	{
		public static string GetFullFileName(string fileName)
		{
			return Path.Combine(DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>().WorkingFolderPath(), fileName);
		}

		public static string SaveFile(string tempPath, string destFileName)
		{
			var DestFilePath = Path.Combine(DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>().WorkingFolderPath(), destFileName);

			if (File.Exists(DestFilePath))
			{
				File.Delete(DestFilePath);
			}

			File.Move(tempPath, DestFilePath);
			HandleNewFile(DestFilePath);

			return destFileName;
		}

		public static void DeleteFileEntry(FileEntry fileEntry)
		{
			File.Delete(Path.Combine(DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>().WorkingFolderPath(), fileEntry.FileName));
		}

		public static void HandleNewFile(string filePath)
		{
			// The handler is resolved from the DI container on each call, so one must be
			// registered before SaveFile runs.
			DiContainer.Default.Resolve<IFileHandler>().OnNewFile(filePath);
		}
	}
}
