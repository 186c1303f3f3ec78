/*
 * Hosts a WCF service on a local named pipe through which per-session client processes register a
 * duplex callback channel, and forwards notifications published on the notification manager to
 * those clients. The single instance is created lazily; its constructor wraps itself in a
 * ServiceHost, opens the pipe on a thread-pool thread, and subscribes four handlers to the
 * notification manager. Clients call ClientCallbackHeartBeat, which stores the calling session's
 * callback channel in a hashtable under the id the client supplies. Each handler enumerates the
 * local terminal-services sessions, builds the key user name followed by session id, and calls
 * back only the stored channels whose key matches and whose state is Opened. A matching channel in
 * any other state is closed and dropped from the table until the client sends another heartbeat.
 */
using System;
using System.Collections;
using System.ServiceModel;
using Microsoft.Practices.Prism.Events;
using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract;
using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract;
using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManager.Translator;
using IXVEVO.NordaVo.MC.Client.CommunicationManagerContractForServerCallbackTrayPipes.ServiceContracts;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;

namespace IXVEVO.NordaVo.MC.Client.CommunicationManagerContractForServerCallbackTrayPipes.CommunicationManagerImplementations
{
    /// <summary>
    /// InstanceContextMode.Single is needed because the host is built with ServiceHost(this), and
    /// WCF accepts a service object instance only in single-instance mode. Reentrant concurrency
    /// lets an operation make outgoing calls, such as callbacks, while the instance is in use,
    /// instead of deadlocking on its own lock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public sealed class CommunicationManagerCallBack : IClientPipes, IDisposable
    {
        #region Variables

        /// <summary>
        /// Lock taken only while the singleton is first created, so concurrent first reads
        /// construct a single instance.
        /// </summary>
        private static object syncRootForCommunicationManagerInstance = new Object();
        /// <summary>
        /// Volatile so the unlocked first check in the getter sees a fully published reference,
        /// which double-checked locking relies on.
        /// </summary>
        private static volatile CommunicationManagerCallBack instance;
        
        //Host for the callbackTrayPipe
        private ServiceHost serverHost = null;

        //This will store call back contracts of all clients for sending callbacks
        //We are storing it per session Id
        private Hashtable hashTablecallBackContracts;

        // Lock for the collection of ClientId CallBacks
        private static object syncLockHashTablecallBackContracts = new object();
        #endregion

        //Predicates for delegates
        #region Predicates

        private static Predicate<StringValuePayload> predicateForShowRegistrationStatus;
        /// <summary>
        /// Filters passed to Subscribe and set once in the constructor; they decide which payloads
        /// of the shared payload types reach this class's handlers.
        /// </summary>
        private static Predicate<JAMRegistrationStatusPayload> predicateForShowJAMRegistrationStatus;
        #endregion

        #region Delegates

        /// <summary>
        /// Used with BeginInvoke so OpenPipe runs on a thread-pool thread and the constructor does
        /// not wait for the pipe to open.
        /// </summary>
        private delegate void OpenPipeDelegate();
        #endregion

        #region Public

        /// <summary>
        /// Lazily created process-wide instance; the first read builds the host, starts opening the
        /// pipe and subscribes the handlers.
        /// </summary>
        public static CommunicationManagerCallBack CommunicationManagerCallBackInstance
        {
            get
            {
                // Fast path: once the instance exists, readers return it without taking the lock.
                if (instance == null)
                {
                    lock (CommunicationManagerCallBack.syncRootForCommunicationManagerInstance)
                    {

                        // Second check inside the lock: two threads that both passed the first
                        // check see that the instance now exists, so only one of them constructs
                        // it.
                        if (instance == null)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "CommunicationManagerCallBackInstance:CommunicationManagerCallBackInstance:Creating CommunicationManagerCallback Instance");
                            // If the constructor throws, the exception reaches the caller and
                            // instance stays null, so the next read tries again.
                            instance = new CommunicationManagerCallBack();
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "CommunicationManagerCallBackInstance:CommunicationManagerCallBackInstance:Created CommunicationManagerCallback Instance");
                        }
                    }
                }
                // The pipe may still be opening on the thread pool when this returns, so callers
                // cannot assume clients can connect yet.
                return instance;
            }
        }

        //To store the Callback instance for an incoming client Id 
        //Each client Id has its own Callback object in the collection of clients vs Callback objects
        public void ClientCallbackHeartBeat(string clientId)
        {
            // Called by a client over the pipe; OperationContext.Current is only set while a WCF
            // operation is executing, so this must stay inside the service call.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::CommunicationManagerCallBack:ClientCallbackHeartBeat(): Client Id :" + clientId.ToString());
                
                // Gets the duplex channel back to the calling client for this session; it is what
                // the Send handlers later use to push messages.
                IServerToClientMessagesServiceContractCallBack callbackContract = OperationContext.Current.GetCallbackChannel<IServerToClientMessagesServiceContractCallBack>();
                
                // A repeated heartbeat with the same id replaces the stored channel, so the most
                // recent connection from that client is the one called back.
                AddToCallBackCollection(clientId, callbackContract);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::CommunicationManagerCallBack:ClientCallbackHeartBeat(): Client Id :" + clientId.ToString());
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "Error::CommunicationManagerCallBack:ClientCallbackHeartBeat(): Client Id :" + clientId.ToString() + ":" + ex.Message);
                // The error is logged and passed to the user-process policy rather than rethrown
                // from here.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.UserProcessExceptionPolicy);
            }
        }

        /// <summary>
        /// Standard dispose pattern; Dispose(true) closes and releases the service host.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
       
        #endregion

        #region Private
        
        //Constructor
        private CommunicationManagerCallBack()
        {
            // Any failure is logged, handled and rethrown, so the singleton getter sees it and no
            // half-built instance is stored.
            try
            {

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::CommunicationManagerCallBack:CommunicationManagerCallBack()");
                // The table must exist before the host can accept heartbeats, because
                // AddToCallBackCollection writes into it.
                hashTablecallBackContracts = new Hashtable();

                if (null == serverHost)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "::CommunicationManagerCallBack:CommunicationManagerCallBack(): serverHost is null. Creating the object");
                    // The host wraps this existing object rather than creating service objects per
                    // call, so every client shares the same callback table.
                    serverHost = new ServiceHost(this);

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "::CommunicationManagerCallBack:CommunicationManagerCallBack(): serverHost is null. Calling delegate to open the server pipe");
                    OpenPipeDelegate openpipeDelegate = new OpenPipeDelegate(OpenPipe);
                    // Returns immediately; OpenPipe catches its own exceptions, so a failure to
                    // open is logged there and never reaches this constructor.
                    openpipeDelegate.BeginInvoke(null, null);
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "::CommunicationManagerCallBack:CommunicationManagerCallBack(): serverHost is null. Created the object");
                }

                //Subscribe for  events
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::CommunicationManagerCallBack:CommunicationManager(): Subscribe for SendNotificationMessage");
                // Removing any earlier registration before subscribing keeps the handler from
                // being registered twice, which would send every notification twice.
                NotificationManager.NotificationManagerInstance.Unsubscribe<BalloonNotificationPayload>(SendNotificationMessage);
                NotificationManager.NotificationManagerInstance.Subscribe<BalloonNotificationPayload>(SendNotificationMessage);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::CommunicationManagerCallBack:CommunicationManager(): Subscribed for SendNotificationMessage");

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::CommunicationManagerCallBack:CommunicationManager(): Subscribe for SendRegistrationStatusToClient");
                NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(SendRegistrationStatusToClient);
                // The filter passes only payloads tagged RegistrationStatusForClient. All other
                // StringValuePayload events never reach the handler.
                predicateForShowRegistrationStatus += (StringValuePayload i) => (i.StringPayloadEnum == StringValuePayloadEnum.RegistrationStatusForClient);
                // Background-thread delivery runs the handler off the publisher's thread, so the
                // session scan and the callback calls do not block the code that published the
                // event.
                NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(SendRegistrationStatusToClient, ThreadOption.BackgroundThread, false, predicateForShowRegistrationStatus);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::CommunicationManagerCallBack:CommunicationManager(): Subscribed for SendRegistrationStatusToClient");

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::CommunicationManager:CommunicationManager(): Subscribe for SendRegistrationStatusToClient");
                // Same unsubscribe-then-subscribe order as above, here for the JAM registration
                // payloads.
                NotificationManager.NotificationManagerInstance.Unsubscribe<JAMRegistrationStatusPayload>(SendJAMRegistrationStatusToClient);
                // The filter passes the JAM registration status and the JAM details and version state that the
                // controller reads for a tray's request; registration details for the server stay with the controller.
                predicateForShowJAMRegistrationStatus += (JAMRegistrationStatusPayload i) => (i.JAMRegistrationPayloadEnum != JAMRegistrationStatusPayloadEnum.RegistrationDetailForRegisterClient);
                NotificationManager.NotificationManagerInstance.Subscribe<JAMRegistrationStatusPayload>(SendJAMRegistrationStatusToClient, ThreadOption.BackgroundThread, false, predicateForShowJAMRegistrationStatus);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::CommunicationManager:CommunicationManager(): Subscribed for SendRegistrationStatusToClient");

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::CommunicationManagerCallBack:CommunicationManager(): Subscribe for SendNotificationMessageFromCommandInterpreter");
                // Subscription for command-interpreter balloons; no filter is given, so every
                // payload of this type reaches the handler.
                NotificationManager.NotificationManagerInstance.Unsubscribe<BalloonNotificationPayloadForCommandInterpreter>(SendNotificationMessageFromCommandInterpreter);
                NotificationManager.NotificationManagerInstance.Subscribe<BalloonNotificationPayloadForCommandInterpreter>(SendNotificationMessageFromCommandInterpreter);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::CommunicationManagerCallBack:CommunicationManager(): Subscribed for SendNotificationMessageFromCommandInterpreter");

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::CommunicationManagerCallBack:CommunicationManagerCallBack()");
            }
            catch (Exception ex)
            {
                // Logged through the user-process policy and then rethrown so construction visibly
                // fails.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.UserProcessExceptionPolicy);
                throw;
            }

        }

        //Send Balloon Notification from Sys Tray App to Client
        private void SendNotificationMessage(BalloonNotificationPayload baloonNotificationPayload)
        {
            // Errors from the session scan are rethrown, while errors from a single client's
            // callback are caught inside the loop so one bad client does not stop the rest.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::CommunicationManagerCallBack:SendMessageToClient()");

                // Cassia lists the terminal-services sessions of the local machine; the message is
                // offered to each signed-in session in turn.
                Cassia.ITerminalServicesManager manager = new Cassia.TerminalServicesManager();
                using (Cassia.ITerminalServer agent = manager.GetLocalServer())
                {
                    // The server object must be opened before GetSessions is called; the using
                    // block releases it after the loop.
                    agent.Open();
                    foreach (Cassia.ITerminalServicesSession session in agent.GetSessions())
                    {
                        // Sessions with no user account are skipped, since no client key can be
                        // built for them.
                        if (session.UserAccount != null)
                        {
                            string userName = session.UserAccount.Value;
                            string sessionId = session.SessionId.ToString();
                            // Key example: user name "svc" in session 3 gives "svc3"; a heartbeat
                            // must have registered exactly that string for this session to be
                            // reached.
                            string clientId = userName + sessionId;

                            IServerToClientMessagesServiceContractCallBack callbackContract = null;
                            // No entry for the key leaves callbackContract null and the session is
                            // skipped without error.
                            if (hashTablecallBackContracts.Contains(clientId))
                            {
                                callbackContract = (IServerToClientMessagesServiceContractCallBack)hashTablecallBackContracts[clientId];
                            }

                            if (callbackContract != null)
                            {
                                // WCF callback channels implement ICommunicationObject, so the
                                // cast gives access to State; only an Opened channel is called.
                                if (((ICommunicationObject)callbackContract).State == CommunicationState.Opened)
                                {
                                    try
                                    {
                                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Info::CommunicationManagerCallBack:SendMessageToClient():Sending to Client " + clientId);
                                        BalloonNotificationDataContract baloonNotificationDataContract = new BalloonNotificationDataContract();
                                        // The payload's notification type is converted to the
                                        // contract's type by the translator before sending;
                                        // message text and the two panel flags are copied as they
                                        // are.
                                        CommunicationManagerTranslator communicationManagerTranslator = new CommunicationManagerTranslator();
                                        baloonNotificationDataContract.Message = baloonNotificationPayload.Message;
                                        baloonNotificationDataContract.NotificationType = communicationManagerTranslator.BaloonNotificationTypePayloadToContract(baloonNotificationPayload.NotificationType);
                                        baloonNotificationDataContract.GeneralpanelVisibleTrueFalse = baloonNotificationPayload.GeneralpanelVisibleTrueFalse;
                                        baloonNotificationDataContract.HideCloseButton = baloonNotificationPayload.HideCloseButton;
                                        callbackContract.SendNotificationMessage(baloonNotificationDataContract);
                                    }
                                    catch (EndpointNotFoundException endpointNotFoundException)
                                    {
                                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "Error::CommunicationManagerCallBack:SendNotificationMessage(): EndpointNotFoundException : Client not available." + "ClientId :" + clientId + ":" + endpointNotFoundException.Message);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any other error is logged and handled here, and the loop
                                        // goes on to the next session.
                                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "Error::CommunicationManagerCallBack:SendNotificationMessage():" + ex.Message);
                                        NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.UserProcessExceptionPolicy);
                                    }
                                }
                                else
                                {
                                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Info::CommunicationManagerCallBack:SendMessageToClient(): Client Channel not opened for " + clientId);
                                    // Closes the channel and drops the entry; this is safe inside
                                    // the loop because the loop enumerates sessions, not the
                                    // hashtable. A later heartbeat adds the client back.
                                    RemoveFromCallBackCollection(clientId);
                                }
                            }
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::CommunicationManagerCallBack:SendMessageToClient()");
            }
            catch
            {
                // Only failures outside the per-client try, such as opening the server or listing
                // sessions, reach this point, and they are rethrown to the notification manager.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "End::CommunicationManagerCallBack:SendMessageToClient()");
                throw;
            }
        }

        //Send Registration Complete Notification from Sys Tray App to Client
        private void SendRegistrationStatusToClient(StringValuePayload stringValueRegistrationStatusPayload)
        {
            // Only StringValuePayloads tagged RegistrationStatusForClient arrive here, because of
            // the filter set in the constructor.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::CommunicationManagerCallBack:SendRegistrationStatusToClient()");

                // Same session scan and key lookup as SendNotificationMessage; only the callback
                // that is invoked differs.
                Cassia.ITerminalServicesManager manager = new Cassia.TerminalServicesManager();
                using (Cassia.ITerminalServer agent = manager.GetLocalServer())
                {
                    agent.Open();
                    foreach (Cassia.ITerminalServicesSession session in agent.GetSessions())
                    {
                        if (session.UserAccount != null)
                        {
                            string userName = session.UserAccount.Value;
                            string sessionId = session.SessionId.ToString();
                            string clientId = userName + sessionId;

                            IServerToClientMessagesServiceContractCallBack callbackContract = null;
                            if (hashTablecallBackContracts.Contains(clientId))
                            {
                                callbackContract = (IServerToClientMessagesServiceContractCallBack)hashTablecallBackContracts[clientId];
                            }

                            if (callbackContract != null)
                            {
                                if (((ICommunicationObject)callbackContract).State == CommunicationState.Opened)
                                {
                                    try
                                    {
                                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Info::CommunicationManagerCallBack:SendRegistrationStatusToClient():Sending to Client " + clientId);
                                        // Only the payload's string value is sent; the payload
                                        // kind is not forwarded to the client.
                                        callbackContract.RegistrationStatusMessage(stringValueRegistrationStatusPayload.StringValue);
                                    }
                                    catch (EndpointNotFoundException endpointNotFoundException)
                                    {
                                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "Error::CommunicationManagerCallBack:SendRegistrationStatusToClient(): EndpointNotFoundException : Client not available." + "ClientId :" + clientId + ":" + endpointNotFoundException.Message);
                                    }
                                    catch (Exception ex)
                                    {
                                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "Error::CommunicationManagerCallBack:SendRegistrationStatusToClient():" + ex.Message);
                                        NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.UserProcessExceptionPolicy);
                                    }
                                }
                                else
                                {
                                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Info::CommunicationManagerCallBack:SendRegistrationStatusToClient(): Client Channel not opened for " + clientId);
                                    // Channel not Opened: closed and removed so later
                                    // notifications skip it until the client sends another
                                    // heartbeat.
                                    RemoveFromCallBackCollection(clientId);
                                }
                            }
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::CommunicationManagerCallBack:SendRegistrationStatusToClient()");
            }
            catch
            {
                // Failures of the session scan itself are logged and rethrown to the caller.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "End::CommunicationManagerCallBack:SendRegistrationStatusToClient()");
                throw;
            }
        }

        //Send Registration Complete Notification from Sys Tray App to Client
        private void SendJAMRegistrationStatusToClient(JAMRegistrationStatusPayload jamRegistrationStatusPayload)
        {
            // Every payload kind except RegistrationDetailForRegisterClient arrives here, because
            // of the constructor's filter.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::CommunicationManagerCallBack:SendRegistrationStatusToClient()");

                Cassia.ITerminalServicesManager manager = new Cassia.TerminalServicesManager();
                using (Cassia.ITerminalServer agent = manager.GetLocalServer())
                {
                    // The local server must be opened before its sessions can be listed.
                    agent.Open();
                    foreach (Cassia.ITerminalServicesSession session in agent.GetSessions())
                    {
                        if (session.UserAccount != null)
                        {
                            //Getting the username from terminal service
                            string userName = session.UserAccount.Value;
                            //Getting the sessionId from terminal service
                            string sessionId = session.SessionId.ToString();
                            //concat session Id and client id to get a unique key. We need to do this since there
                            //could be multiple clients/sessions from same username.
                            string clientId = userName + sessionId;

                            // An absent key leaves the contract null, and that session is skipped.
                            IServerToClientMessagesServiceContractCallBack callbackContract = null;
                            if (hashTablecallBackContracts.Contains(clientId))
                            {
                                callbackContract = (IServerToClientMessagesServiceContractCallBack)hashTablecallBackContracts[clientId];
                            }

                            //Call the callback method defined in the ManagementConsoleService contaract - For a server to client call
                            if (callbackContract != null)
                            {
                                // Calls go only to Opened channels; any other state leads to
                                // removal in the else branch below.
                                if (((ICommunicationObject)callbackContract).State == CommunicationState.Opened)
                                {
                                    try
                                    {
                                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Info::CommunicationManagerCallBack:SendRegistrationStatusToClient():Sending to Client " + clientId);
                                        //Fire the callback method that matches the payload
                                        if (jamRegistrationStatusPayload.JAMRegistrationPayloadEnum == JAMRegistrationStatusPayloadEnum.RegistrationStatusForJAM)
                                        {
                                            // Kind RegistrationStatusForJAM sends only the status
                                            // value, without building the detail contract.
                                            callbackContract.JAMRegistrationStatusMessage(jamRegistrationStatusPayload.JamStatus);
                                        }
                                        else
                                        {
                                            // For every other kind that passes the filter, the
                                            // same detail contract carrying key, name, contact,
                                            // notes, status and version is built and sent by one
                                            // of two callbacks.
                                            JAMRegistrationDetailDataContract detail = new JAMRegistrationDetailDataContract
                                            {
                                                JamRegistrationkey = jamRegistrationStatusPayload.JamRegistrationkey,
                                                JamFirstName = jamRegistrationStatusPayload.JamFirstName,
                                                JamLastName = jamRegistrationStatusPayload.JamLastName,
                                                JamEmail = jamRegistrationStatusPayload.JamEmail,
                                                JamPhone = jamRegistrationStatusPayload.JamPhone,
                                                JamNotes = jamRegistrationStatusPayload.JamNotes,
                                                JamStatus = jamRegistrationStatusPayload.JamStatus,
                                                JamVersion = jamRegistrationStatusPayload.JamVersion,
                                            };
                                            if (jamRegistrationStatusPayload.JAMRegistrationPayloadEnum == JAMRegistrationStatusPayloadEnum.NotifyJAMVersionStateDetail)
                                            {
                                                // Kind NotifyJAMVersionStateDetail goes to the
                                                // version-state callback; every other remaining kind
                                                // goes to the registration-detail callback.
                                                callbackContract.JAMVersionStateMessage(detail);
                                            }
                                            else
                                            {
                                                callbackContract.JAMRegistrationDetailMessage(detail);
                                            }
                                        }
                                    }
                                    catch (EndpointNotFoundException endpointNotFoundException)
                                    {
                                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "Error::CommunicationManagerCallBack:SendRegistrationStatusToClient(): EndpointNotFoundException : Client not available." + "ClientId :" + clientId + ":" + endpointNotFoundException.Message);
                                        // Moves on to the next session; an unreachable client does
                                        // not stop delivery to the others.
                                        continue;
                                    }
                                    catch (Exception ex)
                                    {
                                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "Error::CommunicationManagerCallBack:SendRegistrationStatusToClient():" + ex.Message);
                                        NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.UserProcessExceptionPolicy);
                                        // After the error is handled the loop goes on with the
                                        // next session, as for a missing endpoint.
                                        continue;
                                    }
                                }
                                else
                                {
                                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Info::CommunicationManagerCallBack:SendRegistrationStatusToClient(): Client Channel not opened for " + clientId);
                                    // Removal closes the stale channel so the next scan does not
                                    // try it again.
                                    RemoveFromCallBackCollection(clientId);
                                }
                            }
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::CommunicationManagerCallBack:SendRegistrationStatusToClient()");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "End::CommunicationManagerCallBack:SendRegistrationStatusToClient()");
                // Errors outside the per-client try are rethrown to the notification manager.
                throw;
            }
        }

        //Send Balloon Notification from Sys Tray App to commnad interpreter - This is for a particular JAM. No notification crossover between different JAMs that are running in the same Terminal server session
        private void SendNotificationMessageFromCommandInterpreter(BalloonNotificationPayloadForCommandInterpreter balloonNotificationPayloadForCommandInterpreter)
        {
            // Like the balloon handler, but the contract also carries the command's Guid so the
            // receiving client can tie the message to one command.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::CommunicationManagerCallBack:SendNotificationMessageFromCommandInterpreter()");

                Cassia.ITerminalServicesManager manager = new Cassia.TerminalServicesManager();
                // Same local session scan as the other handlers; each signed-in session with an
                // Opened channel gets the message.
                using (Cassia.ITerminalServer agent = manager.GetLocalServer())
                {
                    agent.Open();
                    foreach (Cassia.ITerminalServicesSession session in agent.GetSessions())
                    {
                        if (session.UserAccount != null)
                        {
                            string userName = session.UserAccount.Value;
                            string sessionId = session.SessionId.ToString();
                            string clientId = userName + sessionId;

                            IServerToClientMessagesServiceContractCallBack callbackContract = null;
                            // No registered channel for this session means the session is skipped.
                            if (hashTablecallBackContracts.Contains(clientId))
                            {
                                callbackContract = (IServerToClientMessagesServiceContractCallBack)hashTablecallBackContracts[clientId];
                            }

                            if (callbackContract != null)
                            {
                                if (((ICommunicationObject)callbackContract).State == CommunicationState.Opened)
                                {
                                    try
                                    {
                                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Info::CommunicationManagerCallBack:SendNotificationMessageFromCommandInterpreter():Sending to Client " + clientId);
                                        BalloonNotificationDataContractForCommandInterpreter baloonNotificationDataContractFCommandInterpreter = new BalloonNotificationDataContractForCommandInterpreter();
                                        CommunicationManagerTranslator communicationManagerTranslator = new CommunicationManagerTranslator();
                                        baloonNotificationDataContractFCommandInterpreter.Message = balloonNotificationPayloadForCommandInterpreter.Message;
                                        // The CommandGuid is copied unchanged from the payload to
                                        // the contract.
                                        baloonNotificationDataContractFCommandInterpreter.CommandGuid = balloonNotificationPayloadForCommandInterpreter.CommandGuid;
                                        // This payload type uses its own translator method to map
                                        // the notification type.
                                        baloonNotificationDataContractFCommandInterpreter.NotificationType = communicationManagerTranslator.BaloonNotificationTypeCommandInterpreterPayloadToContract(balloonNotificationPayloadForCommandInterpreter.NotificationType);
                                        callbackContract.SendNotificationMessageFromCommandInterpreter(baloonNotificationDataContractFCommandInterpreter);
                                    }
                                    catch (EndpointNotFoundException endpointNotFoundException)
                                    {
                                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "Error::CommunicationManagerCallBack:SendNotificationMessageFromCommandInterpreter(): EndpointNotFoundException : Client not available." + "ClientId :" + clientId + ":" + endpointNotFoundException.Message);
                                        // An unreachable client is logged and the loop continues
                                        // with the next session.
                                        continue;
                                    }
                                    catch (Exception ex)
                                    {
                                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "Error::CommunicationManagerCallBack:SendNotificationMessageFromCommandInterpreter():" + ex.Message);
                                        NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.UserProcessExceptionPolicy);
                                        continue;
                                    }
                                }
                                else
                                {
                                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Info::CommunicationManagerCallBack:SendNotificationMessageFromCommandInterpreter(): Client Channel not opened for " + clientId);
                                    // A channel that is no longer Opened is closed and removed
                                    // from the table.
                                    RemoveFromCallBackCollection(clientId);
                                }
                            }
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::CommunicationManagerCallBack:SendNotificationMessageFromCommandInterpreter()");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "End::CommunicationManagerCallBack:SendRegistrationStatusToClient()");
                // Failures of the scan itself are rethrown after logging.
                throw;
            }
        }

        #region CommunicationServices
        //Add to hash table of clientids and callbacks. Update a dictionary with ClientId/Key Vs Call back is invoked by the client each time a communication start happens from client
        private void AddToCallBackCollection(string clientId, IServerToClientMessagesServiceContractCallBack callbackContract)
        {
            // Shares the static lock with RemoveFromCallBackCollection, so an add and a remove
            // never change the table at the same time.
            try
            {
                System.Threading.Monitor.Enter(CommunicationManagerCallBack.syncLockHashTablecallBackContracts);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::CommunicationManagerCallBack:AddToCallBackCollection(): Client Id :" + clientId.ToString());
                // Hashtable.Add throws on an existing key, so a repeated id takes the indexer
                // branch and overwrites the old channel instead.
                if (hashTablecallBackContracts.Contains(clientId))
                {
                    hashTablecallBackContracts[clientId] = callbackContract;
                }
                else
                {
                    hashTablecallBackContracts.Add(clientId, callbackContract);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::CommunicationManagerCallBack:AddToCallBackCollection(): Client Id :" + clientId.ToString());
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "Error::CommunicationManagerCallBack:AddToCallBackCollection(): Client Id :" + clientId.ToString() + ":" + ex.Message);
                // Rethrown so ClientCallbackHeartBeat logs and handles it.
                throw;
            }
            finally
            {
                // Released in finally so an exception while updating the table cannot leave the
                // lock held.
                System.Threading.Monitor.Exit(CommunicationManagerCallBack.syncLockHashTablecallBackContracts);
            }
        }

        //Remove from hash table of clientids and callbacks. 
        private void RemoveFromCallBackCollection(string clientId)
        {
            try
            {
                // Same lock as the add path, so a heartbeat cannot re-register a client while its
                // old channel is being torn down.
                System.Threading.Monitor.Enter(CommunicationManagerCallBack.syncLockHashTablecallBackContracts);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::CommunicationManagerCallBack:RemoveFromCallBackCollection(): Client Id :" + clientId.ToString());
                IServerToClientMessagesServiceContractCallBack callbackContract = (IServerToClientMessagesServiceContractCallBack)hashTablecallBackContracts[clientId];
                // The channel is closed before its entry is removed, so a channel is not dropped
                // from the table while still open.
                this.CloseChannel((ICommunicationObject)callbackContract);
                // Hashtable.Remove does nothing when the key is absent.
                hashTablecallBackContracts.Remove(clientId);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::CommunicationManagerCallBack:RemoveFromCallBackCollection(): Client Id :" + clientId.ToString());
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "Error::CommunicationManagerCallBack:RemoveFromCallBackCollection(): Client Id :" + clientId.ToString() + ":" + ex.Message);
                // Rethrown to the Send handler that called it; the lock is still released in
                // finally.
                throw;
            }
            finally
            {
                System.Threading.Monitor.Exit(CommunicationManagerCallBack.syncLockHashTablecallBackContracts);
            }
        }
        #endregion

        private void OpenPipe()
        {
            // Runs on a thread-pool thread; every exception is caught here because no caller waits
            // for this method.
            try
            {
                DateTime startTime = DateTime.UtcNow;
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::CommunicationManagerCallBack:OpenPipe():BeginTime- " + startTime.ToString());

                //This method can be called a number of ways. So re-reading the install type from Registry
                bool isSWOnly=false;
                // Reads the install type again from the registry on each call; the value is
                // trimmed and upper-cased, so " 1 " counts as "1" and opens the pipe.
                if(RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallTypeSWOnly").ToUpper().Trim()=="1")
                {
                   isSWOnly=true;
                }
                // For any other value no endpoint is added, and the host stays created but not
                // opened, so no client can connect.
                if(isSWOnly==true)
                {
                        // The endpoint must be added before Open; adding it after the host is open
                        // throws.
                        serverHost.AddServiceEndpoint(LocalPipe.Endpoint<IClientPipes>("net.pipe://localhost/ServerCallBackPipe"));
                        serverHost.Open();
                }
                DateTime endtime = DateTime.UtcNow;
                // Elapsed time of the open, logged in milliseconds.
                TimeSpan timetakenTimeSpan = endtime.Subtract(startTime);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::CommunicationManagerCallBack:OpenPipe():EndTime- " + endtime.ToString() + " Time Taken : " + timetakenTimeSpan.TotalMilliseconds.ToString());
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "Error::CommunicationManagerCallBack:OpenPipe():" + ex.Message);
                // A failed open is logged and handled but not rethrown; the host stays unopened
                // and heartbeats cannot arrive.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.UserProcessExceptionPolicy);
            }
        }

        private void CloseChannel(ICommunicationObject channel)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::CommunicationManagerCallBack:CloseChannel(ICommunicationObject channel)");
                // A null channel or one already Closed skips the close step.
                if ((null != channel) && (channel.State != CommunicationState.Closed))
                {
                    // A Faulted channel cannot be closed gracefully (Close throws), so it is
                    // aborted instead.
                    if (channel.State == CommunicationState.Faulted)
                    {
                        channel.Abort();
                    }
                    else
                    {
                        ((ICommunicationObject)channel).Close();
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::CommunicationManagerCallBack:CloseChannel(ICommunicationObject channel)");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.TRACE, "Error::CommunicationManagerCallBack:CloseChannel(ICommunicationObject channel):" + ex.Message);
                // If the graceful close throws, the channel is aborted so its resources are freed.
                if (null != channel)
                {
                    channel.Abort();
                }
            }
            finally
            {
                // Abort on a channel that is already closed or aborted has no further effect, so
                // this final Abort and Dispose apply to every non-null channel whichever path ran
                // above.
                channel.Abort();
                ((IDisposable)channel).Dispose();
                // Only clears the local parameter; the caller's reference is unchanged.
                channel = null;
            }
        }

        
        /// <summary>
        /// Closes the host gracefully if it is not yet closed, then aborts it so resources are
        /// freed even if the close did not finish cleanly.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (serverHost != null)
                {
                    if (serverHost.State != CommunicationState.Closed)
                    {
                        serverHost.Close();
                    }
                    // Abort after Close has no further effect on a host that closed normally.
                    serverHost.Abort();
                }
            }
        }
        #endregion
    }
}
