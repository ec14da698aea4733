/*
 * Rejects a video file larger than 10 MiB (10,485,760 bytes) by throwing a GarvaRelException
 * carrying Error.VideoFileSize.
 */
using System.IO;
using GarvaRel.Shared.ErrorManagement;

namespace GarvaRel.Shared.Utils
{
    public static class FileInfoExtensions
    {
        public static void ValidateVideoSize(this FileInfo info)
        {
            if (info.Length > 10 * 1024 * 1024)
            {
                throw new GarvaRelException(Error.VideoFileSize, null);
            }
        }
    }
}
