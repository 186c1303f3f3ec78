using System;

namespace IXVEVO.Fms.Connector.Monitor.File
{
    internal class EnvironmentWrapper : IEnvironment
    {
        public string GetLocalApplicationDataFolder()
        {
            // The local application data folder of the account running the process.
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }
    }
}
