namespace IXVEVO.Fms.Connector.Monitor.Upgrade
{
    public interface ITaskSchedulerCleaner
    {
        /// <summary>
        /// Both members take a path under the local machine registry.
        /// </summary>
        string RetrieveLocalMachineRegistryTaskGuid(string path);

        void DeleteLocalMachineRegistryTask(string path, string taskName);
    }
}
