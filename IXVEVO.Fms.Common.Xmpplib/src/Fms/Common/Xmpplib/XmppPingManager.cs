namespace IXVEVO.Fms.Common.Xmpplib
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Timers;
    using Matrix.Xmpp.Client;

    /// <summary>
    /// Ping manager class for XMPP
    /// 1. XMPP expects to send a ping request and receives a ping response.
    /// 2. XmppPingManager is to send a Ping request to server on a need basis (!AutoPing)
    ///    2.1 If the response is not received within a specified timeout, 
    ///        it raises a PingTimedOut event.
    ///    2.2 If the response is received with in a time-out, it raises a PingCompleted event
    ///    ** Ping does not provide a way to pass caller context, hence Ping managers 
    ///    maintains these context. One should have ping outstanding at any given point in time.
    /// 3. when there is no outstanding ping request , any response received will be discarded
    /// </summary>
    internal class XmppPingManager : IXmppPingManager, IDisposable
    {
        /// <summary>
        /// Both fields are used by PingServer; matrixClient is also the source of every incoming
        /// iq, which reaches XmppPingManager_OnIq through the handler attached in the constructor.
        /// </summary>
        private IMatrixClient matrixClient;
        private IPingIqFactory pingIqFactory;
        private string pingId;                  // uniqueId sent with ping request, pingId used for pingIq Response
        private System.Timers.Timer pingCheckTimer; // Timer on ping response
        private bool disposed = false;
        private object syncObject = new object();
        /// <summary>
        /// True from StartPingTimer until StopPingTimer runs, either on a reply or on timeout.
        /// Whichever of those runs first under syncObject clears it, so the other finds it false
        /// and raises nothing.
        /// </summary>
        private bool activePing;                // active is set, when no ping response is received, right timing. Race
        #region PUBLIC EVENTS

        public event EventHandler<EventArgs> PingCompleted;
        public event EventHandler<EventArgs> PingTimedOut;
        #endregion PUBLIC EVENTS

        #region CONSTRUCTOR
        public XmppPingManager(IMatrixClient matrixClient, IPingIqFactory pingIqFactory)
        {
            this.matrixClient = matrixClient;
            this.pingIqFactory = pingIqFactory;
            // Subscribed before any ping is sent, so a reply cannot come before the handler is
            // attached. Dispose does not detach it.
            this.matrixClient.MatrixOnIq += XmppPingManager_OnIq;
            // Starts empty, and StopPingTimer leaves the old value in place. An incoming iq is
            // therefore matched against the last id sent, and the activePing check is what
            // discards late or unrequested replies.
            this.pingId = ""; // empty
            this.pingCheckTimer = new System.Timers.Timer();
            this.pingCheckTimer.Enabled = false; // disable timer initially
            this.pingCheckTimer.Elapsed += this.CheckPingResult;
            this.activePing = false;
        }
        #endregion CONSTRUCTOR

        #region event handlers
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Threading Exception handling")]
        internal void CheckPingResult(Object source, ElapsedEventArgs e)
        {
            // Same lock as the reply handler and PingServer, so a reply and a timeout cannot both
            // raise their events for the same ping.
            lock (syncObject)
            {
                // Runs on a timer thread. An exception from a PingTimedOut subscriber is swallowed
                // here and never reaches the thread pool.
                try
                {
                    if (this.activePing)
                    {
                        // Cleared before raising the event, so a subscriber can call PingServer
                        // again from inside the handler without being ignored.
                        this.StopPingTimer();
                        if (this.PingTimedOut != null)
                        {
                            this.PingTimedOut(this, new EventArgs());
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Check if this incoming iq received is a response iq to the one sent by ping
        /// if so, stop the timer, and discard any time-out
        /// Raise PingCompleted event. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        internal void XmppPingManager_OnIq(object sender, IqEventArgs args)
        {
            // The id is compared outside the lock, and activePing is checked again under the lock.
            // A reply that arrives just after the timeout fired finds activePing false and is
            // dropped.
            if ((args != null) && (args.Iq != null) && (args.Iq.Id == this.pingId))
            {
                lock (syncObject)
                {
                    if (this.activePing)
                    {
                        // Unlike CheckPingResult, an exception from a PingCompleted subscriber is
                        // not caught and goes back to the caller that raised MatrixOnIq.
                        this.StopPingTimer();
                        if (this.PingCompleted != null)
                        {
                            this.PingCompleted(this, new EventArgs());
                        }
                    }
                }
            }
        }
        #endregion event handlers

        #region IXmppPingManager Members
        public void PingServer(TimeSpan timeout)
        {
            lock (syncObject)
            {
                // While a ping is outstanding, further calls are ignored rather than queued. The
                // caller still gets exactly one PingCompleted or PingTimedOut for the outstanding
                // ping.
                if (!this.activePing)    // timer started and ping is outstanding and to return result ( completed or timed out)
                {
                    Iq pingIq = this.pingIqFactory.Create(matrixClient.XmppDomain);
                    // A null iq from the factory sends nothing and raises no event, so the caller
                    // hears nothing back.
                    if (pingIq != null)
                    {
                        this.pingId = pingIq.Id;
                        // The timer is started and pingId set before Send, so a reply that arrives
                        // quickly still matches and finds activePing set.
                        this.StartPingTimer(timeout);   // Timer Started
                        matrixClient.Send(pingIq);      // Message Sent
                    }
                }
            }
        }
        internal void StopPingTimer()
        {
            this.activePing = false;
            System.Timers.Timer timer = this.pingCheckTimer;
            if (timer != null)
            {
                timer.Stop();
            }
        }
        internal void StartPingTimer(TimeSpan timeout)
        {
            this.activePing = true;
            // A zero or negative timeout makes the Timer throw here, after activePing has already
            // been set to true.
            pingCheckTimer.Interval = timeout.TotalMilliseconds;
            pingCheckTimer.AutoReset = false;   // ensure the elapsed method is called exactly once
            pingCheckTimer.Enabled = true;      // start
            this.pingCheckTimer.Start();        // Enabling and Starting are basically the same thing UGH!
        }
        #endregion IXmppPingManager Interface

        #region Dispose Pattern, to dispose unmanaged resources
        internal bool Disposed
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException("XmppPingManager");
                }
                return this.disposed;
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Overriden for Dispose pattern
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.pingCheckTimer != null)
                    {
                        this.pingCheckTimer.Elapsed -= this.CheckPingResult;
                        this.pingCheckTimer.Dispose();
                        this.pingCheckTimer = null;
                    }
                }
                this.disposed = true;
            }
        }
        #endregion Dispose Pattern, to dispose unmanaged resources
    }
}
