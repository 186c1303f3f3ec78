/*
 * Relays web requests from a remote service to devices on the local network, one SignalR
 * connection per device. StartAsync subscribes to RemoteEwsEvent on the local event router and
 * runs a loop that closes dropped connections every ten minutes; the task it returns ends only
 * when that loop ends. Each event passes through OnEvent and DoWork, which allows one unfinished
 * task per device. That task opens a connection with the connector's Basic credentials, replacing
 * any earlier connection for the device. Each message received becomes an HTTP request to the
 * device, and the reply goes back on the same connection. Stop needs a prior StartAsync, because
 * it uses the subscription, token source and completion source that StartAsync creates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Code.EventRouter;
using IXVEVO.Fms.Common.DependencyInjection;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;

namespace IXVEVO.Fms.Connector.Ext.RemoteEws
{
    public class RemoteEwsModule : IConnectorModule, IDisposable, IEventListener
    {
        /// <summary>
        /// Last status written by StartAsync, Stop or the loop's continuation. Status returns it
        /// only while the completion source is still pending.
        /// </summary>
        private ConnectorModuleStatus status;

        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof (RemoteEwsModule));
        private readonly ILocalEventRouter eventRouter;
        /// <summary>
        /// StartAsync creates a new one on each start. Stop completes it with 0, or with the
        /// exception it caught, and Status then reports Stopped.
        /// </summary>
        private TaskCompletionSource<int> taskCompletionSource;
        /// <summary>
        /// Stop cancels it to cut short the delay in the checking loop. Dispose disposes it and
        /// sets the field to null.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private IEventSubscription remoteEwsSubscription;
        private readonly ICloudProxyInfo cpInfo;
       
        /// <summary>
        /// Holds at most one task per device. A finished entry stays here until a later event for
        /// the same device removes it in DoWork.
        /// </summary>
        protected ConcurrentDictionary<DeviceIdentifier, Task> remoteEwsTasks;
        /// <summary>
        /// Holds the current connection for each device. PerformRemoteEwsWork overwrites entries,
        /// and CheckConnections stops, disposes and removes them.
        /// </summary>
        protected ConcurrentDictionary<DeviceIdentifier, Connection> signalRConnections;

        private readonly IWorkResultResponder responder;

        public RemoteEwsModule(IWorkResultResponder responder, ICloudProxyInfo cpInfo)
        {
            // The router comes from the shared ConnectorContext at construction, so that context
            // must be ready before this module is built.
            eventRouter = ConnectorContext.EventRouter;
            this.responder = responder;
            this.cpInfo = cpInfo;
            if (remoteEwsTasks == null) { remoteEwsTasks = new ConcurrentDictionary<DeviceIdentifier, Task>(); }
            if (signalRConnections == null) { signalRConnections = new ConcurrentDictionary<DeviceIdentifier, Connection>(); }
        }

        public ConnectorModuleStatus Status
        {
            get
            {
                // Before any StartAsync the source is null, and after Stop it is completed; either
                // way Stopped is returned, whatever the stored status says.
                if (taskCompletionSource != null && !taskCompletionSource.Task.IsCompleted)
                {
                    return status;
                }

                return ConnectorModuleStatus.Stopped;
            }
        }

        /// <summary>
        /// Each read returns a new handler, and ExecuteHttpRequest disposes the one it gets. An
        /// override should likewise hand out an instance the caller may dispose.
        /// </summary>
        public virtual WebRequestHandler WebRequestHandler
        {
            get { return new WebRequestHandler(); }
        }

        /// <summary>
        /// The status is set to Running before the subscription is made. The continuation sets
        /// Stopped whether the loop ended normally or faulted.
        /// </summary>
        public Task StartAsync()
        {
            status = ConnectorModuleStatus.Starting;

            tracer.InfoMsg("Starting RemoteEwsModule");

            status = ConnectorModuleStatus.Running;

            // Create a new taskCompletionSource of type int because
            // Task.WhenAny cannot take a task with a value of type object
            // and using the TaskCompletionSource is better than ContinueWith
            taskCompletionSource = new TaskCompletionSource<int>();

            cancellationTokenSource = new CancellationTokenSource();

            // The subscription is kept so that Stop can hand it back to the router.
            remoteEwsSubscription = eventRouter.SubscribeEvent(this, typeof (RemoteEwsEvent));

            return StartCheckingConnections()
                .ContinueWith(t =>
                {
                    status = ConnectorModuleStatus.Stopped;
                    tracer.InfoMsg("RemoteEwsModule Stopped.");
                });
        }

        /// <summary>
        /// The order matters. Unsubscribing first stops new device tasks from starting. Closing
        /// every connection ends the device traffic, cancelling ends the loop's delay, and only
        /// then are the device tasks awaited.
        /// </summary>
        public void Stop()
        {
            tracer.InfoMsg("Stopping RemoteEwsModule.");
            try
            {
                status = ConnectorModuleStatus.Stopping;

                // Stop listening to the event router 
                eventRouter.UnsubscribeEvent(remoteEwsSubscription);

                // Close any SignalR connections that still exists
                CheckConnections(true);

                // Terminate waiting on task 
                cancellationTokenSource.Cancel();

                // Wait for the RemoteEws tasks to complete
                Task.WaitAll(remoteEwsTasks.Values.ToArray());

            }
            catch (Exception ex)
            {
                tracer.WarningMsg("RemoteEwsModule experienced an error. We may not stop correctly.", ex);
                // A faulted source also counts as completed, so Status reads Stopped after this
                // path too.
                taskCompletionSource.SetException(ex);
                return;
            }

            // Each StartAsync allows one successful Stop, because SetResult throws if the source
            // has already completed.
            taskCompletionSource.SetResult(0);
        }

        /// <summary>
        /// Events of other types are ignored. For a RemoteEwsEvent, a log message is posted to the
        /// server before any work starts.
        /// </summary>
        public void OnEvent(FmsEvent fmsEvent)
        {
            Guard.ArgumentNotNull(fmsEvent, "fmsEvent");

            var remoteEwsEvent = fmsEvent  as RemoteEwsEvent;
            if (remoteEwsEvent != null)
            {
                tracer.InfoMsg(string.Format("RemoteEwsEvent received. DeviceId = {0}", remoteEwsEvent.DeviceIdentifier.DeviceIdentity.DeviceId));
                var serverLogMessageResponse = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("REWS1", "OnEvent()", "Success", string.Format("RemoteEwsEvent received: DeviceId = {0}", remoteEwsEvent.DeviceIdentifier.DeviceIdentity.DeviceId), remoteEwsEvent.DeviceIdentifier);
                this.responder.PostResult(new WorkResult(WorkType.ServerLogMessage, null, serverLogMessageResponse));
                DoWork(remoteEwsEvent);
            }
        }

        /// <summary>
        /// This keeps one unfinished task per device. Example: a second event for device 7 while
        /// its first task is still running is dropped with a warning. If that task had finished, it
        /// is removed and a new one is started. If the removal fails, nothing is started.
        /// </summary>
        private void DoWork(RemoteEwsEvent remoteEwsEvent)
        {
            Task task;
            if (remoteEwsTasks.TryGetValue(remoteEwsEvent.DeviceIdentifier, out task))
            {
                if (task.IsCompleted)
                {
                    tracer.InfoMsg(
                        string.Format("DoWork() Task for DeviceIdentifier {0} Completed TaskStatus={1}. Removing Task.",
                            remoteEwsEvent.DeviceIdentifier.DeviceIdentity.DeviceId, task.Status));
                    if (remoteEwsTasks.TryRemove(remoteEwsEvent.DeviceIdentifier, out task))
                    {
                        tracer.InfoMsg(
                            string.Format(
                                "DoWork() Task for DeviceIdentifier {0} Successfully removed.",
                                remoteEwsEvent.DeviceIdentifier.DeviceIdentity.DeviceId));
                    }
                    else
                    {
                        tracer.ErrorMsg(
                            string.Format(
                                "DoWork() Task for DeviceIdentifier {0} Could not be removed!",
                                remoteEwsEvent.DeviceIdentifier.DeviceIdentity.DeviceId));
                        return;
                    }
                }
                else
                {
                    tracer.WarningMsg(
                            string.Format("DoWork() Task for DeviceIdentifier {0} already exists TaskStatus={1}. Task Not Yet Completed. New Task Not Added.",
                                remoteEwsEvent.DeviceIdentifier.DeviceIdentity.DeviceId, task.Status));
                    return;
                }
            }

            // Need Task<Task> to wait correctly
            var newOuterTask =
                Task.Factory.StartNew(() => PerformRemoteEwsWork(remoteEwsEvent));

            // TryAdd fails if another task for the device was stored after the lookup above. In
            // that case the new task is already running but is not stored.
            if (remoteEwsTasks.TryAdd(remoteEwsEvent.DeviceIdentifier, newOuterTask))
            {
                tracer.InfoMsg("DoWork() Successfully added the remote ews task.");
            }
            else
            {
                tracer.CriticalMsg("DoWork() Failed to add the remote ews task.");
            }
        }

        /// <summary>
        /// Sets up and starts one device's connection. Failures before or during setup are logged
        /// and posted to the server, not thrown; a failed start is handled in the continuation
        /// below.
        /// </summary>
        protected async Task PerformRemoteEwsWork(RemoteEwsEvent remoteEwsEvent)
        {
            Guard.ArgumentNotNull(remoteEwsEvent, "remoteEwsEvent");

            tracer.InfoMsg("Perform Remote Ews Work - Enter");

            try
            {
                // An invalid location throws UriFormatException here, which the catch below turns
                // into a posted failure message.
                var uri = new Uri(remoteEwsEvent.RemoteEwsWebServiceLocation);
                if (!MemoryCache.RemoteEwsRequestUriHost.Contains(uri.Host))
                {
                    // Cache the unique host name prefixes so when we do a DNS lookup, we can check ahead of time.
                    MemoryCache.RemoteEwsRequestUriHost.Add(uri.Host);
                }

                // Check if existing signalR connections are stale, kill them.
                CheckConnections(false);

                // The IP address is used when present, and the host name only when it is null. The
                // chosen value serves as both the HTTP target and the deviceHost query value.
                var baseAddress = remoteEwsEvent.DeviceIdentifier.Addressing.IPAddress ??
                                  remoteEwsEvent.DeviceIdentifier.Addressing.HostName;

                // Device Id must be a uint, uint is used across the system
                var deviceId = remoteEwsEvent.DeviceIdentifier.DeviceIdentity.DeviceId.Value.ToString(CultureInfo.InvariantCulture);

                // Necessary query parameters for Web Long Pooling connection creation
                var queryStringData = GetQueryStringData(deviceId, baseAddress);

                tracer.InfoMsg("Perform Remote Ews Work Attempting SignalR connection: {0}", null,
                    remoteEwsEvent.RemoteEwsWebServiceLocation);

                var connection = new Connection(
                    remoteEwsEvent.RemoteEwsWebServiceLocation,
                    queryStringData);

                // Needed to use the RemoteEws hub
                var cpGuid = cpInfo.ConnectorGuid.ToString();
                // The header is Base64 of "guid:key", where the key part is itself Base64 of the
                // key bytes. A null key leaves "guid:" because concatenation treats null as empty;
                // for example, a guid "g" with no key gives "Basic Zzo=".
                var cpKey = cpInfo.AuthorizationKey != null ? Convert.ToBase64String(cpInfo.AuthorizationKey) : null;
                var auth = cpGuid + ":" + cpKey;
                auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(auth));
                auth = "Basic " + auth;
                connection.Headers.Add("Authorization", auth);

                // The handler is attached before Start, so no message is lost. Each message starts
                // its own request, and the handler does not wait for earlier ones;
                // ExecuteHttpRequest catches its own exceptions.
                connection.Received += async data =>
                {
                    tracer.InfoMsg("Remote Ews data sent: " + data);
                    await ExecuteHttpRequest(baseAddress, connection, data, deviceId, remoteEwsEvent.IsCSRFSupported);
                };

                Connection oldConnection;
                // The old connection is stopped and disposed before it is replaced. If closing it
                // fails, the error is logged and the new connection is still stored.
                if (signalRConnections.TryGetValue(remoteEwsEvent.DeviceIdentifier, out oldConnection))
                {
                    tracer.InfoMsg("SignalR connection for DeviceID: {0} already exists! Overwriting old connection", null, remoteEwsEvent.DeviceIdentifier.DeviceIdentity.DeviceId.Value);
                    try
                    {
                        // Stop needs to be called before a connection can be disposed
                        oldConnection.Stop();
                        oldConnection.Dispose();
                    }
                    catch (Exception ex)
                    {
                        tracer.ErrorMsg(string.Format("PerformRemoteEwsWork could not close old connection: {0}", ex.Message));
                    }
                }
                // The connection is stored before Start, so a connection that fails to start sits
                // in the dictionary until a CheckConnections pass finds it Disconnected.
                signalRConnections[remoteEwsEvent.DeviceIdentifier] = connection;
                // ContinueWith sees a failed start as a faulted task instead of an exception, so
                // the failure is handled in this branch and not in the outer catch.
                await connection.Start().ContinueWith(task =>
                {
                    ServerLogMessageResponse serverLogMessageResponse;
                    if (task.IsFaulted)
                    {
                        tracer.ErrorMsg("SignalR Failed to Connect", task.Exception.GetBaseException());
                        serverLogMessageResponse = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("REWS1", "PerformRemoteEwsWork()", "Failure", string.Format(CultureInfo.CurrentCulture, "SignalR Failed to Connect: {0}", task.Exception.GetBaseException().Message));
                        this.responder.PostResult(new WorkResult(WorkType.ServerLogMessage, null, serverLogMessageResponse));
                        // Pruning here removes the failed connection right away, if it is now
                        // Disconnected, instead of waiting up to ten minutes for the loop.
                        CheckConnections(false);
                        return;
                    }

                    tracer.InfoMsg(string.Format(CultureInfo.CurrentCulture, "SignalR Connection Succeeded. ConnectionId = {0}", connection.ConnectionId));
                    serverLogMessageResponse = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("REWS1", "PerformRemoteEwsWork()", "Success", string.Format(CultureInfo.CurrentCulture, "ConnectionId = {0}", connection.ConnectionId));
                    this.responder.PostResult(new WorkResult(WorkType.ServerLogMessage, null, serverLogMessageResponse));
                });
            }
            catch (Exception ex)
            {
                tracer.ErrorMsg("Exception while performing Remote Ews work.", ex);
                var serverLogMessageResponse = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("REWS1", "PerformRemoteEwsWork()", "Failure", string.Format(CultureInfo.CurrentCulture, "Exception while performing Remote Ews work: {0}", ex.Message));
                this.responder.PostResult(new WorkResult(WorkType.ServerLogMessage, null, serverLogMessageResponse));
            }

            tracer.InfoMsg("Perform Remote Ews Work - Exit");
        }

        /// <summary>
        /// Turns one JSON message into an HTTP call to the device and sends the device's answer
        /// back as JSON. If any step throws, the error is logged and posted, and no reply is sent
        /// for that message.
        /// </summary>
        protected async Task ExecuteHttpRequest(string baseAddress, IConnection connection,
            string remoteEwsRequestData, string deviceId, bool isCSRFSupported)
        {
            try
            {
                // Process SignalR request
                using (var webRequestHandler = WebRequestHandler)
                {
                    // Gzip bodies are decompressed before relaying. Redirects are returned to the
                    // caller instead of followed. With UseCookies off, any Cookie header in the
                    // request is sent as given.
                    webRequestHandler.AutomaticDecompression = DecompressionMethods.GZip;
                    webRequestHandler.AllowAutoRedirect = false;
                    webRequestHandler.UseCookies = false;
                    webRequestHandler.ServerCertificateValidationCallback +=
                        (object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors) =>
                        {
                            return true;
                        };
                    using (var httpClient = new HttpClient(webRequestHandler))
                    {
                        httpClient.BaseAddress = new Uri("http://" + baseAddress);

                        // RemoteEwsRequest
                        var signalrRequest = JsonConvert.DeserializeObject<RemoteEwsSignalRRequest>(remoteEwsRequestData);
                        tracer.DebugMsg("Deserialized request: " + signalrRequest);

                        // HttpRequestMessage
                        using (var httpRequestMessage = RemoteEwsSignalRConverter.ToHttpRequestMessage(signalrRequest))
                        {
                            HttpResponseMessage httpResponseMessage;

                            // If the device doesn't support CSRF and the rest request is a POST, PUT or Delete we 401
                            if (httpRequestMessage.Method != HttpMethod.Get && !isCSRFSupported)
                            {
                                httpResponseMessage = httpRequestMessage.CreateResponse(HttpStatusCode.Unauthorized,
                                    "CSRF Not Supported");
                            }
                            else
                            {
                                httpResponseMessage = await httpClient.SendAsync(httpRequestMessage);
                                // Codes below 400 are traced only. Codes of 400 and above are also
                                // posted to the server, and in both cases the response is still
                                // relayed.
                                if ((int)httpResponseMessage.StatusCode < 400)
                                {
                                    tracer.DebugMsg(string.Format("Device response status code: {0}", httpResponseMessage.StatusCode));
                                }
                                else
                                {
                                    tracer.ErrorMsg(string.Format("Device response status code: {0}", httpResponseMessage.StatusCode));
                                    var serverLogMessageResponse = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("REWS1", "ExecuteHttpRequest()", "Failure", string.Format("Device {0} Status Code Failure: {1}", baseAddress, httpResponseMessage.StatusCode));
                                    this.responder.PostResult(new WorkResult(WorkType.ServerLogMessage, null, serverLogMessageResponse));
                                }
                            }

                            // Send back response
                            var signalrResponse = RemoteEwsSignalRConverter.ToRemoteEwsSignalRResponse(
                                httpResponseMessage, signalrRequest.CorrelationId, deviceId);

                            await connection.Send(JsonConvert.SerializeObject(signalrResponse));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                tracer.ErrorMsg("ExecuteHttpRequest() Exception: ", ex);
                var serverLogMessageResponse = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("REWS1", "ExecuteHttpRequest()", "Failure", string.Format("Exception: {0}", ex.Message));
                this.responder.PostResult(new WorkResult(WorkType.ServerLogMessage, null, serverLogMessageResponse));
            }

        }

        /// <summary>
        /// The first check runs at once. Cancelling the token makes the delay throw, the catch logs
        /// it, and the loop condition then ends the loop.
        /// </summary>
        private async Task StartCheckingConnections()
        {
            tracer.InfoMsg("StartCheckingConnections Enter");

            const int minutes = 10;
            while (!cancellationTokenSource.IsCancellationRequested)
            {
                CheckConnections(false);
                tracer.InfoMsg(string.Format("RemoteEwsModule Sleeping for {0} minutes.", minutes));

                try
                {
                    await CreateDelayTask(TimeSpan.FromMinutes(minutes), cancellationTokenSource.Token);
                }
                catch (Exception ex)
                {
                    tracer.ErrorMsg(string.Format("StartCheckingConnections CreateDelayTask Error or Service Stopped: {0}", ex.Message));
                    // If this fails we are stopping! Do not call Stop from here or we will deadlock
                    // Stop will be called from the Connector Module Manager sensing a change in status to Stopping or Faulted
                }
            }
        }

        /// <summary>
        /// When stopping is true, every connection is closed; otherwise only those in the
        /// Disconnected state are. Enumerating the keys of a ConcurrentDictionary does not fail
        /// when entries are removed during the loop. Example: with two devices, one Disconnected
        /// and one Connected, a false call removes only the first.
        /// </summary>
        private void CheckConnections(bool stopping)
        {
            tracer.InfoMsg("CheckConnections Enter");
            if (signalRConnections != null && signalRConnections.Count > 0)
            {
                foreach (DeviceIdentifier key in signalRConnections.Keys)
                {
                    Connection connection = signalRConnections[key];
                    if ((connection.State == ConnectionState.Disconnected) || stopping)
                    {
                        tracer.InfoMsg(string.Format("CheckConnections try to remove connection for deviceId: {0}", key.DeviceIdentity.DeviceId.Value));
                        try
                        {
                            // Stop needs to be called before a connection can be disposed
                            connection.Stop();
                            connection.Dispose();

                            if (!signalRConnections.TryRemove(key, out connection))
                            {
                                tracer.ErrorMsg(string.Format("CheckConnections Could not remove deviceId: {0}", key.DeviceIdentity.DeviceId.Value));
                            }
                        }
                        catch (Exception ex)
                        {
                            tracer.ErrorMsg(string.Format("CheckConnections and Error occurred: {0}", ex.Message));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parameters to supply when creating the SignalR client connection with the server
        /// </summary>
        /// <param name="deviceId">The id for the device</param>
        /// <param name="deviceHost">The printer host address</param>
        /// <returns>Dictionary of parameters</returns>
        protected static Dictionary<string, string> GetQueryStringData(string deviceId, string deviceHost)
        {
            var oResult = new Dictionary<string, string>
            {
                {"deviceId", deviceId},
                {"deviceHost", deviceHost}
            };

            return oResult;
        }

        /// <summary>
        /// An override may return any task. The loop treats a task that faults or is cancelled the
        /// same as the end of a wait.
        /// </summary>
        protected virtual Task CreateDelayTask(TimeSpan delay, CancellationToken token)
        {
            return Task.Delay(delay, token);
        }

        #region Dispose Region

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// This releases the token source and closes all connections. It does not unsubscribe or
        /// complete the status task; only Stop does those.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing) 
            {
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Dispose();
                    cancellationTokenSource = null;
                }

                // Close any SignalR connections that still exists
                CheckConnections(true);
            }
        }

        #endregion dispose

    }
}
