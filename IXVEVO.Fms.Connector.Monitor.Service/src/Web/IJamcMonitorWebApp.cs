namespace IXVEVO.Fms.Connector.Monitor.Web
{
    /// <summary>
    /// The Monitor's local Web API host.
    /// </summary>
    public interface IJamcMonitorWebApp
    {
        void Start();

        void Stop();
    }
}
