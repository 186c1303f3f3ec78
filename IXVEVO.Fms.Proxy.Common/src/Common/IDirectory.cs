/*
 * Lists the file paths and subdirectory paths under a given path as string arrays.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    public interface IDirectory
    {
        string[] GetFiles(string path);
        string[] GetDirectories(string path);
    }
}
