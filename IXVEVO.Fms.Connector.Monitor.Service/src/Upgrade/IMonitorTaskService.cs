using System;

namespace IXVEVO.Fms.Connector.Monitor.Upgrade
{
    /// <summary>
    /// Disposable, so whoever obtains an instance must dispose it.
    /// </summary>
    public interface IMonitorTaskService : IDisposable
    {
        bool Register(string taskName, string filePath, string commandLineArgument, TimeSpan delay);

        bool Delete(string taskName);
    }
}
