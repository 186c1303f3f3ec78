/*
 * Prepares a device for a firmware upgrade and restores it afterwards by reading and writing
 * single named configuration items through the device work executor, keeping original values in
 * the device data store. Each enable method first sends a Get for one item and treats a missing
 * state or a "not supported" reason as Success. It sends a Set only when the current value
 * differs, case-insensitively, from the target. For port 9100 and RFU the original value goes to
 * the store before the Set, and the reset methods later read the stored device record to decide
 * whether to write "False" back. Firmware version retrieval, recovery mode and reboot monitor
 * insertion complete the flow, and two private helpers build every request with exactly one config
 * item.
 */
namespace IXVEVO.Fms.Connector.Ext.Firmware
{
  using Common.Api.Proxy;
  using Base;
  using Common.Diagnostic;
  using Common.Plugins;
  using Common.Utility;
  using DeviceComm;
  using Persist;
  using System;
  using System.Collections.Generic;
  using System.Threading;
  using System.Threading.Tasks;

  /// <summary>
  /// Firmware Upgrade Utility class meant to apply all functionality towards firmware upgrades
  /// </summary>
  public class FirmwareUpgradeUtility : IFirmwareUpgradeUtility
  {
    /// <summary>
    /// Device record store: it is read and updated by the reset methods and takes the saved
    /// original values, lost-device setup and reboot monitor records.
    /// </summary>
    private readonly IDeviceDS deviceDS;

    /// <summary>
    /// Sends every Get and Set request to the device; callers scan the returned ConfigItems by name
    /// rather than by position.
    /// </summary>
    private readonly IDeviceWorkExecutor deviceWorkExecutor;

    /// <summary>
    /// Source of FirmwareUpgradeTimeout, read on each monitor insert attempt and used as a number
    /// of hours.
    /// </summary>
    private readonly ICloudProxyData cloudProxyData;

    /// <summary>
    /// Config item names are sent in requests and matched against response item names with ordinal
    /// string equality, so the casing must match exactly.
    /// </summary>
    private const string PORT_9100_ENABLED = "P9100Enabled";
    private const string REMOTE_FIRMWARE_UPGRADE = "RfuEnabled";
    private const string DEVICE_FIRMWARE_VERSION = "DeviceFirmwareVersion";
    private const string DEVICE_RECOVERY_MODE = "RebootMode";

    private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("FirmwareUpgradeUtility", typeof(FirmwareUpgradeUtility));

    /// <summary>
    /// Initializes a new instance of the <see cref="FirmwareUpgradeUtility"/> class.
    /// </summary>
    /// <param name="deviceDS">The device ds.</param>
    /// <param name="deviceWorkExecutor">The device work executor.</param>
    /// <param name="cloudProxyData">The ICloudProxyData account</param>
    public FirmwareUpgradeUtility(IDeviceDS deviceDS, IDeviceWorkExecutor deviceWorkExecutor, ICloudProxyData cloudProxyData)
    {
      // Failing at construction lets every method below use the three dependencies without its own
      // null checks.
      Guard.ArgumentNotNull(deviceDS, "deviceDS");
      Guard.ArgumentNotNull(deviceWorkExecutor, "deviceWorkExecutor");
      Guard.ArgumentNotNull(cloudProxyData, "cloudProxyData");
      this.deviceDS = deviceDS;
      this.deviceWorkExecutor = deviceWorkExecutor;
      this.cloudProxyData = cloudProxyData;
    }

