/*
 * Runs a ScheduleTimer that fires daily at each time listed in the comma-separated
 * "DailyScheduleTime" app setting. On each firing it publishes an ExecutionRepositoryUpdateStatus
 * notification, unless the server's day schedule for today names that same time. The constructor
 * wires InitializeEverydayScheduler and KillEverydayScheduler to the start and stop notifications.
 * It also starts the timer at once when ServerConfig exists, the registry "Registered" field is
 * "Y" and auto update is required. Initializing stops the old timer, builds a new one with the
 * Elapsed handler attached and loads one daily event per listed time through TaskSchedulerTimer.
 * Each firing checks registration and auto update again, and stops the timer and clears its jobs
 * when either fails.
 */
using System;
using Microsoft.Practices.Prism.Events;
using Schedule;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager;
using IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Scheduler
{
      public sealed class EverydayScheduler
    {
        private static volatile EverydayScheduler instance;
        private static object syncRootEverydaySchedulerInstance = new object();
        /// <summary>
        /// The current schedule timer, null until the first InitializeEverydayScheduler that passes
        /// its checks. KillEverydayScheduler only stops it and clears its jobs. The instance is
        /// kept, so a later initialize can detach the handler from it.
        /// </summary>
        private ScheduleTimer everydayschedulerTimer;

        #region Constructor
        public EverydayScheduler()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::EverydayScheduler::EverydayScheduler()");
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(InitializeEverydayScheduler);
                // The two subscriptions are independent and filtered by payload enum: a start
                // notification rebuilds the timer, while a stop notification only halts the
                // current one.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(
                            InitializeEverydayScheduler,
                            ThreadOption.BackgroundThread,
                            false,
                            i => i.StringPayloadEnum == StringValuePayloadEnum.NotifyToStartEverydayScheduler);

                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(KillEverydayScheduler);
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(
                            KillEverydayScheduler,
                            ThreadOption.BackgroundThread,
                            false,
                            i => i.StringPayloadEnum == StringValuePayloadEnum.NotifyToStopEverydayScheduler);
                // InitializeEverydayScheduler checks these three conditions again itself.
                // ServerConfig is tested for null first, so the IsAutoUpdateRequired read cannot
                // fail on null.
                if((ConfigurationManager.ConfigurationManagerInstance.ServerConfig != null) 
                    && (RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim() == "Y") && (ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsAutoUpdateRequired))
                {
                    InitializeEverydayScheduler(null);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::EverydayScheduler::EverydayScheduler()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.QualityOfService, "Error::EverydayScheduler::EverydayScheduler():EverydayScheduler Constructor:" + ex.Message);
                // Errors from the direct call above are logged and passed to the general policy,
                // not rethrown, so construction completes.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.GeneralPolicy);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Precondition: everydayschedulerTimer must be non-null, because AddEvent below is called
        /// on it without a check. InitializeEverydayScheduler assigns a new timer just before
        /// calling here. The stop and ClearJobs at the top empty any jobs the timer already holds
        /// before new events are added.
        /// </summary>
        void TaskSchedulerTimer()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::EverydayScheduler:TaskSchedulerTimer()");
                if (everydayschedulerTimer != null)
                {
                    everydayschedulerTimer.Stop();
                    everydayschedulerTimer.ClearJobs();
                }
                // A missing "DailyScheduleTime" key returns null and ToUpper throws, which is
                // logged and rethrown. An empty value adds no events and leaves the timer
                // unstarted.
                string dailyScheduleTime = System.Configuration.ConfigurationManager.AppSettings["DailyScheduleTime"].ToUpper();
                if (!string.IsNullOrEmpty(dailyScheduleTime))
                {
                    // For example, "10:00 AM,6:30 PM" yields two entries and so two daily events.
                    // Entries are not trimmed here, so a space after a comma stays in the string
                    // passed to ScheduledTime.
                    string[] dailyScheduleTimeArray = dailyScheduleTime.Split(',');
                    foreach (var t in dailyScheduleTimeArray)
                    {
                        // Create the new schedule day event Daily
                        everydayschedulerTimer.AddEvent(new ScheduledTime("Daily", t));
                    }
                    everydayschedulerTimer.Start();
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::EverydayScheduler:TaskSchedulerTimer()");
                
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.QualityOfService, "Error::EverydayScheduler:TaskSchedulerTimer():" + ex.Message);
                // Rethrown to InitializeEverydayScheduler, whose catch logs and rethrows it again.
                throw;
            }
        }
        #endregion

        #region Notification Call Back Methods
        /// <summary>
        /// When the three conditions fail, nothing changes and nothing is logged, so a running
        /// timer stays as it is.
        /// </summary>
        private void InitializeEverydayScheduler(StringValuePayload everydayschedulerPayload)
        {
            try
            {
                //When the user is registered and server has asked the client to download data
                if ((ConfigurationManager.ConfigurationManagerInstance.ServerConfig != null)
                    && (RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim() == "Y") && (ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsAutoUpdateRequired))
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::EverydayScheduler:InitializeEverydayScheduler(StringValuePayload everydayschedulerPayload)");
                    // Order matters: the handler is detached, and KillEverydayScheduler stops and
                    // clears the old timer, while the field still holds it. Only then is the new
                    // ScheduleTimer assigned, so the old instance no longer calls
                    // EverydayschedulerTimer_Elapsed.
                    if (everydayschedulerTimer != null)
                        everydayschedulerTimer.Elapsed -= EverydayschedulerTimer_Elapsed;
                    KillEverydayScheduler(null);
                    everydayschedulerTimer = new ScheduleTimer();
                    everydayschedulerTimer.Elapsed += EverydayschedulerTimer_Elapsed;
                    TaskSchedulerTimer();
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::EverydayScheduler:InitializeEverydayScheduler(StringValuePayload everydayschedulerPayload)");

                }
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.QualityOfService, "Error::EverydayScheduler:InitializeEverydayScheduler(StringValuePayload everydayschedulerPayload):" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Halts the current timer and empties its jobs but keeps the instance. The payload is not
        /// read, so internal callers pass null. Does nothing when no timer has been built yet.
        /// </summary>
        private void KillEverydayScheduler(StringValuePayload killeverydayschedulerPayload)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::EverydayScheduler:KillEverydayScheduler(StringValuePayload killeverydayschedulerPayload)");
                if (everydayschedulerTimer != null)
                {
                    everydayschedulerTimer.Stop();
                    everydayschedulerTimer.ClearJobs();

                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::EverydayScheduler:KillEverydayScheduler(StringValuePayload killeverydayschedulerPayload)");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.QualityOfService, "Error::EverydayScheduler:KillEverydayScheduler(StringValuePayload killeverydayschedulerPayload):" + ex.Message);
                throw;
            }
        }
        #endregion
        #region EventHandlers
        /// <summary>
        /// Called by the schedule timer for each daily event. Registration and IsAutoUpdateRequired
        /// are checked on every firing, not only at initialization.
        /// </summary>
        private void EverydayschedulerTimer_Elapsed(object ob, ScheduledEventArgs arg)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::EverydayScheduler:SchedulerTimer_Elapsed(object ob, ScheduledEventArgs arg)");
                if (RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim() == "Y" && ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsAutoUpdateRequired)
                {
                    // The publish is skipped when IsDayScheduleandTimeOn returns true. For
                    // example, with DailyScheduleTime "10:00 AM,6:30 PM" and today's day schedule
                    // "18:30" with the change window off, the 10:00 firing publishes and the 18:30
                    // firing does not.
                    if (!IsDayScheduleandTimeOn())
                    {                       
                        StringValuePayload updateRepoPayLoad = new StringValuePayload();
                        updateRepoPayLoad.StringPayloadEnum = StringValuePayloadEnum.ExecutionRepositoryUpdateStatus;
                        updateRepoPayLoad.StringValue = string.Empty;
                        NotificationManager.NotificationManager.NotificationManagerInstance.Publish(updateRepoPayLoad);
                    }

                }
                else
                {
                    // Once registration or auto update is lost, the jobs are cleared. Only a start
                    // notification, which rebuilds the timer, brings the daily events back.
                    KillEverydayScheduler(null);
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::EverydayScheduler:SchedulerTimer_Elapsed(object ob, ScheduledEventArgs arg)");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.QualityOfService, "Error::EverydayScheduler:SchedulerTimer_Elapsed(object ob, ScheduledEventArgs arg):Starting SchedulerTimer_Elapsed:" + ex.Message);
                // Errors, including those rethrown by IsDayScheduleandTimeOn, are logged and
                // handled here without rethrowing, so that firing publishes nothing.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.GeneralPolicy);
            }
        }

        /// <summary>
        /// Returns true only when the server change window is off and today's day schedule time
        /// equals the "DailyScheduleTime" entry that is due now by hour and minute. DayId is
        /// compared with DayOfWeek as an int, where Sunday is 0 and Saturday is 6.
        /// </summary>
        public bool IsDayScheduleandTimeOn()
        {
            bool isdaytimeon = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::ConfigurationManager:IsDayScheduleandTimeOn()");
                // Local time. Hour and Minute are read from DateTime.Now again further down.
                int dateofWeektoday = (int)DateTime.Now.DayOfWeek;
                // When the change window is on or no day schedules exist, the result is false
                // without the app setting being read.
                if (!ConfigurationManager.ConfigurationManagerInstance.ServerConfig.IsChangewindowOn && ConfigurationManager.ConfigurationManagerInstance.ServerConfig.Scheduler.DaySchedules.Count > 0)
                {
                    var dayschedulelist = ConfigurationManager.ConfigurationManagerInstance.ServerConfig.Scheduler.DaySchedules;
                    if (dayschedulelist != null)
                    {
                        foreach (var day in dayschedulelist)
                        {

                            if (day.DayId == dateofWeektoday && !string.IsNullOrEmpty(day.Time))
                            {
                                // The day time is split on ':' into hour and minute, so "18:30"
                                // gives 18 and 30. Fewer than two parts leave both at 0, and a
                                // non-numeric part makes Convert.ToInt16 throw FormatException.
                                string[] timetorunarray = day.Time.Split(':');
                                int hourtorun = 0;
                                int minutetorun = 0;
                                if (timetorunarray != null && timetorunarray.Length >= 2)
                                {
                                    hourtorun = Convert.ToInt16(timetorunarray[0]);
                                    minutetorun = Convert.ToInt16(timetorunarray[1]);
                                }

                                // The app setting is read again for each matching day. Every entry
                                // is converted to 24-hour form before being compared with both the
                                // day time and the current clock.
                                string dailyScheduleTime = System.Configuration.ConfigurationManager.AppSettings["DailyScheduleTime"].ToUpper();
                                if (!string.IsNullOrEmpty(dailyScheduleTime))
                                {
                                    string[] dailyScheduleTimeArray = dailyScheduleTime.Split(',');
                                    foreach (var t in dailyScheduleTimeArray)
                                    {
                                        // Because the conversion strips spaces, an entry such as "
                                        // 6:30 PM" left untrimmed by the split still compares as
                                        // 18:30.
                                        string timetoCompare = ConvertToTwentyFourHoursTimeFormat(t);
                                        string[] dailyScheduleTimeArraynew = timetoCompare.Split(':');
                                        int hourtoCompare = 0;
                                        int minutetoCompare = 0;
                                        if (dailyScheduleTimeArraynew != null && dailyScheduleTimeArraynew.Length >= 2)
                                        {
                                            hourtoCompare = Convert.ToInt16(dailyScheduleTimeArraynew[0]);
                                            minutetoCompare = Convert.ToInt16(dailyScheduleTimeArraynew[1]);
                                        }
                                        // Only the entry due now, the one that fired, is compared.
                                        if (hourtoCompare == hourtorun && minutetoCompare == minutetorun && hourtoCompare == DateTime.Now.Hour && minutetoCompare == DateTime.Now.Minute)
                                        {
                                            isdaytimeon = true;
                                            break;
                                        }
                                    }
                                    if (isdaytimeon)
                                    {
                                        // Stops scanning further day schedules once one matched.
                                        // Otherwise another entry with the same DayId is still
                                        // tried.
                                        break;
                                    }
                                }
                            }
                        }
                    }

                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::ConfigurationManager:IsDayScheduleandTimeOn()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.QualityOfService, "Error::ConfigurationManager::IsDayScheduleandTimeOn():" + ex.Message);
                // Errors are logged and rethrown. When called from EverydayschedulerTimer_Elapsed,
                // that method's catch handles them.
                throw ex;
            }
            return isdaytimeon;
        }

        /// <summary>
        /// Converts an entry to "HH:mm". "6:30 PM" becomes "6:30PM", with meridian "PM", hours "6"
        /// and minutes "30", then 6 + 12 gives "18:30". "12:05 AM" turns hour 12 into "00" and
        /// gives "00:05", and "12:15 PM" keeps 12. An entry without AM/PM, such as "14:00", passes
        /// through unchanged. Blank or whitespace input returns the "00:00" default.
        /// </summary>
        private string ConvertToTwentyFourHoursTimeFormat(string timeToConvert)
        {
            string twentyfourhoursformat = "00:00";

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "Begin::ConfigurationManager:ConvertToTwentyFourHoursTimeFormat()");
                if (!String.IsNullOrEmpty(timeToConvert.Trim()))
                {
                    timeToConvert = timeToConvert.ToUpper().Replace(" ", String.Empty);
                    var meridian = String.Empty;
                    var hours = String.Empty;
                    var minutes = String.Empty;
                    // The last two characters are taken as the meridian. Input shorter than two
                    // characters, or without ':', makes Substring throw, and the error is logged
                    // and rethrown.
                    meridian = timeToConvert.Substring(timeToConvert.Length - 2, 2);
                    hours = timeToConvert.Substring(0, timeToConvert.IndexOf(':'));
                    // Minutes run from after the colon to where AM or PM would begin, measured on
                    // the string with those letters removed: "6:30PM" becomes "6:30", and length 4
                    // minus colon index 1 minus 1 gives 2 characters, "30".
                    minutes = timeToConvert.Substring(timeToConvert.IndexOf(':') + 1, (timeToConvert.Replace("AM", String.Empty).Replace("PM", String.Empty)).Length - timeToConvert.IndexOf(':') - 1);

                    if (meridian == "PM" && int.Parse(hours) < 12)
                        hours = (12 + int.Parse(hours)).ToString();
                    if (meridian != "PM" && int.Parse(hours) == 12)
                        hours = "00";

                    // One-digit parts are padded, so hour "9" becomes "09" and minute "5" becomes
                    // "05".
                    hours = hours.Length < 2 ? "0" + hours : hours;
                    minutes = minutes.Length < 2 ? "0" + minutes : minutes;

                    twentyfourhoursformat = hours + ":" + minutes;
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.General, "End::ConfigurationManager:ConvertToTwentyFourHoursTimeFormat()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.QualityOfService, "Error::ConfigurationManager:ConvertToTwentyFourHoursTimeFormat():" + ex.Message);
                throw;
            }
            return twentyfourhoursformat;
        }
        #endregion
    }
}
