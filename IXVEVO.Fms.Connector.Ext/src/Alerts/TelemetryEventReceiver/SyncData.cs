/*
 * Holds per-subscription synchronization state: a subscription id, a count of callers currently
 * using the entry, and a one-slot semaphore that lets only one of them work at a time; disposing
 * the object disposes the semaphore.
 */
using System;
using System.Threading;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryEventReceiver
{
    public class SyncData : IDisposable
    {
        public string SubscriptionId { get; set; }
        public int NumConcurrentThreads { get; set; }
        public SemaphoreSlim SubscriptionMutex { get; set; }
        
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (!isDisposing)
            { 
                return;
            }
            // Setting the property to null after disposal makes a second Dispose call do nothing.
            if (this.SubscriptionMutex != null)
            {
                this.SubscriptionMutex.Dispose();
                this.SubscriptionMutex = null;
            }
        }
    }
}
