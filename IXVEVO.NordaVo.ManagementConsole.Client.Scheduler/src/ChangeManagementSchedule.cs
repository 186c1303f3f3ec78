/*
 * Keeps a repeating System.Timers.Timer running while the registry "Registered" field is "Y" and
 * the configuration manager reports the change window period as on, and publishes an
 * ExecutionRepositoryUpdateStatus notification with an empty string value on each tick. The
 * constructor hooks InitializeChangeManagementTimer to the NotifyToStartChangewindowtimer
 * notification and also calls it once directly. That method releases any earlier timer through
 * DisableTimer, creates a new one and arms it through StartTimer, which reads the period in hours
 * from app settings. TimerCallback checks the same two conditions on every tick and releases the
 * timer once either fails.
 */
using System;
using System.Timers;
using Microsoft.Practices.Prism.Events;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager;
using IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Scheduler
{
    internal class ChangeManagementSchedule
    {
        /// <summary>
        /// Holds the current timer or null. DisableTimer sets it to null and
        /// InitializeChangeManagementTimer replaces it, so any reader outside StartTimer must allow
        /// for null.
        /// </summary>
        private Timer changeManagementTimer;

        public ChangeManagementSchedule()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::ChangeManagementSchedule:ChangeManagementSchedule()");
                // Unsubscribe before subscribing so that building this class more than once leaves
                // only one handler on NotifyToStartChangewindowtimer.
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(InitializeChangeManagementTimer);
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(
                            InitializeChangeManagementTimer,
                            ThreadOption.BackgroundThread,
                            false,
                            i => i.StringPayloadEnum == StringValuePayloadEnum.NotifyToStartChangewindowtimer);
                // Runs the check once at construction, so a timer starts at once when the window
                // is already on, without waiting for a notification. The null payload is never
                // read by that method.
                InitializeChangeManagementTimer(null);

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::ChangeManagementSchedule:ChangeManagementSchedule()");
            }
            catch (Exception ex)
            {
                // Errors rethrown by the direct call above end here. They are logged and passed to
                // the general policy, not rethrown, so the object is still built.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.QualityOfService, "Error::ChangeManagementSchedule:ChangeManagementSchedule Constructor" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.GeneralPolicy);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Only the timer is released. The subscription made in the constructor stays in place.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Dispose(bool disposing)
        {
            // Disposes only on an explicit dispose and only when a timer exists. The field is not
            // cleared here.
            if (disposing && changeManagementTimer != null)
            {
                changeManagementTimer.Dispose();
            }
        }

        /// <summary>
        /// Initialize SchedulerTimer
        /// </summary>
        public void InitializeChangeManagementTimer(StringValuePayload payload)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::ChangeManagementSchedule:InitializeChangeManagementTimer(StringValuePayload payload)");
                
                // Both gates must hold: the trimmed registry value must equal "Y" exactly, and
                // IsChangeWindowPeriodOn(0d) must return true. Otherwise nothing changes, and an
                // existing timer keeps running until its own callback finds a gate closed. A null
                // registry value makes Trim throw, which the catch logs and rethrows.
                if (RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim() == "Y" &&
                ConfigurationManager.ConfigurationManagerInstance.IsChangeWindowPeriodOn(0d))
                {
                    // With no version status available, an update request is published at once
                    // instead of waiting a full interval. With a status present, the first request
                    // comes only from TimerCallback.
                    VersionInfo result = ConfigurationManager.ConfigurationManagerInstance.NordaVoVersionDetail.GetDownloadExecutionVersionStatus();
                    if (result == null)
                    {
                        StringValuePayload payLoad = new StringValuePayload();
                        payLoad.StringPayloadEnum = StringValuePayloadEnum.ExecutionRepositoryUpdateStatus;
                        payLoad.StringValue = string.Empty;
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish(payLoad);
                    }

                    // A fresh timer is created on each call, so a later NotifyToStartChangewindowtimer
                    // notification restarts the hourly countdown from now.
                    DisableTimer();
                    changeManagementTimer = new Timer();
                    StartTimer();
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::ChangeManagementSchedule:InitializeChangeManagementTimer(StringValuePayload payload)");
               
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.QualityOfService, "Error::ChangeManagementSchedule:InitializeChangeManagementTimer(StringValuePayload payload)" + ex.Message);
                // Rethrown to the caller: the constructor's catch absorbs it, while a call made
                // for a notification lets it leave the handler.
                throw;
            }
        }
        #endregion

        #region Helpers
        private void StartTimer()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Unknown, "Begin::ChangeManagementSchedule:StartTimer()");
                
                // Reached only with the timer just created in InitializeChangeManagementTimer,
                // whose Enabled is false, so this branch is skipped on that path.
                if (changeManagementTimer.Enabled)
                {
                    changeManagementTimer.Elapsed -= TimerCallback;
                    changeManagementTimer.Stop();
                    changeManagementTimer.Enabled = false;
                    changeManagementTimer.Close();
                }

                // The setting is in hours: "1" gives 3,600,000 ms and "0.5" gives 1,800,000 ms,
                // parsed with the current culture. A missing key converts to 0, and the timer
                // rejects an interval of 0 or less with ArgumentException, which is logged and
                // rethrown.
                double changeManagementinterval = Convert.ToDouble(System.Configuration.ConfigurationManager.AppSettings["ChangeManagementTimer"]);
                changeManagementTimer.Interval = changeManagementinterval * 3600000;
                // AutoReset is left at its default of true, so Elapsed repeats every interval
                // until DisableTimer runs.
                changeManagementTimer.Elapsed += TimerCallback;
                changeManagementTimer.Enabled = true;
                changeManagementTimer.Start();

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Unknown, "End::ChangeManagementSchedule:StartTimer()");
               
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.QualityOfService, "Error::ChangeManagementSchedule:StartTimer():" + ex.Message);
                throw;
            }
        }

        private void DisableTimer()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Unknown, "Begin::ChangeManagementSchedule:DisableTimer()");
                // Does nothing when no timer exists, so it can run before the first timer is made
                // or after the callback has already released it.
                if (changeManagementTimer != null)
                {
                    changeManagementTimer.Enabled = false;
                    changeManagementTimer.Close();
                    changeManagementTimer.Dispose();
                    changeManagementTimer = null;
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Unknown, "End::ChangeManagementSchedule:DisableTimer()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.QualityOfService, "Error::ChangeManagementSchedule:DisableTimer():" + ex.Message);
                throw;
            }
        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// Raised on a thread-pool thread at each interval. Unlike InitializeChangeManagementTimer,
        /// it publishes without checking the version status, so every tick inside the window sends
        /// a request.
        /// </summary>
        private void TimerCallback(object sender, ElapsedEventArgs e)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Unknown, "Begin::ChangeManagementSchedule:TimerCallback(object sender, ElapsedEventArgs e):Starting TimerCallback");
                
                if (RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim() == "Y" &&
                ConfigurationManager.ConfigurationManagerInstance.IsChangeWindowPeriodOn(0d))
                {                   
                    StringValuePayload payLoad = new StringValuePayload();
                    payLoad.StringPayloadEnum = StringValuePayloadEnum.ExecutionRepositoryUpdateStatus;
                    payLoad.StringValue = string.Empty;
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish(payLoad);

                }
                else
                {
                    // Once the window closes or registration is gone, the timer is torn down. Only
                    // a new NotifyToStartChangewindowtimer notification starts it again.
                    DisableTimer();
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Unknown, "End::ChangeManagementSchedule:TimerCallback(object sender, ElapsedEventArgs e):Starting TimerCallback");
               
            }
            catch (Exception ex)
            {
                // Errors are logged and handed to the general policy without rethrowing, so a
                // failed tick does not leave the Elapsed handler.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.QualityOfService, "Error::ChangeManagementSchedule:TimerCallback(object sender, ElapsedEventArgs e):Starting TimerCallback:" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.GeneralPolicy);
            }
        }
        #endregion
    }
}
