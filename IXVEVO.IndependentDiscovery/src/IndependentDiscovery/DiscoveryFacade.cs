using System;
using System.Collections.Generic;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// Builds one agent per request and queues it. The running and queued requests are kept in
    /// MultipleRequestsThreadSafe, which is static, so any instance can cancel them.
    /// </summary>
    public class DiscoveryFacade : IDiscoveryFacade
    {
        private static ITracer _tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryFacade));

        /// <summary>
        /// Number of addresses the core asks at the same time.
        /// </summary>
        private const int ThreadPoolSize = 32;

        /// <summary>
        /// Read when each agent is built, so a change affects only requests started afterwards.
        /// </summary>
        public int NotificationSlice { get; set; }

        public bool RefreshConfigurationItems { get; set; }

        public void StartDiscovery(Guid discoveryId, string ldapTree, bool skipAd, int numberOfRouterHops, DiscoveryCredentials credentials, IDiscoveryObject callbackObject, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            _tracer.Debug("StartDiscovery() - auto discovery " + discoveryId);
            // Both overloads pass the same NotificationSlice and ThreadPoolSize; only the agent
            // type and its target differ.
            MultipleRequestsThreadSafe.Add(new AutoDiscoveryAgent(discoveryId, ldapTree, skipAd, numberOfRouterHops, credentials, callbackObject,
                NotificationSlice, ThreadPoolSize, false, false, oidCollection, hpSupportedDeviceModelCollection));
        }

        public void StartDiscovery(Guid discoveryId, IPRangeCollection ipRangeCollection, DiscoveryCredentials credentials, IDiscoveryObject callbackObject, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            _tracer.Debug("StartDiscovery() - ip range discovery " + discoveryId);
            MultipleRequestsThreadSafe.Add(new IPRangeDiscoveryAgent(discoveryId, ipRangeCollection, credentials, callbackObject,
                NotificationSlice, ThreadPoolSize, false, false, oidCollection, hpSupportedDeviceModelCollection));
        }

        /// <summary>
        /// This goes to the static store, so it cancels a request started through any instance, not
        /// just this one.
        /// </summary>
        public void CancelDiscovery(Guid discoveryId)
        {
            MultipleRequestsThreadSafe.Cancel(discoveryId);
        }

        public void CancelAllDiscovery()
        {
            MultipleRequestsThreadSafe.CancelAll();
        }

        /// <summary>
        /// Cancels every request in the process, including those started through other facades.
        /// </summary>
        public void Cleanup()
        {
            CancelAllDiscovery();
        }
    }
}
