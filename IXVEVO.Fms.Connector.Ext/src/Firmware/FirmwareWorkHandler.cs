/*
 * Runs one firmware upgrade request for one device: it reads the current version, registers and
 * locks the image in the firmware cache, downloads it, prepares the device (port 9100, remote
 * firmware upgrade, recovery mode), pushes the image and then inserts a device monitor. A
 * semaphore shared by every instance limits how many requests run these steps at once. Each
 * failing step sets a reason on the response and returns early, and the finally block posts that
 * response, unlocks the image and releases the slot. Only the path that inserts the monitor skips
 * posting a result here.
 */
namespace IXVEVO.Fms.Connector.Ext.Firmware
{

using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Api.Proxy.Firmware;
using IXVEVO.Fms.Common.Code.EventRouter;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Plugins;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.DeviceComm;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Firmware work handler
/// </summary>
public class FirmwareWorkHandler : WorkHandler<FirmwareUpgradeRequest, FirmwareUpgradeResponse>
{
    /// <summary>
    /// The tracer
    /// </summary>
    private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("FirmwareWorkHandler", typeof(FirmwareWorkHandler));

	/// <summary>
	/// The semaphore limiting concurrent firmware upgrades and the lock guarding its creation
	/// </summary>
    private static volatile SemaphoreSlim semaphore;
	/// <summary>
	/// Guards the one-time creation of the static semaphore; volatile on the field makes the
	/// double-checked test in the constructor see a semaphore built by another thread.
	/// </summary>
	private static readonly object lockObj = new Object();

	/// <summary>
	/// The firmware download
	/// </summary>
    private readonly IFirmwareDownload firmwareDownload;

	/// <summary>
	/// The firmware updater
	/// </summary>
	private readonly IFirmwareUpgrade firmwareUpgrade;

	/// <summary>
	/// The firmware upgrade utility
	/// </summary>
	private readonly IFirmwareUpgradeUtility firmwareUpgradeUtility;

	/// <summary>
	/// The firmware cache
	/// </summary>
	private readonly IFirmwareCache firmwareCache;

	/// <summary>
	/// The configuration file
	/// </summary>
	private readonly IConfigFile configFile;

	/// <summary>
	/// The connector state query
	/// </summary>
	private readonly IConnectorStateQuery connectorStateQuery;

	/// <summary>
	/// The maximum firmware upgrades default
	/// </summary>
	private const int MAX_FIRMWARE_UPGRADES_DEFAULT = 10;

	/// <summary>
	/// Initializes a new instance of the <see cref="FirmwareWorkHandler" /> class.
	/// </summary>
	/// <param name="responder">The responder.</param>
	/// <param name="firmwareDownload">The firmware download.</param>
	/// <param name="firmwareUpgrade">The firmware upgrade.</param>
	/// <param name="firmwareUpgradeUtility">The firmware upgrade utility.</param>
	/// <param name="firmwareCache">The firmware cache.</param>
	/// <param name="configFile">The configuration file.</param>
	/// <param name="connectorStateQuery">The connector state query.</param>
	/// <exception cref="System.ArgumentNullException">
	/// Thrown when a null argument is passed
	/// </exception>
	public FirmwareWorkHandler(IWorkResultResponder responder, IFirmwareDownload firmwareDownload, IFirmwareUpgrade firmwareUpgrade, IFirmwareUpgradeUtility firmwareUpgradeUtility, IFirmwareCache firmwareCache, IConfigFile configFile, IConnectorStateQuery connectorStateQuery)
        : base(responder)
    {
        Guard.ArgumentNotNull(firmwareDownload, "firmwareDownload");
        Guard.ArgumentNotNull(firmwareUpgrade, "firmwareUpgrader");
		Guard.ArgumentNotNull(firmwareUpgradeUtility, "firmwareUpgradeUtility");
		Guard.ArgumentNotNull(firmwareCache, "firmwareCache");
		Guard.ArgumentNotNull(configFile, "configFile");
		Guard.ArgumentNotNull(connectorStateQuery, "connectorStateQuery");

		this.firmwareDownload = firmwareDownload;
        this.firmwareUpgrade = firmwareUpgrade;
		this.firmwareUpgradeUtility = firmwareUpgradeUtility;
		this.firmwareCache = firmwareCache;
		this.configFile = configFile;
		this.connectorStateQuery = connectorStateQuery;

		// The semaphore is static, so only the first constructed instance sizes it from the
		// config; later instances reuse it even if the configured limit has since changed.
		if (semaphore == null)
		{
			lock (lockObj)
			{
				if (semaphore == null)
				{
					semaphore = new SemaphoreSlim(MaxConcurrentFirmwareUpgrades, MaxConcurrentFirmwareUpgrades);
				}
			}
		}
	}

