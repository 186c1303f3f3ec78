using IXVEVO.Fms.Common.Diagnostic;
using System;
using System.Collections.Generic;

namespace IXVEVO.Fms.Proxy.Common.Logging
{
    /// <summary>
    /// External audit logger for cloud proxy.
    /// </summary>
    public class CommunicationAuditLogger : ICommunicationAuditLogger
    {
        private IXVEVO.Fms.Common.Diagnostic.ITracingHelper helper;
        private Guid proxyId;
        private string hostname;

        private const string AuditLoggerName = "CommunicationAuditLogger";

        /// <summary>
        /// Constructs an instance of CommunicationAuditLogger using the specified components.
        /// </summary>
        public CommunicationAuditLogger() :
            this(new IXVEVO.Fms.Common.Diagnostic.TracingHelper(InstrumentationFactory.CreateTracer(AuditLoggerName, typeof(CommunicationAuditLogger))), new CloudProxyInfo(ConfigFile.Instance).ProxyId, new LocalNetworkInfo().HostName)
        {
        }

        /// <summary>
        /// The helper and hostname are checked before use; proxyId is a value type, so an empty
        /// Guid is accepted as it is.
        /// </summary>
        internal CommunicationAuditLogger(IXVEVO.Fms.Common.Diagnostic.ITracingHelper helper, Guid proxyId, string hostname)
        {
            IXVEVO.Fms.Common.Utility.Guard.ArgumentNotNull(helper, "helper");
            this.helper = helper;

            IXVEVO.Fms.Common.Utility.Guard.ArgumentNotNull(hostname, "hostname");
            this.hostname = hostname;

            this.proxyId = proxyId;
        }

        /// <summary>
        /// Writes an Info log messages with specified data and specified component action common data.
        /// </summary>
        /// <param name="componentName">To create common data which includes Component, Hostname, ProxyId and Action.</param>
        /// <param name="action">Specified action.</param>
        public void LogAction(string componentName, string action)
        {
            LogAction(componentName, action, null);
        }

        /// <summary>
        /// Writes an Info log messages with specified data and specified component action common data.
        /// </summary>
        /// <param name="componentName">To create common data which includes Component, Hostname, ProxyId and Action.</param>
        /// <param name="action">Specified action.</param>
        /// <param name="data">Specified data, it will be added into generated log directly.</param>
        public void LogAction(string componentName, string action, IDictionary<string, object> data)
        {
            // A null or empty action writes nothing and raises no exception.
            if (!string.IsNullOrEmpty(action))
            {
                // The trace message is null; the action text is carried only as the "Action"
                // entry.
                WriteLogWithCommonData(d => helper.LogInfo(null, d), componentName, new KeyValuePair<string, string>("Action", action), data);
            }
        }

        /// <summary>
        /// Writes an error log messages specified error message and common data, with component verbose common data included.
        /// </summary>
        /// <param name="componentName">To create common data which includes Component, Hostname, ProxyId and Verbose.</param>
        /// <param name="msg">Specified error message.</param>
        public void LogError(string componentName, string msg)
        {
            LogError(componentName, msg, null, null);
        }

        /// <summary>
        /// Writes an error log messages with component verbose common data included.
        /// </summary>
        /// <param name="componentName">To create common data which includes Component, Hostname, ProxyId and Verbose.</param>
        /// <param name="msg">Specified error message.</param>
        /// <param name="ex">To provide exception detail information.</param>
        public void LogError(string componentName, string msg, Exception ex)
        {
            LogError(componentName, msg, null, ex);
        }

        /// <summary>
        /// Writes an error log messages with error message and common data, with component verbose common data included.
        /// </summary>
        /// <param name="componentName">To create common data which includes Component, Hostname, ProxyId and Verbose.</param>
        /// <param name="msg">Specified error message.</param>
        /// <param name="data">Specified data, it will be added into generated log directly.</param>
        public void LogError(string componentName, string msg, IDictionary<string, object> data)
        {
            LogError(componentName, msg, data, null);
        }

        /// <summary>
        /// Writes an error log messages with error message and common data, with component verbose common data included.
        /// </summary>
        /// <param name="componentName">To create common data which includes Component, Hostname, ProxyId and Verbose.</param>
        /// <param name="msg">Specified error message.</param>
        /// <param name="data">Expected addictional data which includs in output log.</param>
        /// <param name="ex">To provide exception detail information.</param>
        public void LogError(string componentName, string msg, IDictionary<string, object> data, Exception ex)
        {
            // A null or empty msg drops the record even when ex is set, so the exception is not
            // logged.
            if (!string.IsNullOrEmpty(msg))
            {
                // The error text goes in the "Error" entry while the trace message is null; ex may
                // be null from the shorter overloads.
                WriteLogWithCommonData(d => helper.LogError(null, ex, d), componentName, new KeyValuePair<string, string>("Error", msg), data);
            }
        }

