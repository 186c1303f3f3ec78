#define CODE_ANALYSIS

namespace IXVEVO.Fms.Proxy
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Text;
    using System.Threading;
    using System.Xml.Serialization;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Http;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Common.Xmpplib;
    using IXVEVO.Fms.Proxy.Common;
    using IXVEVO.Fms.Proxy.CloudProxyServiceHttpListener;
    using IXVEVO.Fms.Proxy.ServerComm;

    /// <summary>
    /// This is the primary entry object for the Fms Cloud Connector component.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Cloud Proxy is the main object and depends on all of these other objects to run")]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class CloudProxy : ICloudProxy, IDisposable, ICloudConnector
    {
        /// <summary>
        /// This location is used only when FmsLocation is empty at the start of a pass.
        /// </summary>
        private const string defaultFmsLocation = "https://www.cloudservice.example";
        private const string cloudProxyBaseVersion = "1.3.";
        private const string compName = "IXVEVO.Fms.Proxy.CloudProxy";
        private const StoreName s_StoreName = StoreName.CertificateAuthority;
        private const StoreLocation s_StoreLocation = StoreLocation.CurrentUser;

        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(CloudProxy));
        private static readonly ITracer perfTracer = InstrumentationFactory.CreateTracer("Perf.JACC", typeof(CloudProxy));
        //// unique identifier for each request processed by the device HTTP pipeline
        private static int xmppRequestId = 0;

        private ICloudProxyData proxyData;
        private IServerRestComm serverRestComm;
        private ICloudProxyAuditLogger log;
        private ICommunicationAuditLogger commLog;
        private IHttpListener httpListener;
        private ICloudProxyInfo proxyInfo;
        private IValidator connectorValidator;
        private IServerCertificateValidator certificateValidator;
        private ISetupCertificateValidation setupCertificateValidation;
        private IConnectorDiagnostics connectorDiagnostics;
        private IConnectorPerformanceCounterContainer performanceCounters;
        private IXmppCertificateValidationWrapper xmppCertificateValidationWrapper;
        private IEnumerable<IHandler> handlers;

        private readonly List<ICloudConnectorCallback> cloudConnectorSubscribers = new List<ICloudConnectorCallback>();

        private Thread runningProcess;
        /// <summary>
        /// This is the upper bound on how long Stop waits for the background thread to report that
        /// it has exited.
        /// </summary>
        private TimeSpan runWait = TimeSpan.FromSeconds(60);

        internal bool stopping;
        private AutoResetEvent wakeBGThread;
        private AutoResetEvent waitForBGThreadStop;
        private ConnectorStatus status;
        private RMApplianceInfo rmaInfo;
        private string cloudProxyBuildVersion;
        /// <summary>
        /// This is sent as the XMPP resource at login.
        /// </summary>
        private string resourceId = "jacc";
        private string cloudProxyVersion = "major.minor.build";
        private IXmppSession xmppSession;
        internal BackOff backOffAlgorithm;
        private object syncRoot = new object();
        internal ServiceHost cloudConnectorHost;
        /// <summary>
        /// This starts at construction time, so ping checks measure from then until a login or
        /// message updates it.
        /// </summary>
        private DateTime lastXmppContact = DateTime.Now;

        private bool disposed;

        /// <summary>
        /// Gets or sets JabberId's ResourceId which is used to determine the type of IXVEVO appliance
        /// that is connecting to JACC proxy via Hercules
        /// </summary>
        public string ResourceId
        {
            get { return resourceId; }
            set { resourceId = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the Cloud Proxy is Running.
        /// </summary>
        public bool IsRunning
        {
            // This is true from Start until the background thread's finally clears runningProcess,
            // not merely until Stop returns.
            get { return !(this.runningProcess == null); }
        }

        /// <summary>
        /// Gets a value indicating whether to validate certificates.
        /// </summary>
        /// <value><c>true</c> if validate certificates; otherwise, <c>false</c>.</value>
        public bool ValidateCertificates
        {
            get
            {
                // Validation is on by default when there is no proxy data.
                return this.proxyData == null ? true : this.proxyData.ValidateCertificates;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to check certificate revocations.
        /// </summary>
        /// <value><c>true</c> if check certificate revocations; otherwise, <c>false</c>.</value>
        public bool CheckCertificateRevocations
        {
            get
            {
                // Revocation checking is on by default when there is no proxy data.
                return this.proxyData == null ? true : this.proxyData.CheckCertificateRevocations;
            }
        }

        /// <summary>
        /// Validates the certificate.
        /// </summary>
        /// <param name="certificate">X509Certificate that needs to be validated.</param>
        /// <param name="sslPolicyErrors">Additional SSL policy errors detected by lower layers of the funtionstion calls.</param>
        /// <returns>Boolean indicating whether or not the certificate is valid.</returns>
        private bool ValidateCertificate(X509Certificate certificate, SslPolicyErrors sslPolicyErrors)
        {
            //// attempt to validate the server certificate using Windows Revocation list and Local Certificate store
            string issuerName = certificate != null ? certificate.ToString() : "(null)";
            this.log.LogInfo(compName, "Validating Certificate: " + issuerName);
            // Any policy error fails validation outright. Each flag present is logged separately,
            // and the revocation check is skipped.
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
                {
                    this.log.LogError(compName, "TROUBLESHOOTING FAIL - Certificates - RemoteCertificateNotAvailable");
                }

                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
                {
                    this.log.LogError(compName, "TROUBLESHOOTING FAIL - Certificates - RemoteCertificateNameMismatch");
                }

                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
                {
                    this.log.LogError(compName, "TROUBLESHOOTING FAIL - Certificates - RemoteCertificateChainErrors");
                }

                this.Status = ConnectorStatus.InvalidCertificate;
                this.log.LogError(compName, "TROUBLESHOOTING FAIL - Certificates - Invalid Certificate: " + sslPolicyErrors);
                return false;
            }

            if (this.CheckCertificateRevocations)
            {
                this.log.LogInfo(compName, "Validating Certificate revocation list");
                // A null certificate fails only when revocation checking is on. With it off and no
                // policy errors, validation passes.
                if (certificate != null)
                {
                    ValidationResult result = this.certificateValidator.HasCertificateBeenRevoked(certificate, this.proxyInfo.WebProxy);
                    if (result.Result == false)
                    {
                        // Status takes whatever the revocation validator reports, not a fixed
                        // InvalidCertificate.
                        this.Status = this.certificateValidator.Status;
                        this.log.LogError(compName, "TROUBLESHOOTING FAIL - Certificates - Certificate failed CRL validation");
                        return false;
                    }
                }
                else
                {
                    this.Status = ConnectorStatus.InvalidCertificate;
                    this.log.LogError(compName, "TROUBLESHOOTING FAIL - Certificates - Invalid Certificate.  Certificate is NULL");
                    return false;
                }
            }
            else
            {
                this.log.LogInfo(compName, "Not validating Certificate revocation list");
            }

            this.log.LogInfo(compName, "TROUBLESHOOTING PASS - Certificates - Valid Certificate");
            return true;
        }

        /// <summary>
        /// Callback for certificate validation if the certificate is invalid. We need to set Cert Status that is true only in the case of the Cert
        /// </summary>
        /// <param name="sender">The object sending the callback.</param>
        /// <param name="certificate">Cert Passed in by the sender.</param>
        /// <param name="chain">Any further cert chain objects that the sender included.</param>
        /// <param name="sslPolicyErrors">Policy Errors passed in to the callback by the system.</param>
        /// <returns>True if the Revocation List is to be validated. False if not.</returns>
        internal bool CloudProxyServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Only an HttpWebRequest whose host equals the FmsLocation host goes through
            // ValidateCertificate. Other senders, other hosts and an empty FmsLocation return
            // true. The host comparison is case-sensitive string equality, and with validation off
            // every certificate is accepted.
            if (this.ValidateCertificates)
            {
                HttpWebRequest request = sender as HttpWebRequest;
                if (this.proxyData != null && !string.IsNullOrEmpty(this.proxyData.FmsLocation))
                {
                    Uri url = new Uri(this.proxyData.FmsLocation);
                    if (request != null && request.RequestUri.Host == url.Host)
                    {
                        return this.ValidateCertificate(certificate, sslPolicyErrors);
                    }
                }
            }
            else
            {
                this.log.LogInfo(compName, "CertificateValidation is disabled.  Not Validating Certificate");
            }

            return true;
        }

        /// <summary>
        /// Validates the XMPP FMS server certficate.
        /// </summary>
        /// <param name="certificate">Certificate that needs to be validated.</param>
        /// <param name="chain">Certificate chain.</param>
        /// <param name="sslPolicyErrors">SSL policy errors.</param>
        /// <returns>Indicates whether the certificate is valid.</returns>
        internal bool ValidateXmppServerCertficate(X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (this.ValidateCertificates)
            {
                ConnectorStatus currentStatus;
                // This uses the host name of the session current when the callback fires. Status
                // is overwritten with the wrapper's result on success as well as on failure.
                bool result = this.xmppCertificateValidationWrapper.ValidateXmppServerCertificateWrapper(certificate, chain, sslPolicyErrors, this.xmppSession.HostName, this.CheckCertificateRevocations, out currentStatus);
                this.Status = currentStatus;
                return result;
            }
            else
            {
                this.log.LogInfo(compName, "CertificateValidation is disabled.  Not Validating Certificate");
                return true;
            }
        }

        /// <summary>
        /// Connector Reconnect Handler
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Unhandled exceptions will Crash the service.")]
        internal void ReconnectHandler()
        {
            tracer.DebugMsg("XmppServer disconnected.  resetting backoff and signaling reconnect.");
            // This runs as a callback from the XMPP session. Exceptions are logged rather than
            // rethrown, so they never reach that session. The session is replaced before the loop
            // is woken, so the next pass logs in on a fresh session.
            try
            {
                this.Status = ConnectorStatus.XmppReconnecting;
                this.ResetXmppSession();
                this.wakeBGThread.Set();
            }
            catch (Exception e)
            {
                log.LogError(compName, "ERROR: Caught Exception in ReconnectHandler", e);
            }
        }

        /// <summary>
        /// Trace XMPP Handler
        /// </summary>
        /// <param name="data">XMPP debug data.</param>
        private void TraceXmppHandler(string data)
        {
            tracer.DebugMsg(data);
        }

        /// <summary>
        /// Send XML event handler
        /// </summary>
        /// <param name="sender">Sending object.</param>
        /// <param name="args">Event arguments.</param>
        private void OnSendXmlEvent(object sender, GenericEventArgs<string> args)
        {
            this.commLog.LogXmppCommunication(compName, args.Value);
        }

        /// <summary>
        /// Sleeps the for the described amount of time. However, will break if a message is signaled to the 
        /// background thread. That way objects that calling this method can still signal the background thread and cause
        /// it to reset.
        /// </summary>
        /// <param name="totalSleepTime">Amout of time to sleep.</param>
        /// <returns>True if the sleep was sufficient time. False if the background thread received a signal early.</returns>
        internal bool LightSleep(TimeSpan totalSleepTime)
        {
            tracer.DebugMsg("Sleeping for: " + totalSleepTime.ToString());

            // An AutoResetEvent releases one waiter and resets, so several Sets before this wait
            // collapse into one early wake. The result is false when signalled and true when the
            // full time passed.
            if (this.wakeBGThread.WaitOne(totalSleepTime, true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set Xmpp Server Certificate Validation Handler
        /// </summary>
        /// <param name="currentXmppSession">Session context for the handler.</param>
        private void SetCertificateValidation(IXmppSession currentXmppSession)
        {
            currentXmppSession.AddCertificateHandler(ValidateXmppServerCertficate);
        }

        /// <summary>
        /// Proceess Proxy Data Change
        /// </summary>
        /// <param name="sender">Sending object.</param>
        /// <param name="e">Event arguments.</param>
        private void OnProxyInfoChange(object sender, EventArgs e)
        {
            // This also covers the session being cleared by Dispose. Both conditions below may
            // hold and set the event twice; the thread still wakes only once.
            if (this.xmppSession == null || this.proxyData == null)
            {
                return;
            }

            // Allow a quick reregistration to happen if our cloud proxy was removed, but our xmpp communication is still fine.
            if (this.xmppSession.StreamActive && !this.proxyData.IsRegistered)
            {
                this.wakeBGThread.Set();
            }

            // Allow a quick communication speed improvment if the registration Key has changed.
            if (this.proxyData.IsRegistered == false && !string.IsNullOrEmpty(this.proxyData.RegistrationKey))
            {
                this.wakeBGThread.Set();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudProxy"/> class.
        /// </summary>
        /// <param name="cloudProxyData">Cloud Proxy Data.</param>
        /// <param name="xmppSession">Xmpp Session.</param>
        /// <param name="serverRest">Server Rest.</param>
        /// <param name="log">Cloud Proxy Logging Provider.</param>
        /// <param name="httpListener">httpListener.</param>
        /// <param name="proxyInfo">proxyInfo.</param>
        /// <param name="connectorValidator">connectorValidator.</param>
        /// <param name="certificateValidator">X509 certificate validator.</param>
        /// <param name="performanceCounters">Performance counter objects and methods.</param>
        /// <param name="setupCertificateValidation">Setup certificate validation object and methods.</param>
        /// <param name="commLog">Communication capture objects and methods.</param>
        /// <param name="connectorDiagnostics">The connector diagnostics.</param>
        /// <param name="xmppCertificateValidationWrapper">Xmpp certificate validation wrapper.</param>
        /// <param name="handlers">The handlers to be used to process the requests received by the device HTTPS listener.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "To stop JACC from crashing, we catch any unexpected exceptions when retrieving the build version")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        public CloudProxy(
            ICloudProxyData cloudProxyData,
            IXmppSession xmppSession,
            IServerRestComm serverRest,
            ICloudProxyAuditLogger log,
            IHttpListener httpListener,
            ICloudProxyInfo proxyInfo,
            IValidator connectorValidator,
            IServerCertificateValidator certificateValidator,
            IConnectorPerformanceCounterContainer performanceCounters,
            ISetupCertificateValidation setupCertificateValidation,            
            ICommunicationAuditLogger commLog,
            IConnectorDiagnostics connectorDiagnostics,
            IXmppCertificateValidationWrapper xmppCertificateValidationWrapper,
            IEnumerable<IHandler> handlers)
        {
            if (cloudProxyData == null)
            {
                throw new ArgumentNullException("cloudProxyData");
            }

            if (xmppSession == null)
            {
                throw new ArgumentNullException("xmppSession");
            }

            if (serverRest == null)
            {
                throw new ArgumentNullException("serverRest");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (httpListener == null)
            {
                throw new ArgumentNullException("httpListener");
            }

            if (proxyInfo == null)
            {
                throw new ArgumentNullException("proxyInfo");
            }

            if (connectorValidator == null)
            {
                throw new ArgumentNullException("connectorValidator");
            }

            if (certificateValidator == null)
            {
                throw new ArgumentNullException("certificateValidator");
            }

            if (performanceCounters == null)
            {
                throw new ArgumentNullException("performanceCounters");
            }

            if (setupCertificateValidation == null)
            {
                throw new ArgumentNullException("setupCertificateValidation");
            }

            if (commLog == null)
            {
                throw new ArgumentNullException("commLog");
            }

            if (connectorDiagnostics == null)
            {
                throw new ArgumentNullException("connectorDiagnostics");
            }

            if (xmppCertificateValidationWrapper == null)
            {
                throw new ArgumentNullException("xmppCertificateValidationWrapper");
            }

            if (handlers == null)
            {
                throw new ArgumentNullException("handlers");
            }

            // The number of simultaneous connections allowed by the Cloud Proxy
            ServicePointManager.DefaultConnectionLimit = 20;

            // The ServicePointManager settings in this constructor are process-wide. The
            // connection limit of 20, the TLS versions, the disabled revocation list and the
            // certificate callback apply to every HttpWebRequest in the process, not only to this
            // proxy's.
            this.xmppSession = xmppSession;
            this.proxyData = cloudProxyData;
            this.serverRestComm = serverRest;
            this.log = log;
            this.httpListener = httpListener;
            this.proxyInfo = proxyInfo;
            this.connectorValidator = connectorValidator;
            this.certificateValidator = certificateValidator;
            // Setting Status notifies subscribers. The subscriber list is a field initializer, so
            // it already exists at this point.
            this.Status = ConnectorStatus.Starting;
            this.backOffAlgorithm = new BackOff();
            this.rmaInfo = new RMApplianceInfo();
            this.performanceCounters = performanceCounters;
            this.setupCertificateValidation = setupCertificateValidation;
           
            this.commLog = commLog;
            this.connectorDiagnostics = connectorDiagnostics;
            this.xmppCertificateValidationWrapper = xmppCertificateValidationWrapper;
            this.handlers = handlers;
            

            // Get CloudProxy Version and Version File
            this.cloudProxyBuildVersion = "1";
            string versionTextPath = string.Empty;

            try
            {
                // The resource read is "<assembly name>.Version.txt". Only its first line counts,
                // and an empty first line keeps build version "1".
                versionTextPath = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".Version.txt";
                Guard.ArgumentNotNullOrEmpty(versionTextPath, "versionTextPath");
                Stream viStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(versionTextPath);
                if (viStream != null)
                {
                    using (StreamReader sr = new StreamReader(viStream))
                    {
                        string text = sr.ReadLine();
                        if (!string.IsNullOrEmpty(text))
                        {
                            this.cloudProxyBuildVersion = text;
                        }
                    }
                }
                else
                {
                    tracer.ErrorMsg("Stream from executing assembly returned null - Cannot read from:  " + versionTextPath);
                }
            }
            catch (ArgumentNullException argException)
            {
                tracer.DebugMsg("Current path used to find Version.txt: " + versionTextPath); //// if versionPath is empty, this should expose the OS root folder
                tracer.ErrorMsg("BuildVersion could not be found because Version.txt doesn't exist or was moved", argException);
            }
            catch (Exception ex)
            {
                tracer.ErrorMsg("Unexpected Exception: Default Cloud Proxy Build Version will be used ", ex);
            }
            finally
            {
                // This runs on every path, so the version is always "1.3." plus the build. For
                // example, it is "1.3.1" when the resource is missing and "1.3.4567" when its
                // first line is "4567".
                this.cloudProxyVersion = cloudProxyBaseVersion + this.cloudProxyBuildVersion;
            }

            // Setup the certificate callbacks in the XMPP library
            this.SetCertificateValidation(this.xmppSession);
            // This is registered only after log, proxyData, proxyInfo and certificateValidator are
            // assigned. The callback reads all of them and can fire on any request from then on.
            this.setupCertificateValidation.SetupServicePointManager(this.CloudProxyServerCertificateValidationCallback);

            // Disable system certificate validation because we are doing it already
            ServicePointManager.CheckCertificateRevocationList = false;

            // Revocation is checked only in ValidateCertificate, and only when
            // CheckCertificateRevocations is on. TLS 1.0, 1.1 and 1.2 are offered; SSL 3 is not.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            this.stopping = false;
            this.wakeBGThread = new AutoResetEvent(false);
            this.waitForBGThreadStop = new AutoResetEvent(false);
            // The events are created before subscribing to Changed, because OnProxyInfoChange sets
            // wakeBGThread and must not find it null.
            this.proxyInfo.Changed += new EventHandler(this.OnProxyInfoChange);

            tracer.DebugMsg("Ctor");
        }

        /// <summary>
        /// ICloudProxy.Start Implementation
        /// </summary>
        public void Start()
        {
            tracer.DebugMsg("CloudProxy.Start() entered.");
            // This is a double check: the unlocked test skips the lock in the common case, and the
            // locked test stops two callers from creating two threads.
            if (!this.IsRunning)
            {
                lock (this.syncRoot)
                {
                    if (!this.IsRunning)
                    {
                        this.log.LogInfo(compName, "CloudProxy Starting");
                        try
                        {
                            // A listener that is already listening is reused rather than
                            // restarted.
                            if (!this.httpListener.IsListening)
                            {
                                this.httpListener.Start();
                                tracer.DebugMsg("Http Listener Started");
                            }

                            this.stopping = false;
                            this.runningProcess = new Thread(new ParameterizedThreadStart(this.Run));
                            this.runningProcess.Name = "CloudProxy.Run";
                            this.runningProcess.Start();
                        }
                        catch (HttpListenerException httpException)
                        {
                            // Only error code 5 gets its own trace. Every listener failure still
                            // goes through CleanUpThread.
                            if (httpException.ErrorCode == 5)
                            {
                                tracer.DebugMsg("Http Listener failed to start.");
                            }

                            this.CleanUpThread();
                        }
                        catch (ObjectDisposedException)
                        {
                            tracer.DebugMsg("Http Listener failed to start.");
                            this.CleanUpThread();
                        }
                        catch (ThreadStateException)
                        {
                            this.httpListener.Stop();
                            this.CleanUpThread();
                        }
                        catch (OutOfMemoryException)
                        {
                            this.httpListener.Stop();
                            this.CleanUpThread();
                        }
                        catch (InvalidOperationException)
                        {
                            this.httpListener.Stop();
                            this.CleanUpThread();
                        }
                    }
                }
            }
        }

        private void CleanUpThread()
        {
            if (this.runningProcess != null)
            {
                this.runningProcess.Join();
            }

            this.stopping = true;
            this.wakeBGThread.Set();
        }

        /// <summary>
        /// ICloudProxy.Stop Implementation
        /// </summary>
        public void Stop()
        {
            if (this.IsRunning)
            {
                lock (this.syncRoot)
                {
                    if (this.IsRunning)
                    {
                        this.log.LogInfo(compName, "CloudProxy Stopping");
                        this.Status = ConnectorStatus.Stopping;
                        this.log.LogInfo(compName, "Sent status: ConnectorStatus.ServiceNotStarted");
                        // The listener stops before the thread is woken, so no new device requests
                        // arrive while the loop winds down.
                        this.httpListener.Stop();
                        this.stopping = true;
                        this.wakeBGThread.Set();
                        // The wait is bounded by runWait (60 s). On timeout Stop returns anyway,
                        // and IsRunning stays true until the thread itself exits.
                        if (!this.waitForBGThreadStop.WaitOne(this.runWait, false))
                        {
                            this.log.LogInfo(compName, "CloudProxy background thread failed to signal stop");
                        }

                        this.log.LogInfo(compName, "CloudProxy Stopped");
                    }
                }
            }
        }

        #region ICloudProxy Members

        /// <summary>
        /// Gets or sets the contact info.
        /// </summary>
        public ContactInfo ContactInfo
        {
            get 
            { 
                return this.proxyData.ContactInfo;
            }

            set
            {
                this.proxyData.ContactInfo = value;
            }
        }

        /// <summary>
        /// Gets the network information.
        /// </summary>
        public NetworkInformation NetworkInformation
        {
            get
            {
                return this.proxyData.NetworkInformation;
            }
        }

        /// <summary>
        /// Gets or sets the registration key.
        /// </summary>
        public string RegistrationKey
        {
            get { return this.proxyData.RegistrationKey; }
            set { this.proxyData.RegistrationKey = value; }
        }

        /// <summary>
        /// Gets or sets the fms location.
        /// </summary>
        public string FmsLocation
        {
            get { return this.proxyInfo.FmsLocation; }
            set { this.proxyInfo.FmsLocation = value; }
        }

        /// <summary>
        /// Gets the Fms version.
        /// </summary>
        public string FmsVersion
        {
            get { return this.proxyInfo.FmsVersion; }
        }

        /// <summary>
        /// Gets the proxy version.
        /// </summary>
        public string ProxyVersion
        {
            get { return this.proxyInfo.Version; }
        }

        /// <summary>
        /// Gets the proxy id.
        /// </summary>
        public Guid ProxyId
        {
            get { return this.proxyInfo.ProxyId; }
        }

        /// <summary>
        /// Updates the server.
        /// <param name="information">Cloud Proxy M&F Information.</param>
        /// </summary>
        private System.Net.HttpStatusCode UpdateServer(CloudProxyInformation information)
        {
            // The post is sent only in statuses that follow a completed registration. In any other
            // status NoContent is returned without contacting the server, and callers read that as
            // success.
            if (this.status == ConnectorStatus.Running ||
                this.status == ConnectorStatus.Registered ||
                this.status == ConnectorStatus.XmppReconnecting ||
                this.status == ConnectorStatus.XmppLoggingIn ||
                this.status == ConnectorStatus.XmppLoginFail)
            {
                return this.serverRestComm.CloudProxyInformationUpdate(information);
            }
            else
            {
                return System.Net.HttpStatusCode.NoContent;
            }
        }

        #endregion

        /// <summary>
        /// Background Run Thread
        /// </summary>
        /// <param name="threadParameter">Not Used.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void Run(object threadParameter)
        {
            // These defaults hold until an XmppConfig from the server sets other limits through
            // SetupBackoffAlgorithm.
            this.backOffAlgorithm.InitialBackOff = TimeSpan.FromMinutes(XmppConfigUtility.DefaultInitialXmppBackOffLimitMin);
            this.backOffAlgorithm.MaxBackOff = TimeSpan.FromMinutes(XmppConfigUtility.DefaultMaxXmppBackOffLimitMin);

            bool configItemsUploaded = false;
            try
            {
                // The WCF host is not opened under Mono.
                if (!CloudProxyEnvironment.RunningMono)
                {
                    this.SetupAppChannel();
                }

                // Ensure that we can hit our.cloud application.
                this.connectorValidator.ValidateNetwork();
                
                // fmsLocation starts empty, so the first pass validates the configured location.
                // Later passes validate again only when the location changes, ignoring case.
                string fmsLocation = string.Empty;
                // Stop raises stopping and signals wakeBGThread. The flag is read only here, so a
                // pass already under way runs to its end first.
                while (!this.stopping)
                {
                    try
                    {
                        //// Perform default configuration checking in case they are not set already.
                        this.CheckDefaultConfigItems();

                        //// Validate that things are working before moving forward.
                        if (!string.IsNullOrEmpty(this.proxyInfo.FmsLocation) && !fmsLocation.Equals(this.proxyInfo.FmsLocation, StringComparison.OrdinalIgnoreCase))
                        {
                            tracer.DebugMsg("Setting fmsLocation to proxyInfo.FmsLocation = " + this.proxyInfo.FmsLocation);
                            fmsLocation = this.proxyInfo.FmsLocation;
                            // fmsLocation is updated before validation, so a validation that
                            // throws is not repeated on later passes for the same location.
                            this.connectorValidator.ValidateFmsServer(fmsLocation);
                        }
                        else
                        {
                            tracer.DebugMsg("Did not set fmsLocation from proxyInfo.FmsLocation. Current fmsLocation = " + fmsLocation);
                        }
  
                        if (this.proxyData.IsRegistered)
                        {
                            if (this.Status == ConnectorStatus.Starting)
                            {
                                this.Status = ConnectorStatus.Registered;
                            }

                            if (this.proxyInfo.CloudProxyType.HasValue)
                            {
                                if (this.proxyInfo.CloudProxyType.Value == CloudProxyInformationCloudProxyType.Appliance)
                                {
                                    if (!string.IsNullOrEmpty(this.proxyData.CustomerPin))
                                    {
                                        // Only appliance-type proxies with a stored CustomerPin
                                        // are checked. A pin differing from rmaInfo unregisters
                                        // the proxy and drops its credentials and session within
                                        // this same pass.
                                        if (this.rmaInfo.CustomerPin != this.proxyData.CustomerPin)
                                        {
                                            this.serverRestComm.Unregister();
                                            this.Status = ConnectorStatus.Unregistered;
                                            //// Remove key and config to trigger reregistration
                                            this.proxyInfo.AuthorizationKey = null;
                                            this.proxyData.XmppConfig = null;

                                            //// Changing key means we need the xmpp session to log in with a new JID, so we must recreate it.
                                            this.ResetXmppSession();
                                            this.log.LogError(compName, "CustomerPin has changed");
                                            tracer.DebugMsg("Run() - ERROR:  CustomerPin has changed");
                                        }
                                    }
                                }
                            }
                        }

                        //// Conduct Registration with FMS.
                        if (!this.proxyData.IsRegistered)
                        {
                            tracer.DebugMsg("Run() - AuthenticationKey == null");
                            this.Status = ConnectorStatus.Unregistered;
                            configItemsUploaded = false;

                            // Without a registration key the proxy stays Unregistered, and each
                            // pass only backs off.
                            if (!string.IsNullOrEmpty(this.proxyData.RegistrationKey))
                            {
                                //// Register with the FMS to get the registration key.
                                CloudProxyIdentification cloudProxyIdentification = this.proxyData.CloudProxyIdentificationData;
                                this.Status = ConnectorStatus.Registering;

                                try
                                {
                                    tracer.DebugMsg("Run() - Attempting Registration");
                                    this.proxyData.CloudProxyConfigurationData = this.serverRestComm.Register(cloudProxyIdentification);
                                    if (this.proxyData.CloudProxyConfigurationData != null && this.proxyData.IsRegistered)
                                    {
                                        tracer.DebugMsg("Run() - Registration Succeeded");
                                        // Storing the pin read from rmaInfo lets the pin check
                                        // above pass on later passes until that pin changes.
                                        this.proxyData.CustomerPin = this.rmaInfo.CustomerPin;
                                        tracer.DebugMsg("Getting ContactInfo from Server.");
                                        ContactInfo serverContactInfo = this.serverRestComm.ContactInfo;
                                       
                                        // Merge rule: if the server has no contacts, the local
                                        // list is used. If the server's first contact has no phone
                                        // numbers, it takes those of the first local contact. For
                                        // example, server [A with none] and local [B with two
                                        // numbers] give [A with B's two numbers].
                                        if(serverContactInfo.Contact == null || serverContactInfo.Contact.Length == 0)
                                        {
                                            serverContactInfo.Contact = this.proxyData.ContactInfo.Contact;
                                        }

                                        if(serverContactInfo.Contact != null && serverContactInfo.Contact.Length > 0 &&
                                            this.proxyData.ContactInfo.Contact != null && proxyData.ContactInfo.Contact.Length > 0 &&
                                            serverContactInfo.Contact[0].PhoneNumbers == null)
                                        {
                                            serverContactInfo.Contact[0].PhoneNumbers = this.proxyData.ContactInfo.Contact[0].PhoneNumbers;
                                        }

                                        this.proxyData.ContactInfo = serverContactInfo;

                                        // Update status as registered only if xmpp session is no longer active. Registration is succeeded 
                                        // If already XmppSession is active, no need to update the status. Otherwise configItems will not be 
                                        // posted and registered with UpdateSettings (JACCC 7010) (This case should not be happen but temporarily
                                        // added for catching edge cases.)
                                        this.Status = this.xmppSession.StreamActive ? ConnectorStatus.Running : ConnectorStatus.Registered;
                                    }
                                    else
                                    {
                                        tracer.DebugMsg("Run() - Registration Failed");
                                        this.Status = ConnectorStatus.Unregistered;
                                    }
                                }
                                catch (WebException webException)
                                {
                                    tracer.DebugMsg("Run(): " + webException.Message);
                                    // Any other WebException status leaves the status at
                                    // Registering until the next pass sets Unregistered again.
                                    if (webException.Status == WebExceptionStatus.ProtocolError)
                                    {
                                        tracer.DebugMsg("Run() -  ProtocolError. Possible invalid proxy settings.");
                                        this.Status = ConnectorStatus.ProtocolError;
                                    }
                                }
                                catch (ArgumentException ex)
                                {
                                    tracer.DebugMsg("Run() - Registration Failed:" + ex.Message);
                                    this.Status = ConnectorStatus.RegistrationFailed;
                                    if (!CloudProxyEnvironment.RunningMono)
                                    {
                                        // Clearing the key stops the registration block from
                                        // retrying the rejected key on every pass. Under Mono the
                                        // key is kept and retried.
                                        this.proxyData.RegistrationKey = string.Empty;
                                    }
                                }
                            }
                        }

                        // XmppConfig is also null after a failed login or a pin change, so it is
                        // fetched again in those cases.
                        if (this.proxyData.IsRegistered && this.proxyData.XmppConfig == null)
                        {
                            tracer.DebugMsg("Run() - Missing XmppConfig, retrieving from server");
                            this.proxyData.XmppConfig = this.serverRestComm.XmppConfig;
                            // Back-off limits change only when a config is fetched here. Values it
                            // cannot parse keep the current limits.
                            SetupBackoffAlgorithm(proxyData.XmppConfig);                            
                        }

                        //// Verify that the cloud proxy is actually registered.
                        //// If we are not logged out and we are not registered, then log out because our configuration has been removed
                        if (this.xmppSession.StreamActive && !this.proxyData.IsRegistered)
                        {
                            this.log.LogInfo(compName, "Run() - We've been removed.  Disconnect from XMPP and creating a new session.");
                            this.ResetXmppSession();
                        }

                        //// Setup Cloud Connector and login.
                        if (!this.xmppSession.StreamActive && this.proxyData.IsRegistered && this.proxyData.XmppConfig != null)
                        {
                            string hostName = this.proxyData.XmppConfig.ServerHostname;
                            string jid = this.proxyData.XmppConfig.JabberIDs.XmppUserName;
                            // The XMPP password is the authentication key bytes in Base64; for
                            // example, bytes 01 02 03 become "AQID".
                            string password = Convert.ToBase64String(this.proxyData.CloudProxyConfigurationData.AuthenticationKey);
                            tracer.DebugMsg("Run() - Not Logged In, attempting to login as " + jid);

                            this.xmppSession.KeepAlive = GetXmppKeepAliveValue(proxyData.XmppConfig);

                            // .Value cannot throw here, because CheckDefaultConfigItems at the top
                            // of every pass fills in any missing XMPP setting first.
                            this.xmppSession.IbbBlockSize = this.proxyData.XmppIbbBlockSizeBytes.Value;
                            this.xmppSession.IbbTimeoutSec = this.proxyData.XmppIbbTimeoutSec.Value;

                            IWebProxy webProxy = this.proxyInfo.WebProxy;
                            if (webProxy != null)
                            {
                                this.xmppSession.WebProxy = webProxy;
                            }

                            // These handlers go onto the session object current at this point.
                            // ResetXmppSession builds a new session that receives only the
                            // certificate handler, so they are attached again at the next login.
                            this.xmppSession.AddReconnectHandler(this.ReconnectHandler);

                            if (this.proxyData.TraceXmpp)
                            {
                                this.xmppSession.AddDebugHandler(this.TraceXmppHandler);
                            }

                            if (this.proxyData.TraceOutgoingCommunications)
                            {
                                this.xmppSession.OnSendXml += new EventHandler<GenericEventArgs<string>>(this.OnSendXmlEvent);
                            }

                            //// Login to the FMS cloud via the Cloud Connector.
                            bool xmppSessionLogin = false;
                            // A status of Running is kept rather than dropped to XmppLoggingIn
                            // during this login attempt.
                            if (this.Status != ConnectorStatus.Running)
                            {
                                this.Status = ConnectorStatus.XmppLoggingIn;
                            }

                            try
                            {
                                // The endpoint string keeps a literal "{0}" between the host name
                                // and the BOSH path. It is passed unformatted, together with the
                                // TCP ports.
                                xmppSessionLogin = this.xmppSession.Login(hostName + "{0}" + this.proxyData.BoshUri.OriginalString.ToString(), this.proxyData.XmppConfig.TcpPorts, jid, password, this.ResourceId);
                            }
                            catch (XmppLibException xmppLibException)
                            {
                                tracer.ErrorMsg("Run() - Error in xmppSession.Login", xmppLibException);
                            }

                            if (xmppSessionLogin)
                            {
                                lock (this.syncRoot)
                                {
                                    this.lastXmppContact = DateTime.Now;
                                }

                                this.Status = ConnectorStatus.Running;
                                tracer.DebugMsg("Run() - successful Xmpp Login, connector online");
                                this.xmppSession.AddIbbHandler(this.XmppMessageHandler);
                            }
                            else
                            {
                                this.Status = ConnectorStatus.XmppLoginFail;
                                tracer.DebugMsg("Run() - failed Xmpp Login");
                                this.performanceCounters.IncrementNumberOfLogOnFailuresCount();

                                //// The configuration may be out of date, so retrieve it again from the server.
                                this.proxyData.XmppConfig = null;
                            }
                        }

                        //// Detect if we reconnected.
                        //// Register if we did so we can listen for messages.
                        if (this.xmppSession.StreamActive)
                        {
                            //// Register for PingServerTimeOut messages and take action
                            this.xmppSession.AddPingTimeoutHandler(this.ReconnectHandler);

                            //// Set when the next PingServer should be sent
                            bool success = false;
                            try
                            {
                                // Monitor.Enter with the ref flag lets the finally release the
                                // lock only when it was actually taken. The lock is held across
                                // PingServer, so XmppMessageHandler and ResetXmppSession wait for
                                // it before updating lastXmppContact.
                                Monitor.Enter(this.syncRoot, ref success);
                                TimeSpan timeSinceLastXmppMessage = DateTime.Now - this.lastXmppContact;
                                // For example, with a 60 second timeout and last contact 75
                                // seconds ago a ping is sent; at 45 seconds none is.
                                if (timeSinceLastXmppMessage.TotalSeconds > this.proxyData.XmppPingTimeoutSec.Value)
                                {
                                    tracer.DebugMsg("Run() - No recent contact, sending new PingServer.");
                                    this.xmppSession.PingServer(TimeSpan.FromSeconds(this.proxyData.XmppPingTimeoutSec.Value));
                                    this.performanceCounters.IncrementNumberOfPingsSentCount();
                                }
                                else
                                {
                                    tracer.DebugMsg("Run() - Recent contact, not sending a PingServer.");
                                }
                            }
                            finally
                            {
                                if (success)
                                {
                                    Monitor.Exit(this.syncRoot);
                                }
                            }
                        }

                        // configItemsUploaded is reset whenever the proxy is found unregistered,
                        // so information is posted again after each re-registration. UpdateServer
                        // returns NoContent without posting in statuses outside its list, and that
                        // also counts as uploaded.
                        if (!configItemsUploaded && this.proxyData.IsRegistered)
                        {
                            tracer.DebugMsg("Sending cloud proxyinformation to the FMS server on startup.");
                            System.Net.HttpStatusCode responseCode = this.UpdateServer(this.Configuration.CloudProxyInformation);
                            if (responseCode != HttpStatusCode.NoContent)
                            {
                                tracer.ErrorMsg("Run() - Posted update to FMS did not succeed on start of service. Return code: " + responseCode);
                                // A proxy demanding authentication is reported as ProtocolError,
                                // the same status a registration protocol error gives.
                                if (responseCode == HttpStatusCode.ProxyAuthenticationRequired)
                                {
                                    this.Status = ConnectorStatus.ProtocolError;
                                }
                            }
                            else
                            {
                                configItemsUploaded = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        tracer.DebugMsg(ex.StackTrace);
                        this.log.LogError(compName, "Caught Exception in Run method.", ex);
                    }
                    finally
                    {
                        tracer.DebugMsg("Run() - Backing Off");
                        // The back-off sleep runs after every pass, including failed ones.
                        // LightSleep lets a wakeBGThread signal cut the current sleep short.
                        this.backOffAlgorithm.Sleep(this.LightSleep);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures in SetupAppChannel or ValidateNetwork land here and end the thread
                // before the loop starts. Exceptions inside a pass are caught per pass and keep
                // the loop running.
                log.LogError(compName, "FATAL: Caught Exception in Run method. Exiting the loop.", e);
            }
            finally
            {
                // Clearing runningProcess makes IsRunning false however the loop ended, so Start
                // can create a new thread. Setting waitForBGThreadStop releases the bounded wait
                // in Stop.
                this.runningProcess = null;
                this.waitForBGThreadStop.Set();
            }
        }

        /// <summary>
        /// This runs at the start of every pass, which is what lets Run use .Value on the nullable
        /// XMPP settings. Each item is written only when it is missing or, for the version, when it
        /// differs.
        /// </summary>
        private void CheckDefaultConfigItems()
        {
            //// Verify that we are on the correct Cloud Proxy Version
            if (this.proxyInfo.Version != this.cloudProxyVersion)
            {
                this.proxyInfo.Version = this.cloudProxyVersion;
            }

            //// Check the Proxy Id and assign one if it was not found
            if (this.proxyInfo.ProxyId == Guid.Empty)
            {
                // A ProxyId is generated once and then kept, since later passes see it as
                // non-empty.
                this.proxyInfo.ProxyId = Guid.NewGuid();
            }

            if (string.IsNullOrEmpty(this.proxyInfo.FmsLocation))
            {
                this.proxyInfo.FmsLocation = CloudProxy.defaultFmsLocation;
            }

            if (!this.proxyInfo.CloudProxyType.HasValue) 
            {
                // Under Mono the proxy is typed Appliance, which enables the CustomerPin check in
                // Run.
                if (CloudProxyEnvironment.RunningMono)
                {
                    this.proxyInfo.CloudProxyType = CloudProxyInformationCloudProxyType.Appliance;
                }
                else
                {
                    this.proxyInfo.CloudProxyType = CloudProxyInformationCloudProxyType.CloudProxy;
                }
            }

            if (!this.proxyData.XmppIbbBlockSizeBytes.HasValue) 
            {
                this.proxyData.XmppIbbBlockSizeBytes = XmppConfigUtility.DefaultXmppIbbBlockSizeBytes;
            }

            if (!this.proxyData.XmppIbbTimeoutSec.HasValue) 
            {
                this.proxyData.XmppIbbTimeoutSec = XmppConfigUtility.DefaultXmppIbbTimeoutSec;
            }

            if (!this.proxyData.XmppPingTimeoutSec.HasValue) 
            {
                this.proxyData.XmppPingTimeoutSec = XmppConfigUtility.DefaultXmppPingTimeoutSec;
            }
        }

        /// <summary>
        /// Reset Xmpp Session
        /// </summary>
        internal void ResetXmppSession()
        {
            lock (this.syncRoot)
            {
                // Resetting the contact time restarts the ping timeout for the new session.
                this.lastXmppContact = System.DateTime.Now;
            }

            this.xmppSession.Shutdown();
            this.xmppSession.Dispose();
            // A concrete XmppSession replaces whatever was injected. Only the certificate handler
            // is attached here; Run adds the others at the next login.
            this.xmppSession = new XmppSession();

            //// Setup the certificate callbacks in the XMPP library
            this.SetCertificateValidation(this.xmppSession);
            // Every reset counts as a drop, including those caused by a pin change or removal.
            this.performanceCounters.IncrementNumberOfXmppConnectionDropsCount();
        }
        
        /// <summary>
        /// Gets the value for the Xmpp white space ping property based on the XmppConfiguration.
        /// If no XmppConfiguration is present, the configuration file value is returned. If the
        /// configuration file value is not present, the default value is returned.
        /// </summary>
        /// <param name="config">Xmpp Configuration.</param>
        /// <returns>Returns an int value for Whitespace ping interval in seconds.</returns>
        private static int GetXmppKeepAliveValue(XmppConfig config)
        {
            int keepAlive;
            // Non-numeric, zero or negative values fall back to the default. For example, "30"
            // gives 30, while "0" or "abc" give DefaultWhiteSpaceIntervalSec.
            if (int.TryParse(config.WhiteSpaceInterval, out keepAlive)
                    && keepAlive > 0)
            {
                return keepAlive;
            }

            return XmppConfigUtility.DefaultWhiteSpaceIntervalSec;
        }

        /// <summary>
        /// Setup Backoff Algorithm
        /// </summary>
        /// <param name="config">Xmpp Server Configuration Values.</param>
        internal void SetupBackoffAlgorithm(XmppConfig config)
        {
            int initialBackOffLimit, maxBackOffLimit;
            bool backOffChanged = false;
            //// Verify the config passed to the service is valid.
            if (config != null)
            {
                // A null config, or a value that is non-numeric or not positive, leaves the
                // current limit in place.
                if (int.TryParse(config.InitialXmppBackOffLimit, out initialBackOffLimit) && initialBackOffLimit > 0)
                {
                    if (this.backOffAlgorithm.InitialBackOff.TotalMinutes != initialBackOffLimit)
                    {
                        this.backOffAlgorithm.InitialBackOff = TimeSpan.FromMinutes(initialBackOffLimit);
                        tracer.DebugMsg("Run() - setting initial backoff: " + this.backOffAlgorithm.InitialBackOff.TotalMinutes + "(m)");
                        backOffChanged = true;
                    }
                }

                if (int.TryParse(config.MaxXmppBackOffLimit, out maxBackOffLimit) && maxBackOffLimit > 0)
                {
                    if (this.backOffAlgorithm.MaxBackOff.TotalMinutes != maxBackOffLimit)
                    {
                        this.backOffAlgorithm.MaxBackOff = TimeSpan.FromMinutes(maxBackOffLimit);
                        tracer.DebugMsg("Run() - setting max backoff: " + this.backOffAlgorithm.MaxBackOff.TotalMinutes + "(m)");
                        backOffChanged = true;
                    }
                }
            }

            // The back-off resets only when a limit actually changed, so fetching an unchanged
            // config again does not restart it. With a current initial limit of 2 minutes, "5"
            // sets 5 minutes and resets; "2" changes nothing.
            if (backOffChanged)
            {
                this.backOffAlgorithm.Reset();
            }
        }

        /// <summary>
        /// Sets up the cloud connector application
        /// </summary>
        protected virtual void SetupAppChannel()
        {
            // Any previous host is closed first, so only one host serves this instance.
            if (this.cloudConnectorHost != null)
            {
                this.cloudConnectorHost.Close();
                this.cloudConnectorHost = null;
            }

            // Hosting a ready-made instance requires InstanceContextMode.Single, which the class
            // attribute sets.
            this.cloudConnectorHost = new ServiceHost(this);

            //// Setup Binding to allow secure connection.            
            NetTcpBinding binding = new NetTcpBinding();
            binding.TransactionFlow = false;
            binding.Security.Transport.ProtectionLevel = ProtectionLevel.EncryptAndSign;
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
            binding.Security.Mode = SecurityMode.None;

            string tcpEndpoint = "net.tcp://localhost:12348/CloudConnector";
            this.cloudConnectorHost.AddServiceEndpoint(typeof(ICloudConnector), binding, tcpEndpoint);

            //// Open service to start accepting requests.
            this.cloudConnectorHost.Open();
            log.LogInfo(compName, "TROUBLESHOOTING PASS - CloudConnector TCP Service - tcp Endpoint '" + tcpEndpoint + "' successfully opened");
            // Open throws on failure; this check only logs a host that faulted right after
            // opening.
            if (this.cloudConnectorHost.State == CommunicationState.Faulted)
            {
                log.LogError(compName, "TROUBLESHOOTING FAIL - CloudConnector - tcp Endpoint '" + tcpEndpoint + "' faulted");
                tracer.ErrorMsg("FATAL: WCF endpoint went into the Faulted state when opened.");
            }
        }

        /// <summary>
        /// Handles the request directly with the registered handlers.
        /// </summary>
        /// <param name="httpRequestMessage">The raw HTTP request.</param>
        /// <returns>The raw HTTP response, or null if no handler can process the request.</returns>
        internal byte[] HandleDirect(byte[] httpRequestMessage)
        {
            byte[] responseBytes = null;
            bool handled = false;
            using (DirectRequest request = new DirectRequest(httpRequestMessage))
            {
                // Handlers are tried in order. The first whose CanHandle is true owns the request
                // even if it returns null, and later handlers are not asked.
                if (this.handlers != null && this.handlers.Any())
                {
                    foreach (IHandler handler in this.handlers)
                    {
                        if (handler.CanHandle(request))
                        {
                            HttpHandlerResult result = handler.Handle(request);
                            if (result != null)
                            {
                                using (DirectResponse response = new DirectResponse(result))
                                {
                                    tracer.DebugMsg("HandleDirect() processed request. Returning status code: " + response.StatusCode);
                                    responseBytes = response.ToBytes(request.Headers);
                                }
                            }
                            else
                            {
                                using (DirectResponse response = new DirectResponse())
                                {
                                    tracer.ErrorMsg("HandleDirect() result==null. Returning InternalError");
                                    // A null result becomes a 500 response with an InternalError
                                    // body rather than a null, which would send the request on
                                    // over HTTP.
                                    TryWriteErrorResponse(response, FmsCommError.InternalError, "Handler returned null result.");
                                    responseBytes = response.ToBytes(request.Headers);
                                }
                            }

                            handled = true;
                            break;
                        }
                    }
                }

                if (!handled)
                {
                    tracer.DebugMsg("HandleDirect() cannot process request. URI: " + request.Url);
                }
            }

            // Null means no handler claimed the request, and the caller then forwards it over
            // HTTP.
            return responseBytes;
        }

        /// <summary>
        /// Xmpp Message Handler
        /// </summary>
        /// <param name="xmppMessage">Message to Handle.</param>
        /// <returns>Xmpp response message.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Unhandled exceptions will Crash the service.")]
        internal byte[] XmppMessageHandler(byte[] xmppMessage)
        {
            try
            {
                // Any exception here, including the Guard checks on null arguments, becomes a 500
                // error response instead of escaping to the session that invoked the handler. The
                // error bytes can still be null if building them fails.
                return this.XmppMessageHandler(xmppMessage, new HttpWebRequestFactory());
            }
            catch (Exception ex)
            {
                this.log.LogError(compName, "ERROR: Caught Exception in XmppMessageHandler", ex);
                return TryGetCommErrorResponseBytes(FmsCommError.InternalError, ex.Message);
            }
        }

        /// <summary>
        /// Xmpp Message Handler
        /// </summary>
        /// <param name="xmppMessage">Message to Handle.</param>
        /// <param name="httpWebRequestWrapperFactory">Used to create an IHttpWebRequest wrapper around an HttpWebRequest</param>
        /// <returns>Xmpp response message.</returns>        
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal byte[] XmppMessageHandler(byte[] xmppMessage, IHttpWebRequestFactory httpWebRequestWrapperFactory)
        {
            Guard.ArgumentNotNull(xmppMessage, "xmppMessage");
            Guard.ArgumentNotNull(httpWebRequestWrapperFactory, "httpWebRequestWrapperFactory");

            // The counter is static, so IDs are unique across all instances in the process.
            // Interlocked.Increment wraps from int.MaxValue to int.MinValue instead of throwing.
            int requestId = Interlocked.Increment(ref CloudProxy.xmppRequestId);

            // Any incoming message counts as contact with the server and postpones the next
            // PingServer in Run.
            lock (this.syncRoot)
            {
                this.lastXmppContact = System.DateTime.Now;
            }

            this.performanceCounters.StartXmppRequestCount(); //// used to calculate the number of concurrent requests

            tracer.DebugMsg(requestId + " " + "XmppMessageHandler - received Xmpp bytes.");

            byte[] responseData = null;
            string details = null;
            string downStreamUrl = string.Empty;
            string httpStatus = string.Empty;
            // This stays Unknown when only the general catch runs on the first attempt. After a
            // retry it keeps whatever the earlier failed attempt set.
            FmsCommError commError = FmsCommError.Unknown;
            Stopwatch xmppRequestTimer = Stopwatch.StartNew();
            Stopwatch downStreamTimer = new Stopwatch();
            // This starts as true, so an IOException thrown before the host check takes the local
            // branch. That branch never touches webrequest while it may still be null.
            bool isLocalRequest = true;
            bool forceRetry = false;

            IHttpWebRequestWrapper webrequest = null;
            do
            {
                try
                {
                    // Although we start the timer here, the direct request handling may/should check if the response has already been received before proceeding
                    downStreamTimer.Start();

                    byte[] directResponse = this.HandleDirect(xmppMessage);
                    if (directResponse != null)
                    {
                        downStreamTimer.Stop();
                        // Returning from inside the try still runs the finally block, so direct
                        // responses are timed and counted as finished XMPP requests too.
                        // isLocalRequest is still true here, so no device counter is touched.
                        return directResponse;
                    }

                    // Restart discards the time spent in HandleDirect, so the downstream figure
                    // covers only the forwarded HTTP request.
                    downStreamTimer.Restart();
                    webrequest = httpWebRequestWrapperFactory.CreateRequest(xmppMessage);
                    downStreamUrl = webrequest.RequestUri.ToString();

                    if (forceRetry)
                    {
                        // Retry after a recoverable device communication failure
                        webrequest.KeepAlive = true;
                    }

                    // Attempt to determine if this HTTP request is for a local (appliance) endpoint 
                    // or a device endpoint by comparing the destination hostname only (no url path). Hostname should 
                    // always be 127.0.0.1 and the port should always be 12349 for a local endpoint we do this because we 
                    // don't want to track local endpoint URLs in the performance counter characterizations. 
                    // Future work could include much more complex checks by querying the local machines network adapter 
                    // configuration and compare the HTTPWebRequest destination against that information.
                    isLocalRequest = webrequest.RequestUri.Host == "127.0.0.1" &&
                                     webrequest.RequestUri.Port == 12349;
                    if (!isLocalRequest)
                    {
                        this.performanceCounters.StartDeviceHttpRequestCount();
                       
                    }

                    IHttpWebResponseWrapper result = webrequest.GetResponse();
                    downStreamTimer.Stop();

                    httpStatus = result.StatusCode.ToString();
                    commError = FmsCommError.Ok;
                    responseData = result.ToBytes(webrequest.Headers);
                    forceRetry = false;
                }
                catch (WebException webException)
                {
                    tracer.ErrorMsg("Network error sending/receiving web request.", webException);
                    httpStatus = webException.Status.ToString();
                    if (webException.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        commError = FmsCommError.DnsFailure;
                    }
                    else
                    {
                        commError = FmsCommError.CommError;
                    }

                    details = webException.Message;
                }
                catch (IOException ioException)
                {
                    if (isLocalRequest)
                    {
                        tracer.ErrorMsg("Error communicating with local service.", ioException);
                        this.log.LogError(compName, "Error communicating local service.", ioException);
                        commError = FmsCommError.InternalError;
                    }
                    else
                    {
                        // A device IOException causes a retry only when the failed attempt did not
                        // use keep-alive. The retry sets KeepAlive to true, so a second
                        // IOException leaves forceRetry false and the loop ends. That gives at
                        // most two attempts per message.
                        forceRetry = !webrequest.KeepAlive;
                        tracer.ErrorMsg("Error communicating with device.", ioException);
                        this.log.LogError(compName, "Error communicating with device.", ioException);
                        commError = FmsCommError.DeviceCommError;
                    }

                    details = ioException.Message;
                    httpStatus = ioException.GetType().Name;
                }
                catch (Exception ex)
                {
                    tracer.ErrorMsg("Error processing the xmpp bytes.", ex);
                    this.log.LogError(compName, "Error processing the xmpp bytes.", ex);
                    details = ex.Message;
                    httpStatus = ex.GetType().Name;
                }
                finally
                {
                    xmppRequestTimer.Stop();
                    downStreamTimer.Stop();

                    // requests going to the device include keepalive headers so the devices connection will remain open
                    // detect if there was a communication error involving the destination device. If so, we will retry
                    // the request one time and force the request line to close the existing connection.
                    if (!isLocalRequest)
                    {
                        // Only requests that went through StartDeviceHttpRequestCount are marked
                        // finished, which keeps start and finish counts paired. ElapsedTicks are
                        // Stopwatch ticks, whose length depends on Stopwatch.Frequency; they are
                        // not 100 ns TimeSpan ticks.
                        this.performanceCounters.MarkDeviceHttpRequestFinished(xmppRequestTimer.ElapsedTicks);
                    }

                    // The match is case-sensitive. An empty URL, as for a direct response, is
                    // reported as HTTP.
                    string perfProtocol = downStreamUrl.Contains("/API/SNMP/") ? "SNMP" : "HTTP";
                    // Argument {0} fills both the protocol and the method field, e.g. "et=G; SNMP
                    // request -> elapsed=0.250; method=SNMP; url=...; result=OK". Elapsed is in
                    // seconds with three decimals.
                    perfTracer.InfoMsg(
                        "et=G; {0} request -> elapsed={1:F3}; method={0}; url={2}; result={3}",
                        null,
                        perfProtocol,
                        downStreamTimer.Elapsed.TotalSeconds,
                        downStreamUrl,
                        httpStatus);

                    tracer.DebugMsg(requestId + " " + "XmppMessageHandler - handled request. Elapsed Miliseconds: " + xmppRequestTimer.ElapsedMilliseconds);
                    this.performanceCounters.MarkXmppRequestFinished(xmppRequestTimer.ElapsedTicks);
                }
            }
            while (forceRetry);

            // Any attempt that produced response bytes wins. Otherwise the last error kind and
            // message become a 500 response, which can itself be null.
            return responseData ?? TryGetCommErrorResponseBytes(commError, details);
        }

        /// <summary>
        /// Sends a CommErrorResponse object to the FMS Cloud
        /// </summary>
        /// <param name="error">The type of communications error details are from (i.e. DNS or device).</param>
        /// <param name="details">The actual details about the specified communication error.</param>
        /// <returns>A byte array of the response that was attempted to send to the cloud.  Returns null if an error occurred serializing and sending the response.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Used by exception handling code")]
        public static byte[] TryGetCommErrorResponseBytes(FmsCommError error, string details)
        {
            try
            {
                StringBuilder responseBuilder = new StringBuilder();
                responseBuilder.AppendLine("HTTP/1.1 500 Internal Server Error");
                responseBuilder.AppendLine("Content-Type: text/xml; charset=UTF-8");
                responseBuilder.AppendLine("Content-Length: {0}");
                responseBuilder.AppendLine();
                responseBuilder.Append("{1}");

                CommErrorResponse errorResponse = new CommErrorResponse
                {
                    Error = error,
                    Source = FmsCommSource.CloudProxy,
                    Details = details
                };

                string body = errorResponse.XmlSerialize();
                tracer.DebugMsg("Sending error response: " + body);
                // Content-Length is the UTF-8 byte count of the body, not its character count. A
                // body holding "é" is 1 character but 2 bytes, so the header must read 2. The body
                // goes in as a format argument, so braces inside the serialized XML are never read
                // as placeholders; only the template's {0} and {1} are.
                return Encoding.UTF8.GetBytes(string.Format(CultureInfo.InvariantCulture, responseBuilder.ToString(), Encoding.UTF8.GetByteCount(body), body));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Attempts to write an error response.  Called when we catch an exception in our device handling HTTP pipleline.
        /// </summary>
        /// <param name="response">The HTTP response object to write the error details to.</param>
        /// <param name="error">The error code reflecting the communication error that occurred.</param>
        /// <param name="details">The details of the error that occurred.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void TryWriteErrorResponse(IHttpListenerResponseWrapper response, FmsCommError error, string details)
        {
            try
            {
                CommErrorResponse errorResponse = new CommErrorResponse
                {
                    Error = error,
                    Source = FmsCommSource.CloudProxy,
                    Details = details
                };

                byte[] responseBytes = Encoding.UTF8.GetBytes(errorResponse.XmlSerialize());
                // ContentLength64 is the UTF-8 byte count and is set before anything is written to
                // OutputStream.
                response.StatusCode = Convert.ToInt32(HttpStatusCode.InternalServerError, CultureInfo.InvariantCulture);
                response.StatusDescription = "500 Internal Server Error";
                response.ContentLength64 = responseBytes.Length;

                response.OutputStream.Write(responseBytes, 0, responseBytes.Length);
            }
            catch (Exception)
            {
                // Any failure is swallowed, and the request then gets no error body.
                tracer.ErrorMsg("Unable to send an error response. Request will be swallowed.");
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose using IDispose Pattern
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose Resources
        /// </summary>
        /// <param name="disposing">Whether or not to Dispose Managed Resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Stop runs first, so the background thread is told to exit before the events
                    // it waits on are closed.
                    this.Stop();
                    if (this.xmppSession != null)
                    {
                        this.xmppSession.Dispose();
                        this.xmppSession = null;
                    }

                    if (this.connectorDiagnostics != null)
                    {
                        this.connectorDiagnostics.Dispose();
                        this.connectorDiagnostics = null;
                    }

                    if (this.httpListener != null)
                    {
                        this.httpListener.Dispose();
                        this.httpListener = null;
                    }

                    if (this.wakeBGThread != null)
                    {
                        this.wakeBGThread.Close();
                        this.wakeBGThread = null;
                    }

                    if (this.waitForBGThreadStop != null)
                    {
                        this.waitForBGThreadStop.Close();
                        this.waitForBGThreadStop = null;
                    }

                    if (this.cloudConnectorHost != null)
                    {
                        this.cloudConnectorHost.Close();
                        this.cloudConnectorHost = null;
                    }
                }

                // The flag is set even when disposing is false, and it turns repeat calls into
                // no-ops.
                this.disposed = true;
            }
        }

        #endregion

        #region ICloudConnector Members
        /// <summary>
        /// Gets the status.
        /// </summary>
        public ConnectorStatus Status
        {
            get
            {
                return this.status;
            }

            internal set
            {
                // The setter runs on whichever thread assigns it. It notifies every subscriber
                // synchronously on each assignment, even when the value is unchanged, and an
                // exception from a callback reaches that caller.
                this.status = value;
                //// Send to any Subscribers.
                List<ICloudConnectorCallback> callbacksToRemove = new List<ICloudConnectorCallback>();
                // Closed channels are collected and removed after the ForEach, because changing
                // the list during List.ForEach throws InvalidOperationException.
                this.cloudConnectorSubscribers.ForEach(delegate(ICloudConnectorCallback callback)
                {
                    //// Check To see if the callback object is actually a communication channel 
                    //// and not an instance of this class when running as "No Proxy"
                    ICommunicationObject commObject = callback as ICommunicationObject;
                    if (commObject != null)
                    {
                        //// Only Send the Status Changed if the Connection is still open.
                        //// Otherwise we need to remove the callback because it is worthless.
                        if (commObject.State == CommunicationState.Opened)
                        {
                            tracer.DebugMsg("Sending Status Event: " + this.status.ToString());
                            callback.OnStatusChanged(this.status, DateTime.Now);
                        }
                        else
                        {
                            tracer.ErrorMsg("Unable to send message to ICloudConnectorCallback.  Removing subscription.");
                            callbacksToRemove.Add(callback);
                        }
                    }
                    else
                    {
                        // Callbacks that are not communication objects are always notified and
                        // never removed.
                        callback.OnStatusChanged(this.status, DateTime.Now);
                    }
                });

                //// Housekeeping of Callbacks to remove.
                foreach (ICloudConnectorCallback callback in callbacksToRemove)
                {
                    this.cloudConnectorSubscribers.Remove(callback);
                }
            }
        }

        /// <summary>
        /// Subscribe to Cloud Proxy Status Updates
        /// </summary>
        /// <returns>Whether or not the Subscription was successful.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool Subscribe()
        {
            try
            {
                // GetCallbackChannel works only inside a WCF operation. Outside one,
                // OperationContext.Current is null and the catch returns false.
                ICloudConnectorCallback callback = OperationContext.Current.GetCallbackChannel<ICloudConnectorCallback>();
                this.Subscribe(callback);
                return true;
            }
            catch (Exception ex)
            {
                tracer.ErrorMsg("Error in ICloudConnector.Subscribe", ex);
                return false;
            }
        }

        /// <summary>
        /// Subscribe to Cloud Proxy Status Updates
        /// </summary>
        /// <param name="cloudConnectorCallback">Callback to use for the Subscription.</param>
        public void Subscribe(ICloudConnectorCallback cloudConnectorCallback)
        {
            Guard.ArgumentNotNull(cloudConnectorCallback, "cloudConnectorCallback");
            // A duplicate subscription is ignored, so each callback is notified once per status
            // change.
            if (!this.cloudConnectorSubscribers.Contains(cloudConnectorCallback))
            {
                this.cloudConnectorSubscribers.Add(cloudConnectorCallback);
            }
        }

        /// <summary>
        /// Unsubscribe to Cloud Proxy Status Updates
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void Unsubscribe()
        {
            try
            {
                ICloudConnectorCallback callback = OperationContext.Current.GetCallbackChannel<ICloudConnectorCallback>();
                this.Unsubscribe(callback);
            }
            catch (Exception ex)
            {
                tracer.ErrorMsg("Error in ICloudConnector.Unsubscribe", ex);
            }
        }

        /// <summary>
        /// Unsubscribe to Cloud Proxy Status Updates
        /// </summary>
        /// <param name="cloudConnectorCallback">Callback used in the Subcription.</param>
        public void Unsubscribe(ICloudConnectorCallback cloudConnectorCallback)
        {
            Guard.ArgumentNotNull(cloudConnectorCallback, "cloudConnectorCallback");
            // Unsubscribing a callback that is not subscribed does nothing.
            if (this.cloudConnectorSubscribers.Contains(cloudConnectorCallback))
            {
                this.cloudConnectorSubscribers.Remove(cloudConnectorCallback);
            }
        }

        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        public CloudProxyIdentification Configuration
        {
            get
            {
                return this.proxyData.CloudProxyIdentificationData;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // Contact info, install info and the key are stored before the server post, so
                // they remain changed even when the post fails and a fault is thrown. A null
                // CloudProxyInformation stores an empty ContactInfo and keeps the old InstallInfo.
                ContactInfo contactInfo = new ContactInfo();
                if (value.CloudProxyInformation != null)
                {
                    contactInfo.Contact = value.CloudProxyInformation.ContactInfo;
                    this.proxyData.InstallInfo = value.CloudProxyInformation.InstallInfo;
                }

                this.proxyData.ContactInfo = contactInfo;
                this.proxyData.RegistrationKey = value.RegistrationKey;

                //// Update the information on the server.
                InvalidProxyFault invalidProxyFault = new InvalidProxyFault();
                // Whatever the post does, the finally below resets the back-off and wakes the
                // loop, so the new settings are used on the next pass.
                try
                {
                    HttpStatusCode responseCode = this.UpdateServer(value.CloudProxyInformation);
                    if (responseCode != HttpStatusCode.NoContent)
                    {
                        invalidProxyFault.Status = InvalidProxyFaultStatus.Unknown;
                        tracer.DebugMsg("Update Server() Status code: " + responseCode);
                        tracer.DebugMsg("Posted update to FMS cloud did not succeed. Returning fault status: " + invalidProxyFault.Status);

                        throw new FaultException<InvalidProxyFault>(invalidProxyFault);
                    }
                }
                catch (WebException ex)
                {
                    //// catch web exceptions
                    tracer.DebugMsg("UpdateServer() Failed to connect: " + ex.Status);
                    // Only WebExceptions are mapped to faults. Other exceptions from UpdateServer
                    // propagate unchanged, after the finally runs.
                    switch (ex.Status)
                    {
                        case WebExceptionStatus.ConnectFailure:
                            invalidProxyFault.Status = InvalidProxyFaultStatus.ServiceUnavailable;
                            tracer.DebugMsg("Service could not update settings. Service unavalable. Returning fault status: " + invalidProxyFault.Status);
                            throw new FaultException<InvalidProxyFault>(invalidProxyFault);
                        case WebExceptionStatus.NameResolutionFailure:
                            invalidProxyFault.Status = InvalidProxyFaultStatus.DNSFailure;
                            tracer.DebugMsg("Service could not update settings. Check your network connection. Returning fault status: " + invalidProxyFault.Status);
                            throw new FaultException<InvalidProxyFault>(invalidProxyFault);
                        default:
                            invalidProxyFault.Status = InvalidProxyFaultStatus.Unknown;
                            tracer.DebugMsg("Posted update to FMS cloud did not succeed. Returning fault status: " + invalidProxyFault.Status);
                            throw new FaultException<InvalidProxyFault>(invalidProxyFault);
                    }
                }
                finally
                {
                    //// Reset Backoff because we have new settings and want to wake the process up to process them.
                    this.backOffAlgorithm.Reset();
                    this.wakeBGThread.Set();
                }
            }
        }

        /// <summary>
        /// Gets or sets the web proxy information.
        /// </summary>
        public WebProxyInformation WebProxyInformation
        {
            get
            {
                return this.proxyData.WebProxyInformation;
            }

            set
            {
                this.proxyData.WebProxyInformation = value;
            }
        }

        /// <summary>
        /// Puts the proxy diagnostic results.
        /// </summary>
        /// <param name="results">Results to send to the server.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void PutProxyDiagnosticResults(IList<ConnectionDiagnosisResult> results)
        {
            try
            {
                this.serverRestComm.PutProxyDiagnosticsResults(results, this.ProxyId);
            }
            catch (Exception ex)
            {
                tracer.DebugMsg("An exception occurred while sending diagnostic results back to server:" + ex.Message);
            }
        }

        /// <summary>
        /// Gets the config file diagnosis results.
        /// </summary>
        public IList<ConnectionDiagnosisResult> ConfigFileDiagnosisResults
        {
            get
            {
                IList<ConnectionDiagnosisResult> results = this.connectorDiagnostics.CheckConfigFile();
                return results;
            }
        }

        /// <summary>
        /// Gets the proxy diagnosis results.
        /// </summary>
        public IList<ConnectionDiagnosisResult> ProxyDiagnosisResults
        {
            get
            {
                IList<ConnectionDiagnosisResult> results = this.connectorDiagnostics.CheckProxy();
                return results;
            }
        }

        /// <summary>
        /// Gets the FMS connection diagnosis results.
        /// </summary>
        public IList<ConnectionDiagnosisResult> FmsConnectionDiagnosisResults
        {
            get
            {
                IList<ConnectionDiagnosisResult> results = this.connectorDiagnostics.CheckFmsConnection();
                return results;
            }
        }

        /// <summary>
        /// Gets the registration diagnosis results.
        /// </summary>
        public IList<ConnectionDiagnosisResult> RegistrationDiagnosisResults
        {
            get
            {
                IList<ConnectionDiagnosisResult> results = this.connectorDiagnostics.CheckRegistration();
                return results;
            }
        }

        /// <summary>
        /// Gets the xmpp diagnosis results.
        /// </summary>
        public IList<ConnectionDiagnosisResult> XmppDiagnosisResults
        {
            get
            {
                IList<ConnectionDiagnosisResult> results = this.connectorDiagnostics.CheckXmpp(null);
                return results;
            }
        }

        /// <summary>
        /// Gets the verisign diagnosis results.
        /// </summary>
        public IList<ConnectionDiagnosisResult> VerisignDiagnosisResults
        {
            get
            {
                IList<ConnectionDiagnosisResult> results = this.connectorDiagnostics.CheckVerisign();
                return results;
            }
        }

        #endregion
    }
}
