/*
 * Keeps one process-wide SignalR duplex connection to a management hub and passes messages between
 * it and the in-process notification bus. The singleton accessor builds the client once. Its
 * constructor subscribes to start and stop notifications. When the registry marks the instance
 * registered and a duplex flag is on, it also creates the hub connection and starts it on a
 * dedicated thread. Starting blocks until the hub connects; any exception while starting, or a
 * close not caused by a deliberate stop, arms a repeating timer whose ticks retry the start.
 * Messages the hub pushes through its SendMessage method are republished on the bus as
 * DuplexMessageReceived payloads.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Hubs;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;

namespace IXVEVO.NordaVo.ManagementConsole.Client.DuplexClient
{
    /// <summary>
    /// Holds the hub connection, its proxy, the retry timer and the start thread as instance
    /// fields. These fields are shared by the notification handlers, the start thread, timer ticks
    /// and SignalR event callbacks, which can run on different threads.
    /// </summary>
    public class DuplexClient
    {
        #region Fields

        /// <summary>
        /// Filled by CreateConnection from the registry InstanceID value. It is sent both as the
        /// instanceid query-string value on connect and as the first argument of FromClient calls,
        /// which are skipped while it is empty.
        /// </summary>
        string instanceId = string.Empty;
        /// <summary>
        /// Null until CreateConnection assigns it, and null again after StopConnection.
        /// StartDuplexThread builds a new connection only when this is null; otherwise it restarts
        /// the existing one.
        /// </summary>
        HubConnection hubConnection;
        IHubProxy hubProxy;
        /// <summary>
        /// Set to true just before a deliberate Stop and reset to false by every StartConnection.
        /// HubConnectionClosed reads it to tell a requested close, which must not retry, from a
        /// dropped one, which arms the retry timer.
        /// </summary>
        bool stopConnection;

        /// <summary>
        /// Marked volatile so a thread passing the unlocked null check in DuplexClientInstance sees
        /// a fully constructed object, not a half-published reference.
        /// </summary>
        private static volatile DuplexClient instance;
        private static object syncRootForDuplexClientInstance = new Object();

        /// <summary>
        /// Reused across retries. StartTimer attaches its Elapsed handler and StopTimer removes it,
        /// so repeated StartTimer calls do not stack handlers.
        /// </summary>
        System.Timers.Timer retryTimer = new System.Timers.Timer();
        /// <summary>
        /// A Thread object can be started once, so StartDuplexThread clears this after running and
        /// StartConnection creates a new one when it finds null.
        /// </summary>
        Thread duplexThread;

        #endregion

        #region Constructor

        /// <summary>
        /// Private, so instances come from DuplexClientInstance. The thread is created before
        /// Initialize so StartConnection(null) has one to start. When Initialize returns false
        /// (unregistered or flags off), the thread stays unstarted, but the start and stop
        /// subscriptions are already in place for a later NotifyToDuplexToStart. Exceptions are
        /// logged and handled here, so the singleton is still assigned when setup fails.
        /// </summary>
        DuplexClient()
        {            
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "Begin::DuplexClient:DuplexClient()");
                duplexThread = new Thread(StartDuplexThread);
                if (Initialize())
                {
                    // A null payload takes the threaded path in StartConnection, so neither the
                    // constructor nor the lock held around it in DuplexClientInstance waits for
                    // the hub to connect.
                    StartConnection(null);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "End::DuplexClient:DuplexClient()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::DuplexClient:DuplexClient():Exception occurred while initializing the duplex connection");                
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NordaVoMcServiceExceptionPolicy);
            }
        }

        #endregion


        /// <summary>
        /// Double-checked locking. The outer null check skips the lock after the first creation,
        /// and the inner check stops a thread that waited on the lock from building a second
        /// client. The first access therefore also triggers the first connection attempt.
        /// </summary>
        public static DuplexClient DuplexClientInstance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRootForDuplexClientInstance)
                    {
                        if (instance == null)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient:DuplexClientInstance:Creating new DuplexClient Instance");
                            instance = new DuplexClient();
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient:DuplexClientInstance:Created new DuplexClient Instance successfully");
                        }
                    }
                }
                return instance;
            }
        }

        #region Connection Operations

        /// <summary>
        /// Entry point for both the constructor and NotifyToDuplexToStart notifications. It clears
        /// stopConnection so a later close counts as transient again, then chooses how to run
        /// StartDuplexThread.
        /// </summary>
        private void StartConnection(StringValuePayload payload)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "Begin::DuplexClient:StartConnection()");
                stopConnection = false;
                // A null payload or empty StringValue starts the dedicated thread and returns at
                // once. A non-empty StringValue connects synchronously on the caller's thread,
                // which for a notification is the bus's background thread. For example, the
                // constructor passes null and goes threaded, while a payload whose StringValue is
                // "x" runs inline.
                bool payloadCheck = payload == null || (payload != null && string.IsNullOrEmpty(payload.StringValue));
                if (payloadCheck)
                {
                    if (duplexThread == null)
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient:StartConnection() : Thread is created and started");
                        duplexThread = new Thread(StartDuplexThread);
                    }
                    duplexThread.Start();
                }
                else
                {
                    StartDuplexThread();
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "End::DuplexClient:StartConnection()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::DuplexClient:StartConnection():Exception occurred while starting connection. " + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NordaVoMcServiceExceptionPolicy);
            }
        }

        /// <summary>
        /// Handler for NotifyToDuplexToStop. stopConnection is set before Stop because Closed can
        /// be raised while hubConnection is still assigned, and HubConnectionClosed must see the
        /// flag to skip the retry. Clearing hubConnection afterwards makes the next start build a
        /// fresh connection, re-reading the instance id and URL.
        /// </summary>
        private void StopConnection(StringValuePayload payload)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::DuplexClient:StopConnection()");
                // A deliberate stop also cancels any pending retry, so no tick reconnects afterwards.
                StopTimer();
                if (hubConnection != null)
                {
                    stopConnection = true;
                    hubConnection.Stop();
                    hubConnection = null;
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::DuplexClient:StopConnection()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::DuplexClient:StopConnection():Exception occurred while stopping the connection. " + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NordaVoMcServiceExceptionPolicy);
            }
        }

        #endregion

        #region Private functions
        
        /// <summary>
        /// Calls the hub's FromClient method with the instance id and the message and blocks until
        /// the server completes the call. It does nothing while no instance id is known. Failures
        /// are logged and rethrown to the caller.
        /// </summary>
        private void SendMessageToServer(string message)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "Begin::DuplexClient:SendMessageToServer()");
                if (!string.IsNullOrEmpty(instanceId))
                {
                    hubProxy.Invoke("FromClient", instanceId, message).Wait();
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "End::DuplexClient:SendMessageToServer()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::DuplexClient:SendMessageToServer():Exception occurred while sending message to server. " + ex.Message);
                throw ex;
            }
        }        

        /// <summary>
        /// Body of the dedicated thread and of every retry tick. It creates a connection when none
        /// exists, blocks on Start until the hub connects, then stops the retry timer. Any
        /// exception is caught and turned into StartTimer, so the next tick tries again.
        /// </summary>
        private void StartDuplexThread()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "Begin::DuplexClient:StartDuplexThread()");
                if (hubConnection == null)
                {
                    // CreateConnection leaves hubConnection null when the instance id or the
                    // DuplexUrl setting is empty; that case is only logged below and arms no
                    // retry.
                    CreateConnection();
                }

                if (hubConnection != null)
                {
                    if (hubConnection.ConnectionId == null)
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient:StartDuplexThread()-Connection id is null.");
                    }
                    // Wait surfaces a failed start as an exception, which lands in the catch and
                    // schedules a retry.
                    hubConnection.Start().Wait();
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient:StartDuplexThread()-Connection id:" + hubConnection.ConnectionId);

                    // Stopping the timer here ends the retry loop once a tick manages to connect.
                    StopTimer();
                }
                else
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient:StartDuplexThread()::hubconnection is null so not started the duplex connection.");
                }
                if (duplexThread != null)
                {
                    duplexThread = null;
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "End::DuplexClient:StartDuplexThread()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::DuplexClient:StartDuplexThread():Exception occurred while starting connection. " + ex.Message);
                // StartTimer restarts the countdown, so after each failed attempt the next try
                // comes one full DuplexRetryTime interval later.
                StartTimer();
            }            
        }        

        /// <summary>
        /// Subscribes to start and stop notifications unconditionally. It then creates the
        /// connection, without starting it, when the registry Registered value is exactly "Y" and
        /// at least one of the internal or external duplex flags is on. It returns whether that
        /// condition held, and exceptions are rethrown to the constructor.
        /// </summary>
        private bool Initialize()
        {
            bool retValue = false;            
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "Begin::DuplexClient:Initialize()");
                Subscribe();

                if (RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered") == "Y" &&
                    (ConfigManager.ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsInternalDuplexEnabled || ConfigManager.ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsExternalDuplexEnabled))
                {
                    CreateConnection();
                    retValue = true;
                }
                else
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient:Initialize()::Instance is not registered or duplex flags are turned off, so duplex connection is not established.");
                }                

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "End::DuplexClient:Initialize()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::DuplexClient:Initialize():Exception occurred while initialzing the duplex connection. " + ex.Message);
                throw ex;
            }
            return retValue;
        }

        /// <summary>
        /// Builds a HubConnection from the registry instance id and the DuplexUrl app setting, then
        /// attaches the event handlers, the web proxy and the SendMessage hub callback. When either
        /// value is empty, nothing is assigned and hubConnection keeps its previous value.
        /// Exceptions are rethrown, and in StartDuplexThread they arm the retry timer.
        /// </summary>
        private void CreateConnection()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::DuplexClient:CreateConnection()");

                // Re-read on every creation, so a changed registry InstanceID takes effect once
                // StopConnection clears the connection and a start follows.
                instanceId = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstanceID");
                if (!string.IsNullOrEmpty(instanceId))
                {
                    // The dictionary becomes the connection's query string, so the hub receives
                    // instanceid with this id when the connection is made.
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("instanceid", instanceId);
                    string url = System.Configuration.ConfigurationManager.AppSettings["DuplexUrl"];

                    if (!string.IsNullOrEmpty(url))
                    {
                        hubConnection = new HubConnection(url, dict);
                        // Calls and callbacks through hubProxy are routed to the server hub named
                        // MgtSMCHub.
                        hubProxy = hubConnection.CreateHubProxy("MgtSMCHub");

                        // Received carries the raw message text, so the string overload of
                        // HubConnectionReceived is the one bound here.
                        hubConnection.Received += HubConnectionReceived;
                        hubConnection.Reconnected += HubConnectionReconnected;
                        hubConnection.Reconnecting += HubConnectionReconnecting;
                        hubConnection.Error += HubConnectionError;
                        hubConnection.ConnectionSlow += HubConnectionConnectionSlow;
                        // Closed is the one event here that drives recovery; the other handlers
                        // just log state.
                        hubConnection.Closed += HubConnectionClosed;
                        
                        CloudProxyInfo cpInfo = new CloudProxyInfo();
                        // Connection requests go through the web proxy that CloudProxyInfo
                        // supplies.
                        hubConnection.Proxy = cpInfo.WebProxy;

                        // Server invocations of SendMessage with one string argument are forwarded
                        // to the local SendMessage, which republishes them on the notification
                        // bus.
                        if (hubProxy != null)
                        {
                            //Handle message from hub
                            hubProxy.On<string>("SendMessage", message =>
                            {
                                SendMessage(message);
                            });
                        }
                    }
                    else
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "DuplexClient:CreateConnection():duplex url is empty or null");
                    }
                }
                else
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "DuplexClient:CreateConnection():instance id is empty or null");
                }                

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::DuplexClient:CreateConnection()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::DuplexClient:CreateConnection():Exception occurred while creating connection." + ex.Message);                
                throw ex;
            }
        }
        
        /// <summary>
        /// Each handler is unsubscribed before it is subscribed, so running Subscribe again does
        /// not deliver one notification twice. Both handlers are registered to run on a background
        /// thread.
        /// </summary>
        private void Subscribe()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "Begin::DuplexClient:Subscribe()");

                //Starting the connection
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(StartConnection);
                // The filter passes only NotifyToDuplexToStart payloads to StartConnection.
                // Other StringValuePayload messages on the same event are ignored.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>
                                        (StartConnection, Microsoft.Practices.Prism.Events.ThreadOption.BackgroundThread,
                                        false, (i) => { return i.StringPayloadEnum == StringValuePayloadEnum.NotifyToDuplexToStart; });

                //Stop the connection
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(StopConnection);
                // Only NotifyToDuplexToStop payloads reach StopConnection.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>
                                        (StopConnection, Microsoft.Practices.Prism.Events.ThreadOption.BackgroundThread,
                                        false, (i) => { return i.StringPayloadEnum == StringValuePayloadEnum.NotifyToDuplexToStop; });
                
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "End::DuplexClient:Subscribe()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::DuplexClient:Subscribe():Exception occurred while subscribing duplex." + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Wraps a hub message into a StringValuePayload tagged DuplexMessageReceived and publishes
        /// it. That tag fails both filters set in Subscribe, so publishing the same payload type
        /// does not loop back into StartConnection or StopConnection. Exceptions are handled here
        /// and do not propagate back into the SignalR callback.
        /// </summary>
        private void SendMessage(string message)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "Begin::DuplexClient:SendMessage()");
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient:SendMessage():Message =" + message);
                
                StringValuePayload payload = new StringValuePayload();
                payload.StringPayloadEnum = StringValuePayloadEnum.DuplexMessageReceived;
                payload.StringValue = message;
                NotificationManager.NotificationManager.NotificationManagerInstance.Publish(payload);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "End::DuplexClient:SendMessage()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::DuplexClient::SendMessage():" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NordaVoMcServiceExceptionPolicy);
            }
        }

        /// <summary>
        /// Acts only while the timer is enabled. It detaches TimerCallback first and then stops the
        /// timer, so a timer stopped here keeps no handler and a later StartTimer attaches one.
        /// Failures are logged and rethrown.
        /// </summary>
        private void StopTimer()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "Begin::DuplexClient:StopTimer()");
                if (retryTimer.Enabled)
                {
                    retryTimer.Elapsed -= TimerCallback;
                    retryTimer.Stop();
                    retryTimer.Enabled = false;
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "End::DuplexClient:StopTimer()");
            }
            catch (Exception)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::DuplexClient:StopTimer():Exception occurred while stopping the timer");
                throw;
            }
        }

        /// <summary>
        /// Arms the retry loop. StopTimer runs first, so a timer that is already running is reset
        /// instead of getting a second handler.
        /// </summary>
        private void StartTimer()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "Begin::DuplexClient:StartTimer()");

                StopTimer();
                // Timer intervals are in milliseconds, so "30000" gives a try every 30 seconds. A
                // missing setting converts to 0, which Interval rejects, and a non-numeric one
                // fails to convert. Both exceptions are handled below and leave no retry running.
                // AutoReset keeps its default of true, so ticks repeat until StopTimer runs.
                retryTimer.Interval = Convert.ToDouble(ConfigurationManager.AppSettings["DuplexRetryTime"]);
                retryTimer.Elapsed += new System.Timers.ElapsedEventHandler(TimerCallback);
                retryTimer.Enabled = true;
                retryTimer.Start();

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "End::DuplexClient:StartTimer()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::DuplexClient::StartTimer():" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NordaVoMcServiceExceptionPolicy);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for each tick and retries through StartDuplexThread, which
        /// calls StartTimer again if the attempt fails.
        /// </summary>
        private void TimerCallback(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient:TimerCallback()");
                StartDuplexThread();
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::DuplexClient:TimerCallback():" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NordaVoMcServiceExceptionPolicy);
            }
        }
        
        #endregion        

        #region Connection event handlers
        /// <summary>
        /// Closed fires both for deliberate stops and when SignalR abandons a connection. With
        /// stopConnection false, the close is treated as transient and the retry timer is armed.
        /// The next tick calls StartDuplexThread, which restarts the same connection object because
        /// hubConnection is still assigned.
        /// </summary>
        private void HubConnectionClosed()
        {
            try
            {
               // A null hubConnection means no connection is left to restart, as after
               // StopConnection has cleared it.
               if (hubConnection != null)
                {
                    if (!stopConnection)
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient::HubConnectionClosed(): Due to transiant error connection closed." +
                                      "New State:" + hubConnection.State + " " + hubConnection.ConnectionId + ". Starting timer.");

                        StartTimer();
                    }
                    else
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient::HubConnectionClosed():" +
                              "Due to user action(ex.could be deregistered) or flags could be turned off.");                      
                    }
                }
                else
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient::HubConnectionClosed():hubConnection is null already.");
                }
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::DuplexClient:HubConnectionClosed()::" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NordaVoMcServiceExceptionPolicy);
            }
        }

        private void HubConnectionReceived()
        {
            try
            {
                if (hubConnection != null)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "DuplexClient::HubConnectionReceived():" +
                        "New State:" + hubConnection.State + " " + hubConnection.ConnectionId);
                }
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::DuplexClient:HubConnectionReceived()::" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NordaVoMcServiceExceptionPolicy);
            }
        }

        private void HubConnectionConnectionSlow()
        {
            try
            {
                if (hubConnection != null)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient::HubConnectionConnectionSlow():" + "New State:" + hubConnection.State + " " + hubConnection.ConnectionId);
                }
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::DuplexClient:HubConnectionConnectionSlow()::" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NordaVoMcServiceExceptionPolicy);
            }
        }

        /// <summary>
        /// Logs the error together with the current state and connection id. Nothing is retried
        /// here; recovery is left to Closed and the timer.
        /// </summary>
        private void HubConnectionError(Exception obj)
        {
            try
            {
                if (hubConnection != null)
                {
                    string msg = string.Empty;
                    // A null error still produces a log line, with an empty message.
                    if (obj != null)
                    {
                        msg = obj.Message;
                        if (obj.InnerException != null)
                        {
                            // The inner message is appended with no separator, so an outer message
                            // "A" with an inner message "B" is logged as "AB".
                            msg = msg + (obj.InnerException.Message ?? string.Empty);
                        }
                    }

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "DuplexClient::HubConnectionError():New State:" + hubConnection.State + " " + hubConnection.ConnectionId + "Error message: " + msg);
                }
                else
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient::HubConnectionError():hubConnection is null already.");
                }
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::DuplexClient:HubConnectionError()::" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NordaVoMcServiceExceptionPolicy);
            }
        }

        private void HubConnectionStateChanged(StateChange obj)
        {
            try
            {
                if (hubConnection != null)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "DuplexClient::HubConnectionStateChanged():New State:" + hubConnection.State + " " + hubConnection.ConnectionId);
                }
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::DuplexClient:HubConnectionStateChanged()::" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NordaVoMcServiceExceptionPolicy);
            }
        }
        
        /// <summary>
        /// Raised while SignalR attempts its own automatic reconnect on the same connection; this
        /// handler only logs and leaves the retry timer alone.
        /// </summary>
        private void HubConnectionReconnecting()
        {
            try
            {
                if (hubConnection != null)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient::HubConnectionReconnecting():" + "New State:" + hubConnection.State + " " + hubConnection.ConnectionId);
                }
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::DuplexClient:HubConnectionReconnecting()::" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NordaVoMcServiceExceptionPolicy);
            }
        }

        /// <summary>
        /// Raised when SignalR's automatic reconnect succeeds on the same connection; no retry
        /// state needs resetting because the timer was never armed for it.
        /// </summary>
        private void HubConnectionReconnected()
        {
            try
            {
                if (hubConnection != null)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "DuplexClient::HubConnectionReconnected():" + "New State:" + hubConnection.State + " " + hubConnection.ConnectionId);
                }
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::DuplexClient:HubConnectionReconnected()::" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NordaVoMcServiceExceptionPolicy);
            }
        }      

        /// <summary>
        /// Bound to Received; logs each raw message together with the connection state and id at
        /// Entry level.
        /// </summary>
        private void HubConnectionReceived(string obj)
        {
            try
            {
                if (hubConnection != null)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Entry, "DuplexClient::HubConnectionReceived():New State:" + hubConnection.State + " " + hubConnection.ConnectionId + " " + obj);                    
                }
            }           
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::DuplexClient:HubConnectionReceived()::" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.NordaVoMcServiceExceptionPolicy);
            }
        }

        #endregion        
    }
}
