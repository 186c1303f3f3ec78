/*
 * Gives the client one process-wide publish/subscribe hub built on a single Prism event
 * aggregator. Callers go through the lazily created singleton. Each public method maps a payload
 * type TEvent to the aggregator's CompositePresentationEvent<TEvent> through GetEvent, then
 * publishes, subscribes or unsubscribes on it. Every method logs on entry and exit, and on failure
 * it logs an error and rethrows.
 */
namespace IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager
{
    using System;

    using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;

    using Microsoft.Practices.Prism.Events;

    /// <summary>
    /// Notification Manager
    /// </summary>
    public sealed class NotificationManager
    {
        /// <summary>
        /// Shared lock object for the double-checked creation in NotificationManagerInstance; being
        /// static, it is one lock for every caller.
        /// </summary>
        private static object syncRootForNotificationManagerInstance = new object();

        /// <summary>
        /// Volatile, so a thread that reads a non-null reference outside the lock sees a fully
        /// constructed object.
        /// </summary>
        private static volatile NotificationManager instance;
        /// <summary>
        /// Each instance creates its own aggregator, so publishers and subscribers meet only
        /// because the singleton property hands everyone the same instance.
        /// </summary>
        private volatile IEventAggregator currentEventAggregator = new EventAggregator();

        /// <summary>
        /// Prevents a default instance of the <see cref="NotificationManager"/> class from being created
        /// </summary>
        private NotificationManager()
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::NotificationManager:NotificationManager()");
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::NotificationManager:NotificationManager()");
        }

        /// <summary>
        /// Gets NotificationManager Instance
        /// </summary>
        public static NotificationManager NotificationManagerInstance
        {
            get
            {
                // The first check lets every call after creation return without taking the lock.
                if (instance == null)
                {
                    lock (syncRootForNotificationManagerInstance)
                    {
                        // Two threads can both pass the outer check. Without this second check,
                        // the later one would build a second instance with its own aggregator, and
                        // its subscribers would never see events published through the other.
                        if (instance == null)
                        {
                            NordaVoExceptionAndLogger.Log(
                                NordavoLogCategory.Details,
                                "NotificationManager:NotificationManagerInstance:Creating Notification Manager Instance");
                            instance = new NotificationManager();
                            NordaVoExceptionAndLogger.Log(
                                NordavoLogCategory.Details,
                                "NotificationManager:NotificationManagerInstance:Created Notification Manager Instance");
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Publish Session
        /// </summary>
        /// <typeparam name="TEvent">Composite Presentation Event
        /// </typeparam>
        public void Publish<TEvent>()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::NotificationManager:Publish<TEvent>()");
                // The payload is default(TEvent). For example, Publish<string>() delivers null and
                // Publish<int>() delivers 0, so handlers must cope with that value.
                this.Publish(default(TEvent));
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::NotificationManager:Publish<TEvent>()");
            }
            catch
            {
                // The bare throw rethrows the original exception with its stack trace. The log
                // entry records only which method failed, not the exception itself.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NotificationManager:Publish<TEvent>()");
                throw;
            }
        }

        /// <summary>
        /// Publish Session
        /// </summary>
        /// <typeparam name="TEvent">Composite Presentation Event</typeparam>
        /// <param name="event"> The event</param>
        public void Publish<TEvent>(TEvent @event)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::NotificationManager:Publish<TEvent>(TEvent @event)");
                // The routing key is the exact type argument. Publish(x) infers TEvent from x's
                // static type, so a string held in an object variable reaches
                // CompositePresentationEvent<object> subscribers, not Subscribe<string> ones.
                this.GetEvent<TEvent>().Publish(@event);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::NotificationManager:Publish<TEvent>(TEvent @event)");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NotificationManager:Publish<TEvent>(TEvent @event)");
                throw;
            }
        }

