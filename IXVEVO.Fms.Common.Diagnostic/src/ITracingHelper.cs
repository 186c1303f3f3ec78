using System;
using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Diagnostic
{
    /// <summary>
    /// Writes a message together with named data (audit logs).
    /// </summary>
    public interface ITracingHelper
    {
        void LogInfo(string message, IDictionary<string, object> data);

        void LogError(string message, Exception exception, IDictionary<string, object> data);
    }
}
