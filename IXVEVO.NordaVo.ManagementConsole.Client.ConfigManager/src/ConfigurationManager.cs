/*
 * A single shared instance reads registration data from the registry and a folder path and minute
 * limit from the application settings. It then loads ServerConfig.xml from that folder into a
 * ServerConfig object and subscribes to StringValuePayload notifications. Each matching
 * notification re-reads the file, compares it, or the XML text the notification carries, against
 * the values in memory, and copies over any differences. When anything differs it saves that
 * document back to the file and publishes heartbeat or scheduler change notifications. Callers use
 * IsScheduledDayAndTime and IsChangeWindowPeriodOn to test the current time against the loaded day
 * slots or change-window range.
 */
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager
{
    /// <summary>
    /// Singleton Class - Configuration Manager
    /// </summary>
    public class ConfigurationManager
    {
        #region Singleton object
        /// <summary>
        /// Lock object that lets only one thread at a time run the null check and construction in
        /// ConfigurationManagerInstance.
        /// </summary>
        private static object syncRoot = new Object();
        /// <summary>
        /// Marked volatile so that a thread reading the reference outside the lock sees the write
        /// made by the constructing thread.
        /// </summary>
        private static volatile ConfigurationManager instance;
        #endregion

        /// <summary>
        /// Server configuration object
        /// </summary>
        public ServerConfig ServerConfig { get; set; }

        /// <summary>
        /// NordaVo version detail object
        /// </summary>
        public NordaVoVersionDetail NordaVoVersionDetail { get; set; }

        /// <summary>
        /// Registration key needs to be stored in memory
        /// </summary>
        public string RegistrationKey { get; set; }

        /// <summary>
        /// Folder that holds ServerConfig.xml, built in Initialize from the ConfigFilePath setting.
        /// If the setting is empty it stays empty, Directory.Exists returns false for it, and
        /// loading and saving only log an error.
        /// </summary>
        string destinationPath = string.Empty;
        /// <summary>
        /// Number of minutes after a day slot's start that still counts as a match in
        /// IsScheduledDayAndTime. It defaults to 5 and is replaced by the ScheduleCompareTimeLimit
        /// setting when that setting is not empty.
        /// </summary>
        int scheduleTimeLimit = 5;

        /// <summary>
        /// Private constructor
        /// </summary>
        private ConfigurationManager()
        {
            // Failures in Initialize are logged. One that leaves the server config unread (the
            // version detail is made only after it is read) is passed on, so that no instance
            // without it is handed out and the next use tries again; a failure in reading the
            // version status keeps the instance.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin ConfigurationManager");
                Initialize();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End ConfigurationManager");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::ConfigurationManager:ConfigurationManager(): While initializing the config manager");
                NordaVoExceptionAndLogger.HandleException(ex, NordaVoExceptionPolicy.LogAndContinuePolicy);
                if (this.NordaVoVersionDetail == null)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// ConfigurationManager Instance
        /// </summary>
        public static ConfigurationManager ConfigurationManagerInstance
        {
            get
            {
                // The first check skips the lock once the instance exists. The second check,
                // inside the lock, stops a thread that waited on the lock from building a second
                // instance after another thread has already built one.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Creating Configuration Manager Instance");
                            // The constructor runs inside the lock, so Initialize, with its
                            // registry reads, settings reads, subscription and file load, never
                            // runs on two threads at once. If it throws, instance stays null.
                            instance = new ConfigurationManager();
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Created Configuration Manager Instance");
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// IsScheduledDay is used for comparing day and time schedule with the configured value in the XML.
        /// </summary>
        public bool IsScheduledDayAndTime()
        {
            // With the change window off, the method looks for a day slot whose DayId equals
            // today's weekday and whose time falls in the same hour, no more than
            // scheduleTimeLimit minutes earlier. For example, with slot "14:30" and a limit of 5,
            // it returns true from 14:30 to 14:35 and false at 14:36, where diff is 6. A slot at
            // "14:58" checked at 15:01 is false, because the hours differ and no wrap into the
            // next hour is made.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ConfigurationManager:IsScheduledDay()");
                // DayOfWeek casts to 0 for Sunday through 6 for Saturday, so DayId values in the
                // XML must use the same numbering to match.
                Int32 weekDayNumber = (int)DateTime.Now.DayOfWeek;
                bool isScheduledDaytime = false;

                //if Change Window is off, then check with scheduled day and time
                if (!(ServerConfig.IsChangewindowOn))
                {
                    // An empty list of day slots leaves the result false.
                    if (ServerConfig.Scheduler.DaySchedules.Count > 0)
                    {
                        // The list is read through the singleton property, which is the same
                        // object as this when the caller obtained the instance from
                        // ConfigurationManagerInstance.
                        var schedules = ConfigurationManagerInstance.ServerConfig.Scheduler.DaySchedules;
                        if (schedules != null)
                        {
                            foreach (var schedule in schedules)
                            {
                                // Every slot for today is tried in turn. The first one inside the
                                // time limit sets the result and ends the loop.
                                if (schedule.DayId == weekDayNumber)
                                {
                                    if (!string.IsNullOrEmpty(schedule.Time))
                                    {
                                        // A time such as "09:05" splits into "09" and "05". A
                                        // value without a colon, such as "9", leaves hour and
                                        // minute at 0, which then matches from 00:00. A third
                                        // part, such as seconds, is ignored. Non-numeric parts
                                        // make Convert.ToInt16 throw, and the catch below logs the
                                        // error and passes it on.
                                        var scheduleTimes = schedule.Time.Split(':');
                                        Int16 scheduleHour = 0;
                                        Int16 scheduleMinute = 0;
                                        if (scheduleTimes != null && scheduleTimes.Length >= 2)
                                        {
                                            scheduleHour = Convert.ToInt16(scheduleTimes[0]);
                                            scheduleMinute = Convert.ToInt16(scheduleTimes[1]);
                                        }

                                        if (DateTime.Now.Hour == scheduleHour)
                                        {
                                            // diff is negative before the slot's minute and larger
                                            // than the limit after the window, and both cases stay
                                            // false.
                                            int diff = DateTime.Now.Minute - scheduleMinute;
                                            if (diff <= scheduleTimeLimit && diff >= 0)
                                            {
                                                isScheduledDaytime = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With the change window on, the day slots are not used at all. The answer
                    // comes from the start and end dates, with no install time added.
                    isScheduledDaytime = IsChangeWindowPeriodOn();
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ConfigurationManager:IsScheduledDay()");
                return isScheduledDaytime;
            }
            catch (Exception ex)
            {
                // Errors are logged with their message and passed to the caller.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::ConfigurationManager:IsScheduledDay():" + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Checks whether the current time, plus the given install time, lies within the configured change-window period.
        /// </summary>
        public bool IsChangeWindowPeriodOn(double installtime = 0)
        {
            // The method returns false when the change window is off or either bound is missing.
            // Otherwise it builds the start and end DateTime values and returns true when now is
            // at or after the start and now plus installtime minutes is at or before the end. For
            // example, with a window from 10:00 to 12:00 and the time now 11:30, installtime 20
            // gives 11:50 and true, while installtime 45 gives 12:15 and false.
            bool isScheduledDaytime = false;

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ConfigurationManager::IsChangeWindowPeriodOn()");

                //if Change Window is on, then check with scheduled day and time
                if (ServerConfig.IsChangewindowOn)
                {
                    // These null checks test the start and end objects themselves, not their
                    // fields.
                    if (ServerConfig.Scheduler.StartScheduleDateTime != null
                        && ServerConfig.Scheduler.EndScheduleDateTime != null)
                    {
                        #region Mapping Start-Time
                        var stDate = ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleDate;
                        var stMonth = ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleMonth;
                        var stYear = ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleYear;
                        // Hour and minute stay 0 when the time text is empty or has no colon, so
                        // the bound falls at midnight of its date.
                        Int32 stHour = 0;
                        Int32 stMinute = 0;
                        var stDateTime = ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleTime;
                        if (!string.IsNullOrEmpty(stDateTime))
                        {
                            var timesValues = stDateTime.Split(':');
                            if (timesValues != null && timesValues.Length >= 2)
                            {
                                stHour = Convert.ToInt32(timesValues[0]);
                                stMinute = Convert.ToInt32(timesValues[1]);
                            }
                        }
                        #endregion
                        #region Mapping End-date
                        var edDate = ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleDate;
                        var edMonth = ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleMonth;
                        var edYear = ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleYear;
                        int edHour = 0;
                        int edMinute = 0;
                        var edDateTime = ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleTime;
                        if (!string.IsNullOrEmpty(edDateTime))
                        {
                            var timesValues = edDateTime.Split(':');
                            if (timesValues != null && timesValues.Length >= 2)
                            {
                                edHour = Convert.ToInt32(timesValues[0]);
                                edMinute = Convert.ToInt32(timesValues[1]);
                            }
                        }
                        #endregion

                        // The DateTime constructor throws ArgumentOutOfRangeException for parts
                        // that do not form a real date, such as month 0 or 31 April. The catch
                        // below logs that exception and passes it on.
                        var startScheduleDate = new DateTime(stYear, stMonth, stDate, stHour, stMinute, 00);
                        var endScheduleDate = new DateTime(edYear, edMonth, edDate, edHour, edMinute, 00);
                        var dateTimeNow = DateTime.Now;

                        // The start is compared against the unshifted current time. The install
                        // time is added only for the end check.
                        if (dateTimeNow >= startScheduleDate)
                        {
                            #region Comparing End-date and End-Time
                            // installtime is taken as minutes, and a negative value moves the
                            // compared time earlier.
                            dateTimeNow = dateTimeNow.AddMinutes(installtime);
                            if (dateTimeNow <= endScheduleDate)
                            {
                                isScheduledDaytime = true;
                            }
                            else
                            {
                                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "ConfigurationManager::IsChangeWindowPeriodOn()::Current time crossed the End-date time, so its not valid change-window period.");
                            }
                            #endregion
                        }
                        else
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "ConfigurationManager::IsChangeWindowPeriodOn()::Current time is lesser than Start-date time, so its not valid change-window period.");
                        }
                    }
                    else
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "ConfigurationManager::IsChangeWindowPeriodOn():: Change-window is on but either start-date or end-date is null.");
                    }
                }
                else
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "ConfigurationManager::IsChangeWindowPeriodOn():: Change-window is off.");
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ConfigurationManager::IsChangeWindowPeriodOn()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::ConfigurationManager::IsChangeWindowPeriodOn():" + ex.Message);
                throw ex;
            }
            return isScheduledDaytime;
        }

        /// <summary>
        /// Initialize the server config manager
        /// </summary>
        private void Initialize()
        {
            // The steps run in order: registration key, folder path and time limit, subscription,
            // then a fresh ServerConfig filled from the file. The version detail is created last,
            // so its presence shows that every earlier step finished.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ConfigurationManager:Initialize()");
                // The registered flag counts only when its trimmed value, in any letter case, is
                // "Y". Otherwise RegistrationKey keeps its previous value.
                if (RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim().ToUpper() == "Y")
                {
                    RegistrationKey = RegistryClass.RegClassInstance.GetRegistryFieldValue("RegistrationKey");
                }
                // The ConfigFilePath key must be present, because ToUpper is called on the value
                // directly. The value is appended to the base directory with no separator added,
                // so it must be written as a path relative to that directory.
                var path = System.Configuration.ConfigurationManager.AppSettings["ConfigFilePath"].ToUpper();
                if (!string.IsNullOrEmpty(path))
                {
                    destinationPath = AppDomain.CurrentDomain.BaseDirectory + path;
                }
                var ConfigTimeLimit = System.Configuration.ConfigurationManager.AppSettings["ScheduleCompareTimeLimit"].ToUpper();
                if (!string.IsNullOrEmpty(ConfigTimeLimit))
                {
                    // Convert.ToInt32 throws FormatException on a non-numeric setting, which ends
                    // Initialize through the catch below.
                    scheduleTimeLimit = Convert.ToInt32(ConfigTimeLimit);
                }
                //subscribe for ServerConfigPublish event
                Subscribe();
                //Load ServerConfig XML
                ServerConfig = new ServerConfig();
                // A null payload makes LoadServerConfigXML use only the file on disk.
                // destinationPath must be set before this call, which is why the settings are read
                // first.
                LoadServerConfigXML(null);
                this.NordaVoVersionDetail = new NordaVoVersionDetail();
                this.NordaVoVersionDetail.LoadVersionStatusXml();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ConfigurationManager:Initialize()");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::ConfigurationManager:Initialize(): While initializing the config manager :" + ex.Message);
                // A bare throw passes the exception on with its original stack trace.
                throw;
            }
        }
        /// <summary>
        /// Subscribe ServerXML change publish, which is called from SettingsWindow
        /// </summary>
        private void Subscribe()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ConfigurationManager:Subscribe()");
                // The handler is removed before it is added, so calling Subscribe again does not
                // register it a second time, provided the notification manager matches handlers by
                // delegate.
                NotificationManager.NotificationManager.NotificationManagerInstance.Unsubscribe<StringValuePayload>(LoadServerConfigXML);
                // The filter lets only TaskCheckerConfigurationXML messages through. Restart messages sent
                // on the same payload type are not picked up here.
                NotificationManager.NotificationManager.NotificationManagerInstance.Subscribe<StringValuePayload>(LoadServerConfigXML, filter: i => i.StringPayloadEnum == StringValuePayloadEnum.TaskCheckerConfigurationXML);

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ConfigurationManager:Subscribe()");
            }
            catch
            {
                // The catch has no variable, so only the fixed message is logged before the
                // exception is passed on.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::ConfigurationManager:Subscribe(): While Subscribing the config manager");
                throw;
            }
        }

        /// <summary>
        /// MapConfigXMLObject
        /// </summary>
        /// <param name="xdoc"></param>
        private void MapConfigXMLObject(XDocument xdoc)
        {
            // Each setting is read from the first element of that name found anywhere in the
            // document. A setting whose element is absent keeps its current value. Flag settings
            // use only the first character of the element's text.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ConfigurationManager:MapConfigXMLObject(XDocument xdoc)");

                // The query is deferred, so Count() and First() each run it again. An element with
                // empty text makes Value.First() throw InvalidOperationException, so each flag
                // element present must have some text.
                var registered = from unRegistered in xdoc.Descendants("UnRegistered")
                                 select unRegistered.Value.First();
                if (registered.Count() > 0)
                {
                    char un = registered.First();
                    string unRegistered = !(String.IsNullOrEmpty(un.ToString())) ? registered.First().ToString() : "N";
                    // Any first character other than an upper-case 'N' marks the client as
                    // unregistered. "No" gives false, while "Yes" or a lower-case "n" gives true.
                    this.ServerConfig.IsUnRegistered = unRegistered.Trim() == "N" ? false : true;
                }

                var Updaterequired = from updateRequired in xdoc.Descendants("IsAutoUpdateRequired")
                                     select updateRequired.Value.First();
                if (Updaterequired.Count() > 0)
                {
                    char ar = Updaterequired.First();
                    string updateRequired = !(String.IsNullOrEmpty(ar.ToString())) ? Updaterequired.First().ToString() : "N";
                    // Here only an upper-case 'Y' gives true, so "yes" or "N" both give false. The
                    // same rule applies to the change-window and duplex flags below.
                    this.ServerConfig.IsAutoUpdateRequired = updateRequired.Trim() == "Y" ? true : false;
                }

                var heartbeatschedule = (from hb in xdoc.Descendants("Heartbeat")
                                         select hb.Attribute("Period").Value).ToList();
                if (heartbeatschedule.Count() > 0)
                {
                    int heartbeatSchedule = 0;
                    // A Period that does not parse leaves heartbeatSchedule at 0, and that 0 is
                    // stored.
                    int.TryParse(heartbeatschedule.First().ToString(), out heartbeatSchedule);
                    this.ServerConfig.Scheduler.SchedulerHeartbeat.HeartbeatSchedule = heartbeatSchedule;
                }

                var maxDownloadCount = from downloadCount in xdoc.Descendants("MaximumDownloadCount")
                                       select downloadCount.Value;
                if (maxDownloadCount.Count() > 0)
                {
                    int downloadCount = 0;
                    string maxDwnCnt = maxDownloadCount.First();
                    // A count that does not parse is stored as 0, as with the heartbeat period.
                    int.TryParse(maxDwnCnt.ToString(), out downloadCount);
                    this.ServerConfig.FileVersionChecker.MaximumDownloadCount = downloadCount;
                }
                var changeWindowOn = (from enableduplex in xdoc.Descendants("IsChangeWindowOn")
                                      select enableduplex.Value.First());
                if (changeWindowOn.Count() > 0)
                {
                    char cwindow = changeWindowOn.First();
                    string IsChangewindowOn = !(String.IsNullOrEmpty(cwindow.ToString())) ? changeWindowOn.First().ToString() : "N";
                    this.ServerConfig.IsChangewindowOn = IsChangewindowOn.Trim() == "Y" ? true : false;
                }
                // FirstOrDefault returns null when there is no StartSchedule element, and then the
                // stored start is left as it is. An element that is present must carry all four
                // attributes.
                var startScheduleDateTime = (from startdatetime in xdoc.Descendants("StartSchedule")
                                             select new
                                             {
                                                 Date = startdatetime.Attribute("Date").Value,
                                                 Month = startdatetime.Attribute("Month").Value,
                                                 Year = startdatetime.Attribute("Year").Value,
                                                 Time = startdatetime.Attribute("Time").Value
                                             }).FirstOrDefault();
                if (!(startScheduleDateTime == null))
                {
                    // int.Parse throws FormatException on non-numeric date parts, unlike the
                    // TryParse used for the heartbeat and download count.
                    this.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleDate = int.Parse(startScheduleDateTime.Date);
                    this.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleMonth = int.Parse(startScheduleDateTime.Month);
                    this.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleYear = int.Parse(startScheduleDateTime.Year);
                    // The time stays text and is split into hour and minute only inside
                    // IsChangeWindowPeriodOn.
                    this.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleTime = startScheduleDateTime.Time;
                }
                var endScheduleDateTime = (from enddatetime in xdoc.Descendants("EndSchedule")
                                           select new
                                           {
                                               Date = enddatetime.Attribute("Date").Value,
                                               Month = enddatetime.Attribute("Month").Value,
                                               Year = enddatetime.Attribute("Year").Value,
                                               Time = enddatetime.Attribute("Time").Value
                                           }).FirstOrDefault();
                if (!(endScheduleDateTime == null))
                {
                    this.ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleDate = int.Parse(endScheduleDateTime.Date);
                    this.ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleMonth = int.Parse(endScheduleDateTime.Month);
                    this.ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleYear = int.Parse(endScheduleDateTime.Year);
                    this.ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleTime = endScheduleDateTime.Time;
                }
                var internalDuplex = (from enableduplex in xdoc.Descendants("IsInternalDuplexEnabled")
                                      select enableduplex.Value.First());
                if (internalDuplex.Count() > 0)
                {
                    char intduplex = internalDuplex.First();
                    string IsInternalDuplexEnabled = !(String.IsNullOrEmpty(intduplex.ToString())) ? internalDuplex.First().ToString() : "N";
                    this.ServerConfig.IsInternalDuplexEnabled = IsInternalDuplexEnabled.Trim() == "Y" ? true : false;
                }
                var externalDuplex = (from enableduplex in xdoc.Descendants("IsExternalDuplexEnabled")
                                      select enableduplex.Value.First());
                if (externalDuplex.Count() > 0)
                {
                    char extduplex = externalDuplex.First();
                    string IsExternalDuplexEnabled = !(String.IsNullOrEmpty(extduplex.ToString())) ? externalDuplex.First().ToString() : "N";
                    this.ServerConfig.IsExternalDuplexEnabled = IsExternalDuplexEnabled.Trim() == "Y" ? true : false;
                }
                var daySchedules = (from days in xdoc.Descendants("Day")
                                    select new
                                    {
                                        Id = days.Attribute("Id").Value,
                                        DayName = days.Attribute("DayName").Value,
                                        Time = days.Attribute("Time").Value
                                    });

                // The list is cleared only when the document has at least one Day element, so a
                // document with none keeps the earlier slots.
                if (daySchedules.Count() > 0)
                {
                    this.ServerConfig.Scheduler.DaySchedules.Clear();
                    foreach (var attributes in daySchedules)
                    {
                        // Each Day element needs Id, DayName and Time attributes, and Id must
                        // parse as an integer.
                        this.ServerConfig.Scheduler.DaySchedules.Add(new ServerConfig.TaskScheduler.DaySchedule(int.Parse(attributes.Id), attributes.DayName, attributes.Time));
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ConfigurationManager:MapConfigXMLObject(XDocument xdoc)");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::ConfigurationManager:MapConfigXMLObject(XDocument xdoc):Exception occurred while Mapping XML object");
                throw;
            }
        }
        /// <summary>
        /// Load Server XML 
        /// </summary>
        /// <param name="stringValuePayload"></param>
        private void LoadServerConfigXML(StringValuePayload stringValuePayload)
        {
            // When the folder exists, the file is first mapped onto ServerConfig so that its
            // values become the in-memory baseline. The document to compare is then chosen: the
            // payload's text if it is not blank, otherwise the file again. Comparexml copies the
            // differences into ServerConfig, and CreateXML saves that document and sends
            // notifications. When Initialize passes null, the file is compared with itself. That
            // reports a change only if an expected element is missing, and the file is then saved
            // back unchanged.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ConfigurationManager:LoadXML(StringValuePayload stringValuePayload):Load XML");
                if (Directory.Exists(destinationPath))
                {
                    // The file name is joined with a backslash.
                    var targetFilePath = destinationPath + "\\ServerConfig.xml";

                    // XDocument.Load throws when the file is missing or is not well-formed XML.
                    // The catch below logs that and passes it on.
                    XDocument xDoc = XDocument.Load(targetFilePath);
                    if (xDoc != null)
                    {
                        // Because the file is mapped before the compare, the compare finds only
                        // the differences between the file and the chosen document, not
                        // differences from earlier in-memory values.
                        MapConfigXMLObject(xDoc);
                    }
                    else
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::ConfigurationManager:LoadServerConfigXML(StringValuePayload stringValuePayload):Xdoc is null!");
                    }
                    var newServerConfig = new ServerConfig();
                    XDocument ServerXmlDoc;
                    if (stringValuePayload != null)
                    {
                        // The payload's StringValue must not be null, since Trim is called on it.
                        // Blank or whitespace-only text falls back to the file on disk.
                        if (string.IsNullOrEmpty(stringValuePayload.StringValue.Trim()))
                        {
                            ServerXmlDoc = XDocument.Load(targetFilePath);
                        }
                        else
                        {
                            // XDocument.Parse throws XmlException on text that is not well-formed,
                            // and no values are changed when that happens.
                            ServerXmlDoc = XDocument.Parse(stringValuePayload.StringValue.Trim());
                        }
                    }
                    else
                    {
                        ServerXmlDoc = XDocument.Load(targetFilePath);
                    }
                    bool isHeartbeatTimeChanged = false;
                    bool isScheduleChanged = false;
                    bool isUnRegisteredFlagChanged = false;
                    if (ServerXmlDoc != null)
                    {
                        // The three flags are filled in by Comparexml, and CreateXML uses them to
                        // choose which notifications to publish.
                        if (Comparexml(ServerXmlDoc, out isHeartbeatTimeChanged, out isScheduleChanged, out isUnRegisteredFlagChanged))
                        {
                            // The document is saved and notifications are sent only when
                            // Comparexml reports a difference.
                            CreateXML(ServerXmlDoc, isHeartbeatTimeChanged, isScheduleChanged, isUnRegisteredFlagChanged);
                        }
                    }
                    else
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::ConfigurationManager:LoadServerConfigXML(StringValuePayload stringValuePayload):ServerXdoc not found!");
                    }

                }
                else
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::ConfigurationManager:LoadXML(StringValuePayload stringValuePayload):destinationPath not found!");
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ConfigurationManager:LoadXML(StringValuePayload stringValuePayload):Load XML");
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::ConfigurationManager:LoadXML(StringValuePayload stringValuePayload):Exception occurred while Loading XML:" + ex.Message);
                // Errors from loading, parsing, mapping or saving are logged with their message
                // and passed to the caller, which for a notification is the notification manager.
                throw;
            }
        }

        /// <summary>
        /// Compare XML
        /// </summary>
        /// <param name="xdoc"></param>
        /// <returns></returns>
        private bool Comparexml(XDocument xdoc, out bool isHeartbeatTimeChanged, out bool isScheduleChanged, out bool isUnRegisteredFlagChanged)
        {
            // For each setting, the value in the document is compared with the one in
            // ServerConfig. A differing value is copied into ServerConfig and marks the document
            // as changed. A missing element also marks it changed but alters nothing. The
            // heartbeat, schedule and unregistered outputs report those specific changes for
            // CreateXML.
            bool isXMLChanged = false;
            isUnRegisteredFlagChanged = false;
            isHeartbeatTimeChanged = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ConfigurationManager:Comparexml(ServerConfig serverConfig, XDocument xdoc, out bool isHeartbeatTimeChanged):Comparing two XMLs");
                var unregistered = from un in xdoc.Descendants("UnRegistered")
                                   select un.Value.First();
                if (unregistered.Count() > 0)
                {
                    char un = unregistered.First();
                    string unRegistered = !(String.IsNullOrEmpty(un.ToString())) ? unregistered.First().ToString() : "N";
                    // The same first-character rule as in MapConfigXMLObject applies: anything but
                    // 'N' counts as unregistered.
                    if (this.ServerConfig.IsUnRegistered != (unRegistered.Trim() == "N" ? false : true))
                    {
                        this.ServerConfig.IsUnRegistered = unRegistered.Trim() == "N" ? false : true;
                        isXMLChanged = true;
                        isUnRegisteredFlagChanged = true;
                    }
                }
                else
                {
                    // A missing UnRegistered element counts as a change. The same applies to each
                    // flag, the heartbeat and the download count below, so such a document is
                    // always saved.
                    isXMLChanged = true;
                }

                var updaterequired = from updateRequired in xdoc.Descendants("IsAutoUpdateRequired")
                                     select updateRequired.Value.First();
                if (updaterequired.Count() > 0)
                {
                    char ar = updaterequired.First();
                    string updateRequired = !(String.IsNullOrEmpty(ar.ToString())) ? updaterequired.First().ToString() : "N";
                    if (this.ServerConfig.IsAutoUpdateRequired != (updateRequired.Trim() == "Y" ? true : false))
                    {
                        this.ServerConfig.IsAutoUpdateRequired = updateRequired.Trim() == "Y" ? true : false;
                        isXMLChanged = true;
                    }
                }
                else
                {
                    isXMLChanged = true;
                }

                var changeWindowOn = from changewindowon in xdoc.Descendants("IsChangeWindowOn")
                                     select changewindowon.Value.First();
                if (changeWindowOn.Count() > 0)
                {
                    char cw = changeWindowOn.First();
                    string IsChangewindowOn = !(String.IsNullOrEmpty(cw.ToString())) ? changeWindowOn.First().ToString() : "N";
                    if (this.ServerConfig.IsChangewindowOn != (IsChangewindowOn.Trim() == "Y" ? true : false))
                    {
                        this.ServerConfig.IsChangewindowOn = IsChangewindowOn.Trim() == "Y" ? true : false;
                        isXMLChanged = true;
                    }
                }
                else
                {
                    isXMLChanged = true;
                }

                var internalDuplex = from enableduplex in xdoc.Descendants("IsInternalDuplexEnabled")
                                     select enableduplex.Value.First();
                if (internalDuplex.Count() > 0)
                {
                    char id = internalDuplex.First();
                    string IsInternalDuplexEnabled = !(String.IsNullOrEmpty(id.ToString())) ? internalDuplex.First().ToString() : "N";
                    if (this.ServerConfig.IsInternalDuplexEnabled != (IsInternalDuplexEnabled.Trim() == "Y" ? true : false))
                    {
                        this.ServerConfig.IsInternalDuplexEnabled = IsInternalDuplexEnabled.Trim() == "Y" ? true : false;
                        isXMLChanged = true;
                    }
                }
                else
                {
                    isXMLChanged = true;
                }

                var externalDuplex = from enableduplex in xdoc.Descendants("IsExternalDuplexEnabled")
                                     select enableduplex.Value.First();
                if (externalDuplex.Count() > 0)
                {
                    char ed = externalDuplex.First();
                    string IsExternalDuplexEnabled = !(String.IsNullOrEmpty(ed.ToString())) ? externalDuplex.First().ToString() : "N";
                    if (this.ServerConfig.IsExternalDuplexEnabled != (IsExternalDuplexEnabled.Trim() == "Y" ? true : false))
                    {
                        this.ServerConfig.IsExternalDuplexEnabled = IsExternalDuplexEnabled.Trim() == "Y" ? true : false;
                        isXMLChanged = true;
                    }
                }
                else
                {
                    isXMLChanged = true;
                }

                var heartbeatscheduleToCompare = (from heartbeatScheduletoCompare in xdoc.Descendants("Heartbeat")
                                                  select heartbeatScheduletoCompare.Attribute("Period").Value).ToList();
                if (heartbeatscheduleToCompare.Count() > 0)
                {
                    int heartbeatSchedule = 0;
                    // A Period that does not parse gives 0 here. If the stored value is not 0, the
                    // int.Parse below then throws FormatException, and the whole compare fails
                    // through the catch.
                    int.TryParse(heartbeatscheduleToCompare.First().ToString(), out heartbeatSchedule);
                    if (this.ServerConfig.Scheduler.SchedulerHeartbeat.HeartbeatSchedule != heartbeatSchedule)
                    {
                        this.ServerConfig.Scheduler.SchedulerHeartbeat.HeartbeatSchedule = int.Parse(heartbeatscheduleToCompare.First().ToString());
                        isXMLChanged = true;
                        isHeartbeatTimeChanged = true;
                    }
                }
                else
                {
                    isXMLChanged = true;
                }
                var maxDownloadCount = from downloadCount in xdoc.Descendants("MaximumDownloadCount")
                                       select downloadCount.Value;
                if (maxDownloadCount.Count() > 0)
                {
                    int downloadCount = 0;
                    string maxDwnCnt = maxDownloadCount.First();
                    int.TryParse(maxDwnCnt.ToString(), out downloadCount);
                    if (this.ServerConfig.FileVersionChecker.MaximumDownloadCount != downloadCount)
                    {
                        // int.Parse is used again here, so a non-numeric count that differs from
                        // the stored one throws in the same way as the heartbeat period.
                        this.ServerConfig.FileVersionChecker.MaximumDownloadCount = int.Parse(maxDownloadCount.First().ToString());
                        isXMLChanged = true;
                    }
                }
                else
                {
                    isXMLChanged = true;
                }

                var daySchedulesComparer = from days in xdoc.Descendants("Day")
                                           select new
                                           {
                                               Id = days.Attribute("Id").Value,
                                               DayName = days.Attribute("DayName").Value,
                                               Time = days.Attribute("Time").Value,
                                           };
                isScheduleChanged = false;
                // With no Day elements in the document, the day slots are not compared and nothing
                // is marked changed, unlike the other elements.
                if (daySchedulesComparer.Count() > 0)
                {
                    // The counts must match first. Then each Day in the document must find a
                    // stored slot with the same DayId and Time. DayName is not compared. For
                    // example, stored {1,"09:00"},{3,"14:00"} against a document with
                    // {1,"09:00"},{3,"14:30"} finds no match for the second slot and marks the
                    // schedule changed. A document with {1,"09:00"} twice against the same stored
                    // pair matches both entries and reports no change.
                    if (daySchedulesComparer.Count() == this.ServerConfig.Scheduler.DaySchedules.Count())
                    {
                        foreach (var attributes in daySchedulesComparer)
                        {
                            // Id is parsed with int.Parse inside the filter, so a non-numeric Id
                            // throws during the compare.
                            var daySchedulescountothers = this.ServerConfig.Scheduler.DaySchedules.Where(o => o.DayId == int.Parse(attributes.Id)
                                    && o.Time == attributes.Time).Select(config => new
                                    {

                                        Id = config.DayId,
                                        DayName = config.Time,
                                        Time = config.Time,
                                    });
                            if (daySchedulescountothers.Count() == 0)
                            {
                                isXMLChanged = true;
                                isScheduleChanged = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        isXMLChanged = true;
                        isScheduleChanged = true;
                    }
                }

                var startScheduleDateTimeToCompare = (from days in xdoc.Descendants("StartSchedule")
                                                      select new
                                                      {
                                                          Date = days.Attribute("Date").Value,
                                                          Month = days.Attribute("Month").Value,
                                                          Year = days.Attribute("Year").Value,
                                                          Time = days.Attribute("Time").Value
                                                      }).FirstOrDefault();
                if (!(startScheduleDateTimeToCompare == null))
                {
                    // All four parts must match the stored ones. A difference in any one copies
                    // all four parts and marks the schedule changed.
                    if (!(this.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleDate == int.Parse(startScheduleDateTimeToCompare.Date) &&
                        this.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleMonth == int.Parse(startScheduleDateTimeToCompare.Month)
                        && this.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleYear == int.Parse(startScheduleDateTimeToCompare.Year)
                        && this.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleTime == startScheduleDateTimeToCompare.Time))
                    {
                        this.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleDate = int.Parse(startScheduleDateTimeToCompare.Date);
                        this.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleMonth = int.Parse(startScheduleDateTimeToCompare.Month);
                        this.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleYear = int.Parse(startScheduleDateTimeToCompare.Year);
                        this.ServerConfig.Scheduler.StartScheduleDateTime.StartScheduleTime = startScheduleDateTimeToCompare.Time;
                        isXMLChanged = true;
                        isScheduleChanged = true;
                    }
                }

                var endScheduleDateTimeToCompare = (from days in xdoc.Descendants("EndSchedule")
                                                    select new
                                                    {
                                                        Date = days.Attribute("Date").Value,
                                                        Month = days.Attribute("Month").Value,
                                                        Year = days.Attribute("Year").Value,
                                                        Time = days.Attribute("Time").Value
                                                    }).FirstOrDefault();
                if (!(endScheduleDateTimeToCompare == null))
                {
                    if (!(this.ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleDate == int.Parse(endScheduleDateTimeToCompare.Date) &&
                        this.ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleMonth == int.Parse(endScheduleDateTimeToCompare.Month) &&
                        this.ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleYear == int.Parse(endScheduleDateTimeToCompare.Year) &&
                        this.ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleTime == endScheduleDateTimeToCompare.Time))
                    {
                        this.ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleDate = int.Parse(endScheduleDateTimeToCompare.Date);
                        this.ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleMonth = int.Parse(endScheduleDateTimeToCompare.Month);
                        this.ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleYear = int.Parse(endScheduleDateTimeToCompare.Year);
                        this.ServerConfig.Scheduler.EndScheduleDateTime.EndScheduleTime = endScheduleDateTimeToCompare.Time;
                        isXMLChanged = true;
                        isScheduleChanged = true;
                    }
                }

                // The day slots are rebuilt from the document whenever any schedule part changed,
                // even when only the start or end moved. If the document has no Day elements, the
                // list ends up empty, and IsScheduledDayAndTime then returns false while the
                // change window is off.
                if (isScheduleChanged)
                {
                    this.ServerConfig.Scheduler.DaySchedules.Clear();
                    foreach (var attributes in daySchedulesComparer)
                    {
                        this.ServerConfig.Scheduler.DaySchedules.Add(new ServerConfig.TaskScheduler.DaySchedule(int.Parse(attributes.Id), attributes.DayName, attributes.Time));
                    }
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ConfigurationManager:Comparexml(ServerConfig serverConfig, XDocument xdoc, out bool isHeartbeatTimeChanged):End Compared XMLx");
                // isScheduleChanged is assigned above on every path before this return, as an out
                // parameter requires.
                return isXMLChanged;
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::ConfigurationManager:Comparexml(ServerConfig serverConfig, XDocument xdoc, out bool isHeartbeatTimeChanged):Exception occurred while comparing XML");
                throw;
            }
        }

        /// <summary>
        /// Create XML on higher version 
        /// </summary>
        /// <param name="xmlDoc"></param>
        private void CreateXML(XDocument xmlDoc, bool isHeartbeatTimeChanged, bool isScheduleChanged, bool isUnRegisteredFlagChanged)
        {
            // The given document overwrites ServerConfig.xml, and then one notification is
            // published for each changed area. The notifications are published even when the
            // folder is missing and nothing was saved.
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ConfigurationManager:CreateXML(XDocument xmlDoc, bool isHeartbeatTimeChanged, bool isUnRegisteredFlagChanged):Create New XML");
                if (Directory.Exists(destinationPath))
                {
                    // Save writes the whole document, including any element that matched the
                    // stored values.
                    xmlDoc.Save(destinationPath + "\\ServerConfig.xml");
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "::ConfigurationManager:CreateXML(XDocument xmlDoc, bool isHeartbeatTimeChanged, bool isUnRegisteredFlagChanged):Created New XMLs");
                }
                else
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::ConfigurationManager:CreateXML(XDocument xmlDoc, bool isHeartbeatTimeChanged, bool isUnRegisteredFlagChanged): Config folder doesnt exists");
                }
                // Subscribers listening for NotifyConfigChangeToHeartbeat pick up the new Period, which has
                // already been written into ServerConfig by Comparexml.
                if (isHeartbeatTimeChanged)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "::ConfigurationManager:CreateXML(XDocument xmlDoc, bool isHeartbeatTimeChanged, bool isUnRegisteredFlagChanged):Restarting Heartbeat after XML changed");
                    var stringValuePayload = new StringValuePayload();
                    stringValuePayload.StringPayloadEnum = StringValuePayloadEnum.NotifyConfigChangeToHeartbeat;
                    // The payload carries only its enum value. Its StringValue is left unset, so
                    // receivers tell the message apart by StringPayloadEnum alone.
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<StringValuePayload>(stringValuePayload);
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "::ConfigurationManager:CreateXML(XDocument xmlDoc, bool isHeartbeatTimeChanged, bool isUnRegisteredFlagChanged):Restarted Heartbeat after XML changed");

                }
                // The NotifyConfigChangeToScheduler signal goes out after ServerConfig holds the new day
                // schedules and window, so a restarted scheduler reads the updated values.
                if (isScheduleChanged)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "::ConfigurationManager:CreateXML(XDocument xmlDoc, bool isHeartbeatTimeChanged, bool isUnRegisteredFlagChanged):Restarting TaskScheduler after XML changed");
                    var stringValuePayload = new StringValuePayload();
                    stringValuePayload.StringPayloadEnum = StringValuePayloadEnum.NotifyConfigChangeToScheduler;
                    NotificationManager.NotificationManager.NotificationManagerInstance.Publish<StringValuePayload>(stringValuePayload);
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "::ConfigurationManager:CreateXML(XDocument xmlDoc, bool isHeartbeatTimeChanged, bool isUnRegisteredFlagChanged):Restarted TaskScheduler after XML changed");
                }
                if (isUnRegisteredFlagChanged)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "::ConfigurationManager:CreateXML(XDocument xmlDoc, bool isHeartbeatTimeChanged, bool isUnRegisteredFlagChanged):Restarting service after Unregistered");
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "::ConfigurationManager:CreateXML(XDocument xmlDoc, bool isHeartbeatTimeChanged, bool isUnRegisteredFlagChanged):Restarted service after Unregistered");
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ConfigurationManager:CreateXML(XDocument xmlDoc, bool isHeartbeatTimeChanged, bool isUnRegisteredFlagChanged)");

            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::ConfigurationManager:CreateXML(XDocument xmlDoc, bool isHeartbeatTimeChanged, bool isUnRegisteredFlagChanged):Exception occurred while Creating XML");
                // Save and publish errors are logged and passed on to LoadServerConfigXML, which
                // logs and passes them on again.
                throw;
            }
        }
    }
}
