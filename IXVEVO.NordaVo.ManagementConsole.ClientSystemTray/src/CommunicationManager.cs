/*
 * Connects the tray application to a local server process over named pipes in both directions. A
 * lazily created single instance hosts itself as a WCF service on a pipe address built from the
 * current user and session. Through that service the server pushes registration status,
 * registration details, notifications and command results, which are written into the main window
 * or shown by the popup utility. Each outbound request creates its own short-lived channel to the
 * fixed server pipe address, makes one call and then closes the channel. When the registry marks a
 * software-only install, a duplex proxy to a server callback pipe is also kept alive: a dispatcher
 * timer retries the connection, stops once the proxy opens, and restarts when the proxy faults.
 */
namespace IXVEVO.NordaVo.ManagementConsole.ClientSystemTray
{
    using System;
    using System.ServiceModel;

    using Cassia;
    using System.Windows.Threading;
    using System.Configuration;
    using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.ServiceContracts;
    using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract;
    using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract;
    using IXVEVO.NordaVo.ManagementConsole.Client.Common;
    using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
    using IXVEVO.NordaVo.MC.Client.CommunicationManagerContractForServerCallbackTrayPipes.ServiceContracts;
    /// <summary>
    /// The Client Service
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, InstanceContextMode = InstanceContextMode.Single)]
    public sealed class CommunicationManager : IDisposable, IServerToClientMessagesServiceContract
    {
        /// <summary>
        /// Member variable for the CommunicationManagerInstance
        /// </summary>
        private static volatile CommunicationManager instance;
        /// <summary>
        /// Guards the double-checked creation in CommunicationManagerInstance, so the constructor,
        /// which opens a pipe host, runs at most once.
        /// </summary>
        private static object syncRootForCommunicationManagerInstance = new Object();
        /// <summary>
        /// Serializes ConnectToServerPipe, so the constructor's first attempt and later timer ticks
        /// cannot build two duplex proxies at the same time.
        /// </summary>
        private static object syncLockProxyConnectionCode = new Object();
        /// <summary>
        /// private delegate to ConnectToServerPipe function
        /// </summary>
        private delegate void ConnectToServerPipeDelegate();
        /// <summary>
        /// private member variable for dispatcher timer
        /// </summary>
        private DispatcherTimer checkConnectionTimer;

        /// <summary>
        /// Member variable for wcf service host for accessing client callback functions
        /// </summary>
        ServiceHost clientHost;

        /// <summary>
        /// private variable for the server pipe proxy.
        /// </summary>
        private IClientPipes pipeProxy = null;

        /// <summary>
        /// Duplex factory behind pipeProxy. It is replaced on each reconnect and set to null by the
        /// fault handler.
        /// </summary>
        private ChannelFactory<IClientPipes> pipeFactory = null;

        /// <summary>
        /// Set once from the registry in the constructor. Both the retry timer and the duplex proxy
        /// exist only when it is true.
        /// </summary>
        private bool isInstallTypeSoftwareOnly = false;

        /// <summary>
        /// clientName and sessionId come from the current terminal session. Concatenated with no
        /// separator, they form both the suffix of the host pipe address and the identity sent in
        /// the heartbeat. For example, account "abc" in session 3 gives "abc3".
        /// </summary>
        string clientName = string.Empty;
        string sessionId = string.Empty;
        /// <summary>
        /// Created on the first connection attempt and reused across every later reconnect, so the
        /// server's callbacks always reach the same object.
        /// </summary>
        ServerToClientMessagesServiceContractCallBack serverToClientMessagesServiceContractCallBack = null;

        /// <summary>
        /// Constructor of Client Service
        /// </summary>
        private CommunicationManager()
        {
            // The whole setup sits in one try. Any failure, such as the pipe address already being
            // in use or an unparsable timer setting, is logged and handled, and the caller still
            // receives an instance, possibly without an open host or timer.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ClientSystemTray:CommunicationManager()");
                // Create a service host for the Client Service
                if (this.clientHost == null)
                {                              
                    // Uses Cassia's TerminalServicesManager to read the account and session id of
                    // the session this process runs in.
                    ITerminalServicesManager manager = new TerminalServicesManager();
                    clientName = manager.CurrentSession.UserAccount.Value;
                    sessionId = manager.CurrentSession.SessionId.ToString();
                    // Putting user and session in the address gives each logged-on session its own
                    // endpoint, so several tray instances on one machine do not collide.
                    string _baseaddress = "net.pipe://localhost/Client" + clientName + sessionId;
                    // Create the Service Host with the service instance
                    this.clientHost = new ServiceHost(this, new Uri[] { });

                    // Add a service endpoint
                    this.clientHost.AddServiceEndpoint(LocalPipe.Endpoint<IServerToClientMessagesServiceContract>(_baseaddress));
                    // Open the channel
                    this.clientHost.Open();

                    isInstallTypeSoftwareOnly = false;
                    // The registry value is upper-cased and trimmed before being compared with
                    // "1"; any other value, including an empty one, leaves the flag false.
                    isInstallTypeSoftwareOnly = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallTypeSWOnly").ToUpper().Trim() ==
                                        "1";

                    if (isInstallTypeSoftwareOnly)
                    {
                        // Default retry interval in milliseconds, used when the
                        // DuplexConnectionTimer app setting is missing. A non-numeric setting
                        // makes Convert.ToInt32 throw, and the outer catch then skips the timer
                        // and the first connection attempt.
                        int connectionTimer = 5000;

                        if (ConfigurationManager.AppSettings["DuplexConnectionTimer"] != null)
                        {
                            connectionTimer = Convert.ToInt32(ConfigurationManager.AppSettings["DuplexConnectionTimer"].ToString());
                        }

                        checkConnectionTimer = new DispatcherTimer();
                        checkConnectionTimer.Tick += new EventHandler(CheckConnectionTimerElapsed);
                        // The last TimeSpan argument is milliseconds, so the default 5000 gives a
                        // five-second tick.
                        checkConnectionTimer.Interval = new TimeSpan(0, 0, 0, 0, connectionTimer);
                        // The timer starts before the first attempt. If that attempt fails, the
                        // ticks keep retrying; if it succeeds, ConnectToServerPipe stops the
                        // timer.
                        checkConnectionTimer.Start();
                        ConnectToServerPipe();
                    }
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ClientSystemTray:CommunicationManager()");
            }
            catch (Exception exception)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::ClientSystemTray:CommunicationManager():" + exception.Message);
                NordaVoExceptionAndLogger.HandleException(exception, NordaVoExceptionPolicy.GeneralPolicy);
            }
        }

        /// <summary>
        /// Static Instance of CommunicationManager
        /// </summary>
        public static CommunicationManager CommunicationManagerInstance
        {
            // Double-checked locking: the volatile read skips the lock once the instance exists,
            // and the second check inside the lock stops two first callers from both constructing
            // one.
            get
            {

                // Lock-free fast path taken on every call after the first successful creation.
                if (instance == null)
                {
                    // it converts the bool lockTaken to false
                    // and we don't know if the thread owns the lock
                    // so it is safe to call Monitor.Exit (bcs of the finally)
                    bool lockTaken = false;
                    try
                    {
                        // as we cannot control the work done inside the lock
                        // we cannot guarantee the exit from the lock (a deadlock i.e.)
                        System.Threading.Monitor.Enter(syncRootForCommunicationManagerInstance, ref lockTaken);
                        if (instance == null)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "NotificationManager:NotificationManagerInstance:Creating Notification Manager Instance");
                            // The constructor runs while the lock is held, including opening the
                            // host and the first pipe connection attempt, so other first-time
                            // callers wait for all of that.
                            instance = new CommunicationManager();
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "NotificationManager:NotificationManagerInstance:Created Notification Manager Instance");
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            System.Threading.Monitor.Exit(syncRootForCommunicationManagerInstance);
                        }
                    }
                }

                return instance;
            }
        }

        #region methods interacting with serverpipe
        /// <summary>
        /// Sends the registration key to the server.
        /// </summary>
        /// <param name="registrationKey">The registration key.</param>
        /// <param name="jamRegistrationKey">The JAM registration key.</param>
        /// 
        public void SendRegistrationKeyToServer(string registrationKey, string jamRegistrationKey, string jamFirstName,
            string jamLastName, string jamEmail, string jamPhone, string jamNotes)
        {
            
            // Each request builds its own factory for the fixed server address. The using block
            // disposes the factory after the finally has closed the channel.
            using (ChannelFactory<IClientToServerMessagesServiceContract> channelFactory = new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server")))
            {
                IClientToServerMessagesServiceContract channel = channelFactory.CreateChannel();
                try
                {
                    JAMRegistrationDetailDataContract jamRegDetailDataContract = new JAMRegistrationDetailDataContract();
                    jamRegDetailDataContract.DCRegistrationkey = registrationKey;
                    jamRegDetailDataContract.JamRegistrationkey = jamRegistrationKey;
                    jamRegDetailDataContract.JamFirstName = jamFirstName;
                    jamRegDetailDataContract.JamLastName = jamLastName;
                    jamRegDetailDataContract.JamEmail = jamEmail;
                    jamRegDetailDataContract.JamPhone = jamPhone;
                    jamRegDetailDataContract.JamNotes = jamNotes;

                    // Communication with the HPDC Server
                    channel.SendRegistrationKeyToServer(jamRegDetailDataContract);

                }
				catch (EndpointNotFoundException ex)
				{
					// Unlike the other outbound calls, a missing server endpoint here shows an
					// error box owned by the main window and is then rethrown. This needs
					// Application.Current.MainWindow to be set.
					System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow,
						"Client Service not found or not running.",
						System.Windows.Application.Current.MainWindow.Title,
						System.Windows.MessageBoxButton.OK,
						System.Windows.MessageBoxImage.Error,
						System.Windows.MessageBoxResult.Cancel);
					// Rethrowing lets the caller react to the failed registration, for example by
					// leaving its form enabled.
					throw;
				}
				catch (Exception exception)
				{
					// Any other failure goes to the general exception policy and is then rethrown,
					// so callers must catch it.
					NordaVoExceptionAndLogger.HandleException(exception, NordaVoExceptionPolicy.GeneralPolicy);
					throw;
				}
                finally
                {
                    // close the client -> server communication channel
                    CloseChannel((ICommunicationObject)channel);
                }
            }
        }
        /// <summary>
        /// Retrieves the registration detail from server.
        /// </summary>
        public void GetJAMRegistrtationDetailfromServer()
        {
            // Same channel-per-call pattern. The method returns nothing: a missing server endpoint
            // is swallowed silently, and other errors are handled and rethrown.
            using (ChannelFactory<IClientToServerMessagesServiceContract> channelFactory = new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server")))
            {
                IClientToServerMessagesServiceContract channel = channelFactory.CreateChannel();
                try
                {
                    channel.GetJAMRegistrationDetailfromServer();
                }
                catch (EndpointNotFoundException)
                {
                    // Server is not Running or not Available
                }
                catch (Exception exception)
                {
                    NordaVoExceptionAndLogger.HandleException(exception, NordaVoExceptionPolicy.GeneralPolicy);
                    throw;
                }
                finally
                {
                    // close the client -> server communication channel
                    CloseChannel((ICommunicationObject)channel);
                }
            }
        }

        /// <summary>
        /// Asks the server for the version state with the same per-call channel. An absent server
        /// is ignored and other errors are rethrown after handling.
        /// </summary>
        public void GetJAMVersionStatefromServer()
        {
            using (ChannelFactory<IClientToServerMessagesServiceContract> channelFactory = new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server")))
            {
                IClientToServerMessagesServiceContract channel = channelFactory.CreateChannel();
                try
                {
                    channel.GetJAMVersionStatefromServer();

                }
                catch (EndpointNotFoundException)
                {
                    // Server is not Running or not Available
                }
                catch (Exception exception)
                {
                    NordaVoExceptionAndLogger.HandleException(exception, NordaVoExceptionPolicy.GeneralPolicy);
                    throw;
                }
                finally
                {
                    // close the client -> server communication channel
                    CloseChannel((ICommunicationObject)channel);
                }
            }
        }


        /// <summary>
        /// Updates the JAM proxy details to server.
        /// </summary>
        public void UpdateJAMProxyDetailsToServer()
        {
            // Per-call channel request. When the server pipe does not exist the call silently does
            // nothing.
            using (ChannelFactory<IClientToServerMessagesServiceContract> channelFactory = new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server")))
            {
                IClientToServerMessagesServiceContract channel = channelFactory.CreateChannel();
                try
                {
                    channel.UpdateJAMProxyDetailsToServer();
                }
                catch (EndpointNotFoundException)
                {
                    // Server is not Running or not Available
                }
                catch (Exception exception)
                {
                    NordaVoExceptionAndLogger.HandleException(exception, NordaVoExceptionPolicy.GeneralPolicy);
                    throw;
                }
                finally
                {
                    // close the client -> server communication channel
                    CloseChannel((ICommunicationObject)channel);
                }
            }
        }

        /// <summary>
        /// Notifies the server whether to proceed with the installation.
        /// </summary>
        public void NotifyproceedInstallation(bool installNow)
        {
            // Forwards the user's install-now choice. If the server is absent, the choice is
            // dropped without an error.
            using (ChannelFactory<IClientToServerMessagesServiceContract> channelFactory = new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server")))
            {
                IClientToServerMessagesServiceContract channel = channelFactory.CreateChannel();
                try
                {
                    channel.NotifyproceedInstallation(installNow);
                }

                catch (EndpointNotFoundException)
                {
                    // Server is not Running or not Available
                }
                catch (Exception exception)
                {

                    NordaVoExceptionAndLogger.HandleException(exception, NordaVoExceptionPolicy.GeneralPolicy);
                    throw;
                }
                finally
                {
                    // close the client -> server communication channel
                    CloseChannel((ICommunicationObject)channel);
                }
            }
        }
        /// <summary>
        /// Notifies the waiting timeof installation.
        /// </summary>
        /// <param name="waitingTime">The waiting time.</param>
        public void NotifywaitingTimeofInstallation(double waitingTime)
        {
            // Forwards the waiting time unchanged to the server operation. An absent server is
            // ignored and any other failure is rethrown.
            using (ChannelFactory<IClientToServerMessagesServiceContract> channelFactory = new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server")))
            {
                IClientToServerMessagesServiceContract channel = channelFactory.CreateChannel();
                try
                {
                    channel.NotifywaitingtimeofInstallation(waitingTime);
                }
                catch (EndpointNotFoundException)
                {
                    // Server is not Running or not Available
                }
                catch (Exception exception)
                {

                    NordaVoExceptionAndLogger.HandleException(exception, NordaVoExceptionPolicy.GeneralPolicy);
                    throw;
                }
                finally
                {
                    // close the client -> server communication channel
                    CloseChannel((ICommunicationObject)channel);
                }
            }
        }
        #endregion

        /// <summary>
        /// on click of Yes or No Button
        /// </summary>
        public void OkayCancelBalloonNotificationResponse(bool isOkaySelected, string commandGuid)
        {
            // Trim is called before the emptiness test, so a null guid throws
            // NullReferenceException. An empty or all-whitespace guid sends nothing at all.
            if (!string.IsNullOrEmpty(commandGuid.Trim()))
            {
                using (ChannelFactory<IClientToServerMessagesServiceContract> channelFactory = new ChannelFactory<IClientToServerMessagesServiceContract>(LocalPipe.Endpoint<IClientToServerMessagesServiceContract>("net.pipe://localhost/Server")))
                {
                    IClientToServerMessagesServiceContract channel = channelFactory.CreateChannel();
                    try
                    {
                        // The untrimmed guid is sent, together with the user's OK or Cancel
                        // choice, so the server can match the answer to the command that asked for
                        // it.
                        OkayCancelBalloonNotificationResponseDataContract dataContract = new OkayCancelBalloonNotificationResponseDataContract();
                        dataContract.IsOkaySelected = isOkaySelected;
                        dataContract.StringValue = commandGuid;
                        channel.OkayCancelBalloonNotificationResponse(dataContract);
                    }
                    catch (EndpointNotFoundException)
                    {
                        // Server is not Running or not Available
                    }
                    catch (Exception exception)
                    {
                        NordaVoExceptionAndLogger.HandleException(exception, NordaVoExceptionPolicy.GeneralPolicy);
                        throw;
                    }
                    finally
                    {
                        // close the client -> server communication channel
                        CloseChannel((ICommunicationObject)channel);
                    }
                }
            }
        }
        

        #region IDisposable Members

        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            // Follows the standard dispose pattern. Suppressing finalization is harmless here
            // because the class declares no finalizer.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Dispose Method
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {               
                if (clientHost != null)
                {
                    // A graceful Close is attempted unless the host is already closed. The Abort
                    // that follows then runs every time and also tears down a host whose Close
                    // failed or that was left faulted.
                    if (clientHost.State != CommunicationState.Closed)
                    {
                        clientHost.Close();
                    }
                    clientHost.Abort();
                }
            }
        }

        #region ConnectToServerPipe
        /// <summary>
        /// CheckConnectionTimerElapsed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckConnectionTimerElapsed(object sender, EventArgs e)
        {
            // Each tick simply retries; ConnectToServerPipe returns at once if the proxy is still
            // usable.
            ConnectToServerPipe();            
        }

        /// <summary>
        /// check if the proxy is alive via the state of its channel.
        /// </summary>
        /// <returns></returns>
        private bool IsServerProxyAlive()
        {
            bool ret = true;

            // The proxy counts as alive only when it exists and is Opened or Opening. Created,
            // Closing, Closed and Faulted all make the caller rebuild it.
            if (pipeProxy == null
                || ((((IClientChannel)(pipeProxy)).State != CommunicationState.Opened)
                && (((IClientChannel)(pipeProxy)).State != CommunicationState.Opening)))
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// operation to allow the connection for proxy.
        /// </summary>
        /// <returns></returns>
        private void ConnectToServerPipe()
        {
            try
            {
                // Entered inside the try, so the finally releases the lock on every path out of
                // the method, including the early return when the proxy is alive.
                System.Threading.Monitor.Enter(syncLockProxyConnectionCode);

                // The check runs under the lock, so concurrent callers never both see a dead proxy
                // and both rebuild it.
                if (!IsServerProxyAlive())
                {
                    // Same user-plus-session identity used in the host address. It is sent to the
                    // server in the heartbeat below.
                    string clientIdentityName = clientName + sessionId;

                    if (isInstallTypeSoftwareOnly)
                    {
                        if (serverToClientMessagesServiceContractCallBack == null)
                        {
                            serverToClientMessagesServiceContractCallBack = new ServerToClientMessagesServiceContractCallBack();
                        }                        

                        // Every rebuild creates a new factory. The callback instance context wraps
                        // the reused callback object, and the callback pipe uses a default
                        // NetNamedPipeBinding.
                        pipeFactory = new DuplexChannelFactory<IClientPipes>(new InstanceContext(serverToClientMessagesServiceContractCallBack)
                                                                , LocalPipe.Endpoint<IClientPipes>("net.pipe://localhost/ServerCallBackPipe", new NetNamedPipeBinding()));
                        // The new proxy replaces the previous one. Its events are wired before
                        // Open, so PipeProxyOpened fires for this open as well.
                        pipeProxy = pipeFactory.CreateChannel();
                        ((IClientChannel)(pipeProxy)).Faulted += PipeProxyFaulted;
                        ((IClientChannel)(pipeProxy)).Opened += PipeProxyOpened;
                        // Open or heartbeat failures are swallowed. If Open fails, the timer is
                        // still running, so the next tick tries again.
                        try
                        {
                            ((ICommunicationObject)((IClientChannel)(pipeProxy))).Open();

                            // Stopped right after a successful Open so no more rebuild attempts
                            // are made while the proxy is healthy.
                            if (checkConnectionTimer != null)
                            {
                                checkConnectionTimer.Stop();
                            }
                            // The heartbeat carries the session identity to the server over the
                            // newly opened duplex channel.
                            pipeProxy.ClientCallbackHeartBeat(clientIdentityName);
                        }
                        catch
                        {
                            // no other implementation
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Always releases the lock taken above, even when setup threw and the error was
                // swallowed.
                System.Threading.Monitor.Exit(syncLockProxyConnectionCode);
            }
        }

        /// <summary>
        /// Opened Event Handler for the server pipe proxy.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PipeProxyOpened(object sender, EventArgs e)
        {
            // Also stops the timer when the Opened event fires; a second Stop has no effect.
            if (checkConnectionTimer != null)
            {
                checkConnectionTimer.Stop();
            }
        }

        /// <summary>
        /// Fault Event Handler for the server pipe proxy.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PipeProxyFaulted(object sender, EventArgs e)
        {
            // Removing event handler references.
            IClientChannel channel = sender as IClientChannel;
            // Detaching both handlers from the faulted channel keeps it from raising events into
            // this object again and drops its references to this instance.
            if (channel != null)
            {
                channel.Faulted -= PipeProxyFaulted;
                channel.Opened -= PipeProxyOpened;
                channel = null;
            }

            // Only the factory is cleared. pipeProxy stays set, but its Faulted state makes
            // IsServerProxyAlive return false, so the next tick rebuilds both.
            pipeFactory = null;
            if (checkConnectionTimer != null)
            {
                // Restarting the timer resumes periodic reconnection attempts at the configured
                // interval.
                checkConnectionTimer.Start();
            }
        }

        #endregion

        #region private method to close the communication channel
        /// <summary>
        /// Closes the channel in case of exceptions
        /// </summary>
        /// <param name="channel"></param>
        private void CloseChannel(ICommunicationObject channel)
        {
            try
            {
                // A graceful Close is attempted only for a channel in the Opened state; channels
                // in any other state go straight to the Abort in the finally.
                if (channel.State == CommunicationState.Opened)
                {
                    if (channel.State == CommunicationState.Faulted)
                    {
                        channel.Abort();
                    }
                    else
                    {
                        channel.Close();
                    }
                }
            }
            catch (Exception exeption)
            {
                // A failure while closing is passed to the exception policy and rethrown. Because
                // callers invoke this from their own finally, it propagates out of the calling
                // method.
                NordaVoExceptionAndLogger.HandleException(exeption, NordaVoExceptionPolicy.GeneralPolicy);
                throw;
            }
            finally
            {
                // Abort and Dispose run on every path. After a successful Close, Abort has no
                // further effect.
                channel.Abort();
                ((IDisposable)channel).Dispose();
                channel = null;
            }
        }
        #endregion

        #region methods to display the messages from the server
        /// <summary>
        /// Shows the registration status message.
        /// </summary>
        /// <param name="messagetext"></param>
        public void RegistrationStatusMessage(string messagetext)
        {
            // The cast sits outside the try. A null main window passes the cast and is then
            // skipped by the null check, while a window of another type throws to the caller.
            MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ServerToClientMessagesServiceContract:RegistrationStatusMessage(string messagetext)");
                if (mainWindow != null && mainWindow.DataContextsObj != null)
                {
                    // A blank message means registration succeeded: the status reads "Registered;
                    // Status:" followed by the server status, and the key fields are locked. Trim
                    // on a null message throws, which lands in the catch below.
                    if (messagetext.Trim() == string.Empty)
                    {
                        mainWindow.DataContextsObj.Status = "Registered; Status:" + mainWindow.GetServerStatus();
                        mainWindow.txtRegistrationkey.IsEnabled = false;
                        mainWindow.txtCustomerID.IsEnabled = false;
                    }
                    else
                    {
                        // Any other text is treated as a failure or notice. For example, "Invalid
                        // key" becomes "Invalid key; Status:" plus the server status, and the key
                        // fields are reopened for another attempt.
                        mainWindow.DataContextsObj.Status = messagetext + "; Status:" + mainWindow.GetServerStatus();
                        mainWindow.txtRegistrationkey.IsEnabled = true;
                        mainWindow.txtCustomerID.IsEnabled = true;
                        mainWindow.RegisterButton.Content = "Apply";

                    }
                    // These controls are re-enabled on both branches, so the window becomes usable
                    // again after a registration round trip.
                    mainWindow.ProxySetting.IsEnabled = true;
                    mainWindow.Command.IsEnabled = true;
                    mainWindow.btnServiceRestart.IsEnabled = true;
                    mainWindow.RegisterButton.IsEnabled = true;
                    mainWindow.Status.IsEnabled = true;
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ServerToClientMessagesServiceContract:RegistrationStatusMessage(string messagetext)");

            }
            catch (Exception exception)
            {
                NordaVoExceptionAndLogger.HandleException(exception, NordaVoExceptionPolicy.GeneralPolicy);
                System.Windows.MessageBox.Show(
                            System.Windows.Application.Current.MainWindow,
                            "Error occurred while registering",
                            "IXVEVO Device Connect Management Console Utility",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Error,
                            System.Windows.MessageBoxResult.Cancel);

                // On error the same controls are re-enabled, except RegisterButton.
                if (mainWindow != null)
                {
                    mainWindow.ProxySetting.IsEnabled = true;
                    mainWindow.Command.IsEnabled = true;
                    mainWindow.btnServiceRestart.IsEnabled = true;
                    mainWindow.Status.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Shows the JAM registration status message.
        /// </summary>
        /// <param name="messagetext"></param>
        public void JAMRegistrationStatusMessage(string messagetext)
        {
            MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ServerToClientMessagesServiceContract:JAMRegistrationStatusMessage(string messagetext)");
                if (mainWindow != null && mainWindow.DataContextsObj != null)
                {
                    // The comparison ignores case and surrounding spaces, so " ok " is stored as
                    // "OK".
                    if (messagetext.ToUpper().Trim() == "OK")
                    {
                        mainWindow.DataContextsObj.JAMStatus = "OK";

                        mainWindow.RegisterButton.Content = "Apply";
                    }
                    else
                    {
                        // Any other reply is shown verbatim, and the key fields are locked while
                        // the button label is set to "Apply".
                        mainWindow.DataContextsObj.JAMStatus = messagetext;
                        mainWindow.txtRegistrationkey.IsEnabled = false;
                        mainWindow.txtCustomerID.IsEnabled = false;
                        mainWindow.RegisterButton.Content = "Apply";
                    }

                    mainWindow.ProxySetting.IsEnabled = true;
                    mainWindow.Command.IsEnabled = true;
                    mainWindow.Status.IsEnabled = true;
                    mainWindow.btnServiceRestart.IsEnabled = true;

                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ServerToClientMessagesServiceContract:JAMRegistrationStatusMessage(string messagetext)");

            }
            catch (Exception exception)
            {
                NordaVoExceptionAndLogger.HandleException(exception, NordaVoExceptionPolicy.GeneralPolicy);
                System.Windows.MessageBox.Show(
                            System.Windows.Application.Current.MainWindow,
                            "Error Occurred while registering JAMC",
                            "IXVEVO Device Connect Management Console Utility",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Error,
                            System.Windows.MessageBoxResult.Cancel);

                if (mainWindow != null)
                {
                    mainWindow.ProxySetting.IsEnabled = true;
                    mainWindow.Command.IsEnabled = true;
                    mainWindow.btnServiceRestart.IsEnabled = true;
                    // On error Status is disabled here, whereas the success path enables it.
                    mainWindow.Status.IsEnabled = false;

                }
            }
        }

        /// <summary>
        /// JAMs the registration detail message.
        /// </summary>
        /// <param name="jamRegistrationDetailDataContract">The jam registration detail data contract.</param>
        public void JAMRegistrationDetailMessage(JAMRegistrationDetailDataContract jamRegistrationDetailDataContract)
        {
            MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ServerToClientMessagesServiceContract:JAMRegistrationDetailMessage(string messagetext)");
                if (mainWindow != null && mainWindow.DataContextsObj != null)
                {
                    // The fields are filled only when the registry flag JAMRegistered trims and
                    // upper-cases to "Y"; otherwise the received details are ignored.
                    if (((RegistryClass.RegClassInstance.GetRegistryFieldValue("JAMRegistered")).Trim().ToUpper() == "Y"))
                    {
                        mainWindow.txtJAMRegistrationkey.Text = jamRegistrationDetailDataContract.JamRegistrationkey;
                        mainWindow.txtJAMNotes.Text = jamRegistrationDetailDataContract.JamNotes;                        
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ServerToClientMessagesServiceContract:JAMRegistrationDetailMessage(string messagetext)");
            }
            catch (Exception exception)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::ServerToClientMessagesServiceContract:JAMRegistrationDetailMessage" + exception.Message);
                NordaVoExceptionAndLogger.HandleException(exception, NordaVoExceptionPolicy.GeneralPolicy);
            }
        }

        /// <summary>
        /// JAMs the version state message.
        /// </summary>
        /// <param name="jamRegistrationDetailDataContract">The jam registration detail data contract.</param>
        public void JAMVersionStateMessage(JAMRegistrationDetailDataContract jamRegistrationDetailDataContract)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ServerToClientMessagesServiceContract:JAMVersionStateMessage(JAMRegistrationDetailDataContract jamRegistrationDetailDataContract)");
            MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            try
            {
                // Both status codes are compared after upper-casing and are shown as "Not
                // Registered"; every other status is displayed as received. A null main window or
                // null status raises NullReferenceException, which the catch logs and handles.
                if ((jamRegistrationDetailDataContract.JamStatus.ToUpper() == "INVALIDREGISTRATIONKEY") || (jamRegistrationDetailDataContract.JamStatus.ToUpper() == "NOTREGISTERED"))
                {
                    mainWindow.DataContextsObj.JAMStatus = "Not Registered";
                }
                else
                {
                    mainWindow.DataContextsObj.JAMStatus = jamRegistrationDetailDataContract.JamStatus;
                }
                // The installed version is written on both branches.
                mainWindow.txtJAMinstalledVersion.Text = jamRegistrationDetailDataContract.JamVersion;
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ServerToClientMessagesServiceContract:JAMVersionStateMessage(JAMRegistrationDetailDataContract jamRegistrationDetailDataContract)");
            }
            catch (Exception exception)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::ServerToClientMessagesServiceContract:JAMVersionStateMessage(JAMRegistrationDetailDataContract jamRegistrationDetailDataContract)" + exception.Message);
                NordaVoExceptionAndLogger.HandleException(exception, NordaVoExceptionPolicy.GeneralPolicy);
            }
        }



        /// <summary>
        /// Maps the contract's notification type to the popup's type and shows the message. Nothing
        /// here catches exceptions, so translation or display failures propagate back to the WCF
        /// dispatcher.
        /// </summary>
        public void SendNotificationMessage(BalloonNotificationDataContract notificationDataContract)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ServerToClientMessagesServiceContract:SendNotificationMessage(BalloonNotificationDataContract notificationDataContract)");
            MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            CommunicationManagerTranslator communicationManagerTranslator = new CommunicationManagerTranslator();
            NotificationType notificationType = communicationManagerTranslator.BaloonDataContractNotificationTypeToPopup(notificationDataContract.NotificationType);
            PopupUtil.PopupUtilInstance.ShowNotification(notificationDataContract.Message, notificationType, notificationDataContract.GeneralpanelVisibleTrueFalse, false, notificationDataContract.HideCloseButton);
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ServerToClientMessagesServiceContract:SendNotificationMessage(BalloonNotificationDataContract notificationDataContract)");
        }

        /// <summary>
        /// Shows an OK/Cancel popup carrying the command's guid. Errors are not caught here.
        /// </summary>
        public void SendNotificationMessageFromCommandInterpreter(BalloonNotificationDataContractForCommandInterpreter notificationDataContract)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ServerToClientMessagesServiceContract:SendNotificationMessageFromCommandInterpreter()");
            CommunicationManagerTranslator communicationManagerTranslator = new CommunicationManagerTranslator();
            NotificationType notificationType = communicationManagerTranslator.BaloonDataContractNotificationTypeToPopup(notificationDataContract.NotificationType);
            PopupUtil.PopupUtilInstance.ShowOkCancelNotification(notificationDataContract.Message, notificationType,notificationDataContract.CommandGuid, false);
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ServerToClientMessagesServiceContract:SendNotificationMessageFromCommandInterpreter()");
        }

        /// <summary>
        /// Only an error code of 0 changes the UI. The reset also requires the execute button to be
        /// disabled, which is the state the window is in while a command runs.
        /// </summary>
        public void NotifyCommandExecutionStatusToTray(int errorCode, string commandName, CommandInvokeType commandInvokeType, string commandResultXML)
        {
            MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ServerToClientMessagesServiceContract:NotifyCommandExecutionStatusToTray()");

            if (errorCode == 0)
            {
                // Resets the diagnostics panel, hides the progress indicator and shows the result.
                // If the diagnostics timer is still enabled, it is then stopped, disabled and
                // closed so it does not fire afterwards.
                if (mainWindow.btnCommandExecute.IsEnabled == false)
                {
                    mainWindow.IsDiagnosticExecuted = false;
                    mainWindow.pnldiagnostics.IsEnabled = true;
                    mainWindow.btnCommandExecute.Content = "Execute";
                    mainWindow.circularBar.Visibility = System.Windows.Visibility.Hidden;

                    mainWindow.ShowResult();
                    if (mainWindow.DiagExecutiontimer.Enabled)
                    {
                        mainWindow.DiagExecutiontimer.Stop();
                      
                        mainWindow.DiagExecutiontimer.Enabled = false;
                        mainWindow.DiagExecutiontimer.Close();
                    }
                }
            }

            // A non-zero error code reaches only this end-of-method log line; the window is left
            // unchanged.
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ServerToClientMessagesServiceContract:NotifyCommandExecutionStatusToTray()");
        }

        #endregion

    }
}
