using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// A list answer from the cloud, wrapped in a Results property.
    /// </summary>
    public class EnumerableResults<T>
    {
        public IEnumerable<T> Results { get; set; }
    }
}
