using System;
using System.Collections.Generic;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// This class is used to log instrumentation data from the CloudProxy.
    /// </summary>
    public class CloudProxyAuditLogger : ICloudProxyAuditLogger
    {
        /// <summary>
        /// Also names the tracer created by the public constructor.
        /// </summary>
        private const string AuditLoggerName = "CloudProxyAuditLogger";

        private ITracingHelper helper;

        private Guid proxyId;
        private string hostname;

        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="cloudProxyInfo">Object containing access to cloud proxy information</param>
        public CloudProxyAuditLogger(ICloudProxyInfo cloudProxyInfo)
            : this(new TracingHelper(InstrumentationFactory.CreateTracer(AuditLoggerName, typeof(CloudProxyAuditLogger))), cloudProxyInfo, new LocalNetworkInfo().HostName)
        {
        }

        /// <summary>
        /// Constructor to override dependencies for testing.
        /// </summary>
        /// <param name="helper">Tracing helper instance to provide built in logging capabilities.</param>
        /// <param name="cloudProxyInfo">Object containing access to cloud proxy information</param>
        /// <param name="hostname">The machine that the proxy is running on.</param>
        internal CloudProxyAuditLogger(ITracingHelper helper, ICloudProxyInfo cloudProxyInfo, string hostname)
        {
            Guard.ArgumentNotNull(helper, "helper");
            this.helper = helper;

            Guard.ArgumentNotNull(cloudProxyInfo, "cloudProxyInfo");
            // Only the id is kept, so a later change to cloudProxyInfo's ConnectorGuid is not seen
            // by this logger.
            proxyId = cloudProxyInfo.ConnectorGuid;

            Guard.ArgumentNotNull(hostname, "hostname");
            this.hostname = hostname;
        }

        /// <summary>
        /// Constructor to override dependencies for testing.
        /// </summary>
        /// <param name="helper">Tracing helper instance to provide built in logging capabilities.</param>
        /// <param name="proxyId">Unique Id for the specific Cloud Proxy that instrumentation is for.</param>
        /// <param name="hostname">The machine that the proxy is running on.</param>
        internal CloudProxyAuditLogger(ITracingHelper helper, Guid proxyId, string hostname)
        {
            Guard.ArgumentNotNull(helper, "helper");
            this.helper = helper;

            Guard.ArgumentNotNull(hostname, "hostname");
            this.hostname = hostname;

            this.proxyId = proxyId;
        }

        /// <summary>
        /// Logs an action.
        /// </summary>
        /// <param name="action">Action to log instrumentation for.</param>
        public void LogAction(string componentName, string action)
        {
            LogAction(componentName, action, null);
        }

        /// <summary>
        /// Logs an action with additional data.
        /// </summary>
        /// <param name="action">Action to log instrumentation for.</param>
        public void LogAction(string componentName, string action, IDictionary<string, object> data)
        {
            // A null or empty action writes nothing.
            if (!string.IsNullOrEmpty(action))
            {
                // The action travels as an "Action" property, with no message text.
                WriteLogWithCommonData(d => helper.LogInfo(null, d), componentName, new KeyValuePair<string, string>("Action", action), data);
            }
        }

        public void LogError(string componentName, string msg)
        {
            LogError(componentName, msg, null, null);
        }

        public void LogError(string componentName, string msg, Exception ex)
        {
            LogError(componentName, msg, null, ex);
        }

        public void LogError(string componentName, string msg, IDictionary<string, object> data)
        {
            LogError(componentName, msg, data, null);
        }

        public void LogError(string componentName, string msg, IDictionary<string, object> data, Exception ex)
        {
            // A null or empty message writes nothing, even when an exception is supplied.
            if (!string.IsNullOrEmpty(msg))
            {
                // ex may be null from the shorter overloads and is passed on as given.
                WriteLogWithCommonData(d => this.helper.LogError(null, ex, d), componentName, new KeyValuePair<string, string>("Error", msg), data);
            }
        }

        /// <summary>
        /// Logs an informational message.
        /// </summary>
        /// <param name="msg">Info to log instrumentation for.</param>
        public void LogInfo(string componentName, string msg)
        {
            if (!string.IsNullOrEmpty(msg))
            {
                // Info text goes in the message argument, not in a label, so only the common
                // properties are attached.
                WriteLogWithCommonData(d => helper.LogInfo(msg, d), componentName, new KeyValuePair<string, string>(), null);
            }
        }

        private void WriteLogWithCommonData(Action<IDictionary<string, object>> action, string component, KeyValuePair<string, string> label, IDictionary<string, object> data)
        {
            // Component, Hostname and ProxyId go on every entry; a null component is logged as
            // "CloudProxy".
            var commonProps = new Dictionary<string, object> { { "Component", component ?? "CloudProxy" }, { "Hostname", hostname }, { "ProxyId", proxyId } };

            // A default label, as LogInfo passes, has a null key and adds nothing. A label whose
            // key matches a common property is dropped, so a label can never replace Component,
            // Hostname or ProxyId.
            if (label.Key != null && !commonProps.ContainsKey(label.Key))
            {
                commonProps.Add(label.Key, label.Value);
            }

            action(TracingHelper.Merge(commonProps, data));
        }
    }
}
