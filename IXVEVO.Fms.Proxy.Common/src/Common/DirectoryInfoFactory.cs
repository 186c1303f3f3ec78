/*
 * Creates IDirectoryInfo wrappers for a path, so callers depend on the interface instead of on
 * DirectoryInfoWrapper.
 */
using System.Diagnostics.CodeAnalysis;

namespace IXVEVO.Fms.Proxy.Common
{
    [ExcludeFromCodeCoverage]
    public class DirectoryInfoFactory : IDirectoryInfoFactory
    {
        [SuppressMessage( "Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public IDirectoryInfo Create(string path)
        {
            return new DirectoryInfoWrapper(path);
        }
    }
}
