using System;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// The caller's receiver of one discovery's results.
    /// </summary>
    public interface IDiscoveryObject
    {
        void NodesDiscovered(PrinterIdentificationTicketCollection tickets);

        void DiscoveryComplete(Guid discoveryId, DiscoveryResult result, int totalCount);
    }
}
