// Stand-in for the discovery core (IXVEVO.Imaging.Wjp.Discovery.Client.IndyDiscovery) with the members
// 001 uses. IP-range discovery asks each address of the ranges over SNMP; the methods that would reach
// beyond this machine (directory, SLP, WS-Discovery, broadcast) ask the loopback address only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    public class IndyDiscovery
    {
        public IndyDiscovery()
        {
            EventRouter = new EventRouter();
            SnmpResolver = new SnmpResolver();
            ResolverManager = new ResolverManager();
            DiscoveryManager = new DiscoveryManager(EventRouter, SnmpResolver);
        }

        public EventRouter EventRouter { get; private set; }

        public DiscoveryManager DiscoveryManager { get; private set; }

        public SnmpResolver SnmpResolver { get; private set; }

        public ResolverManager ResolverManager { get; private set; }

        /// <summary>The directory searcher; no method of this stand-in searches a directory.</summary>
        public void SetADComponent(object component)
        {
            adComponent = component;
        }

        private object adComponent;
    }

    public class ResolverManager
    {
        public bool EnablePCConnectDiscovery { get; set; }
    }

    /// <summary>
    /// Runs discoveries on worker threads and publishes a resolved event per answering device and a
    /// complete event at the end.
    /// </summary>
    public class DiscoveryManager
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryManager));
        private readonly EventRouter router;
        private readonly SnmpResolver resolver;
        private readonly Dictionary<Guid, CancellationTokenSource> running = new Dictionary<Guid, CancellationTokenSource>();

        internal DiscoveryManager(EventRouter router, SnmpResolver resolver)
        {
            this.router = router;
            this.resolver = resolver;
        }

        public int ThreadPoolSize { get; set; } = 1;

        /// <summary>Returns at once; a settings error throws before anything runs.</summary>
        public void StartDiscovery(DiscoverySettingsCollection settings, Guid discoveryId, CredentialList credentials, IDictionary<string, OidType> oids, IEnumerable<string> supportedModels)
        {
            List<IPAddress> addresses = GetAddresses(settings);
            CancellationTokenSource stop;
            lock (running)
            {
                if (!running.TryGetValue(discoveryId, out stop))
                {
                    running[discoveryId] = stop = new CancellationTokenSource();
                }
            }
            tracer.Debug("StartDiscovery() - {0}: {1} addresses", discoveryId, addresses.Count);
            new Thread(() => Run(discoveryId, addresses, credentials, oids, stop.Token)) { IsBackground = true }.Start();
        }

        public void StopDiscovery(Guid discoveryId)
        {
            lock (running)
            {
                CancellationTokenSource stop;
                if (!running.TryGetValue(discoveryId, out stop))
                {
                    // A stop that comes before its start is kept, and the start then ends at once as Stopped.
                    running[discoveryId] = stop = new CancellationTokenSource();
                }
                stop.Cancel();
            }
        }

        public NetworkNode QuickFind(IPAddress address, CredentialList credentials, Type resolveTo, Guid discoveryId)
        {
            DeviceNode node = resolver.Resolve(address, discoveryId, credentials, null);
            if (node != null)
            {
                router.Publish(new EventDiscoveryDeviceResolved { ResolvedDeviceNode = node });
            }
            return node;
        }

        public NetworkNode QuickFind(string hostName, CredentialList credentials, Type resolveTo, Guid discoveryId)
        {
            IPAddress address = Dns.GetHostAddresses(hostName).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return address == null ? null : QuickFind(address, credentials, resolveTo, discoveryId);
        }

        private void Run(Guid discoveryId, List<IPAddress> addresses, CredentialList credentials, IDictionary<string, OidType> oids, CancellationToken stop)
        {
            int next = -1;
            int workerCount = Math.Max(1, Math.Min(ThreadPoolSize, addresses.Count));
            List<Thread> workers = Enumerable.Range(0, workerCount).Select(i => new Thread(() =>
            {
                int index;
                while (!stop.IsCancellationRequested && (index = Interlocked.Increment(ref next)) < addresses.Count)
                {
                    DeviceNode node = resolver.Resolve(addresses[index], discoveryId, credentials, oids);
                    if (node != null && !stop.IsCancellationRequested)
                    {
                        router.Publish(new EventDiscoveryDeviceResolved { ResolvedDeviceNode = node });
                    }
                }
            }) { IsBackground = true }).ToList();
            workers.ForEach(t => t.Start());
            workers.ForEach(t => t.Join());

            lock (running)
            {
                running.Remove(discoveryId);
            }
            DiscoveryResult result = stop.IsCancellationRequested ? DiscoveryResult.Stopped : DiscoveryResult.Complete;
            tracer.Debug("Run() - {0} ended: {1}", discoveryId, result);
            router.Publish(new EventDiscoveryComplete { GuidDiscovery = discoveryId, Result = result });
        }

        /// <summary>Every address of the ranges, start and end included; each other method adds the loopback address.</summary>
        private static List<IPAddress> GetAddresses(DiscoverySettingsCollection settings)
        {
            var addresses = new List<IPAddress>();
            foreach (DiscoverySettings setting in settings)
            {
                var ipRange = setting as DiscoverySettingsIpRange;
                if (ipRange == null)
                {
                    if (!addresses.Contains(IPAddress.Loopback))
                    {
                        addresses.Add(IPAddress.Loopback);
                    }
                    continue;
                }
                foreach (IpRange range in ipRange.IpRanges)
                {
                    for (long a = ToNumber(range.StartAddress), end = ToNumber(range.EndAddress); a <= end; a++)
                    {
                        addresses.Add(new IPAddress(BitConverter.GetBytes((uint)a).Reverse().ToArray()));
                    }
                }
            }
            return addresses;
        }

        private static long ToNumber(string address)
        {
            IPAddress ip;
            if (!IPAddress.TryParse(address, out ip) || ip.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new DiscoveryException("Invalid IPv4 address in range: " + address);
            }
            return BitConverter.ToUInt32(ip.GetAddressBytes().Reverse().ToArray(), 0);
        }
    }
}
