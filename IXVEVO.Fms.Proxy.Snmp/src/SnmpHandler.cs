/*
 * Serves HTTP requests whose path ends in /API/Snmp/<host> by sending the POST body as a raw SNMP
 * request to that host and returning the device's reply bytes. CanHandle checks the path shape.
 * Handle checks it again, applies optional retry and timeout overrides read by Utility to the
 * client from the factory, and maps each failure either to an HTTP status code or to an
 * XML-serialized CommErrorResponse body. Each request that reaches the end of Handle is timed and
 * reported to the performance counters.
 */
namespace IXVEVO.Fms.Proxy.Snmp
{
    #region

    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;

    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Http;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.CommunicationLibrary;
    using IXVEVO.Fms.Proxy.Common;
    using IXVEVO.Fms.Proxy.CloudProxyServiceHttpListener;

    #endregion

    public sealed class SnmpHandler : IHandler
    {
        /// <summary>
        /// Internal rather than private, so other code in this assembly can read or replace these
        /// after construction.
        /// </summary>
        internal ICloudProxyAuditLogger log;
        internal ISnmpClientFactory snmpClientFactory;

        /// <summary>
        /// Static, so one tracer is shared by every SnmpHandler instance.
        /// </summary>
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(SnmpHandler));
        private IConnectorPerformanceCounterContainer performanceCounters;

        /// <summary>
        /// Each dependency goes through Guard.ArgumentNotNull before it is stored.
        /// </summary>
        public SnmpHandler(ICloudProxyAuditLogger log, IConnectorPerformanceCounterContainer performanceCounters, ISnmpClientFactory snmpClientFactory)
        {
            Guard.ArgumentNotNull(log, "log");
            this.log = log;
            Guard.ArgumentNotNull(performanceCounters, "performanceCounters");
            this.performanceCounters = performanceCounters;
            Guard.ArgumentNotNull(snmpClientFactory, "snmpClientFactory");
            this.snmpClientFactory = snmpClientFactory;
            tracer.DebugMsg("Ctor");
        }

