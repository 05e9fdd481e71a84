/*
 * Resolves an external folder path from a type string and downloads files asynchronously,
 * reporting success as a bool.
 */
using System;
using System.Threading.Tasks;

namespace QuadaFen.PlatformServices
{
    public interface IExternalFilesStorage
    {
        string GetExternalFolder(string type);
        Task<bool> DownloadFileAsync(Uri fileUrl, string fileName, string path);
    }
}
