/*
 * Deletes the file at a given path, the only file operation declared here.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    public interface IFile
    {
        void Delete(string path);
    }
}
