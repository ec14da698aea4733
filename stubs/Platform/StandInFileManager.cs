// Stands in for the app projects' IFileManager, built on the project's BaseFileManager: file sizes, new-file handling and saving attachments to the device's downloads.
using System;
using System.IO;
using System.Threading.Tasks;
using GarvaRel.Shared.FileManager;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;

namespace GarvaRel.Stubs.Platform
{
    public class StandInFileManager : BaseFileManager
    {
        // The device's shared downloads folder: beside Documents in the working folder.
        public string DownloadsPath => Path.Combine(FilePath, "Downloads");

        public override long GetFileSize(string filePath) => new System.IO.FileInfo(filePath).Length;

        public override void HandleNewFile(string filePath)
        {
            DiContainer.Default.Resolve<IFileHandler>().OnNewFile(filePath);
        }

        // Saves a copy of an attachment where the user can reach it: the folder the user picked (directoryUriString, a path
        // or file: URI) or the downloads folder. An existing file is replaced only if the user answers "replace" (button 1).
        public override async Task<FileCopyStatus> CopyFileAsync(string sourceFilePath, string destFileName, Action refreshUI, Action initializeDownloading, Func<string, Task<int>> fileAlreadyExistAsync, string directoryUriString = null, string mediaMimeType = null)
        {
            var folder = DownloadsPath;
            if (!string.IsNullOrEmpty(directoryUriString))
            {
                folder = Uri.TryCreate(directoryUriString, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : directoryUriString;
            }
            Directory.CreateDirectory(folder);
            var destFilePath = Path.Combine(folder, destFileName);
            if (File.Exists(destFilePath))
            {
                if (await fileAlreadyExistAsync(destFileName) != DialogModel.SecondButtonPressed)
                {
                    return FileCopyStatus.DO_NOT_OVERRIDE;
                }
                initializeDownloading?.Invoke();
            }
            return await CopyFileAsync(sourceFilePath, destFilePath);
        }
    }
}
