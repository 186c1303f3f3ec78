/*
 * Reads SnmpHandler's request parameters: the destination host from the last URL path segment, and
 * optional retry and timeout counts from custom headers.
 */
namespace IXVEVO.Fms.Proxy.Snmp
{
    using IXVEVO.Fms.Common.Http;

    internal static class Utility
    {
        private const string requestRetries = "X-SnmpProxy-Retries";
        private const string requestTimeout = "X-SnmpProxy-Timeout";
        public static string GetDestination(IHttpListenerRequestWrapper request)
        {
            return request.Url.PathAndQuery.Substring(request.Url.PathAndQuery.LastIndexOf('/') + 1).Trim();
        }

        public static int GetNumberOfRetries(IHttpListenerRequestWrapper request)
        {
            int retriesValue = 0;
            int numberOfRetries = retriesValue;
            // A header value that does not parse as a positive int, such as "abc", "0" or "-3",
            // leaves the result at 0.
            if (int.TryParse(request.Headers[requestRetries], out retriesValue) && retriesValue > 0)
            {
                numberOfRetries = retriesValue;
            }

            return numberOfRetries;
        }

        public static int GetNumberOfTimeout(IHttpListenerRequestWrapper request)
        {
            int timeoutValue = 0;
            int timeout = timeoutValue;
            // The same rule as the retries header applies: only positive integers come through,
            // otherwise 0.
            if (int.TryParse(request.Headers[requestTimeout], out timeoutValue) && timeoutValue > 0)
            {
                timeout = timeoutValue;
            }
            return timeout;
        }
    }
}