        /// <summary>
        /// Writes an Info log messages with common data including Component, Hostname and ProxyId.
        /// </summary>
        /// <param name="componentName">To create common data which includes Component, Hostname, ProxyId.</param>
        /// <param name="msg">Expected message which includs in output log.</param>
        public void LogInfo(string componentName, string msg)
        {
            // Info records carry msg as the trace message with only the common entries as data.
            if (!string.IsNullOrEmpty(msg))
            {
                WriteLogWithCommonData(d => helper.LogInfo(msg, d), componentName, default(KeyValuePair<string, string>), null);
            }
        }

        /// <summary>
        /// Writes an Info log messages with log record without common data.
        /// </summary>
        /// <param name="msg">Expected message which includs in output log.</param>
        public void LogInfoWithoutCommonData(string msg)
        {
            // A null or empty msg writes nothing. The communication methods always pass a
            // non-empty prefix, so they are never dropped by this check.
            if (!string.IsNullOrEmpty(msg))
            {
                // The message travels as the trace message and no label is given, so the only data
                // is what Merge returns for an empty dictionary and null.
                WriteLogWithoutCommonData(d => helper.LogInfo(msg, d), default(KeyValuePair<string, string>), null);
            }
        }

        /// <summary>
        /// Writes an Info log messages about HTTP communications with specific payload.
        /// </summary>
        /// <param name="componentName">Specific component name which doesn't be used here.</param>
        /// <param name="address">URL address.</param>
        /// <param name="action">Action of the HTTP request, POST or GET.</param>
        /// <param name="payload">Payload of HTTP request.</param>
        public void LogHttpCommunication(string componentName, string address, string action, string payload)
        {
            // The record text is built as "HTTP
            // Communication:Address=<address>:Action=<action>:Payload=<payload>". A null part
            // becomes empty text when concatenated, so for example address "a", action null and
            // payload "p" give "...Address=a:Action=:Payload=p". The fixed prefix means the text
            // is never empty, so this record is always written.
            string log = "HTTP Communication:Address=";
            log += address;
            log += ":Action=";
            log += action;
            log += ":Payload=";
            log += payload;

            // HTTP and XMPP records go out without the Component, Hostname and ProxyId entries, so
            // componentName has no effect on their output.
            LogInfoWithoutCommonData(log);
        }

        /// <summary>
        /// Writes an Info log messages about XMPP communications with specific payload.
        /// </summary>
        /// <param name="componentName">Specific component name which doesn't be used here.</param>
        /// <param name="payload">XMPP payload.</param>
        public void LogXmppCommunication(string componentName, string payload)
        {
            // The payload starts on its own line after the prefix. A null payload leaves only the
            // prefix, and the record is still written because that prefix is not empty.
            string log = "XMPP Communication:Payload=\n";
            log += payload;

            LogInfoWithoutCommonData(log);
        }

        private void WriteLogWithCommonData(Action<IDictionary<string, object>> action, string component, KeyValuePair<string, string> label, IDictionary<string, object> data)
        {
            // A new dictionary is built on every call. A null component is recorded as
            // "CloudProxy"; an empty string is kept as it is.
            var auditLogCommonInfo = new Dictionary<string, object>
            {
                { "Component", component ?? "CloudProxy" },
                { "Hostname", hostname },
                { "ProxyId", proxyId },
            };
            // A default KeyValuePair has a null Key, which is how LogInfo asks for no label entry.
            // The ContainsKey check keeps a label named after a common key from throwing on Add.
            // The labels passed here are only "Action" and "Error".
            if (label.Key != null && !auditLogCommonInfo.ContainsKey(label.Key))
            {
                auditLogCommonInfo.Add(label.Key, label.Value);
            }

            // Merging with the caller's data follows Merge's own rules for keys that appear in
            // both. Overloads that omit data pass null.
            action(IXVEVO.Fms.Common.Diagnostic.TracingHelper.Merge(auditLogCommonInfo, data));
        }

        private static void WriteLogWithoutCommonData(Action<IDictionary<string, object>> action, KeyValuePair<string, string> label, IDictionary<string, object> data)
        {
            var auditLogCommonInfo = new Dictionary<string, object>();
            if (label.Key != null && !auditLogCommonInfo.ContainsKey(label.Key))
            {
                auditLogCommonInfo.Add(label.Key, label.Value);
            }

            action(IXVEVO.Fms.Common.Diagnostic.TracingHelper.Merge(new Dictionary<string, object>(), data));
        }
    }
}