        /// <summary>
        /// Subscribe Session
        /// </summary>
        /// <param name="action">
        /// The action.
        /// </param>
        /// <param name="threadOption">
        /// Thread Option
        /// </param>
        /// <param name="keepSubscriberReferenceAlive">
        ///  Subscribing Event Aggregator to raise an Event
        /// </param>
        /// <typeparam name="TEvent">
        /// TEvent Action
        /// </typeparam>
        /// <returns>
        /// Subscription Token
        /// </returns>
        public SubscriptionToken Subscribe<TEvent>(Action action, ThreadOption threadOption = ThreadOption.BackgroundThread, bool keepSubscriberReferenceAlive = false)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::NotificationManager:Subscribe<TEvent>(Action action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)");
                // The wrapper discards the payload, so any TEvent can be used as a pure signal
                // type.
                Action<TEvent> act = e => action();
                // The wrapper is referenced only by the event, so it must be held strongly.
                var subscriptionToken = this.Subscribe(act, threadOption, true);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::NotificationManager:Subscribe<TEvent>(Action action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)");
                // The wrapper delegate is never returned, so Unsubscribe(Action<TEvent>) cannot
                // find it; this token, passed to Unsubscribe<TEvent> with the same TEvent, is the
                // only way to remove this subscription.
                return subscriptionToken;
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NotificationManager:Subscribe<TEvent>(Action action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)");
                throw;
            }
        }

        /// <summary>
        /// Subscribe Session
        /// </summary>
        /// <typeparam name="TEvent">TEvent Action</typeparam>
        /// <param name="action">The action</param>
        /// <param name="threadOption">Thread Option</param>
        /// <param name="keepSubscriberReferenceAlive">Subscribing Event Aggregator to raise an Event</param>
        /// <param name="filter">TEvent Session</param>
        /// <returns>Subscription Token</returns>
        public SubscriptionToken Subscribe<TEvent>(Action<TEvent> action, ThreadOption threadOption = ThreadOption.BackgroundThread, bool keepSubscriberReferenceAlive = false, Predicate<TEvent> filter = null)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::NotificationManager:Subscribe<TEvent>(Action<TEvent> action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false, Predicate<TEvent> filter = null)");
                // All four arguments go straight to Prism. With the default BackgroundThread
                // option, the handler runs on a thread-pool thread rather than the publisher's, so
                // handlers that touch UI objects must marshal back themselves. When a filter is
                // given, the handler receives only payloads for which it returns true.
                var subscriptionToken = this.GetEvent<TEvent>().Subscribe(action, threadOption, keepSubscriberReferenceAlive, filter);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::NotificationManager:Subscribe<TEvent>(Action<TEvent> action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false, Predicate<TEvent> filter = null)");
                return subscriptionToken;
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NotificationManager:Subscribe<TEvent>(Action<TEvent> action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false, Predicate<TEvent> filter = null)");
                throw;
            }
        }

        /// <summary>
        /// Unsubscribe Session
        /// </summary>
        /// <typeparam name="TEvent">TEvent Action</typeparam>
        /// <param name="token">Subscription Token</param>
        public void Unsubscribe<TEvent>(SubscriptionToken token)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::NotificationManager:Unsubscribe<TEvent>(SubscriptionToken token)");
                // The token must come from a Subscribe call with the same TEvent, because a
                // different type argument looks up a different event object.
                this.GetEvent<TEvent>().Unsubscribe(token);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::NotificationManager:Unsubscribe<TEvent>(SubscriptionToken token)");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NotificationManager:Unsubscribe<TEvent>(SubscriptionToken token)");
                throw;
            }
        }

        /// <summary>
        /// Unsubscribe Session
        /// </summary>
        /// <typeparam name="TEvent">TEvent Action</typeparam>
        /// <param name="subscriber">The subscriber</param>
        public void Unsubscribe<TEvent>(Action<TEvent> subscriber)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::NotificationManager:Unsubscribe<TEvent>(Action<TEvent> subscriber)");
                // Matching is against the delegate that was passed to
                // Subscribe<TEvent>(Action<TEvent>, ...), so callers should keep and pass that
                // same delegate.
                this.GetEvent<TEvent>().Unsubscribe(subscriber);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::NotificationManager:Unsubscribe<TEvent>(Action<TEvent> subscriber)");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NotificationManager:Unsubscribe<TEvent>(Action<TEvent> subscriber)");
                throw;
            }
        }

        /// <summary>
        /// Get Event
        /// </summary>
        /// <typeparam name="TEvent">TEvent</typeparam>
        /// <returns>Composite Presentation Event</returns>
        private CompositePresentationEvent<TEvent> GetEvent<TEvent>()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::NotificationManager:CompositePresentationEvent<TEvent> GetEvent<TEvent>()");
                // Prism's aggregator returns the existing event for this type, creating it on
                // first request, so all calls with the same TEvent share one event object.
                var compoEvent = this.currentEventAggregator.GetEvent<CompositePresentationEvent<TEvent>>();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::NotificationManager:CompositePresentationEvent<TEvent> GetEvent<TEvent>()");
                return compoEvent;
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NotificationManager:CompositePresentationEvent<TEvent> GetEvent<TEvent>()");
                throw;
            }
        }
    }
}
