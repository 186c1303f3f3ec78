/*
 * Connects the client's notification bus to the server's WCF services, the file transfer service
 * and the local JAM connector, all through one lazily built singleton. The private constructor
 * sets process-wide TLS and certificate-validation state, then subscribes each handler to a
 * filtered payload type. Long server calls run on a background thread; the other handlers run on
 * the publisher's thread. Most handlers build a service client, apply proxy settings, call the
 * server in a loop that retries only transient errors, and turn the reply into registry writes,
 * new payloads or balloon messages. Registry fields such as Registered, RegistrationKey,
 * InstanceID and JAMRegistered are the state the handlers share, and the heartbeat, scheduler and
 * registration replies can each wipe it when the server reports the instance unregistered. The
 * connector's XML config is read and rewritten under one shared lock, and uploads are serialized
 * across processes by a named mutex.
 */
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference;
using IXVEVO.NordaVo.ManagementConsole.Client.LicenseManager;
using IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using IXVEVO.NordaVo.ManagementConsole.Security;
using Microsoft.Practices.Prism.Events;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using System.Xml.Linq;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using NotificationPayLoad = IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller
{
    /// <summary>
    /// All handlers run against the single instance from ControllerInstance and share its fields.
    /// Objects such as jamconfiglist, jamTimer and connectorclient are therefore the same objects
    /// for every subscriber, whichever thread the subscriber runs on.
    /// </summary>
    public sealed class Controller
    {
        /// <summary>
        /// This is the shared retry limit. Each loop allows the first call plus 3 retries, 4 calls
        /// in all. With a 30-second sleep between calls, it waits at most 90 seconds before giving
        /// up.
        /// </summary>
        private int retryCount = 3;
        /// <summary>
        /// Written only inside the lock in ControllerInstance. The fast path of the getter reads it
        /// without taking the lock.
        /// </summary>
        private static volatile Controller instance;
        /// <summary>
        /// Guards only the creation of the singleton. No handler takes this lock.
        /// </summary>
        private static object syncRootForControllerInstance = new Object();
        /// <summary>
        /// Static lock taken with Monitor.Enter in GetJamConfigChanges and UpdateJAMConfigChanges.
        /// Both reach the same XML file through xmlFilePath, so holding this lock makes a Scheduler
        /// read and a NotifyJAMConfig rewrite take turns instead of overlapping.
        /// </summary>
        private static object syncRootLockInstance = new Object();

        /// <summary>
        /// The same factory instance is passed to the ServerCertificateValidator built in the
        /// constructor, so the validator and this class hold the same object.
        /// </summary>
        private IXVEVO.NordaVo.ManagementConsole.Client.Common.IHttpWebRequestFactory factory = new Common.HttpWebRequestFactory();
        /// <summary>
        /// Only its WebProxy property is read. It is the proxy handed to the revocation check in
        /// ValidateCertificate.
        /// </summary>
        private ICloudProxyInfo proxyInfo = new CloudProxyInfo();
        /// <summary>
        /// Static, so it is shared by every use of Controller in the process. The constructor
        /// assigns it; UploadFile waits on it and releases it.
        /// </summary>
        private static Mutex fileUploadMutex;

        /// <summary>
        /// Built once in the constructor from the hashed EncodeVal setting. Protect encrypts values
        /// before they are written to the registry (BITSCredential, BITSDomain, AuthorizationKey),
        /// and GetData uses Unprotect to read them back, so both directions need the same key.
        /// </summary>
        private Encryption encryption;

        /// <summary>
        /// Stays null until the constructor assigns it near its end. It is read only when the
        /// revocation check in ValidateCertificate is switched on.
        /// </summary>
        private IServerCertificateValidator certificateValidator = null;

        /// <summary>
        /// One connector client shared by Heartbeat, SendRegistrationKey, RegisterJAMClient and the
        /// JAM detail handlers. Its GetJAMStateDetail and GetJAMRegDetail calls fill the
        /// ConnectorStateData and RegistrationRequestData properties, and callers read those
        /// properties right after each call.
        /// </summary>
        private ConnectorClient connectorclient = new ConnectorClient();

        /// <summary>
        /// StartJamTimer replaces this timer on every start, and TimerCallback stops it once the
        /// connector is registered. The first instance created here has no Elapsed handler
        /// attached.
        /// </summary>
        System.Timers.Timer jamTimer = new System.Timers.Timer();

        /// <summary>
        /// Begins with a backslash, so it can be appended to a directory path that has no trailing
        /// separator. It is used this way here and in UpdateJAMConfigChanges.
        /// </summary>
        private const string JAMConfigxmlname = "\\IXVEVO.JAMC.Config.xml";

        /// <summary>
        /// The result is the configured directory (the JAM connector's config folder) followed by
        /// "\IXVEVO.JAMC.Config.xml". GetJamConfigChanges and UpdateJAMConfigChanges both read and
        /// write this path.
        /// </summary>
        private string xmlFilePath = jamxmlFileDirectory + JAMConfigxmlname;

        /// <summary>
        /// Property names to report to the server, taken from the JAMConfigNodes field of the last
        /// successful Scheduler reply. The list starts empty, and while it is empty Scheduler does
        /// not call GetJamConfigChanges.
        /// </summary>
        private List<string> jamconfiglist = new List<string>();

        /// <summary>
        /// Holds the document most recently loaded by GetJamConfigChanges. UpdateJAMConfigChanges
        /// loads its own copy into a local variable and does not touch this field.
        /// </summary>
        private XDocument xdocJAMConfig = null;

        /// <summary>
        /// This static field is set before any instance field uses it, so xmlFilePath always starts
        /// with this directory. It is the connector's own folder, kept as written (a case-sensitive
        /// file system does not find it upper-cased). A missing JAMConfigFilePath setting makes
        /// Trim throw inside the type initializer, and then every use of Controller fails.
        /// </summary>
        private static string jamxmlFileDirectory = ConfigurationManager.AppSettings["JAMConfigFilePath"].Trim();

        /// <summary>
        /// Private Constructor
        /// Instantiates objects and Subscribes events
        /// </summary>
        private Controller()
        {
            // The assignment below sets the allowed protocols for every later connection made
            // through ServicePointManager in the process. This includes the HTTP transport of the
            // WCF clients that the handlers create.
            try
            {
                // set tls support
                System.Net.ServicePointManager.SecurityProtocol =
                      SecurityProtocolType.Tls
                    | SecurityProtocolType.Tls11
                    | SecurityProtocolType.Tls12;



                bool aNewMutexWasCreated;

                // The security object only takes effect when the constructor below creates the
                // named mutex. If another process created it first, the mutex keeps the rules it
                // was created with.
                MutexSecurity mutexsecurity = new MutexSecurity();
                mutexsecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow));
                // A named "Global\" mutex is shared by every process and session on the machine,
                // so two uploads never run at the same time. The rule gives Everyone Modify and
                // Synchronize so that processes under other accounts can open, wait on and release
                // the same mutex. The constructor never takes ownership; only UploadFile does.
                fileUploadMutex = new Mutex(false, "Global\\FileUploadMutex", out aNewMutexWasCreated, mutexsecurity);

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:Controller(): Subscribe Heartbeat");
                // Each handler is unsubscribed before it is subscribed, so a handler is never
                // registered twice even if this code runs again.
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(Heartbeat);
                // Heartbeat, Scheduler, SendRegistrationKey and UpdateNotificationInfoToServer run
                // on a background thread. Their retry loops can sleep up to 90 seconds, and this
                // keeps the publisher from blocking for that long. The filter lets only Heartbeat
                // payloads through to this handler.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(Heartbeat, ThreadOption.BackgroundThread, false, (StringValuePayload i) => i.StringPayloadEnum == StringValuePayloadEnum.RegistrationKeyforHearbeat);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:Controller(): Subscribe Heartbeat");

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:Controller(): Subscribe Scheduler");
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(Scheduler);
                // Scheduler receives only RegistrationKeyforScheduler payloads. Like Heartbeat, it
                // runs on a background thread because its retry loop can sleep for a long time.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(Scheduler, ThreadOption.BackgroundThread, false, (StringValuePayload i) => i.StringPayloadEnum == StringValuePayloadEnum.RegistrationKeyforScheduler);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:Controller(): Subscribe Scheduler");

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:Controller(): Subscribe SendRegistrationKey");
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<JAMRegistrationStatusPayload>(SendRegistrationKey);
                // SendRegistrationKey accepts only RegistrationDetailForRegisterClient payloads.
                // The JAMRegistrationStatusPayload objects this class publishes carry
                // RegistrationStatusForJAM or NotifyJAMRegistrationDetail, so they never come back
                // into this handler.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<JAMRegistrationStatusPayload>(SendRegistrationKey, ThreadOption.BackgroundThread, false, (JAMRegistrationStatusPayload i) => i.JAMRegistrationPayloadEnum == JAMRegistrationStatusPayloadEnum.RegistrationDetailForRegisterClient);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:Controller(): Subscribe SendRegistrationKey");

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:Controller(): Subscribe UpdateNotificationInfoToServer");
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<NotificationInfo>(UpdateNotificationInfoToServer);
                // A null filter means every NotificationInfo published is sent to the server. This
                // includes the NotificationInfo that this class publishes itself from
                // RegisterJAMClient.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<NotificationInfo>(UpdateNotificationInfoToServer, ThreadOption.BackgroundThread, false, null);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:Controller(): Subscribe UpdateNotificationInfoToServer");

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:Controller(): Subscribe UpdateCommandStatus");
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(UpdateCommandStatus);
                // The PublisherThread handlers run synchronously on the thread that publishes.
                // Their retries and exceptions happen inside the publisher's Publish call.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(UpdateCommandStatus, ThreadOption.PublisherThread, false, (StringValuePayload i) => i.StringPayloadEnum == StringValuePayloadEnum.NotifyToCommandStatusToServer);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:Controller(): Subscribe UpdateCommandStatus");

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:Controller(): Subscribe UploadFile");
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(UploadFile);
                // UploadFile runs on the publisher's thread, so the publisher stays blocked while
                // it waits for the machine-wide mutex and through every upload retry. Failures end
                // in DoNotThrow, so they do not surface in the publisher.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(UploadFile, ThreadOption.PublisherThread, false, (StringValuePayload i) => i.StringPayloadEnum == StringValuePayloadEnum.NotifyToSendInstallationLog);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:Controller(): Subscribe UploadFile");


                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:Controller(): Subscribe JAM Registration Detail");
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(GetJAMRegistrationDetail);
                // The one-parameter overload is bound here because it matches the
                // StringValuePayload handler type. The parameterless GetJAMRegistrationDetail is a
                // separate helper that returns the details instead of publishing them.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(GetJAMRegistrationDetail, ThreadOption.PublisherThread, false, (StringValuePayload i) => i.StringPayloadEnum == StringValuePayloadEnum.NotifyBackJAMRegistrationDetail);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:Controller(): Subscribe JAM Registration Detail");

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:Controller(): Subscribe JAM Version State Detail");
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(GetJAMVersionStateDetail);
                // NotifyBackJAMVersionStateDetail payloads ask for the connector's version and
                // state. The handler answers by publishing a NotifyJAMVersionStateDetail payload.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(GetJAMVersionStateDetail, ThreadOption.PublisherThread, false, (StringValuePayload i) => i.StringPayloadEnum == StringValuePayloadEnum.NotifyBackJAMVersionStateDetail);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:Controller(): Subscribe JAM Version State Detail");

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:Controller(): Subscribe JAM Register Client");
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(RegisterJAMClient);
                // RegisterJAMClient is reached three ways: through this RegisterJAMClient payload,
                // by a direct call from SendRegistrationKey, and from TimerCallback while
                // JAMRegistered is N.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(RegisterJAMClient, ThreadOption.PublisherThread, false, (StringValuePayload i) => i.StringPayloadEnum == StringValuePayloadEnum.RegisterJAMClient);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:Controller(): Subscribe JAM Register Client");

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:Controller(): Subscribe Start JAM Timer");
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(StartJamTimer);
                // NotifyControllertoStartJamTimer starts or restarts the timer that retries
                // connector registration. SendRegistrationKey publishes it right after its
                // RegisterJAMClient payload.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(StartJamTimer, ThreadOption.PublisherThread, false, (StringValuePayload i) => i.StringPayloadEnum == StringValuePayloadEnum.NotifyControllertoStartJamTimer);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:Controller(): Subscribe Start JAM Timer");

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:Controller(): Subscribe Update JAM Config Changes");
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(UpdateJAMConfigChanges);
                // NotifyJAMConfig payloads carry name:value pairs separated by semicolons.
                // UpdateJAMConfigChanges writes those pairs into the connector's XML config.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(UpdateJAMConfigChanges, ThreadOption.PublisherThread, false, (StringValuePayload i) => i.StringPayloadEnum == StringValuePayloadEnum.NotifyJAMConfig);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:Controller(): Subscribe Update JAM Config Changes");

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:Controller(): Subscribe to update JAM proxy");
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(UpdateJAMProxyDetails);
                // NotifytoUpdateJAMProxy asks the connector to apply new proxy details. The
                // handler reports only whether the connector's reply showed success.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(UpdateJAMProxyDetails, ThreadOption.PublisherThread, false, (StringValuePayload i) => i.StringPayloadEnum == StringValuePayloadEnum.NotifytoUpdateJAMProxy);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:Controller(): Subscribe to update JAM proxy");

                string encodeValue = string.Empty;
                // The hash of EncodeVal is used as the key for Encryption. Protect and Unprotect
                // in this class must use the same setting, or values stored in the registry can no
                // longer be read back.
                if (ConfigurationManager.AppSettings["EncodeVal"] != null)
                {
                    // Only the hash of this value is kept, as the Encryption key. The plain
                    // setting is not stored in any field.
                    encodeValue = ConfigurationManager.AppSettings["EncodeVal"].ToString();
                    encodeValue = IXVEVO.NordaVo.ManagementConsole.Security.Common.Hash(encodeValue);
                }

                this.encryption = new Encryption(encodeValue);

                // This callback replaces any earlier one for the whole process. It decides the
                // certificate check for every HTTPS connection made through ServicePointManager.
                ServicePointManager.ServerCertificateValidationCallback = CloudProxyServerCertificateValidationCallback;
                // The framework's own revocation check is turned off. Revocation is checked only
                // in ValidateCertificate, and only when CheckCertificateRevocations is true.
                ServicePointManager.CheckCertificateRevocationList = false;

                certificateValidator = new IXVEVO.NordaVo.ManagementConsole.Client.Common.ServerCertificateValidator(factory);


            }
            catch (Exception ex)
            {
                // The message goes to the Error log first. HandleException then raises it again
                // under the ReThrow policy.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:Controller():" + ex.Message);
                // The exception is rethrown, so the singleton getter gets no instance and the next
                // access builds a new Controller.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);
            }
        }

        /// <summary>
        /// Singleton Instance
        /// </summary>
        public static Controller ControllerInstance
        {
            get
            {
                // This is double-checked locking. The volatile field makes a thread that skips the
                // lock see a fully built instance. If the constructor throws, instance stays null
                // and the next access tries again.
                if (instance == null)
                {
                    lock (syncRootForControllerInstance)
                    {
                        if (instance == null)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Creating Controller Instance");
                            instance = new Controller();
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Created Controller Instance");
                        }
                    }
                }

                // After the first successful creation, every call returns the cached instance here
                // without taking the lock.
                return instance;
            }
        }

        /// <summary>
        /// Get Data for Input
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public string GetData(string input)
        {
            // If no Encryption object exists, an empty string is returned instead of the input.
            string decryptedData = string.Empty;

            // The catch only rethrows, so a failure inside Unprotect reaches the caller with its
            // original stack trace.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:GetData()");
                if (encryption != null)
                {
                    // Callers use GetData to read values this class stored with
                    // encryption.Protect, such as AuthorizationKey, BITSCredential and BITSDomain.
                    decryptedData = encryption.Unprotect(input);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:GetData()");
            }
            catch
            {
                throw;
            }

            return decryptedData;
        }


        /// <summary>
        /// Only endpoint-not-found and timeout errors count as transient. Every retry loop in this
        /// class rethrows any other exception on its first failure.
        /// </summary>
        private bool IsTransient(Exception ex)
        {

            // WCF raises EndpointNotFoundException when the endpoint cannot be reached, for
            // example when the server is down or its address does not resolve. Waiting and calling
            // again can then succeed.
            if (ex is System.ServiceModel.EndpointNotFoundException)
            {
                return true;
            }

            // WCF raises TimeoutException when an open, send or receive exceeds its configured
            // timeout, so a slow server is retried as well.
            if (ex is System.TimeoutException)
            {
                return true;
            }

            // Everything else counts as permanent, including FaultException and other
            // CommunicationException types, so an error reported by the server itself is never
            // retried.
            return false;
        }

        /// <summary>
        /// This method configures proxy for service client
        /// </summary>
        /// <param name="proxy">NordaVoClientServiceClient</param>
        private NordaVoClientServiceClient AddProxyCredentials(NordaVoClientServiceClient proxy)
        {
            // Only WSHttpBinding endpoints are configured. Any other binding type gets the proxy
            // back unchanged.
            if (proxy.Endpoint.Binding.GetType() == typeof(WSHttpBinding))
            {
                string manualProxyAddress = string.Empty;
                ProxyInfo proxyInfoMultiLan = null;
                // Reads the stored proxy choice. When it is null, the system proxy assigned just
                // below is the one left in place.
                proxyInfoMultiLan = Utility.UtilityInstance.ProxySetting();
                // The cast cannot fail because GetType() was compared for an exact match. A
                // binding type derived from WSHttpBinding fails that test and is left
                // unconfigured.
                WSHttpBinding tmpBind = (WSHttpBinding)proxy.Endpoint.Binding;
                // UseDefaultWebProxy makes the binding use WebRequest.DefaultWebProxy. Setting
                // DefaultWebProxy below therefore changes the proxy for this client and for every
                // other default-proxy request in the process.
                tmpBind.UseDefaultWebProxy = true;
                // The system proxy from LocalNetworkInfo becomes the process default first. It
                // stays the default when the stored settings are missing or say to use it.
                IWebProxy WebProxy = (new LocalNetworkInfo()).SystemWebProxy;
                WebRequest.DefaultWebProxy = WebProxy;

                if (proxyInfoMultiLan != null)
                {
                    if (!proxyInfoMultiLan.UseDefault)
                    {
                        WebProxy = null;
                        WebProxy = new WebProxy(new Uri(string.Format("http://{0}:{1}", proxyInfoMultiLan.ProxyAddress, proxyInfoMultiLan.ProxyPort)));
                        ((WebProxy)WebProxy).BypassProxyOnLocal = true;
                        // Credentials are attached only when UseProxyCred is true. Otherwise the
                        // manual proxy is used without credentials.
                        if (proxyInfoMultiLan.UseProxyCred == true)
                        {
                            WebProxy.Credentials = new NetworkCredential(proxyInfoMultiLan.UserName, proxyInfoMultiLan.Password);
                        }
                        // Assigned again after the credentials are set, so the process-wide
                        // default ends up being the configured manual proxy.
                        WebRequest.DefaultWebProxy = WebProxy;
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:AddProxyCredentials:ProxyAddress URI:" + string.Format("http://{0}:{1}", proxyInfoMultiLan.ProxyAddress, proxyInfoMultiLan.ProxyPort));
                    }
                    else
                    {
                        // When the system proxy is used, stored credentials are still attached to
                        // it if UseProxyCred is set.
                        if (proxyInfoMultiLan.UseProxyCred == true)
                        {
                            // The stored credentials are set on the system proxy object, and the
                            // next line makes it the process default again.
                            WebProxy.Credentials = new NetworkCredential(proxyInfoMultiLan.UserName, proxyInfoMultiLan.Password);
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:AddProxyCredentials:ProxyAddress URI:");
                        }
                        WebRequest.DefaultWebProxy = WebProxy;
                    }
                }
            }           
            // Returns the same client object it was given. Only its binding flag and the
            // process-wide default proxy have changed.
            return proxy;
        }

        /// <summary>
        /// This method configures proxy for file transfer service client
        /// </summary>
        /// <param name="fileTransferProxy">NordaVoFileTransferServiceClient</param>
        private NordaVoFileTransferServiceClient AddProxyCredentials(NordaVoFileTransferServiceClient fileTransferProxy)
        {
            // This method follows the same rules as the NordaVoClientServiceClient overload. Both
            // overloads write the same process-wide DefaultWebProxy.
            if (fileTransferProxy.Endpoint.Binding.GetType() == typeof(WSHttpBinding))
            {
                string manualProxyAddress = string.Empty;
                ProxyInfo proxyInfoMultiLan = null;
                proxyInfoMultiLan = Utility.UtilityInstance.ProxySetting();
                WSHttpBinding tmpBind = (WSHttpBinding)fileTransferProxy.Endpoint.Binding;
                tmpBind.UseDefaultWebProxy = true;
                IWebProxy WebProxy = (new LocalNetworkInfo()).SystemWebProxy;
                // As in the other overload, the system proxy becomes the default before the stored
                // setting is checked.
                WebRequest.DefaultWebProxy = WebProxy;
                if (proxyInfoMultiLan != null)
                {
                    if (!proxyInfoMultiLan.UseDefault)
                    {
                        WebProxy = null;
                        // Same URI format as the other overload: http, the stored address, a colon
                        // and the stored port.
                        WebProxy = new WebProxy(new Uri(string.Format("http://{0}:{1}", proxyInfoMultiLan.ProxyAddress, proxyInfoMultiLan.ProxyPort)));
                        ((WebProxy)WebProxy).BypassProxyOnLocal = true;
                        if (proxyInfoMultiLan.UseProxyCred == true)
                        {
                            WebProxy.Credentials = new NetworkCredential(proxyInfoMultiLan.UserName, proxyInfoMultiLan.Password);
                        }
                        WebRequest.DefaultWebProxy = WebProxy;
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:AddProxyCredentials:ProxyAddress URI:" + string.Format("http://{0}:{1}", proxyInfoMultiLan.ProxyAddress, proxyInfoMultiLan.ProxyPort));
                    }
                    else
                    {
                        if (proxyInfoMultiLan.UseProxyCred == true)
                        {
                            WebProxy.Credentials = new NetworkCredential(proxyInfoMultiLan.UserName, proxyInfoMultiLan.Password);
                        }
                        WebRequest.DefaultWebProxy = WebProxy;
                        // Unlike the NordaVoClientServiceClient overload, this branch writes its
                        // log line even when no credentials were attached.
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:AddProxyCredentials:ProxyAddress URI:");
                    }
                }
            }
            return fileTransferProxy;
        }

        /// <summary>
        /// This method calls service to get heartbeat to verify client-server connection 
        /// </summary>
        /// <param name="heartbeatPayload">StringValuePayload</param>
        private void Heartbeat(StringValuePayload heartbeatPayload)
        {
            // Declared outside the try so that the finally block can abort the client whether the
            // call succeeded or failed.
            NordaVoClientServiceClient proxy = null;

            try
            {

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:Heartbeat(StringValuePayload heartbeatPayload): Publishing Heartbeat");

                // A new client is built for every heartbeat and torn down in finally. No client is
                // kept between runs.
                proxy = new NordaVoClientServiceClient();
                proxy = AddProxyCredentials(proxy);

                // Read once before the loop, so every retry sends the same key even if the
                // configured key changes while the loop sleeps.
                string registrationkey = IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager.ConfigurationManager.ConfigurationManagerInstance.RegistrationKey;

                // Declared outside the loop. If a later retry gets no connector state, the version
                // found by an earlier attempt is still sent.
                string jamversion = string.Empty;

                // This local counter hides the field of the same name. this.retryCount below still
                // reads the field's limit of 3.
                int retryCount = 0;

                while (true)
                {
                    try
                    {
                        // The registry values are read inside the loop, so each retry uses the
                        // current values.
                        string mgtsversion = RegistryClass.RegClassInstance.GetRegistryFieldValue("NordaVoVersion").Trim();
                        // Stays 0 unless InstallTypeSWOnly is 1, so an install type other than 1
                        // always sends mode 0.
                        int installTypeSWOnlyMode = 0;
                        // Any InstallTypeSWOnly value other than "1" counts as "0". The mode is
                        // parsed only for "1", and a value that is not a number makes int.Parse
                        // throw, which is not a transient error.
                        string installTypeSWOnly = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallTypeSWOnly").ToUpper().Trim() == "1" ? "1" : "0";

                        if (installTypeSWOnly == "1")
                        {
                            installTypeSWOnlyMode = int.Parse(RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallTypeSWOnlyMode").ToUpper().Trim());
                        }


                        try
                        {
                            // An exception from the connector is logged and rethrown. It reaches
                            // the retry catch below and is retried only if it is transient.
                            connectorclient.GetJAMStateDetail();

                            if (connectorclient.ConnectorStateData != null)
                            {
                                jamversion = connectorclient.ConnectorStateData.Version;
                            }

                        }
                        catch (Exception exmsg)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::Controller:Heartbeat(): JAMC Version not available" + exmsg.Message);
                            NordaVoExceptionAndLogger.HandleException(exmsg, NordaVoExceptionPolicy.ReThrow);
                        }

                        string nordavoCommand = string.Empty;
                        // The server returns an int status and fills nordavoCommand through the
                        // ref parameter. The same registration key is passed as both the first and
                        // the fourth argument.
                        int returnValue = proxy.Heartbeat(registrationkey,
                                                            mgtsversion, installTypeSWOnlyMode,
                                                            IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager.ConfigurationManager.ConfigurationManagerInstance.RegistrationKey,
                                                            jamversion, ref nordavoCommand);

                        // A non-blank command string from the server is republished as an NotifyToCommandInterpreter
                        // payload for whatever handles tasks.
                        if (!string.IsNullOrWhiteSpace(nordavoCommand))
                        {
                            // The payload is published on this background thread. Subscribers that
                            // use the publisher's thread run to completion before Heartbeat
                            // continues.
                            NotificationPayLoad.StringValuePayload payload = new NotificationPayLoad.StringValuePayload();
                            payload.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.NotifyToCommandInterpreter;
                            payload.StringValue = nordavoCommand;
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:Heartbeat(): CommandXML :" + nordavoCommand);
                            NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(payload);
                        }
                        else
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:Heartbeat(): CommandXML is empty:" + nordavoCommand);
                        }
                        //mark heartbeat value in registry to 0 everytime it is success
                        RegistryClass.RegClassInstance.EditFieldValue("HeartbeatFailureCount", "0");

                        // A return value of 0 means the server no longer knows this instance. All
                        // stored registration data is cleared, the duplex connection is stopped,
                        // and the user is told.
                        if (returnValue == 0)
                        {
                            //Instance is not registered in server due to server database reset or server faults.
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:Heartbeat(): The Instance found to be unregistered at server. Changed the client to unregistered!");
                            // The registration fields are cleared one at a time. If a registry
                            // write throws partway, the later fields keep their old values, and
                            // the outer catch counts a heartbeat failure.
                            RegistryClass.RegClassInstance.EditFieldValue("Registered", "N");
                            RegistryClass.RegClassInstance.EditFieldValue("RegistrationKey", string.Empty);
                            RegistryClass.RegClassInstance.EditFieldValue("CustomerID", string.Empty);
                            RegistryClass.RegClassInstance.EditFieldValue("InstanceID", string.Empty);
                            RegistryClass.RegClassInstance.EditFieldValue("AuthorizationKey", string.Empty);
                            RegistryClass.RegClassInstance.EditFieldValue("BITSCredential", string.Empty);
                            RegistryClass.RegClassInstance.EditFieldValue("BITSDomain", string.Empty);
                            //UI should be changed to initial registration UI
                            LicenseManager.LicenseManager.LicenseManagerInstance.Reset();
                            LicenseManager.LicenseManager.LicenseManagerInstance.IsRegistered = false;
                            // Called with true here, as on the other unregistered paths. Scheduler
                            // calls it with false when auto-update is switched on.
                            ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.ClearVersionInfoList(true);

                            NotificationPayLoad.StringValuePayload startduplexPayload = new NotificationPayLoad.StringValuePayload();
                            startduplexPayload.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.NotifyToDuplexToStop;
                            startduplexPayload.StringValue = string.Empty;

                            // Publishing NotifyToDuplexToStop asks the duplex connection to close;
                            // this class does not close the connection itself.
                            NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(startduplexPayload);

                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:Heartbeat()::Stop the duplex connection, as instance is unregistered.");

                            NotificationPayLoad.BalloonNotificationPayload payload = new NotificationPayLoad.BalloonNotificationPayload();
                            payload.NotificationType = NotificationPayLoad.BalloonPayloadNotificationType.Information;
                            payload.Message = "The Instance found to be unregistered at server. Changed the client to unregistered!";
                            payload.GeneralpanelVisibleTrueFalse = true;
                            // The balloon is published after the duplex stop, so the user sees the
                            // message only after the stop was requested.
                            NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.BalloonNotificationPayload>(payload);
                        }

                        // The loop exits only here or through the rethrow in the catch.
                        break;

                    }
                    catch (Exception ex)
                    {
                        // The number logged is the count before this failure, so the first failure
                        // logs 0.
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:Heartbeat(StringValuePayload heartbeatPayload) : Retry number :" + retryCount.ToString() + ":" + ex.Message);
                        retryCount++;
                        // The counter is raised before the test. Failures one to three give 1, 2
                        // and 3 and sleep; the fourth gives 4 > 3 and rethrows. A non-transient
                        // error rethrows at once, whatever the count.
                        if (retryCount > this.retryCount || !IsTransient(ex))
                        {
                            throw;
                        }
                        else
                        {
                            // The sleep blocks the background thread that runs this handler. Other
                            // payloads for this handler are handled on their own threads.
                            Thread.Sleep(30000);
                        }
                    }
                }

                // Close runs only on success. The Abort in finally then finds the channel already
                // closed. On failure, Abort tears down a channel that may be faulted without
                // waiting.
                proxy.Close();

                // A status is reported only when a command interpreter started this run. An empty
                // Guid means a plain timer or UI request.
                if (heartbeatPayload.CommandInterpreterGuid != string.Empty)
                {
                    // Tells the tracker of command Guids that the heartbeat completed. The message
                    // text is fixed.
                    NotificationPayLoad.UpdateCommandStatusPayload payLoad = new NotificationPayLoad.UpdateCommandStatusPayload();
                    payLoad.Guid = heartbeatPayload.CommandInterpreterGuid;
                    payLoad.CommandStatus = NotificationPayLoad.UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessCompleted;
                    payLoad.Message = "Process Completed";
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.UpdateCommandStatusPayload>(payLoad);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "End::Controller:Heartbeat(StringValuePayload heartbeatPayload): Publishing Heartbeat");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:Heartbeat(StringValuePayload heartbeatPayload)");
                // This registry value counts consecutive failures, because every successful
                // heartbeat writes 0 to it.
                string heartBeatFailureCount = RegistryClass.RegClassInstance.GetRegistryFieldValue("HeartbeatFailureCount");

                // An empty or whitespace counter counts as 0. For example, "" becomes "0" and is
                // then stored as "1". A value that is not a number makes int.Parse throw inside
                // this catch.
                heartBeatFailureCount = string.IsNullOrEmpty(heartBeatFailureCount.Trim()) ? "0" : heartBeatFailureCount.Trim();

                int failurevalue = int.Parse(heartBeatFailureCount);

                //increment heartbeat value in registry everytime it is a failure
                failurevalue = failurevalue + 1;

                heartBeatFailureCount = failurevalue.ToString();

                // For example, a stored 2 becomes 3. The count is written before the status
                // payload is published, so subscribers already see the new value.
                RegistryClass.RegClassInstance.EditFieldValue("HeartbeatFailureCount", heartBeatFailureCount);


                // Same Guid test as the success path, but it reports ProcessFailed so the
                // interpreter learns that the heartbeat did not complete.
                if (heartbeatPayload.CommandInterpreterGuid != string.Empty)
                {
                    NotificationPayLoad.UpdateCommandStatusPayload payLoad = new NotificationPayLoad.UpdateCommandStatusPayload();
                    payLoad.Guid = heartbeatPayload.CommandInterpreterGuid;
                    payLoad.CommandStatus = NotificationPayLoad.UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessFailed;
                    payLoad.Message = "Error occurred on Heartbeat";
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.UpdateCommandStatusPayload>(payLoad);
                }
                else
                {
                    // Without an interpreter Guid the failure is only logged. No balloon is shown
                    // here, unlike in Scheduler.
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:Heartbeat(StringValuePayload heartbeatPayload): Error occurred on Heartbeat");
                }

                // Rethrown on the background thread after the counter and status are updated. None
                // of the registry writes made before the failure are rolled back.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);

            }
            finally
            {
                if (proxy != null)
                {
                    // Abort drops the channel without a closing handshake, so it neither waits on
                    // nor throws for a faulted channel.
                    proxy.Abort();
                }
            }
        }

        /// <summary>
        /// This method calls service to get scheduled tasks for the Client
        /// </summary>
        /// <param name="schedulerPayload">StringValuePayload</param>
        private void Scheduler(StringValuePayload schedulerPayload)
        {
            // Same client lifetime as Heartbeat: created for each run, closed on success and
            // aborted in finally.
            NordaVoClientServiceClient proxy = null;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:Scheduler(StringValuePayload schedulerPayload): Publishing Scheduler");

                proxy = new NordaVoClientServiceClient();
                proxy = AddProxyCredentials(proxy);

                // Read once before the loop, so every retry uses the same key.
                string regKey = ConfigManager.ConfigurationManager.ConfigurationManagerInstance.RegistrationKey;

                // Stays null until GetTaskConfig returns. The loop ends normally only through the
                // break after that assignment, so taskConfigtmp is set when the code below runs.
                TaskConfig taskConfigtmp = null;
                int retryCount = 0;

                while (true)
                {
                    try
                    {
                        //The Scheduled task will return task based on subscribtion and all other details.
                        ClientHostServer networkInfoConfig = new ClientHostServer();
                        // A failure to collect network information is only logged. An empty
                        // ClientHostServer is sent in its place, so the task request still goes
                        // out.
                        try
                        {
                            // NetworkConfiguration is called again on every retry, so each attempt
                            // sends current network data.
                            networkInfoConfig = this.NetworkConfiguration();
                        }
                        catch (Exception ex)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:Scheduler(StringValuePayload schedulerPayload) : While fetching network info :" + ex.Message);
                        }

                        // Starts as an empty list, so the call below always gets a non-null array,
                        // even on the first run.
                        List<JAMConfigNodeInfo> jamConfigNode = new List<JAMConfigNodeInfo>();

                        // The list of config nodes comes from the previous Scheduler response. The
                        // first call after start sends an empty array.
                        if (this.jamconfiglist != null && this.jamconfiglist.Count > 0)
                        {
                            // fetch the jamconfignode (for checking for jam config changes)
                            jamConfigNode = this.GetJamConfigChanges();
                        }

                        // The reply carries the server configuration, credentials, the list of
                        // config node names and version information, all of which are handled
                        // below.
                        taskConfigtmp = proxy.GetTaskConfig(regKey, networkInfoConfig, jamConfigNode.ToArray());

                        break;
                    }
                    catch (Exception ex)
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:Scheduler(StringValuePayload schedulerPayload) : Retry number :" + retryCount.ToString() + ":" + ex.Message);
                        retryCount++;
                        if (retryCount > this.retryCount || !IsTransient(ex))
                        {
                            throw;
                        }
                        else
                        {
                            Thread.Sleep(30000);
                        }
                    }

                }


                // Empty error text means success. Error and ErrorMessage must not be null, because
                // Trim on null throws and the run is then reported as failed.
                if (string.IsNullOrEmpty(taskConfigtmp.Error.ErrorMessage.Trim()))
                {

                    var configurationManager = ConfigManager.ConfigurationManager.ConfigurationManagerInstance;

                    // The flags are read before and after TaskCheckerConfigurationXML is published, so that
                    // on/off changes can be detected. This only works if the TaskCheckerConfigurationXML
                    // handler updates ServerConfig before Publish returns.
                    bool autoupdateflag = ConfigManager.ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsAutoUpdateRequired;

                    // Duplex counts as on when either the internal or the external flag is set.
                    // This value and the one read after publishing are compared further down.
                    bool duplexStatus = (ConfigManager.ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsInternalDuplexEnabled ||
                                         ConfigManager.ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsExternalDuplexEnabled);

                    NotificationPayLoad.StringValuePayload serverConfigInfo = new NotificationPayLoad.StringValuePayload();
                    serverConfigInfo.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.TaskCheckerConfigurationXML;
                    serverConfigInfo.StringValue = taskConfigtmp.ServerConfig;
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(serverConfigInfo);

                    bool autoupdateflag_new = ConfigManager.ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsAutoUpdateRequired;

                    bool duplexStatus_new = (ConfigManager.ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsInternalDuplexEnabled ||
                                         ConfigManager.ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsExternalDuplexEnabled);

                    // Credentials arrive base64-encoded and are stored in the registry only after
                    // encryption. An empty field clears the stored value. A field that decodes to
                    // an empty string leaves the old value in place.
                    string credentialPayload = taskConfigtmp.Credentials;
                    if (!string.IsNullOrEmpty(credentialPayload))
                    {
                        EncodeDecode encodeDecodeObject = new EncodeDecode();
                        // DecodeFrom64 turns the base64 text back into the plain value, and
                        // Protect then encrypts that value before it is stored.
                        credentialPayload = encodeDecodeObject.DecodeFrom64(credentialPayload);
                        if (!string.IsNullOrEmpty(credentialPayload))
                        {
                            credentialPayload = encryption.Protect(credentialPayload);
                            RegistryClass.RegClassInstance.EditFieldValue("BITSCredential", credentialPayload);
                        }
                    }
                    else
                    {
                        // An empty credentials field from the server removes any stored
                        // credential.
                        RegistryClass.RegClassInstance.EditFieldValue("BITSCredential", string.Empty);
                    }

                    string serviceAccountDomainPayload = taskConfigtmp.ServiceAccountDomain;
                    if (!string.IsNullOrEmpty(serviceAccountDomainPayload))
                    {
                        EncodeDecode encodeDecodeObject = new EncodeDecode();
                        serviceAccountDomainPayload = encodeDecodeObject.DecodeFrom64(serviceAccountDomainPayload);
                        if (!string.IsNullOrEmpty(serviceAccountDomainPayload))
                        {
                            serviceAccountDomainPayload = encryption.Protect(serviceAccountDomainPayload);
                            RegistryClass.RegClassInstance.EditFieldValue("BITSDomain", serviceAccountDomainPayload);
                        }
                    }
                    else
                    {
                        // An empty domain field clears the stored domain, by the same rule as the
                        // credentials.
                        RegistryClass.RegClassInstance.EditFieldValue("BITSDomain", string.Empty);
                    }

                    // JAMConfigNodes is a comma-separated list of property names, for example
                    // "a,b" becomes ["a","b"]. Split never returns null or an empty array. An
                    // empty string gives one empty name, which matches no property in
                    // GetJamConfigChanges.
                    string[] jAMConfigNodes = taskConfigtmp.JAMConfigNodes.Split(',');
                    // The old list is emptied and a new one created, so names from an earlier
                    // reply never mix with the new ones.
                    if (this.jamconfiglist != null)
                    {
                        this.jamconfiglist.Clear();
                        this.jamconfiglist = new List<string>();
                    }
                    else
                    {
                        this.jamconfiglist = new List<string>();
                    }

                    if (jAMConfigNodes != null && jAMConfigNodes.Count() > 0)
                    {
                        for (int index = 0; index < jAMConfigNodes.Length; index++)
                        {
                            // Names are stored exactly as split, with no trimming. For example,
                            // "a, b" stores " b" with a leading space, and GetJamConfigChanges
                            // compares it with that space.
                            this.jamconfiglist.Add(jAMConfigNodes[index]);
                        }
                    }

                    // NotifyToStartEverydayScheduler and NotifyToStopEverydayScheduler are published only when the flag changes,
                    // not on every schedule run.
                    if (autoupdateflag_new && (!autoupdateflag))
                    {
                        // Called with false here, while the unregistered paths pass true. It runs
                        // only when auto-update changes from off to on.
                        configurationManager.NordaVoVersionDetail.ClearVersionInfoList(false);

                        NotificationPayLoad.StringValuePayload downloadStatus = new NotificationPayLoad.StringValuePayload();
                        downloadStatus.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.NotifyToStartEverydayScheduler;
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(downloadStatus);

                    }

                    // A change from on to off publishes the stop payload. An unchanged flag
                    // publishes neither the start nor the stop payload.
                    if (autoupdateflag && (!autoupdateflag_new))
                    {

                        NotificationPayLoad.StringValuePayload downloadStatus = new NotificationPayLoad.StringValuePayload();
                        downloadStatus.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.NotifyToStopEverydayScheduler;
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(downloadStatus);

                    }


                    // Version information is passed on only for a registered client with
                    // auto-update on, and only inside the scheduled day and time window.
                    if (LicenseManager.LicenseManager.LicenseManagerInstance.IsRegistered && autoupdateflag_new != false)
                    {
                        // IsScheduledDayAndTime decides the window. Outside it, only a log line is
                        // written and nothing goes to the downloader.
                        if (ConfigManager.ConfigurationManager.ConfigurationManagerInstance.IsScheduledDayAndTime())
                        {

                            NotificationPayLoad.StringValuePayload downloadStatus = new NotificationPayLoad.StringValuePayload();
                            downloadStatus.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.NotifyVersionInfoToDownloader;
                            // The version text from the reply is passed on unchanged as the
                            // payload's string value.
                            downloadStatus.StringValue = taskConfigtmp.NordavoVersions;

                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Controller:Scheduler(StringValuePayload schedulerPayload): taskConfig.NordavoVersions = " + taskConfigtmp.NordavoVersions);

                            NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(downloadStatus);
                        }
                        else
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:Scheduler(StringValuePayload schedulerPayload): download not started as the current day and time is not matched with scheduled day and time.");
                        }
                    }
                    else
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:Scheduler(StringValuePayload schedulerPayload): autoupdate off or unregistered");
                    }

                    // Duplex changes are ignored while the client is unregistered, even if the
                    // flags changed.
                    if (LicenseManager.LicenseManager.LicenseManagerInstance.IsRegistered)
                    {
                        // Duplex start and stop are also sent only on a change, and only while
                        // registered.
                        if ((!duplexStatus) && duplexStatus_new != false)
                        {
                            //Should start the duplex connection
                            NotificationPayLoad.StringValuePayload startduplexPayload = new NotificationPayLoad.StringValuePayload();
                            startduplexPayload.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.NotifyToDuplexToStart;
                            startduplexPayload.StringValue = string.Empty;

                            NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(startduplexPayload);
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:Scheduler()::Duplex flags are turned on, so starting the duplex connection.");
                        }
                        else if (duplexStatus && (!duplexStatus_new))
                        {
                            //Should stop the duplex connection
                            NotificationPayLoad.StringValuePayload startduplexPayload = new NotificationPayLoad.StringValuePayload();
                            startduplexPayload.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.NotifyToDuplexToStop;
                            startduplexPayload.StringValue = string.Empty;

                            NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(startduplexPayload);
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:Scheduler()::Duplex flags are turned off, so stopping the duplex connection.");
                        }
                        else
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:Scheduler()::Duplex flags are not changed from the config.");
                        }

                    }

                }
                else if (taskConfigtmp.Error.ErrorMessage.Trim() == "UN-REGISTERED")
                {
                    //Instance is not registered in server due to server database reset or server faults.
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:Scheduler(StringValuePayload schedulerPayload): The Instance found to be unregistered at server. Changed the client to unregistered!");
                    // Error text that is neither empty nor UN-REGISTERED matches neither branch.
                    // Nothing is changed, and the run still reports completion below.
                    RegistryClass.RegClassInstance.EditFieldValue("Registered", "N");
                    RegistryClass.RegClassInstance.EditFieldValue("RegistrationKey", string.Empty);
                    RegistryClass.RegClassInstance.EditFieldValue("CustomerID", string.Empty);
                    RegistryClass.RegClassInstance.EditFieldValue("InstanceID", string.Empty);
                    RegistryClass.RegClassInstance.EditFieldValue("AuthorizationKey", string.Empty);
                    RegistryClass.RegClassInstance.EditFieldValue("BITSCredential", string.Empty);
                    RegistryClass.RegClassInstance.EditFieldValue("BITSDomain", string.Empty);

                    //UI should be changed to initial registration UI
                    LicenseManager.LicenseManager.LicenseManagerInstance.Reset();
                    LicenseManager.LicenseManager.LicenseManagerInstance.IsRegistered = false;
                    ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.ClearVersionInfoList(true);

                    NotificationPayLoad.BalloonNotificationPayload payload = new NotificationPayLoad.BalloonNotificationPayload();
                    payload.NotificationType = NotificationPayLoad.BalloonPayloadNotificationType.Information;
                    payload.Message = "The Instance found to be unregistered at server. Changed the client to unregistered!";
                    payload.GeneralpanelVisibleTrueFalse = true;
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.BalloonNotificationPayload>(payload);
                }
                // Close is reached only after the loop succeeded and the reply was handled. Any
                // throw above skips it and leaves the teardown to Abort in finally.
                proxy.Close();
                if (schedulerPayload.CommandInterpreterGuid != string.Empty)
                {
                    NotificationPayLoad.UpdateCommandStatusPayload payLoad = new NotificationPayLoad.UpdateCommandStatusPayload();
                    payLoad.Guid = schedulerPayload.CommandInterpreterGuid;
                    payLoad.CommandStatus = NotificationPayLoad.UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessCompleted;
                    payLoad.Message = "Process Completed";
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.UpdateCommandStatusPayload>(payLoad);
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "End::Controller:Scheduler(StringValuePayload schedulerPayload): Publishing Scheduler");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:Scheduler(StringValuePayload schedulerPayload):" + ex.Message);

                // A failure is reported either to the command interpreter as ProcessFailed or,
                // when no Guid is set, to the user as an error balloon, never both.
                if (schedulerPayload.CommandInterpreterGuid != string.Empty)
                {
                    NotificationPayLoad.UpdateCommandStatusPayload payLoad = new NotificationPayLoad.UpdateCommandStatusPayload();
                    payLoad.Guid = schedulerPayload.CommandInterpreterGuid;
                    payLoad.CommandStatus = NotificationPayLoad.UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessFailed;
                    payLoad.Message = "Error occurred on schedule task";
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.UpdateCommandStatusPayload>(payLoad);
                }
                else
                {
                    NotificationPayLoad.BalloonNotificationPayload payload = new NotificationPayLoad.BalloonNotificationPayload();
                    payload.NotificationType = NotificationPayLoad.BalloonPayloadNotificationType.Error;
                    payload.Message = "Error occurred on schedule task";
                    payload.GeneralpanelVisibleTrueFalse = true;
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.BalloonNotificationPayload>(payload);
                }
                // The rethrow happens on the background thread, after the failure has been
                // reported.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);
            }
            finally
            {
                if (proxy != null)
                {
                    proxy.Abort();
                }
            }

        }

        /// <summary>
        /// This method calls service to send registration key to server
        /// </summary>
        /// <param name="stringValuePayload">JAMRegistrationStatusPayload</param>
        private void SendRegistrationKey(JAMRegistrationStatusPayload stringValuePayload)
        {
            NordaVoClientServiceClient proxy = null;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:SendRegistrationKey(StringValuePayload stringValuePayload)");

                RegistrationStatus regresult = null;
                ProxyInfo objProxyinfo = Utility.UtilityInstance.ProxySetting();
                object jamstatus = null;

                proxy = new NordaVoClientServiceClient();
                proxy = AddProxyCredentials(proxy);

                string clientKey = string.Empty;
                string mgtsversion = string.Empty;
                int installTypeSWOnlyMode = 0;
                string jamRegistrationkey = string.Empty;
                string jamfirstname = string.Empty;
                string jamlastname = string.Empty;
                string jamemail = string.Empty;
                string jamphone = string.Empty;
                string jamnotes = string.Empty;
                // Read before anything is written, so prevRegistration and jamRegistrationStaus
                // describe the state at the start of this run, not after registration.
                string prevRegistration = RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered");
                // Holds the stored InstanceID until a successful registration replaces it with the
                // value from the server.
                string instanceID = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstanceID");
                string jamRegistrationStaus = RegistryClass.RegClassInstance.GetRegistryFieldValue("JAMRegistered");

                //ClientKey
                clientKey = stringValuePayload.DcRegistrationKey.Split('|')[0].Trim();
                // DcRegistrationKey has the form key|customerId; for example, ABC123|42 gives
                // clientKey ABC123 and customerId 42. A value without | or with a non-numeric id
                // throws here, before any server call, and ends in the failure branch.
                int customerId = int.Parse(stringValuePayload.DcRegistrationKey.Split('|')[1].Trim());
                //Version
                mgtsversion = RegistryClass.RegClassInstance.GetRegistryFieldValue("NordaVoVersion").Trim();


                // The connector fields are copied from the payload. They are used only inside the
                // jamstatus block further down.
                jamRegistrationkey = stringValuePayload.JamRegistrationkey;
                jamfirstname = stringValuePayload.JamFirstName;
                jamlastname = stringValuePayload.JamLastName;
                jamemail = stringValuePayload.JamEmail;
                jamphone = stringValuePayload.JamPhone;
                jamnotes = stringValuePayload.JamNotes;

                // Any value other than 1 becomes 0, so an unexpected value registers as install
                // type 0.
                string installTypeSWOnly = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallTypeSWOnly").ToUpper().Trim() == "1" ? "1" : "0";

                // The install-type flag is added to the client key. For example, "ABC123" with
                // install type 1 becomes "ABC123|1".
                string regKey = clientKey + "|" + installTypeSWOnly;

                if (installTypeSWOnly == "1")
                {
                    // Parsed only for install type 1. A non-numeric mode throws and ends the
                    // registration before the server is contacted.
                    installTypeSWOnlyMode = int.Parse(RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallTypeSWOnlyMode").ToUpper().Trim());
                }

                // Called outside any local catch, so an exception raised from NetworkConfiguration
                // ends the registration. Scheduler instead logs such a failure and continues.
                ClientHostServer ClientHostServerConfigData = NetworkConfiguration();
                // With no names in jamconfiglist, as on a first run, this returns an empty list
                // and the task request later sends an empty array.
                List<JAMConfigNodeInfo> JamConfigData = GetJamConfigChanges();

                // The registration loop has its own counter. The task-config loop further down
                // resets it to 0 and gets a fresh set of attempts.
                int retryCount = 0;
                while (true)
                {
                    try
                    {
                        // A client already marked "Y" is not registered again. regresult then
                        // stays null and the whole result block below is skipped.
                        if (prevRegistration.Trim() != "Y")
                        {
                            // regKey carries the install-type suffix and clientKey is the bare
                            // key; the server receives both.
                            regresult = proxy.RegisterClient(regKey, customerId, mgtsversion,
                                installTypeSWOnlyMode, clientKey);
                        }

                        break;
                    }
                    catch (Exception ex)
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:SendRegistrationKey() : Retry number :" + retryCount.ToString() + ":" + ex.Message);
                        retryCount++;
                        if (retryCount > this.retryCount || !IsTransient(ex))
                        {
                            throw;
                        }
                        else
                        {
                            Thread.Sleep(30000);
                        }

                    }
                }


                if (regresult != null)
                {


                    // Only empty text after trimming counts as success. Any other text counts as a
                    // failed registration and is shown to the user.
                    if (regresult.Error.ErrorMessage.Trim() == string.Empty)
                    {
                        var configurationManager = ConfigManager.ConfigurationManager.ConfigurationManagerInstance;

                        // A new registration resets the heartbeat failure count before the new
                        // state is written.
                        RegistryClass.RegClassInstance.EditFieldValue("HeartbeatFailureCount", "0");


                        RegistryClass.RegClassInstance.EditFieldValue("Registered", "Y");
                        RegistryClass.RegClassInstance.EditFieldValue("RegistrationKey", clientKey);
                        // CustomerId and InstanceId are taken from the server reply, not from the
                        // key that was entered.
                        RegistryClass.RegClassInstance.EditFieldValue("CustomerID", regresult.CustomerId.ToString());
                        RegistryClass.RegClassInstance.EditFieldValue("InstanceID", regresult.InstanceId.ToString());

                        // The local copy is updated so that the notes sent with JAMRegisterClient
                        // further down carry the new instance id.
                        instanceID = regresult.InstanceId.ToString();

                        string tpTemp = RegistryClass.RegClassInstance.GetRegistryFieldValue("TrialPeriod");

                        // A missing TrialPeriod counts as 0 days. A non-numeric value throws, and
                        // the registry fields written above are not undone.
                        decimal trialPeriod = decimal.Parse(string.IsNullOrEmpty(tpTemp) ? "0" : tpTemp.Trim());

                        // The trial period is stored in days and turned into seconds. For example,
                        // 30 days gives 30 * 24 * 60 * 60 = 2,592,000.
                        trialPeriod = trialPeriod * 24 * 60 * 60;

                        //Set Trial period 
                        RegistryClass.RegClassInstance.EditFieldValue("TimeRemaining", trialPeriod.ToString());

                        // The in-memory flag is set here. Later handlers test it through
                        // LicenseManagerInstance.IsRegistered.
                        LicenseManager.LicenseManager.LicenseManagerInstance.IsRegistered = true;



                        if (!string.IsNullOrEmpty(regresult.AuthorizationKey))
                        {
                            // The authorization key is encrypted before it is stored. If the
                            // server sends none, the old registry value is left as it is.
                            string authKey = encryption.Protect(regresult.AuthorizationKey);
                            RegistryClass.RegClassInstance.EditFieldValue("AuthorizationKey", authKey);
                        }
                        else
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Error::Controller:SendRegistrationKey() : AuthKey is null or empty");
                        }

                        // Heartbeat, Scheduler and UploadFile read the key from here, so each uses
                        // the new key from its next run.
                        configurationManager.RegistrationKey = clientKey;

                        configurationManager.ServerConfig.IsUnRegistered = false;


                        String uConfigFilePath = String.Empty;
                        // The setting must exist, or ToUpper throws. The path is taken relative to
                        // the application's base directory.
                        uConfigFilePath = ConfigurationManager.AppSettings["ConfigFilePath"].ToUpper();

                        String unregPath = AppDomain.CurrentDomain.BaseDirectory + uConfigFilePath;

                        // ServerConfig.xml is updated only when the config directory exists.
                        // Inside it, FirstOrDefault expects an UnRegistered element to be present.
                        if (Directory.Exists(unregPath))
                        {
                            unregPath = unregPath + @"\ServerConfig.xml";
                            // The file is loaded and saved in place, and only the text of the
                            // UnRegistered element changes.
                            XDocument xdocument = XDocument.Load(unregPath);

                            if (xdocument != null)
                            {
                                XElement xmlUnreg = (from item in xdocument.Descendants("UnRegistered") select item).FirstOrDefault();
                                xmlUnreg.Value = "N";
                                xdocument.Save(unregPath);
                            }
                        }

                        StringValuePayload payload = new StringValuePayload();
                        // RegisterJAMClient does not read its payload, so an empty one is enough.
                        payload.StringValue = string.Empty;


                        // The connector is registered during client registration. Its errors are
                        // handled inside RegisterJAMClient according to that method's own rules.
                        RegisterJAMClient(payload);

                        TaskConfig networkInfoConfigreg = null;
                        retryCount = 0;
                        while (true)
                        {
                            try
                            {
                                // InstanceID is set to 0 before each attempt at the first task
                                // request after registration.
                                ClientHostServerConfigData.InstanceID = 0;
                                // The bare clientKey is sent here, without the install-type suffix
                                // used for RegisterClient. The network and config data collected
                                // before registration go with it.
                                networkInfoConfigreg = proxy.GetTaskConfig(clientKey, ClientHostServerConfigData, JamConfigData.ToArray());

                                break;
                            }
                            catch (Exception ex)
                            {
                                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:SendRegistrationKey() : Retry number :" + retryCount.ToString() + ":" + ex.Message);
                                retryCount++;
                                if (retryCount > this.retryCount || !IsTransient(ex))
                                {
                                    throw;
                                }
                                else
                                {
                                    Thread.Sleep(30000);
                                }
                            }
                        }


                        // The server can still answer "UN-REGISTERED" right after a successful
                        // registration. In that case the registration just stored is cleared
                        // again.
                        if (networkInfoConfigreg.Error.ErrorMessage.Trim() == "UN-REGISTERED")
                        {
                            //Instance is not registered in server due to server database reset or server faults.
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:Scheduler(StringValuePayload schedulerPayload): The Instance found to be unregistered at server. Changed the client to unregistered!");
                            RegistryClass.RegClassInstance.EditFieldValue("Registered", "N");
                            RegistryClass.RegClassInstance.EditFieldValue("RegistrationKey", string.Empty);
                            RegistryClass.RegClassInstance.EditFieldValue("CustomerID", string.Empty);
                            RegistryClass.RegClassInstance.EditFieldValue("InstanceID", string.Empty);
                            RegistryClass.RegClassInstance.EditFieldValue("AuthorizationKey", string.Empty);
                            // This branch resets the heartbeat counter to 0 and does not touch
                            // BITSCredential or BITSDomain.
                            RegistryClass.RegClassInstance.EditFieldValue("HeartbeatFailureCount", "0");

                            //UI should be changed to initial registration UI
                            LicenseManager.LicenseManager.LicenseManagerInstance.Reset();
                            LicenseManager.LicenseManager.LicenseManagerInstance.IsRegistered = false;
                            ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.ClearVersionInfoList(true);

                            NotificationPayLoad.BalloonNotificationPayload payload1 = new NotificationPayLoad.BalloonNotificationPayload();
                            payload1.NotificationType = NotificationPayLoad.BalloonPayloadNotificationType.Information;
                            payload1.Message = "The Instance found to be unregistered at server. Changed the client to unregistered!";
                            payload1.GeneralpanelVisibleTrueFalse = true;
                            NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.BalloonNotificationPayload>(payload1);
                        }
                        else if (networkInfoConfigreg.Error.ErrorMessage.Trim() == string.Empty)
                        {

                            NotificationPayLoad.StringValuePayload serverConfigInfo = new NotificationPayLoad.StringValuePayload();
                            serverConfigInfo.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.TaskCheckerConfigurationXML;
                            serverConfigInfo.StringValue = networkInfoConfigreg.ServerConfig;
                            // As in Scheduler, the task-checker handler is expected to update
                            // ServerConfig while this Publish runs. The duplex and auto-update
                            // checks below read ServerConfig afterwards.
                            NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(serverConfigInfo);


                            string serviceAccountPayload = networkInfoConfigreg.Credentials;
                            // Unlike in Scheduler, an empty field here leaves the stored
                            // credential unchanged instead of clearing it.
                            if (!string.IsNullOrEmpty(serviceAccountPayload))
                            {
                                EncodeDecode encodeDecodeObject = new EncodeDecode();
                                serviceAccountPayload = encodeDecodeObject.DecodeFrom64(serviceAccountPayload);
                                if (!string.IsNullOrEmpty(serviceAccountPayload))
                                {
                                    serviceAccountPayload = encryption.Protect(serviceAccountPayload);
                                    RegistryClass.RegClassInstance.EditFieldValue("BITSCredential", serviceAccountPayload);
                                }
                            }


                            string serviceAccountDomainPayload = networkInfoConfigreg.ServiceAccountDomain;
                            if (!string.IsNullOrEmpty(serviceAccountDomainPayload))
                            {
                                EncodeDecode encodeDecodeObject = new EncodeDecode();
                                serviceAccountDomainPayload = encodeDecodeObject.DecodeFrom64(serviceAccountDomainPayload);
                                if (!string.IsNullOrEmpty(serviceAccountDomainPayload))
                                {
                                    serviceAccountDomainPayload = encryption.Protect(serviceAccountDomainPayload);
                                    RegistryClass.RegClassInstance.EditFieldValue("BITSDomain", serviceAccountDomainPayload);
                                }
                            }

                            // After a new registration the version list is cleared, so that
                            // versions are compared again from scratch.
                            ConfigManager.ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.ClearVersionInfoList(true);

                            // Duplex is started when either flag is on. There is no
                            // before-and-after comparison as in Scheduler.
                            if (ConfigManager.ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsInternalDuplexEnabled ||
                                ConfigManager.ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsExternalDuplexEnabled)
                            {
                                NotificationPayLoad.StringValuePayload startduplexPayload = new NotificationPayLoad.StringValuePayload();
                                startduplexPayload.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.NotifyToDuplexToStart;
                                startduplexPayload.StringValue = string.Empty;

                                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(startduplexPayload);
                            }
                            else
                            {
                                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:SendRegistrationKey()::Duplex flags are not enabled so not starting the conenction.");
                            }

                            // IsRegistered was set to true earlier in this branch, so here the
                            // auto-update flag is what decides.
                            if (LicenseManager.LicenseManager.LicenseManagerInstance.IsRegistered &&
                                ConfigManager.ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsAutoUpdateRequired)
                            {
                                if (ConfigManager.ConfigurationManager.ConfigurationManagerInstance.IsScheduledDayAndTime())
                                {

                                    NotificationPayLoad.StringValuePayload downloadStatus = new NotificationPayLoad.StringValuePayload();
                                    downloadStatus.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.NotifyVersionInfoToDownloader;
                                    downloadStatus.StringValue = networkInfoConfigreg.NordavoVersions;

                                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Controller:Scheduler(StringValuePayload schedulerPayload): taskConfig.NordavoVersions = " + networkInfoConfigreg.NordavoVersions);

                                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(downloadStatus);
                                }
                                else
                                {
                                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:Scheduler(StringValuePayload schedulerPayload): download not started as the current day and time is not matched with scheduled day and time.");
                                }
                                // StartDownload and NotifyToStartEverydayScheduler are published even outside the
                                // scheduled window. Only the NotifyVersionInfoToDownloader payload depends on the
                                // window.
                                NotificationPayLoad.StringValuePayload startDownload = new NotificationPayLoad.StringValuePayload();
                                startDownload.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.StartDownload;
                                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(startDownload);

                                NotificationPayLoad.StringValuePayload startAutoUpdate = new NotificationPayLoad.StringValuePayload();
                                startAutoUpdate.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.NotifyToStartEverydayScheduler;
                                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(startAutoUpdate);
                            }
                        }
                    }
                    else
                    {
                        // When registration fails, every stored registration value is cleared, so
                        // the client returns to the unregistered state.
                        RegistryClass.RegClassInstance.EditFieldValue("Registered", "N");
                        RegistryClass.RegClassInstance.EditFieldValue("RegistrationKey", string.Empty);
                        RegistryClass.RegClassInstance.EditFieldValue("CustomerID", string.Empty);
                        RegistryClass.RegClassInstance.EditFieldValue("InstanceID", string.Empty);
                        RegistryClass.RegClassInstance.EditFieldValue("AuthorizationKey", string.Empty);
                        RegistryClass.RegClassInstance.EditFieldValue("BITSCredential", string.Empty);
                        RegistryClass.RegClassInstance.EditFieldValue("BITSDomain", string.Empty);
                        RegistryClass.RegClassInstance.EditFieldValue("HeartbeatFailureCount", "0");

                        //UI should be changed to initial registration UI
                        LicenseManager.LicenseManager.LicenseManagerInstance.Reset();
                        LicenseManager.LicenseManager.LicenseManagerInstance.IsRegistered = false;

                        NotificationPayLoad.BalloonNotificationPayload payload = new NotificationPayLoad.BalloonNotificationPayload();
                        payload.NotificationType = NotificationPayLoad.BalloonPayloadNotificationType.Error;
                        // The trimmed server error text is appended to the fixed message, so the
                        // user sees the reason the server gave.
                        payload.Message = "Error occurred while trying to register. " + regresult.Error.ErrorMessage.Trim();
                        payload.GeneralpanelVisibleTrueFalse = true;
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.BalloonNotificationPayload>(payload);
                    }

                    // RegistrationStatusForClient carries the server's error text. An empty string means success.
                    NotificationPayLoad.StringValuePayload regstatus = new NotificationPayLoad.StringValuePayload();
                    regstatus.StringValue = regresult.Error.ErrorMessage.Trim();
                    regstatus.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.RegistrationStatusForClient;
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(regstatus);


                }

                if (jamstatus != null)
                {

                    // The connector reply is compared as upper-cased text, so ok, Ok and OK all
                    // count as success.
                    if (jamstatus.ToString().ToUpper() == "OK")
                    {
                        RegistryClass.RegClassInstance.EditFieldValue("JAMRegistered", "Y");
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "::Controller:SendRegistrationKey:JAM Registered Successfully. JAM Status:" + jamstatus.ToString());

                        // The connector receives the registration details from the payload before
                        // the server is updated.
                        connectorclient.UpdateRegResponse(jamRegistrationkey, jamfirstname, jamlastname, jamemail, jamphone, jamnotes);


                        RegistrationRequest registrationrequest = new RegistrationRequest();
                        // The new RegistrationRequest is replaced at once by the one the helper
                        // returns. The helper returns a non-null object whenever it completes.
                        registrationrequest = GetJAMRegistrationDetail();
                        if (registrationrequest != null)
                        {

                            // The instance id is added to the notes after "|", for example
                            // "notes|17".
                            proxy.JAMRegisterClient(jamRegistrationkey, jamfirstname, jamlastname, jamemail, jamphone, jamnotes + "|" + instanceID, registrationrequest.ConnectorId, registrationrequest.ConnectorGUID);
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:SendRegistrationKey(JAMRegistrationStatusPayload stringValuePayload): updated JAM Registration Info to DC backend. ");

                        }


                    }
                    else
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:SendRegistrationKey(JAMRegistrationStatusPayload stringValuePayload): Error occurred while trying to register JAMC. ");
                    }


                    JAMRegistrationStatusPayload jamvalue = new JAMRegistrationStatusPayload();
                    // The status text is trimmed but keeps its case.
                    jamvalue.JamStatus = jamstatus.ToString().Trim();
                    jamvalue.JAMRegistrationPayloadEnum = JAMRegistrationStatusPayloadEnum.RegistrationStatusForJAM;

                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<JAMRegistrationStatusPayload>(jamvalue);

                }
                else if (jamRegistrationStaus.Trim() != "Y")
                {
                    // Reached when there is no connector reply and JAMRegistered was not Y at the
                    // start of the run. The empty status tells subscribers that no connector
                    // result is available.
                    JAMRegistrationStatusPayload jamvalue = new JAMRegistrationStatusPayload();
                    jamvalue.JamStatus = string.Empty;
                    jamvalue.JAMRegistrationPayloadEnum = JAMRegistrationStatusPayloadEnum.RegistrationStatusForJAM;

                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<JAMRegistrationStatusPayload>(jamvalue);

                    // A registered client whose JAM connector is still not registered (read afresh, since the
                    // registration above may have registered it) registers it now, and the JAM timer tries again until it is.
                    if (RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim() == "Y" &&
                        RegistryClass.RegClassInstance.GetRegistryFieldValue("JAMRegistered").Trim() != "Y")
                    {
                        NotificationPayLoad.StringValuePayload registerJAMClient = new NotificationPayLoad.StringValuePayload();
                        registerJAMClient.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.RegisterJAMClient;
                        // RegisterJAMClient is subscribed on the publisher's thread, so this
                        // Publish runs a registration attempt on this thread. The timer payload
                        // below is published only after that attempt returns.
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(registerJAMClient);

                        NotificationPayLoad.StringValuePayload startJamTimer = new NotificationPayLoad.StringValuePayload();
                        startJamTimer.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.NotifyControllertoStartJamTimer;
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(startJamTimer);
                    }
                }

                // Close is reached only when every step above succeeded. Otherwise finally aborts
                // the client.
                proxy.Close();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "End::Controller:SendRegistrationKey(StringValuePayload stringValuePayload)");
            }
            catch (Exception ex)
            {
                // Registration-status subscribers first get a fixed non-empty text, which marks
                // the run as failed, and then the balloon is shown.
                NotificationPayLoad.StringValuePayload regstatus = new NotificationPayLoad.StringValuePayload();
                regstatus.StringValue = "Error occurred while trying to register";
                regstatus.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.RegistrationStatusForClient;
                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(regstatus);

                NotificationPayLoad.BalloonNotificationPayload payload = new NotificationPayLoad.BalloonNotificationPayload();
                payload.NotificationType = NotificationPayLoad.BalloonPayloadNotificationType.Error;
                payload.Message = "Error occurred while trying to register";
                payload.GeneralpanelVisibleTrueFalse = true;
                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.BalloonNotificationPayload>(payload);

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Exception::Controller:SendRegistrationKey() : " + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);
            }

            finally
            {
                if (proxy != null)
                {
                    proxy.Abort();
                }
            }

        }

        /// <summary>
        /// This method calls service to update NotificationInfo 
        /// </summary>
        /// <param name="notificationInfo">NotificationInfo</param>
        private void UpdateNotificationInfoToServer(NotificationInfo notificationInfo)
        {
            NordaVoClientServiceClient proxy = null;

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:UpdateNotificationInfoToServer(NotificationInfo)");

                proxy = new NordaVoClientServiceClient();
                proxy = AddProxyCredentials(proxy);
                TaskInfoContract taskInfo = new TaskInfoContract();
                // Translator converts each client-side enum to the matching service contract enum.
                taskInfo.ModuleName = Translator.TranslatorInstance.ConvertModuleEnumToModuleContractEnum(notificationInfo.ModuleName);
                taskInfo.NotificationErrorType = Translator.TranslatorInstance.ConvertNotificationErrorEnumToContractEnum(notificationInfo.ErrorInfo);
                taskInfo.NotificationInformationType =
                    Translator.TranslatorInstance.ConvertNotificationInfoEnumToContractEnum(notificationInfo.NotificationInfoType);
                taskInfo.NotificationEventType = Translator.TranslatorInstance.ConvertNotificationEventEnumToContractEnum(notificationInfo.NotificationEventType);
                // The message and version number are copied unchanged.
                taskInfo.Message = notificationInfo.Message;
                taskInfo.VersionNumber = notificationInfo.VersionNumber;
                // A null registration key is sent as an empty string.
                string regKey = ConfigManager.ConfigurationManager.ConfigurationManagerInstance.RegistrationKey == null ? string.Empty : ConfigManager.ConfigurationManager.ConfigurationManagerInstance.RegistrationKey;

                // The key is set on the contract and is also passed to NotifyInfoOrError as a
                // separate argument.
                taskInfo.RegistrationKey = regKey;

                int retryCount = 0;

                while (true)
                {
                    try
                    {
                        proxy.NotifyInfoOrError(taskInfo, regKey);
                        break;
                    }
                    catch (Exception ex)
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:UpdateNotificationInfoToServer(NotificationInfo notificationInfo) : Retry number :" + retryCount.ToString() + ":" + ex.Message);
                        retryCount++;
                        if (retryCount > this.retryCount || !IsTransient(ex))
                        {
                            throw;
                        }
                        else
                        {
                            Thread.Sleep(30000);
                        }
                    }
                }

                proxy.Close();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "End::Controller:UpdateNotificationInfoToServer(NotificationInfo)");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:UpdateNotificationInfoToServer(NotificationInfo) : " + ex.Message);
                // A failed notification is reported with a balloon, not with another
                // NotificationInfo, so a failure here does not publish back into this same
                // handler.
                NotificationPayLoad.BalloonNotificationPayload payload = new NotificationPayLoad.BalloonNotificationPayload();
                payload.NotificationType = NotificationPayLoad.BalloonPayloadNotificationType.Error;
                payload.Message = "Error occurred on updating the task status to server";
                payload.GeneralpanelVisibleTrueFalse = true;
                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.BalloonNotificationPayload>(payload);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);

            }
            finally
            {
                if (proxy != null)
                {
                    proxy.Abort();
                }
            }
        }

        /// <summary>
        /// This method calls service to update the command status
        /// </summary>
        /// <param name="stringValuePayload">StringValuePayload</param>
        private void UpdateCommandStatus(StringValuePayload stringValuePayload)
        {
            NordaVoClientServiceClient proxy = null;

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:UpdateCommandStatus");

                proxy = new NordaVoClientServiceClient();
                proxy = AddProxyCredentials(proxy);

                // For this payload kind, StringValue carries the command Guid. Both it and
                // CommandResultXmlString must be non-null, or Trim throws and the failure balloon
                // is shown.
                string commandGuid = stringValuePayload.StringValue.Trim();

                string commandResultXML = stringValuePayload.CommandResultXmlString.Trim();
                // Read at call time, so the status goes out with whatever key is configured at
                // that moment.
                string regKey = ConfigManager.ConfigurationManager.ConfigurationManagerInstance.RegistrationKey;


                int retryCount = 0;

                while (true)
                {
                    try
                    {
                        // The Guid, the result XML and the key go in one call, and each retry
                        // repeats the whole call.
                        proxy.UpdateCommandStatus(commandGuid, commandResultXML, regKey);
                        break;
                    }
                    catch (Exception ex)
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:UpdateCommandStatus : Retry number :" + retryCount.ToString() + ":" + ex.Message);
                        retryCount++;
                        if (retryCount > this.retryCount || !IsTransient(ex))
                        {
                            throw;
                        }
                        else
                        {
                            Thread.Sleep(30000);
                        }
                    }
                }
                proxy.Close();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "End::Controller:UpdateCommandStatus");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:UpdateCommandStatus : " + ex.Message);
                NotificationPayLoad.BalloonNotificationPayload payload = new NotificationPayLoad.BalloonNotificationPayload();
                payload.NotificationType = NotificationPayLoad.BalloonPayloadNotificationType.Error;
                payload.Message = "Error occurred on updating command status to server!";
                payload.GeneralpanelVisibleTrueFalse = true;
                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.BalloonNotificationPayload>(payload);
                // DoNotThrow keeps a failed status update from throwing back into the code that
                // published it, which runs on the publisher's thread.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.DoNotThrow);
            }
            finally
            {
                if (proxy != null)
                {
                    proxy.Abort();
                }
            }

        }

        /// <summary>
        /// Asks the connector for its current registration details and republishes them as a
        /// NotifyJAMRegistrationDetail payload; the incoming payload is not read. When the
        /// connector has no data, the payload goes out with only its kind set. A failure is logged
        /// and passed to HandleException with ReThrow.
        /// </summary>
        private void GetJAMRegistrationDetail(StringValuePayload stringvalue)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:GetJAMRegistrationDetail(StringValuePayload stringvalue)");
                connectorclient.GetJAMRegDetail();

                JAMRegistrationStatusPayload jamvalue = new JAMRegistrationStatusPayload();
                // A null RegistrationRequestData leaves the key, name, email, phone and notes
                // fields unset instead of failing.
                if (connectorclient.RegistrationRequestData != null)
                {
                    jamvalue.JamRegistrationkey = connectorclient.RegistrationRequestData.RegistrationKey;
                    jamvalue.JamFirstName = connectorclient.RegistrationRequestData.FirstName;
                    jamvalue.JamLastName = connectorclient.RegistrationRequestData.LastName;
                    jamvalue.JamEmail = connectorclient.RegistrationRequestData.Email;
                    jamvalue.JamPhone = connectorclient.RegistrationRequestData.Phone;
                    jamvalue.JamNotes = connectorclient.RegistrationRequestData.Notes;
                }

                jamvalue.JAMRegistrationPayloadEnum = JAMRegistrationStatusPayloadEnum.NotifyJAMRegistrationDetail;

                // Its subscription uses the publisher's thread, so this payload is published on
                // the thread that called this handler.
                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<JAMRegistrationStatusPayload>(jamvalue);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "End::Controller:GetJAMRegistrationDetail(StringValuePayload stringvalue)");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:GetJAMRegistrationDetail(StringValuePayload stringvalue) : " + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);
            }
        }
        /// <summary>
        /// Method to get the client JAM Registration key on receiving 1st time JAM start
        /// or coming back online
        /// </summary>
        /// <returns>returns registration key as a string</returns>
        private string GetJAMRegistrationKey()
        {
            NordaVoClientServiceClient proxy = null;
            string regKeyJam = string.Empty;
            // The sleep time depends on the outcome: 2 seconds after an empty key and 5 seconds
            // after a transient error.
            int sleepTime = 5000;

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:GetJAMRegistrationKey()");

                proxy = new NordaVoClientServiceClient();

                // The CustomerID value is what is sent here. If it is empty or not a number,
                // int.Parse throws before any call.
                int instanceID = int.Parse(RegistryClass.RegClassInstance.GetRegistryFieldValue("CustomerID"));

                // One counter covers both empty replies and transient failures, so any mix of the
                // two shares the same limit.
                int retryCount = 0;

                while (true)
                {
                    try
                    {
                        // The server is asked for the connector registration key that belongs to
                        // the CustomerID value read above.
                        regKeyJam = proxy.GetJAMRegistrationKeyforClient(instanceID);
                        if (!string.IsNullOrEmpty(regKeyJam) && regKeyJam != null)
                        {
                            // The key is cached with a timestamp, for example
                            // "KEY|<DateTime.Now.ToString()>". RegisterJAMClient reads the
                            // timestamp back with Convert.ToDateTime, which expects the same
                            // culture format.
                            RegistryClass.RegClassInstance.EditFieldValue("JAMCRegistrationKey",
                                regKeyJam + "|" + DateTime.Now.ToString());

                            // A good reply breaks out before the sleep at the end of the loop, so
                            // no delay follows success.
                            break;
                        }
                        else
                        {
                            // An empty key is retried without throwing. The counter goes from 0 to
                            // 4, so there are 5 calls at most, and then an empty string is
                            // returned.
                            if (retryCount > this.retryCount)
                            {
                                // This break also comes before the sleep, so the empty-reply path
                                // sleeps at most four times, 4 x 2 seconds = 8 seconds, before
                                // returning the empty string.
                                break;
                            }
                            else
                            {
                                // if we dont get registration key, which means there is an issue on server.
                                // so just end the loop, and check again..
                                sleepTime = 2000;
                                retryCount++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:GetJAMRegistrationKey() : Retry number :" + retryCount.ToString() + ":" + ex.Message);
                        retryCount++;
                        // A non-transient error, or a transient one once the counter passes 3, is
                        // rethrown to the outer catch.
                        if (retryCount > this.retryCount || !IsTransient(ex))
                        {
                            throw;
                        }
                        else
                        {
                            sleepTime = 5000;
                        }
                    }
                    
                    // Runs after every unsuccessful pass. The delay is 2 or 5 seconds, depending
                    // on which path last set sleepTime.
                    Thread.Sleep(sleepTime);

                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "End::Controller:GetJAMRegistrationKey()");

                proxy.Close();

                // The caller gets the key, or an empty string when the server never supplied one
                // within the allowed attempts.
                return regKeyJam;
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:GetJAMRegistrationKey() : " + ex.Message);
                throw ex;
            }

            finally
            {
                if (proxy != null)
                {
                    proxy.Abort();
                }
            }
        }

        /// <summary>
        /// Register JAM Client with key file
        /// </summary>
        /// <param name="stringvalue"></param>
        private void RegisterJAMClient(StringValuePayload stringvalue)
        {
            //Previous JAM registration state
            string prevJamRegistration = RegistryClass.RegClassInstance.GetRegistryFieldValue("JAMRegistered");

            NordaVoClientServiceClient proxy = null;
            // Appended to the notes text; for example, InstanceID 17 gives "Registered from DC
            // Client|17".
            string instanceID = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstanceID");
            // Cached key and timestamp written by GetJAMRegistrationKey. This method empties it
            // after a successful registration or a null connector reply.
            string regKeyJam = RegistryClass.RegClassInstance.GetRegistryFieldValue("JAMCRegistrationKey");

            // JAMKeyValidationinDays must be a number. A missing setting throws here, before the
            // try block.
            int daysVal = Convert.ToInt32(ConfigurationManager.AppSettings["JAMKeyValidationinDays"].ToString());
            object jamstatus = null;
            string regKey = string.Empty;
            bool isRegravetoChangeUI = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:RegisterJAMClient(StringValuePayload stringvalue)");

                proxy = new NordaVoClientServiceClient();

                try
                {
                    // An empty cache always leads to a server request for a new key.
                    if (string.IsNullOrEmpty(regKeyJam))
                    {
                        regKey = GetJAMRegistrationKey();

                    }
                    else
                    {
                        // The cached value has the form "key|timestamp". A value without "|" is
                        // treated as having no timestamp, and a new key is fetched.
                        string[] regKeysWithTimeStamp = regKeyJam.Split('|');

                        // Count() > 1 means at least one | was found. Any parts after the
                        // timestamp are ignored.
                        if (regKeysWithTimeStamp != null && regKeysWithTimeStamp.Count() > 1)
                        {

                            DateTime dt = DateTime.Now;

                            // The age is the current time minus the stored time. A timestamp in
                            // the future gives a negative age, which never exceeds daysVal, so
                            // that key is reused.
                            TimeSpan timespan = dt - (Convert.ToDateTime(regKeysWithTimeStamp[1]));

                            // TotalDays is rounded to the nearest whole day with banker's
                            // rounding, so 2.5 becomes 2. A key is reused while its rounded age is
                            // at most daysVal. For example, with a limit of 7 days, a key 8 days
                            // old is fetched again.
                            int days = Convert.ToInt32(timespan.TotalDays);
                            if (days > daysVal)
                            {
                                regKey = GetJAMRegistrationKey();

                            }
                            else
                            {
                                // TrimEnd removes trailing whitespace from the cached key before
                                // it is reused.
                                regKey = regKeysWithTimeStamp[0].TrimEnd();
                            }

                        }

                        else
                        {
                            regKey = GetJAMRegistrationKey();

                        }

                    }

                }

                catch (Exception ex)
                {
                    // A failed key fetch is reported as a TransientError NotificationInfo.
                    // UpdateNotificationInfoToServer sends it to the server on a background
                    // thread.
                    NotificationInfo notificationInfo = new NotificationInfo()
                    {
                        ModuleName = ClientModuleName.ClientService
                        , NotificationEventType = NotificationEventType.Error
                        , ErrorInfo = NotificationErrorType.TransientError
                        , Message = "Unable to get JAM Registration Key."
                    };
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationInfo>(notificationInfo);

                    // This flag stops the catch below from sending a second notification for a
                    // failed key fetch, since one was already published above.
                    isRegravetoChangeUI = true;

                    throw ex;
                }

                // The server is told about the registration first with empty connector details.
                // After the connector accepts it, the same call is repeated with the connector id
                // and GUID.
                proxy.JAMRegisterClient(regKey, string.Empty, string.Empty, string.Empty, string.Empty, "Registered from DC Client|" + instanceID, string.Empty, string.Empty);

                // The connector receives the same key and notes. Its reply object, which may be
                // null, decides the outcome below.
                jamstatus = connectorclient.Response(regKey, string.Empty, string.Empty, string.Empty, string.Empty, "Registered from DC Client|" + instanceID);


                if (jamstatus != null)
                {
                    if (jamstatus.ToString().ToUpper() == "OK")
                    {
                        // Setting JAMRegistered to Y is what makes TimerCallback stop the retry
                        // timer on its next tick.
                        RegistryClass.RegClassInstance.EditFieldValue("JAMRegistered", "Y");

                        // The cached key is cleared after a successful registration, so a later
                        // registration always fetches a fresh key.
                        RegistryClass.RegClassInstance.EditFieldValue("JAMCRegistrationKey", string.Empty);

                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "::Controller:RegisterJAMClient:JAM Registered Successfully. JAM Status:" + jamstatus.ToString());
                        NotificationInfo notificationInfo = new NotificationInfo()
                        {
                            ModuleName = ClientModuleName.ClientService
                            , NotificationEventType = NotificationEventType.Information
                            , ErrorInfo = NotificationErrorType.NoError
                            , Message = "JAMC registered successfully."
                        };
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationInfo>(notificationInfo);

                        RegistrationRequest registrationrequest = new RegistrationRequest();
                        // The connector is asked for its details again, so that the id and GUID it
                        // now reports can be sent to the server in a second JAMRegisterClient
                        // call.
                        registrationrequest = GetJAMRegistrationDetail();
                        if (registrationrequest != null)
                        {
                            proxy.JAMRegisterClient(regKey, string.Empty, string.Empty, string.Empty, string.Empty, "Registered from DC Client|" + instanceID,registrationrequest.ConnectorId,registrationrequest.ConnectorGUID);
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Controller:RegisterJAMClient(StringValuePayload stringvalue): updated JAM Registration Info to DC backend. ");

                        }
                    }
                    else
                    {
                        // Any reply other than OK is logged and reported along with the reply
                        // text. JAMRegistered and the cached key are left unchanged.
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Exception::Controller:RegisterJAMClient(StringValuePayload stringvalue) : Unable to register JAMC. JAM Status:" + jamstatus.ToString());
                        NotificationInfo notificationInfo = new NotificationInfo()
                        {
                            ModuleName = ClientModuleName.ClientService
                            , NotificationEventType = NotificationEventType.Error
                            , ErrorInfo = NotificationErrorType.TransientError
                            , Message = "Unable to register JAMC." + jamstatus.ToString()
                        };
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationInfo>(notificationInfo);
                    }
                    // The status is published for OK and non-OK replies alike.
                    // SendRegistrationKey's filter does not accept RegistrationStatusForJAM, so
                    // this payload does not re-enter it.
                    JAMRegistrationStatusPayload jamvalue = new JAMRegistrationStatusPayload();
                    jamvalue.JamStatus = jamstatus.ToString().Trim();
                    jamvalue.JAMRegistrationPayloadEnum = JAMRegistrationStatusPayloadEnum.RegistrationStatusForJAM;

                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<JAMRegistrationStatusPayload>(jamvalue);

                }
                else
                {
                    // When the connector gives no response, an empty status is sent only if the
                    // connector was not registered before. The cached key is always cleared so
                    // that the next attempt fetches a new one.
                    if (prevJamRegistration.Trim() != "Y")
                    {
                        JAMRegistrationStatusPayload jamvalue = new JAMRegistrationStatusPayload();
                        jamvalue.JamStatus = string.Empty;
                        jamvalue.JAMRegistrationPayloadEnum = JAMRegistrationStatusPayloadEnum.RegistrationStatusForJAM;

                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<JAMRegistrationStatusPayload>(jamvalue);
                    }
                    RegistryClass.RegClassInstance.EditFieldValue("JAMCRegistrationKey", string.Empty);

                    NotificationInfo notificationInfo = new NotificationInfo()
                    {
                        ModuleName = ClientModuleName.ClientService
                        , NotificationEventType = NotificationEventType.Error
                        , ErrorInfo = NotificationErrorType.TransientError
                        , Message = "Error occured while trying to register JAMC. JAM response is null." + Convert.ToString(jamstatus)
                    };
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationInfo>(notificationInfo);
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Exception::Controller:RegisterJAMClient(StringValuePayload stringvalue) : Error occured while trying to register JAMC." + Convert.ToString(jamstatus));
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the rethrown key-fetch error, is logged here and passed
                // to HandleException with ReThrow.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:RegisterJAMClient(StringValuePayload stringvalue) : Exception occured while trying to register JAMC." + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);

                if (!isRegravetoChangeUI)
                {
                    NotificationInfo notificationInfo = new NotificationInfo()
                    {
                        ModuleName = ClientModuleName.ClientService
                        , NotificationEventType = NotificationEventType.Error
                        , ErrorInfo = NotificationErrorType.TransientError
                        , Message = "JAMC Registraion failed. Error occured while trying to register JAMC." + Convert.ToString(jamstatus)
                    };
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationInfo>(notificationInfo);
                }
            }
            finally
            {
                if (proxy != null)
                {
                    proxy.Abort();
                }
            }
        }

        /// <summary>
        /// Method to get JAM Registration information from JAM
        /// </summary>
        /// <returns>RegistrationRequest</returns>
        private RegistrationRequest GetJAMRegistrationDetail()
        {
            // Returns the details as a RegistrationRequest instead of publishing them.
            // SendRegistrationKey and RegisterJAMClient take ConnectorId and ConnectorGUID from
            // the result.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:GetJAMRegistrationDetail()");
                connectorclient.GetJAMRegDetail();

                // A new object is returned even when the connector has no data, so callers get
                // empty fields rather than null.
                RegistrationRequest requestValue = new RegistrationRequest();
                if (connectorclient.RegistrationRequestData != null)
                {
                    requestValue.RegistrationKey = connectorclient.RegistrationRequestData.RegistrationKey;
                    requestValue.FirstName = connectorclient.RegistrationRequestData.FirstName;
                    requestValue.LastName = connectorclient.RegistrationRequestData.LastName;
                    requestValue.Email = connectorclient.RegistrationRequestData.Email;
                    requestValue.Phone = connectorclient.RegistrationRequestData.Phone;
                    requestValue.Notes = connectorclient.RegistrationRequestData.Notes;
                    requestValue.ConnectorId = connectorclient.RegistrationRequestData.ConnectorId;
                    requestValue.ConnectorGUID = connectorclient.RegistrationRequestData.ConnectorGUID;
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "End::Controller:GetJAMRegistrationDetail()");
                return requestValue;
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:GetJAMRegistrationDetail : " + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);
                throw ex;

            }
        }
    
        /// <summary>
        /// Method to get JAM Version and State Information from JAMC
        /// </summary>
        /// <param name="stringvalue"></param>
        private void GetJAMVersionStateDetail(StringValuePayload stringvalue)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:GetJAMVersionStateDetail()");
                // Fills connectorclient.ConnectorStateData, which is read on the next lines.
                // Heartbeat makes the same call from its own background thread.
                connectorclient.GetJAMStateDetail();

                JAMRegistrationStatusPayload jamvalue = new JAMRegistrationStatusPayload();
                if (connectorclient.ConnectorStateData != null)
                {
                    jamvalue.JamVersion = connectorclient.ConnectorStateData.Version;
                    // The version and status are passed on exactly as the connector reports them.
                    jamvalue.JamStatus = connectorclient.ConnectorStateData.Status;
                }
                else
                {
                    // A null state is reported as "ServiceNotStarted".
                    jamvalue.JamStatus = "ServiceNotStarted";
                }

                jamvalue.JAMRegistrationPayloadEnum = JAMRegistrationStatusPayloadEnum.NotifyJAMVersionStateDetail;


                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<JAMRegistrationStatusPayload>(jamvalue);

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:GetJAMVersionStateDetail()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:GetJAMVersionStateDetail : " + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);
            }
        }

        /// <summary>
        /// Update JAM Proxy
        /// </summary>
        /// <param name="stringvalue"></param>
        private void UpdateJAMProxyDetails(StringValuePayload stringvalue)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:UpdateJAMProxyDetails()");
                // The connector reply is an HTTP response. A null reply and a non-success status
                // code are handled the same way.
                var response = connectorclient.UpdateProxyDetails();
                if (response == null || !response.IsSuccessStatusCode)
                {
                    NotificationPayLoad.BalloonNotificationPayload payload = new NotificationPayLoad.BalloonNotificationPayload();
                    // The message is shown as Information, not Error, and the method then ends
                    // normally.
                    payload.NotificationType = NotificationPayLoad.BalloonPayloadNotificationType.Information;
                    payload.Message = "Unable to communicate using current proxy, please ensure to use correct proxy.";
                    payload.GeneralpanelVisibleTrueFalse = true;
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.BalloonNotificationPayload>(payload);
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "End::Controller:UpdateJAMProxyDetails()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:UpdateJAMProxyDetails : " + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);
                NotificationPayLoad.BalloonNotificationPayload payload = new NotificationPayLoad.BalloonNotificationPayload();
                payload.NotificationType = NotificationPayLoad.BalloonPayloadNotificationType.Error;
                payload.Message = "Error occurred while trying to apply proxy to JAMC.";
                payload.GeneralpanelVisibleTrueFalse = true;
                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.BalloonNotificationPayload>(payload);
            }
        }

        /// <summary>
        /// Start JAM Timer with the interval specified in the application settings
        /// </summary>
        /// <param name="stringvaluepayload"></param>
        private void StartJamTimer(StringValuePayload stringvaluepayload)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:StartJamTimer()");

                // The handler is removed before it is added again. Otherwise each start would add
                // another subscription, and TimerCallback would run several times per tick.
                if (jamTimer.Enabled == true)
                {
                    jamTimer.Elapsed -= new ElapsedEventHandler(TimerCallback);
                    jamTimer.Stop();
                    jamTimer.Enabled = false;
                    jamTimer.Close();
                }
                // A new timer replaces the old one in every case. The old one was closed above
                // only if it was still enabled.
                jamTimer = new System.Timers.Timer();

                if (ConfigurationManager.AppSettings["JAMRegKeyRetryTime"].ToString() != null)
                {
                    // The interval is in milliseconds, as System.Timers.Timer expects.
                    jamTimer.Interval = Convert.ToDouble(ConfigurationManager.AppSettings["JAMRegKeyRetryTime"]);
                }
                jamTimer.Elapsed += new ElapsedEventHandler(TimerCallback);
                jamTimer.Enabled = true;
                // AutoReset is left at its default of true, so Elapsed keeps firing every interval
                // until TimerCallback stops the timer.
                jamTimer.Start();

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "End::Controller:StartJamTimer()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::Controller:StartJamTimer():" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Timer Callback, for re-register attempt until registration is successful
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerCallback(Object sender, ElapsedEventArgs e)
        {
            try
            {
                // Elapsed runs on a thread-pool thread, not on the notification bus, so
                // RegisterJAMClient is called here outside any subscription.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:TimerCallback(object sender, ElapsedEventArgs e):Starting TimerCallback");

                // Only "N" triggers a new registration attempt, and only "Y" stops the timer. Any
                // other value, such as empty, leaves the timer running without doing anything.
                if (RegistryClass.RegClassInstance.GetRegistryFieldValue("JAMRegistered").Trim() == "N")
                {
                    // RegisterJAMClient does not read its payload, so null is accepted here.
                    RegisterJAMClient(null);
                }
                else if (RegistryClass.RegClassInstance.GetRegistryFieldValue("JAMRegistered").Trim() == "Y")
                {
                    //Jam is already registered - STOP jam timer
                    jamTimer.Elapsed -= new ElapsedEventHandler(TimerCallback);
                    jamTimer.Stop();
                    jamTimer.Enabled = false;
                    jamTimer.Close();

                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:TimerCallback");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Error::Controller:TimerCallback(object sender, ElapsedEventArgs e):Starting TimerCallback:" + ex.Message);
                // System.Timers.Timer swallows exceptions thrown from an Elapsed handler, so this
                // rethrow does not stop the timer, and the next tick runs as usual.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);
            }

        }

        /// <summary>
        /// Upload File to the server
        /// </summary>
        /// <param name="stringValuePayload"></param>
        private void UploadFile(StringValuePayload stringValuePayload)
        {
            NordaVoFileTransferServiceClient proxy = null;
            // Starts false, so neither the unregistered branch nor a failure before WaitOne
            // touches the mutex in finally.
            bool mutexAcquired = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:UploadFile");

                // Uploads happen only while the registry says the client is registered. Otherwise
                // the request is logged and dropped without touching the mutex.
                if (RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim().ToUpper() == "Y")
                {
                    // The mutex stays held through every retry, including the 30-second sleeps.
                    // Uploads in other processes wait for the whole sequence to finish.
                    fileUploadMutex.WaitOne();
                    mutexAcquired = true;

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Info::Controller:UploadFile : Upload process started.");

                    proxy = new NordaVoFileTransferServiceClient();
                    proxy = AddProxyCredentials(proxy);

                    // The key comes from the in-memory configuration, while InstanceID is read
                    // from the registry.
                    string clientKey = ConfigManager.ConfigurationManager.ConfigurationManagerInstance.RegistrationKey;
                    string instanceID = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstanceID");
                    // An empty InstanceID becomes "0" so that int.Parse below does not throw on an
                    // empty string.
                    instanceID = string.IsNullOrEmpty(instanceID) ? "0" : instanceID.Trim();

                    // StringValue is a file name inside the upload store, not a full path. It must
                    // be non-null, or Trim throws.
                    string fileToUpload = stringValuePayload.StringValue.Trim();

                    int retryCount = 0;
                    while (true)
                    {
                        try
                        {
                            // The store setting is read again and upper-cased on every attempt. A
                            // missing setting makes ToUpper throw, which is not transient.
                            string fileStorePath = ConfigurationManager.AppSettings["UploadFileStore"].ToUpper();
                            fileStorePath = AppDomain.CurrentDomain.BaseDirectory + fileStorePath;

                            // For example, a store setting of Logs and a file a.txt give
                            // BaseDirectory + "LOGS\a.txt".
                            string fileName = fileStorePath + "\\" + fileToUpload;
                            //Verify file not in use
                            FileInfo fileInfo = new FileInfo(fileName);
                            FileStream stream = null;

                            // This opens the file with FileShare.None and closes it again at once.
                            // It only checks that no other handle is open, so a file still being
                            // written fails here instead of being uploaded half-written.
                            try
                            {
                                // Try to open file in open mode with read/write file access and no sharing.
                                stream = fileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                            }
                            catch (IOException)
                            {
                                // A plain Exception is not treated as transient by IsTransient, so
                                // a locked or missing file fails at once with no 30-second retry.
                                throw new Exception("The file '" + fileToUpload + "' is unavailable because it is still being written to or being processed by another thread or does not exist!");
                            }
                            finally
                            {
                                if (stream != null)
                                {
                                    stream.Close();
                                    stream.Dispose();
                                }                                
                            }

                            // The size is turned into megabytes. For example, 5,242,880 bytes /
                            // 1024 / 1024 = 5.0 MB.
                            float fileSizeInMB = fileInfo.Length / 1024.0f / 1024.0f;

                            string maxFileSizeForUpload = ConfigurationManager.AppSettings["UploadFileSizeInMB"].ToUpper();
                            // An empty UploadFileSizeInMB setting becomes a limit of 0, so only
                            // zero-length files pass the check below. A value that is not a number
                            // makes float.Parse throw, and the upload fails.
                            float maxSizeFile = String.IsNullOrEmpty(maxFileSizeForUpload) ? 0 : float.Parse(maxFileSizeForUpload);

                            // For example, with a limit of 10, a 9.5 MB file is sent and a 10.2 MB
                            // file goes to the size error below.
                            if (fileSizeInMB <= maxSizeFile)
                            {
                                // The file is opened again, read-only, and the service client
                                // streams it from this handle.
                                using (FileStream streamWrite = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                {
                                    // Only the file name, without the store directory, is sent as
                                    // the name on the server.
                                    string serverFilePath = Path.GetFileName(fileName);
                                    // int.Parse throws for a non-numeric InstanceID. The length
                                    // sent is the one measured before the size check.
                                    proxy.UploadFile(serverFilePath, int.Parse(instanceID), fileInfo.Length, clientKey, streamWrite);

                                    streamWrite.Flush();
                                    streamWrite.Close();
                                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Info::Controller:UploadFile - File " + fileName + "uploaded successfully.");
                                }
                                // The file is deleted only after UploadFile returns without
                                // throwing. A failed upload leaves the file in the store for a
                                // later attempt.
                                File.Delete(fileName);
                                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Info::Controller:UploadFile - File " + fileName + "uploaded successfully and deleted from file upload store.");
                            }
                            else
                            {
                                // A plain Exception is not transient, so an oversized file fails
                                // on the first attempt with no retry.
                                throw new Exception("The file size is more than the upload limit of '" + maxFileSizeForUpload + "' MB. File '" + fileToUpload + "' failed to upload!");
                            }
                            break;
                        }
                        catch (Exception ex)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:UploadFile : Retry number :" + retryCount.ToString() + ":" + ex.Message);
                            retryCount++;
                            if (retryCount > this.retryCount || !IsTransient(ex))
                            {
                                throw;
                            }
                            else
                            {
                                Thread.Sleep(30000);
                            }
                        }
                    }

                    // Closed only after a successful upload. On failure, the client is left to
                    // Abort in finally.
                    proxy.Close();
                }
                else
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Info::Controller:UploadFile : Server found to be not registered. File upload terminated");
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "End::Controller:UploadFile");

            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Controller:UploadFile : " + ex.Message);
                NotificationPayLoad.BalloonNotificationPayload payload = new NotificationPayLoad.BalloonNotificationPayload();
                payload.NotificationType = NotificationPayLoad.BalloonPayloadNotificationType.Error;
                // The balloon includes the exception text, so the user sees the size or file-lock
                // message built above.
                payload.Message = "Error occurred on uploading file! Error: " + ex.Message;
                payload.GeneralpanelVisibleTrueFalse = true;
                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.BalloonNotificationPayload>(payload);
                // The failure stops here. The publisher that asked for the upload sees no
                // exception.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.DoNotThrow);
            }

            finally
            {
                if (proxy != null)
                {
                    proxy.Abort();
                }
                // The mutex is released only when this call acquired it. Releasing a mutex the
                // thread does not own throws.
                if (mutexAcquired)
                {
                    fileUploadMutex.ReleaseMutex();
                }
            }

        }

        /// <summary>
        /// Method to fetch Client OS network and machine information
        /// </summary>
        /// <returns>ClientHostServer</returns>
        private ClientHostServer NetworkConfiguration()
        {
            // Created before the try, so an empty ClientHostServer can be returned if
            // HandleException does not rethrow.
            ClientHostServer yours = new ClientHostServer();
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:NetworkConfiguration()");
                NetworkInfo netinfo = new NetworkInfo();
                // The NetworkInfo built on the previous line is replaced by the object its
                // NetworkConfiguration method returns, and only that result is copied.
                netinfo = netinfo.NetworkConfiguration();
                // Each field is copied by hand into the service contract type, so a field added to
                // one type must also be copied here.
                yours.InstanceID = netinfo.InstanceID;
                yours.SearchDomains = netinfo.SearchDomains;
                yours.Hostname = netinfo.Hostname;
                yours.FullyQualifiedDomainName = netinfo.FullyQualifiedDomainName;
                yours.ApplianceIP = netinfo.ApplianceIP;
                yours.SubnetMask = netinfo.SubnetMask;
                yours.DefaultGateway = netinfo.DefaultGateway;
                yours.PrimaryDNSIP = netinfo.PrimaryDNSIP;
                yours.SecondaryDNSIP = netinfo.SecondaryDNSIP;
                yours.TertiaryDNSIP = netinfo.TertiaryDNSIP;
                yours.WebProxyName = netinfo.WebProxyName;
                yours.WebProxyPort = netinfo.WebProxyPort;
                yours.UseProxyCred = netinfo.UseProxyCred;
                yours.ProxyType = netinfo.ProxyType;
                yours.DomainUser = netinfo.DomainUser;
                // Timezone on the source maps to TimeZone on the contract.
                yours.TimeZone = netinfo.Timezone;

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:NetworkConfiguration()");
                return yours;
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::Controller:NetworkConfiguration()" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);
                return yours;
            }
        }
        /// <summary>
        /// Method to fetch JAM Config Node Changes
        /// </summary>
        /// <returns>List of JAMConfigNodeInfo</returns>
        private List<JAMConfigNodeInfo> GetJamConfigChanges()
        {
            // Returned empty when the file is missing, when no names are configured, or when none
            // of the names match.
            List<JAMConfigNodeInfo> JAMConfigNodeList = new List<JAMConfigNodeInfo>();
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:GetJamConfigChanges()");

                // This lock is shared with UpdateJAMConfigChanges, so the config file is never
                // read while it is being rewritten.
                Monitor.Enter(syncRootLockInstance);

                // A missing file gives an empty list, not an error.
                if (File.Exists(this.xmlFilePath))
                {
                    // The file is loaded fresh on every call, so edits made by
                    // UpdateJAMConfigChanges show up on the next Scheduler run.
                    xdocJAMConfig = XDocument.Load(this.xmlFilePath);

                    var nsml = xdocJAMConfig.Root.Name.Namespace;

                    if (this.jamconfiglist != null && this.jamconfiglist.Count > 0)
                    {
                        for (int index = 0; index < this.jamconfiglist.Count; index++)
                        {
                            // The file is expected to look like <property
                            // name="x"><value>v</value></property> under the root. Names with no
                            // matching property are left out of the result. A property without a
                            // value is sent with its name only.
                            IEnumerable<XElement> serverConfig = from el in xdocJAMConfig.Root.Elements("property")
                                                                 where (string)el.Attribute("name") == jamconfiglist[index]
                                                                 select el;
                            // serverConfig is a lazy query. Any() runs it once, and the Elements
                            // call below runs it again.
                            if (serverConfig != null && serverConfig.Any())
                            {
                                // Only the text of value elements is collected. Other children,
                                // such as type, are ignored.
                                IEnumerable<string> jamcconfig = from el in serverConfig.Elements("value") select el.Value.ToString();

                                JAMConfigNodeInfo jamConfignodeinfoObj = new JAMConfigNodeInfo();
                                jamConfignodeinfoObj.JAMCConfigPropertyNameMasterType = jamconfiglist[index];
                                if (jamcconfig != null && jamcconfig.Any())
                                {
                                    // If the matched properties hold several value elements, the
                                    // first one wins.
                                    jamConfignodeinfoObj.JAMCConfigPropertyNameMasterValue = (jamcconfig.First()).ToString();
                                }
                                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "::Controller:GetJamConfigChanges()::" + jamConfignodeinfoObj.JAMCConfigPropertyNameMasterType + ":" + jamConfignodeinfoObj.JAMCConfigPropertyNameMasterValue);
                                // Each configured name adds at most one entry, so a name listed
                                // twice in jamconfiglist adds two entries.
                                JAMConfigNodeList.Add(jamConfignodeinfoObj);
                            }


                        }

                    }
                }


                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "End::Controller:GetJamConfigChanges()");
                return JAMConfigNodeList;

            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::Controller:GetJamConfigChanges()" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);
                return JAMConfigNodeList;
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }

        }

        /// <summary>
        /// Method to update JAM Configuration Changes
        /// </summary>
        /// <param name="stringvalue"></param>
        private void UpdateJAMConfigChanges(StringValuePayload stringvalue)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "Begin::Controller:UpdateJAMConfigChanges()");

                // Replaced by the document loaded further down; this empty document is never used.
                XDocument xdoc = new XDocument();

                Monitor.Enter(syncRootLockInstance);

                string uConfigFilePath = string.Empty;
                uConfigFilePath = ConfigurationManager.AppSettings["ConfigFilePath"].ToUpper();

                String unregPath = AppDomain.CurrentDomain.BaseDirectory + uConfigFilePath;

                // If the directory exists, the copy goes into it under the connector file's name.
                // Otherwise unregPath stays the bare path built above and is passed to CopyFile as
                // it is.
                if (Directory.Exists(unregPath))
                {
                    unregPath = unregPath + Controller.JAMConfigxmlname;
                }

                // A copy of the current config file is written to the config directory before any
                // edit.
                Utility.UtilityInstance.CopyFile(this.xmlFilePath, unregPath);

                // The edit starts from the connector's own file, not from the copy.
                xdoc = XDocument.Load(this.xmlFilePath);

                // For example, "a:1;b:2" gives the entries "a:1" and "b:2".
                string[] jamconfigelements = stringvalue.StringValue.Split(';');

                bool change = false;
                if (jamconfigelements != null && jamconfigelements.Count() > 0)
                {
                    XElement root = xdoc.Root;
                    for (int index = 0; index < jamconfigelements.Length; index++)
                    {
                        // The split is limited to two parts, so a value may contain colons itself;
                        // for example, "time:10:30" gives the name time and the value 10:30.
                        string[] jamelement = jamconfigelements[index].Split(new[] { ':' }, 2);
                        // An entry with no colon, such as the empty piece after a trailing
                        // semicolon, gives one part and is skipped.
                        if (jamelement != null && jamelement.Count() == 2)
                        {
                            IEnumerable<XElement> serversetting = from el in xdoc.Root.Elements("property")
                                                                  where (string)el.Attribute("name") == jamelement[0]
                                                                  select el;
                            XElement servervalue = null;
                            // The update branch runs when at least one property with that name has
                            // a value element. Otherwise a new property element is added.
                            if (serversetting != null && serversetting.Elements("value").Count() > 0)
                            {
                                servervalue = serversetting.Elements("value").FirstOrDefault();
                                // Values are compared as plain strings, so "1" and "01" count as
                                // different, and the change causes a save.
                                if (servervalue.Value != jamelement[1].ToString())
                                {
                                    servervalue.Value = jamelement[1].ToString();
                                    change = true;
                                }
                            }
                            else
                            {
                                //Insert the new configuration here 
                                XElement xelementtmp = new XElement("property",
                                                            new XAttribute("name", jamelement[0].ToString()),
                                                            new XElement("type", "String"),
                                                            new XElement("value", jamelement[1].ToString()));
                                // New properties are added at the end of the root element, with
                                // type String.
                                root.Add(xelementtmp);
                                change = true;
                            }
                        }
                    }

                    // change stays false when every value already matched. In that case the file
                    // is not saved and the service is not restarted.
                    if (change == true)
                    {
                        string servicename = string.Empty;
                        if (ConfigurationManager.AppSettings["JAMServiceName"] != null)
                        {
                            servicename = ConfigurationManager.AppSettings["JAMServiceName"];

                            NotificationPayLoad.StringValuePayload jamserviceinformation = new NotificationPayLoad.StringValuePayload();
                            // The service is stopped before the save and started after it, so it
                            // reads the new file when it starts again. Without the JAMServiceName
                            // setting, nothing is saved.
                            jamserviceinformation.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.NotifytoStopService;
                            jamserviceinformation.StringValue = servicename;
                            NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(jamserviceinformation);

                            // The document is written back to the connector's own file, not to the
                            // copy made earlier.
                            xdoc.Save(xmlFilePath);

                            NotificationPayLoad.StringValuePayload jamstartservice = new NotificationPayLoad.StringValuePayload();
                            jamstartservice.StringPayloadEnum = NotificationPayLoad.StringValuePayloadEnum.NotifytoStartSerivce;
                            jamstartservice.StringValue = servicename;
                            NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.StringValuePayload>(jamstartservice);

                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "::Controller:UpdateJAMConfigChanges()::Change in JAM congfig and updated");
                        }
                    }
                    else
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "::Controller:UpdateJAMConfigChanges()::No Change in JAM congfig");
                    }

                    // Completion is reported whether or not anything changed.
                    if (stringvalue.CommandInterpreterGuid != string.Empty)
                    {
                        NotificationPayLoad.UpdateCommandStatusPayload payLoad = new NotificationPayLoad.UpdateCommandStatusPayload();
                        payLoad.Guid = stringvalue.CommandInterpreterGuid;
                        payLoad.CommandStatus = NotificationPayLoad.UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessCompleted;
                        payLoad.Message = "Process Completed";
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.UpdateCommandStatusPayload>(payLoad);
                    }
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Controller, "End::Controller:UpdateJAMConfigChanges()");
                }
            }
            catch (Exception ex)
            {
                // A failure goes to the interpreter as ProcessFailed, or to the user as a balloon
                // when there is no Guid.
                if (stringvalue.CommandInterpreterGuid != string.Empty)
                {
                    NotificationPayLoad.UpdateCommandStatusPayload payLoad = new NotificationPayLoad.UpdateCommandStatusPayload();
                    payLoad.Guid = stringvalue.CommandInterpreterGuid;
                    payLoad.CommandStatus = NotificationPayLoad.UpdateCommandStatusPayload.PayLoadCommandStatus.ProcessFailed;
                    payLoad.Message = "Error occurred on Update JAM Config task";
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.UpdateCommandStatusPayload>(payLoad);
                }
                else
                {
                    NotificationPayLoad.BalloonNotificationPayload payload = new NotificationPayLoad.BalloonNotificationPayload();
                    payload.NotificationType = NotificationPayLoad.BalloonPayloadNotificationType.Error;
                    payload.Message = "Error occurred on Update JAM Config task";
                    payload.GeneralpanelVisibleTrueFalse = true;
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<NotificationPayLoad.BalloonNotificationPayload>(payload);
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::Controller:UpdateJAMConfigChanges()" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);
            }
            finally
            {
                // The lock is released in finally, so a failed load or save does not leave
                // Scheduler's GetJamConfigChanges waiting.
                Monitor.Exit(syncRootLockInstance);
            }

        }

        /// <summary>
        /// Certificate validation callback method for cloud proxy
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns>bool</returns>
        private bool CloudProxyServerCertificateValidationCallback(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:CloudProxyServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)");
            // Starts false, so a certificate is rejected unless validation returns true.
            bool result = false;
            try
            {
                // Only HttpWebRequest senders are passed on for validation. Any other sender is
                // rejected.
                HttpWebRequest request = sender as HttpWebRequest;
                if (request != null)
                {
                    // The chain is not passed on. ValidateCertificate relies on sslPolicyErrors,
                    // which already includes the framework's chain result.
                    result = this.ValidateCertificate(certificate, sslPolicyErrors);
                }
                else
                {
                    result = false;
                }

            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::Controller:CloudProxyServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.ReThrow);
            }

            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:CloudProxyServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)");
            return result;
        }

        /// <summary>
        /// Validate Certificate Information for validity and revocation
        /// </summary>
        /// <param name="certificate"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns>bool</returns>
        private bool ValidateCertificate(X509Certificate certificate, SslPolicyErrors sslPolicyErrors)
        {
            if (certificate != null)
            {
                string certificateData = certificate.ToString();
            }

            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Controller:ValidateCertificate(X509Certificate certificate, SslPolicyErrors sslPolicyErrors)");
            //return the response if there was an ssl error of any type
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "::Controller:TROUBLESHOOTING FAIL - Certificates - Invalid Certificate");
                // Any flag, such as a name mismatch, chain errors or a missing certificate,
                // rejects the certificate before the revocation setting is read.
                return false;
            }

            bool isRevocationCheckNeeded = false; //default false
            if (ConfigurationManager.AppSettings["CheckCertificateRevocations"] != null)
            {
                // The setting must be "true" or "false" (case ignored). Any other value makes
                // Convert.ToBoolean throw.
                isRevocationCheckNeeded = Convert.ToBoolean(ConfigurationManager.AppSettings["CheckCertificateRevocations"]);
            }

            if (isRevocationCheckNeeded)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "::Controller:Validating Certificate revocation list");

                if (certificate != null)
                {
                    // The revocation check goes through the validator built in the constructor and
                    // uses proxyInfo.WebProxy to reach the revocation data.
                    bool isCertificateRevoked = this.certificateValidator.HasCertificateBeenRevoked(
                        certificate,
                        proxyInfo.WebProxy);

                    if (isCertificateRevoked)
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "::Controller:TROUBLESHOOTING FAIL - Certificates - Certificate failed CRL validation");
                        return false;
                    }
                }
                else
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "::Controller:TROUBLESHOOTING FAIL - Certificates - Invalid Certificate.  Certificate is NULL");
                    return false;
                }
            }
            else
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "::Controller:Not validating Certificate revocation list");

            }
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Controller:TROUBLESHOOTING PASS - Certificates - Valid Certificate");
            // Reached only when there were no policy errors and the revocation check was either
            // off or found the certificate not revoked.
            return true;
        }

        /// <summary>
        /// Opens a TCP connection to serverName on the given port and wraps it in an SslStream
        /// checked by CloudProxyServerCertificateValidationCallback. Returns the authenticated
        /// stream, or null when TLS authentication fails.
        /// </summary>
        private SslStream RunClient(string machineName, string serverName, int port)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::Heartbeat:runClient(string machineName, string serverName, int port)");
            // The TcpClient constructor connects at once. A connection failure throws here,
            // outside the try, and leaves the method.
            TcpClient client = new TcpClient(serverName, port);
            // Create an SSL stream that will close the client's stream.
            SslStream sslStream = new SslStream(
                client.GetStream(),
                false,
                new RemoteCertificateValidationCallback(CloudProxyServerCertificateValidationCallback),
                null
                );
            // The server name must match the name on the server certificate.
            try
            {
                // serverName is both the host connected to and the name the server certificate is
                // checked against.
                sslStream.AuthenticateAsClient(serverName);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "::runClient(string machineName, string serverName, int port) Authentication Succeed.");
            }
            catch (AuthenticationException e)
            {
                Console.WriteLine("Exception: {0}", e.Message);
                if (e.InnerException != null)
                {
                    Console.WriteLine("Inner exception: {0}", e.InnerException.Message);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "::runClient(string machineName, string serverName, int port) Authentication failed.");
                Console.WriteLine("Authentication failed - closing the connection.");
                // On authentication failure the client is closed here and null is returned, so the
                // caller must check for null.
                client.Close();
                return null;
            }
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::Heartbeat:runClient(string machineName, string serverName, int port)");
            // The caller owns the returned stream. Closing it also closes the TCP stream, because
            // leaveInnerStreamOpen is false.
            return sslStream;
        }
    }
}
