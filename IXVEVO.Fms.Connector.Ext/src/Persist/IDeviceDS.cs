namespace IXVEVO.Fms.Connector.Ext.Persist
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// The public members of DeviceDS, its one implementation.
    /// </summary>
    public interface IDeviceDS
    {
        /// <summary>
        /// Devices are looked up by int id, by model and serial, or by long cloud id.
        /// </summary>
        DSDevice GetDevice(int id);
        DSDevice GetDevice(string modelName, string serialNumber);
        DSDevice GetDeviceByCloudId(long id);
        bool UpsertDevice(DSDevice device);
        /// <summary>
        /// The single-argument upsert plus two credential flags.
        /// </summary>
        bool UpsertDevice(DSDevice device, bool useExistingCredentials, bool isDeleteCredentialsRequest);
        IReadOnlyCollection<DSDevice> RetrieveDevices();
        /// <summary>
        /// Takes an interval and timeout along with the monitor's work type.
        /// </summary>
        bool InsertRebootMonitor(DeviceIdentifier deviceIdentifier, IDictionary<string, string> correlationData, TimeSpan interval, TimeSpan timeout, WorkType monitorType);
        bool InsertP9100EnabledValue(DeviceIdentifier deviceIdentifier, string value);
        bool InsertRFUEnabledValue(DeviceIdentifier deviceIdentifier, string value);
        bool SetupLostDevice(DeviceIdentifier deviceIdentifier);
        bool RemoveDeviceMonitor(DeviceIdentifier deviceIdentifier);
        bool RemoveLostDeviceWatcher(DeviceIdentifier deviceIdentifier);
        Collection<DSDevice> RetrieveAnnouncedDevices();
        Dictionary<long, DeviceCredentials> RetrieveDevicesWithCloudCredentials();
        void RemoveDevice(DSDevice device);
        void DropCollection();
    }
}