	/// <summary>
	/// Gets the type of the worker.
	/// </summary>
	/// <value>
	/// The type of the worker.
	/// </value>
	public override WorkType WorkType
	{
		get { return WorkType.FirmwareUpgrade; }
	}

    /// <summary>
    /// Worker implementation.
    /// </summary>
    /// <param name="correlationData">The correlation data.</param>
    /// <param name="request">The request.</param>
    /// <param name="cancelToken">The cancel token.</param>
    /// <returns>
    /// A task
    /// </returns>
    /// <exception cref="System.ArgumentNullException">Thrown when a null argument is passed to this function</exception>
    protected override async Task HandleAsync(IDictionary<string, string> correlationData, FirmwareUpgradeRequest request, CancellationToken cancelToken)
    {
        bool failure = true;
		// Wraps the shared semaphore; the slot is taken by AcquireAsync inside the try and given
		// back in the finally block.
		var concurrentFirmwareLock = new ConcurrentLock(semaphore);

		Tracer.InfoMsg("Entering FirmwareWorkHandler - HandleAsync");

		Guard.ArgumentNotNull(request, "request");
        Guard.ArgumentNotNull(request.DeviceIdentifier, "request.DeviceIdentifier");
        Guard.ArgumentNotNull(request.FirmwareInfo, "request.FirmwareInfo");

        // Starts with Unknown versions and NotSet, so any early return posts whatever fields were
        // filled in up to that point.
        FirmwareUpgradeResponse response = new FirmwareUpgradeResponse {OriginalFWVersion = "Unknown", Reason = DeviceResultReason.NotSet, FinalFWVersion = "Unknown" };

        try
        {
            // Check for available upgrade "slots" concurrency limits
            await concurrentFirmwareLock.AcquireAsync(cancelToken);

            // IDictionary.Add throws on a key that is already present, which the catch below would
            // report as UnexpectedError.
            correlationData.Add("DeviceId", request.DeviceIdentifier.DeviceIdentity.DeviceId.ToString());

            // An upgrade of the connector blocks device firmware upgrades; the response then only
            // carries ConnectorUpgradeInProgress.
            if(connectorStateQuery.IsUpgradingConnector)
            {
                Tracer.InfoMsg("Cannot perform firmware upgrade. Connector is currently upgrading");
                response.Reason = DeviceResultReason.ConnectorUpgradeInProgress;
            }
            else
            {
                PostServerLog(correlationData, ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("FWU2", "Firmware Upgrade Request Received", "FirmwareUpgradeRequested", "InProgress", request.DeviceIdentifier));

                // Times the span from request received to download complete for the FWU3 log
                // entry.
                Stopwatch sw = new Stopwatch();
                sw.Start();

                FirmwareVersionResult firmwareResult = await firmwareUpgradeUtility.RetrieveCurrentFirmwareVersionAsync(request.DeviceIdentifier, cancelToken);

                // Any reason other than Applied ends the request before the image is registered or
                // downloaded.
                if (firmwareResult.Reason != DeviceResultReason.Applied)
                {
                    response.Reason = firmwareResult.Reason;
                    return;
                }

                response.OriginalFWVersion = firmwareResult.Version;

                // The image is registered and locked before the download so the cache holds the
                // file while this request uses it; the finally block unlocks it on every path that
                // reaches the try.
                await firmwareCache.RegisterImage(request.FirmwareInfo.ImageFileName, request.FirmwareInfo.Size, cancelToken);
                firmwareCache.LockImage(request.FirmwareInfo.ImageFileName);

                // Downloads for the same image file name share one completion source, so
                // concurrent requests for one image wait on a single download.
                Task<FirmwareImageInfo> downloadTask = firmwareDownload.DownloadFirmwareImageAsync(request.FirmwareInfo, cancelToken).Task;
                // Awaiting rethrows a faulted or canceled download into the catch below, so the
                // null check after it covers a download that completed without image info, such as
                // a file whose header could not be parsed.
                await downloadTask;
                var fwInfo = downloadTask.Result;

                if (fwInfo == null)
                {
                    if(downloadTask.Exception != null)
                    {
                        correlationData.Add("Exception", downloadTask.Exception.Message);
                    }
                    correlationData.Add("DownloadUrl", request.FirmwareInfo.SourceUrl);
                    Tracer.ErrorMsg("Failure to download the firmware image. Returning failure before setting values on the printer.", downloadTask.Exception);
                    response.Reason = DeviceResultReason.FirmwareDownloadError;
                    return;
                }

                ServerLogMessageResponse logMsg = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("FWU3", "Firmware Upgrade Download Complete", "FirmwareDownloadComplete", "InProgress", request.DeviceIdentifier);
                logMsg.Elapsed = sw.Elapsed;
                logMsg.AddCustomData("target_version", fwInfo.Version);
                logMsg.AddCustomData("image_file_name", fwInfo.ImageFileName);
                PostServerLog(correlationData, logMsg);

                // The device is prepared in a fixed order: port 9100 first, then remote firmware
                // upgrade, then recovery mode; each must return Success before the next runs.
                DeviceResultReason result = await firmwareUpgradeUtility.EnablePrinterPort9100Async(request.DeviceIdentifier, cancelToken);
                if (result != DeviceResultReason.Success)
                {
                    Tracer.WarningMsg("Failure to set port 9100 on device.");
                    response.Reason = result;
                    return;
                }

                result = await firmwareUpgradeUtility.EnableRFUAsync(request.DeviceIdentifier, cancelToken);
                if (result != DeviceResultReason.Success)
                {
                    Tracer.WarningMsg("Failure to set remote firmware upgrade on device.");
                    response.Reason = result;
                    return;
                }

                correlationData.Add("OriginalFWVersion", response.OriginalFWVersion);
                Tracer.InfoMsg("Current firmware version: " + response.OriginalFWVersion);

                logMsg = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("FWU4", "Firmware Upgrade Staged", "FirmwareUpgradeStaged", "InProgress", request.DeviceIdentifier);
                logMsg.AddCustomData("target_version", fwInfo.Version);
                logMsg.AddCustomData("image_file_name", fwInfo.ImageFileName);
                logMsg.AddCustomData("current_version", response.OriginalFWVersion);
                PostServerLog(correlationData, logMsg);

                // If recovery mode fails, the device is registered as lost with SetupLostDevice
                // before returning.
                result = await firmwareUpgradeUtility.EnableDeviceRecoveryModeAsync(request.DeviceIdentifier, cancelToken);
                if (result != DeviceResultReason.Success)
                {
                    Tracer.WarningMsg("Device is lost on the network after setting device recovery mode. Adding watcher for a week.");
                    firmwareUpgradeUtility.SetupLostDevice(request.DeviceIdentifier);
                    response.Reason = result;
                    return;
                }

                // Restarted so the FWU5 elapsed time covers only pushing the image to the device.
                sw.Restart();
                if (await UpgradeFirmwareAsync(request.DeviceIdentifier, fwInfo))
                {
                    logMsg = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("FWU5", "Firmware Upgrade Bits Pushed to Device", "FirmwareUpgradeBitsPushed", "InProgress", request.DeviceIdentifier);
                    logMsg.Elapsed = sw.Elapsed;
                    logMsg.AddCustomData("target_version", fwInfo.Version);
                    logMsg.AddCustomData("image_file_name", fwInfo.ImageFileName);
                    logMsg.AddCustomData("current_version", response.OriginalFWVersion);
                    PostServerLog(correlationData, logMsg);

                    // Success is recorded only when the monitor is inserted; that is the single
                    // place failure becomes false, so the result is not posted from this method.
                    if (firmwareUpgradeUtility.InsertDeviceMonitor(request.DeviceIdentifier, correlationData, WorkType.DeviceFirmwareUpgrade))
                    {
                        // Publishes an event that tells the reboot device monitor about the new
                        // entry.
                        ConnectorContext.EventRouter.PublishEvent(new RebootDeviceMonitorEvent());
                        failure = false;
                    }
                    else
                    {
                        Tracer.WarningMsg("Inserting a watcher since we failed to add a device monitor for this device.");
                        // Without a monitor, the device is handed to the lost-device watcher
                        // instead.
                        firmwareUpgradeUtility.SetupLostDevice(request.DeviceIdentifier);
                        response.Reason = DeviceResultReason.FailedToAddDeviceMonitor;
                    }
                }
                else
                {
                    Tracer.ErrorMsg("Failed to initialize a firmware upgrade on the device.");
                    response.Reason = DeviceResultReason.FirmwareUpgradeUnableToStart;
                    // The push did not start, so the device is reset before the failure is posted.
                    await firmwareUpgradeUtility.ResetDeviceAsync(request.DeviceIdentifier, cancelToken);
                }
            }
        }
        catch(Exception e)
        {
            Tracer.ErrorMsg("Error updating device firmware:", e);

            // A canceled request keeps the cached image, while any other exception removes it from
            // the cache before UnexpectedError is reported.
            if (cancelToken.IsCancellationRequested)
            {
                response.Reason = DeviceResultReason.TaskCanceled;
            }
            else
            {
				firmwareCache.RemoveImage(request.FirmwareInfo.ImageFileName);
				response.Reason = DeviceResultReason.UnexpectedError;
            }
        }
        finally
        {
            // Early returns leave failure true, so their reasons are posted here.
            if (failure)
            {
                Tracer.InfoMsg("Posting results to cloud for FirmwareUpgrade and then exiting.");
                PostResult(correlationData, response);
            }

			// Runs on every path after the try, including early returns that came before
			// LockImage.
			firmwareCache.UnlockImage(request.FirmwareInfo.ImageFileName);
			concurrentFirmwareLock.Release();
		}
		Tracer.InfoMsg("Exiting FirmwareWorkHandler - HandleAsync");
	}

