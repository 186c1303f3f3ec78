using System;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// Reads the polling interval from the connector data on every access, so a changed
    /// AskForWorkInterval (in seconds) is picked up at the next request.
    /// </summary>
    public class WorkRequestorConfig : IWorkRequestorConfig
    {
        private readonly ICloudProxyData cloudProxyData;

        public WorkRequestorConfig(ICloudProxyData cloudProxyData)
        {
            this.cloudProxyData = cloudProxyData;
        }

        public bool IsRegistered
        {
            get { return this.cloudProxyData.IsRegistered; }
        }

        public TimeSpan StartupDelay
        {
            get { return TimeSpan.FromSeconds(5); }
        }

        public TimeSpan RequestBackOffValue
        {
            get { return TimeSpan.FromMinutes(1); }
        }

        /// <summary>
        /// A zero or negative interval gives 1 second.
        /// </summary>
        public TimeSpan Interval
        {
            get { return TimeSpan.FromSeconds(Math.Max(1, this.cloudProxyData.AskForWorkInterval)); }
        }

        public int WorkLimit
        {
            get { return 50; }
        }

        public void Unregister()
        {
            this.cloudProxyData.UnregisterProxy();
        }
    }
}
