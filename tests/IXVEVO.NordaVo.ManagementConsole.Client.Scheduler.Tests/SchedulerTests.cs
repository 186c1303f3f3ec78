using System;
using System.Collections.Concurrent;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager;
using Microsoft.Practices.Prism.Events;
using Microsoft.Win32;
using Xunit;
using Bus = IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager.NotificationManager;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Scheduler.Tests
{
    public class SchedulerTests : IDisposable
    {
        private const string RegistryPath = "SOFTWARE\\IXVEVO\\NORDAVOSCHEDULERTESTS";
        private static readonly DateTime EverydayDue = DateTime.Now.Date.AddSeconds((int)DateTime.Now.TimeOfDay.TotalSeconds + 5);
        private static readonly DateTime OtherDue = EverydayDue.AddHours(12); // a second daily time, not due in the tests
        private static readonly ManualResetEventSlim EverydayFired = new ManualResetEventSlim();
        private static DateTime everydayFiredAt;
        private static bool dueTimeMatched, nextMinuteMatched;
        private readonly BlockingCollection<StringValuePayloadEnum> messages = new BlockingCollection<StringValuePayloadEnum>();
        private readonly SubscriptionToken token;

        static SchedulerTests()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(RegistryPath))
            {
                key.SetValue("Registered", "Y");
                key.SetValue("RegistrationKey", "KEY-1");
            }

            // The daily times are read from the .config file on first use, so they are written before that.
            var configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            var config = XDocument.Load(configFile);
            config.Descendants("add").Single(e => (string)e.Attribute("key") == "DailyScheduleTime")
                .SetAttributeValue("value", EverydayDue.ToString("h:mm:ss tt", CultureInfo.InvariantCulture) + "," + OtherDue.ToString("h:mm:ss tt", CultureInfo.InvariantCulture));
            config.Save(configFile);
            // At the firing, while its daily time is due, today's day schedule is matched with it and with the next minute.
            Bus.NotificationManagerInstance.Subscribe<StringValuePayload>(p =>
                {
                    everydayFiredAt = DateTime.Now;
                    dueTimeMatched = DayScheduleMatches(EverydayDue);
                    nextMinuteMatched = DayScheduleMatches(EverydayDue.AddMinutes(1));
                    EverydayFired.Set();
                }, ThreadOption.PublisherThread, true,
                p => p.StringPayloadEnum == StringValuePayloadEnum.ExecutionRepositoryUpdateStatus && !EverydayFired.IsSet);

            var folder = AppDomain.CurrentDomain.BaseDirectory + "CONFIG";
            Directory.CreateDirectory(folder);
            var today = DateTime.Now;
            new XDocument(new XElement("ServerConfig",
                new XElement("UnRegistered", "N"),
                new XElement("IsAutoUpdateRequired", "Y"),
                new XElement("IsChangeWindowOn", "N"),
                new XElement("IsInternalDuplexEnabled", "N"),
                new XElement("IsExternalDuplexEnabled", "N"),
                new XElement("MaximumDownloadCount", "3"),
                new XElement("Heartbeat", new XAttribute("Period", 300)),
                new XElement("StartSchedule", new XAttribute("Date", today.Day), new XAttribute("Month", today.Month), new XAttribute("Year", today.Year), new XAttribute("Time", "00:00")),
                new XElement("EndSchedule", new XAttribute("Date", today.Day), new XAttribute("Month", today.Month), new XAttribute("Year", today.Year), new XAttribute("Time", "00:01")),
                new XElement("Day", new XAttribute("Id", ((int)today.DayOfWeek + 3) % 7), new XAttribute("DayName", "Other"), new XAttribute("Time", "03:00"))))
                .Save(folder + "\\ServerConfig.xml"); // the name the configuration manager reads
        }

        public SchedulerTests()
        {
            // The everyday run, 5 s after the start, comes first in every test: it needs Registered=Y and no
            // other update request before it.
            Assert.NotNull(Scheduler.SchedulerInstance);
            EverydayFired.Wait(15000);

            // On the publisher's thread: the heartbeat reuses one payload object for two messages.
            this.token = Bus.NotificationManagerInstance.Subscribe<StringValuePayload>(p => this.messages.Add(p.StringPayloadEnum), ThreadOption.PublisherThread, true);
        }

        public void Dispose()
        {
            Bus.NotificationManagerInstance.Unsubscribe<StringValuePayload>(this.token);
        }

        private static ServerConfig Config => ConfigManager.ConfigurationManager.ConfigurationManagerInstance.ServerConfig;

        /// <summary>
        /// Whether today's day schedule, holding the given time, covers the daily time due now.
        /// </summary>
        private static bool DayScheduleMatches(DateTime time)
        {
            Config.IsChangewindowOn = false;
            var day = new ServerConfig.TaskScheduler.DaySchedule((int)DateTime.Now.DayOfWeek, "Today", time.ToString("HH:mm"));
            Config.Scheduler.DaySchedules.Add(day);
            try
            {
                return Scheduler.SchedulerInstance.EverydaySchedulerInstance.IsDayScheduleandTimeOn();
            }
            finally
            {
                Config.Scheduler.DaySchedules.Remove(day);
            }
        }

        private static void SetRegistered(string value)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(RegistryPath))
            {
                key.SetValue("Registered", value);
            }
        }

        private bool Next(StringValuePayloadEnum name, int timeoutMs)
        {
            var until = DateTime.Now.AddMilliseconds(timeoutMs);
            while (this.messages.TryTake(out var message, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)))
            {
                if (message == name)
                {
                    return true;
                }
            }

            return false;
        }

        [Fact]
        public void HeartbeatTimerPublishesTheHeartbeatOnTheBus()
        {
            Assert.True(Next(StringValuePayloadEnum.RegistrationKeyforHearbeat, 5000));
            Assert.True(Next(StringValuePayloadEnum.RegistrationKeyforScheduler, 1000));
        }

        [Fact]
        public void UnregisteredClientSendsNoHeartbeat()
        {
            SetRegistered("N");
            try
            {
                // A tick already under way may still publish: take its messages until the bus stays quiet for
                // more than three heartbeat periods (a registered client never lets it).
                var until = DateTime.Now.AddSeconds(20);
                while (this.messages.TryTake(out _, 1000) && DateTime.Now < until)
                {
                }

                Assert.False(Next(StringValuePayloadEnum.RegistrationKeyforHearbeat, 1500));
            }
            finally
            {
                SetRegistered("Y");
            }
        }

        [Fact]
        public void EverydaySchedulerFiresAtTheDailyTime()
        {
            Assert.NotNull(Scheduler.SchedulerInstance.EverydaySchedulerInstance);
            Assert.True(EverydayFired.IsSet);
            Assert.True(everydayFiredAt >= EverydayDue.AddMilliseconds(-100));
        }

        [Fact]
        public void ChangeWindowScheduleFiresAtTheWindowStart()
        {
            var now = DateTime.Now;
            var start = now.AddSeconds(-now.Second).AddMilliseconds(-now.Millisecond).AddMinutes(1);
            var end = start.AddHours(1);
            var window = Config.Scheduler;
            window.StartScheduleDateTime.StartScheduleDate = start.Day;
            window.StartScheduleDateTime.StartScheduleMonth = start.Month;
            window.StartScheduleDateTime.StartScheduleYear = start.Year;
            window.StartScheduleDateTime.StartScheduleTime = start.ToString("HH:mm");
            window.EndScheduleDateTime.EndScheduleDate = end.Day;
            window.EndScheduleDateTime.EndScheduleMonth = end.Month;
            window.EndScheduleDateTime.EndScheduleYear = end.Year;
            window.EndScheduleDateTime.EndScheduleTime = end.ToString("HH:mm");
            Config.IsChangewindowOn = true;

            // What the configuration manager publishes after a changed schedule.
            Bus.NotificationManagerInstance.Publish(new StringValuePayload { StringPayloadEnum = StringValuePayloadEnum.NotifyConfigChangeToScheduler });

            Assert.True(Next(StringValuePayloadEnum.SCAN_SYSTEM_BEFORE_CHANGE_WINDOW, 70000));
            Assert.True(DateTime.Now >= start);
        }

        [Fact]
        public void TwelveHourDailyTimeMatchesTodaysDaySchedule()
        {
            Assert.True(EverydayFired.IsSet);
            Assert.True(dueTimeMatched);
            Assert.False(nextMinuteMatched);
        }

        [Fact]
        public void DailyTimeInTodaysDayScheduleMatchesOnlyWhenItIsDue()
        {
            // Today's day schedule holds the second daily time, which is not due now.
            Assert.False(DayScheduleMatches(OtherDue));
        }
    }
}
