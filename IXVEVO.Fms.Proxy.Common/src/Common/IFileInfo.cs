/*
 * Exposes only the length of a file, as a long.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    public interface IFileInfo
    {
        long Length { get; }
    }
}
