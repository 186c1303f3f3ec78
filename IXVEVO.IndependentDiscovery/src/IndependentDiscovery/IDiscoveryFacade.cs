using System;
using System.Collections.Generic;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// Starts and stops device discoveries; results come back through the IDiscoveryObject given
    /// at the start.
    /// </summary>
    public interface IDiscoveryFacade
    {
        /// <summary>
        /// Number of devices sent to the caller in one batch; zero or less sends them all at completion.
        /// </summary>
        int NotificationSlice { get; set; }

        bool RefreshConfigurationItems { get; set; }

        void StartDiscovery(Guid discoveryId, string ldapTree, bool skipAd, int numberOfRouterHops, DiscoveryCredentials credentials, IDiscoveryObject callbackObject, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection);

        void StartDiscovery(Guid discoveryId, IPRangeCollection ipRangeCollection, DiscoveryCredentials credentials, IDiscoveryObject callbackObject, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection);

        void CancelDiscovery(Guid discoveryId);

        void CancelAllDiscovery();

        void Cleanup();
    }
}
