/*
 * Adapts a System.IO.FileInfo to the IFileInfo interface, exposing only its Length, which is read
 * from the wrapped instance on each access.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace IXVEVO.Fms.Connector.Base
{
    [ExcludeFromCodeCoverage]
    public class FileInfoWrapper : IFileInfo 
    {
        private FileInfo internalFileInfo;

        public FileInfoWrapper(System.IO.FileInfo fileInfo)
        {
            internalFileInfo = fileInfo;
        }

        public long Length
        {
            get { return this.internalFileInfo.Length; }
        }
    }
}
