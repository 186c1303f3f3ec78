using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad;
using IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager;
using Microsoft.Practices.Prism.Events;
using Microsoft.Win32;
using Xunit;
using Bus = IXVEVO.NordaVo.ManagementConsole.Client.NotificationManager.NotificationManager;

namespace IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager.Tests
{
    public class ConfigurationManagerTests : IDisposable
    {
        private const string RegistryPath = "SOFTWARE\\IXVEVO\\NORDAVOCONFIGMANAGERTESTS";
        private static readonly string ConfigFolder = AppDomain.CurrentDomain.BaseDirectory + "CONFIG";

        // The manager reads "<folder>\ServerConfig.xml"; the tests write the file under the same name.
        private static readonly string ConfigFile = ConfigFolder + "\\ServerConfig.xml";

        private readonly BlockingCollection<StringValuePayloadEnum> restarts = new BlockingCollection<StringValuePayloadEnum>();
        private readonly SubscriptionToken token;

        static ConfigurationManagerTests()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(RegistryPath))
            {
                key.SetValue("Registered", "Y");
                key.SetValue("RegistrationKey", "KEY-1");
            }

            Directory.CreateDirectory(ConfigFolder);
        }

        public ConfigurationManagerTests()
        {
            ServerConfigXml(60000, "10:00").Save(ConfigFile);
            this.token = Bus.NotificationManagerInstance.Subscribe<StringValuePayload>(p => this.restarts.Add(p.StringPayloadEnum), keepSubscriberReferenceAlive: true,
                filter: p => p.StringPayloadEnum == StringValuePayloadEnum.NotifyConfigChangeToHeartbeat || p.StringPayloadEnum == StringValuePayloadEnum.NotifyConfigChangeToScheduler);
        }

        public void Dispose()
        {
            Bus.NotificationManagerInstance.Unsubscribe<StringValuePayload>(this.token);
        }

        private static ConfigurationManager Manager => ConfigurationManager.ConfigurationManagerInstance;

        private static XDocument ServerConfigXml(int heartbeatPeriod, string dayTime)
        {
            var start = DateTime.Now.AddDays(-1);
            var end = DateTime.Now.AddDays(1);
            return new XDocument(new XElement("ServerConfig",
                new XElement("UnRegistered", "N"),
                new XElement("IsAutoUpdateRequired", "Y"),
                new XElement("IsChangeWindowOn", "N"),
                new XElement("IsInternalDuplexEnabled", "N"),
                new XElement("IsExternalDuplexEnabled", "N"),
                new XElement("MaximumDownloadCount", "3"),
                new XElement("Heartbeat", new XAttribute("Period", heartbeatPeriod)),
                new XElement("StartSchedule", new XAttribute("Date", start.Day), new XAttribute("Month", start.Month), new XAttribute("Year", start.Year), new XAttribute("Time", "09:00")),
                new XElement("EndSchedule", new XAttribute("Date", end.Day), new XAttribute("Month", end.Month), new XAttribute("Year", end.Year), new XAttribute("Time", "18:00")),
                new XElement("Day", new XAttribute("Id", 1), new XAttribute("DayName", "Monday"), new XAttribute("Time", dayTime))));
        }

        private static void PublishServerConfig(XDocument xml)
        {
            Bus.NotificationManagerInstance.Publish(new StringValuePayload { StringPayloadEnum = StringValuePayloadEnum.TaskCheckerConfigurationXML, StringValue = xml.ToString() });
        }

        [Fact]
        public void OnlyAChangedServerConfigIsSavedAndRestartsHeartbeatAndSchedule()
        {
            Assert.NotNull(Manager.ServerConfig);

            // The same config as the saved one restarts nothing.
            PublishServerConfig(ServerConfigXml(60000, "10:00"));
            Assert.False(this.restarts.TryTake(out _, 1500));

            PublishServerConfig(ServerConfigXml(30000, "11:30"));

            var received = new[] { Take(), Take() };
            Assert.Contains(StringValuePayloadEnum.NotifyConfigChangeToHeartbeat, received);
            Assert.Contains(StringValuePayloadEnum.NotifyConfigChangeToScheduler, received);
            Assert.Equal(30000, Manager.ServerConfig.Scheduler.SchedulerHeartbeat.HeartbeatSchedule);
            Assert.Equal("11:30", Manager.ServerConfig.Scheduler.DaySchedules.Single().Time);
            Assert.Equal("30000", XDocument.Load(ConfigFile).Descendants("Heartbeat").Single().Attribute("Period").Value);
        }

        [Fact]
        public void MaximumDownloadCountOfTwoDigitsIsReadWhole()
        {
            Assert.NotNull(Manager.ServerConfig);
            var xml = ServerConfigXml(30000, "10:00");
            xml.Descendants("MaximumDownloadCount").Single().Value = "25";
            PublishServerConfig(xml);

            // The changed Period's restart message marks the end of the (background) load.
            Assert.Equal(StringValuePayloadEnum.NotifyConfigChangeToHeartbeat, Take());
            Assert.Equal(25, Manager.ServerConfig.FileVersionChecker.MaximumDownloadCount);
        }

        [Fact]
        public void InstallTimeMustEndInsideTheChangeWindow()
        {
            Manager.ServerConfig.IsChangewindowOn = true;
            var start = DateTime.Now.AddMinutes(-10);
            var end = DateTime.Now.AddMinutes(30);
            var window = Manager.ServerConfig.Scheduler;
            window.StartScheduleDateTime.StartScheduleDate = start.Day;
            window.StartScheduleDateTime.StartScheduleMonth = start.Month;
            window.StartScheduleDateTime.StartScheduleYear = start.Year;
            window.StartScheduleDateTime.StartScheduleTime = start.ToString("HH:mm");
            window.EndScheduleDateTime.EndScheduleDate = end.Day;
            window.EndScheduleDateTime.EndScheduleMonth = end.Month;
            window.EndScheduleDateTime.EndScheduleYear = end.Year;
            window.EndScheduleDateTime.EndScheduleTime = end.ToString("HH:mm");

            Assert.True(Manager.IsChangeWindowPeriodOn(10));
            Assert.False(Manager.IsChangeWindowPeriodOn(60));
        }

        [Fact]
        public void ScheduledDayMatchesFromItsMinuteOnly()
        {
            Manager.ServerConfig.IsChangewindowOn = false;
            // "Now" and the checks fall in one minute: begin with more than five seconds of it left.
            while (DateTime.Now.Second > 54)
            {
                Thread.Sleep(200);
            }

            var now = DateTime.Now;
            var days = Manager.ServerConfig.Scheduler.DaySchedules;
            days.Clear();
            days.Add(new ServerConfig.TaskScheduler.DaySchedule((int)now.DayOfWeek, "Today", now.ToString("HH:mm")));
            Assert.True(Manager.IsScheduledDayAndTime());

            days[0].Time = now.AddMinutes(1).ToString("HH:mm");
            Assert.False(Manager.IsScheduledDayAndTime());
        }

        [Fact]
        public void ServerConfigNotThereAtTheFirstUseIsReadAtTheNextUse()
        {
            // A manager of its own, in a domain of its own, whose config folder has no ServerConfig.xml at its first use.
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(directory + "PENDING");
            File.Delete(directory + "PENDING\\ServerConfig.xml");
            File.WriteAllText(directory + "Pending.config", File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
                .Replace("key=\"ConfigFilePath\" value=\"Config\"", "key=\"ConfigFilePath\" value=\"Pending\"").Replace("NordaVoClient.log", "NordaVoClientPending.log"));
            var domain = AppDomain.CreateDomain("Pending", null, new AppDomainSetup { ApplicationBase = directory, ConfigurationFile = directory + "Pending.config" });
            try
            {
                var pending = (PendingManager)domain.CreateInstanceAndUnwrap(typeof(PendingManager).Assembly.FullName, typeof(PendingManager).FullName);
                pending.HeartbeatPeriod();
                ServerConfigXml(45000, "10:00").Save(directory + "PENDING\\ServerConfig.xml");

                Assert.Equal(45000, pending.HeartbeatPeriod());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private StringValuePayloadEnum Take()
        {
            Assert.True(this.restarts.TryTake(out var item, 10000), "no restart message");
            return item;
        }
    }

    /// <summary>
    /// The configuration manager of another domain (its registry state written there, as the client's own).
    /// </summary>
    public class PendingManager : MarshalByRefObject
    {
        public PendingManager()
        {
            using (var key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\IXVEVO\\NORDAVOCONFIGMANAGERTESTS"))
            {
                key.SetValue("Registered", "Y");
                key.SetValue("RegistrationKey", "KEY-1");
            }
        }

        public int HeartbeatPeriod()
        {
            try
            {
                return ConfigurationManager.ConfigurationManagerInstance.ServerConfig.Scheduler.SchedulerHeartbeat.HeartbeatSchedule;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
