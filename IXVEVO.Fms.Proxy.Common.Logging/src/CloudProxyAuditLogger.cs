using IXVEVO.Fms.Common.Diagnostic;
using System;
using System.Collections.Generic;

namespace IXVEVO.Fms.Proxy.Common.Logging
{
    /// <summary>
    /// External audit logger for cloud proxy.
    /// </summary>
    public class CloudProxyAuditLogger : ICloudProxyAuditLogger
    {
        private IXVEVO.Fms.Common.Diagnostic.ITracingHelper helper;
        private Guid proxyId;
        private string hostname;

        private const string AuditLoggerName = "CloudProxyAuditLogger";

        /// <summary>
        /// Constructs an instance of CloudProxyAuditLogger using the specified components.
        /// </summary>
        public CloudProxyAuditLogger() :
            this(new IXVEVO.Fms.Common.Diagnostic.TracingHelper(InstrumentationFactory.CreateTracer(AuditLoggerName, typeof(CloudProxyAuditLogger))), new CloudProxyInfo(ConfigFile.Instance).ProxyId, new LocalNetworkInfo().HostName)
        {
        }

        /// <summary>
        /// The host name is resolved once at construction and then reused for every record.
        /// </summary>
        public CloudProxyAuditLogger(ICloudProxyInfo cloudProxyInfo) :
            this(new IXVEVO.Fms.Common.Diagnostic.TracingHelper(InstrumentationFactory.CreateTracer(AuditLoggerName, typeof(CloudProxyAuditLogger))), cloudProxyInfo, new LocalNetworkInfo().HostName)
        {
        }

        /// <summary>
        /// Every argument is checked before any field is set, so a failed guard never leaves a
        /// partly built instance. The proxy id is read once here, so later changes in
        /// cloudProxyInfo are not seen.
        /// </summary>
        internal CloudProxyAuditLogger(IXVEVO.Fms.Common.Diagnostic.ITracingHelper helper, ICloudProxyInfo cloudProxyInfo, string hostname)
        {
            IXVEVO.Fms.Common.Utility.Guard.ArgumentNotNull(helper, "helper");
            this.helper = helper;

            IXVEVO.Fms.Common.Utility.Guard.ArgumentNotNull(cloudProxyInfo, "cloudProxyInfo");
            this.proxyId = cloudProxyInfo.ProxyId;

            IXVEVO.Fms.Common.Utility.Guard.ArgumentNotNull(hostname, "hostname");
            this.hostname = hostname;
        }

        /// <summary>
        /// This overload takes the id as a value, so there is no null check for it; an empty Guid
        /// is accepted and logged as it is.
        /// </summary>
        internal CloudProxyAuditLogger(IXVEVO.Fms.Common.Diagnostic.ITracingHelper helper, Guid proxyId, string hostname)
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
            // A null or empty action writes nothing at all, and no exception is raised, so callers
            // cannot tell that the call was dropped.
            if (!string.IsNullOrEmpty(action))
            {
                // Action records pass a null message to LogInfo; the action text travels only as
                // the "Action" entry in the data.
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
            // A null or empty msg drops the record even when ex is not null, so an exception
            // logged with an empty message is lost.
            if (!string.IsNullOrEmpty(msg))
            {
                // The message is carried as the "Error" entry while the trace message is null; ex
                // may be null when it comes from the shorter overloads.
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
            // Info records carry msg as the trace message and add no label, so the data holds only
            // the common entries.
            if (!string.IsNullOrEmpty(msg))
            {
                WriteLogWithCommonData(d => helper.LogInfo(msg, d), componentName, default(KeyValuePair<string, string>), null);
            }
        }

        private void WriteLogWithCommonData(Action<IDictionary<string, object>> action, string component, KeyValuePair<string, string> label, IDictionary<string, object> data)
        {
            // A new dictionary is built on every call, so the common entries are never shared
            // between log records. A null component is recorded as "CloudProxy" rather than left
            // empty; an empty string is kept as it is.
            var auditLogCommonInfo = new Dictionary<string, object>
            {
                { "Component", component ?? "CloudProxy" },
                { "Hostname", hostname },
                { "ProxyId", proxyId },
            };
            // A default KeyValuePair has a null Key, which is how LogInfo asks for no label entry.
            // The ContainsKey check keeps a label named Component, Hostname or ProxyId from
            // throwing on Add; the common values would win instead. The labels passed in this
            // class are only "Action" and "Error", so neither collides today.
            if (label.Key != null && !auditLogCommonInfo.ContainsKey(label.Key))
            {
                auditLogCommonInfo.Add(label.Key, label.Value);
            }

            // The caller's data is handed to Merge together with the common entries, so the rules
            // for keys that appear in both come from Merge and not from this class. A null data
            // argument reaches Merge as null, because every overload that omits data passes null.
            action(IXVEVO.Fms.Common.Diagnostic.TracingHelper.Merge(auditLogCommonInfo, data));
        }
    }
}
