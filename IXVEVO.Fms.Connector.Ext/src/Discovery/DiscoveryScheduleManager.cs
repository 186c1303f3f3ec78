using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;

using IXVEVO.Fms.Connector.Ext.Persist;
using IXVEVO.Fms.Connector.Ext.Web;

namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    /// <summary>
    /// This class handles the interaction between scheduled discoveries,
    /// the repository for those discoveries, and the discovery manager which
    /// controls the current discovery.
    /// </summary>
    public class DiscoveryScheduleManager : IDiscoveryScheduleManager
    {
        /// <summary>
        /// Shared by every instance; the tracer carries no per-instance state.
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryScheduleManager));
        private readonly IScheduledDiscoveryDS scheduledDiscoveryDS;
        private readonly IDiscoveryManager discoveryManager;
        /// <summary>
        /// Key under which the schedule id travels in the correlation data, so the discovery
        /// callback can find which schedule a response belongs to.
        /// </summary>
        public const string ScheduleIdKey = "ScheduleID";
        private readonly ICloudProxyData cloudProxyData;
        private readonly IWorkResultResponder responder;
        private readonly IDeviceDS deviceDS;

        public DiscoveryScheduleManager(IDiscoveryManager discoveryManager, IScheduledDiscoveryDS scheduledDiscoveryDS,
            ICloudProxyData cloudProxyData, IWorkResultResponder responder, IDeviceDS deviceDS)
        {
            // Each dependency is required; a null one fails here rather than on first use in a
            // scheduled run.
            Guard.ArgumentNotNull(scheduledDiscoveryDS, "scheduledDiscoveryDS");
            Guard.ArgumentNotNull(discoveryManager, "discoveryManager");
            Guard.ArgumentNotNull(cloudProxyData, "cloudProxyData");
            Guard.ArgumentNotNull(responder, "responder");
            Guard.ArgumentNotNull(deviceDS, "deviceDS");

            this.scheduledDiscoveryDS = scheduledDiscoveryDS;
            this.discoveryManager = discoveryManager;
            this.cloudProxyData = cloudProxyData;
            this.responder = responder;
            this.deviceDS = deviceDS;
        }

        /// <summary>
        /// The object that all database operations must use to prevent concurrency errors
        /// </summary>
        public static readonly object DbUpdateLock = new object();

        /// <summary>
        /// Retrieves a list of the existing scheduled discoveries.
        /// </summary>
        public IEnumerable<ScheduledDiscovery> GetSchedules()
        {
            // Returns null rather than throwing when the data store fails, so callers must handle
            // a null sequence.
            try
            {
                return scheduledDiscoveryDS.RetrieveDiscoveries();
            }
            catch (Exception err)
            {
                Tracer.DebugMsg("Caught exception in GetSchedules",err);
                return null;
            }
        }

        /// <summary>
        /// Deletes the schedule with the ID "schedulID"
        /// </summary>
        public bool DeleteSchedule(int scheduleId)
        {
            // A data store failure is reported as false, the same result a failed delete gives.
            try
            {
                return scheduledDiscoveryDS.Delete(scheduleId);
            }
            catch(Exception err)
            {
                Tracer.DebugMsg("Caught exception in DeleteSchedule",err);
                return false;
            }
        }

        /// <summary>
        /// Creates and returns a scheduled discovery.
        /// </summary>
        /// <returns>The new schedule, or null if unsuccessful.</returns>
        public ScheduledDiscovery CreateSchedule(DeviceDiscoverySettings deviceDiscoverySettings)
        {
            // A null argument throws, but any failure inside the data store is logged and yields
            // null.
            Guard.ArgumentNotNull(deviceDiscoverySettings, "settings");
            ScheduledDiscovery scheduledDiscovery = null;
            
            try
            {
                // If Create throws, the schedule stays null; if UpdateInfo throws, the created
                // schedule is still returned, without its immediate NextRun.
                scheduledDiscovery = scheduledDiscoveryDS.Create(deviceDiscoverySettings);

                //ensure each new schedule triggers automatically
                scheduledDiscovery.Info.NextRun = DateTime.Now;
                scheduledDiscoveryDS.UpdateInfo(scheduledDiscovery.ScheduleId, scheduledDiscovery.Info);
            }
            catch (Exception err)
            {
                Tracer.DebugMsg("Caught exception in CreateSchedule", err);
            }
            
            return scheduledDiscovery;
        }
        
        /// <summary>
        /// Starts a scheduled discovery, and updates its info in the DS to mark it as the current run.
        /// </summary>
        public void StartScheduledDiscoveryAndUpdate(ScheduledDiscovery scheduledDiscovery)
        {
            Guard.ArgumentNotNull(scheduledDiscovery, "scheduledDiscovery");
            DiscoveryScheduleInfo discoveryInfo = scheduledDiscovery.Info;
            DeviceDiscoverySettings discoverySettings = scheduledDiscovery.Settings;

            // Update discoveryInfo before starting the discovery.  This way, if discovery
            // fails, we don't try this poorly defined discovery repeatedly every poll.
            discoveryInfo.DeviceFound = 0;
            discoveryInfo.ElapsedTime = null;
            // A schedule with no earlier run, or with no next run, is treated as starting now.
            if (!discoveryInfo.LastRun.HasValue || !discoveryInfo.NextRun.HasValue)
            {
                discoveryInfo.LastRun = DateTime.Now;
            }
            else
            {
                // LastRun takes the planned time rather than the actual start time, so the elapsed
                // time measured at completion includes any lag between the planned time and the
                // poll that started it.
                discoveryInfo.LastRun = discoveryInfo.NextRun;
            }
            // NextRun is counted from now, not from the planned time; a "Once" or "Unknown"
            // schedule gets null here and is not started again by the poller.
            discoveryInfo.NextRun = CalculateNextRunTime(DateTime.Now, discoverySettings.Recurrence);
            scheduledDiscoveryDS.UpdateInfo(scheduledDiscovery.ScheduleId, discoveryInfo);

            // Create a discovery request that matches the discovery settings.
            DiscoveryRequest discoveryRequest = discoveryManager.InitializeLocalDiscoveryRequest();
            // Address ranges are only used for "Specified" discoveries; auto discovery keeps the
            // default request.
            if (discoverySettings.DiscoveryType == DiscoveryType.Specified)
            {
                // validate ip Ranges
                discoveryRequest.Ranges = DiscoverySettingsValidator.ValidateIPRanges(discoverySettings.AddressRanges);
                if (cloudProxyData.IsDeviceListUriMode)
                {
                    // In device-list URI mode the validated ranges are treated as the full device
                    // list, and known devices outside it are sent for removal before the scan
                    // starts.
                    DeleteExistingDevicesNotInList(discoveryRequest.Ranges);
                }                    
            }

            // Start discovery with correlation data so we know what we were doing.
            IDictionary<string, string> correlationData = new Dictionary<string, string>();
            // Invariant culture keeps the id in plain digits so int.TryParse in the callback reads
            // it back.
            correlationData.Add(ScheduleIdKey, scheduledDiscovery.ScheduleId.ToString(CultureInfo.InvariantCulture));
            // The safe wrapper is passed so a callback exception is logged and never reaches the
            // discovery manager.
            discoveryManager.StartScheduled(correlationData, discoveryRequest, SafeScheduleDiscoveryCallback);
        }

        /// <summary>
        /// calculates the nextRun based on the recurrence
        /// </summary>
        internal static DateTime? CalculateNextRunTime(DateTime lastRun, DiscoveryRecurrence recurrence)
        {
            // Null means no further run; unknown and one-off recurrences fall through with null.
            DateTime? nextRun = null;
            switch (recurrence)
            {
                case DiscoveryRecurrence.Unknown:
                    break;
                case DiscoveryRecurrence.Once:
                    break;
                case DiscoveryRecurrence.FiveMinutes:
                    nextRun = lastRun.AddMinutes(5);
                    break;
                case DiscoveryRecurrence.EveryTwelveHours:
                    nextRun = lastRun.AddHours(12);
                    break;
                case DiscoveryRecurrence.Daily:
                    nextRun = lastRun.AddDays(1);
                    break;
                case DiscoveryRecurrence.EveryThreeDays:
                    nextRun = lastRun.AddDays(3);
                    break;
                case DiscoveryRecurrence.Weekly:
                    nextRun = lastRun.AddDays(7);
                    break;
                case DiscoveryRecurrence.Monthly:
                    // AddMonths clamps to the month's last day, e.g. 31 January becomes 28 or 29
                    // February.
                    nextRun = lastRun.AddMonths(1);
                    break;
                default:
                    break;
            }
            return nextRun;
        }

        /// <summary>
        /// Handles and logs an exception thrown from ScheduleDiscoveryCallback.
        /// </summary>
        internal void SafeScheduleDiscoveryCallback( IDictionary<string, string> correlationData, DiscoveryResponse discoveryResponse)
        {
            try
            {
                // All exceptions, including the argument guards of the callback, are logged here
                // and swallowed.
                ScheduleDiscoveryCallback(correlationData, discoveryResponse);
            }
            catch (Exception err)
            {
                Tracer.ErrorMsg("Exception in ScheduleDiscoveryCallback", err);
            }
        }

        /// <summary>
        /// Handles the callback from the discovery manager when we start a schedule of a
        /// discovery run.  Updates the count of discovered devices.
        /// </summary>
        private void ScheduleDiscoveryCallback(IDictionary<string, string> correlationData, DiscoveryResponse discoveryResponse)
        {
            Guard.ArgumentNotNull(correlationData, "correlationData");
            Guard.ArgumentNotNull(discoveryResponse, "discoveryResponse");
            Tracer.DebugMsg("ScheduleDiscoveryCallback: status={0}, percent={1}", null, discoveryResponse.Status, discoveryResponse.PercentComplete);

            // A response without the schedule key cannot be matched to a schedule and is only
            // logged.
            if (correlationData.Keys.Contains(ScheduleIdKey))
            {
                int scheduleId;
                string scheduleIdString = correlationData[ScheduleIdKey];
                if (int.TryParse(scheduleIdString, out scheduleId))
                {
                    // We need an update lock here to handle concurrent access to the database.
                    lock (DbUpdateLock)
                    {
                        // Don't use a nested RetrieveSchedule() call because of locking constraints
                        ScheduledDiscovery scheduledDiscovery = scheduledDiscoveryDS
                            .RetrieveDiscoveries().FirstOrDefault(d => d.ScheduleId == scheduleId);
                        if (scheduledDiscovery != null)
                        {
                            DiscoveryScheduleInfo discoveryInfo = scheduledDiscovery.Info;
                            // Only update count if we're still in process
                            if (discoveryResponse.Devices != null && discoveryResponse.StatusAsEnum() == DiscoveryResponseStatus.InProcess)
                            {
                                // Device counts are added across InProcess responses, so each
                                // response must carry only newly found devices; the count is reset
                                // to 0 when the run starts.
                                discoveryInfo.DeviceFound += discoveryResponse.Devices.Count();
                                Tracer.DebugMsg("ScheduleDiscoveryCallback update count: scheduleId={0}, count={1}",
                                    null, scheduleId, discoveryResponse.Devices.Count());
                                scheduledDiscoveryDS.UpdateInfo(scheduleId, discoveryInfo);
                            }
                            // Update elapsed time when we finish.
                            if ((discoveryResponse.PercentComplete == 100) && (discoveryResponse.StatusAsEnum() == DiscoveryResponseStatus.Completed))
                            {
                                // Measured from LastRun; if LastRun is null the elapsed time is
                                // zero.
                                discoveryInfo.ElapsedTime = DateTime.Now - (discoveryInfo.LastRun ?? DateTime.Now);
                                Tracer.DebugMsg("ScheduleDiscoveryCallback update elapsed: scheduleId={0}, elapsed={1}",
                                    null, scheduleId, discoveryInfo.ElapsedTime);
                                scheduledDiscoveryDS.UpdateInfo(scheduleId, discoveryInfo);
                            }
                        }
                        else
                        {
                            Tracer.WarningMsg("ScheduleDiscoveryCallback Missing ScheduleId: scheduleId={0}", null, scheduleId);
                        }
                    }
                }
                else
                {
                    Tracer.ErrorMsg("ScheduleDiscoveryCallback Error parsing {0} to int: scheduleId={1}", null, 
                        ScheduleIdKey, scheduleIdString);
                }
            }
            else
            {
                Tracer.ErrorMsg("ScheduleDiscoveryCallback Missing {0} in discovery correlation data", null, ScheduleIdKey);
            }
        }


        /// <summary>
        /// Send the FleetHost a list of devices to delete. This list is the list of devices we already know about (meaning that the device exists in the device datastore) that don't exist in the discovery file.
        /// </summary>
        internal void DeleteExistingDevicesNotInList(IEnumerable<DiscoveryRange> fileAddresses)
        {
            List<string> existingAddressesFromDevDS = new List<string>();
            List<KeyValuePair<string, long>> ipToSerial = new List<KeyValuePair<string, long>>();
            // Only each range's start address is compared, so a device is kept only if its address
            // equals the start of some range.
            List<string> fileAddressList = fileAddresses.Select(range => range.StartIP).ToList();

            // get all addresses from device DS
            var devices = deviceDS.RetrieveDevices();
            if (devices != null)
            {
                foreach (var dsDevice in devices)
                {
                    if (dsDevice.Addressing?.IPAddress != null)
                    {
                        existingAddressesFromDevDS.Add(dsDevice.Addressing.IPAddress);
                        if (dsDevice.DeviceIdentity?.DeviceId != null)
                        {
                            // Two stored devices may share an address, so each keeps its own
                            // entry.
                            ipToSerial.Add(new KeyValuePair<string, long>(dsDevice.Addressing.IPAddress, dsDevice.DeviceIdentity.DeviceId.Value));
                        }
                    }
                }
            }

            // List.Contains makes this a linear search per device, so the cost grows with devices
            // times ranges.
            List<string> ipsToDelete = (from addr in existingAddressesFromDevDS 
                where !fileAddressList.Contains(addr) select addr).ToList();

            if (ipsToDelete.Count > 0)
            {
                // get serials corresponding to addresses to delete
                List<long> devicesToDelete = new List<long>();
                foreach (string ip in ipsToDelete.Distinct())
                {
                    // Devices with an address but no device id are left out of the removal list.
                    foreach (long serial in ipToSerial.Where(pair => pair.Key == ip).Select(pair => pair.Value))
                    {
                        Tracer.InfoMsg("Removing device from JAM: ip={0}, deviceId={1}", null, ip, serial);
                        devicesToDelete.Add(serial);
                    }
                }
                
                Tracer.InfoMsg("Number of devices to be deleted in JAM: " + devicesToDelete.Count);

                DeleteDeviceResponse deleteDeviceResponse = new DeleteDeviceResponse
                {
                    DeviceIdsToDelete = devicesToDelete
                };
                 // Send Delete device to DDM
                responder.PostResult(new WorkResult(WorkType.DDMDeleteDevices) {Response = deleteDeviceResponse});
            }
            else
            {
                Tracer.InfoMsg("Number of devices to be deleted in JAM: 0");
            }
        }
    }
}
