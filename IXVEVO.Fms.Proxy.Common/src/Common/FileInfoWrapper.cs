/*
 * Exposes the wrapped FileInfo's Length through IFileInfo; the FileInfo given to the constructor
 * must not be null, and reading Length fails for a missing file.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace IXVEVO.Fms.Proxy.Common
{
    [ExcludeFromCodeCoverage]
    public class FileInfoWrapper : IFileInfo
    {
        private FileInfo internalFileInfo;

        public FileInfoWrapper(FileInfo fileInfo)
        {
            internalFileInfo = fileInfo;
        }

        public long Length
        {
            get
            {
                return internalFileInfo.Length;
            }
        }
    }
}
