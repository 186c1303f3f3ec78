using System;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// One queued discovery request.
    /// </summary>
    internal interface IDiscoveryBase
    {
        Guid DiscoveryId { get; }

        DiscoveryAgent Agent { get; }

        void Discover();

        void Cancel();
    }
}
