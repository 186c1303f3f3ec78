/*
 * Runs troubleshooting checks on the host's network and on whether the FMS server can be reached,
 * writing a PASS or FAIL line per check to the audit logger and returning a ValidationResult with
 * a success flag and the collected messages. ValidateNetwork first asks whether any network is
 * available at all, then walks every interface that is up and is neither loopback nor of unknown
 * type, checking that DNS servers and gateways are configured and answer a ping within one second.
 * ValidateFmsServer asks the web proxy from the cloud proxy info whether it routes the FMS URL,
 * tries a raw TCP connection to that proxy, then sends a GET to the FMS URL through the same proxy
 * using the injected request factory. The instance keeps only its injected collaborators, so its
 * public methods can be called in any order and repeatedly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Http;
using IXVEVO.Fms.Common.Utility;

using IXVEVO.Fms.Proxy.Common;

namespace IXVEVO.Fms.Proxy 
{
    public class ConnectorValidator : IValidator
    {
        /// <summary>
        /// Tracer for start and end debug messages; the user-facing PASS and FAIL lines go to the
        /// audit logger instead.
        /// </summary>
        private static ITracer tracer = InstrumentationFactory.CreateTracer(typeof(ConnectorValidator));

        /// <summary>
        /// Source name passed to every audit logger call made by this class.
        /// </summary>
        private const string componentName = "IXVEVO.Fms.Proxy.ConnectorValidator";

        /// <summary>
        /// Milliseconds given to each Ping.Send, so every silent address adds up to about a second:
        /// an adapter with two DNS servers and one gateway all down takes roughly three seconds.
        /// </summary>
        private const int defaultPingTimeout = 1000; // 1 second.

        private readonly ICloudProxyAuditLogger logger;

        private readonly IHttpWebRequestFactory httpWebRequestFactory;

        private readonly ICloudProxyInfo cpInfo;

        /// <summary>
        /// The guards throw on any null argument, so the three fields below are never null once
        /// construction succeeds.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "cp")]
        public ConnectorValidator(ICloudProxyAuditLogger logger, ICloudProxyInfo cpInfo, IHttpWebRequestFactory factory) 
        {
            Guard.ArgumentNotNull(logger, "logger");
            Guard.ArgumentNotNull(cpInfo, "cpInfo");
            Guard.ArgumentNotNull(factory, "factory");

            this.logger = logger;
            this.cpInfo = cpInfo;
            this.httpWebRequestFactory = factory;
        }

        /// <summary>
        /// Cheap availability check first; the per-adapter checks run only when it passes.
        /// </summary>
        public ValidationResult ValidateNetwork()
        {
#pragma warning disable 168
            tracer.DebugMsg("ValidateNetwork() Start");            
            ValidationResult res = null;
            // Check if there is a registered network interface.
            List<string> messages = new List<string>();
            // When no network is available the method returns a failed result with this single
            // message and never looks at individual adapters.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                string mesg = "JACC client network is not avaialble";
                messages.Add(mesg);
                res = new ValidationResult(false, messages);
                logger.LogError(componentName,
                    string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Network Validation - {0}", mesg));
                return res;
            }

            // Otherwise the result, flag and messages alike, comes entirely from the per-adapter
            // checks.
            res = ValidateAvaialableNetworks();
            tracer.DebugMsg("ValidateNetwork() End");
            return res;
#pragma warning restore 168        
        }
            
        /// <summary>
        /// Both steps always run, even when the proxy connection fails; the result is false if
        /// either step fails, and messages holds the exception texts in the order they occurred.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public ValidationResult ValidateFmsServer(string fmsUrl)
        {
            tracer.DebugMsg("ValidateFmsServer() Start");
                        
            // A null or empty URL throws here, before any network activity.
            Guard.ArgumentNotNullOrEmpty(fmsUrl, "fmsUrl");
            IWebProxy proxy = cpInfo.WebProxy;

            // This call sits outside the try blocks, so a URL that the Uri constructor rejects
            // throws out of this method when a web proxy is configured.
            Uri configuredValue = GetProxyUri(proxy, fmsUrl);
            List<string> messages = new List<string>();

            // 1. Try to connect to the proxy server if one is configured
            bool validationResult = true;
            if (configuredValue != null)
            {
                string hostName = configuredValue.Host ;
                int    port     = configuredValue.Port ;
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        // Connect only shows that the proxy port accepts TCP; nothing is sent, and
                        // the client is disposed right after the PASS line is logged.
                        client.Connect(hostName, port);
                        logger.LogInfo(componentName, 
                            string.Format(CultureInfo.InvariantCulture, 
                                "TROUBLESHOOTING PASS - Web Proxy Server Url Port Validation - {0} {1} {2}",                                
                                "Connection to configured Web Proxy Server Url port succeeded",
                                hostName,
                                port));
                    }
                }
                catch (Exception exp)
                {
                    validationResult = false;                                
                    messages.Add(exp.Message);
                    logger.LogError(componentName, 
                        string.Format(CultureInfo.InvariantCulture, 
                        "TROUBLESHOOTING FAIL - Web Proxy Server Url Port Validation - {0} {1} {2}",
                        "Connection to configured Web Proxy Server failed",
                        hostName, 
                        port), exp);
                }
            }

            // 2. Try to get an http response from the FMS Server            
            try
            {
                // Only an exception counts as failure here; a response that comes back without one
                // leaves validationResult unchanged, and its status code is only logged inside the
                // helper.
                this.GetHttpResponseFromFmsUrl(fmsUrl, proxy);
            }
            catch (Exception e)
            {
                validationResult = false;
                messages.Add(e.Message);

                logger.LogError(componentName, 
                        string.Format(CultureInfo.InvariantCulture, 
                        "TROUBLESHOOTING FAIL - FMS Server - {0} {1}",                        
                        "Connection to FMS Server failed",
                        fmsUrl));

                // This extra line records whether the failed request went through a proxy and
                // which one, so the log shows the route that was tried.
                if (configuredValue == null)
                {
                    logger.LogError(componentName,
                        string.Format(CultureInfo.InvariantCulture,
                        "TROUBLESHOOTING FAIL - Web Proxy Server is not configured")) ;
                }
                else
                {
                    logger.LogError(componentName,
                        string.Format(CultureInfo.InvariantCulture,
                        "TROUBLESHOOTING FAIL - Web Proxy Server Url - {0}", 
                        configuredValue)) ;
                }
            }
            tracer.DebugMsg("ValidateFmsServer() End");
            return new ValidationResult(validationResult, messages);
        }

        /// <summary>
        /// Returns null when there is no web proxy or when GetProxy hands back the FMS URI itself,
        /// which is how a proxy reports that it does not apply; Uri's equality operator compares by
        /// value, not by reference.
        /// </summary>
        private static Uri GetProxyUri(IWebProxy webProxy, string fmsUrl)
        {
            Uri result = null;
            if (webProxy != null)
            {
                var uri = new Uri(fmsUrl);
                Uri configuredUri = webProxy.GetProxy(uri);
                // if fmsUri is returned, no proxy is configured.
                if (configuredUri != uri)
                {
                    result = configuredUri;
                }
            }

            return result;
        }

        /// <summary>
        /// Throws on any failure to build the URI or get a response, which ValidateFmsServer relies
        /// on to mark the check failed; the proxy is passed through unchanged and may be null.
        /// </summary>
        private void GetHttpResponseFromFmsUrl(string fmsUrl, IWebProxy proxy)
        {            
            Uri fmsUri= new Uri(fmsUrl);            
            IHttpWebRequestWrapper webRequest = this.httpWebRequestFactory.CreateRequest(fmsUri);
            // A plain GET with the same proxy as the TCP check, so both steps test the same route.
            webRequest.Method = "GET";     
            webRequest.Proxy = proxy;
                       
            IHttpWebResponseWrapper response = webRequest.GetResponse();
            if (response.StatusCode == HttpStatusCode.OK)
            {
                logger.LogInfo(componentName,
                                string.Format(CultureInfo.InvariantCulture, 
                                "TROUBLESHOOTING PASS - FMS Server Url - {0} {1}",                    
                                "Connection to FMS Server succeeded",                
                                fmsUrl)) ;
            }
            else
            {                
                logger.LogInfo(componentName, 
                                string.Format(CultureInfo.InvariantCulture, 
                                "TROUBLESHOOTING FAIL - FMS Server Url - {0} {1}",
                                "Connection to FMS Server failed",                
                                fmsUrl)) ;
            }
        }

        /// <summary>
        /// The query is deferred and runs when the foreach enumerates it; if no adapter matches,
        /// the loop body never runs and the result is valid with no messages.
        /// </summary>
        private ValidationResult ValidateAvaialableNetworks()
        {
            List<string> messages = new List<string>();

            ValidationResult valResult = null;
            // # of network with Operational = up
            IEnumerable<NetworkInterface> networkAdapters = (from network in NetworkInterface.GetAllNetworkInterfaces()
                                                             where network.OperationalStatus == OperationalStatus.Up
                                                             where network.NetworkInterfaceType != NetworkInterfaceType.Unknown
                                                             where network.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                                             select network);
            
            if (networkAdapters == null)
            {
                string mesg = "The JACC client is not connected to a valid running network";
                messages.Add(mesg);
                valResult = new ValidationResult(false, messages);
                logger.LogError(componentName,
                    string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Network Validation - {0}", mesg));

                return valResult;
            }

            // One faulty adapter makes the whole result false, but the remaining adapters are
            // still checked and all their messages are kept.
            bool valid = true;
            foreach (NetworkInterface adapter in networkAdapters)
            {
                logger.LogInfo(componentName, "Validating network - " + adapter.Name);
                // The shared messages list is appended to by the callee, so the final result
                // carries messages from every adapter.
                bool isNetworkValid = ValidateNetworkConfiguration(adapter.GetIPProperties(), messages);
                if (isNetworkValid)
                {
                    logger.LogInfo(componentName, 
                        string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING PASS - Network Validation - No issues found with network - {0}", 
                        adapter.Name));               
                }
                else
                {
                    valid = false;
                    logger.LogError(componentName, 
                        string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Network Validation - One or more issues found with network - {0}", 
                        adapter.Name));
                }
            }

            return new ValidationResult(valid, messages);
        }

        /// <summary>
        /// Checks run in a fixed order, DNS then gateways, and every address is pinged even after
        /// an earlier failure, so each problem gets its own message.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool ValidateNetworkConfiguration(IPInterfaceProperties config, List<string> messages)
        {
            bool allValid = true;

            // An exception while reading the properties or pinging is logged only; the method then
            // returns whatever allValid held at that moment and adds no message for it.
            try
            {
                // # DNS Servers
                if (config.DnsAddresses.Count == 0)
                {
                    allValid = false;
                    string mesg = "No Dns servers configured";
                    messages.Add(mesg);
                    logger.LogError(componentName,
                        string.Format(CultureInfo.InvariantCulture, "TROUBLESHOOTING FAIL - Dns Server - {0}", mesg));
                }
                foreach (IPAddress ipAdd in config.DnsAddresses)
                {
                    if (!IsPingable(ipAdd))
                    {
                        allValid = false;
                        
                        string mesg = "Cannot ping Dns Server " + ipAdd.ToString();
                        messages.Add(mesg);
                        logger.LogError(componentName,
                            string.Format(CultureInfo.InvariantCulture, 
                            "TROUBLESHOOTING FAIL - Dns Server - {0}", mesg));
                    }
                }

                // # of Gateway servers
                if (config.GatewayAddresses.Count == 0)
                {
                    allValid = false;
                    string mesg = "No Gateway servers configured";
                    messages.Add(mesg);
                    logger.LogError(componentName,
                        string.Format(CultureInfo.InvariantCulture, 
                        "TROUBLESHOOTING FAIL - Gateway Server - {0}", mesg));
                }
                foreach (GatewayIPAddressInformation ipAdd in config.GatewayAddresses)
                {
                    if (!IsPingable(ipAdd.Address))
                    {
                        allValid = false;
                        string mesg = "Cannot ping Gateway Server " + ipAdd.Address.ToString();
                        messages.Add(mesg);
                        logger.LogError(componentName,
                            string.Format(CultureInfo.InvariantCulture, 
                            "TROUBLESHOOTING FAIL - Gateway Server - {0}", mesg));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(componentName, ex.Message, ex);
            }

            return allValid;
        }

        /// <summary>
        /// True only when the reply status is Success; a timeout, any other status or an exception
        /// from Ping all give false.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        static bool IsPingable(IPAddress address)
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