    /// <summary>
    /// Resets the printer port9100.
    /// </summary>
    /// <param name="deviceIdentifier">The device identifier.</param>
    /// <param name="cancelToken">cancellation token</param>
    /// <returns>true if value was reset, false otherwise</returns>
    public async Task<bool> ResetPrinterPort9100Async(DeviceIdentifier deviceIdentifier, CancellationToken cancelToken)
    {
      Tracer.DebugMsg("Entering FirmwareUpgradeUtility - ResetPrinterPort9100...");

      // The stored record, not the device, decides whether a reset is needed. Only a stored value
      // of "False", in any case, triggers the Set; a missing record, a null value or any other
      // value skips straight to returning true.
      DSDevice device = deviceDS.GetDevice(deviceIdentifier.DeviceIdentity.ModelName, deviceIdentifier.DeviceIdentity.SerialNumber);
      if (device != null && device.P9100Enabled != null && string.Equals(device.P9100Enabled, "False", StringComparison.InvariantCultureIgnoreCase))
      {
        DeviceRequest deviceRequest = CreateSetRequest(deviceIdentifier, PORT_9100_ENABLED, "False");
        DeviceResponse workResult = await this.deviceWorkExecutor.PerformDeviceWork(deviceRequest, cancelToken);
        // Only the first response item named P9100Enabled is examined. If none matches, the loop
        // ends and the method still returns true without touching the stored record.
        foreach (ConfigItemResponse configItemResponse in workResult.ConfigItems)
        {
          if (configItemResponse.Name == PORT_9100_ENABLED)
          {
            // Any state whose reason is not the text of DeviceResultReason.Applied counts as
            // failure and leaves the record at "False", so a later reset call sends the Set again.
            if (configItemResponse.State == null || configItemResponse.State.Reason == null || configItemResponse.State.Reason != DeviceResultReason.Applied.ToString())
            {
              Tracer.WarningMsg("Setting the P9100Enabled value back to its original value for device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName
                + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + " failed with reason: " + configItemResponse.State.Reason);
              return false;
            }

            // Changing the stored value to "True" after a successful restore makes later resets
            // skip this device; for example, calling ResetDeviceAsync twice sends the port Set
            // only once.
            device.P9100Enabled = "True";
            this.deviceDS.UpsertDevice(device);
            break;
          }
        }
      }

      Tracer.DebugMsg("Exiting FirmwareUpgradeUtility - ResetPrinterPort9100...");
      return true;
    }

    /// <summary>
    /// Enables the printer port9100.
    /// </summary>
    /// <param name="deviceIdentifier">The device identifier.</param>
    /// <param name="cancelToken">cancellation token</param>
    /// <returns>The result reason of enabling the port.</returns>
    public async Task<DeviceResultReason> EnablePrinterPort9100Async(DeviceIdentifier deviceIdentifier, CancellationToken cancelToken)
    {
      Tracer.InfoMsg("Enabling port 9100 for use during the upgrade.");
      Tracer.DebugMsg("Entering FirmwareUpgradeUtility - EnablePrinterPort9100...");

      // Reading first means a device already at "True" gets neither a saved original value nor a
      // Set.
      DeviceRequest deviceRequest = CreateGetRequest(deviceIdentifier, PORT_9100_ENABLED);
      DeviceResponse workResult = await this.deviceWorkExecutor.PerformDeviceWork(deviceRequest, cancelToken);
      foreach (ConfigItemResponse configItemResponse in workResult.ConfigItems)
      {
        if (configItemResponse.Name == PORT_9100_ENABLED)
        {
          // A missing state or reason, or the reason "NotSupportedByModel", is reported as Success
          // so the upgrade can go on without this port.
          if (configItemResponse.State == null || configItemResponse.State.Reason == null || configItemResponse.State.Reason == "NotSupportedByModel")
          {
            Tracer.InfoMsg("Exiting EnablePrinterPort9100 - Port9100 is not supported on this device.");
            return DeviceResultReason.Success;
          }

          // Any other reason except Applied, such as a failed read, is handed back to the caller
          // as its enum value through ReasonAsEnum.
          if (configItemResponse.State == null || configItemResponse.State.Reason == null || configItemResponse.State.Reason != DeviceResultReason.Applied.ToString())
          {
            Tracer.DebugMsg("Exiting EnablePrinterPort9100 - DeviceResultReason != Applied: " + configItemResponse.State.Reason);
            return configItemResponse.State != null ? configItemResponse.State.ReasonAsEnum() : DeviceResultReason.Unknown;
          }

          // A value that is not a string becomes null here, and null does not equal "True", so it
          // is handled like a disabled port and saved as the original.
          var printerPort9100EnabledValue = configItemResponse.Value as string;

          if (!string.Equals(printerPort9100EnabledValue, "True", StringComparison.InvariantCultureIgnoreCase))
          {
            // The original value is saved before the device is changed. If the insert reports
            // false, the method returns Failed and no Set is sent, so the device is left as it
            // was.
            bool insertSuccessful = this.deviceDS.InsertP9100EnabledValue(deviceIdentifier, printerPort9100EnabledValue);
            if (!insertSuccessful)
            {
              Tracer.DebugMsg("Exiting EnablePrinterPort9100 - Could not find inserted value: " + insertSuccessful.ToString());
              return DeviceResultReason.Failed;
            }

            DeviceRequest setDeviceRequest = CreateSetRequest(deviceIdentifier, PORT_9100_ENABLED, "True");
            DeviceResponse setWorkResult = await this.deviceWorkExecutor.PerformDeviceWork(setDeviceRequest, cancelToken);
            // An Applied result breaks out and falls through to Success; any other reason is
            // returned as its enum. If no item named P9100Enabled comes back, the loop also ends
            // and Success is returned.
            foreach (ConfigItemResponse setConfigItemResponse in setWorkResult.ConfigItems)
            {
              if (setConfigItemResponse.Name == PORT_9100_ENABLED)
              {
                if (setConfigItemResponse.State != null && setConfigItemResponse.State.Reason != null && setConfigItemResponse.State.Reason == DeviceResultReason.Applied.ToString())
                {
                  break;
                }

                Tracer.WarningMsg("Setting the P9100Enabled value to true for device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName
                  + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + " failed with reason: " + setConfigItemResponse.State.Reason);

                return setConfigItemResponse.State.ReasonAsEnum();
              }
            }
          }

          Tracer.DebugMsg("Exiting EnablePrinterPort9100: " + true.ToString());
          return DeviceResultReason.Success;
        }
      }

      // Reached only when the Get response holds no item named P9100Enabled at all.
      Tracer.DebugMsg("Exiting EnablePrinterPort9100: " + false.ToString());
      return DeviceResultReason.Unknown;
    }

