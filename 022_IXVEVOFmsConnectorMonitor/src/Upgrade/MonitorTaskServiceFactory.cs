namespace IXVEVO.Fms.Connector.Monitor.Upgrade
{
    public class MonitorTaskServiceFactory : IMonitorTaskServiceFactory
    {
        public IMonitorTaskService Create()
        {
            return new MonitorTaskService();
        }
    }
}
