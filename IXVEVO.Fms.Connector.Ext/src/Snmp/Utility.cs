namespace IXVEVO.Fms.Connector.Ext.Snmp
{
    using System.Globalization;

    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Connector.Base;

    /// <summary>
    /// Provides supporting functionality for SNMP communication
    /// </summary>
    internal static class Utility
    {
        /// <summary>
        /// Static Trace variable
        /// </summary> 
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(Utility));

        /// <summary>
        /// Default SNMP community name
        /// </summary>
        public const string DefaultCommunityName = "public";

        /// <summary>
        /// The default timeout value 
        /// </summary>
        private const int DefaultTimeout = 2000;

        /// <summary>
        /// Default number of retries used to confirm the presence of a device when sending out the ping request
        /// </summary>
        private const int DefaultRetries = 2;

        /// <summary>
        /// If Ping should be used before sending an SNMP message
        /// </summary>
        private const string DefaultUsePing = "true";

        /// <summary>
        /// Checks the JAM.config file for a "SnmpRetries" entry and inserts one with default value if none 
        /// is found.
        /// </summary>
        /// <returns>The number of Retries to the finding a device</returns>
        public static int GetNumberOfRetries()
        {
            // The default applies when the entry is missing, unparsable, zero or negative. Only a
            // missing or empty entry gets the default written back to the config file, so an
            // unparsable or non-positive value stays in the file.
            int retries = DefaultRetries;
            string retriesString = ConfigFile.Instance.GetConfigItem("SnmpRetries", null, false);
            if (string.IsNullOrEmpty(retriesString))
            {
                ConfigFile.Instance.SetConfigItem("SnmpRetries", retries.ToString(CultureInfo.InvariantCulture));

            }
            else
            {
                int configRetries;
                if (int.TryParse(retriesString, out configRetries))
                {
                    if (configRetries > 0)
                    {
                        retries = configRetries;
                    }
                }
            }
            return retries;
        }

        /// <summary>
        /// Reads the SNMP timeout with the same rules as the retry count. A missing or empty entry
        /// writes 2000 back to the config. An unparsable, zero or negative value falls back to 2000
        /// without rewriting the file.
        /// </summary>
        public static int GetNumberOfTimeout()
        {
            int snmpTimeout = DefaultTimeout;
            var timeoutString = ConfigFile.Instance.GetConfigItem("SnmpTimeout", null, false);
            if (string.IsNullOrEmpty(timeoutString))
            {
                ConfigFile.Instance.SetConfigItem("SnmpTimeout", snmpTimeout.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                int configSnmpTimeout;
                if (int.TryParse(timeoutString, out configSnmpTimeout))
                {
                    if (configSnmpTimeout > 0)
                    {
                        snmpTimeout = configSnmpTimeout;
                    }
                }
            }
            Tracer.DebugMsg($"GetNumberOfTimeout: timeout={snmpTimeout}");
            return snmpTimeout;
        }

        public static bool GetUsePingToCheckRouteToDevice()
        {
            // Any text that bool.TryParse rejects counts as true. Ping therefore stays on unless
            // the entry parses as false, matched case-insensitively.
            var usePingString = ConfigFile.Instance.GetConfigItem("UsePingToCheckRouteToDevice", DefaultUsePing, true);
            bool usePing;
            if (!bool.TryParse(usePingString, out usePing))
                usePing = true;

            // This logs the raw config text, which can differ from the returned value when the
            // text does not parse.
            Tracer.DebugMsg($"GetUsePing: usePing={usePingString}");
            return usePing;
        }

        /// <summary>
        /// Retries are read before timeout, and each read may write its default into the config
        /// file.
        /// </summary>
        public static void GetTimeoutAndRetries(out int retries, out int timeout)
        {
            retries = GetNumberOfRetries();
            timeout = GetNumberOfTimeout();
        }
    }
}
