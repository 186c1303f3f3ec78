/*
 * Keeps one shared event router for the process, created on first read with ThreadCount (5) as its
 * argument. Callers can replace it with their own router or rebuild the default. Either way, the
 * old router is disposed first.
 */
using System;
using IXVEVO.Fms.Common.Code.EventRouter;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    public sealed class ConnectorContext
    {
        private const int ThreadCount = 5;

        private ConnectorContext()
        {
        }

        private static readonly object Critical = new object();

        private static volatile ILocalEventRouter currentEventRouter;

        public static ILocalEventRouter EventRouter
        {
            get
            {
                // Doing the check and the create under the lock means concurrent first reads get a
                // single router.
                lock (Critical)
                {
                    if (currentEventRouter == null)
                    {
                        currentEventRouter = new LocalEventRouter(ThreadCount);
                    }
                    return currentEventRouter;
                }
            }
        }

        public static void ResetEventRouter(ILocalEventRouter eventRouter)
        {
            Guard.ArgumentNotNull(eventRouter, "eventRouter");
            lock (Critical)
            {
                // Because the swap happens under the lock, the getter never returns the router
                // after it is disposed.
                DisposeEventRouter();
                currentEventRouter = eventRouter;
            }
        }

        public static void ResetToDefault()
        {
            lock (Critical)
            {
                DisposeEventRouter();
                currentEventRouter = new LocalEventRouter(ThreadCount);
            }
        }

        public static void DisposeEventRouter()
        {
            // A router that doesn't implement IDisposable stays set, so the getter keeps returning
            // it.
            var disposble = currentEventRouter as IDisposable;
            if (disposble != null)
            {
                disposble.Dispose();
                currentEventRouter = null;
            }
        }
    }
}