    /// <summary>
    /// Enables the RFU.
    /// </summary>
    /// <param name="deviceIdentifier">The device identifier.</param>
    /// <param name="cancelToken">cancellation token</param>
    /// <returns>The result reason of enabling RFU.</returns>
    public async Task<DeviceResultReason> EnableRFUAsync(DeviceIdentifier deviceIdentifier, CancellationToken cancelToken)
    {
      Tracer.InfoMsg("Enabling remote firmware upgrade for the upgrade.");
      Tracer.DebugMsg("Entering FirmwareUpgradeUtility - EnableRFU...");

      // Follows the same Get, check, save-original and Set sequence as EnablePrinterPort9100Async,
      // applied to the RfuEnabled item.
      DeviceRequest deviceRequest = CreateGetRequest(deviceIdentifier, REMOTE_FIRMWARE_UPGRADE);
      DeviceResponse workResult = await this.deviceWorkExecutor.PerformDeviceWork(deviceRequest, cancelToken);
      foreach (ConfigItemResponse configItemResponse in workResult.ConfigItems)
      {
        if (configItemResponse.Name == REMOTE_FIRMWARE_UPGRADE)
        {
          // As with port 9100, only "NotSupportedByModel" or a missing state counts as unsupported
          // and yields Success.
          if (configItemResponse.State == null || configItemResponse.State.Reason == null || configItemResponse.State.Reason == "NotSupportedByModel")
          {
            Tracer.InfoMsg("Exiting EnableRFU - Remote Firmware Upgrade is not supported on this device.");
            return DeviceResultReason.Success;
          }

          if (configItemResponse.State == null || configItemResponse.State.Reason == null || configItemResponse.State.Reason != DeviceResultReason.Applied.ToString())
          {
            Tracer.DebugMsg("Exiting EnableRFU - DeviceResultReason != Applied: " + configItemResponse.State.Reason);
            return configItemResponse.State != null ? configItemResponse.State.ReasonAsEnum() : DeviceResultReason.Unknown;
          }

          var rfuEnabledValue = configItemResponse.Value as string;

          if (!string.Equals(rfuEnabledValue, "True", StringComparison.InvariantCultureIgnoreCase))
          {
            // The original RFU value is stored through its own insert method before the Set; a
            // false result returns Failed and leaves the device unchanged.
            bool insertSuccessful = this.deviceDS.InsertRFUEnabledValue(deviceIdentifier, rfuEnabledValue);
            if (!insertSuccessful)
            {
              Tracer.DebugMsg("Exiting EnableRFU - Could not find inserted value: " + insertSuccessful.ToString());
              return DeviceResultReason.Failed;
            }

            DeviceRequest setDeviceRequest = CreateSetRequest(deviceIdentifier, REMOTE_FIRMWARE_UPGRADE, "True");
            DeviceResponse setWorkResult = await this.deviceWorkExecutor.PerformDeviceWork(setDeviceRequest, cancelToken);
            // Success is returned when the Set is Applied or when no item named RfuEnabled comes
            // back; any other reason is returned as its enum.
            foreach (ConfigItemResponse setConfigItemResponse in setWorkResult.ConfigItems)
            {
              if (setConfigItemResponse.Name == REMOTE_FIRMWARE_UPGRADE)
              {
                if (setConfigItemResponse.State != null && setConfigItemResponse.State.Reason != null && setConfigItemResponse.State.Reason == DeviceResultReason.Applied.ToString())
                {
                  break;
                }

                Tracer.WarningMsg("Setting the EnableRFU value to true for device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName
                  + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + " failed with reason: " + setConfigItemResponse.State.Reason);

                return setConfigItemResponse.State.ReasonAsEnum();
              }
            }
          }

          Tracer.DebugMsg("Exiting EnableRFU: " + true.ToString());
          return DeviceResultReason.Success;
        }
      }

      // Reached only when the Get response holds no item named RfuEnabled.
      Tracer.DebugMsg("Exiting EnableRFU: " + false.ToString());
      return DeviceResultReason.Unknown;
    }

