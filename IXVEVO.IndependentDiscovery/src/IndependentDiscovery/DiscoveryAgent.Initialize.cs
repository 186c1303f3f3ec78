using IXVEVO.Imaging.Wjp.Discovery.Client;

namespace IXVEVO.IndependentDiscovery
{
    internal partial class DiscoveryAgent
    {
        /// <summary>
        /// Each agent drives its own core instance, so its events reach only this agent.
        /// </summary>
        private void Initialize()
        {
            _discovery = new IndyDiscovery();
            _tickets = new PrinterIdentificationTicketCollection();
            _ticketsCopy = new PrinterIdentificationTicketCollection();
            _nodesResolvedDelegate = new NodesResolved(_callBackObject.NodesDiscovered);
            _discoveryCompletedDelegate = new DiscoveryCompleted(_callBackObject.DiscoveryComplete);
        }
    }
}
