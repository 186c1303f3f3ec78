using System;

namespace IXVEVO.Fms.Common.Code.EventRouter
{
    /// <summary>
    /// A condition on an event's named values that a subscription applies before delivery.
    /// </summary>
    public class EventFilter
    {
        private readonly Func<FmsEvent, bool> predicate;

        private EventFilter(Func<FmsEvent, bool> predicate)
        {
            this.predicate = predicate;
        }

        /// <summary>
        /// Matches events whose value under <paramref name="name"/> equals <paramref name="value"/>
        /// (ordinal). Declared new so that it is not taken for object.Equals.
        /// </summary>
        public static new EventFilter Equals(string name, string value)
        {
            return new EventFilter(e => string.Equals(e[name], value, StringComparison.Ordinal));
        }

        public static EventFilter Or(EventFilter first, EventFilter second)
        {
            return new EventFilter(e => first.Matches(e) || second.Matches(e));
        }

        public bool Matches(FmsEvent fmsEvent)
        {
            return predicate(fmsEvent);
        }
    }
}
