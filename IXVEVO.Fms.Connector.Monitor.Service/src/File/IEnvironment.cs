namespace IXVEVO.Fms.Connector.Monitor.File
{
    public interface IEnvironment
    {
        /// <summary>
        /// Lets folder lookup be replaced, for example in tests.
        /// </summary>
        string GetLocalApplicationDataFolder();
    }
}
