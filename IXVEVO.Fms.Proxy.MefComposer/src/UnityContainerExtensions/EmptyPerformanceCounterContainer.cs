/*
 * Implements the connector performance-counter interface as a do-nothing object. Every increment,
 * start, mark, reset and dispose call returns at once without recording anything, so callers can
 * report counts and timings with no real counters behind them.
 */
namespace IXVEVO.Fms.Proxy.MefComposer.UnityContainerExtensions
{
    using System.Diagnostics.CodeAnalysis;

    using IXVEVO.Fms.Proxy.Common;

    [ExcludeFromCodeCoverage]
    public class EmptyPerformanceCounterContainer : IConnectorPerformanceCounterContainer
    {
        #region Public Methods and Operators
        public void IncrementNumberOfLogOnFailuresCount()
        {
        }

        public void IncrementNumberOfPingsSentCount()
        {
        }

        public void IncrementNumberOfXmppConnectionDropsCount()
        {
        }

        /// <summary>
        /// The elapsed tick value is accepted and ignored, as in the other Mark methods.
        /// </summary>
        public void MarkDeviceHttpRequestFinished(long elapsedTicks)
        {
        }

        public void MarkDeviceSnmpRequestFinished(long elapsedTicks)
        {
        }

        public void MarkServerHttpRequestFinished(long elapsedTicks)
        {
        }

        public void MarkXmppRequestFinished(long elapsedTicks)
        {
        }

        public void StartDeviceHttpRequestCount()
        {
        }

        public void StartServerHttpRequestCount()
        {
        }

        public void StartXmppRequestCount()
        {
        }

        public void ResetCounters()
        {
        }

        /// <summary>
        /// Holds no resources, so repeated disposal has no effect.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
}
