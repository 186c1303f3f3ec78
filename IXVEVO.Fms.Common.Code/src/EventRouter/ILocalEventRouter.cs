using System;

namespace IXVEVO.Fms.Common.Code.EventRouter
{
    /// <summary>
    /// Delivers published events to the listeners subscribed to their type, within the process.
    /// </summary>
    public interface ILocalEventRouter
    {
        void PublishEvent(FmsEvent fmsEvent);

        IEventSubscription SubscribeEvent(IEventListener listener, Type eventType);

        IEventSubscription SubscribeEvent(IEventListener listener, Type eventType, EventFilter filter);

        void UnsubscribeEvent(IEventListener listener, Type eventType);

        void UnsubscribeEvent(IEventSubscription subscription);
    }
}
