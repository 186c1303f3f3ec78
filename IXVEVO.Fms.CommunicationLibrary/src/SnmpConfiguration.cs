/*
 * Exposes the SNMP default timeout, retry count and ping timeout by reading them from an ISettings
 * object on every access, with no caching.
 */
using IXVEVO.Fms.CommunicationLibrary.Snmp;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.CommunicationLibrary
{
    public class SnmpConfiguration : ISnmpConfiguration
    {
        private readonly ISettings settings;

        /// <summary>
        /// Guard rejects a null settings object here, so the getters never dereference null.
        /// </summary>
        internal SnmpConfiguration(ISettings settings)
        {
            Guard.ArgumentNotNull(settings, "settings");
            this.settings = settings;
        }

        public int DefaultTimeoutMilliseconds
        {
            get { return settings.DefaultTimeoutMilliseconds; }
        }

        public int DefaultNumberRetries
        {
            get { return settings.DefaultNumberRetries; }
        }

        public int DefaultPingTimeoutMilliseconds
        {
            get { return settings.DefaultPingTimeoutMilliseconds; }
        }
    }
}
