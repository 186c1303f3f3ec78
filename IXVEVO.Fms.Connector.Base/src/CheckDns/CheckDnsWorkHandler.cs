/*
 * Checks whether this machine's own name resolves in DNS to any of the addresses of a fixed
 * management host name. HandleAsync resolves the fixed name first; if that fails the result is
 * TimedOut. Otherwise it builds the local fully qualified name with GetFqdn and resolves it; a
 * failure there gives Mismatch, and at least one shared address gives Ok. Both lookups go through
 * the injected IDomainNameResolution, wrapped by RetrieveIpAddressesAsync, which turns socket
 * errors into null. The response is then posted back with the request's correlation data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base.CheckDns
{
    // *RequestHandler ****************************************************
    public class CheckDnsWorkHandler : WorkHandler<CheckDnsRequest, CheckDnsResponse>
    {
        /// <summary>
        /// Performs both host-name lookups; set once in the constructor after a null check.
        /// </summary>
        private readonly IDomainNameResolution domainNameResolution;

        public CheckDnsWorkHandler(IWorkResultResponder responder, IDomainNameResolution domainNameResolution):base(responder)
        {
            Guard.ArgumentNotNull(domainNameResolution, "domainNameResolution");
            this.domainNameResolution = domainNameResolution;
        }
        public override WorkType WorkType
        {
            get { return WorkType.CheckDns; }
        }
        // ---------------------------------------------------------
        protected override async Task HandleAsync(IDictionary<string, string> correlationData, CheckDnsRequest request, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(request, "request");
            CheckDnsResponse response = new CheckDnsResponse();
            Tracer.DebugMsg("CheckDnsWorkHandler. Retrieved IP from well known DNS");
            // When this returns null the local name is never looked up.
            var dnsIps = await this.RetrieveIpAddressesAsync("hp-print-mgmt");
            if (dnsIps == null)
            {
                response.DnsResultType = DnsResultType.TimedOut;
            }
            else
            {
                // The local host name with the machine's domain added, e.g. host box and domain
                // corp.example give box.corp.example.
                var fqdn = GetFqdn();
                var jamcIps = await this.RetrieveIpAddressesAsync(fqdn);
                Tracer.DebugMsg("CheckDnsWorkHandler. Retrieved IP from JAMC");
                if (jamcIps == null)
                {
                    response.DnsResultType = DnsResultType.Mismatch;
                }
                else
                {
                    if (dnsIps.Intersect(jamcIps).Any())
                    {
                        response.DnsResultType = DnsResultType.Ok;
                    }
                    else
                    {
                        response.DnsResultType = DnsResultType.Mismatch;
                    }
                }
            }

            // The correlation id only feeds the log line below; an absent key logs an empty id.
            var correlationId= String.Empty;
            if (correlationData.ContainsKey("CorrelationId"))
            {
                correlationId = correlationData["CorrelationId"];
            }

            // State reports Success for every DNS outcome; the verdict of the check is carried
            // only in DnsResultType.
            response.State = new State {Result = "Success", Reason = "Success"};
            Tracer.InfoMsg("CheckDnsWorkHandler. Post Result {0} for cid={1}", response.DnsResultType, correlationId);
            PostResult(correlationData, response);
        }

        /// <summary>
        /// Returns null only for a SocketException, after logging either that the host was unknown
        /// (NoData or HostNotFound) or the socket error's message; any other exception leaves
        /// HandleAsync unhandled.
        /// </summary>
        private async Task<IPAddress[]> RetrieveIpAddressesAsync(string hostName)
        {
            try
            {
                return await this.domainNameResolution.RetrieveIPAddressesAsync(hostName);
            }
            catch (SocketException exception)
            {
                if ((exception.SocketErrorCode == SocketError.NoData)
                    || (exception.SocketErrorCode == SocketError.HostNotFound))
                {
                    Tracer.InfoMsg("CheckDnsWorkHandler.RetrieveIpAddressesAsync host={0} was not found in DNS. ",
                        hostName);
                }
                else
                {
                    Tracer.InfoMsg("CheckDnsWorkHandler.RetrieveIpAddressesAsync SocketException message={0}, host={1} ",
                        exception.Message, hostName);
                }
                return null;
            }
        }
        /// <summary>
        /// The dotted domain suffix is added only when the host name does not already end with it,
        /// compared case-insensitively, so BOX.CORP.EXAMPLE stays as it is. A socket or
        /// network-information failure yields an empty string.
        /// </summary>
        private static string GetFqdn()
        {
            string hostName;
            try
            {
                var domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                hostName = Dns.GetHostName();
                domainName = "." + domainName;
                if (!hostName.EndsWith(domainName, StringComparison.OrdinalIgnoreCase))
                {
                    hostName = hostName + domainName;
                }
            }
            catch (SocketException)
            {
                hostName = string.Empty;
            }
            catch (NetworkInformationException)
            {
                hostName = string.Empty;
            }

            return hostName;
        }

        /// <summary>
        /// Static, so all instances of the handler log through one tracer.
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(CheckDnsWorkHandler));
    }
}