    /// <summary>
    /// Upgrades the firmware.
    /// </summary>
    /// <param name="deviceIdentifier">The device identifier.</param>
    /// <param name="firmwareInfo">The firmware information.</param>
    /// <returns>
    /// The task
    /// </returns>
    public async Task<bool> UpgradeFirmwareAsync(DeviceIdentifier deviceIdentifier, FirmwareImageInfo firmwareInfo)
    {
        Tracer.InfoMsg("Pushing bits to device.");

        // The device address is read here and again for the stream factory; a device without
        // addressing yields a null address in both.
        FirmwareJob firmwareJob = new FirmwareJob(firmwareInfo, deviceIdentifier, null, GetIPAddress(deviceIdentifier));

        // The stream factory is given a fifteen-minute timespan for talking to the printer.
        IPrinterStreamFactory output = new PrinterStreamFactory(GetIPAddress(deviceIdentifier), TimeSpan.FromMinutes(15));
        
        // Returns whether the image was sent; HandleAsync treats false as
        // FirmwareUpgradeUnableToStart.
        bool ret = await firmwareUpgrade.SendFirmwareToDevice(firmwareJob, output);
        
        Tracer.InfoMsg("Finished pushing bits to device. ret=" + ret);

        return ret;
    }

    /// <summary>
    /// Gets the IP address of the printer.
    /// </summary>
    /// <param name="deviceIdentifier">The device identifier.</param>
    /// <returns>
    /// The printer IP address
    /// </returns>
    private static IPAddress GetIPAddress(DeviceIdentifier deviceIdentifier)
    {
        IPAddress ipAddress = null;

        // A null identifier or missing addressing returns null; an address string that does not
        // parse makes IPAddress.Parse throw a FormatException.
        if (deviceIdentifier?.Addressing != null)
        {
            ipAddress = IPAddress.Parse(deviceIdentifier.Addressing.IPAddress);
        }

        return ipAddress;
    }


    /// <summary>
    /// Gets the maximum concurrent firmware upgrades from the config.
    /// </summary>
    /// <value>
    /// The maximum concurrent firmware upgrades.
    /// </value>
    private int MaxConcurrentFirmwareUpgrades
	{
		get
		{
			int maxFirmwareUpgrades = 0;
			// Reads FirmwareUpgradeMaxConcurrent and falls back to the default text when the item
			// is absent; for example "4" gives 4 and "abc" fails to parse and gives 10.
			if (!Int32.TryParse(configFile.GetConfigItem("FirmwareUpgradeMaxConcurrent", MAX_FIRMWARE_UPGRADES_DEFAULT.ToString(CultureInfo.CurrentCulture), true),
				out maxFirmwareUpgrades))
			{
				maxFirmwareUpgrades = MAX_FIRMWARE_UPGRADES_DEFAULT;
			}

			// The value becomes both the initial and maximum count of the semaphore, so it must be
			// at least 1; SemaphoreSlim throws for a maximum of 0 or less.
			return maxFirmwareUpgrades;
		}
	}
}

}  // namespace IXVEVO.Fms.Connector.Ext.Firmware
