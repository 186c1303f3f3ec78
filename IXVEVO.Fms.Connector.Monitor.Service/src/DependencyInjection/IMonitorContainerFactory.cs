using IXVEVO.Fms.Common.DependencyInjection;

namespace IXVEVO.Fms.Connector.Monitor.DependencyInjection
{
    public interface IMonitorContainerFactory
    {
        /// <summary>
        /// Each call builds the monitor's dependency container.
        /// </summary>
        IContainer CreateMonitorContainer();
    }
}
