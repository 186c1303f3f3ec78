/*
 * Runs a repeating System.Timers.Timer whose interval comes from the server configuration. Each
 * tick first checks whether the two-digit month has changed and, if so, publishes
 * NotifyConfigChangeToScheduler. When the registry marks the client as registered, the tick then
 * publishes two empty registration-key payloads followed by a NotifyToDuplexToStart request. The
 * constructor creates and starts the timer before subscribing HeartbeatTimer, which reruns
 * StartHeartbeat to pick up a new interval. currentMonth is shared by StartHeartbeat and
 * TimerCallback, and each restart resets it to the current month. Ticks arrive on thread-pool
 * threads.
 */
using System;
using System.Timers;
using IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;
using IXVEVO.NordaVo.ManagementConsole.Client.Controller;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using System.Runtime.CompilerServices;

//namespace declaration
namespace IXVEVO.NordaVo.ManagementConsole.Client.Scheduler
{
    #region Heartbeat
	/// <summary>
    /// This class is used for scheduling heart beat
    /// </summary>
    internal class Heartbeat : IDisposable
	{
		#region Private Data Members
	   /// <summary>
	   /// Timer for heartbeat
	   /// </summary>
        private Timer heartbeatTimer;
		
	   /// <summary>
       /// Store current month
       /// </summary>
		private string currentMonth;
		#endregion
		
