using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Connector.Base;
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using X509Extensions = Org.BouncyCastle.Asn1.X509.X509Extensions;
using WorkType = IXVEVO.Fms.Common.Api.Proxy.WorkType;
using WorkResult = IXVEVO.Fms.Common.Api.Proxy.WorkResult;

namespace IXVEVO.Fms.Connector.Ext.Certificates
{
    public partial class CheckCertificateModule : IConnectorModule, IDisposable
    {
        private static readonly ITracer Tracer =
            InstrumentationFactory.CreateTracer("CheckCertificateModule", typeof(CheckCertificateModule));

        private readonly ICloudProxyData cloudProxyData;

        private readonly IConnectorStateQuery connectorState;

        private readonly IFmsJsonClient jsonClient;

        private readonly IMonitorHttpClient monitorClient;

        private readonly IWorkResultResponder responder; 
        
        private CancellationTokenSource cancellationTokenSource;

        private List<string> csrAlternativeNames;

        private bool subjectIdFound;

        public CheckCertificateModule(
            ICloudProxyData cloudProxyData,
            IConnectorStateQuery connectorState,
            IFmsJsonClient jsonClient,
            IMonitorHttpClient monitorClient,
            IWorkResultResponder responder)
        {
            this.cloudProxyData = cloudProxyData;
            this.connectorState = connectorState;
            this.jsonClient = jsonClient;
            this.monitorClient = monitorClient;
            this.responder = responder;
        }

        #region IConnectorModule Members

