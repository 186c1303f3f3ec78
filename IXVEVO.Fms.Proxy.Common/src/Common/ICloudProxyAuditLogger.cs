/*
 * Declares an audit log whose entries are tagged with a component name and are either actions,
 * errors or info. Overloads let a caller attach a dictionary of extra data, an exception, or both
 * to an error.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System;
    using System.Collections.Generic;

    public interface ICloudProxyAuditLogger
    {
        void LogAction(string componentName, string action);

        void LogAction(string componentName, string action, IDictionary<string, object> data);

        void LogError(string componentName, string msg);

        void LogError(string componentName, string msg, IDictionary<string, object> data);

        void LogError(string componentName, string msg, Exception ex);

        void LogError(string componentName, string msg, IDictionary<string, object> data, Exception ex);

        void LogInfo(string componentName, string msg);
    }
}
