using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Common.Code.EventRouter
{
    /// <summary>
    /// An in-process event router. PublishEvent only queues the event; a fixed number of worker
    /// threads hand each event to the listeners subscribed to its exact type whose filter matches,
    /// so a publisher never runs listener code (and may hold locks while publishing).
    /// </summary>
    public class LocalEventRouter : ILocalEventRouter, IDisposable
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(LocalEventRouter));

        private readonly BlockingCollection<FmsEvent> queue = new BlockingCollection<FmsEvent>();
        private readonly List<Subscription> subscriptions = new List<Subscription>();
        private readonly List<Thread> workers = new List<Thread>();

        public LocalEventRouter(int threads)
        {
            // There is at least one worker even for zero or negative counts. With several workers,
            // events may be delivered out of order and a listener may run on two threads at once.
            for (int i = 0; i < Math.Max(1, threads); i++)
            {
                // Background threads do not keep the process alive, so events still queued at exit
                // may never be delivered.
                var worker = new Thread(Deliver) { IsBackground = true, Name = "LocalEventRouter" + i };
                workers.Add(worker);
                worker.Start();
            }
        }

        public void PublishEvent(FmsEvent fmsEvent)
        {
            if (fmsEvent == null)
            {
                throw new ArgumentNullException(nameof(fmsEvent));
            }

            // After Dispose, events are dropped silently instead of throwing.
            if (!queue.IsAddingCompleted)
            {
                queue.Add(fmsEvent);
            }
        }

        public IEventSubscription SubscribeEvent(IEventListener listener, Type eventType)
        {
            return SubscribeEvent(listener, eventType, null);
        }

        public IEventSubscription SubscribeEvent(IEventListener listener, Type eventType, EventFilter filter)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            if (eventType == null)
            {
                throw new ArgumentNullException(nameof(eventType));
            }

            // Duplicates are kept, so a listener subscribed twice gets each event twice.
            var subscription = new Subscription(listener, eventType, filter);
            lock (subscriptions)
            {
                subscriptions.Add(subscription);
            }

            return subscription;
        }

        public void UnsubscribeEvent(IEventListener listener, Type eventType)
        {
            lock (subscriptions)
            {
                // Removes every subscription of this listener for this type, whatever its filter.
                subscriptions.RemoveAll(s => ReferenceEquals(s.Listener, listener) && s.EventType == eventType);
            }
        }

        public void UnsubscribeEvent(IEventSubscription subscription)
        {
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => ReferenceEquals(s, subscription));
            }
        }

        private void Deliver()
        {
            // Blocks until an event arrives; the loop ends once Dispose has completed adding and
            // the queue is empty.
            foreach (var fmsEvent in queue.GetConsumingEnumerable())
            {
                List<Subscription> targets;
                // A snapshot taken under the lock lets listeners run without it, so they may
                // subscribe or unsubscribe from OnEvent. A listener removed meanwhile can still
                // get an event already in the snapshot.
                lock (subscriptions)
                {
                    // Exact type match: a subscription to a base type never sees events of derived
                    // types.
                    targets = subscriptions
                        .Where(s => s.EventType == fmsEvent.GetType() && (s.Filter == null || s.Filter.Matches(fmsEvent)))
                        .ToList();
                }

                foreach (var subscription in targets)
                {
                    // A failing listener is logged and does not stop the other listeners or the
                    // worker.
                    try
                    {
                        subscription.Listener.OnEvent(fmsEvent);
                    }
                    catch (Exception ex)
                    {
                        Tracer.ErrorMsg("Event listener failed on " + fmsEvent.GetType().Name, ex);
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only stops intake. Workers deliver what is already queued and then exit, and Dispose
        /// does not wait for them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !queue.IsAddingCompleted)
            {
                queue.CompleteAdding();
            }
        }

        /// <summary>
        /// The handle returned to subscribers; unsubscribing matches it by reference.
        /// </summary>
        private sealed class Subscription : IEventSubscription
        {
            public Subscription(IEventListener listener, Type eventType, EventFilter filter)
            {
                Listener = listener;
                EventType = eventType;
                Filter = filter;
            }

            public IEventListener Listener { get; }

            public Type EventType { get; }

            public EventFilter Filter { get; }
        }
    }
}
