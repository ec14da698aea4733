// Stands in for the app projects' IFileHandler: what the OS does to a file the app has just stored (data protection).
using System;
using System.IO;
using GarvaRel.Shared.FileManager;

namespace GarvaRel.Stubs.Platform
{
    public class StandInFileHandler : IFileHandler
    {
        // The phone keeps the app's files private to the app; here: readable and writable by the owner only.
        public void OnNewFile(string filePath)
        {
            if (!OperatingSystem.IsWindows() && File.Exists(filePath))
            {
                File.SetUnixFileMode(filePath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
        }
    }
}