    /// <summary>
    /// Resets the RFU.
    /// </summary>
    /// <param name="deviceIdentifier">The device identifier.</param>
    /// <param name="cancelToken">cancellation token</param>
    /// <returns>true if value was reset, false otherwise</returns>
    public async Task<bool> ResetRFUAsync(DeviceIdentifier deviceIdentifier, CancellationToken cancelToken)
    {
      Tracer.DebugMsg("Entering FirmwareUpgradeUtility - ResetRFU...");

      DSDevice device = deviceDS.GetDevice(deviceIdentifier.DeviceIdentity.ModelName, deviceIdentifier.DeviceIdentity.SerialNumber);
      // Uses the same rule as ResetPrinterPort9100Async, keyed on the stored RFUEnabled value:
      // only "False", in any case, leads to a Set, and everything else returns true at once.
      if (device != null && device.RFUEnabled != null && string.Equals(device.RFUEnabled, "False", StringComparison.InvariantCultureIgnoreCase))
      {
        DeviceRequest deviceRequest = CreateSetRequest(deviceIdentifier, REMOTE_FIRMWARE_UPGRADE, "False");
        DeviceResponse workResult = await this.deviceWorkExecutor.PerformDeviceWork(deviceRequest, cancelToken);
        foreach (ConfigItemResponse configItemResponse in workResult.ConfigItems)
        {
          if (configItemResponse.Name == REMOTE_FIRMWARE_UPGRADE)
          {
            // A non-Applied result returns false and keeps the stored "False", so a later reset
            // sends the Set again.
            if (configItemResponse.State == null || configItemResponse.State.Reason == null || configItemResponse.State.Reason != DeviceResultReason.Applied.ToString())
            {
              Tracer.WarningMsg("Setting the Remote Firmware Upgrade value back to its original value for device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName
                  + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + " failed with reason: " + configItemResponse.State.Reason);
              return false;
            }

            // After a successful restore the record is marked "True", so repeated reset calls send
            // nothing more for RFU.
            device.RFUEnabled = "True";
            this.deviceDS.UpsertDevice(device);
            break;
          }
        }
      }

      Tracer.DebugMsg("Exiting FirmwareUpgradeUtility - ResetRFU...");
      return true;
    }

