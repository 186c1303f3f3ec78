namespace IXVEVO.Fms.Common.Utility
{
    using System;

    /// <summary>
    /// Exponential back-off between attempts: each full sleep doubles the wait, from InitialBackOff up to MaxBackOff;
    /// Reset starts again at InitialBackOff. A sleep cut short by its sleep method leaves the wait as it was.
    /// </summary>
    public class BackOff
    {
        private TimeSpan initialBackOff = TimeSpan.FromMinutes(XmppConfigUtility.DefaultInitialXmppBackOffLimitMin);
        private TimeSpan current = TimeSpan.FromMinutes(XmppConfigUtility.DefaultInitialXmppBackOffLimitMin);

        public TimeSpan InitialBackOff
        {
            get { return this.initialBackOff; }
            set { this.initialBackOff = value; this.current = value; }
        }

        public TimeSpan MaxBackOff { get; set; } = TimeSpan.FromMinutes(XmppConfigUtility.DefaultMaxXmppBackOffLimitMin);

        /// <summary>Sleeps the current wait through the given method; returns what the method returns.</summary>
        public bool Sleep(SleepMethod sleepMethod)
        {
            Guard.ArgumentNotNull(sleepMethod, "sleepMethod");
            var slept = sleepMethod(this.current);
            if (slept)
            {
                var doubled = TimeSpan.FromTicks(this.current.Ticks * 2);
                this.current = doubled > this.MaxBackOff ? this.MaxBackOff : doubled;
            }

            return slept;
        }

        public void Reset()
        {
            this.current = this.initialBackOff;
        }
    }
}
