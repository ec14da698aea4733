/*
 * Callback contract that is handed the path of each new file.
 */
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Utils;
using System.Net.Http;

namespace GarvaRel.Shared.FileManager
{
    public interface IFileHandler
    {
        void OnNewFile(string filePath);
    }   
}