        /// <summary>
        /// Accepts only a path whose last segment is non-empty and whose text before the last '/'
        /// ends with /API/Snmp, ignoring case.
        /// </summary>
        public bool CanHandle(IHttpListenerRequestWrapper httpRequest)
        {
            if (httpRequest == null || httpRequest.Url == null || httpRequest.Url.PathAndQuery == null)
            {
                return false;
            }

            string path = httpRequest.Url.PathAndQuery.Trim();
            // A trailing slash means there is no destination segment, as in "/API/Snmp/", so the
            // request is refused.
            if (path.LastIndexOf('/') == path.Length - 1)
            {
                return false;
            }

            if (path.Remove(path.LastIndexOf('/')).EndsWith("/API/Snmp", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The result starts as 500 InternalServerError. Each outcome below either changes
        /// StatusCode or sets errorResponse, which becomes the XML body at the end. The attribute
        /// suppresses the analyzer warning for the general catch at the bottom.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to return error responses when possible")]
        public HttpHandlerResult Handle(IHttpListenerRequestWrapper httpRequest)
        {
            tracer.InfoMsg("Inside SnmpHandler Handle()");
            // Created before validation and outside the try, so an exception from the factory
            // leaves Handle uncaught.
            ISnmp snmp = snmpClientFactory.Create();
            // The timer covers invalid requests as well, and its ticks are reported just before
            // returning.
            Stopwatch timer = Stopwatch.StartNew();
            CommErrorResponse errorResponse = null;
            FmsCommSource fmsCommSource = FmsCommSource.HttpProtocolTransport;
            HttpHandlerResult result = new HttpHandlerResult { StatusCode = HttpStatusCode.InternalServerError };

            // CanHandle runs again here, so Handle does not depend on the caller having checked
            // it. Invalid input keeps the 500 status and gets an InvalidSnmpRequest body.
            if (httpRequest == null || httpRequest.InputStream == null || !this.CanHandle(httpRequest))
            {
                string errorMsg = "Invalid request or CanHandle() == false.";
                log.LogError("SnmpHandler.Handle", errorMsg);
                errorResponse = new CommErrorResponse { Error = FmsCommError.InvalidSnmpRequest, Source = fmsCommSource, Details = errorMsg };
            }
            else
            {
                try
                {
                    // The comparison is exact and case-sensitive, so a method of "post" falls into
                    // the else branch.
                    if (httpRequest.HttpMethod == "POST")
                    {
                        string destination = Utility.GetDestination(httpRequest);

                        // An empty destination sends nothing and sets neither status nor
                        // errorResponse, so the reply is the default 500 with no body.
                        if (!string.IsNullOrEmpty(destination))
                        {
                            int numberOfRetries = Utility.GetNumberOfRetries(httpRequest);
                            // Utility returns 0 when the header is missing or unusable, and in
                            // that case the client's own Retries value is kept.
                            if (numberOfRetries > 0)
                            {
                                snmp.Retries = numberOfRetries;
                            }

                            int numberOfTimeout = Utility.GetNumberOfTimeout(httpRequest);
                            // The same rule applies to the timeout: 0 keeps the client's own
                            // Timeout.
                            if (numberOfTimeout > 0)
                            {
                                snmp.Timeout = numberOfTimeout;
                            }

                            byte[] responseBytes = snmp.Request(destination, httpRequest.ContentBytes());
                            // Status becomes 200 as soon as Request returns. A null reply leaves
                            // ResponseBytes unset, giving a 200 with no body.
                            result.StatusCode = HttpStatusCode.OK;
                            if (responseBytes != null)
                            {
                                result.ResponseBytes = responseBytes;
                            }
                        }
                    }
                    else
                    {
                        string errorMessage = "SnmpHandler.Handle() HttpMethod != POST.";
                        log.LogError("SnmpHandler.Handle", errorMessage);
                        errorResponse = new CommErrorResponse { Error = FmsCommError.InvalidSnmpRequest, Source = fmsCommSource, Details = errorMessage };
                    }
                }
                catch (ArgumentNullException ane)
                {
                    // This catch must come before the one for ArgumentException, its base type, or
                    // the compiler rejects the later catch. Both map to InvalidSnmpRequest with
                    // status left at 500.
                    tracer.ErrorMsg("SnmpHandler.Handle() ArgumentNullException.", ane);
                    errorResponse = new CommErrorResponse { Error = FmsCommError.InvalidSnmpRequest, Source = fmsCommSource, Details = "ArgumentNullException" };
                }
                catch (ArgumentException ae)
                {
                    tracer.ErrorMsg("SnmpHandler.Handle() ArgumentException.", ae);
                    errorResponse = new CommErrorResponse { Error = FmsCommError.InvalidSnmpRequest, Source = fmsCommSource, Details = "ArgumentException" };
                }
                catch (SnmpCredentialException ace)
                {
                    // When attempting to authenticate with configured credentials, Content Engine will
                    // catch this new exception to throw a more specific ResponseCodeException with
                    // AUTHENTICATION_FAILED error. So, return Forbidden response code which will bring
                    // out FmsResponseCredentialException, which is then caught by Content Engine.
                    tracer.ErrorMsg("SnmpHandler.Handle() SnmpCredentialException.", ace);
                    // No errorResponse is set here, so the 403 goes out without an XML body.
                    result.StatusCode = HttpStatusCode.Forbidden;
                }
                catch (SocketException se)
                {
                    tracer.ErrorMsg("SnmpHandler.Handle() SocketException", se);
                    // The socket error code is logged as a separate line.
                    tracer.ErrorMsg("SnmpHandler.Handle() SocketErrorCode=" + se.SocketErrorCode);

                    // Some networking exceptions/errors can indicate host's unavailability rather than a
                    // connection issue specific to the specified host.
                    // @see http://msdn.microsoft.com/en-us/library/system.net.sockets.socketerror.aspx
                    if (se.SocketErrorCode == SocketError.TimedOut ||                               // Connection attempt timed out without establishing a connection
                        se.SocketErrorCode == SocketError.NetworkUnreachable)                       // Network cannot be reached
                    {
                        // This is the only socket branch that changes the status. The 404 goes out
                        // with no body, while the other branches keep 500 and attach an error
                        // body.
                        result.StatusCode = HttpStatusCode.NotFound;                                // It seems device is not reachable from MP server, so no need to even attempt again
                    }
                    else if (se.SocketErrorCode == SocketError.NoData ||                            // Host successfully resolved, but the network address is missing
                        se.SocketErrorCode == SocketError.HostNotFound)                             // Valid addres was not found on MP server
                    {
                        // NoData and HostNotFound map to ApplicationLayerError and every other
                        // socket code maps to DestinationNotFound, both carrying the exception
                        // message.
                        errorResponse = new CommErrorResponse { Error = FmsCommError.ApplicationLayerError, Source = fmsCommSource, Details = se.Message };
                    }
                    else
                    {
                        errorResponse = new CommErrorResponse { Error = FmsCommError.DestinationNotFound, Source = fmsCommSource, Details = se.Message };
                    }
                }
                catch (Exception e)
                {
                    tracer.ErrorMsg("SnmpHandler.Handle() Exception", e);
                    // Any other exception keeps 500 and returns its message and stack trace,
                    // joined by a comma, as Details.
                    errorResponse = new CommErrorResponse { Error = FmsCommError.DestinationNotFound, Source = fmsCommSource, Details = e.Message + "," + e.StackTrace };
                }
            }

            // The status is logged before any error body is attached.
            tracer.InfoMsg("SnmpHandler.Handle() returning status code: " + result.StatusCode);

            if (errorResponse != null)
            {
                // One serialization point serves every error path, and the body is set only when
                // some branch created an errorResponse.
                result.ResponseBody = errorResponse.XmlSerialize();
            }

            timer.Stop();
            // ElapsedTicks are Stopwatch ticks, whose length depends on Stopwatch.Frequency, not
            // TimeSpan ticks.
            performanceCounters.MarkDeviceSnmpRequestFinished(timer.ElapsedTicks);

            return result;
        }
    }
}
