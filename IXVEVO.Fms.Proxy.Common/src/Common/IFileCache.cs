/*
 * Declares a file cache that reports whether a file exists, looks a file up, and fetches one
 * through an IGetFileDownload.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using IXVEVO.Fms.Common.Api.Proxy;

    public interface IFileCache
    {
        bool FileExists(string file);

        string CheckInCache(string file);

        string GetForCache(string filePath, IGetFileDownload getFileDownload);
    }
}
