// Stand-in for the "Schedule" timer library's ScheduleTimer, which no package registry serves: it holds the
// added events, waits on a System.Threading.Timer for the earliest next run and raises Elapsed for each event
// that is due.
namespace Schedule
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public delegate void ScheduledEventHandler(object sender, ScheduledEventArgs e);

    public class ScheduledEventArgs : EventArgs
    {
    }

    public class ScheduleTimer : IDisposable
    {
        private readonly List<IScheduledItem> jobs = new List<IScheduledItem>();
        private readonly object sync = new object();
        private Timer timer;
        private DateTime lastRun;

        public event ScheduledEventHandler Elapsed;

        public void AddEvent(IScheduledItem item)
        {
            lock (this.sync)
            {
                this.jobs.Add(item);
                if (this.timer != null)
                {
                    this.Arm();
                }
            }
        }

        public void ClearJobs()
        {
            lock (this.sync)
            {
                this.jobs.Clear();
            }
        }

        public void Start()
        {
            lock (this.sync)
            {
                this.lastRun = DateTime.Now;
                if (this.timer == null)
                {
                    this.timer = new Timer(this.OnTimer);
                }

                this.Arm();
            }
        }

        public void Stop()
        {
            lock (this.sync)
            {
                if (this.timer != null)
                {
                    this.timer.Dispose();
                    this.timer = null;
                }
            }
        }

        public void Dispose()
        {
            this.Stop();
        }

        private void Arm()
        {
            var next = this.jobs.Select(j => j.NextRunTime(this.lastRun)).Where(t => t.HasValue).Select(t => t.Value).DefaultIfEmpty(DateTime.MaxValue).Min();
            if (next == DateTime.MaxValue)
            {
                this.timer.Change(Timeout.Infinite, Timeout.Infinite);
                return;
            }

            var wait = next - DateTime.Now;
            this.timer.Change((long)Math.Min(Math.Max(wait.TotalMilliseconds, 0), int.MaxValue - 1), Timeout.Infinite);
        }

        private void OnTimer(object state)
        {
            var due = new List<DateTime>();
            lock (this.sync)
            {
                if (this.timer == null)
                {
                    return;
                }

                var now = DateTime.Now;
                foreach (var job in this.jobs)
                {
                    var run = job.NextRunTime(this.lastRun);
                    if (run.HasValue && run.Value <= now)
                    {
                        due.Add(run.Value);
                    }
                }

                if (due.Count > 0)
                {
                    this.lastRun = due.Max();
                }

                this.Arm();
            }

            foreach (var eventTime in due)
            {
                this.Elapsed?.Invoke(this, new ScheduledEventArgs());
            }
        }
    }
}
