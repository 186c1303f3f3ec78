/*
 * Routes file deletion through IFile to File.Delete.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace IXVEVO.Fms.Proxy.Common
{
    [ExcludeFromCodeCoverage]
    public class FileWrapper : IFile
    {
        public void Delete(string path)
        {
            File.Delete(path);
        }
    }
}
