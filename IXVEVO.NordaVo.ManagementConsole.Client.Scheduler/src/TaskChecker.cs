/*
 * Keeps a ScheduleTimer loaded with events built from the server configuration. When the change
 * window is off, it adds one weekly event per configured day schedule. When the window is on, it
 * adds one single event at the configured start date and time. Each time an event fires and the
 * registry marks the client registered, it publishes SCAN_SYSTEM_BEFORE_CHANGE_WINDOW and then
 * calls InitializeChangeManagementTimer on its ChangeManagementSchedule. The constructor builds
 * the timer, creates that schedule and subscribes RestartScheduler. TaskSchedulerTimer is the one
 * place events are built, both at startup and on each rebuild, and it stops and clears the timer
 * before adding the current events.
 */
using System;
using IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager;
using System.Collections.Generic;
using static IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager.ServerConfig.TaskScheduler;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.Controller;
using IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using Schedule;
using System.Runtime.CompilerServices;

//namespace declaration
namespace IXVEVO.NordaVo.ManagementConsole.Client.Scheduler
{
    #region TaskChecker
    /// <summary>
    /// This is a task checker class
    /// </summary>
    internal class TaskChecker : IDisposable
    {
        #region Private Data Members
        /// <summary>
        /// scheduler timer
        /// </summary>
        private ScheduleTimer schedulerTimer;
        
        /// <summary>
        /// instnace for changemanagementschedule
        /// </summary>
        private ChangeManagementSchedule changeManagementSchedule;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for TaskChecker
        /// </summary>
        public TaskChecker()
        {
            // Only failures outside the inner try reach the outer catch, where they go to
            // HandleException with UIPolicy.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::" + "TaskChecker" + ":" + "TaskChecker()");

                // Initialize Task Scheduler; a failure here is logged and a later rebuild can recover
                try
                {
                    // Wrapping this separately lets the ChangeManagementSchedule still be created
                    // and the subscription still be made when the schedule configuration is
                    // invalid.
                    this.InitializeTaskChecker();
                }
                catch (Exception initExp)
                {
                    // This error is only logged, not passed to HandleException as the outer catch
                    // does.
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::" + "TaskChecker" + ":" + "TaskChecker Constructor" + initExp.Message);
                }

               // Create the change management schedule
                 changeManagementSchedule = new ChangeManagementSchedule();

                // Subscribe for Job Check
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(RestartScheduler);
                // Only NotifyConfigChangeToScheduler payloads arrive here, and Heartbeat sends them on a month
                // change, so the schedule is rebuilt from the current configuration at least once
                // a month.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(RestartScheduler, Microsoft.Practices.Prism.Events.ThreadOption.BackgroundThread, false, i => i.StringPayloadEnum.Equals(StringValuePayloadEnum.NotifyConfigChangeToScheduler));
               
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "End::" + "TaskChecker" + ":" + "TaskChecker()");
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::" + "TaskChecker" + ":" + "TaskChecker Constructor" + exp.Message);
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
            // Runs the shared Dispose(bool) path with disposing true, then suppresses
            // finalization.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

