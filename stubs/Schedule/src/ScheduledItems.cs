// Stand-in for the "Schedule" timer library's events (IScheduledItem, ScheduledTime, SingleEvent), which no
// package registry serves. ScheduledTime("Daily", "6:30 PM") recurs every day at that time;
// ScheduledTime("Weekly", "2,09:30") every week on that day (0 = Sunday) at that time;
// SingleEvent(DateTime) once.
namespace Schedule
{
    using System;
    using System.Globalization;

    public interface IScheduledItem
    {
        /// <summary>The first run time after the given time, or null when there is none.</summary>
        DateTime? NextRunTime(DateTime after);
    }

    public class ScheduledTime : IScheduledItem
    {
        private readonly string timeBase;
        private readonly int day;
        private readonly TimeSpan time;

        public ScheduledTime(string timeBase, string offset)
        {
            this.timeBase = timeBase.Trim().ToUpperInvariant();
            if (this.timeBase != "DAILY" && this.timeBase != "WEEKLY")
            {
                throw new ArgumentException("Unknown schedule base " + timeBase);
            }

            var parts = offset.Split(',');
            if (parts.Length == 2)
            {
                this.day = int.Parse(parts[0].Trim(), CultureInfo.InvariantCulture);
                offset = parts[1];
            }

            this.time = DateTime.ParseExact(offset.Trim().ToUpperInvariant(), new[] { "H:m", "H:m:s", "h:m tt", "h:mtt", "h:m:s tt" }, CultureInfo.InvariantCulture, DateTimeStyles.None).TimeOfDay;
        }

        public DateTime? NextRunTime(DateTime after)
        {
            var candidate = after.Date + this.time;
            if (this.timeBase == "WEEKLY")
            {
                candidate = candidate.AddDays((this.day - (int)after.DayOfWeek + 7) % 7);
                return candidate > after ? candidate : candidate.AddDays(7);
            }

            return candidate > after ? candidate : candidate.AddDays(1);
        }
    }

    public class SingleEvent : IScheduledItem
    {
        private readonly DateTime eventTime;

        public SingleEvent(DateTime eventTime)
        {
            this.eventTime = eventTime;
        }

        public DateTime? NextRunTime(DateTime after)
        {
            return this.eventTime > after ? this.eventTime : (DateTime?)null;
        }
    }
}
