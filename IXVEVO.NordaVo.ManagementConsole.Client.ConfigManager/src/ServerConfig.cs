using System.Collections.Generic;

namespace IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager
{
    /// <summary>
    /// The settings of ServerConfig.xml that the configuration manager maps and compares: the
    /// registration and duplex flags, the auto-update flag, the download limit, and the schedules.
    /// </summary>
    public class ServerConfig
    {
        public ServerConfig()
        {
            this.FileVersionChecker = new VersionChecker();
            this.Scheduler = new TaskScheduler();
        }

        public bool IsUnRegistered { get; set; }

        public bool IsAutoUpdateRequired { get; set; }

        public bool IsChangewindowOn { get; set; }

        public bool IsInternalDuplexEnabled { get; set; }

        public bool IsExternalDuplexEnabled { get; set; }

        public VersionChecker FileVersionChecker { get; set; }

        public TaskScheduler Scheduler { get; set; }

        /// <summary>
        /// The MaximumDownloadCount element.
        /// </summary>
        public class VersionChecker
        {
            public int MaximumDownloadCount { get; set; }
        }

        /// <summary>
        /// The Heartbeat, Day, StartSchedule and EndSchedule elements.
        /// </summary>
        public class TaskScheduler
        {
            public TaskScheduler()
            {
                this.DaySchedules = new List<DaySchedule>();
                this.StartScheduleDateTime = new ScheduleStart();
                this.EndScheduleDateTime = new ScheduleEnd();
                this.SchedulerHeartbeat = new Heartbeat();
            }

            public List<DaySchedule> DaySchedules { get; set; }

            public ScheduleStart StartScheduleDateTime { get; set; }

            public ScheduleEnd EndScheduleDateTime { get; set; }

            public Heartbeat SchedulerHeartbeat { get; set; }

            /// <summary>
            /// A Day element: DayId counts from Sunday = 0, Time is "HH:mm".
            /// </summary>
            public class DaySchedule
            {
                public DaySchedule(int dayId, string dayName, string time)
                {
                    this.DayId = dayId;
                    this.DayName = dayName;
                    this.Time = time;
                }

                public int DayId { get; set; }

                public string DayName { get; set; }

                public string Time { get; set; }
            }

            public class ScheduleStart
            {
                public int StartScheduleDate { get; set; }

                public int StartScheduleMonth { get; set; }

                public int StartScheduleYear { get; set; }

                public string StartScheduleTime { get; set; }
            }

            public class ScheduleEnd
            {
                public int EndScheduleDate { get; set; }

                public int EndScheduleMonth { get; set; }

                public int EndScheduleYear { get; set; }

                public string EndScheduleTime { get; set; }
            }

            /// <summary>
            /// The Heartbeat element's Period, in milliseconds.
            /// </summary>
            public class Heartbeat
            {
                public int HeartbeatSchedule { get; set; }
            }
        }
    }
}