    /// <summary>
    /// Performs all lost device setup instructions
    /// </summary>
    /// <param name="deviceIdentifier">The device identifier.</param>
    /// <returns>true if lost device is set up, false otherwise</returns>
    public bool SetupLostDevice(DeviceIdentifier deviceIdentifier)
    {
      Tracer.DebugMsg("Entering FirmwareUpgradeUtility - SetupLostDevice...");

      // Delegates entirely to the data store; the result is returned unchanged, and no device
      // request is sent.
      bool setupLostDeviceSuccessful = this.deviceDS.SetupLostDevice(deviceIdentifier);

      Tracer.DebugMsg("Exiting FirmwareUpgradeUtility - SetupLostDevice...");
      return setupLostDeviceSuccessful;
    }

    /// <summary>
    /// Removes the device monitor.
    /// </summary>
    /// <param name="deviceIdentifier">The device identifier.</param>
    /// <returns>true if monitor is removed, false otherwise.</returns>
    public bool RemoveDeviceMonitor(DeviceIdentifier deviceIdentifier)
    {
      Tracer.DebugMsg("Entering FirmwareUpgradeUtility - RemoveDeviceMonitor...");

      // Delegates entirely to the data store and sends nothing to the device.
      bool success = this.deviceDS.RemoveDeviceMonitor(deviceIdentifier);

      Tracer.DebugMsg("Exiting FirmwareUpgradeUtility - RemoveDeviceMonitor...");
      return success;
    }

    /// <summary>
    /// Retrieves the current firmware version.
    /// </summary>
    /// <param name="deviceIdentifier">The device identifier.</param>
    /// <param name="cancelToken">The cancel token.</param>
    /// <returns>The FirmwareVersionResult indicating the version of firmware and the reason to get the firmware</returns>
    public async Task<FirmwareVersionResult> RetrieveCurrentFirmwareVersionAsync(DeviceIdentifier deviceIdentifier, CancellationToken cancelToken)
    {
      Tracer.InfoMsg("Retrieving the current firmware version before the upgrade.");
      Tracer.DebugMsg("Entering FirmwareUpgradeUtility - RetrieveCurrentFirmwareVersion...");

      // Defaults returned when no item named DeviceFirmwareVersion comes back: an empty version
      // with reason Unknown.
      string version = "";
      var reasonValue = DeviceResultReason.Unknown;

      DeviceRequest deviceRequest = CreateGetRequest(deviceIdentifier, DEVICE_FIRMWARE_VERSION);
      DeviceResponse workResult = await this.deviceWorkExecutor.PerformDeviceWork(deviceRequest, cancelToken);
      foreach (ConfigItemResponse configItemResponse in workResult.ConfigItems)
      {
        if (configItemResponse.Name == DEVICE_FIRMWARE_VERSION)
        {
          // A read that is not Applied sets the version to the text "Unknown". The reason comes
          // from ReasonAsEnum, or stays Unknown when the state is null.
          if (configItemResponse.State == null || configItemResponse.State.Reason == null || configItemResponse.State.Reason != DeviceResultReason.Applied.ToString())
          {
            version = "Unknown";
            reasonValue = configItemResponse.State != null ? configItemResponse.State.ReasonAsEnum() : reasonValue;
            break;
          }

          // A value that is not a string yields a null version, even though the reason is reported
          // as Applied.
          version = configItemResponse.Value as string;
          reasonValue = DeviceResultReason.Applied;
          break;
        }
      }

      Tracer.DebugMsg("Exiting FirmwareUpgradeUtility - RetrieveCurrentFirmwareVersion...");
      return new FirmwareVersionResult()
      {
        Reason = reasonValue,
        Version = version
      };
    }

