namespace IXVEVO.Fms.Proxy.Snmp
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Http;
    using IXVEVO.Fms.CommunicationLibrary;

    /// <summary>
    /// Composite SNMP class.
    /// </summary>
    public abstract class CompositeSnmp
    {
        /// <summary>
        /// The source of the communication library messages.
        /// </summary>
        protected const FmsCommSource Source = FmsCommSource.SNMP;

        /// <summary>
        /// The default community name to use.
        /// </summary>
        protected const string DefaultCommunityName = "public";

        /// <summary>
        /// The default timeout in ms. 
        /// </summary>
        internal const int DEFAULT_TIMEOUT = 500;

        /// <summary>
        /// The default retries.
        /// </summary>
        internal const int DEFAULT_RETRIES = 3;

        /// <summary>
        /// Gets the retries and timeout from request.
        /// </summary>
        /// <param name="httpRequest">The HTTP web request.</param>
        /// <param name="retries">The retries.</param>
        /// <param name="timeout">The timeout.</param>
        protected static void GetTimeoutAndRetries(IHttpListenerRequestWrapper httpRequest, out int retries, out int timeout)
        {
            // Zero or a negative value from the request falls back to DEFAULT_RETRIES, so a
            // missing or bad header still gives three retries.
            retries = Utility.GetNumberOfRetries(httpRequest);
            if (retries <= 0)
            {
                retries = DEFAULT_RETRIES;
            }

            // Same rule for the timeout: anything not above zero becomes DEFAULT_TIMEOUT, 500 ms.
            timeout = Utility.GetNumberOfTimeout(httpRequest);
            if (timeout <= 0)
            {
                timeout = DEFAULT_TIMEOUT;
            }
        }

        /// <summary>
        /// Determines whether the specified request is valid request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>True if valid</returns>
        protected static bool IsValidRequest(IHttpListenerRequestWrapper request)
        {
            // Any missing part of the request makes it invalid instead of throwing further down.
            if (request == null || request.Url == null || request.Url.PathAndQuery == null || request.InputStream == null)
            {
                return false;
            }

            var query = request.Url.PathAndQuery.Trim();
            // A path ending in '/' has nothing after the last slash, so it is refused; "/snmp/"
            // fails while "/snmp/host" passes. An empty path also fails, since -1 equals 0 - 1.
            if (query.LastIndexOf('/') == query.Length - 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the device address from the request.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <returns>Device address object</returns>
        protected static DeviceAddress GetDeviceAddress(IHttpListenerRequestWrapper httpRequest)
        {
            DeviceAddress deviceAddress;
            string hostName = Utility.GetDestination(httpRequest);

            // Only the host address is filled in; the destination string is passed through as the
            // request gave it.
            deviceAddress = new DeviceAddress { HostAddress = hostName };

            return deviceAddress;
        }
    }
}
