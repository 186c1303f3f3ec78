/*
 * Subscription handle with a queue, an exchange and Cancel, but unlike IDisposableSubscription it
 * is not IDisposable.
 */
using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Core
{
    public interface ISubscription
    {
        string Queue { get; }
        string Exchange { get; }
        void Cancel();
    }
}
