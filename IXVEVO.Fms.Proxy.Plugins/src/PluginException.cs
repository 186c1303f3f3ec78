/*
 * Carries a PluginsUpdateInfoStatus and a PluginsUpdateInfoReason with the exception message, so
 * callers can act on a known code while the message and inner exception keep the detail.
 * Constructors that take no status or reason chain to Failed with PluginError. Status and Reason
 * survive serialization because GetObjectData and the serialization constructor use the same two
 * keys.
 */
namespace IXVEVO.Fms.Proxy.Plugins
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Location specific Plugin Exceptions.  Contains an enum status
    /// </summary>
    [Serializable]
    public class PluginException : Exception
    {
        /// <summary>
        /// Fallback message for the constructors that are given no message: the parameterless one,
        /// the inner-exception-only one and the status-and-reason one.
        /// </summary>
        private const string pluginCreationFailed = "PluginException";

        // ---------------------------------------------------------------------
        // PluginException - Exceptions for Proxy.  
        // Structured in a Status/Message structure - to allow consumers to 
        // take Exception handling action on a well known code, while having more
        // detailed inner messages.  Inner exceptions are available for all other
        // supportability calls
        // ---------------------------------------------------------------------
        public PluginException()
            : this(PluginsUpdateInfoStatus.Failed, PluginsUpdateInfoReason.PluginError, pluginCreationFailed)
        {
        }

        public PluginException(string message)
            : this(PluginsUpdateInfoStatus.Failed, PluginsUpdateInfoReason.PluginError, message)
        {
        }

        public PluginException(string message, Exception innerException)
            : this(PluginsUpdateInfoStatus.Failed, PluginsUpdateInfoReason.PluginError, message, innerException)
        {
        }

        /// <summary>
        /// The message is the fixed default here, so the wrapped cause is reachable only through
        /// InnerException.
        /// </summary>
        public PluginException(Exception innerException)
            : this(PluginsUpdateInfoStatus.Failed, PluginsUpdateInfoReason.PluginError, pluginCreationFailed, innerException)
        {
        }

        public PluginException(PluginsUpdateInfoStatus status, PluginsUpdateInfoReason reason)
            : base(pluginCreationFailed)
        {
            this.Status = status;
            this.Reason = reason;
        }

        public PluginException(PluginsUpdateInfoStatus status, PluginsUpdateInfoReason reason, string message)
            : base(message)
        {
            this.Status = status;
            this.Reason = reason;
        }

        public PluginException(PluginsUpdateInfoStatus status, PluginsUpdateInfoReason reason, string message, Exception innerException)
            : base(message, innerException)
        {
            this.Status = status;
            this.Reason = reason;
        }

        /// <summary>
        /// Reads back the "Status" and "Reason" values that GetObjectData stores; renaming a key on
        /// one side only leaves this constructor unable to find its value.
        /// </summary>
        protected PluginException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.Status = (PluginsUpdateInfoStatus)info.GetValue("Status", typeof(PluginsUpdateInfoStatus));
            this.Reason = (PluginsUpdateInfoReason)info.GetValue("Reason", typeof(PluginsUpdateInfoReason));
        }

        /// <summary>
        /// Only the constructors assign Status and Reason, so both are fixed once the exception is
        /// built.
        /// </summary>
        public PluginsUpdateInfoStatus Status { get; private set; }

        public PluginsUpdateInfoReason Reason { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call stores the message and inner exception before the two codes are added.
            base.GetObjectData(info, context);
            info.AddValue("Status", this.Status, typeof(PluginsUpdateInfoStatus));
            info.AddValue("Reason", this.Reason, typeof(PluginsUpdateInfoReason));
        }
    }
}
