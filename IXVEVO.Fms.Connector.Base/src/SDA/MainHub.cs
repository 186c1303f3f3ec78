/*
 * SignalR hub that keeps one work stream per connected device and hands device replies back to
 * pending work. OnConnected checks the deviceId query value, replaces a stream held by an older
 * connection, and evicts the oldest inactive stream when the manager is full. It then asks a local
 * endpoint to resolve the device. OnDisconnected removes the stream only if this connection still
 * owns it. The four result methods share one pattern: look up pending work by WorkItemId and
 * complete it with the reply. All stream state lives in the injected IWorkStreamManager, not in
 * the hub.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base.SDA.Models;
using IXVEVO.Fms.Connector.Base.Web;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace IXVEVO.Fms.Connector.Base.SDA
{
    public class MainHub : Hub, IMainHub
    {
        /// <summary>
        /// Static, so every hub instance shares one client for the device-resolve posts made in
        /// OnConnected.
        /// </summary>
        private static readonly HttpClient HubHttpClient = new HttpClient();

        private readonly IWorkStreamManager workStreamManager;
        private readonly IWebAppConfig webAppConfig;
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(MainHub));

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workStreamManager">WorkStream Manager.</param>
        /// <param name="webAppConfig">Web UI configuration.</param>
        public MainHub(IWorkStreamManager workStreamManager, IWebAppConfig webAppConfig)
        {
            this.workStreamManager = workStreamManager;
            this.webAppConfig = webAppConfig;
        }

        /// <summary>
        /// Explicit interface member that lets code holding an IMainHub reach and replace the hub's
        /// client proxies.
        /// </summary>
        IHubCallerConnectionContext<dynamic> IMainHub.Clients
        {
            get { return this.Clients; }
            set { this.Clients = value; }
        }

        /// <summary>
        /// Invokable hub method.
        /// </summary>
        /// <param name="workResponse">Http workResponse</param>
        public void HttpMessageResult(HttpWorkResponse workResponse)
        {
            Guard.ArgumentNotNull(workResponse, "workResponse");

            // An unknown or already removed WorkItemId gives null, and the reply is then dropped
            // without error; the other result methods behave the same way.
            var task = this.workStreamManager.GetTaskWork(workResponse.WorkItemId);
            task?.SetResult(workResponse);
        }

        /// <summary>
        /// Invokable hub method.
        /// </summary>
        /// <param name="workResponse">Http workResponse</param>
        public void LedmHttpMessageResult(LedmHttpWorkResponse workResponse)
        {
            Guard.ArgumentNotNull(workResponse, "workResponse");

            var task = this.workStreamManager.GetTaskWork(workResponse.WorkItemId);
            task?.SetResult(workResponse);
        }

        /// <summary>
        /// On CloudHub connection.
        /// </summary>
        /// <returns>Task.</returns>
        public override async Task OnConnected()
        {
            var sdaDeviceId = this.Context.QueryString["deviceId"];
            // A device id must be exactly 16 characters. Any other value, including a missing one,
            // gets the caller told to disconnect, and no stream is created.
            if (string.IsNullOrWhiteSpace(sdaDeviceId) || (sdaDeviceId.Length != 16))
            {
                Tracer.InfoMsg($"et=SDA, msg=InvalidSdaId, sdaId={sdaDeviceId}");
                this.Clients.Caller.disconnect();
                return;
            }

            var existingStream = workStreamManager.GetWorkStream(sdaDeviceId);
            // A stream for this device held by a different connection is dropped so the new
            // connection takes over; a stream already owned by this connection is kept.
            if ((existingStream != null) && (existingStream.ClientId != this.Context.ConnectionId))
            {
                workStreamManager.RemoveWorkStream(sdaDeviceId);
            }

            if (workStreamManager.GetWorkStream(sdaDeviceId) == null)
            {
                // Example: with 10 streams and a maximum of 10, 10 + 1 > 10, so room must be made
                // before the new stream is added.
                if ((workStreamManager.WorkStreamCount + 1) > workStreamManager.WorkStreamMaxCount)
                {
                    Tracer.DebugMsg("et=SDA, msg=Reached Stream limit");
                    // Need to find an inactive stream to see if we can remove it
                    var disconnectStream = workStreamManager.GetOldestInactiveStream(false);

                    // wait up to five stream delays before we error out when at the limit
                    var waitCount = 0;
                    // Polls up to five more times, one StreamDelay apart, so at the limit the
                    // caller waits about five delays at most for a stream to become inactive.
                    while ((disconnectStream == null) && (waitCount < 5))
                    {
                        await Task.Delay(workStreamManager.StreamDelay);
                        waitCount++;
                        disconnectStream = workStreamManager.GetOldestInactiveStream(false);
                    }

                    // No inactive stream appeared, so the new device is turned away and the
                    // existing streams stay.
                    if (disconnectStream == null)
                    {
                        this.Clients.Caller.disconnect();
                        return;
                    }
                    
                    Tracer.DebugMsg($"et=SDA, msg=Disconnecting Stream, sdaId={disconnectStream.SdaDeviceId}");
                    // The evicted stream is removed from the manager before its client is told to
                    // disconnect, so that client's OnDisconnected finds no stream and removes
                    // nothing.
                    workStreamManager.RemoveWorkStream(disconnectStream.SdaDeviceId);
                    this.Clients.Client(disconnectStream.ClientId).disconnect();
                }

                workStreamManager.CreateWorkStream(sdaDeviceId, this.Context.ConnectionId);
            }

            // The resolve post runs on every accepted connection, including a reconnect that kept
            // its stream. Exceptions from it are logged and do not fail the connection.
            try
            {
                // Ask proxy to send device information to cloud.
                Tracer.DebugMsg($"et=SDA, msg=Resolving device, sdaId={sdaDeviceId}");
                await HubHttpClient.PostAsync(
                    new Uri($"http://localhost:{GetJamcPort()}/usb/{Uri.EscapeDataString(sdaDeviceId)}/deviceResolve"), 
                    new StringContent(string.Empty));
            }
            catch
            {
                Tracer.ErrorMsg($"et=SDA, msg=Caught exception resolving device, sdaId={sdaDeviceId}");
            }
        }

        /// <summary>
        /// On CloudHub disconnect.
        /// </summary>
        /// <param name="stopCalled">stopCalled.</param>
        /// <returns>Task.</returns>
        public override Task OnDisconnected(bool stopCalled)
        {
            var stream = this.workStreamManager.GetWorkStream(this.Context.QueryString["deviceId"]);
            // The ownership check keeps a late disconnect of a replaced connection from removing
            // the newer connection's stream for the same device.
            if ((stream != null) && (stream.ClientId == this.Context.ConnectionId))
            {
                Tracer.DebugMsg($"et=SDA, msg=Disconnecting Stream, sdaId={stream.SdaDeviceId}");
                this.workStreamManager.RemoveWorkStream(stream.SdaDeviceId);
            }

            return base.OnDisconnected(stopCalled);
        }

        /// <summary>
        /// Invokable hub method.
        /// </summary>
        /// <param name="workResponse">Pml workResponse</param>
        public void PmlMessageResult(PmlWorkResponse workResponse)
        {
            Guard.ArgumentNotNull(workResponse, "workResponse");
            var task = this.workStreamManager.GetTaskWork(workResponse.WorkItemId);
            task?.SetResult(workResponse);
        }

        /// <summary>
        /// Invokable hub method.
        /// </summary>
        /// <param name="workResponse">Http workResponse</param>
        public void SnmpHttpResult(SnmpHttpWorkResponse workResponse)
        {
            Guard.ArgumentNotNull(workResponse, "workResponse");

            var task = this.workStreamManager.GetTaskWork(workResponse.WorkItemId);
            task?.SetResult(workResponse);
        }

        private string GetJamcPort()
        {
            var baseUrls = webAppConfig.BaseUrls;
            var regex = new Regex(".*:");
            foreach (var baseUrl in baseUrls)
            {
                if (regex.IsMatch(baseUrl))
                {
                    return baseUrl.Substring(regex.Match(baseUrl).Length);
                }
            }
            return "12350";
        }
    }
}
