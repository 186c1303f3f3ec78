using System.Collections.Generic;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>Defines methods to log audit records for the Cloud Proxy connector</summary>
    public interface ICloudProxyAuditLogger
    {
        /// <summary>Logs an action and timestamp in the audit log.</summary>
        /// <param name="componentName">Name of the component.</param>
        /// <param name="action">Name of the action.</param>
        void LogAction(string componentName, string action);

        /// <summary>Logs an action and timestamp along with properties in the audit log.</summary>
        /// <param name="componentName">Name of the component.</param>
        /// <param name="action">Name of the action.</param>
        /// <param name="data">A  <see cref="IDictionary"/>  of key-value pairs to log.</param>
        void LogAction(string componentName, string action, IDictionary<string, object> data);

        /// <summary>Logs an error message in the audit log.</summary>
        /// <param name="componentName">Name of the component.</param>
        /// <param name="msg">The message to log.</param>
        void LogError(string componentName, string msg);

        /// <summary>Logs an error message along with properties in the audit log.</summary>
        /// <param name="componentName">Name of the component.</param>
        /// <param name="msg">The message to log.</param>
        /// <param name="data">A <see cref="IDictionary"/> of key-value pairs to log.</param>
        void LogError(string componentName, string msg, IDictionary<string, object> data);

        /// <summary>Logs an error message along with an exception in the audit log.</summary>
        /// <param name="componentName">Name of the component.</param>
        /// <param name="msg">The message to log.</param>
        /// <param name="ex">An exception to log.</param>
        void LogError(string componentName, string msg, System.Exception ex);

        /// <summary>Logs an error message, exception and properties in the audit log.</summary>
        /// <param name="componentName">Name of the component.</param>
        /// <param name="msg">The message to log.</param>
        /// <param name="data">A <see cref="IDictionary"/> of key-value pairs to log.</param>
        /// <param name="ex">An exception to log.</param>
        void LogError(string componentName, string msg, System.Collections.Generic.IDictionary<string, object> data, System.Exception ex);

        /// <summary>Logs an informational message in the audit log.</summary>
        /// <param name="componentName">Name of the component.</param>
        /// <param name="msg">The message to log.</param>
        void LogInfo(string componentName, string msg);
    }
}
