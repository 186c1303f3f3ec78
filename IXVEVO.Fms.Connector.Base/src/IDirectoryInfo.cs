/*
 * Lists a directory's files and subdirectories as interface wrappers, which allows recursive
 * walks.
 */
using System.Collections.Generic;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IDirectoryInfo
    {
        IList<IFileInfo> GetFiles();

        IList<IDirectoryInfo> GetDirectories();
    }
}
