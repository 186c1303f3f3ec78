// Stand-in for the SignalR server's hub dispatcher, hub context and connection manager (Microsoft.AspNet.SignalR.Core,
// which no registry serves that these parts can take). Hubs are the IHub classes of the loaded assemblies, by class
// name, made for each call by the IHubActivator registered in GlobalHost.DependencyResolver. A client's send
// {"H":hub,"M":method,"A":[args],"I":id} calls the hub's public method of that name and argument count and answers
// {"I":id,"R":result} or {"I":id,"E":error}; a call on a client proxy queues {"H":hub,"M":method,"A":[args]} for the
// connection. A connection's hubs are the ones its connectionData names; each gets OnConnected at start,
// OnReconnected and OnDisconnected.
namespace Microsoft.AspNet.SignalR
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Microsoft.AspNet.SignalR.Hubs;
    using Newtonsoft.Json.Linq;

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public interface IPersistentConnectionContext
    {
        IConnection Connection { get; }
    }

    internal sealed class HubDispatcher : PersistentConnection
    {
        internal static readonly HubDispatcher Instance = new HubDispatcher();

        private static readonly Lazy<Dictionary<string, Type>> HubTypes = new Lazy<Dictionary<string, Type>>(FindHubTypes);

        internal IHubConnectionContext<dynamic> ClientsOf(string hubName)
        {
            return new HubClients(this, HubType(hubName).Name, null);
        }

        protected override Task OnConnected(IRequest request, string connectionId)
        {
            return this.OnEachHub(request, connectionId, hub => hub.OnConnected());
        }

        protected override Task OnReconnected(IRequest request, string connectionId)
        {
            return this.OnEachHub(request, connectionId, hub => hub.OnReconnected());
        }

        protected override Task OnDisconnected(IRequest request, string connectionId, bool stopCalled)
        {
            return this.OnEachHub(request, connectionId, hub => hub.OnDisconnected(stopCalled));
        }

        internal override async Task<JToken> Receive(IRequest request, string connectionId, string data)
        {
            var invocation = JObject.Parse(data);
            var answer = new JObject { ["I"] = invocation["I"] };
            try
            {
                var type = HubType((string)invocation["H"]);
                var args = (JArray)invocation["A"] ?? new JArray();
                var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.DeclaringType != typeof(Hub) && m.DeclaringType != typeof(object)
                        && !m.IsSpecialName && string.Equals(m.Name, (string)invocation["M"], StringComparison.OrdinalIgnoreCase)
                        && m.GetParameters().Length == args.Count);
                if (method == null)
                {
                    throw new InvalidOperationException($"'{invocation["M"]}' method could not be resolved.");
                }

                var values = method.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray();
                object result = null;
                await this.WithHub(type, request, connectionId, async hub =>
                {
                    result = method.Invoke(hub, values);
                    if (result is Task task)
                    {
                        await task;
                        var resultProperty = task.GetType().GetProperty("Result");
                        result = method.ReturnType.IsGenericType ? resultProperty?.GetValue(task) : null;
                    }
                });
                if (method.ReturnType != typeof(void) && method.ReturnType != typeof(Task))
                {
                    answer["R"] = result == null ? JValue.CreateNull() : JToken.FromObject(result);
                }
            }
            catch (Exception ex)
            {
                var error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                answer["E"] = error.Message;
            }

            return answer;
        }

        private static Dictionary<string, Type> FindHubTypes()
        {
            var hubs = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }

                foreach (var type in types.Where(t => typeof(IHub).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
                {
                    hubs[type.Name] = type;
                }
            }

            return hubs;
        }

        private static Type HubType(string name)
        {
            if (name == null || !HubTypes.Value.TryGetValue(name, out var type))
            {
                throw new InvalidOperationException($"'{name}' Hub could not be resolved.");
            }

            return type;
        }

        private async Task OnEachHub(IRequest request, string connectionId, Func<IHub, Task> call)
        {
            foreach (var name in HubNames(request.QueryString["connectionData"]))
            {
                await this.WithHub(HubType(name), request, connectionId, call);
            }
        }

        private static IEnumerable<string> HubNames(string connectionData)
        {
            return string.IsNullOrEmpty(connectionData)
                ? Enumerable.Empty<string>()
                : JArray.Parse(connectionData).Select(h => (string)(h["name"] ?? h["Name"]));
        }

        private async Task WithHub(Type type, IRequest request, string connectionId, Func<IHub, Task> call)
        {
            var activator = GlobalHost.DependencyResolver.GetService(typeof(IHubActivator)) as IHubActivator;
            var descriptor = new HubDescriptor { Name = type.Name, HubType = type };
            using (var hub = activator?.Create(descriptor) ?? (IHub)Activator.CreateInstance(type))
            {
                hub.Context = new HubCallerContext(connectionId, request.QueryString);
                hub.Clients = new HubClients(this, type.Name, connectionId);
                await call(hub);
            }
        }

        // object for dynamic: the two are one type, and an interface of dynamic cannot be implemented.
        private sealed class HubClients : IHubCallerConnectionContext<object>
        {
            private readonly HubDispatcher dispatcher;
            private readonly string hubName;
            private readonly string callerId;

            public HubClients(HubDispatcher dispatcher, string hubName, string callerId)
            {
                this.dispatcher = dispatcher;
                this.hubName = hubName;
                this.callerId = callerId;
            }

            public object All => new ClientProxy(this.hubName, () => this.dispatcher.Connections
                .Where(c => HubNames(c.Query["connectionData"]).Contains(this.hubName, StringComparer.OrdinalIgnoreCase)));

            public object Caller => this.Client(this.callerId);

            public object Client(string connectionId)
            {
                return new ClientProxy(this.hubName, () => new[] { this.dispatcher.Find(connectionId) }.Where(c => c != null));
            }
        }

        private sealed class ClientProxy : DynamicObject
        {
            private readonly string hubName;
            private readonly Func<IEnumerable<ClientConnection>> targets;

            public ClientProxy(string hubName, Func<IEnumerable<ClientConnection>> targets)
            {
                this.hubName = hubName;
                this.targets = targets;
            }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                var message = new JObject { ["H"] = this.hubName, ["M"] = binder.Name, ["A"] = JArray.FromObject(args) };
                foreach (var connection in this.targets())
                {
                    connection.Enqueue(message);
                }

                result = Task.CompletedTask;
                return true;
            }
        }
    }
}

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    using System;
    using System.Collections.Concurrent;
    using Microsoft.AspNet.SignalR.Hubs;

    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : IHub;

        IPersistentConnectionContext GetConnectionContext<T>() where T : PersistentConnection;
    }

    /// <summary>The process's hub dispatcher and its one instance of each mapped persistent connection type.</summary>
    internal sealed class ConnectionManager : IConnectionManager
    {
        private readonly ConcurrentDictionary<Type, PersistentConnection> connections = new ConcurrentDictionary<Type, PersistentConnection>();

        public IHubContext GetHubContext<T>() where T : IHub
        {
            return new Context { Clients = HubDispatcher.Instance.ClientsOf(typeof(T).Name) };
        }

        public IPersistentConnectionContext GetConnectionContext<T>() where T : PersistentConnection
        {
            return new Context { Connection = this.For(typeof(T)).Connection };
        }

        internal PersistentConnection For(Type type)
        {
            return this.connections.GetOrAdd(type, t => (PersistentConnection)Activator.CreateInstance(t));
        }

        private sealed class Context : IHubContext, IPersistentConnectionContext
        {
            public IHubConnectionContext<dynamic> Clients { get; set; }

            public IConnection Connection { get; set; }
        }
    }
}
