// Stand-in for the SignalR server's PersistentConnection, IConnection and IRequest with its long-polling transport
// (Microsoft.AspNet.SignalR.Core, which no registry serves that these parts can take). Under the path it is mapped at
// it answers the SignalR 2 client's negotiate, connect, start, poll, reconnect, send, abort and ping requests. Other
// transports are refused (400), so the client's automatic transport falls back to long polling. A connection's
// messages wait in its queue until a poll takes them; one that has not polled for DisconnectTimeout is dropped.
// One instance per connection type serves the whole process, as the real server's message bus does.
namespace Microsoft.AspNet.SignalR
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;
    using Microsoft.Owin;
    using Newtonsoft.Json.Linq;

    public interface IRequest
    {
        NameValueCollection QueryString { get; }
    }

    public interface IConnection
    {
        /// <summary>Queues value (sent as JSON) for the connection's next poll.</summary>
        Task Send(string connectionId, object value);
    }

    public abstract class PersistentConnection
    {
        private static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan DisconnectTimeout = TimeSpan.FromSeconds(30);

        private readonly ConcurrentDictionary<string, ClientConnection> connections = new ConcurrentDictionary<string, ClientConnection>();
        private readonly Timer sweep;

        protected PersistentConnection()
        {
            this.Connection = new ConnectionSender(this);
            this.sweep = new Timer(state => this.DropSilentConnections(), null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
        }

        public IConnection Connection { get; }

        internal IEnumerable<ClientConnection> Connections => this.connections.Values;

        protected virtual Task OnConnected(IRequest request, string connectionId)
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnReconnected(IRequest request, string connectionId)
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnReceived(IRequest request, string connectionId, string data)
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnDisconnected(IRequest request, string connectionId, bool stopCalled)
        {
            return Task.CompletedTask;
        }

        /// <summary>Handles data a client sent; the result, when not null, is the body of the send request's answer.</summary>
        internal virtual async Task<JToken> Receive(IRequest request, string connectionId, string data)
        {
            await this.OnReceived(request, connectionId, data);
            return null;
        }

        internal ClientConnection Find(string connectionId)
        {
            return connectionId != null && this.connections.TryGetValue(connectionId, out var connection) ? connection : null;
        }

        /// <summary>Answers one request; action is the path below the mapped path ("negotiate", "poll", ...).</summary>
        internal async Task ProcessRequest(IOwinContext context, string action)
        {
            var request = new Request(HttpUtility.ParseQueryString(context.Request.QueryString ?? string.Empty));
            var query = request.QueryString;
            if (action == "negotiate")
            {
                var created = new ClientConnection(Guid.NewGuid().ToString(), query);
                this.connections[created.Id] = created;
                // The connection token is the bare connection id here, whereas SignalR protects
                // the id together with the user name inside it. A null KeepAliveTimeout means no
                // keep-alives are sent, unlike SignalR's default, which sends them.
                // ConnectionTimeout, the longest a poll is held open, is 20 seconds here against
                // SignalR's default of 110.
                Write(context, 200, new JObject
                {
                    ["Url"] = context.Request.Path.Substring(0, context.Request.Path.Length - action.Length - 1),
                    ["ConnectionToken"] = created.Id,
                    ["ConnectionId"] = created.Id,
                    ["KeepAliveTimeout"] = null,
                    ["DisconnectTimeout"] = DisconnectTimeout.TotalSeconds,
                    ["ConnectionTimeout"] = PollTimeout.TotalSeconds,
                    ["TryWebSockets"] = false,
                    ["ProtocolVersion"] = query["clientProtocol"] ?? "1.5",
                    ["TransportConnectTimeout"] = 5.0,
                    ["LongPollDelay"] = 0.0,
                });
                return;
            }

            if (action == "ping")
            {
                Write(context, 200, new JObject { ["Response"] = "pong" });
                return;
            }

            var connection = this.Find(query["connectionToken"]);
            if (query["transport"] != "longPolling" || connection == null)
            {
                Write(context, 400, query["transport"] != "longPolling" ? "Protocol error: Unknown transport." : "Unknown connection.");
                return;
            }

            connection.Touch(query);
            switch (action)
            {
                case "connect":
                    Write(context, 200, new JObject { ["C"] = connection.Cursor.ToString(), ["S"] = 1, ["M"] = new JArray() });
                    return;
                case "start":
                    connection.Started = true;
                    await this.OnConnected(request, connection.Id);
                    Write(context, 200, new JObject { ["Response"] = "started" });
                    return;
                case "reconnect":
                    await this.OnReconnected(request, connection.Id);
                    goto case "poll";
                case "poll":
                    long.TryParse(query["messageId"], out long after);
                    var messages = await connection.Take(after, PollTimeout);
                    Write(context, 200, new JObject { ["C"] = messages.Key.ToString(), ["M"] = new JArray(messages.Value) });
                    return;
                case "send":
                    string body;
                    using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }

                    var answer = await this.Receive(request, connection.Id, HttpUtility.ParseQueryString(body)["data"]);
                    Write(context, 200, answer);
                    return;
                case "abort":
                    await this.Drop(connection, true);
                    Write(context, 200, null);
                    return;
                default:
                    Write(context, 400, "Protocol error: Unknown action.");
                    return;
            }
        }

        private static void Write(IOwinContext context, int status, object body)
        {
            context.Response.StatusCode = status;
            if (body == null)
            {
                return;
            }

            bool json = body is JToken;
            context.Response.Headers["Content-Type"] = new[] { json ? "application/json; charset=UTF-8" : "text/plain; charset=UTF-8" };
            byte[] bytes = Encoding.UTF8.GetBytes(json ? ((JToken)body).ToString(Newtonsoft.Json.Formatting.None) : (string)body);
            context.Response.Body.Write(bytes, 0, bytes.Length);
        }

        private async Task Drop(ClientConnection connection, bool stopCalled)
        {
            if (this.connections.TryRemove(connection.Id, out var ignored))
            {
                connection.Close();
                if (connection.Started)
                {
                    await this.OnDisconnected(new Request(connection.Query), connection.Id, stopCalled);
                }
            }
        }

        private void DropSilentConnections()
        {
            foreach (var connection in this.connections.Values.Where(c => c.SilentFor > DisconnectTimeout).ToList())
            {
                this.Drop(connection, false).ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        private sealed class Request : IRequest
        {
            public Request(NameValueCollection queryString)
            {
                this.QueryString = queryString;
            }

            public NameValueCollection QueryString { get; }
        }

        private sealed class ConnectionSender : IConnection
        {
            private readonly PersistentConnection owner;

            public ConnectionSender(PersistentConnection owner)
            {
                this.owner = owner;
            }

            public Task Send(string connectionId, object value)
            {
                this.owner.Find(connectionId)?.Enqueue(value == null ? JValue.CreateNull() : JToken.FromObject(value));
                return Task.CompletedTask;
            }
        }
    }

    /// <summary>One client's connection: its queue of messages numbered from 1, and the poll waiting for them.</summary>
    internal sealed class ClientConnection
    {
        private readonly List<KeyValuePair<long, JToken>> messages = new List<KeyValuePair<long, JToken>>();
        private TaskCompletionSource<bool> arrived = new TaskCompletionSource<bool>();
        private long cursor;
        private int polls;
        private DateTime lastSeen = DateTime.UtcNow;
        private bool closed;

        public ClientConnection(string id, NameValueCollection query)
        {
            this.Id = id;
            this.Query = query;
        }

        public string Id { get; }

        /// <summary>The query string of the connection's last request (its hubs, its own values).</summary>
        public NameValueCollection Query { get; private set; }

        public bool Started { get; set; }

        public long Cursor
        {
            get { lock (this.messages) { return this.cursor; } }
        }

        /// <summary>How long no poll has waited on the connection.</summary>
        public TimeSpan SilentFor
        {
            get { lock (this.messages) { return this.polls > 0 ? TimeSpan.Zero : DateTime.UtcNow - this.lastSeen; } }
        }

        public void Touch(NameValueCollection query)
        {
            lock (this.messages)
            {
                this.Query = query;
                this.lastSeen = DateTime.UtcNow;
            }
        }

        public void Enqueue(JToken message)
        {
            TaskCompletionSource<bool> waiting;
            lock (this.messages)
            {
                this.messages.Add(new KeyValuePair<long, JToken>(++this.cursor, message));
                waiting = this.arrived;
            }

            waiting.TrySetResult(true);
        }

        public void Close()
        {
            TaskCompletionSource<bool> waiting;
            lock (this.messages)
            {
                this.closed = true;
                waiting = this.arrived;
            }

            waiting.TrySetResult(false);
        }

        /// <summary>The messages after the given cursor, waiting up to timeout for one; with the cursor to poll from next.</summary>
        public async Task<KeyValuePair<long, JToken[]>> Take(long after, TimeSpan timeout)
        {
            Task wait;
            lock (this.messages)
            {
                this.messages.RemoveAll(m => m.Key <= after);
                if (this.messages.Count > 0 || this.closed)
                {
                    return this.Taken();
                }

                if (this.arrived.Task.IsCompleted)
                {
                    this.arrived = new TaskCompletionSource<bool>();
                }

                wait = this.arrived.Task;
                this.polls++;
            }

            await Task.WhenAny(wait, Task.Delay(timeout));
            lock (this.messages)
            {
                this.polls--;
                this.lastSeen = DateTime.UtcNow;
                return this.Taken();
            }
        }

        private KeyValuePair<long, JToken[]> Taken()
        {
            return new KeyValuePair<long, JToken[]>(this.cursor, this.messages.Select(m => m.Value).ToArray());
        }
    }
}