        public ConnectorModuleStatus Status { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Start the CheckCertificateModule monitoring.
        /// </summary>
        /// <returns>A Task in which the work is done.</returns>
        public Task StartAsync()
        {
            Status = ConnectorModuleStatus.Running;
            cancellationTokenSource = new CancellationTokenSource();
            // The continuation runs however the loop ends, including by exception or cancellation,
            // and always marks the module Stopped.
            return StartCheckingCertificate().ContinueWith(t =>
            {
                Status = ConnectorModuleStatus.Stopped;
                Tracer.InfoMsg("CheckCertificateModule Stopped.");
            });
        }

        public void Stop()
        {
            try
            {
                Status = ConnectorModuleStatus.Stopping;
                // Cancelling makes the pending delay or monitor post throw, which ends the loop.
                // If StartAsync was never called, the source is null and this does nothing.
                cancellationTokenSource?.Cancel();
            }
            catch (Exception ex)
            {
                // Exceptions are unexpected, since this service spawns Task threads.
                Tracer.WarningMsg("CheckCertificateModule experienced an error. We may not stop correctly.", ex);
            }
        }

        #endregion IConnectorModule Members

        /// <summary>
        /// Virtual so that the delay can be replaced. A cancelled token makes the delay task fault
        /// with a cancellation, which ends the loop.
        /// </summary>
        protected virtual Task CreateDelayTask(TimeSpan delay, CancellationToken token)
        {
            return Task.Delay(delay, token);
        }

        /// <summary>
        /// Expects "h:m:s", for example "0:5:30" gives 5 minutes 30 seconds. Any other shape falls
        /// back to 10 minutes. A non-numeric part throws, and a null string throws inside the loop,
        /// outside its try.
        /// </summary>
        private static TimeSpan ConvertTimeSpan(string monitorDelay)
        {
            // provided due to time constraints. this should probably be saved in cloudProxyData and sent during the handshake
            var spans = monitorDelay.Split(':');

            if (spans.Length == 3)
            {
                return
                    new TimeSpan(
                        Convert.ToInt32(spans[0], CultureInfo.InvariantCulture),
                        Convert.ToInt32(spans[1], CultureInfo.InvariantCulture),
                        Convert.ToInt32(spans[2], CultureInfo.InvariantCulture));
            }
            return new TimeSpan(0, 10, 0);
        }

        private static StringContent CreateStringContent(MonitorData data)
        {
            return new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Cuts a scope suffix such as "%12" from an IPv6 text address, so the result can be
        /// compared with SAN entries, which carry no suffix.
        /// </summary>
        private static string GetAddress(string address)
        {
            var addr = address;

            var index = address.IndexOf('%');
            if (index >= 0)
            {
                addr = address.Substring(0, index);
            }

            return addr;
        }

        /// <summary>
        /// Builds a fully qualified host name when a domain is set. For example, "pc1" in domain
        /// "corp.local" becomes "pc1.corp.local", and a name already ending in the domain is left
        /// as it is. Any failure falls back to the machine name.
        /// </summary>
        private static string GetHostName()
        {
            string hostname;

            try
            {
                hostname = Dns.GetHostName();
                var domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;

                if (string.IsNullOrEmpty(hostname))
                {
                    hostname = Environment.MachineName;
                }

                if (!string.IsNullOrEmpty(domain))
                {
                    domain = "." + domain;
                    if (!hostname.EndsWith(domain, StringComparison.OrdinalIgnoreCase))
                    {
                        hostname += domain;
                    }
                }
            }
            catch
            {
                hostname = Environment.MachineName;
            }

            return hostname;
        }

        /// <summary>
        /// Lists every non-loopback unicast address on all interfaces as text. A CSR may only name
        /// addresses found in this list.
        /// </summary>
        private static IList<string> GetSubjectAlternativeNames()
        {
            var hosts =
                NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(
                        nic => nic.GetIPProperties().UnicastAddresses,
                        (nic, unicastAddress) => new { nic, unicastAddress })
                    .Where(c => !IPAddress.IsLoopback(c.unicastAddress.Address))
                    .Select(c => GetAddress(c.unicastAddress.Address.ToString()))
                    .ToList();

            return hosts;
        }

        /// <summary>
        /// The subject values a CSR may contain. Each value in the CSR subject must equal one of
        /// these.
        /// </summary>
        private static IEnumerable<string> GetSubjectInfo()
        {
            var subject = new List<string>(
                new[] { GetHostName(), "US", "IXVEVO Inc.", "IXVEVO Jetadvantage Management Connector" });

            return subject;
        }

        private Task CreateDelayTask(TimeSpan delay)
        {
            return CreateDelayTask(delay, cancellationTokenSource.Token);
        }

        private void Dispose(bool isDisposing)
        {
            if (!isDisposing)
            {
                return;
            }

            if (cancellationTokenSource == null)
            {
                return;
            }

            cancellationTokenSource.Dispose();
            cancellationTokenSource = null;
        }

        /*
         * Called via Adjacent routines as we walk the objects of the PEM file
         * Each item will be one of the following objects:
         *  DerObjectIdentifier
         *  DerObjectSequence
         *  DerObjectSet
         *  DerOctectString
        */

        private void IterateSequence(IEnumerable sequence)
        {
            foreach (Asn1Object obj in sequence)
            {
                PemAttributeWalker(obj);
            }
        }

        private void IterateSet(IEnumerable set)
        {
            foreach (Asn1Object obj in set)
            {
                PemAttributeWalker(obj);
            }
        }

        /// <summary>
        ///     These responsibility of this routine is to recurse down through the CSR Attributes
        ///     and hash them up for later comparison. Based on the way the routines are written
        ///     it will serve dual purpose, both get the Subject Alt Name from the Subject Alt Name
        ///     Extension, if it exists and make a note that the Subject Alt Name Extension does
        ///     indeed exist in the CSR.
        /// </summary>
        /// <param name="item"></param>
        private void PemAttributeWalker(Asn1Object item)
        {
            if (item == null)
            {
                return;
            }

            // Step 1, Identify the Object Type by checking to see if it one of the four types that
            // could be in the CSR, and if so, call the appropriate routine to iterate subsequent objects
            // Otherwise, as we don't have a way to get cast the item into the data it really is, we return.
            //
            // If the DerObjectIdentifier is either that of the Subject Alt Name extension or of an
            // Extension Request attribute, set a flag that the Subject Alt Name extension is present,
            // croaking that there is no where else where you might be able to put it in the CSR.
            var identifier = item as DerObjectIdentifier;

            if (identifier != null)
            {
                if (identifier.Id == X509Extensions.SubjectAlternativeName.Id)
                {
                    subjectIdFound = true;
                }
                return;
            }

            var sequence = item as DerSequence;

            if (sequence != null)
            {
                IterateSequence(sequence);
                return;
            }

            var set = item as DerSet;

            if (set != null)
            {
                IterateSet(set);
                return;
            }

            // Step 2, We've isolated the Subject Alt Name extension, so we need to extract its payload and
            // pull it into our SAN hash so that we may later use it to match info with the system.
            // look at the neighbors
            var octetString = item as DerOctetString;

            if (octetString != null)
            {
                GetSubjectAlternativeNames(octetString);
            }
        }

        /// <summary>
        ///     Primary work loop that runs to periodically check the Monitor Service for certificate status sending approved CSR
        ///     Request to the Cloud.
        /// </summary>
        /// <returns></returns>
        private async Task StartCheckingCertificate()
        {
            while (Status != ConnectorModuleStatus.Stopped && Status != ConnectorModuleStatus.Stopping)
            {
                var delaySpan = ConvertTimeSpan(cloudProxyData.MonitorShortDelay);
                // When not registered, no check is made and the loop only waits.
                if (connectorState.IsRegistered)
                {
                    var item = new MonitorData
                               {
                                   CorrelationId = Guid.NewGuid().ToString().ToUpperInvariant(),
                               };

                    Tracer.DebugMsg("CheckCertificateModule: Posting CheckCertificate Check to Monitor Service");

                    // A failure in one check is logged and the loop continues. Failures in the
                    // delay itself are not caught.
                    try
                    {
                        var response =
                            await
                            monitorClient.Post(
                                new Uri($"http://127.0.0.1:{cloudProxyData.MonitorPort}/api/certificateCheck"),
                                CreateStringContent(item),
                                cancellationTokenSource.Token);

                        var status = response.StatusCode;

                        switch (status)
                        {
                            case HttpStatusCode.BadRequest:
                            {
                                Tracer.InfoMsg("CheckCertificateModule: Monitor service returned Bad Request ");
                                var content = await response.Content.ReadAsStringAsync();
                                var res = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("CSRJ01",
                                    "Certificate Check", "CheckFailed", content);
                                responder.PostResult(
                                    new WorkResult(
                                        WorkType.ServiceLogMessage,
                                        null,
                                        res));                                
                                break;
                            }
                            case HttpStatusCode.Created:
                            {
                                var content = await response.Content.ReadAsStringAsync();
                                // A null or malformed body makes csrData null or throws. Either
                                // case ends up in the catch below.
                                var csrData = JsonConvert.DeserializeObject<CsrData>(content);

                                // Only a CSR whose names and subject match this machine is
                                // forwarded for signing.
                                if (!VerifyCsr(csrData.Csr))
                                {
                                    Tracer.InfoMsg("CheckCertificateModule: Invalid CSR Data");
                                    break;
                                }

                                Tracer.InfoMsg("CheckCertificateModule: Posting CSR JAM");

                                // Send the CSR off to the Cloud for signing.
                                await jsonClient.PostAsync("/ProxyAPI/Csr", csrData);
                                break;
                            }
                            case HttpStatusCode.Conflict:
                            {
                                Tracer.InfoMsg("CheckCertificateModule: Monitor changing certificate state");
                                break;
                            }
                            case HttpStatusCode.InternalServerError:
                            {
                                Tracer.InfoMsg("CheckCertificateModule: Monitor service internal error");
                                var content = await response.Content.ReadAsStringAsync();
                                var res = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("CSRJ01",
                                    "Certificate Check", "CheckFailed", content);
                                responder.PostResult(
                                    new WorkResult(
                                        WorkType.ServiceLogMessage,
                                        null,
                                        res));                                
                                break;
                            }
                            case HttpStatusCode.OK:
                            {
                                Tracer.DebugMsg("CheckCertificateModule: Valid Certificate installed");
                                // A valid certificate only needs rechecking after the long delay.
                                delaySpan = ConvertTimeSpan(cloudProxyData.MonitorLongDelay);
                                break;
                            }
                            default:
                            {
                                Tracer.InfoMsg("CheckCertificateModule: Unknown Status");
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.InfoMsg("CheckCertificateModule: Exception while posting to Monitor or JAM: " + ex.Message);
                    }
                }
                await CreateDelayTask(delaySpan);
            }
            Status = ConnectorModuleStatus.Stopped;
        }

        ///<summary>
        /// Routine to start the CSR parsing and matching
        ///
        /// Read in the PEM encoded CSR into Bouncy Castle Libraries for processing
        /// Pull out a the X.509 attribute payload and hand this off to the Pem Walker
        /// to get any Subject Alt Name information.  Then match that with the Subject
        /// Alt Name extracted from the system. If both match, then we have a CSR that
        /// we can sign, otherwise the responsibility is to reject the CSR.
        ///</summary>
        private bool VerifyCsr(string data)
        {
            var verified = false;

            try
            {
                if (string.IsNullOrWhiteSpace(data))
                {
                    return false;
                }

                var bytes = Convert.FromBase64String(data);
                var req = new Pkcs10CertificationRequest(bytes);

                var csrInfo = req.GetCertificationRequestInfo();

                csrAlternativeNames = new List<string>();

                PemAttributeWalker(csrInfo.Attributes);

                // Each CSR SAN must be a local address, and each subject value must be in the
                // expected subject list. A CSR with no SANs passes the first check. The local
                // address and subject lists are rebuilt for every value being compared.
                verified =
                    csrAlternativeNames.All(ip => GetSubjectAlternativeNames().Contains(ip))
                    &&
                    csrInfo.Subject.GetValueList()
                        .Cast<object>().All(subjectData => GetSubjectInfo().Contains(subjectData));
            }
            catch (Exception ex)
            {
                Tracer.WarningMsg("CheckCertificateModule.VerifyCsr: Caught exception", ex);
            }

            return verified;
        }
    }
}