		#region  Constructor
		/// <summary>
		/// Constructor for Heart Beat
		/// </summary>
		public Heartbeat()
        {
            // Constructor failures are logged and passed to HandleException under UIPolicy rather
            // than thrown, so callers always get an instance.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::Heartbeat:Heartbeat()");
                // This runs before the subscription, so if it throws (for example, on a bad
                // interval) the subscription is skipped and no configuration change can restart
                // the timer.
                this.InitializeHeartbeat();
                // Unsubscribing before subscribing keeps a second Heartbeat from adding a
                // duplicate handler, so one NotifyConfigChangeToHeartbeat message restarts the timer once rather
                // than once per instance.
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(HeartbeatTimer);
                // Only NotifyConfigChangeToHeartbeat payloads reach HeartbeatTimer, and they run on a background
                // thread, so a restart can overlap a running TimerCallback.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(HeartbeatTimer, Microsoft.Practices.Prism.Events.ThreadOption.BackgroundThread, false, i => i.StringPayloadEnum.Equals(StringValuePayloadEnum.NotifyConfigChangeToHeartbeat));
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "End::Heartbeat:Heartbeat()");
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::Heartbeat:Heartbeat Constructor" + exp.Message);
                NordaVoExceptionAndLogger.HandleException(exp, NordaVoExceptionPolicy.UIPolicy);
            }
        }
		#endregion
		
		#region public Members
		/// <summary>
	    /// Dispose method
	    /// </summary>
		public void Dispose()
        {
            // Releases the timer through the shared Dispose(bool) path, then suppresses
            // finalization as in the standard pattern.
            this.Dispose(true);
            GC.SuppressFinalize(this); 
        }
		
		/// <summary>
		/// Protected dispose method
		/// </summary>
		/// <param name="disposing">If true, resource needs to be disposed else not disposed</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the timer stops any further Elapsed events.
                this.heartbeatTimer.Dispose();
            }
        }
		#endregion
		
		#region Private Functions
		/// <summary>
	   /// Method for initializing heart beat
	   /// </summary>
        private void InitializeHeartbeat()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::Heartbeat:InitializeHeartbeat()");
                // A new Timer is disabled and has the default interval. StartHeartbeat sets the
                // real interval and AutoReset keeps it repeating.
                this.heartbeatTimer = new Timer();
                this.StartHeartbeat();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "End::Heartbeat:InitializeHeartbeat()");
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::Heartbeat:InitializeHeartbeat()" + exp.Message);
                // Rethrown so the constructor's catch handles and reports the failure.
                throw;
            }
        }

		/// <summary>
		/// Timer callback function
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">Timer event</param>
        private void TimerCallback(Object sender, ElapsedEventArgs e)
        {
            try
            {
               NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::Heartbeat:TimerCallback(object sender, ElapsedEventArgs e):Starting TimerCallback");
               // "MM" gives the month as two digits, so March is "03". If currentMonth is "03" and
               // a tick lands on the first of April, "04" differs and a notification is sent.
               string currentDateMonth = DateTime.Now.ToString("MM");
               if (currentDateMonth != this.currentMonth)
                {
                   NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::Heartbeat:TimerCallbackMonth is not same, current month " + this.currentMonth);
                    StringValuePayload valuePayloadMonth = new StringValuePayload();
                    valuePayloadMonth.StringPayloadEnum = StringValuePayloadEnum.NotifyConfigChangeToScheduler;
                    // NotifyConfigChangeToScheduler makes TaskChecker rebuild its scan schedule once per month
                    // change.
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish(valuePayloadMonth);
                    // The month is stored after publishing, so later ticks in the same month take
                    // the else branch and publish nothing.
                    this.currentMonth = currentDateMonth;
                   NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::Heartbeat:TimerCallbackMonth is not same, current month " + this.currentMonth);
                }
                else
                {
                    this.currentMonth = currentDateMonth;
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::Heartbeat:TimerCallbackMonth is same, current month " + this.currentMonth);
                }
               
                // Only an exact "Y" after trimming whitespace counts as registered. "y" or "Yes"
                // skip the whole block.
                if (IXVEVO.NordaVo.ManagementConsole.Client.Common.RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim() == "Y")
                {
                    var controllerinstance = Controller.Controller.ControllerInstance;
                     StringValuePayload valuePayloadClear = new StringValuePayload();
                     valuePayloadClear.StringPayloadEnum = StringValuePayloadEnum.RegistrationKeyforHearbeat;
                     valuePayloadClear.StringValue = string.Empty;
                     NotificationManager.NotificationManager.NotificationManagerInstance.Publish(valuePayloadClear);

                    valuePayloadClear.StringPayloadEnum = StringValuePayloadEnum.RegistrationKeyforScheduler;
                    valuePayloadClear.StringValue = string.Empty;
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish(valuePayloadClear);

                    // The duplex start request is published after both empty registration keys,
                    // and its value is the literal HeartbeatTimer.
                    StringValuePayload valuePayload = new StringValuePayload();
                    valuePayload.StringPayloadEnum = StringValuePayloadEnum.NotifyToDuplexToStart;
                    valuePayload.StringValue = "HeartbeatTimer";
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish(valuePayload);
                   
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.INFO, "Heartbeat:TimerCallback()::Check duplex connection now.");
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "End::Heartbeat:TimerCallback(object sender, ElapsedEventArgs e):Starting TimerCallback");
            }
            catch (Exception exp)
            {
               NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::Heartbeat:TimerCallback(object sender, ElapsedEventArgs e):Starting TimerCallback:" + exp.Message);
               // Tick errors are handled here rather than thrown, and the timer keeps firing on
               // later intervals.
               NordaVoExceptionAndLogger.HandleException(exp, NordaVoExceptionPolicy.UIPolicy);
            }
        }

		/// <summary>
		/// heartbeat timer method
		/// </summary>
		/// <param name="stringValuePayload">Value payload</param>
        private void HeartbeatTimer(StringValuePayload stringValuePayload)
        {
            try
            {
               NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::Heartbeat:HeartbeatTimer(StringValuePayload stringValuePayload)");
               // The payload itself is ignored. Every matching notification re-reads the interval
               // and resets currentMonth.
               this.StartHeartbeat();
               NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "End::Heartbeat:HeartbeatTimer(StringValuePayload stringValuePayload)");
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::Heartbeat:HeartbeatTimer(StringValuePayload stringValuePayload):" + exp.Message);
                // StartHeartbeat rethrows, so this catch keeps its errors from leaving the
                // notification handler.
                NordaVoExceptionAndLogger.HandleException(exp, NordaVoExceptionPolicy.UIPolicy);
            }
        }

		/// <summary>
        /// Method for starting heart beat
        /// </summary>
        private void StartHeartbeat()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::Heartbeat:StartHeartbeat()");
                if (this.heartbeatTimer.Enabled)
                {
                    this.heartbeatTimer.Elapsed -= new ElapsedEventHandler(this.TimerCallback);
                    this.heartbeatTimer.Stop();
                    this.heartbeatTimer.Enabled = false;
                }
                this.heartbeatTimer.Interval = Convert.ToDouble(ConfigurationManager.ConfigurationManagerInstance.ServerConfig.Scheduler.SchedulerHeartbeat.HeartbeatSchedule);
                this.heartbeatTimer.Elapsed += new ElapsedEventHandler(this.TimerCallback);
                this.heartbeatTimer.Enabled = true;
                this.heartbeatTimer.Start();
                      
                // Resetting here means the first tick after a start or restart compares against
                // the month at that moment and does not publish for it.
                this.currentMonth = DateTime.Now.ToString("MM");
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "End::Heartbeat:StartHeartbeat()");
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::Heartbeat:StartHeartbeat():" + exp.Message);
                // Rethrown to the caller, either InitializeHeartbeat or HeartbeatTimer.
                throw;
            }
        }
		#endregion
	}
	#endregion
}
