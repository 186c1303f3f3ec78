/*
 * Tracks whether the product is registered and, while it is not, how much of its trial period is
 * left. The constructor reads the registry state and swaps the BgInfo wallpaper config to match.
 * If unregistered, it turns the stored remaining seconds back into seconds already used and arms a
 * repeating timer. It also subscribes to registration notifications. Each timer tick re-reads the
 * registry, adds the time since the install date, writes the new remaining time back and publishes
 * a balloon message. isRegistered, trialPeriod, timeRemaining, secondsLapsed and licenseTimer are
 * shared across the constructor, the timer callback and the notification handler.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Timers;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;

namespace IXVEVO.NordaVo.ManagementConsole.Client.LicenseManager
{
    /// <summary>
    /// To create license mgr instance
    /// </summary>
    public sealed class LicenseManager : IDisposable
    {
        #region Private Fields

        /* Constants - Hold key names in registry */

        private const string TIMEREMAINING = "TimeRemaining";
        /// <summary>
        /// Trial length in whole or fractional days, read as a decimal; the code multiplies it by
        /// 86400 to get seconds.
        /// </summary>
        private const string TRIALPERIODKEY = "TrialPeriod";
        /// <summary>
        /// The registration flag counts as set only when its trimmed value is exactly "Y".
        /// </summary>
        private const string REGISTERED = "Registered";

        /// <summary>
        /// To instantiate License Manager
        /// </summary>
        private static volatile LicenseManager instance;

        /// <summary>
        /// Timer to invoke registry checking
        /// </summary>
        private System.Timers.Timer licenseTimer;

        /// <summary>
        /// Start clock after the clock interval mentioned in app.config
        /// </summary>
        private int timerIntervalInMilliSeconds = 1000 * 60 * 60 * 24;

        /// <summary>
        /// Store registration status
        /// </summary>
        private bool isRegistered;

        /// <summary>
        /// Trial duration in days
        /// </summary>
        private decimal trialPeriod;

        /// <summary>
        /// remaining time in seconds
        /// </summary>
        private decimal timeRemaining;

        /// <summary>
        /// Decrements timeRemaining
        /// </summary>
        private decimal secondsLapsed;

        /// <summary>
        /// Folder that holds the .bgi configs and Wallpaper.bat; filled from app.config in the
        /// constructor and used to build every path in ChangeWallpaper.
        /// </summary>
        private string backgroundInfoPath = string.Empty;

        #endregion

        #region Construcor

        /// <summary>
        /// Private so that instances are only made through LicenseManagerInstance.
        /// </summary>
        private LicenseManager()
        {
            try
            {
                // Each step below runs inside one try block, so a failure anywhere stops
                // construction.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::LicenseManager::LicenseManager()");

                /* Retrive clock interval set by user */
                string clockInterval = System.Configuration.ConfigurationManager.AppSettings["LicenseManagerClockInterval"].ToUpper();
                //Retrieve BgInfo path from app.config
                backgroundInfoPath = System.Configuration.ConfigurationManager.AppSettings["BgInfoPath"].ToUpper();
                // An empty setting falls back to 86400000 ms, the same 24 hours as the field's
                // initial value.
                clockInterval = String.IsNullOrEmpty(clockInterval) ? "86400000" : clockInterval;

                /* Extract Milliseconds */
                timerIntervalInMilliSeconds = int.Parse(clockInterval);

                /* Retrieve last saved registry values */
                this.LoadLatestRegistryValues();
                //change wallpaper
                this.ChangeWallpaper();
                /*
                 * If unregistered, enable timer and set secondsLapsed,
                 * so as to decrement timeRemaining at timer interval.
                 */
                if (!this.IsRegistered)
                {
                    // secondsLapsed is the trial time already used, which timer ticks add to.
                    secondsLapsed = 0;

                    /* Convert DayToSeconds */
                    decimal dayToSeconds = trialPeriod * 24 * 60 * 60;
                    // A stored remaining time of zero is read as "nothing used yet", not as
                    // "expired".
                    if (timeRemaining != 0)
                    {
                        // Example: a 30-day trial is 2,592,000 seconds; if 864,000 remain,
                        // secondsLapsed becomes 1,728,000.
                        secondsLapsed = dayToSeconds - timeRemaining;
                    }
                    else
                    {
                        secondsLapsed = 0;
                    }
                    // The timer is armed only on the unregistered path; a registered start never
                    // creates it here.
                    this.EnableTimer();
                }

                // Unsubscribing first means the handler is registered once, even if this code path
                // runs again.
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(this.SetRegistrationStatus);

                /* Subscribe registration event notification */
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(this.SetRegistrationStatus,
                        Microsoft.Practices.Prism.Events.ThreadOption.BackgroundThread,
                                false,
                                        i => i.StringPayloadEnum == StringValuePayloadEnum.RegDelegateChanged);


                // Prism's BackgroundThread option runs SetRegistrationStatus on a thread-pool
                // thread, and the filter passes only RegDelegateChanged payloads. The false
                // argument makes the event hold a weak reference to the handler.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::LicenseManager::LicenseManager()");
            }
            catch (Exception ex)
            {
                // The exception is logged through the suppress policy but then rethrown, so the
                // instance getter fails and instance stays null.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.LogAndSuppress);
                // Rethrowing keeps the original stack trace for the caller of
                // LicenseManagerInstance.
                throw;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Singleton pattern to create only one instance of License Manager
        /// </summary>
        public static LicenseManager LicenseManagerInstance
        {
            get
            {
                // Double-checked locking: the unlocked read skips the lock once an instance
                // exists, and volatile makes the published reference visible to other threads.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // The second check stops two threads that both saw null from each building
                        // an instance.
                        if (instance == null)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "LicenseManager:LicenseManagerInstance:Creating License Manager Instance");
                            // If the constructor throws, instance is not assigned and the next
                            // access tries again.
                            instance = new LicenseManager();
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "LicenseManager:LicenseManagerInstance:Created License Manager Instance");
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Registration status
        /// </summary>
        public Boolean IsRegistered
        {
            get
            {
                // Reads the cached flag only; the registry is re-read by CheckRegistrationStatus.
                return this.isRegistered;
            }
            set
            {
                // The wallpaper is rewritten only on an actual change. Setting the same value
                // twice does not rerun Wallpaper.bat.
                if (this.isRegistered != value)
                {
                    this.isRegistered = value;
                    this.ChangeWallpaper();
                }
            }

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Resets the Instance of LicenseManager
        /// </summary>
        public void Reset()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::LicenseManager:Reset()");

                // Holding syncRoot stops the getter from handing out the old instance while it is
                // being torn down.
                lock (syncRoot)
                {
                    this.DisableTimer();
                    // The next LicenseManagerInstance access builds a fresh instance, which
                    // re-reads app.config and the registry.
                    instance = null;
                    GC.Collect();
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::LicenseManager:Reset()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::LicenseManager:Reset():" + ex.Message);
                throw;
            }
        }

        public void Dispose()
        {
            // Only the timer is released. The singleton reference and the notification
            // subscription are left as they are.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Freeing, releasing, or resetting all unmanaged resources.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // The null check covers a manager that never armed its timer or has already disabled
            // it.
            if (disposing && this.licenseTimer != null)
            {
                this.licenseTimer.Dispose();
            }
        }

        /// <summary>
        /// Receives registration event from UI
        /// Registration event is generated from Registration.xaml.cs
        /// When software is registered, controller subscriber gets 
        /// notified about event. LicenseManager.cs also subscribes same
        /// notification. Event message passed is retrieved in this
        /// function and evaluated for registration status.
        /// </summary>
        /// <param name="stringValuePayload">Publisher sets registration status message</param>
        private void SetRegistrationStatus(StringValuePayload stringValuePayload)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::LicenseManager:SetRegistrationStatus()");

                // A blank or whitespace-only message is what marks registration here. Any
                // non-blank text leaves the state untouched. A null StringValue throws, and the
                // catch below logs and suppresses it.
                if (stringValuePayload.StringValue.Trim() == string.Empty)
                {
                    // Setting the property rather than the field also swaps the wallpaper to the
                    // registered config.
                    this.IsRegistered = true;
                    // Stopping the timer ends further trial countdown ticks for this instance.
                    this.DisableTimer();
                    this.RunClientServices();
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::LicenseManager:SetRegistrationStatus()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::LicenseManager:SetRegistrationStatus():" + ex.Message);
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.LogAndSuppress);
            }
        }

        /// <summary>
        /// Load value from regsitry
        /// </summary>
        private void LoadLatestRegistryValues()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::LicenseManager:LoadLatestRegistryValues()");

                // Sets IsRegistered first, because the branch below depends on it.
                this.CheckRegistrationStatus();

                /* if registered, no trial period validation */
                if (this.IsRegistered)
                {
                    // The null check avoids the DisableTimer call when no timer was ever created.
                    if (licenseTimer != null)
                    {
                        this.DisableTimer();
                    }
                }

                /* retrieve trial period from registry */
                else
                {
                    /* Elapsed time field */
                    string elapsedTime = RegistryClass.RegClassInstance.GetRegistryFieldValue(TIMEREMAINING);

                    /* Trial period field */
                    string trialPeriodStr = RegistryClass.RegClassInstance.GetRegistryFieldValue(TRIALPERIODKEY);

                    /* Put null check */
                    this.trialPeriod = decimal.Parse(string.IsNullOrEmpty(trialPeriodStr) ? "0" : trialPeriodStr.Trim());
                    // Missing or empty registry values become 0. decimal.Parse uses the current
                    // culture and throws on malformed text, which is then logged and rethrown.
                    this.timeRemaining = decimal.Parse(string.IsNullOrEmpty(elapsedTime) ? "0" : elapsedTime.Trim());
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::LicenseManager:LoadLatestRegistryValues()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::LicenseManager:LoadLatestRegistryValues():" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Check registration status
        /// </summary>
        private void CheckRegistrationStatus()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::LicenseManager:CheckRegistrationStatus()");

                // A missing or differently spelled value yields false. Going through the setter
                // means a change here also triggers ChangeWallpaper.
                this.IsRegistered = RegistryClass.RegClassInstance.GetRegistryFieldValue(REGISTERED).Trim() == "Y" ? true : false;

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::LicenseManager:CheckRegistrationStatus()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::LicenseManager:CheckRegistrationStatus():" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Validates trial period.
        /// </summary>
        /// <param name="secondsLapsed">Denotes how much time has lapsed in seconds</param>
        private void ValidateTrialPeriod(decimal secondsLapsed)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::LicenseManager:ValidateTrialPeriod()");

                // Example: trialPeriod 15 gives 1,296,000 seconds; with 1,300,000 seconds lapsed,
                // timeRemaining is -4,000.
                decimal convertDayToSeconds = trialPeriod * 24 * 60 * 60;
                this.timeRemaining = convertDayToSeconds - secondsLapsed;

                /* Write Elapsed Time to registery */
                this.WriteElapsedTimeToRegistry(this.timeRemaining.ToString());
                /* Send baloon notification */
                this.SendBalloonNotification(timeRemaining.ToString());

                // Zero counts as expired here, while SendBalloonNotification shows the expired
                // text only for values below zero.
                if (timeRemaining <= 0)
                {
                    this.KillClientServices();
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::LicenseManager:ValidateTrialPeriod()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::LicenseManager:ValidateTrialPeriod():" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Sends balloon notification (REMAINING TIME) to controller, so that UI displays remaining trial period.
        /// </summary>
        /// <param name="timeRemaining"></param>
        private void SendBalloonNotification(string timeRemaining)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::LicenseManager:SendBalloonNotification()");

                /* Put null check */
                timeRemaining = timeRemaining.ToString().Trim() == string.Empty ? "0" : timeRemaining.ToString().Trim();
                string strMessage = string.Empty;
                // Parsed as double from the decimal's string form, so the current culture must
                // read back what decimal.ToString wrote.
                if (double.Parse(timeRemaining.ToString().Trim()) < 0)
                {
                    strMessage = "Unregistered server. Your trial period expired. Please register immediately.";
                }
                else
                {
                    double dbltemp1 = (double.Parse(timeRemaining)) / 60;
                    double dbltemp2 = dbltemp1 / 60;
                    double dbltemp3 = (dbltemp2) / 24;
                    // Seconds are divided by 86400 and rounded to the nearest integer, with halves
                    // going to even. For example, 259,200 gives 3 days, and 129,600 (1.5 days)
                    // gives 2.
                    int days = Convert.ToInt32(dbltemp3);
                    // At 1 day or less, including 0 and anything under 0.5 days, the "expire
                    // today" text is used.
                    if (days > 1)
                    {
                        strMessage = "Unregistered server. Your trial period will expire in " + days + " days. Please register immediately.";
                    }
                    else
                    {
                        strMessage = "Unregistered server. Your trial period will expire today. Please register immediately.";
                    }
                }

                BalloonNotificationPayload balloonNotification = new BalloonNotificationPayload();
                balloonNotification.NotificationType = BalloonPayloadNotificationType.LicenseManager;
                balloonNotification.Message = strMessage;
                // The payload goes to every subscriber of BalloonNotificationPayload through the
                // shared notification manager.
                balloonNotification.GeneralpanelVisibleTrueFalse = true;

                NotificationManager.NotificationManager.NotificationManagerInstance.Publish<BalloonNotificationPayload>(balloonNotification);



                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::LicenseManager:SendBalloonNotification()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::LicenseManager:SendBalloonNotification():" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Hook for stopping client services; currently does nothing
        /// </summary>
        private void KillClientServices()
        {
        }

        /// <summary>
        /// Hook for stopping a windows service; currently does nothing
        /// </summary>
        /// <param name="serviceName"></param>
        private void StopService(string serviceName)
        {
        }

        /// <summary>
        /// Hook for running client services; currently does nothing
        /// </summary>
        private void RunClientServices()
        {
        }

        /// <summary>
        /// Hook for running a windows service; currently does nothing
        /// </summary>
        /// <param name="serviceName"></param>
        private void RunService(string serviceName)
        {
        }

        /// <summary>
        /// Eveny receiver for Timer elapsed event.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Argument</param>
        private void OnTimedEvent(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread each interval, separately from notification handlers that may
            // run at the same time.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::LicenseManager:OnTimedEvent()");

                /* Retrieve registry values */
                this.LoadLatestRegistryValues();


                if (!isRegistered)
                {
                    // Local time, compared against a date-only install value, so the span counts
                    // from midnight of the install day.
                    DateTime currDateTime = DateTime.Now;

                    /* Read InstallDate from registry */
                    string installDate = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallDate");

                    /* Formatted elapsed install date M/d/yyyy format needed */
                    DateTime formattedInstallDate = DateTime.ParseExact(installDate, "M/d/yyyy"
                                                    , System.Globalization.CultureInfo.InvariantCulture
                                                    );

                    /* Subtract TimeSpan argument to TimeSpan to return TimeSpan */
                    TimeSpan timeSpan = currDateTime.Subtract(formattedInstallDate);

                    /* Add elapsed seconds since install date */
                    decimal convertDayToSeconds = this.secondsLapsed + (decimal)timeSpan.TotalSeconds ;

                    /* Validate trial period */
                    this.ValidateTrialPeriod(convertDayToSeconds);
                }
                else
                {
                    // Registered, so no more countdown ticks are needed.
                    this.DisableTimer();
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::LicenseManager:OnTimedEvent()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::LicenseManager:OnTimedEvent():" + ex.Message);
                // Suppressing here keeps the exception from escaping the timer thread.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.LogAndSuppress);
            }
        }

        /// <summary>
        /// Updates time remaining to registry
        /// </summary>
        private void WriteElapsedTimeToRegistry(string elapsedTimeInSeconds)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::LicenseManager:WriteElapsedTimeToRegistry()");

                // The value is stored under TimeRemaining, which LoadLatestRegistryValues later
                // reads back as timeRemaining.
                RegistryClass.RegClassInstance.EditFieldValue(TIMEREMAINING, elapsedTimeInSeconds.Trim());

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::LicenseManager:WriteElapsedTimeToRegistry()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::LicenseManager:WriteElapsedTimeToRegistry():" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Enable Timer
        /// </summary>
        private void EnableTimer()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::LicenseManager:EnableTimer()");

                if (RegistryClass.RegClassInstance.GetRegistryFieldValue(REGISTERED).Trim() == "Y")
                {
                    this.licenseTimer = new Timer();
                    // System.Timers.Timer repeats by default, so OnTimedEvent fires every
                    // timerIntervalInMilliSeconds until DisableTimer runs.
                    this.licenseTimer.Elapsed += new ElapsedEventHandler(this.OnTimedEvent);
                    this.licenseTimer.Interval = this.timerIntervalInMilliSeconds;
                    this.licenseTimer.Enabled = true;
                    GC.KeepAlive(this.licenseTimer);
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::LicenseManager:EnableTimer()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::LicenseManager:EnableTimer():" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Disable Timer
        /// </summary>
        private void DisableTimer()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::LicenseManager:DisableTimer()");

                /* Disable timer */
                if (licenseTimer != null)
                {
                    // Setting Enabled to false stops new ticks. A tick already queued on the
                    // thread pool can still run.
                    this.licenseTimer.Enabled = false;
                    this.licenseTimer.Close();
                    this.licenseTimer.Dispose();

                    // Clearing the field lets later calls and Dispose skip the timer through their
                    // null checks.
                    this.licenseTimer = null;
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::LicenseManager:DisableTimer()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::LicenseManager:DisableTimer():" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Change wallpaper depending on whether it is registered product or not
        /// </summary>
        private void ChangeWallpaper()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "Begin::LicenseManager:ChangeWallpaper()");

                bool isInstallTypeSWOnly = false;

                //Read the Install Type from Registry - don't change wallpaper if install type is Software only, 1 means SW only.
                isInstallTypeSWOnly = RegistryClass.RegClassInstance.GetRegistryFieldValue("InstallTypeSWOnly").ToUpper().Trim() == "1" ? true : false;

                if (!isInstallTypeSWOnly)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace
                        , "Info::LicenseManager:ChangeWallpaper():Info:Install type NOT software only. Changing wallpaper.(BgInfo)");

                    string regBGInfoFile = "Config-reg.bgi";
                    string unRegBGInfoFile = "Config-unreg.bgi";
                    string BGInfologFile = "Config.bgi";

                    // The cached isRegistered field decides which config is copied, so callers set
                    // it before calling this method.
                    if (isRegistered)
                    {
                        // before copying the file, remove the old file
                        if (File.Exists(backgroundInfoPath + "\\" + BGInfologFile))
                        {
                            File.Delete(backgroundInfoPath + "\\" + BGInfologFile);
                        }
                        // File.Copy without overwrite throws if the target exists, which is why
                        // Config.bgi is deleted first. A missing source config throws and is
                        // suppressed below.
                        File.Copy(backgroundInfoPath + "\\" + regBGInfoFile, backgroundInfoPath + "\\" + BGInfologFile);
                    }
                    else
                    {
                        // before copying the file, remove the old file
                        if (File.Exists(backgroundInfoPath + "\\" + BGInfologFile))
                        {
                            File.Delete(backgroundInfoPath + "\\" + BGInfologFile);
                        }
                        File.Copy(backgroundInfoPath + "\\" + unRegBGInfoFile, backgroundInfoPath + "\\" + BGInfologFile);
                    }

                    // UseShellExecute must be false for the stream redirects to be allowed.
                    ProcessStartInfo procInfo = new ProcessStartInfo(backgroundInfoPath + "\\Wallpaper.bat");
                    procInfo.UseShellExecute = false;
                    procInfo.RedirectStandardInput = true;
                    procInfo.RedirectStandardError = true;
                    procInfo.RedirectStandardOutput = true;
                    procInfo.CreateNoWindow = true;
                    using (Process process = Process.Start(procInfo))
                    {
                        // ReadToEnd blocks until the batch file closes its output, so this call
                        // waits for Wallpaper.bat to finish writing.
                        string output = process.StandardOutput.ReadToEnd();

                        process.Dispose();
                    }
                }
                else
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace
                        , "Info::LicenseManager:ChangeWallpaper():Info:Install type software only. skipping change wallpaper.(BgInfo)");
                }

            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Trace, "End::LicenseManager:ChangeWallpaper()");

            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::LicenseManager:ChangeWallpaper():" + ex.Message);
                // Failures are logged and suppressed, so a wallpaper problem does not stop
                // construction or a change to IsRegistered.
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.LogAndSuppress);
            }
        }

        #endregion

        #region Private Fields
        /// <summary>
        /// Static and initialized before any static member is used, so the singleton getter and
        /// Reset share one lock object.
        /// </summary>
        private static object syncRoot = new object();
        #endregion
    }
}
