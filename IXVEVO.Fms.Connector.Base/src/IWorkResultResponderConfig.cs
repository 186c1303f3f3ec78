/*
 * Result limit, delay, retry count and retry delay for posting work results.
 */
using System;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IWorkResultResponderConfig
    {
        int WorkResultLimit { get; }
        
        TimeSpan Delay { get; }

        int Retries { get; }

        TimeSpan RetryDelay { get; }
    }
}
