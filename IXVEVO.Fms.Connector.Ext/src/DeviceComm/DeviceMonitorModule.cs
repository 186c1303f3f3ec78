/*
 * Watches devices that are rebooting or upgrading firmware, reports each outcome, and runs a daily
 * sweep over devices marked lost. StartAsync subscribes to RebootDeviceMonitorEvent, builds one
 * monitor task for each stored device that carries reboot data, and starts a background
 * lost-device loop. Each event received later repeats that scan for devices not yet monitored.
 * Every monitor polls its device through WaitOnPrinter twice, first until it reports InternalError
 * and then until it reports Success, and then posts a firmware-upgrade or restart result through
 * the responder. All loops share one cancellation source, which Stop cancels before it waits on
 * every task and completes the task that StartAsync returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Api.Proxy.Firmware;
using IXVEVO.Fms.Common.Code;
using IXVEVO.Fms.Common.Code.EventRouter;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Plugins;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.Discovery;
using IXVEVO.Fms.Connector.Ext.Firmware;
using IXVEVO.Fms.Connector.Ext.Persist;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    public class DeviceMonitorModule : IConnectorModule, IDisposable, IEventListener
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(DeviceMonitorModule));

        /// <summary>
        /// Work descriptor used to post a restart result when the device's correlation data asks
        /// for a PublishType other than "WorkType".
        /// </summary>
        private const string DeviceRestartDescriptor = "wr.device.op.devicerestart";

        private readonly IDeviceDS deviceDS;
        private readonly IDeviceManager deviceManager;
        /// <summary>
        /// Last lifecycle value set by StartAsync, Stop or the stop continuation. The Status
        /// property reports it only while the module is running.
        /// </summary>
        private ConnectorModuleStatus status = ConnectorModuleStatus.Stopped;
        /// <summary>
        /// Created by StartAsync and completed by Stop. Its task drives both Status and the task
        /// that StartAsync returns.
        /// </summary>
        private TaskCompletionSource<int> taskCompletionSource;
        /// <summary>
        /// Shared by every monitor loop, every delay and every device call. Stop cancels it, and
        /// Dispose disposes it and sets it to null.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private readonly ILocalEventRouter eventRouter;
        /// <summary>
        /// Handle kept so that Stop can unsubscribe the same subscription that StartAsync created.
        /// </summary>
        private IEventSubscription rebootSubscription;
        private readonly IDiscoveryWorkExecutor discoveryWorkExecutor;
        private readonly IFirmwareUpgradeUtility firmwareUpgradeUtility;
        private readonly IWorkResultResponder responder;

        /// <summary>
        /// Reboot device monitor tasks; indexed by device ID.
        /// </summary>
        private readonly ConcurrentDictionary<DeviceIdentifier, Task> rebootMonitorTasks;

        /// <summary>
        /// Background lost-device loop that StartAsync creates and starts, and that Stop waits on.
        /// </summary>
        private Task LostDevice;

        public DeviceMonitorModule(IDeviceDS deviceDS, 
            IDeviceManager deviceManager, 
            IDiscoveryWorkExecutor discoveryWorkExecutor,
            IFirmwareUpgradeUtility firmwareUpgradeUtility,
            IWorkResultResponder responder)
        {
            // Each dependency is checked before it is stored, so a null argument fails
            // construction rather than a later monitor.
            Guard.ArgumentNotNull(deviceDS, nameof(deviceDS));
            this.deviceDS = deviceDS;

            Guard.ArgumentNotNull(deviceManager, nameof(deviceManager));
            this.deviceManager = deviceManager;

            Guard.ArgumentNotNull(discoveryWorkExecutor, nameof(discoveryWorkExecutor));
            this.discoveryWorkExecutor = discoveryWorkExecutor;

            Guard.ArgumentNotNull(firmwareUpgradeUtility, nameof(firmwareUpgradeUtility));
            this.firmwareUpgradeUtility = firmwareUpgradeUtility;

            Guard.ArgumentNotNull(responder, nameof(responder));
            this.responder = responder;

            // The router comes from the shared connector context rather than from a constructor
            // argument.
            this.eventRouter = ConnectorContext.EventRouter;

            // A readonly field is always unset at this point, so a new dictionary is always
            // created here.
            if (rebootMonitorTasks == null)
            {
                rebootMonitorTasks = new ConcurrentDictionary<DeviceIdentifier, Task>();
            }
        }

        public ConnectorModuleStatus Status
        {
            get
            {
                // Reports the stored status only between StartAsync and the completion of its
                // task. Before the first start, and after Stop has completed the task, it reports
                // Stopped.
                if (taskCompletionSource != null && !taskCompletionSource.Task.IsCompleted)
                {
                    return status;
                }
                return ConnectorModuleStatus.Stopped;
            }
        }

        public Task StartAsync() // application auto start
        {
            tracer.InfoMsg("Starting DeviceMonitorModule.");
            status = ConnectorModuleStatus.Starting;

            // Both objects must exist before the steps below, because RebootMonitor,
            // LostDeviceMonitor and their tasks read the token from cancellationTokenSource.
            taskCompletionSource = new TaskCompletionSource<int>();
            cancellationTokenSource = new CancellationTokenSource();

            // The subscription is made before the first scan, so devices added by a later event
            // are picked up by OnEvent.
            this.rebootSubscription = eventRouter.SubscribeEvent(this, typeof(RebootDeviceMonitorEvent));

            // not waiting for the reboot monitor
            RebootMonitor();

            // lost device monitor expected to take a couple of mins before the task releases
            LostDevice = LostDeviceMonitor();
            // LostDeviceMonitor returns a task that has not been started, so it must be started
            // explicitly here.
            LostDevice.Start();

            // The returned task finishes only when Stop sets a result or an exception. The
            // continuation runs in both cases and sets the status back to Stopped.
            return taskCompletionSource.Task.ContinueWith(t =>
            {
                status = ConnectorModuleStatus.Stopped;
                tracer.InfoMsg("DeviceMonitorModule Stopped.");
            });
        }

        /// <summary>
        /// Requires StartAsync to have run first, because the subscription, the cancellation
        /// source, the lost-device task and the completion source are all created there.
        /// </summary>
        public void Stop()
        {
            tracer.InfoMsg("Stopping DeviceMonitorModule.");
            try
            {
                status = ConnectorModuleStatus.Stopping;

                // Unsubscribing before cancelling stops new events from starting monitor tasks
                // during shutdown.
                eventRouter.UnsubscribeEvent(this.rebootSubscription);

                // stop all ...
                cancellationTokenSource.Cancel();

                // Waits for every monitor to finish. Monitors catch their own errors, so they
                // normally end through the cancellation checks in WaitOnPrinter.
                Task.WaitAll(this.rebootMonitorTasks.Values.ToArray());

                Task.WaitAll(this.LostDevice);
            }
            catch (Exception ex)
            {
                tracer.WarningMsg("DeviceMonitorModule experienced an error. We may not stop correctly.", ex);
                // A failure here still completes the StartAsync task, but in the faulted state
                // instead of with 0, so the caller sees the exception.
                taskCompletionSource.SetException(ex);
                return; // success or failure, we do not catch exception for Stop method
            }

            taskCompletionSource.SetResult(0);
        }

        public void OnEvent(FmsEvent fmsEvent)
        {
            Guard.ArgumentNotNull(fmsEvent, nameof(fmsEvent));

            // Matches the exact runtime type, so events of a derived type do not trigger a rescan.
            if (fmsEvent.GetType() == typeof(RebootDeviceMonitorEvent))
            {
                tracer.DebugMsg("RebootDeviceMonitorEvent recieved.");

                this.RebootMonitor();
            }
        }

        /// <summary>
        /// Iterate through the list of devices in action and start monitoring them.
        /// This should be ran in an entire context such that is does not hold the thread.
        /// </summary>
        private void RebootMonitor()
        {
            tracer.DebugMsg("RebootMonitor Enter.");

            // Reads the current device list before the cleanup, so the dictionary check below sees
            // only monitors that are still running.
            var devicesInAction = deviceDS.RetrieveDevices();
            // Removing finished monitors first lets a device whose earlier monitor has completed
            // get a new one in this pass.
            this.CleanupMonitorTasks();

            if (devicesInAction != null)
            {
                foreach (var device in devicesInAction)
                {
                    // A device already present in the dictionary keeps its existing monitor, so
                    // repeated events never create duplicate monitors for one device.
                    if (this.rebootMonitorTasks.ContainsKey(device.ToDeviceIdentifier()))
                    {
                        // The device is already being monitored so there isn't anything to do
                        tracer.DebugMsg("Already contain a monitor task for device with DeviceId: " + device.DeviceIdentity.DeviceId + ". Not creating another monitor task.");
                        continue;
                    }

                    // Only devices with reboot data get a monitor. RebootMonitorDoWork relies on
                    // device.Reboot to choose the monitor type and to build its reply.
                    if (device.Reboot != null)
                    {
                        tracer.InfoMsg("Creating a monitor task for device with DeviceId: " + device.DeviceIdentity.DeviceId + " Interval: " + device.Reboot.Interval + " and Timeout: " + device.Reboot.Timeout);

                        try
                        {
                            // The task is created but not started. If another scan added the same
                            // device first, TryAdd returns false and this task is dropped without
                            // ever running.
                            rebootMonitorTasks.TryAdd(device.ToDeviceIdentifier(), this.RebootMonitorDoWork(device));
                        }
                        catch (Exception e)
                        {
                            tracer.CriticalMsg("Exception while creating a monitor task for device with DeviceId: " + device.DeviceIdentity.DeviceId + " Interval: " + device.Reboot.Interval + " and Timeout: " + device.Reboot.Timeout, e);
                        }
                    }
                }

                // for a brand new device monitor, start
                foreach (var pair in rebootMonitorTasks)
                {
                    // Starting only tasks in the Created state avoids calling Start again on
                    // monitors that were started by an earlier scan, which would throw.
                    if (pair.Value.Status == TaskStatus.Created)
                    {
                        pair.Value.Start();
                    }
                }

                // The second cleanup removes any monitor that has already run to completion since
                // it was started.
                CleanupMonitorTasks();
            }

            tracer.DebugMsg("RebootMonitor Exit.");
        }

        /// <summary>
        /// Method that monitors a reboot or firmware upgrade.
        /// Assumptions about upgrade:
        /// 1. The upgrade is locked to a single customer so 
        ///    that any single device won't be upgraded by multiple customers.
        /// </summary>
        private Task RebootMonitorDoWork(DSDevice device)
        {
            // The returned task is cold: RebootMonitor starts it. Its body blocks a pool thread on
            // the async local function until monitoring and reporting finish.
            Guard.ArgumentNotNull(device, nameof(device));

            return new Task(() => DoWork().GetAwaiter().GetResult());

            async Task DoWork()
            {
                tracer.InfoMsg("Monitoring the reboot of device with DeviceId: " + device.DeviceIdentity.DeviceId + ".");
                string result;
                // Stays "Unknown" unless the final device response carries a reason.
                string reason = "Unknown";
                try
                {
                    // Reads only the control-panel text. The value itself is not used; the request
                    // serves as a probe whose result status shows whether the device answers.
                    DeviceRequest deviceRequest = new DeviceRequest
                    {
                        ConfigItems = new[]
                        {
                            new ConfigItem
                            {
                                Name = "ControlPanelDisplayText",
                                Operation = DeviceItemOperation.Get
                            }
                        },
                        DeviceIdentifier = new DeviceIdentifier
                        {
                            Addressing = device.Addressing,
                            DeviceIdentity = device.DeviceIdentity
                        }
                    };

                    tracer.InfoMsg("Waiting for device to shutdown.");
                    // First phase: polls until the device reports InternalError, meaning it has
                    // gone down. For InternalError, WaitOnPrinter also gives up after a bounded
                    // number of attempts.
                    var deviceResponse = await this.WaitOnPrinter(deviceRequest, device, DeviceResultStatus.InternalError, device.Reboot.MonitorType);
                    tracer.InfoMsg("Device shutdown");

                    // Second phase: polls until the device reports Success again or the reboot
                    // timeout passes. The result and reason come only from this response; a
                    // response with no result is reported as "InternalError".
                    deviceResponse = await this.WaitOnPrinter(deviceRequest, device, DeviceResultStatus.Success, device.Reboot.MonitorType);
                    if (deviceResponse?.State?.Result != null)
                    {
                        result = deviceResponse.State.Result;
                        if (deviceResponse.State.Reason != null)
                        {
                            reason = deviceResponse.State.Reason;
                        }
                    }
                    else
                    {
                        result = "InternalError";
                    }
                }
                catch (Exception ex)
                {
                    tracer.WarningMsg("Exception caught while monitoring device with DeviceId: " + device.DeviceIdentity.DeviceId + ".", ex);
                    // Any failure during the two waits still reaches the reporting step below,
                    // with result "Exception".
                    result = "Exception";
                }

                tracer.InfoMsg("Stopping monitor for device with DeviceId: " + device.DeviceIdentity.DeviceId + " because of result: " + result + ".");

                // The whole reporting step is wrapped so that a failure while posting is logged
                // and the monitor task still completes without faulting.
                try
                {
                switch (device.Reboot.MonitorType)
                {
                    case WorkType.DeviceFirmwareUpgrade:

                        FirmwareUpgradeResponse upgradeResponse = new FirmwareUpgradeResponse();
                        upgradeResponse.OriginalFWVersion = "Unknown";
                        // Only a result of "Success" keeps the SUCCESS reason. Every other result
                        // is replaced with FIRMWARE_LOST_DEVICE in the else branch below.
                        upgradeResponse.Reason = ConvertStringToDRR(result);
                        upgradeResponse.FinalFWVersion = "Unknown";

                        // request the FW version after upgrade
                        if (upgradeResponse.Reason == DeviceResultReason.SUCCESS)
                        {
                            tracer.DebugMsg("Retrieving the current firmware version after the upgrade.");
                            upgradeResponse.FinalFWVersion = (await this.firmwareUpgradeUtility.RetrieveCurrentFirmwareVersionAsync(device.ToDeviceIdentifier(), this.cancellationTokenSource.Token)).Version;

                            // If the correlation data has no "OriginalFWVersion" entry,
                            // TryGetValue yields null, and null replaces the "Unknown"
                            // placeholder.
                            device.Reboot.CorrelationData.TryGetValue("OriginalFWVersion", out string version);
                            upgradeResponse.OriginalFWVersion = version;
                            tracer.InfoMsg("Original firmware version: " + upgradeResponse.OriginalFWVersion);
                            tracer.InfoMsg("Final firmware version: " + upgradeResponse.FinalFWVersion);

                            tracer.InfoMsg("Resetting the device back to its original state.");
                            // After a successful upgrade the device is reset through the firmware
                            // utility before the result is posted.
                            await this.firmwareUpgradeUtility.ResetDeviceAsync(device.ToDeviceIdentifier(), this.cancellationTokenSource.Token);
                        }
                        else
                        {
                            tracer.WarningMsg("Device is lost on the network after performing the firmware upgrade. Adding watcher for a week.");

                            // A device that did not come back is handed to the firmware utility's
                            // lost-device handling. The daily LostDeviceMonitor loop then tries to
                            // reset its ports.
                            this.firmwareUpgradeUtility.SetupLostDevice(device.ToDeviceIdentifier());

                            upgradeResponse.Reason = DeviceResultReason.FIRMWARE_LOST_DEVICE;
                        }

                        tracer.InfoMsg("Removing monitor for device after firmware upgrade.");
                        // The monitor record is removed whether the upgrade succeeded or not, so a
                        // later scan does not monitor this upgrade again.
                        this.firmwareUpgradeUtility.RemoveDeviceMonitor(device.ToDeviceIdentifier());

                        tracer.InfoMsg("Posting results of the firmware upgrade to the cloud.");
                        responder.PostResult(new WorkResult(WorkType.DeviceFirmwareUpgrade, device.Reboot.CorrelationData, upgradeResponse));

                        break;
                    case WorkType.DeviceRestart:
                        var deviceRestartResponse = new DeviceRestartResponse
                        {
                            DeviceId = device.DeviceIdentity.DeviceId.Value,
                            State = new State
                            {
                                Result = result,
                                Reason = reason
                            }
                        };


                        // The comparison is made against the enum name text, so the device must
                        // have reported exactly "Success".
                        if (deviceRestartResponse.State.Result == DeviceResultStatus.Success.ToString())
                        {
                            tracer.DebugMsg("Retrieving the current state after the device restart.");
                            device.Reboot.CorrelationData.TryGetValue("CustomerId", out string customerid);
                            // A missing "CustomerId" entry gives null, which Convert.ToInt32 turns
                            // into 0. Non-numeric text throws a FormatException, which the catch
                            // below logs, and then no result is posted.
                            deviceRestartResponse.CustomerId = Convert.ToInt32(customerid);
                        }
                        else
                        {
                            tracer.WarningMsg("Device is lost on the network after performing the device restart. Adding watcher.");

                            deviceDS.SetupLostDevice(device.ToDeviceIdentifier());

                            // A restart that did not end in Success is always reported with reason
                            // LOST_DEVICE, whatever reason the device gave.
                            deviceRestartResponse.State.Reason = DeviceResultReason.LOST_DEVICE.ToString();
                        }

                        tracer.InfoMsg("Removing monitor for device after device restart.");
                        this.deviceDS.RemoveDeviceMonitor(device.ToDeviceIdentifier());

                        // determine if we should publish the results based on the device restart descriptor or the work type
                        string publishType = "WorkType";
                        // With no "PublishType" entry the result is posted by work type; any other
                        // value makes it post under DeviceRestartDescriptor.
                        if (device.Reboot.CorrelationData.TryGetValue("PublishType", out string type))
                        {
                            publishType = type;
                        }

                        if (publishType == "WorkType")
                        {
                            tracer.InfoMsg($"Posting results of the device restart using WorkType. Device={deviceRestartResponse.DeviceId}, Result={deviceRestartResponse.State.Result}, Reason={deviceRestartResponse.State.Reason}");
                            responder.PostResult(new WorkResult(WorkType.DeviceRestart, device.Reboot.CorrelationData, deviceRestartResponse));
                        }
                        else
                        {
                            tracer.InfoMsg($"Posting results of the device restart using Descriptor={DeviceRestartDescriptor}. Device={deviceRestartResponse.DeviceId}, Result={deviceRestartResponse.State.Result}, Reason={deviceRestartResponse.State.Reason}");
                            responder.PostResult(new WorkResult(DeviceRestartDescriptor, device.Reboot.CorrelationData, deviceRestartResponse));
                        }
                        break;
                    default:
                        tracer.ErrorMsg("Invalid monitor type " + device.Reboot.MonitorType + " in RebootMonitorDoWork while monitoring device with DeviceId: " + device.DeviceIdentity.DeviceId);
                        break;
                }
                }
                catch (Exception ex)
                {
                    tracer.WarningMsg("Exception caught while reporting the monitor result for device with DeviceId: " + device.DeviceIdentity.DeviceId + ".", ex);
                }
            }
        }

        /// <summary>
        /// Polls the device until its result text equals deviceStatus, or until Reboot.CreateDate
        /// plus Reboot.Timeout has passed. It returns the last response, which is an empty
        /// DeviceResponse if no call succeeded.
        /// </summary>
        public async Task<DeviceResponse> WaitOnPrinter(DeviceRequest deviceRequest, DSDevice device, DeviceResultStatus deviceStatus, WorkType monitorType)
        {
            DeviceResponse deviceResponse = new DeviceResponse();
            // Status value 0 is passed unchanged on every SubmitAsync call.
            OcvStatus ocvStatus = 0;
            // Marks the start of the current ten-minute window that triggers hostname discovery.
            // It is reset after each discovery run.
            DateTime startTime = DateTime.UtcNow;
            // Counts the polls that did not match the wanted status. It only limits the loop when
            // that status is InternalError.
            int failureCount = 0;
            do
            {
                try
                {
                    // After ten minutes without a match, a hostname discovery is run, so that a
                    // device whose IP address changed during the reboot can be found again.
                    if (startTime + TimeSpan.FromMinutes(10) < DateTime.UtcNow)
                    {
                        tracer.InfoMsg("Device with IP: " + device.Addressing.IPAddress + " might be lost. Attempting a hostname discovery of the device.");

                        await this.discoveryWorkExecutor.PerformHostNameDiscoveryWork(WorkType.DeviceRetrieveInformation,
                            new Dictionary<string, string> { { "DeviceId", device.DeviceIdentity.DeviceId.ToString() } },
                            new DiscoveryRequest { HostNames = new List<string> { device.Addressing.HostName } },
                            this.cancellationTokenSource.Token);

                        // reset the start time
                        startTime = DateTime.UtcNow;
                    }

                    // Re-reads the device from the store on each pass so that the loop picks up a
                    // new address or new reboot settings. Devices without a cloud ID keep their
                    // original data.
                    if (device.DeviceIdentity.DeviceId != null)
                    {
                        tracer.DebugMsg("Attempting to update the device at IP: " + device.Addressing.IPAddress);
                        DSDevice newDevice = deviceDS.GetDeviceByCloudId(device.DeviceIdentity.DeviceId.Value);
                        if (newDevice != null)
                        {
                            // attempt to update the device if possible but fallback to what we have original received
                            if (newDevice.Reboot == null)
                            {
                                tracer.DebugMsg("Retrieved device returned a null device reboot value.");
                            }
                            else
                            {
                                tracer.DebugMsg("Successfully updated device at IP: " + device.Addressing.IPAddress);
                                // The refreshed device is used only if it carries reboot data.
                                // Reassigning changes this method's reference only; the caller
                                // keeps its own DSDevice.
                                device = newDevice;
                            }

                            // still having a null value is not supportable
                            if (device.Reboot == null)
                            {
                                tracer.DebugMsg("Current device has a null device reboot value.");
                            }
                        }
                        else
                        {
                            tracer.DebugMsg("Failed to update device at IP: " + device.Addressing.IPAddress + ". Continuing with possibly outdated information.");
                        }

                        // make sure that device does not have null reboot data
                        if (device.Reboot == null)
                        {
                            tracer.DebugMsg("The device that was returned did not have a valid reboot value.");
                            // Default monitor settings: 60000 ms poll interval, 3600000 ms
                            // timeout, and no correlation data.
                            device.Reboot = new DeviceMonitorWork(new Dictionary<string, string>(), TimeSpan.FromMinutes(1).TotalMilliseconds, TimeSpan.FromHours(1).TotalMilliseconds, monitorType);
                        }

                        // make sure that device reboot does not have bad data
                        if (device.Reboot.CreateDate == null)
                        {
                            tracer.DebugMsg("The device that was returned did not have a valid reboot create date.");
                            // A missing create date starts the timeout window now. For example,
                            // with the default one-hour timeout, polling stops about an hour
                            // later.
                            device.Reboot.CreateDate = DateTime.UtcNow;
                        }
                        // An interval or timeout below 1 ms is replaced by the one-minute or
                        // one-hour default. This keeps the delay and the loop condition
                        // meaningful.
                        if (device.Reboot.Interval < 1)
                        {
                            tracer.DebugMsg("The device that was returned did not have a valid reboot interval.");
                            device.Reboot.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
                        }
                        if (device.Reboot.Timeout < 1)
                        {
                            tracer.DebugMsg("The device that was returned did not have a valid reboot timeout");
                            device.Reboot.Timeout = TimeSpan.FromHours(1).TotalMilliseconds;
                        }
                    }

                    tracer.InfoMsg("Waiting for device at IP: " + device.Addressing.IPAddress + " to return state of " + deviceStatus);
                    var deviceMonitorResult = await deviceManager.SubmitAsync(deviceRequest, ocvStatus, device, this.cancellationTokenSource.Token);
                    deviceResponse = deviceMonitorResult.Response;

                    // A match is the only way to return a device response with the wanted status.
                    // The caller reads its result and reason.
                    if (deviceResponse?.State?.Result != null && deviceResponse.State.Result == deviceStatus.ToString())
                    {
                        tracer.InfoMsg("Device at IP: " + device.Addressing.IPAddress + " returned.");
                        break;
                    }

                    // MABEE connectors don't know how to determine restart issues - limit to 10 attempts
                    if (deviceStatus == DeviceResultStatus.InternalError
                        && failureCount > 10)
                    {
                        tracer.InfoMsg("Device is not returning a failed state after 10 attempts. Moving on.");
                        break;
                    }

                    tracer.InfoMsg("Delaying " + device.Reboot.Interval + " milliseconds before monitoring device at IP: " + device.Addressing.IPAddress + ".");

                    // An exception thrown earlier in this block skips both this increment and the
                    // delay, so the next poll starts right away.
                    failureCount++;
                    await this.CreateDelayTask(TimeSpan.FromMilliseconds(device.Reboot.Interval), this.cancellationTokenSource.Token);
                }
                // expected behavior, when we attempt to shutdown connector, the delay task thread will be cancelled
                catch (TaskCanceledException)
                {
                }
                catch (Exception e)
                {
                    if (device?.Addressing?.IPAddress != null)
                    {
                        tracer.WarningMsg("Exception caught while waiting for device with IP: " + device.Addressing.IPAddress, e);
                    }
                    else
                    {
                        tracer.WarningMsg("Exception caught while waiting for an unidentifiable device.");
                    }
                }

                // Since we probably bounced out we should check for cancellation before we check to
                // determine if we should just bounce out.
                if (this.cancellationTokenSource.IsCancellationRequested)
                {
                    tracer.InfoMsg("Cancellation requested. Exiting");
                    break;
                }
            } while (device.Reboot.CreateDate.Value.ToUniversalTime() > DateTime.UtcNow - TimeSpan.FromMilliseconds(device.Reboot.Timeout));

            return deviceResponse;
        }

        /// <summary>
        /// Moves through any available monitors and releases threads that are done.
        /// </summary>
        public void CleanupMonitorTasks()
        {
            tracer.DebugMsg("CleanupMonitorTasks Enter.");

            // Keys are collected first and removed in a second pass. Tasks that are completed,
            // faulted or cancelled all count as finished, while tasks that were never started stay
            // in the dictionary.
            List<DeviceIdentifier> completeTasks = new List<DeviceIdentifier>();

            foreach (var pair in rebootMonitorTasks)
            {
                if (pair.Value.IsCompleted)
                    completeTasks.Add(pair.Key);
            }

            foreach (var deviceId in completeTasks)
            {
                // Removal can fail only if another caller removed the same key first, which leaves
                // the same end state.
                this.rebootMonitorTasks.TryRemove(deviceId, out Task removedTask);
            }

            tracer.DebugMsg("CleanupMonitorTasks Exit.");
        }

        /// <summary>
        /// Handles monitoring lost devices.
        /// </summary>
        public Task LostDeviceMonitor()
        {
            tracer.DebugMsg("Creating LostDeviceMonitor");
            // The token is read when the task is built, so this method must be called after
            // StartAsync has created the cancellation source.
            var token = this.cancellationTokenSource.Token;
            return new Task(async () =>
            {
                // Runs one sweep per day until the token is cancelled. Cancellation during the
                // daily delay raises TaskCanceledException, which is caught below, and then this
                // check ends the loop.
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        tracer.InfoMsg("Attempting to cleanup any printers that need ports reset.");
                        var savedDevices = this.deviceDS.RetrieveDevices();
                        foreach (var device in savedDevices)
                        {
                            // For each device flagged as lost, the firmware utility is asked to
                            // reset port 9100 and then the remote firmware upgrade setting. These
                            // calls are awaited one at a time.
                            if (device.IsLost)
                            {
                                tracer.InfoMsg("Attempting to reset port 9100 for device: " + device.Addressing.HostName + ". The device could not be found using IP resolution earlier.");
                                await this.firmwareUpgradeUtility.ResetPrinterPort9100Async(device.ToDeviceIdentifier(), this.cancellationTokenSource.Token);

                                tracer.InfoMsg("Attempting to reset remote firmware upgrade for device: " + device.Addressing.HostName + ". The device could not be found using IP resolution earlier.");
                                await this.firmwareUpgradeUtility.ResetRFUAsync(device.ToDeviceIdentifier(), this.cancellationTokenSource.Token);
                            }


                            // Checked for every saved device, lost or not. The watcher is removed
                            // only when both settings read "false" in any letter case and the
                            // device has been lost for more than seven days.
                            if (device.P9100Enabled?.ToUpperInvariant() == bool.FalseString.ToUpperInvariant())
                            {
                                if (device.RFUEnabled?.ToUpperInvariant() == bool.FalseString.ToUpperInvariant())
                                {
                                    if (device.LostDeviceStartTime < DateTime.UtcNow - TimeSpan.FromDays(7))
                                    {
                                        tracer.WarningMsg("We were unable to reset the values back to their original values 7 days after a firmware upgrade. Device with serial number: " + device.DeviceIdentity.SerialNumber + " and hostname: " + device.Addressing.HostName + " could not be found.");
                                        this.deviceDS.RemoveLostDeviceWatcher(device.ToDeviceIdentifier());
                                    }
                                }
                            }
                        }

                        tracer.InfoMsg("Sleeping for 1 day.");
                        await this.CreateDelayTask(TimeSpan.FromDays(1), this.cancellationTokenSource.Token);
                    }
                    // expected behavior, when we attempt to shutdown connector, the delay task thread will be cancelled
                    catch (TaskCanceledException)
                    {
                    }
                    catch (Exception ex)
                    {
                        // After this error the loop goes round again at once, without the one-day
                        // delay, as long as the token is not cancelled.
                        tracer.WarningMsg("Exception is causing Lost Device Monitor to die.", ex);
                    }
                }

                tracer.DebugMsg("Lost Device Monitor is exiting.");
            });
        }

        /// <summary>
        /// Maps a result string to a firmware result reason: "Timeout" gives TIMEOUTNOKILL,
        /// "Success" gives SUCCESS, and any other value, including null or "Exception", gives
        /// NOTREACHABLENETWORKERROR.
        /// </summary>
        private static DeviceResultReason ConvertStringToDRR(string status)
        {
            if (status == DeviceResultStatus.Timeout.ToString())
            {
                return DeviceResultReason.TIMEOUTNOKILL;
            }

            if (status == DeviceResultStatus.Success.ToString())
            {
                return DeviceResultReason.SUCCESS;
            }

            return DeviceResultReason.NOTREACHABLENETWORKERROR;
        }

        /// <summary>
        /// This method is added for unit test to run faster.
        /// </summary>
        protected virtual Task CreateDelayTask(TimeSpan delay, CancellationToken token)
        {
            return Task.Delay(delay, token);
        }

        #region IDisposable implementation

        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Setting the field to null after disposing it makes a second Dispose call do nothing.
            if (disposing && this.cancellationTokenSource != null)
            {
                this.cancellationTokenSource.Dispose();
                this.cancellationTokenSource = null;
            }
        }

        #endregion
    }
}
