using System;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    /// <summary>
    ///     Provides the system time.
    /// </summary>
    public class TimeProvider : ITimeProvider
    {
        /// <summary>
        ///     Return the system time.
        /// </summary>
        public DateTime Now => DateTime.Now;
    }
}
