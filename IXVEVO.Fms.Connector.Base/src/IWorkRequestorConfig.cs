/*
 * Timing and limits for requesting work: startup delay, back-off, interval and work limit, plus
 * registration state and an unregister call.
 */
using System;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IWorkRequestorConfig
    {
        bool IsRegistered { get; }

        TimeSpan StartupDelay { get; }

        TimeSpan RequestBackOffValue { get; }

        TimeSpan Interval { get; }

        int WorkLimit { get; }

        void Unregister();
    }
}
