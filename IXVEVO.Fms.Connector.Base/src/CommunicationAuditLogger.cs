using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// Logging specific to the ccrs connector communication purposes
    /// They are responsible for signal messages and event messages to and from the FMS.
    /// </summary>
    public class CommunicationAuditLogger : ICommunicationAuditLogger
    {
        /// <summary>
        /// The trace channel name
        /// </summary>
        private const string AuditLoggerName = "CommunicationAuditLogger";

        /// <summary>
        /// Helper used by this logger
        /// </summary>
        private ITracingHelper helper;

        /// <summary>
        /// Represents the cloud proxy (connector) id for the cloud proxy executable
        /// </summary>
        private Guid proxyId;

        /// <summary>
        /// Represents the hostname for the proxy
        /// </summary>
        private string hostname;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationAuditLogger"/> class.
        /// </summary>
        /// <param name="cloudProxyInfo">The cloud proxy information.</param>
        public CommunicationAuditLogger(ICloudProxyInfo cloudProxyInfo) : this(new TracingHelper(InstrumentationFactory.CreateTracer(AuditLoggerName, typeof(CommunicationAuditLogger))), cloudProxyInfo, new LocalNetworkInfo().HostName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CommunicationAuditLogger class
        /// </summary>
        /// <param name="helper">The instance of TracingHelper to be used</param>
        /// <param name="cloudProxyInfo">ICloudProxyInfo object used to get cpid for traces</param>
        /// <param name="hostname">the hostname to be used for the trace message</param>
        internal CommunicationAuditLogger(ITracingHelper helper, ICloudProxyInfo cloudProxyInfo, string hostname)
        {
            Guard.ArgumentNotNull(helper, "helper");
            this.helper = helper;

            Guard.ArgumentNotNull(cloudProxyInfo, "cloudProxyinfo");
            // The connector GUID is captured once at construction. Reading it may create and
            // persist one if none exists.
            this.proxyId = cloudProxyInfo.ConnectorGuid;

            Guard.ArgumentNotNull(hostname, "hostname");
            this.hostname = hostname;
        }

        /// <summary>
        /// Logs the action to the defined location for cloud proxy Actions
        /// </summary>
        /// <param name="componentName">The component that is trying to log</param>
        /// <param name="action">The resulting message that should be stored in the log.</param>
        public void LogAction(string componentName, string action)
        {
            this.LogAction(componentName, action, null);
        }

        /// <summary>
        /// Logs the action to the defined location for cloud proxy Actions
        /// </summary>
        /// <param name="componentName">The component that is trying to log.</param>
        /// <param name="action">The resulting message that should be stored in the log.</param>
        /// <param name="data">the additional data to be added to the trace message</param>
        public void LogAction(string componentName, string action, IDictionary<string, object> data)
        {
            if (!string.IsNullOrEmpty(action))
            {
                // The action text is passed as an "Action" data field, not as the log message,
                // which is null.
                WriteLogWithCommonData(d => this.helper.LogInfo(null, d), componentName, new KeyValuePair<string, string>("Action", action), data);
            }
        }

        /// <summary>
        /// Logs the error as defined on the CCRS
        /// </summary>
        /// <param name="componentName">The component that is trying to log.</param>
        /// <param name="msg">The error message that is being logged</param>
        public void LogError(string componentName, string msg)
        {
            this.LogError(componentName, msg, null, null);
        }

        /// <summary>
        /// Logs the error as defined on the CCRS
        /// </summary>
        /// <param name="componentName">The component that is trying to log.</param>
        /// <param name="msg">The error message that is being logged</param>
        /// <param name="ex">the exception that has occurred</param>
        public void LogError(string componentName, string msg, Exception ex)
        {
            this.LogError(componentName, msg, null, ex);
        }

        /// <summary>
        /// Logs the error as defined on the CCRS
        /// </summary>
        /// <param name="componentName">The component that is trying to log.</param>
        /// <param name="msg">The error message that is being logged</param>
        /// <param name="data">the additional data to be added to the trace message</param>
        public void LogError(string componentName, string msg, IDictionary<string, object> data)
        {
            this.LogError(componentName, msg, data, null);
        }

        /// <summary>
        /// Logs the error as defined on the CCRS
        /// </summary>
        /// <param name="componentName">The component that is trying to log.</param>
        /// <param name="msg">The error message that is being logged</param>
        /// <param name="data">the additional data to be added to the trace message</param>
        /// <param name="ex">the exception that has occurred</param>
        public void LogError(string componentName, string msg, IDictionary<string, object> data, Exception ex)
        {
            if (!string.IsNullOrEmpty(msg))
            {
                WriteLogWithCommonData(d => this.helper.LogError(null, ex, d), componentName, new KeyValuePair<string, string>("Error", msg), data);
            }
        }

        /// <summary>
        /// Logs the info to the audit log
        /// </summary>
        /// <param name="componentName">The name of the component whose generating the message</param>
        /// <param name="msg">the message that will be logged as the action</param>
        public void LogInfo(string componentName, string msg)
        {
            if (!string.IsNullOrEmpty(msg))
            {
                // The default label has a null Key, so no label entry is added and only msg
                // carries the text.
                WriteLogWithCommonData(d => this.helper.LogInfo(msg, d), componentName, default(KeyValuePair<string, string>), null);
            }
        }

        /// <summary>
        /// Logs info to the audit log without the common data in the protocol manager specs
        /// </summary>
        /// <param name="msg">The message to be logged</param>
        public void LogInfoWithoutCommonData(string msg)
        {
            if (!string.IsNullOrEmpty(msg))
            {
                // No component, host or proxy ID is attached to these entries.
                WriteLogWithoutCommonData(d => this.helper.LogInfo(msg, d), default(KeyValuePair<string, string>), null);
            }
        }

        /// <summary>
        /// Logs HTTP communication
        /// </summary>
        /// <param name="componentName">The component that is trying to log.</param>
        /// <param name="address"> the USER_AGENT or address of the call</param>
        /// <param name="action"> the action that is taking place </param>
        /// <param name="payload"> the actual data of the call </param>
        public void LogHttpCommunication(string componentName, string address, string action, string payload)
        {
            // The payload is logged verbatim with no truncation or escaping.
            string message = "HTTP Communication:";
            message += "Address=";
            message += address;
            message += ":Action=";
            message += action;
            message += ":Payload=";
            message += payload;

            LogInfoWithoutCommonData(message);
        }

        /// <summary>
        /// Helper method to write the log entries to the audit log
        /// </summary>
        /// <param name="action">action taking place (where is the log going to or what are we acting on with the log)</param>
        /// <param name="component">the component doing the tracing</param>
        /// <param name="label">the message you want to send to the data</param>
        /// <param name="data">the extra data you have for the trace </param>
        private void WriteLogWithCommonData(Action<IDictionary<string, object>> action, string component, KeyValuePair<string, string> label, IDictionary<string, object> data)
        {
            var commonData = new Dictionary<string, object>
            {
                { "Component", component ?? "CloudProxy" }, 
                { "Hostname", this.hostname },
                { "ProxyId", this.proxyId }
            };

            // A label never overwrites a common field. For example, a label keyed "Component" is
            // dropped.
            if (label.Key != null && !commonData.ContainsKey(label.Key))
            {
                commonData.Add(label.Key, label.Value);
            }

            // This takes the common data that is product defined (pm specs) and the component data for each log.
            action(TracingHelper.Merge(commonData, data));
        }

        /// <summary>
        /// This is a helper method to write CCC audit logs without any of the common data mentioned in the protocol manager specs.
        /// </summary>
        /// <param name="action">the action being taken (where the logs are going, what they are acting on)</param>
        /// <param name="label">the message you want to send to the data</param>
        /// <param name="data">extra data you have for the trace </param>
        private static void WriteLogWithoutCommonData(Action<IDictionary<string, object>> action, KeyValuePair<string, string> label, IDictionary<string, object> data)
        {
            // The label entry built here is not what gets logged. Only the caller's data, merged
            // into an empty dictionary, is passed on.
            var commonData = new Dictionary<string, object>();

            if (label.Key != null && !commonData.ContainsKey(label.Key))
            {
                commonData.Add(label.Key, label.Value);
            }

            action(TracingHelper.Merge(new Dictionary<string, object>(), data));
        }
    }
}
