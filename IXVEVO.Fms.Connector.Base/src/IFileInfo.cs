/*
 * Exposes only a file's length, as a long.
 */
namespace IXVEVO.Fms.Connector.Base
{
    public interface IFileInfo
    {
        long Length { get; }
    }
}
