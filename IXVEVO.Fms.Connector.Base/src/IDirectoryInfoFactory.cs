/*
 * Creates an IDirectoryInfo for a path string.
 */
namespace IXVEVO.Fms.Connector.Base
{
    public interface IDirectoryInfoFactory
    {
        IDirectoryInfo Create(string path);
    }
}
