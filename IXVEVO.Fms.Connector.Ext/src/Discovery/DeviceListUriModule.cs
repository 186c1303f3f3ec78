/*
 * Turns the device list file into one daily discovery schedule while the cloud proxy data reports
 * device-list-URI mode. StartAsync reads the DeviceListUri config item and opens that file, then
 * subscribes to ConfigItemChangedEvent for that item name, so a new path reopens the file.
 * Whenever a file is opened or its address set changes, all running cloud and local discovery jobs
 * are cancelled and every schedule is deleted. A single Specified, daily schedule covering each
 * address is then created. The task from StartAsync finishes after Stop completes the
 * TaskCompletionSource.
 */
namespace IXVEVO.Fms.Connector.Ext.Discovery
{

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using IXVEVO.Fms.Common.Code.EventRouter;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;

    public class DeviceListUriModule : IConnectorModule, IEventListener
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("DeviceListUriModule", typeof(DeviceListUriModule));

        /// <summary>
        /// The file currently driving the schedule; it is replaced only when the configured path
        /// changes.
        /// </summary>
        private IDeviceListFile deviceListFile;

        /// <summary>
        /// Created by StartAsync; Stop dereferences it, so StartAsync must run first.
        /// </summary>
        private TaskCompletionSource<int> taskCompletionSource;
        private ConnectorModuleStatus status;

        private readonly IDiscoveryManager discoveryManager;
        private readonly IDiscoveryScheduleManager scheduleManager;
        private readonly IConfigFile configFile;
        private readonly IDeviceListFileFactory deviceListFileFactory;
        private readonly ICloudProxyData cloudProxyData;

        public DeviceListUriModule(IDiscoveryManager discoveryManager,
                             IDiscoveryScheduleManager scheduleManager,
                             IDeviceListFileFactory deviceListFileFactory,
                             ICloudProxyData cloudProxyData,
                             IConfigFile configFile)
        {
            Guard.ArgumentNotNull(discoveryManager, "discoveryManager");
            Guard.ArgumentNotNull(scheduleManager, "scheduleManager");
            Guard.ArgumentNotNull(deviceListFileFactory, "deviceListFileFactory");
            Guard.ArgumentNotNull(cloudProxyData, "cloudProxyData");
            Guard.ArgumentNotNull(configFile, "configFile");

            this.discoveryManager = discoveryManager;
            this.scheduleManager = scheduleManager;
            this.deviceListFileFactory = deviceListFileFactory;
            this.cloudProxyData = cloudProxyData;
            this.configFile = configFile;
        }

        /// <summary>
        /// Leaves every dependency null; StartAsync, OnEvent and rescheduling need the constructor
        /// that takes them.
        /// </summary>
        public DeviceListUriModule()
        {
        }

        public ConnectorModuleStatus Status
        {
            get
            {
                // Before StartAsync, or once the start task has completed, this reports Stopped
                // regardless of the stored value; within this module the stored value is only set
                // to Starting, Stopping or Stopped.
                if (taskCompletionSource != null && !taskCompletionSource.Task.IsCompleted)
                {
                    return this.status; // stay the current status
                }
                else
                {
                    return ConnectorModuleStatus.Stopped;
                }
            }
            private set
            {
                status = value;
            }
        }

        private void ReadAndStartDiscovery(string fileName)
        {
            // Repeating the current path is a no-op, so an unchanged config value does not
            // reschedule; a different path disposes the old file first, which stops its watcher.
            if (this.deviceListFile == null || this.deviceListFile.FileName != fileName)
            {
                this.deviceListFile?.Dispose();
                this.deviceListFile = this.deviceListFileFactory.Create(fileName);
                this.deviceListFile.IPAddressCollectionChanged += (sender, args) =>
                {
                    // The lambda reads the field when the event fires, so it reflects whichever
                    // file is current at that moment.
                    this.RescheduleDiscovery(this.deviceListFile.IPAddressCollection);
                };
                // The file's constructor already read the addresses before this handler was
                // attached, so that first list is scheduled explicitly here.
                this.RescheduleDiscovery(this.deviceListFile.IPAddressCollection);
            }
        }

        public void OnEvent(FmsEvent fmsEvent)
        {
            Guard.ArgumentNotNull(fmsEvent, "fmsEvent");

            Tracer.DebugMsg("Connector.OnEvent called");
            // The value of the changed config item is used as the new file path; a different event
            // type yields null.
            ConfigItemChangedEvent devListFileEvent = fmsEvent as ConfigItemChangedEvent;
            if (this.cloudProxyData.IsDeviceListUriMode)
            {
                ReadAndStartDiscovery(devListFileEvent?.Value);
            }
        }

