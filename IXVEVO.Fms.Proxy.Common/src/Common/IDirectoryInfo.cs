/*
 * Describes a directory whose files and subdirectories come back as further interfaces; CA1024 is
 * suppressed so both stay methods rather than properties.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    public interface IDirectoryInfo
    {
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        IList<IFileInfo> GetFiles();

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        IList<IDirectoryInfo> GetDirectories();
    }
}
