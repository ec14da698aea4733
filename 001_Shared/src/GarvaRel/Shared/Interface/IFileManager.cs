/*
 * Platform file storage contract. It resolves names under FilePath, saves temporary files, and
 * copies files with UI and overwrite callbacks. It also reads file sizes and names and moves HTTP
 * responses into files or files into StreamContent.
 */
using GarvaRel.Shared.FileManager;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Interface
{
    /// <summary>
    /// Result of CopyFileAsync. The members carry explicit values from 0 to 4, so stored or
    /// compared numbers stay the same if the members are reordered.
    /// </summary>
    public enum FileCopyStatus
    {
        SUCCESS = 0,
        FAILURE = 1,
        DO_NOT_OVERRIDE = 2,
        IN_PROGRESS = 3,
        CANCEL = 4,
    }

    public interface IFileManager
    {
        string FilePath { get; }
        string GetFullFileName(string fileName);
        string SaveFile(string tempPath, string destFileName);
        /// <summary>
        /// fileAlreadyExistAsync receives a name and returns an int choice. The last two string
        /// parameters are optional and default to null.
        /// </summary>
        Task<FileCopyStatus> CopyFileAsync(string sourceFilePath, string destFileName, Action refreshUI, Action initializeDownloading, Func<string, Task<int>> fileAlreadyExistAsync, string directoryUriString = null, string mediaMimeType = null);
        void DeleteFileEntry(FileEntry fileEntry);
        void HandleNewFile(string filePath);
        long GetFileSize(string filePath);
        string GetFileName(string filePath);
        Task<bool> CopyHttpResponseToFileAsync(object response, string filePath, bool isVideoFile = false);
        StreamContent GetStreamContent(string filePath, bool isVideoFile = false);
    }
}
