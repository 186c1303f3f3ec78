/*
 * Runs the connector's lifecycle against the management service. StartAsync subscribes to
 * config-change and restart/upgrade-timeout events, fills in default settings and launches
 * RunAsync. RunAsync registers with the registration key when the connector is unregistered, moves
 * ConnectorStatus through its states, pushes connector information and reports any pending upgrade
 * or restart results kept in the config file. When registration fails and a key is still present,
 * a one-shot timer calls RunAsync again, so retries repeat until registration succeeds or the key
 * is cleared. A server-certificate callback handed over in the constructor checks certificates and
 * can set the connector status to a communication error. The task returned by StartAsync stays
 * pending until Stop completes the shared TaskCompletionSource.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Web.Http;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Code.EventRouter;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Http;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// The Main Connector
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class Connector : IConnector,
                             IConnectorModule,
                             IDisposable,
                             ICloudConnector,
                             IEventListener
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(Connector));
        /// <summary>
        /// Holds registration state, keys and the server-issued configuration. RunAsync reads
        /// IsRegistered from it to decide whether to register first or only update the server.
        /// </summary>
        private readonly ICloudProxyData proxyData;
        private readonly ICloudProxyAuditLogger log;
        private readonly ICloudProxyInfo proxyInfo;
        private readonly IValidator connectorValidator;
        /// <summary>
        /// VerifyCRL asks it for revocation checks, and its Status is then copied into the
        /// connector status.
        /// </summary>
        private readonly IServerCertificateValidator certificateValidator;
        private readonly IConnectorDiagnostics connectorDiagnostics;
        private readonly IFmsJsonClient fmsJsonClient;
        /// <summary>
        /// Carries the upgrade and restart flags, which OnEvent clears after a timeout event.
        /// </summary>
        private readonly IConnectorStateQuery connectorStateQuery;
        private readonly IXVEVO.Fms.Connector.Base.GetSettings.ISettingsSynchronizer settingsSynchronizer;
        /// <summary>
        /// Source of the pending upgrade and restart entries, which the two Check methods read and
        /// then remove, and of the values added to log-event messages.
        /// </summary>
        private readonly IConfigFile configFile;
        /// <summary>
        /// Sends work results back to the server: log events, upgrade outcomes and restart
        /// outcomes.
        /// </summary>
        private readonly IWorkResultResponder workResultResponder;
        private readonly IJamServicesClient jamServicesClient;

        /// <summary>
        ///     Method to read the resource of connector
        /// </summary>
        /// <value>
        ///     it read the resource of connector as string
        /// </value>
        public string ResourceId { get; set; }

        /// <summary>
        /// One-shot retry timer, null when no retry is pending. Only StartRegistrationTimer and
        /// StopRegistrationTimer create or clear it.
        /// </summary>
        private Timer cleanupRegistrationTimer;
        /// <summary>
        /// Runs ValidateFmsLocation and then the startup RunAsync. It is created and started in
        /// StartAsync and disposed in Dispose.
        /// </summary>
        internal Task runTask;
        /// <summary>
        /// Its task is the part of StartAsync's result that stays pending until Stop calls
        /// SetResult. IsRunning is true only while this task is incomplete.
        /// </summary>
        private TaskCompletionSource<int> taskCompletionSource;

        /// <summary>
        /// CheckDefaultConfigItems writes this into proxyInfo.FmsLocation when no location is
        /// configured.
        /// </summary>
        private const string DefaultFmsLocation = "https://management.service.example";
        /// <summary>
        /// Assigned to ResourceId in the constructor.
        /// </summary>
        private const string DefaultResourceId = "jacc";
        /// <summary>
        /// Component name passed to every audit-log call in this class.
        /// </summary>
        private const string CompName = "IXVEVO.Fms.Proxy.CloudProxy";

        /// <summary>
        /// Starts one day in the past, so the first address change after startup always passes the
        /// ten-minute throttle in AddressChangedCallback.
        /// </summary>
        private DateTime lastJamUpdate = DateTime.Now - TimeSpan.FromDays(1);
        /// <summary>
        /// Minimum gap between two accepted address-change updates. A change that arrives within
        /// ten minutes of the last accepted one is ignored.
        /// </summary>
        private readonly TimeSpan defaultJamUpdate = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Run reason strings sent to the server as update reasons.
        /// </summary>
        private readonly string RunReasonStartup = "run_startup"; // Initial Run() Startup method.
        /// <summary>
        /// Each of these strings becomes the UpdateReason of the information that RunAsync pushes,
        /// so a run started by the retry timer is reported with this value.
        /// </summary>
        private readonly string RunReasonStartRegistrationTimer = "run_start_registration_timer"; // trying to register with FMS.
        private readonly string RunReasonRegistrationKeyChange = "run_registration_key_change"; // on a reg key change.
        private readonly string RunReasonRegisterOrUnregister = "run_register_or_unregister"; // Changed AuthenticationKey

        /// <summary>
        /// Every dependency is null-checked before any field is assigned, so a missing one throws
        /// before the certificate callback is handed over. Both statuses start at NotConnected and
        /// ResourceId starts at its default.
        /// </summary>
        public Connector(ICloudProxyData cloudProxyData,
                         ICloudProxyAuditLogger log,
                         ICloudProxyInfo proxyInfo,
                         IValidator connectorValidator,
                         IServerCertificateValidator certificateValidator,
                         ISetupCertificateValidation setupCertificateValidation,
                         IConnectorDiagnostics connectorDiagnostics,
                         IFmsJsonClient fmsJsonClient,
                         IXVEVO.Fms.Connector.Base.GetSettings.ISettingsSynchronizer settingsSynchronizer,
                         IConfigFile configFile,
                         IWorkResultResponder workResultResponder,
                         IJamServicesClient jamServicesClient,
                         IConnectorStateQuery connectorStateQuery)
        {
            Guard.ArgumentNotNull(cloudProxyData, "cloudProxyData");
            Guard.ArgumentNotNull(log, "log");
            Guard.ArgumentNotNull(proxyInfo, "proxyInfo");
            Guard.ArgumentNotNull(connectorValidator, "connectorValidator");
            Guard.ArgumentNotNull(certificateValidator, "certificateValidator");
            Guard.ArgumentNotNull(setupCertificateValidation, "setupCertificateValidation");
            Guard.ArgumentNotNull(connectorDiagnostics, "connectorDiagnostics");
            Guard.ArgumentNotNull(fmsJsonClient, "fmsJsonClient");
            Guard.ArgumentNotNull(settingsSynchronizer, "settingsSynchronizer");
            Guard.ArgumentNotNull(configFile, "configFile");
            Guard.ArgumentNotNull(workResultResponder, "workResultResponder");
            Guard.ArgumentNotNull(jamServicesClient, "jamServicesClient");
            Guard.ArgumentNotNull(connectorStateQuery, "connectorStateQuery");


            proxyData = cloudProxyData;
            this.log = log;
            this.proxyInfo = proxyInfo;
            this.connectorValidator = connectorValidator;
            this.certificateValidator = certificateValidator;
            // Assignment goes through the ConnectorStatus setter, so a status event is already
            // published during construction.
            ConnectorStatus = ConnectorStatus.NotConnected;
            ExternalConnectorStatus = ConnectorStatus.NotConnected;
            this.connectorDiagnostics = connectorDiagnostics;
            this.fmsJsonClient = fmsJsonClient;
            this.settingsSynchronizer = settingsSynchronizer;
            this.configFile = configFile;
            this.workResultResponder = workResultResponder;
            this.jamServicesClient = jamServicesClient;
            this.connectorStateQuery = connectorStateQuery;

            ResourceId = DefaultResourceId;

            // The certificate callback of this instance is passed to SetupServicePointManager
            // here, before any run starts.
            setupCertificateValidation.SetupServicePointManager(CloudProxyServerCertificateValidationCallback);
            // The framework's own revocation-list check is switched off. Revocation is checked
            // instead by VerifyCRL, whenever CheckCertificateRevocations is set.
            ServicePointManager.CheckCertificateRevocationList = false;

            Tracer.DebugMsg("Ctor");
        }
        public IConnectorDiagnostics ConnectorDiagnostics { get { return connectorDiagnostics; } }

        /// <summary>
        /// False before the first StartAsync, when no completion source exists yet, and false after
        /// Stop completes the source. True in between.
        /// </summary>
        public bool IsRunning { get { return taskCompletionSource?.Task != null && !taskCompletionSource.Task.IsCompleted; } }

        /// <summary>
        /// Both flags count as true when there is no proxy data; otherwise they follow the stored
        /// settings.
        /// </summary>
        public bool ValidateCertificates { get { return proxyData == null || proxyData.ValidateCertificates; } }
        public bool CheckCertificateRevocations { get { return proxyData == null || proxyData.CheckCertificateRevocations; } }

        /// <summary>
        /// Runs two checks in order: SSL policy errors first, then the revocation check if it is
        /// enabled. The first failure returns false. With setStatus true, any failure sets both
        /// statuses to CommunicationError, which for a revocation failure overwrites the validator
        /// status that VerifyCRL has just copied.
        /// </summary>
        private bool ValidateCertificate(X509Certificate certificate, SslPolicyErrors sslPolicyErrors, bool setStatus)
        {
            log.LogInfo(CompName, "Validating Certificate: " + (certificate?.ToString() ?? "(null)"));

            if (!VerifySslPolicyErrors(sslPolicyErrors))
            {
                if (setStatus)
                {
                    ConnectorStatus = ConnectorStatus.CommunicationError;
                    ExternalConnectorStatus = ConnectorStatus.CommunicationError;
                }
                return false;
            }
            if (CheckCertificateRevocations)
            {
                if (!VerifyCRL(certificate, setStatus))
                {
                    if (setStatus)
                    {
                        ConnectorStatus = ConnectorStatus.CommunicationError;
                        ExternalConnectorStatus = ConnectorStatus.CommunicationError;
                    }
                    return false;
                }
            }
            else
            {
                log.LogInfo(CompName, "Not validating Certificate revocation list");
            }

            log.LogInfo(CompName, "TROUBLESHOOTING PASS - Certificates - Valid Certificate");
            return true;
        }

        /// <summary>
        /// Any value other than None fails. Each known flag gets its own log line before the
        /// combined value is logged; for example, a name mismatch together with chain errors
        /// produces two specific lines and one summary line.
        /// </summary>
        private bool VerifySslPolicyErrors(SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
                {
                    log.LogError(CompName, "TROUBLESHOOTING FAIL - Certificates - RemoteCertificateNotAvailable");
                }

                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
                {
                    log.LogError(CompName, "TROUBLESHOOTING FAIL - Certificates - RemoteCertificateNameMismatch");
                }

                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
                {
                    log.LogError(CompName, "TROUBLESHOOTING FAIL - Certificates - RemoteCertificateChainErrors");
                }

                log.LogError(CompName, "TROUBLESHOOTING FAIL - Certificates - Invalid Certificate: " + sslPolicyErrors);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null certificate fails without calling the validator. Otherwise the revocation check
        /// is made through proxyInfo.WebProxy.
        /// </summary>
        private bool VerifyCRL(X509Certificate certificate, bool setStatus)
        {
            log.LogInfo(CompName, "Validating Certificate revocation list");
            if (certificate != null)
            {
                ValidationResult valResult = certificateValidator.HasCertificateBeenRevoked(certificate, proxyInfo.WebProxy);
                
                if (setStatus)
                {
                    // Only DelayConnectionBecauseServerDown or CommunicationError is replaced by
                    // the validator's status here, whether the check passed or not. This lets a
                    // passing check move the connector out of those two states.
                    if (ConnectorStatus == ConnectorStatus.DelayConnectionBecauseServerDown || ConnectorStatus == ConnectorStatus.CommunicationError)
                    {
                        ConnectorStatus = certificateValidator.Status;
                        ExternalConnectorStatus = certificateValidator.Status;
                    }
                } 

                // On a failed check, the validator's status is taken whatever the current status
                // was.
                if (!valResult.Result)
                {
                    if (setStatus)
                    {
                        ConnectorStatus = certificateValidator.Status;
                        ExternalConnectorStatus = certificateValidator.Status;
                    }
                    log.LogError(CompName, "TROUBLESHOOTING FAIL - Certificates - Certificate failed CRL validation");
                    return false;
                }
            }
            else
            {
                log.LogError(CompName, "TROUBLESHOOTING FAIL - Certificates - Invalid Certificate.  Certificate is NULL");
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Picks how strictly to check based on the target host. With validation off, every
        /// certificate is accepted. With it on, requests to the FmsLocation host get full
        /// validation that may change the status, and requests to a host in
        /// MemoryCache.RemoteEwsRequestUriHost get full validation without status changes. Any
        /// other request passes only when there are no SSL policy errors; this includes any request
        /// made while FmsLocation is empty or whose sender is not an HttpWebRequest.
        /// </summary>
        internal bool CloudProxyServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (ValidateCertificates)
            {
                log.LogInfo(CompName, "CloudProxyServerCertificateValidationCallback: CertificateValidation is enabled.  Validating Certificate");
                var request = sender as HttpWebRequest;

                if (!String.IsNullOrEmpty(proxyData?.FmsLocation))
                {
                    // Only the Host part is compared, so a request to the same host on another
                    // path or port still counts as the management server.
                    var fmsLocation = new Uri(proxyData.FmsLocation);
                    // JAM and Remote EWS
                    if (request != null && request.RequestUri.Host == fmsLocation.Host)
                    {
                        log.LogInfo(CompName, "JAM - Server Certificate Verification");
                        return ValidateCertificate(certificate, sslPolicyErrors, true);
                    }
                    if (request != null && MemoryCache.RemoteEwsRequestUriHost.Contains(request.RequestUri.Host))
                    {
                        log.LogInfo(CompName, "RemoteEws - Server Certificate Verification");
                        return ValidateCertificate(certificate, sslPolicyErrors, false);
                    }
                }

                // Hosts outside the two known groups get only the framework's verdict: no policy
                // errors means accept.
                return sslPolicyErrors == SslPolicyErrors.None;
            }
            else
            {
                log.LogInfo(CompName, "CloudProxyServerCertificateValidationCallback: CertificateValidation is disabled.  Not Validating Certificate");
            }

            return true;
        }

        /// <summary>
        /// Static, and reaches the router through ConnectorContext. The ConnectorStatus setter
        /// calls it on every assignment, including one that sets the same value again.
        /// </summary>
        private static void PublishEvent(ConnectorStatus status)
        {
            Tracer.DebugMsg("Starting PublishEvent with status: " + status);
            ConnectorContext.EventRouter.PublishEvent(new ConnectorStatusChangedEvent(status));
            Tracer.DebugMsg("Ending PublishEvent with status: " + status);
        }

        /// <summary>
        /// Any existing timer is disposed first, so at most one retry is pending. The delay is
        /// RegistrationRetryDelay minutes; for example, 5 becomes 300000 ms. AutoReset is false, so
        /// the timer fires once, and the next retry is armed only by RunAsync's finally block if
        /// registration still has not succeeded.
        /// </summary>
        internal void StartRegistrationTimer()
        {
            Tracer.DebugMsg("Starting timer to retry registration in {0} minutes.", null, proxyData.RegistrationRetryDelay);
            StopRegistrationTimer();
            cleanupRegistrationTimer = new Timer();
            if (cleanupRegistrationTimer != null)
            {
                cleanupRegistrationTimer.Stop();
                cleanupRegistrationTimer.Interval = TimeSpan.FromMinutes(proxyData.RegistrationRetryDelay).TotalMilliseconds;
                cleanupRegistrationTimer.AutoReset = false;
                // The async lambda makes this Elapsed handler async void. RunAsync wraps its body
                // in catch-all handlers.
                cleanupRegistrationTimer.Elapsed +=
                    async (sender, e) => await RunAsync(RunReasonStartRegistrationTimer);

                cleanupRegistrationTimer.Enabled = true;
                cleanupRegistrationTimer.Start();
            }
        }

        /// <summary>
        /// Does nothing when no timer exists. Disposing the timer and clearing the field lets
        /// StartRegistrationTimer create a fresh one. RunAsync calls this after a successful
        /// registration to end the retry loop.
        /// </summary>
        internal void StopRegistrationTimer()
        {
            if (cleanupRegistrationTimer != null)
            {
                Tracer.DebugMsg("Stopping registration timer.");
                cleanupRegistrationTimer.Stop();
                cleanupRegistrationTimer.AutoReset = false;
                cleanupRegistrationTimer.Enabled = false;
                cleanupRegistrationTimer.Dispose();
                cleanupRegistrationTimer = null;
            }
        }

        /// <summary>
        /// Only the three keys and the timeout event subscribed in StartAsync reach this method. A
        /// RegistrationKey change and a null AuthorizationKey both block the event caller until
        /// RunAsync finishes; an AuthorizationKey with any other value is ignored.
        /// </summary>
        public void OnEvent(FmsEvent fmsEvent)
        {
            Tracer.DebugMsg("Connector.OnEvent called");
            Guard.ArgumentNotNull(fmsEvent, "fmsEvent");
            var configItemChangeEvent = fmsEvent as ConfigItemChangedEvent;

            if (configItemChangeEvent != null)
            {
                Tracer.InfoMsg("Received ConfigItemChangedEvent: " + configItemChangeEvent.Key);
                // A location change only re-runs validation and does not start a new run.
                if (configItemChangeEvent.Key == "FmsLocation")
                {
                    Tracer.WarningMsg("FmsLocation changed - calling validation logic");
                    ValidateFmsLocation();
                }
                else if (configItemChangeEvent.Key == "RegistrationKey")
                {
                    Tracer.DebugMsg("RegistrationKeyChangedEvent - Calling Run()");
                    RunAsync(RunReasonRegistrationKeyChange).Wait();
                }
                else if (configItemChangeEvent.Key == "AuthorizationKey" && configItemChangeEvent.Value == null)
                {
                    Tracer.WarningMsg("Received event indicating AuthKey is null. Calling Run() to unregister.");
                    RunAsync(RunReasonRegisterOrUnregister).Wait();
                }
            }
            else if (fmsEvent is ConnectorRestartOrUpgradeTimeoutEvent)
            {
                // Pending upgrade and restart results are reported before the two flags are
                // cleared, so the flags stay set while the reports are sent.
                Tracer.InfoMsg("Received ConnectorUpgradeTimeoutEvent");
                CheckForConnectorUpgrade();
                CheckForCloudInitiatedRestart();
                connectorStateQuery.IsUpgradingConnector = false;
                connectorStateQuery.IsRestartingConnector = false;
                Tracer.InfoMsg("Cleared IsUpgradingConnector and IsRestartingConnector flag");
            }
        }

        public void StartupNotification()
        {
            // A startup log event is sent only when registered. RunAsync sends the same message
            // right after a first successful registration.
            if (proxyData.IsRegistered)
            {
                SplunkConnectorMessage("JAMCUP1", "JAMC Startup");
            }
        }

        public void ShutdownNotification()
        {
            if (proxyData.IsRegistered)
            {
                SplunkConnectorMessage("JAMCUP2", "JAMC Shutdown");
            }
        }

        /// <summary>
        /// Throttled: the timestamp moves whenever ten minutes have passed, even when the update
        /// below is then skipped because the connector is not running or not registered. For
        /// example, changes at minute 0 and minute 4 give one accepted change, and a change at
        /// minute 11 is accepted again. The update blocks on Result, and any failure is only
        /// logged.
        /// </summary>
        private void AddressChangedCallback(object sender, EventArgs e)
        {
            if (DateTime.Now - lastJamUpdate > defaultJamUpdate)
            {
                lastJamUpdate = DateTime.Now;
            }
            else
            {
                return;
            }

            if (IsRunning && proxyData.IsRegistered)
            {
                Tracer.InfoMsg("IP Address change: updating server.");
                try
                {
                    CloudProxyInformation info = Configuration.CloudProxyInformation;
                    // Marks this push as caused by an address change.
                    info.UpdateReason = "ip_change";
                    HttpStatusCode code = UpdateServerAsync(info).Result;
                    // NoContent is the only success code. UpdateServerAsync also returns it when
                    // the connector is not Connected and nothing was sent.
                    if (code != HttpStatusCode.NoContent)
                    {
                        Tracer.ErrorMsg("IP Address change: Failed to update server. ReturnCode={0}", null, code);
                    }
                }
                catch (Exception exception)
                {
                    Tracer.ErrorMsg("IP Address change exceptioned & failed to update server, status={0}", exception, exception.GetType().Name);
                }
            }
        }
        
        /// <summary>
        /// Property, Status. determines the status of connector
        /// </summary>
        /// <returns>
        /// Returns the status of connector
        ///   <para>ConnectorModuleStatus</para>
        /// </returns>
        public ConnectorModuleStatus Status { get; private set; }

        /// <summary>
        /// Method StartAsync, This will start the connector process
        /// </summary>
        /// <returns>
        ///  It return the task
        ///   <para> Task </para>
        /// </returns>
        public Task StartAsync()
        {
            Tracer.DebugMsg("CloudProxy.StartAsync() entered.");
            List<Task> taskList = new List<Task>();

            // The combined filter lets ConfigItemChangedEvent through only when its name field is
            // FmsLocation, RegistrationKey or AuthorizationKey.
            var event1 = EventFilter.Equals("name", "RegistrationKey");
            var event2 = EventFilter.Equals("name", "AuthorizationKey");
            var event3 = EventFilter.Equals("name", "FmsLocation");
            var event4 = EventFilter.Or(event1, event2);
            var totalEvent = EventFilter.Or(event3, event4);
            // When already running, nothing is subscribed or started again, and taskList stays
            // empty.
            if (!IsRunning)
            {
                ConnectorContext.EventRouter.SubscribeEvent(this, typeof(ConfigItemChangedEvent), totalEvent);
                ConnectorContext.EventRouter.SubscribeEvent(this, typeof(ConnectorRestartOrUpgradeTimeoutEvent));
                // A new completion source is made for each start. Stop completes it, and that is
                // what lets the task returned by StartAsync finish.
                taskCompletionSource = new TaskCompletionSource<int>();
                taskList.Add(taskCompletionSource.Task);
                Tracer.DebugMsg("StartAsync() - TaskCompletionSource.ID: " + taskCompletionSource.Task.Id);
                Status = ConnectorModuleStatus.Starting;

                ConnectorStatus = ConnectorStatus.InitialState;
                ExternalConnectorStatus = ConnectorStatus.InitialState;

                log.LogInfo(CompName, "CloudProxy Starting");

                // Network validation and default settings come before the run task, so
                // ValidateFmsLocation and RunAsync see a filled-in location, GUID and proxy type.
                connectorValidator.ValidateNetwork();
                CheckDefaultConfigItems();

                // Location validation runs before registration and uses the startup reason. Start
                // schedules the task instead of running it on the caller's thread.
                runTask = new Task (async() =>
                {
                    ValidateFmsLocation();
                    await RunAsync(RunReasonStartup);
                });
                taskList.Add(runTask);

                runTask.Start();

                // Subscribed after the run starts; Stop removes the same handler.
                NetworkChange.NetworkAddressChanged += AddressChangedCallback;
                Status = ConnectorModuleStatus.Running;
                log.LogInfo(CompName, "CloudProxy Running");
            }
            // WhenAll includes the completion source's task, so the continuation below runs only
            // after Stop has completed it.
            Task task = Task.WhenAll(taskList);

            // This loop only logs each task's state, and any exception it already holds, at the
            // moment StartAsync returns.
            foreach (Task t in taskList)
            {
                Tracer.DebugMsg("StartAsync() - Task status IsCompleted: " + t.IsCompleted);
                if (t.Exception != null)
                {
                    Tracer.DebugMsg("StartAsync() - Exception in Task: " + t.Exception);
                }
            }

            Tracer.DebugMsg("StartAsync() - Waiting Task IsCompleted is:  " + task.IsCompleted);

            // The continuation marks the module Stopped whether the combined task ended normally
            // or faulted.
            return task.ContinueWith(t =>
            {
                Status = ConnectorModuleStatus.Stopped;
                log.LogInfo(CompName, "CloudProxy Stopped");
                Tracer.InfoMsg("ConnectorModuleStatus=stopped");
            });
        }
        
        /// <summary>
        /// Method Stop, to stop the connector process if anything is running
        /// </summary>
        /// <returns>
        ///  Nothing
        ///   <para></para>
        /// </returns>
        public void Stop()
        {
            // The teardown inside runs only while running, in reverse order of StartAsync: timer,
            // subscriptions, address handler, then SetResult, which releases StartAsync's task. An
            // exception is logged and swallowed, and both statuses end at NotConnected either way.
            Tracer.DebugMsg("ConnectorModuleStatus=stopping");
            log.LogInfo(CompName, "CloudProxy Stopping");
            try
            {
                if (IsRunning)
                {
                    StopRegistrationTimer();
                    ConnectorContext.EventRouter.UnsubscribeEvent(this, typeof(ConfigItemChangedEvent));
                    ConnectorContext.EventRouter.UnsubscribeEvent(this, typeof(ConnectorRestartOrUpgradeTimeoutEvent));
                    NetworkChange.NetworkAddressChanged -= AddressChangedCallback;
                    Status = ConnectorModuleStatus.Stopping;
                    taskCompletionSource.SetResult(0);
                }
            }
            catch (Exception ex)
            {
                Tracer.WarningMsg("Connector experienced an error. We may not stop correctly.", ex);
            }
            ConnectorStatus = ConnectorStatus.NotConnected;
            ExternalConnectorStatus = ConnectorStatus.NotConnected;
        }

        #region ConnectorAPI

        public NetworkInformation NetworkInformation
        {
            get { return proxyData.NetworkInformation; }
        }

        /// <summary>
        /// Reads and writes go straight to proxyData. RunAsync treats a non-empty value as the
        /// signal to attempt registration.
        /// </summary>
        public string RegistrationKey
        {
            get { return proxyData.RegistrationKey; }
            set { proxyData.RegistrationKey = value; }
        }

        /// <summary>
        /// Backed by proxyInfo. At start, CheckDefaultConfigItems replaces an empty value with the
        /// default location.
        /// </summary>
        public string FmsLocation
        {
            get { return proxyInfo.FmsLocation; }
            set { proxyInfo.FmsLocation = value; }
        }

        public string FmsVersion { get { return proxyInfo.FmsVersion; } }

        public string ProxyVersion { get { return proxyInfo.Version; } }
        
        public Guid ConnectorGuid { get { return proxyInfo.ConnectorGuid; } }

        /// <summary>
        /// Only a Connected connector sends the PUT. In any other state the method returns
        /// NoContent without contacting the server, and callers read that as success. A NoContent
        /// reply is returned as it is; any other reply is logged and its status code returned.
        /// </summary>
        private async Task<HttpStatusCode> UpdateServerAsync(CloudProxyInformation information)
        {
            Guard.ArgumentNotNull(information, "information");

            if (IsConnectorInRegisteredState())
            {
                Tracer.VerboseMsg("Updating server with cloud proxy information, connectorStatus={0}", null, ConnectorStatus.ToString());

                var proxyResponse = await fmsJsonClient.PutAsync("/ProxyAPI/Proxies/CloudProxyInformation", information);

                if (proxyResponse?.StatusCode == HttpStatusCode.NoContent)
                {
                    return proxyResponse.StatusCode;
                }

                log.LogError(CompName, "CloudProxyInformationUpdate failed: " + proxyResponse.StatusCode);
                return proxyResponse?.StatusCode ?? HttpStatusCode.InternalServerError;
            }

            return HttpStatusCode.NoContent;
        }

        /// <summary>
        /// Registered here means Connected. InitialState and WaitingForRegistration count as
        /// unregistered even if proxyData already holds keys.
        /// </summary>
        private bool IsConnectorInRegisteredState()
        {
            return ConnectorStatus == ConnectorStatus.Connected;
        }

        /// <summary>
        /// Throws at once if the connector is already Connected. Otherwise it sets
        /// WaitingForRegistration and posts the identification data with the given keys and
        /// optional version; if the post fails, it sets NilRegistration and rethrows. On success it
        /// stores the returned configuration and both keys, syncs settings, and only then moves to
        /// Connected, so a sync failure leaves WaitingForRegistration and its exception propagates.
        /// </summary>
        public async Task<string> RegisterIsvCustomerAsync(string registrationKey, string isvApiKey, string version)
        {
            Guard.ArgumentNotNull(registrationKey, "registrationKey");
            Guard.ArgumentNotNull(isvApiKey, "isvApiKey");

            var information = proxyData.CloudProxyIdentificationData;

            if (IsConnectorInRegisteredState())
            {
                Tracer.WarningMsg("The connector is already registered. Throwing an Invalid Operation Exception.");
                throw new InvalidOperationException("The connector is already registered.");
            }

            Tracer.DebugMsg("Updating server with isv information, connectorStatus={0}", null, ConnectorStatus.ToString());

            information.RegistrationKey = registrationKey;
            information.IsvApiKey = isvApiKey;
            // A null version keeps whatever version the identification data already held.
            if (version != null) information.Version = version;

            ConnectorStatus = ConnectorStatus.WaitingForRegistration;
            ExternalConnectorStatus = ConnectorStatus.WaitingForRegistration;

            IXVEVO.Fms.Common.Api.Proxy.CloudProxyConfiguration registration;

            try
            {
                registration = await fmsJsonClient
                    .PostAsync<CloudProxyIdentification, CloudProxyConfiguration>("/ProxyAPI/Proxies", information);
            }
            catch (Exception)
            {
                Tracer.DebugMsg("Isv registration failed");

                ConnectorStatus = ConnectorStatus.NilRegistration;
                ExternalConnectorStatus = ConnectorStatus.NilRegistration;

                throw;
            }

            // The configuration is stored before the keys. Its ProxyApiKey is also returned to the
            // caller at the end.
            proxyData.CloudProxyConfigurationData = registration;

            //extra info stored in proxy data
            proxyData.IsvApiKey = information.IsvApiKey;
            proxyData.RegistrationKey = information.RegistrationKey;

            Tracer.DebugMsg("Isv registration successful on server.");

            await settingsSynchronizer.SyncSettingsAsync(null);

            ConnectorStatus = ConnectorStatus.Connected;
            ExternalConnectorStatus = ConnectorStatus.Connected;

            return registration.ProxyApiKey;
        }

        /// <summary>
        /// The try covers only the start of the PUT. An error inside the returned task reaches
        /// whoever awaits it without passing through this catch.
        /// </summary>
        public Task UpdateCustomerPreferencesAsync(Dictionary<string, JToken> customerPreferences)
        {
            Guard.ArgumentNotNull(customerPreferences, "customerPreference");

            try
            {
                return fmsJsonClient.PutAsync("/ProxyAPI/CustomerPreferences", customerPreferences);
            }
            catch (Exception)
            {
                Tracer.DebugMsg("Updating Customer Preferences failed");
                throw;
            }
        }

        public async Task QueueUpgradeConnector(IXVEVO.Fms.Connector.Base.Web.QueueUpgradeConnectorData data)
        {
            Guard.ArgumentNotNull(data, "data");

            try
            {
                // The operation path is built from proxyData.ConnectorId with invariant culture,
                // so the path text does not depend on the machine's locale.
                var fmsLocation = string.Format(CultureInfo.InvariantCulture, "/ProxyAPI/v2/Connectors/{0}/Operations/UpgradeConnector", proxyData.ConnectorId);

                Tracer.DebugMsg("Posting to: {0}.", null, fmsLocation);
                // The running version is stamped as OriginalVersion before the post, overwriting
                // whatever the caller supplied.
                data.OriginalVersion = proxyInfo.Version;

                await jamServicesClient.PostJsonAsync(fmsLocation, data);
            }
            catch (FmsJsonClientException ex)
            {
                Tracer.WarningMsg("QueueUpgradeConnector failed, statusCode={0}", null, ex.StatusCode);
                // A client error becomes HttpResponseException with the same status code, so a Web
                // API caller receives that code back.
                throw new HttpResponseException(ex.StatusCode);
            }
        }

        private void ValidateFmsLocation()
        {
            // The local variable only feeds the log messages. Validation runs only when a
            // non-empty location is configured; with an empty one the method just logs.
            var fmsLocation = string.Empty;

            if (!string.IsNullOrEmpty(proxyInfo.FmsLocation))
            {
                Tracer.InfoMsg("Setting fmsLocation to proxyInfo.FmsLocation = " + proxyInfo.FmsLocation);
                fmsLocation = proxyInfo.FmsLocation;
                connectorValidator.ValidateFmsServer(fmsLocation);
                return;
            }
            Tracer.DebugMsg("Did not set fmsLocation from proxyInfo.FmsLocation. Current fmsLocation = " + fmsLocation);
        }

        #endregion ConnectorAPI

        /// <summary>
        /// Builds a log-events work result with empty correlation data and custom fields for
        /// connector GUID, OS platform, installer version and system uptime. A missing config item
        /// becomes an empty string.
        /// </summary>
        private void SplunkConnectorMessage(string title, string description)
        {
            var correlationData = new Dictionary<string, string>();
            var message = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse(title, description);

            message.AddCustomData("conn_guid", configFile.GetConfigItem("ConnectorGuid", string.Empty));
            message.AddCustomData("conn_type", Environment.OSVersion.Platform.ToString());
            message.AddCustomData("conn_version", configFile.GetConfigItem("InstallerVersion", string.Empty));
            message.AddCustomData("conn_system_uptime", OSPlatform.GetSystemUptime().ToString());

            var workResult = new WorkResult
            {
                WorkType = WorkType.LogEvents.ToString(),
                CorrelationData = correlationData,
                Response = message
            };

            workResultResponder.PostResult(workResult);
        }
        /// <summary>
        /// Registers the connector if needed and updates the server with the connector information.
        /// </summary>
        /// <param name="runReason">The reason this run method was called; sent to the server as the update reason.</param>
        /// <returns>The task of the run.</returns>
        private async Task RunAsync(string runReason)
        {
            // Two nested catch-all handlers keep any failure inside the run, and the finally block
            // always decides whether to retry. A registered connector goes straight to the update
            // step; an unregistered one with a key tries to register first.
            try
            {
                Tracer.InfoMsg("Run() - Entering Run method:{0}", null, runReason);
                   
                try
                {
                    if (proxyData.IsRegistered)
                    {
                        // Already registered: only the first run after StartAsync, when status is
                        // still InitialState, syncs settings and moves to Connected. Later runs
                        // keep the current status.
                        if (ConnectorStatus == ConnectorStatus.InitialState)
                        {
                            await settingsSynchronizer.SyncSettingsAsync(null);

                            ConnectorStatus = ConnectorStatus.Connected;
                            ExternalConnectorStatus = ConnectorStatus.Connected;
                        }
                    }
                    else
                    {
                        Tracer.DebugMsg("Run() - Not Registered - AuthenticationKey == null");

                        // An InvalidKey status from an earlier run is kept instead of being
                        // overwritten with NilRegistration.
                        if (ConnectorStatus != ConnectorStatus.InvalidKey)
                        {
                            ConnectorStatus = ConnectorStatus.NilRegistration;
                            ExternalConnectorStatus = ConnectorStatus.NilRegistration;
                        }

                        // Without a key there is nothing to register with, and the finally block
                        // arms no retry either.
                        if (!string.IsNullOrEmpty(proxyData.RegistrationKey))
                        {
                            Tracer.DebugMsg("Run() - Registration Key exists - attempting registration");
                            Tracer.DebugMsg("Run() - Before setting the proxy id");
                            CloudProxyIdentification data = proxyData.CloudProxyIdentificationData;

                            Tracer.DebugMsg("Run() - Set proxy id");

                            ConnectorStatus = ConnectorStatus.WaitingForRegistration;
                            ExternalConnectorStatus = ConnectorStatus.WaitingForRegistration;
                            Tracer.DebugMsg("Run() - Connector status: " + ConnectorStatus);

                            try
                            {
                                Tracer.InfoMsg("Run() - Attempting Registration with Key");

                                // A null identity is still posted; the stored configuration is
                                // cleared first.
                                if (data == null)
                                {
                                    log.LogInfo(CompName, "Null Identity in Register");
                                    proxyData.CloudProxyConfigurationData = null;
                                }

                                var proxyResponse = await fmsJsonClient.PostAsync("/ProxyAPI/Proxies", data);

                                // A null response matches no case and falls to default, which
                                // clears the stored configuration.
                                switch (proxyResponse?.StatusCode)
                                {
                                    case System.Net.HttpStatusCode.Created:
                                        log.LogAction(CompName, "CloudProxy registered");

                                        // Position is reset to 0 before reading, which requires a
                                        // seekable content stream.
                                        var stream = await proxyResponse.Content.ReadAsStreamAsync();
                                        stream.Position = 0;
                                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                                        {
                                            // Every occurrence of the text Field is removed from
                                            // the whole body before it is parsed as
                                            // CloudProxyConfiguration.
                                            var result = reader.ReadToEnd()
                                                .Replace("Field", null);

                                            proxyData.CloudProxyConfigurationData = JsonConvert.DeserializeObject<CloudProxyConfiguration> (result);
                                        }

                                        break;
                                    // Returning here still runs the finally block, but the key has
                                    // just been emptied, so no retry timer starts.
                                    case HttpStatusCode.BadRequest:
                                    {
                                        Tracer.WarningMsg("Run() - Registration Failed: Invalid Registration Key");

                                        ConnectorStatus = ConnectorStatus.InvalidKey;
                                        ExternalConnectorStatus = ConnectorStatus.InvalidKey;

                                        // Remove the invalid key so that registration is not attempted again with it.
                                        proxyData.RegistrationKey = string.Empty;
                                        proxyInfo.ConnectorId = null;
                                        return;
                                    }
                                    case HttpStatusCode.ProxyAuthenticationRequired:
                                    {
                                        Tracer.DebugMsg("Register() Status Code 407, Proxy credentials needed.");
                                        // This WebException is caught by the WebException handler
                                        // below, which only logs it. The status stays
                                        // WaitingForRegistration, and because the key remains, the
                                        // finally block arms a retry.
                                        throw new WebException("HttpStatusCode=ProxyAuthenticationRequired",
                                            WebExceptionStatus.ProtocolError);
                                    }
                                    default:
                                        {
                                            log.LogError(CompName,
                                                "CloudProxy registration failed: " + proxyResponse?.StatusCode);
                                            // Clearing the configuration makes the success test
                                            // below fail, which gives NilRegistration.
                                            proxyData.CloudProxyConfigurationData = null;
                                        }

                                        break;
                                }

                                // Success needs both a stored configuration and IsRegistered. A
                                // Created reply whose body does not make proxyData report
                                // registered is treated as a failure.
                                if (proxyData.CloudProxyConfigurationData != null && proxyData.IsRegistered)
                                {
                                    Tracer.DebugMsg("Run() - Registration Succeeded");

                                    //stop reattempts to register
                                    StopRegistrationTimer();

                                    // StartupNotification sent nothing while the connector was
                                    // unregistered, so the startup event is sent here instead.
                                    SplunkConnectorMessage("JAMCUP1", "JAMC Startup");

                                    await settingsSynchronizer.SyncSettingsAsync(null);

                                    ConnectorStatus = ConnectorStatus.Connected;
                                    ExternalConnectorStatus = ConnectorStatus.Connected;
                                }
                                else
                                {
                                    Tracer.WarningMsg("Run() - Registration Failed");

                                    ConnectorStatus = ConnectorStatus.NilRegistration;
                                    ExternalConnectorStatus = ConnectorStatus.NilRegistration;
                                }
                            }
                            catch (FmsJsonClientException ex)
                            {
                                // A client exception with BadRequest is handled like the
                                // BadRequest reply above: InvalidKey is set and the key and
                                // connector id are cleared, so no retry follows. A 407 sets
                                // ProxyAuthRequired. Any other code is rethrown to the outer
                                // handler, which logs it, and the finally block then arms a retry.
                                if (ex.StatusCode == HttpStatusCode.BadRequest)
                                {
                                    Tracer.WarningMsg("Run() - Argument Exception - Registration Failed: Invalid Registration Key");

                                    ConnectorStatus = ConnectorStatus.InvalidKey;
                                    ExternalConnectorStatus = ConnectorStatus.InvalidKey;

                                    // Remove the invalid key from the registration configuration since we don't need it anymore
                                    // and we want to prevent retries.
                                    Tracer.DebugMsg("Run method - remove the reg key that just failed. Set it to empty string");
                                    proxyData.RegistrationKey = string.Empty;

                                    // Remove the connector ID since we're in an invalid state anyway.
                                    Tracer.DebugMsg("Run method - remove the connector id that just failed. Set it to empty string");
                                    proxyInfo.ConnectorId = null;
                                }
                                else if (ex.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                                {
                                    Tracer.InfoMsg("Run() -  ProtocolError. Possible invalid proxy settings.");
                                    // Unlike the 407 reply handled in the switch, this path sets
                                    // ProxyAuthRequired.
                                    ConnectorStatus = ConnectorStatus.ProxyAuthRequired;
                                    ExternalConnectorStatus = ConnectorStatus.ProxyAuthRequired;
                                }
                                else
                                {
                                    throw;
                                }
                            }
                            catch (WebException ex)
                            {
                                Tracer.InfoMsg("Run(): WebException message = " + ex.Message);
                            }
                        }
                        else
                        {
                            Tracer.DebugMsg("Run() - Registration Key does not exist - skipping attempt to register");
                        }
                    }

                    // Runs whichever path came before: a connector registered earlier or during
                    // this run pushes its information with runReason, sets ProxyAuthRequired on a
                    // 407, then reports pending results. UpdateServerAsync sends nothing unless
                    // the status is Connected.
                    if (proxyData.IsRegistered)
                    {
                        Tracer.InfoMsg("Sending cloud proxyinformation to the FMS server on startup.");

                        CloudProxyInformation information = Configuration.CloudProxyInformation;
                        information.UpdateReason = runReason;
                        var status = await UpdateServerAsync(information);

                        if (status != HttpStatusCode.NoContent)
                        {
                            Tracer.ErrorMsg("Run() - Posted update to FMS did not succeed on start of service. Return code: " + status);
                            
                            if (status == HttpStatusCode.ProxyAuthenticationRequired)
                            {
                                ConnectorStatus = ConnectorStatus.ProxyAuthRequired;
                                ExternalConnectorStatus = ConnectorStatus.ProxyAuthRequired;
                            }
                        }

                        // Upgrade results are checked before restart results, the same order
                        // OnEvent uses.
                        CheckForConnectorUpgrade();
                        CheckForCloudInitiatedRestart();
                    }
                }
                catch (Exception ex)
                {
                    Tracer.ErrorMsg("Run() - Unexpected exception ", ex);
                    log.LogError(CompName, "Caught Exception in Run method.", ex);
                }
            }
            catch (Exception ex)
            {
                // Reached only by exceptions from the logging call outside the inner try or from
                // inside the inner handler.
                log.LogError(CompName, "FATAL: Caught Exception in Run method. Exiting the loop.", ex);
            }
            finally
            {
                // Start a timer to retry registration if we failed.
                if (!string.IsNullOrEmpty(proxyData.RegistrationKey) && !proxyData.IsRegistered)
                {
                    // A key that is present while the connector is still unregistered means
                    // another run in RegistrationRetryDelay minutes. For example, a reply other
                    // than Created or BadRequest leaves the key set and arms the timer, while a
                    // BadRequest empties the key and does not.
                    StartRegistrationTimer();
                }

                Tracer.DebugMsg("Run() - Exiting Run method");
            }
        }

        /// <summary>
        /// Acts only when all three restart entries exist in the config file. It posts a Success
        /// restart result under the stored descriptor, with the operation and correlation ids as
        /// headers.
        /// </summary>
        private void CheckForCloudInitiatedRestart()
        {
            var restartOperationId = configFile.GetConfigItem("RestartOperationId");
            var restartCorrelationId = configFile.GetConfigItem("RestartCorrelationId");
            var restartDescriptor = configFile.GetConfigItem("RestartDescriptor");

            Tracer.InfoMsg("CheckForCloudInitiatedRestart called");

            if (restartOperationId != null && restartCorrelationId != null && restartDescriptor != null)
            {
                var restartResponse = new ConnectorRestartResponse();
                var headers = new Dictionary<string, string>() { { "ConnectorOperationId", restartOperationId }, { "CorrelationId", restartCorrelationId } };

                restartResponse.OperationResult = "Success";
                var workResult = new WorkResult(restartDescriptor, headers, restartResponse);

                var workResultStatus = "Success";
                try
                {
                    this.workResultResponder.PostResult(workResult);
                }
                catch (Exception exc)
                {
                    Tracer.ErrorMsg("CheckForCloudInitiatedRestart: exception thrown when trying to update JAM", exc);
                    workResultStatus = "Failed";
                }
                finally
                {
                    Tracer.InfoMsg("CheckForCloudInitiatedRestart WorkResult: {0}, OperationResult:{1}, ConnectorOperationId:{2}, CorrelationId:{3}", null,
                        workResultStatus, restartResponse.OperationResult, restartOperationId, restartCorrelationId);

                    var keysToRemove = new Collection<string>() { "RestartOperationId", "RestartCorrelationId", "RestartDescriptor"};
                    // The entries are removed in finally whether or not posting threw, so a failed
                    // post is not retried from these entries.
                    this.configFile.RemoveConfigFileEntries(keysToRemove);
                }
            }
        }

        /// <summary>
        /// Needs all four upgrade entries; the descriptor is optional and decides which WorkResult
        /// constructor is used. The outcome compares the running InstallerVersion with the target
        /// version: equal strings give Success, and different strings give VersionMismatch with a
        /// detail entry.
        /// </summary>
        private void CheckForConnectorUpgrade()
        {
            var upgradeConnectorOperationId = configFile.GetConfigItem("UpgradeConnectorOperationId");
            var upgradeCorrelationId = configFile.GetConfigItem("UpgradeCorrelationId");
            var upgradeOriginalVersion = configFile.GetConfigItem("UpgradeOriginalVersion");
            var upgradeTargetVersion = configFile.GetConfigItem("UpgradeTargetVersion");
            var upgradeFinalVersion = configFile.GetConfigItem("InstallerVersion");
            var upgradeDescriptor = configFile.GetConfigItem("UpgradeDescriptor");

            Tracer.InfoMsg("CheckForConnectorUpgrade called");

            if (upgradeConnectorOperationId != null &&
                upgradeCorrelationId != null &&
                upgradeOriginalVersion != null &&
                upgradeTargetVersion != null)
            {
                var upgradeResponse = new ConnectorUpgradeV2Response();
                var headers = new Dictionary<string, string>()
                {
                    { "ConnectorOperationId", upgradeConnectorOperationId },
                    { "CorrelationId", upgradeCorrelationId },
                    { "OriginalVersion", upgradeOriginalVersion },
                    { "TargetVersion", upgradeTargetVersion },
                    { "FinalVersion", upgradeFinalVersion },
                };

                if (upgradeFinalVersion.Equals(upgradeTargetVersion))
                {
                    upgradeResponse.OperationResult = "Success";
                }
                else
                {
                    upgradeResponse.OperationResult = "VersionMismatch";
                    upgradeResponse.Details = new ErrorDetails();
                    upgradeResponse.Details.Parameters.Add("VersionMismatch", "running version not the request version");
                }

                var workResult =
                    upgradeDescriptor == null
                        ? new WorkResult(WorkType.ConnectorUpgradeV2, headers, upgradeResponse)
                        : new WorkResult(upgradeDescriptor, headers, upgradeResponse);

                var workResultStatus = "Success";
                try
                {
                    this.workResultResponder.PostResult(workResult);
                }
                catch (Exception exc)
                {
                    Tracer.ErrorMsg("CheckForConnectorUpgrade: exception thrown when trying to update JAM", exc);
                    workResultStatus = "Failed";
                }
                finally
                {
                    Tracer.InfoMsg("CheckForConnectorUpgrade WorkResult: {0}, OperationResult:{1}, ConnectorOperationId:{2}, CorrelationId:{3}, OriginalVersion:{4}, TargetVersion:{5}, FinalVersion:{6}, StartedConnectorUpgrade:{7}", null,
                        workResultStatus, upgradeResponse.OperationResult, upgradeConnectorOperationId, upgradeCorrelationId, upgradeOriginalVersion, upgradeTargetVersion, upgradeFinalVersion, connectorStateQuery.StartedRestartOrUpgradeTime);

                    // InstallerVersion is not in this list; here it is only read as the final
                    // version. The five upgrade entries are removed whether or not posting threw.
                    var keysToRemove = new Collection<string>() {"UpgradeConnectorOperationId", "UpgradeCorrelationId", "UpgradeOriginalVersion", "UpgradeTargetVersion", "UpgradeDescriptor"};
                    this.configFile.RemoveConfigFileEntries(keysToRemove);
                }
            }
        }

        /// <summary>
        /// Fills in three defaults that later steps read: a new GUID when none is stored, the
        /// default management location when none is set, and the proxy type when it is null.
        /// </summary>
        private void CheckDefaultConfigItems()
        {
            if (proxyInfo.ConnectorGuid == Guid.Empty)
            {
                proxyInfo.ConnectorGuid = Guid.NewGuid();
            }

            if (string.IsNullOrEmpty(proxyInfo.FmsLocation))
            {
                proxyInfo.FmsLocation = DefaultFmsLocation;
            }

            if (proxyInfo.CloudProxyType == null)
            {
                proxyInfo.CloudProxyType = CloudProxyInformationCloudProxyType.HPJam;
            }
        }

        public void Dispose()
        {
            // Standard dispose pattern: cleanup runs through Dispose(true), and finalization is
            // suppressed afterward.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls do nothing. Only runTask is released, and
            // only when called with disposing set to true.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Free any other managed objects here.
                    if (runTask != null)
                    {
                        runTask.Dispose();
                        runTask = null;
                    }
                }

                disposed = true;
            }
        }

        private ConnectorStatus connectorStatus;
        private bool disposed = false;

        public ConnectorStatus ConnectorStatus
        {
            get { return connectorStatus; }
            // The setter publishes a status-changed event on every assignment, so each status step
            // in this class is broadcast. Because the setter is internal, only code in this
            // assembly can change the status.
            internal set
            {
                connectorStatus = value;
                PublishEvent(connectorStatus);
            }
        }

        /// <summary>
        /// Every assignment in this class keeps it in step with ConnectorStatus, but setting it
        /// raises no event, and its setter is public.
        /// </summary>
        public ConnectorStatus ExternalConnectorStatus { get; set; }

        /// <summary>
        /// Identification data read from proxyData. Its CloudProxyInformation is what the
        /// address-change and run updates send.
        /// </summary>
        public CloudProxyIdentification Configuration
        {
            get { return proxyData.CloudProxyIdentificationData; }
        }

        /// <summary>
        /// Changes local data only: after rejecting a blank key or null info, it stores the install
        /// info and then the registration key.
        /// </summary>
        public void UpdateConfigurationWithoutServerUpdate(string regKey, CloudProxyInformation info)
        {
            Guard.ArgumentNotNullOrWhiteSpace(regKey, "regKey");
            Guard.ArgumentNotNull(info, "info");

            proxyData.InstallInfo = info.InstallInfo;

            Tracer.DebugMsg("UpdateConfiguration set RegistrationKey");
            proxyData.RegistrationKey = regKey;
        }

        /// <summary>
        /// Makes the same local changes, then updates the server, and any result other than
        /// NoContent becomes an ArgumentException. Because UpdateServerAsync sends nothing unless
        /// Connected, an unregistered connector gets no error here. A WebException is logged by its
        /// status and rethrown unchanged.
        /// </summary>
        public async Task UpdateConfigurationWithServerUpdateAsync(string regKey, CloudProxyInformation info)
        {
            Guard.ArgumentNotNullOrWhiteSpace(regKey, "regKey");
            Guard.ArgumentNotNull(info, "info");

             proxyData.InstallInfo = info.InstallInfo;

            Tracer.DebugMsg("UpdateConfiguration set RegistrationKey");
            proxyData.RegistrationKey = regKey;
            // Just finished setting local data. Now update the cloud.
            try
            {
                var status = await UpdateServerAsync(info);
                if (status != HttpStatusCode.NoContent)
                {
                    Tracer.DebugMsg("Update Server() Status code: " + status);
                    Tracer.DebugMsg("Posted update to FMS cloud did not succeed. Invalid connector.");
                    throw new ArgumentException("Invalid connector. No data returned.");
                }
            }
            catch(WebException ex)
            {
                Tracer.DebugMsg("UpdateServer() Failed to connect: " + ex.Status);
                switch (ex.Status)
                {
                    case WebExceptionStatus.NameResolutionFailure:
                        Tracer.DebugMsg(
                            "Service could not update settings. Check your network connection. Returning fault status: Network unavailable.");
                        break;
                    case WebExceptionStatus.ConnectFailure:
                        Tracer.DebugMsg(
                            "Service could not update settings. Service unavailable. Returning fault status: No server contact.");
                        break;
                    default:
                        Tracer.DebugMsg(
                            "Posted update to FMS cloud did not succeed. Returning fault status: Invalid connector");
                        break;
                }
                throw;
            }
        }

        public WebProxyInformation WebProxyInformation
        {
            get { return proxyData.WebProxyInformation; }
            set { proxyData.WebProxyInformation = value; }
        }
        
        public IList<ConnectionDiagnosisResult> ConfigurationResults
        {
            // Each read runs the configuration test again instead of returning a stored list.
            get { return connectorDiagnostics.ConfigurationTest(); }
        }

        public IList<ConnectionDiagnosisResult> ConnectionResults
        {
            // Each read runs a fresh connection test.
            get { return connectorDiagnostics.ConnectionTest(); }
        }

        public IList<ConnectionDiagnosisResult> RegistrationResults
        {
            // Each read runs a fresh registration test.
            get { return connectorDiagnostics.RegistrationTest(); }
        }
    }
}
