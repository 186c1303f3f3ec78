using System;
using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Core
{
    /// <summary>
    /// Disposing a subscription is meant to end it, alongside explicit Cancel.
    /// </summary>
    public interface IDisposableSubscription:IDisposable
    {
        /// <summary>
        /// Queue name
        /// </summary>
        string Queue { get; }

        /// <summary>
        /// queue exchange
        /// </summary>
        string Exchange { get; }

        /// <summary>
        /// cancel subscription
        /// </summary>
        void Cancel();
    }
}
