namespace IXVEVO.Fms.Connector.Monitor.Upgrade
{
    public interface IMonitorTaskServiceFactory
    {
        /// <summary>
        /// Hands the caller an IDisposable service that the caller then owns.
        /// </summary>
        IMonitorTaskService Create();
    }
}
