using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// Holds every request of the process, queued and running, and runs them one at a time in the
    /// order they came. OnComplete frees the slot for the next one.
    /// </summary>
    internal static class MultipleRequestsThreadSafe
    {
        private static ITracer _tracer = InstrumentationFactory.CreateTracer(typeof(MultipleRequestsThreadSafe));
        private static readonly object _lock = new object();
        private static readonly List<IDiscoveryBase> _requests = new List<IDiscoveryBase>();
        private static IDiscoveryBase _running;

        public static void Add(IDiscoveryBase request)
        {
            lock (_lock)
            {
                _requests.Add(request);
            }
            StartNext();
        }

        public static void OnComplete(Guid discoveryId)
        {
            lock (_lock)
            {
                if (_running != null && _running.DiscoveryId == discoveryId)
                {
                    _requests.Remove(_running);
                    _running = null;
                }
            }
            StartNext();
        }

        /// <summary>
        /// A queued request stays queued and reports Stopped when its turn comes.
        /// </summary>
        public static void Cancel(Guid discoveryId)
        {
            List<IDiscoveryBase> found;
            lock (_lock)
            {
                found = _requests.Where(r => r.DiscoveryId == discoveryId).ToList();
            }
            found.ForEach(r => r.Cancel());
        }

        public static void CancelAll()
        {
            List<IDiscoveryBase> all;
            lock (_lock)
            {
                all = _requests.ToList();
            }
            all.ForEach(r => r.Cancel());
        }

        private static void StartNext()
        {
            IDiscoveryBase next;
            lock (_lock)
            {
                if (_running != null || _requests.Count == 0)
                {
                    return;
                }
                _running = next = _requests[0];
            }
            ThreadPool.QueueUserWorkItem(state => Run(next));
        }

        private static void Run(IDiscoveryBase request)
        {
            try
            {
                request.Discover();
            }
            catch (Exception ex)
            {
                // A start that throws raises no core completion event, so the failure is
                // reported and the slot freed here.
                _tracer.Debug("Run() - discovery " + request.DiscoveryId + " failed to start: " + ex);
                request.Agent.StopListeningToEvents();
                request.Agent.SendDiscoveryComplete(request.DiscoveryId, DiscoveryResult.Failure, 0);
                OnComplete(request.DiscoveryId);
            }
        }
    }
}