    /// <summary>
    /// Enables the device recovery mode.
    /// </summary>
    /// <param name="deviceIdentifier">The device identifier.</param>
    /// <param name="cancelToken">The cancel token.</param>
    /// <returns>The result reason of setting recovery mode.</returns>
    public async Task<DeviceResultReason> EnableDeviceRecoveryModeAsync(DeviceIdentifier deviceIdentifier, CancellationToken cancelToken)
    {
      Tracer.InfoMsg("Attempting to set the device into recovery mode to do the firmware upgrade.");
      Tracer.DebugMsg("Entering FirmwareUpgradeUtility - EnableDeviceRecoveryMode...");

      DeviceRequest deviceRequest = CreateGetRequest(deviceIdentifier, DEVICE_RECOVERY_MODE);
      DeviceResponse workResult = await this.deviceWorkExecutor.PerformDeviceWork(deviceRequest, cancelToken);
      foreach (ConfigItemResponse configItemResponse in workResult.ConfigItems)
      {
        if (configItemResponse.Name == DEVICE_RECOVERY_MODE)
        {
          // Both "NotSupportedByModel" and "NotSupportedByFirmware" count as Success here, while
          // the port and RFU methods accept only the model reason.
          if (configItemResponse.State == null || configItemResponse.State.Reason == null ||
            configItemResponse.State.Reason == "NotSupportedByModel" || configItemResponse.State.Reason == "NotSupportedByFirmware")
          {
            Tracer.InfoMsg("Exiting EnableDeviceRecoveryMode - Device Recovery Mode is not supported on this device.");
            return DeviceResultReason.Success;
          }

          // Any remaining reason other than Applied is returned to the caller as its enum value.
          if (configItemResponse.State == null || configItemResponse.State.Reason == null || configItemResponse.State.Reason != DeviceResultReason.Applied.ToString())
          {
            Tracer.DebugMsg("Exiting EnableDeviceRecoveryMode - DeviceResultReason != Applied: " + configItemResponse.State.Reason);
            return configItemResponse.State != null ? configItemResponse.State.ReasonAsEnum() : DeviceResultReason.Unknown;
          }

          // The Set is sent only when the current value is not "Recovery" in any case. No original
          // value is saved, and no reset method in this class restores RebootMode.
          if (!string.Equals(configItemResponse.Value as string, "Recovery", StringComparison.InvariantCultureIgnoreCase))
          {
            DeviceRequest setDeviceRequest = CreateSetRequest(deviceIdentifier, DEVICE_RECOVERY_MODE, "Recovery");
            DeviceResponse setWorkResult = await this.deviceWorkExecutor.PerformDeviceWork(setDeviceRequest, cancelToken);
            // A Set that is not Applied returns its reason right away, skipping the wait below.
            foreach (ConfigItemResponse setConfigItemResponse in setWorkResult.ConfigItems)
            {
              if (setConfigItemResponse.Name == DEVICE_RECOVERY_MODE)
              {
                if (setConfigItemResponse.State != null && setConfigItemResponse.State.Reason != null && setConfigItemResponse.State.Reason == DeviceResultReason.Applied.ToString())
                {
                  break;
                }

                Tracer.WarningMsg("Setting the EnableDeviceRecoveryMode value to true for device with ModelName: " + deviceIdentifier.DeviceIdentity.ModelName
                  + " and IntrinsicId: " + deviceIdentifier.DeviceIdentity.SerialNumber + " failed with reason: " + setConfigItemResponse.State.Reason);

                return setConfigItemResponse.State.ReasonAsEnum();
              }
            }
            
            // After an Applied Set, or when no matching item came back, the method waits two
            // minutes before reporting Success. The wait goes through the virtual CreateDelayTask,
            // so a subclass can replace it, and cancelling the token ends the wait by cancelling
            // the task.
            await CreateDelayTask(TimeSpan.FromMinutes(2), cancelToken);
          }

          Tracer.DebugMsg("Exiting EnableDeviceRecoveryMode: " + true.ToString());
          return DeviceResultReason.Success;
        }
      }

      // Reached only when the Get response holds no item named RebootMode.
      Tracer.DebugMsg("Exiting EnableDeviceRecoveryMode: " + false.ToString());
      return DeviceResultReason.Unknown;
    }

