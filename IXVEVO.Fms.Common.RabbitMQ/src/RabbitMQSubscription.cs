/*
 * Wraps an EasyNetQ subscription result so that callers can read its exchange and queue names and
 * end the subscription. Cancel and Dispose both release the wrapped result and then clear it.
 */
using System;
using System.Collections.Generic;
using EasyNetQ;
using IXVEVO.Fms.Common.Queue;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Common.RabbitMQ
{
    internal class RabbitMQSubscription : ISubscription, IDisposable
    {
        private ISubscriptionResult internalResult;

        internal RabbitMQSubscription(ISubscriptionResult result)
        {
            Guard.ArgumentNotNull(result, "result");
            internalResult = result;
        }

        public void Cancel()
        {
            Dispose();
        }

        /// <summary>
        /// Exchange and Queue read through internalResult, so they only work before Cancel or
        /// Dispose sets it to null.
        /// </summary>
        public string Exchange
        {
            get { return internalResult.Exchange.Name; }
        }

        public string Queue
        {
            get { return internalResult.Queue.Name; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Because the field is cleared after disposal, any later Cancel or Dispose call
                // skips this block.
                if (internalResult != null)
                {
                    internalResult.Dispose();
                    internalResult = null;
                }
            }
        }
    }
}