       /// <summary>
	   /// protected dispose method
	   /// </summary>
	    /// <param name="disposing">If true, resource need to be disposed, else not disposed</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the ScheduleTimer releases the timer that raises
                // SchedulerTimer_Elapsed.
                this.schedulerTimer.Dispose();
            }
        }
        #endregion

        #region Private Functions
        
        /// <summary>
        /// Used to schedule Scheduler sceduling
        /// </summary>
        private void TaskSchedulerTimer()
        {
           try
           {
              NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::TaskChecker:TaskSchedulerTimer()");

              // Stopping and clearing first means a rebuild replaces the previous events instead
              // of adding to them.
              if (this.schedulerTimer != null)
              {
                 this.schedulerTimer.Stop();
                 this.schedulerTimer.ClearJobs();
              }

              // IsChangewindowOn selects between weekly events from DaySchedules and one single
              // dated event.
              if(!ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsChangewindowOn)
              {
                  if (ConfigurationManager.ConfigurationManagerInstance.ServerConfig.Scheduler.DaySchedules.Count > 0)
                  {
                      List<DaySchedule> day = ConfigurationManager.ConfigurationManagerInstance.ServerConfig.Scheduler.DaySchedules;
                      foreach (DaySchedule taskScheduler in day)
                      {
                          int dayID = taskScheduler.DayId;
                          string time = taskScheduler.Time;
                          // For example, DayId 3 and Time "09:30" produce "3,09:30", which is
                          // passed to ScheduledTime with "Weekly".
                          string temString = dayID + "," + time;

                          this.schedulerTimer.AddEvent(new ScheduledTime("Weekly", temString));
                      }
                  }                  
              }
              
              else
              {   
                  if (ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsChangewindowOn)
                  {
                      int day = ConfigurationManager.ConfigurationManagerInstance.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleDate;
                      string time = ConfigurationManager.ConfigurationManagerInstance.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleTime;
                      int hour = 0, min = 0;
                      // Hour and minute come from the first two colon-separated parts, so "14:30"
                      // gives 14 and 30, and any seconds part is ignored. A time without a colon
                      // throws IndexOutOfRangeException, and non-numeric parts throw
                      // FormatException.
                      string[] tt = time.Split(':');
                      foreach (string t in tt)
                      {
                          hour = Convert.ToInt16(tt[0]);
                          min = Convert.ToInt16(tt[1]);
                      }
                      int month = ConfigurationManager.ConfigurationManagerInstance.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleMonth;
                      int year = ConfigurationManager.ConfigurationManagerInstance.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleYear;
                      schedulerTimer.AddEvent(new SingleEvent(new DateTime(year,month,day,hour,min,00)));
                  }
              }
              
              // The timer starts only after every event for the chosen branch has been added.
              this.schedulerTimer.Start();
              NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "End::TaskChecker:TaskSchedulerTimer()");
           }
           catch (Exception exp)
           {
              NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::TaskChecker:TaskSchedulerTimer():" + exp.Message);
              // Rethrown to InitializeTaskChecker or RestartScheduler, which log it again.
              throw;
           }
        }

        /// <summary>
        /// Used to initialize scheduler
        /// </summary>
        private void InitializeTaskChecker()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::" + "TaskChecker" + ":" + "InitializeTaskChecker");

                // Setup the scheduler with user-set values
                this.schedulerTimer = new ScheduleTimer();
                // The Elapsed handler is attached once here rather than in TaskSchedulerTimer, so
                // rebuilds do not add duplicate handlers.
                this.schedulerTimer.Elapsed += new ScheduledEventHandler(this.SchedulerTimer_Elapsed);

                //Start timer
                this.TaskSchedulerTimer();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "End::" + "TaskChecker" + ":" + "InitializeTaskChecker");
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::" + "TaskChecker" + ":" + "InitializeTaskChecker:" + exp.Message);
                throw;
            }
        }

        /// <summary>
        /// Callback Scheduler method
        /// </summary>
        /// <param name="ob">Sender object</param>
        /// <param name="arg">Timer payload</param>
        private void SchedulerTimer_Elapsed(object ob, ScheduledEventArgs arg)
        {           
           try
            {
               NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::" + "TaskChecker" + ":" + "SchedulerTimer_Elapsed(object ob, ScheduledEventArgs arg)");
                // This uses the same registration rule as the heartbeat: only a trimmed, exact "Y"
                // proceeds.
                if (IXVEVO.NordaVo.ManagementConsole.Client.Common.RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim() == "Y")
                {
                    var controllerinstance = Controller.Controller.ControllerInstance;
                      
                    StringValuePayload valuePayload = new StringValuePayload();
                    // The scan request is published before the change management timer is
                    // initialized.
                    valuePayload.StringPayloadEnum = StringValuePayloadEnum.SCAN_SYSTEM_BEFORE_CHANGE_WINDOW;
                    valuePayload.StringValue = string.Empty;
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish(valuePayload);

                    changeManagementSchedule.InitializeChangeManagementTimer(null);
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "End::" + "TaskChecker" + ":" + "SchedulerTimer_Elapsed(object ob, ScheduledEventArgs arg)");
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::" + "TaskChecker" + ":" + "SchedulerTimer_Elapsed(object ob, ScheduledEventArgs arg)" + ":" + "Starting SchedulerTimer_Elapsed:" + exp.Message);
                // Errors are handled rather than thrown so they do not escape the ScheduleTimer
                // callback.
                NordaVoExceptionAndLogger.HandleException(exp, NordaVoExceptionPolicy.UIPolicy);
            }
       }

        #region Task scheduler
        /// <summary>
        /// Task scheduler to restart scheduler
        /// </summary>
        /// <param name="schedulerPayload">scheduler value payload</param>
        private void RestartScheduler(StringValuePayload schedulerPayload)
        {
            try
            {
               NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::TaskChecker:RestartScheduler(StringValuePayload schedulerPayload):Starting Scheduler");
               // The payload content is ignored, and the rebuild reads the configuration again.
               this.TaskSchedulerTimer();
               NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "End::TaskChecker:RestartScheduler(StringValuePayload schedulerPayload):Starting Scheduler");
            }
            catch (Exception exp)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::TaskChecker:RestartScheduler(StringValuePayload schedulerPayload):" + exp.Message);
                // Unlike Heartbeat's handler, this one rethrows instead of calling
                // HandleException, so the error leaves the notification handler.
                throw;
            }
        }
        #endregion
        #endregion
    }
    #endregion
}