    /// <summary>
    /// Monitors the device through reboot till the upgrade is completed.
    /// </summary>
    /// <param name="device">The device.</param>
    /// <param name="correlationData">The correlation data.</param>
    /// <param name="monitorType">The monitor type.</param>
    /// <returns>true if device monitor is inserted, false otherwise.</returns>
    public bool InsertDeviceMonitor(DeviceIdentifier device, IDictionary<string, string> correlationData, WorkType monitorType)
    {
      bool success;
      // Counts the attempts made so far. The loop makes at most 10 insert calls, back to back
      // without a pause, and stops at the first one that returns true.
      int maxRetries = 0;

      Tracer.InfoMsg("Monitoring firmwareupgrade.");
      do
      {
        // The timeout is read again on every attempt and used as hours; for example, a value of 4
        // passes a four-hour TimeSpan, together with a fixed one-minute TimeSpan, to the insert.
        int timeout = cloudProxyData.FirmwareUpgradeTimeout;

        success = this.deviceDS.InsertRebootMonitor(device, correlationData, TimeSpan.FromMinutes(1), TimeSpan.FromHours(timeout), monitorType);
        maxRetries++;
      } while (!success && maxRetries < 10);

      // The log line only reports the last attempt; the same boolean goes back to the caller.
      Tracer.InfoMsg("Inserted Device Monitor " + (success ? "successfully." : "failed."));

      return success;
    }

    /// <summary>
    /// Resets the device.
    /// </summary>
    /// <param name="deviceIdentifier">The device identifier.</param>
    /// <param name="cancelToken">The cancel token.</param>
    /// <returns>A task representing resetting the device.</returns>
    public async Task ResetDeviceAsync(DeviceIdentifier deviceIdentifier, CancellationToken cancelToken)
    {
      Tracer.DebugMsg("Resetting port 9100 if it was set.");
      Tracer.DebugMsg("Resetting remote firmware upgrade if it was set.");
      // Port 9100 is reset before RFU. The boolean results of both are discarded, so a false port
      // result does not stop the RFU reset and the caller gets no signal of it.
      await ResetPrinterPort9100Async(deviceIdentifier, cancelToken);
      await ResetRFUAsync(deviceIdentifier, cancelToken);
    }

    /// <summary>
    /// Creates the get request.
    /// </summary>
    /// <param name="deviceIdentifier">The device identifier.</param>
    /// <param name="item">The get item.</param>
    /// <returns>An instance of DeviceRequest.</returns>
    private static DeviceRequest CreateGetRequest(DeviceIdentifier deviceIdentifier, string item)
    {
      // Each request holds exactly one ConfigItem with a Get operation and no value, so a response
      // is expected to carry at most the one item that callers search for by name.
      DeviceRequest request = new DeviceRequest();
      request.DeviceIdentifier = deviceIdentifier;

      // The item name is passed in by callers, always one of the constants declared above.
      var configItems = new List<ConfigItem>
      {
        new ConfigItem()
        {
          Name = item,
          Operation = DeviceItemOperation.Get
        }
      };

      request.ConfigItems = configItems;
      return request;
    }

    /// <summary>
    /// Creates the set request.
    /// </summary>
    /// <param name="deviceIdentifier">The device identifier.</param>
    /// <param name="item">The set item.</param>
    /// <param name="value">The value to set.</param>
    /// <returns>An instance of DeviceRequest.</returns>
    private static DeviceRequest CreateSetRequest(DeviceIdentifier deviceIdentifier, string item, string value)
    {
      // Builds the same single-item request shape as CreateGetRequest, but with a Set operation
      // and the string value to write.
      DeviceRequest request = new DeviceRequest();
      request.DeviceIdentifier = deviceIdentifier;

      var configItems = new List<ConfigItem>
      {
        new ConfigItem()
        {
          Name = item,
          Operation = DeviceItemOperation.Set,
          Value = value
        }
      };

      request.ConfigItems = configItems;
      return request;
    }

    /// <summary>
    /// Creates the delay task.
    /// </summary>
    /// <param name="delay">The delay.</param>
    /// <param name="token">The token.</param>
    /// <returns>An instance of the delay task</returns>
    protected virtual Task CreateDelayTask(TimeSpan delay, CancellationToken token)
    {
      // Task.Delay completes after the given span, or ends cancelled when the token is cancelled.
      // Overriding this method changes the two-minute wait in EnableDeviceRecoveryModeAsync.
      return Task.Delay(delay, token);
    }
  }
}