        public Task StartAsync()
        {
            Tracer.InfoMsg("Starting DeviceListUriModule");
            this.Status = ConnectorModuleStatus.Starting;
            taskCompletionSource = new TaskCompletionSource<int>();

            // Mode is checked at start and on each config event, so the subscription below is made
            // in either mode, and a later mode change takes effect on the next DeviceListUri
            // change.
            if (this.cloudProxyData.IsDeviceListUriMode)
            {
                string deviceListFileName = this.configFile.GetConfigItem("DeviceListUri");
                Tracer.DebugMsg("deviceListUri file={0}", null, deviceListFileName);
                ReadAndStartDiscovery(deviceListFileName);
            }
            var filter = EventFilter.Equals("name", "DeviceListUri");
            ConnectorContext.EventRouter.SubscribeEvent(this, typeof(ConfigItemChangedEvent), filter);

            // The continuation sets Stopped once the source completes, whether by result or by
            // exception.
            return taskCompletionSource.Task.ContinueWith(t =>
            {
                this.Status = ConnectorModuleStatus.Stopped;
                Tracer.InfoMsg("DeviceListUriModule Stopped.");
            });
        }

        /// <summary>
        /// Only unsubscribes and completes the start task; the open file and the created schedule
        /// remain until Dispose or a later reschedule.
        /// </summary>
        public void Stop()
        {
            Tracer.InfoMsg("Stopping DeviceListUriModule.");
            try
            {
                this.Status = ConnectorModuleStatus.Stopping;
                ConnectorContext.EventRouter.UnsubscribeEvent(this, typeof(ConfigItemChangedEvent));
            }
            catch (Exception ex)
            {
                Tracer.WarningMsg("DeviceListUriModule experienced an error. We may not stop correctly.", ex);
                taskCompletionSource.SetException(ex);
            }
            // TrySetResult leaves an exception set in the catch block in place instead of
            // throwing.
            taskCompletionSource.TrySetResult(0);
        }

        private void RescheduleDiscovery(IEnumerable<string> list)
        {
            Tracer.DebugMsg("Start rescheduling discovery");
            // Materializes the sequence once so it is not enumerated repeatedly.
            IList<string> ipAddressList = list as IList<string> ?? list.ToList();

            this.CancelAllDiscoveries();
            IEnumerable<ScheduledDiscovery> schedules = this.scheduleManager.GetSchedules();
            if (schedules != null)
            {
                foreach (ScheduledDiscovery schedule in schedules)
                {
                    this.scheduleManager.DeleteSchedule(schedule.ScheduleId);
                }
            }
            List<IPAddressRange> addressRanges = ipAddressList.Select(address => new IPAddressRange() { StartAddress = address, EndAddress = address }).ToList();
            if (addressRanges.Count > 0)
            {
                DeviceDiscoverySettings settings = new DeviceDiscoverySettings()
                {
                    DiscoveryType = DiscoveryType.Specified,
                    Recurrence = DiscoveryRecurrence.Daily,
                    AddressRanges = addressRanges
                };
                this.scheduleManager.CreateSchedule(settings);
            }
            else
            {
                Tracer.WarningMsg("No IP addresses were found. Cannot schedule a discovery. Check the file path, file permissions or if the file exists");
            }
            Tracer.DebugMsg("Finished rescheduling discovery");
        }

        /// <summary>
        /// Each job key from both the cloud and the local dictionaries is cancelled; a null
        /// dictionary is treated as having no jobs.
        /// </summary>
        private void CancelAllDiscoveries()
        {
            IDictionary<Guid, IXVEVO.Fms.Common.Api.Proxy.DiscoveryResponse> cloudJobs = this.discoveryManager.GetCloudJobs();
            if (cloudJobs != null)
            {
                foreach (var job in cloudJobs)
                {
                    this.discoveryManager.Cancel(job.Key);
                }
            }

            IDictionary<Guid, ConnectorDiscoveryResponse> localJobs = this.discoveryManager.GetLocalJobs();
            if (localJobs != null)
            {
                foreach (var job in localJobs)
                {
                    this.discoveryManager.Cancel(job.Key);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing the file stops its watcher; the event router subscription is removed only by
        /// Stop.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!isDisposing)
                return;

            if (this.deviceListFile != null)
            {
                this.deviceListFile.Dispose();
                this.deviceListFile = null;
            }
        }
    }
}
