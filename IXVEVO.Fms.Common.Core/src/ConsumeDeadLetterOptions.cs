/*
 * Bit flags that change how a dead-letter queue is consumed.
 */
using System;

namespace IXVEVO.Fms.Common.Core
{
    [Flags]
    public enum ConsumeDeadLetterOptions
    {
        None = 0,
        DeleteOriginalQueueIfEmpty = 0x1,
    }

}
