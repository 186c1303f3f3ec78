namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using Common.Api.Proxy;
    using Common.Plugins;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The public members of FirmwareUpgradeUtility, its one implementation.
    /// </summary>
    public interface IFirmwareUpgradeUtility
    {
        /// <summary>
        /// Reset methods report a bool, while the Enable methods return a DeviceResultReason.
        /// </summary>
        Task<bool> ResetPrinterPort9100Async(DeviceIdentifier deviceIdentifier, CancellationToken cancelToken);
        Task<DeviceResultReason> EnablePrinterPort9100Async(DeviceIdentifier deviceIdentifier, CancellationToken cancelToken);
        Task<DeviceResultReason> EnableRFUAsync(DeviceIdentifier deviceIdentifier, CancellationToken cancelToken);
        Task<bool> ResetRFUAsync(DeviceIdentifier deviceIdentifier, CancellationToken cancelToken);
        bool SetupLostDevice(DeviceIdentifier deviceIdentifier);
        bool RemoveDeviceMonitor(DeviceIdentifier deviceIdentifier);
        Task<FirmwareVersionResult> RetrieveCurrentFirmwareVersionAsync(DeviceIdentifier deviceIdentifier, CancellationToken cancelToken);
        Task<DeviceResultReason> EnableDeviceRecoveryModeAsync(DeviceIdentifier deviceIdentifier, CancellationToken cancelToken);
        /// <summary>
        /// Takes the correlation data and monitor work type; RemoveDeviceMonitor needs only the
        /// device.
        /// </summary>
        bool InsertDeviceMonitor(DeviceIdentifier device, IDictionary<string, string> correlationData, WorkType monitorType);
        /// <summary>
        /// The only member that returns no result.
        /// </summary>
        Task ResetDeviceAsync(DeviceIdentifier deviceIdentifier, CancellationToken cancelToken);
    }
}
