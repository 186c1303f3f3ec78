/*
 * Creates an IDirectoryInfo for a path, the way into IDirectoryInfo and IFileInfo.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    public interface IDirectoryInfoFactory
    {
        IDirectoryInfo Create(string path);
    }
}
