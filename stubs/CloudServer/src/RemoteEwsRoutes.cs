// Part of the cloud stand-in: the remote embedded-web-server (EWS) connection. The connector's RemoteEws module opens
// a SignalR persistent connection to <base address>RemoteEws (the RemoteEwsHost of a RemoteEws work item), with its
// device id in the query string and its connector credentials in the Authorization header; it is served over long
// polling by the SignalR server stand-in. A tester relays one HTTP request to a device through it:
// POST /Tester/RemoteEws {"DeviceId", "Method", "BaseAddress", "Query", "Content", "ContentType", "Headers"} sends the
// request to that device's connection and answers the device's response as the connector sent it back
// ({"CorrelationId", "DeviceId", "StatusCode", "ContentType", "Headers", "Body" (base64)}), or 504 after 30 s.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json.Linq;
using Owin;

namespace CloudServer
{
    public sealed partial class CloudService
    {
        public const string RemoteEwsPath = "RemoteEws";
        private IDisposable remoteEwsHost;

        /// <summary>The URL a RemoteEws work item gives as RemoteEwsHost.</summary>
        public string RemoteEwsUrl => BaseAddress + RemoteEwsPath;

        private void StartRemoteEws()
        {
            var options = new StartOptions();
            options.Urls.Add(RemoteEwsUrl + "/");
            remoteEwsHost = WebApp.Start(options, app => app
                .Use((context, next) =>
                {
                    if (Authenticate(context.Request.Headers.TryGetValue("Authorization", out var header) ? header[0] : null) != null)
                    {
                        return next();
                    }

                    context.Response.StatusCode = 401;
                    return Task.CompletedTask;
                })
                .MapSignalR<RemoteEwsConnection>("/" + RemoteEwsPath));
        }

        /// <summary>Relays one request to the device's connection and waits for the connector's answer.</summary>
        public int RelayRemoteEws(string body, out object answer)
        {
            var request = JObject.Parse(body);
            string deviceId = (string)request["DeviceId"];
            if (!RemoteEwsConnection.Devices.TryGetValue(deviceId ?? string.Empty, out string connectionId))
            {
                answer = new { Message = "No remote EWS connection for device " + deviceId };
                return 404;
            }

            string correlationId = Guid.NewGuid().ToString();
            request["CorrelationId"] = correlationId;
            request["Headers"] = request["Headers"] ?? new JObject();
            var reply = new TaskCompletionSource<JObject>();
            RemoteEwsConnection.Pending[correlationId] = reply;
            try
            {
                GlobalHost.ConnectionManager.GetConnectionContext<RemoteEwsConnection>().Connection.Send(connectionId, request).Wait();
                answer = reply.Task.Wait(TimeSpan.FromSeconds(30)) ? reply.Task.Result : null;
                return answer == null ? 504 : 200;
            }
            finally
            {
                RemoteEwsConnection.Pending.TryRemove(correlationId, out reply);
            }
        }
    }

    /// <summary>The connection of one device's remote EWS session: the connector sends each response back on it.</summary>
    public sealed class RemoteEwsConnection : PersistentConnection
    {
        internal static readonly ConcurrentDictionary<string, string> Devices = new ConcurrentDictionary<string, string>();
        internal static readonly ConcurrentDictionary<string, TaskCompletionSource<JObject>> Pending = new ConcurrentDictionary<string, TaskCompletionSource<JObject>>();

        protected override Task OnConnected(IRequest request, string connectionId)
        {
            Console.WriteLine("remote EWS connection " + connectionId + " for device " + request.QueryString["deviceId"] + " at " + request.QueryString["deviceHost"]);
            Devices[request.QueryString["deviceId"] ?? string.Empty] = connectionId;
            return Task.CompletedTask;
        }

        protected override Task OnReceived(IRequest request, string connectionId, string data)
        {
            var response = JObject.Parse(data);
            if (Pending.TryGetValue((string)response["CorrelationId"] ?? string.Empty, out var reply))
            {
                reply.TrySetResult(response);
            }

            return Task.CompletedTask;
        }

        protected override Task OnDisconnected(IRequest request, string connectionId, bool stopCalled)
        {
            ((System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<string, string>>)Devices)
                .Remove(new System.Collections.Generic.KeyValuePair<string, string>(request.QueryString["deviceId"] ?? string.Empty, connectionId));
            return Task.CompletedTask;
        }
    }
}
