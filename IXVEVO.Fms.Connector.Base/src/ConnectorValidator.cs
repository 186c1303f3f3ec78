/*
 * Runs troubleshooting checks on the connector host, logs each pass or fail to the audit logger,
 * and returns a ValidationResult with a success flag and messages. ValidateNetwork first asks
 * whether any network is available. It then checks each interface that is up and not loopback or
 * unknown by pinging its DNS servers and gateways, with a one-second timeout. ValidateFmsServer
 * uses the proxy from ICloudProxyInfo to decide whether the FMS URL goes through a proxy. If it
 * does, it opens a TCP connection to that proxy, then always sends a GET to the FMS URL. Failures
 * are collected into messages, not thrown, so one run can report several problems.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Http;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    public class ConnectorValidator : IValidator
    {
        private static ITracer tracer = InstrumentationFactory.CreateTracer(typeof (ConnectorValidator));
        private ICloudProxyAuditLogger logger;
        private IHttpWebRequestFactory httpWebRequestFactory;
        /// <summary>
        /// Supplies the outbound proxy used for both the proxy port check and the FMS GET request.
        /// </summary>
        private ICloudProxyInfo cpInfo;

        /// <summary>
        /// Source name attached to the audit log entries this class writes.
        /// </summary>
        private const string componentName = "IXVEVO.Fms.Proxy.ConnectorValidator";
        /// <summary>
        /// Timeout in milliseconds that IsPingable applies to each ping of a DNS server or gateway.
        /// </summary>
        private const int defaultPingTimeout = 1000;

        /// <summary>
        /// All three dependencies are required, and Guard rejects a null before any field is set.
        /// </summary>
        public ConnectorValidator(ICloudProxyAuditLogger logger, ICloudProxyInfo cpInfo, IHttpWebRequestFactory factory)
        {
            Guard.ArgumentNotNull(logger, "logger");
            Guard.ArgumentNotNull(cpInfo, "cpInfo");
            Guard.ArgumentNotNull(factory, "factory");
            this.logger = logger;
            this.cpInfo = cpInfo;
            httpWebRequestFactory = factory;
        }
        
        /// <summary>
        /// When the OS reports no network at all, returns a failed result with a single message.
        /// Otherwise the result comes from the per-interface checks, which start from their own new
        /// message list.
        /// </summary>
        public ValidationResult ValidateNetwork()
        {
            tracer.DebugMsg("ValidateNetwork() Start");

            ValidationResult result = null;
            List<string> messages = new List<string>();

            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                string msg = "JACC client network is not avaialble";
                messages.Add(msg);
                result = new ValidationResult(false, messages);
                logger.LogError(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Network Validation - {0}", msg));

                return result;
            }
            result = ValidateAvaialableNetworks();

            tracer.DebugMsg("ValidateNetwork() End");
            return result;
        }

        /// <summary>
        /// success stays true only if neither the proxy port check nor the GET throws. Both are
        /// attempted even if the first fails, and each exception message is added to the result. A
        /// non-OK HTTP status that does not throw is only logged and leaves success unchanged.
        /// </summary>
        public ValidationResult ValidateFmsServer(string fmsUrl)
        {
            tracer.DebugMsg("ValidateFmsServer() Start");
            Guard.ArgumentNotNullOrEmpty(fmsUrl, "fmsUrl");

            IWebProxy outboundProxy = cpInfo.WebProxy;
            // A null here means no proxy applies to this URL, so the TCP port check is skipped.
            Uri webProxy = GetProxyUri(outboundProxy, fmsUrl);

            List<string> messages = new List<string>();
            bool success = true;
            if (webProxy != null)
            {
                string pxAddress = webProxy.Host;
                int pxPort = webProxy.Port;
                try
                {
                    // Only opening the connection is tested; the using block closes the client
                    // right after.
                    using (TcpClient client = new TcpClient())
                    {
                        client.Connect(pxAddress, pxPort);
                        logger.LogInfo(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING PASS - Web Proxy Server Url Port Validation - {0} {1} {2}", "Connection to configured Web Proxy Server Url port succeeded", pxAddress, pxPort));
                    }
                }
                catch (Exception e)
                {
                    success = false;
                    messages.Add(e.Message);
                    tracer.ErrorMsg("Error during client.Connect()", e);
                    logger.LogError(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Web Proxy Server Url Port Validation - {0} {1} {2}", "Connection to configured Web Proxy Server failed", pxAddress, pxPort), e);
                }
            }
            try
            {
                GetHttpResponseFromFmsUrl(fmsUrl, outboundProxy);
            }
            catch (Exception ex)
            {
                success = false;
                tracer.ErrorMsg("Error during GetHttpResponseFromFmsUrl()", ex);
                messages.Add(ex.Message);
                logger.LogError(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - FMS Server - {0} {1}", "Connection to FMS Server failed", fmsUrl));
                // The extra log line records which proxy, if any, the failed request went through.
                if (webProxy == null)
                {
                    logger.LogError(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Web Proxy Server is not configured"));
                }
                else
                {
                    logger.LogError(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Web Proxy Server Url - {0}", webProxy));
                }
            }
            tracer.DebugMsg("ValidateFmsServer() End");
            return new ValidationResult(success, messages);
        }

        /// <summary>
        /// Asks the proxy which URI it would route the FMS URL through. IWebProxy.GetProxy returns
        /// the destination itself for bypassed addresses, and Uri's inequality operator compares by
        /// value. So a result equal to the URL counts as no proxy and gives null, as does a null
        /// proxy object. A malformed fmsUrl makes the Uri constructor throw here, before any try
        /// block in ValidateFmsServer.
        /// </summary>
        private static Uri GetProxyUri(IWebProxy webProxy, string fmsUrl)
        {
            Uri webProxyUri = null;
            if (webProxy != null)
            {
                Uri testUri = new Uri(fmsUrl);
                Uri proxyUri = webProxy.GetProxy(testUri);
                if (proxyUri != testUri)
                {
                    webProxyUri = proxyUri;
                }
            }
            return webProxyUri;
        }

        /// <summary>
        /// Sends one GET and logs a pass for 200 OK or a fail for any other status. Exceptions are
        /// logged and rethrown so that ValidateFmsServer can record them, and the response is
        /// closed on every path.
        /// </summary>
        private void GetHttpResponseFromFmsUrl(string fmsUrl, IWebProxy proxy)
        {
            Uri serviceUri = new Uri(fmsUrl);
            var request = httpWebRequestFactory.CreateRequest(serviceUri);
            request.Method = "GET";
            request.Proxy = proxy;

            IHttpWebResponseWrapper response = null;
            try
            {
                response = request.GetResponse();
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        logger.LogInfo(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING PASS - FMS Server Url - {0} {1}", "Connection to FMS Server succeeded", fmsUrl));
                    }
                    else
                    {
                        logger.LogInfo(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - FMS Server Url - {0} {1}", "Connection to FMS Server failed", fmsUrl));
                    }
                }
            }
            catch (Exception e)
            {
                tracer.ErrorMsg("Error in GetHttpResponseFromFmsUrl()", e);
                logger.LogError("ConectorValidator", "GetHttpResponseFromFmsUrl() Exception", e);
                // Rethrowing with a bare throw keeps the original stack trace for the caller's
                // log.
                throw;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                    response = null;
                }
            }
        }

        private ValidationResult ValidateAvaialableNetworks()
        {
            List<string> messages = new List<string>();
            ValidationResult result = null;

            // Keeps interfaces that are up and whose type is neither Unknown nor Loopback. The
            // query is lazy, so interface state is read only when the loop below runs.
            var availableNetworks = NetworkInterface.GetAllNetworkInterfaces()
                .Where<NetworkInterface>(network => network.OperationalStatus == OperationalStatus.Up)
                .Where<NetworkInterface>(network => network.NetworkInterfaceType != NetworkInterfaceType.Unknown)
                .Where<NetworkInterface>(network => network.NetworkInterfaceType != NetworkInterfaceType.Loopback);

            if (availableNetworks == null)
            {
                string msg = "The JACC client is not connected to a valid running network";
                messages.Add(msg);
                result = new ValidationResult(false, messages);
                logger.LogError(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Network Validation - {0}", msg));
                return result;
            }

            bool success = true;

            // Every interface is checked even after one fails, and all messages go into one shared
            // list. If no interface passes the filter, the loop does nothing and the result is a
            // success with no messages.
            foreach (NetworkInterface network in availableNetworks)
            {
                logger.LogInfo(componentName, "Validating network - " + network.Name);
                IPInterfaceProperties properties = network.GetIPProperties();

                if (ValidateNetworkConfiguration(properties, messages))
                {
                    logger.LogInfo(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING PASS - Network Validation - No issues found with network - {0}", network.Name));
                }
                else
                {
                    success = false;
                    logger.LogError(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Network Validation - One or more issues found with network - {0}", network.Name));
                }
            }
            return new ValidationResult(success, messages);
        }

        /// <summary>
        /// Adds a message to the caller's list for each problem and returns false if any problem
        /// was found. For example, two DNS servers with one unreachable and no gateways give two
        /// messages and false. An exception is logged and stops the remaining checks, but the
        /// return value keeps whatever was set before it.
        /// </summary>
        private bool ValidateNetworkConfiguration(IPInterfaceProperties config, List<string> messages)
        {
            bool success = true;
            try
            {
                if (config.DnsAddresses.Count == 0)
                {
                    success = false;
                    string msg = "No Dns servers configured";
                    messages.Add(msg);
                    logger.LogError(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Dns Server - {0}", msg));
                }

                // Each DNS server is pinged in turn, so each unreachable server can add up to the
                // one-second timeout to the run.
                foreach (IPAddress dnsAddress in config.DnsAddresses)
                {
                    if (!IsPingable(dnsAddress))
                    {
                        success = false;
                        string msg = "Cannot ping Dns Server " + dnsAddress.ToString();
                        messages.Add(msg);
                        logger.LogError(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Dns Server - {0}", msg));
                    }
                }

                if (config.GatewayAddresses.Count == 0)
                {
                    success = false;
                    string msg = "No Gateway servers configured";
                    messages.Add(msg);
                    logger.LogError(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Gateway Server - {0}", msg));
                }

                foreach (GatewayIPAddressInformation gatewayAddress in config.GatewayAddresses)
                {
                    if (!IsPingable(gatewayAddress.Address))
                    {
                        success = false;
                        string msg = "Cannot ping Gateway Server " + gatewayAddress.Address;
                        messages.Add(msg);
                        logger.LogError(componentName, string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Gateway Server - {0}", msg));
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError(componentName, e.Message, e);
            }
            return success;
        }

        /// <summary>
        /// Returns true only when the ICMP reply status is Success within the timeout; any
        /// exception while pinging counts as not pingable.
        /// </summary>
        static private bool IsPingable(IPAddress address)
        {
            bool pingable = false;
            try
            {
                using (Ping pinger = new Ping())
                {
                    PingReply reply = pinger.Send(address, defaultPingTimeout);
                    if (reply.Status == IPStatus.Success)
                    {
                        pingable = true;
                    }
                }
            }

            catch (Exception)
            {
            }
            return pingable;
        }
    }
}
