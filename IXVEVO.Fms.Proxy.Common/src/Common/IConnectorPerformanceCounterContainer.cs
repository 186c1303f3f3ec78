/*
 * Extends the general performance counter container with connector counters. Server HTTP, device
 * HTTP and XMPP requests each have a Start call and a finishing Mark call that takes the elapsed
 * ticks. SNMP requests have only the Mark call, and three plain counts are incremented.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using IXVEVO.Fms.Common.Diagnostic;

    public interface IConnectorPerformanceCounterContainer : IPerformanceCounterContainer
    {
        void StartServerHttpRequestCount();

        void MarkServerHttpRequestFinished(long elapsedTicks);

        void StartDeviceHttpRequestCount();

        void MarkDeviceHttpRequestFinished(long elapsedTicks);

        void StartXmppRequestCount();

        void MarkXmppRequestFinished(long elapsedTicks);

        void MarkDeviceSnmpRequestFinished(long elapsedTicks);

        void IncrementNumberOfPingsSentCount();

        void IncrementNumberOfLogOnFailuresCount();

        void IncrementNumberOfXmppConnectionDropsCount();
    }
}
