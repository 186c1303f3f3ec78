// Stand-in for Prism 4's Microsoft.Practices.Prism.Events (EventAggregator, IEventAggregator, EventBase),
// which no package registry serves: one event object per event type, created on first request.
namespace Microsoft.Practices.Prism.Events
{
    using System;
    using System.Collections.Generic;

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public abstract class EventBase
    {
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (this.events)
            {
                EventBase existing;
                if (!this.events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    this.events[typeof(TEventType)] = existing;
                }

                return (TEventType)existing;
            }
        }
    }
}
