using System.Collections.Generic;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    public interface ISubjectAlternativeNamesResolver
    {
        /// <summary>
        /// Returns a sequence that callers enumerate for every name.
        /// </summary>
        IEnumerable<string> Resolve();
    }
}
