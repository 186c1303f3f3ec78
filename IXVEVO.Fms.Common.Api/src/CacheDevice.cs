using System;

namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// A device as the cloud's device cache holds it (GET /ProxyAPI/DeviceCache) and as the
    /// connector caches it: identity, addressing, credentials, what discovery found and the
    /// licence and data-collection states the cloud reports.
    /// </summary>
    public class CacheDevice
    {
        /// <summary>
        /// Empty device; every field stays null or false until set.
        /// </summary>
        public CacheDevice()
        {
        }

        /// <summary>
        /// Copies every field one by one, so a property added to the class must also be added here
        /// or copies will lose it. A null source gives a device with all defaults instead of
        /// throwing.
        /// </summary>
        public CacheDevice(CacheDevice device)
        {
            if (device == null)
            {
                return;
            }

            Addressing = device.Addressing;
            DeviceIdentity = device.DeviceIdentity;
            DeviceCredentials = device.DeviceCredentials;
            MacAddress = device.MacAddress;
            Manufacturer = device.Manufacturer;
            IsActiveDevice = device.IsActiveDevice;
            IsAmvDevice = device.IsAmvDevice;
            OcvStatus = device.OcvStatus;
            IsMsku = device.IsMsku;
            Mcid = device.Mcid;
            FirmwareVersion = device.FirmwareVersion;
            FirmwareDateCode = device.FirmwareDateCode;
            NicModel = device.NicModel;
            NicVersion = device.NicVersion;
            LastCommTime = device.LastCommTime;
            MskuLicenseResult = device.MskuLicenseResult;
            MskuExpiration = device.MskuExpiration;
            MskuLicenseTimestamp = device.MskuLicenseTimestamp;
            EliteLicenseResult = device.EliteLicenseResult;
            EliteLicenseExpiration = device.EliteLicenseExpiration;
            EliteLicenseTimestamp = device.EliteLicenseTimestamp;
            EnhancedTelemetryDataLicenseResult = device.EnhancedTelemetryDataLicenseResult;
            EnhancedTelemetryDataLicenseExpiration = device.EnhancedTelemetryDataLicenseExpiration;
            EnhancedTelemetryDataLicenseTimestamp = device.EnhancedTelemetryDataLicenseTimestamp;
            EnhancedServiceMessagingLicenseResult = device.EnhancedServiceMessagingLicenseResult;
            EnhancedServiceMessagingLicenseExpiration = device.EnhancedServiceMessagingLicenseExpiration;
            EnhancedServiceMessagingLicenseTimestamp = device.EnhancedServiceMessagingLicenseTimestamp;
            DataCollectionResult = device.DataCollectionResult;
            DataCollectionTimestamp = device.DataCollectionTimestamp;
            DataCollectionLastSuccess = device.DataCollectionLastSuccess;
        }

        /// <summary>
        /// Takes only addressing, identity and credentials; a null identifier leaves them null.
        /// Discovery, licence and data-collection fields stay unset.
        /// </summary>
        public CacheDevice(DeviceIdentifier identifier)
        {
            if (identifier != null)
            {
                Addressing = identifier.Addressing;
                DeviceIdentity = identifier.DeviceIdentity;
                DeviceCredentials = identifier.DeviceCredentials;
            }
        }

        /// <summary>
        /// The device as discovery found it, under the cloud id and with the credentials of the
        /// identifier it was looked up with.
        /// </summary>
        public CacheDevice(DeviceIdentifier identifier, DiscoveredDevice discoveredDevice)
        {
            // identifier may be null, which leaves the credentials and DeviceId null;
            // discoveredDevice must not be null, because its fields are read directly.
            DeviceCredentials = identifier?.DeviceCredentials;
            // The cloud id comes from the identifier, while model and serial come from what
            // discovery read.
            DeviceIdentity = new DeviceIdentity
            {
                DeviceId = identifier?.DeviceIdentity?.DeviceId,
                ModelName = discoveredDevice.ModelName,
                SerialNumber = discoveredDevice.SerialNumber
            };
            Addressing = new Addressing
            {
                HostName = discoveredDevice.HostName,
                IPAddress = discoveredDevice.IPAddress,
                VerifiedHostName = discoveredDevice.VerifiedHostName,
                UseHostName = discoveredDevice.UseHostName
            };
            MacAddress = discoveredDevice.MacAddress;
            Manufacturer = discoveredDevice.Manufacturer;
            IsMsku = discoveredDevice.IsMsku;
            Mcid = discoveredDevice.Mcid;
            FirmwareVersion = discoveredDevice.FirmwareVersion;
            FirmwareDateCode = discoveredDevice.FirmwareDateCode;
            NicModel = discoveredDevice.NicModel;
            NicVersion = discoveredDevice.NicVersion;
            // A device that discovery has just found counts as active. The AMV flag, OCV status,
            // last communication time, licence fields and data-collection fields stay unset.
            IsActiveDevice = true;
        }

        public Addressing Addressing { get; set; }

        public DeviceIdentity DeviceIdentity { get; set; }

        public DeviceCredentials DeviceCredentials { get; set; }

        public string MacAddress { get; set; }

        public string Manufacturer { get; set; }

        public bool IsActiveDevice { get; set; }

        public bool IsAmvDevice { get; set; }

        /// <summary>
        /// The name of an <see cref="Proxy.OcvStatus"/> member.
        /// </summary>
        public string OcvStatus { get; set; }

        public bool? IsMsku { get; set; }

        public string Mcid { get; set; }

        public string FirmwareVersion { get; set; }

        public DateTime? FirmwareDateCode { get; set; }

        public string NicModel { get; set; }

        public string NicVersion { get; set; }

        public DateTime? LastCommTime { get; set; }

        public string MskuLicenseResult { get; set; }

        public DateTime? MskuExpiration { get; set; }

        public DateTime? MskuLicenseTimestamp { get; set; }

        public string EliteLicenseResult { get; set; }

        public DateTime? EliteLicenseExpiration { get; set; }

        public DateTime? EliteLicenseTimestamp { get; set; }

        public string EnhancedTelemetryDataLicenseResult { get; set; }

        public DateTime? EnhancedTelemetryDataLicenseExpiration { get; set; }

        public DateTime? EnhancedTelemetryDataLicenseTimestamp { get; set; }

        public string EnhancedServiceMessagingLicenseResult { get; set; }

        public DateTime? EnhancedServiceMessagingLicenseExpiration { get; set; }

        public DateTime? EnhancedServiceMessagingLicenseTimestamp { get; set; }

        public string DataCollectionResult { get; set; }

        public DateTime? DataCollectionTimestamp { get; set; }

        public DateTime? DataCollectionLastSuccess { get; set; }

        /// <summary>
        /// Carries only addressing, identity and credentials; every other field is left behind.
        /// </summary>
        public DeviceIdentifier ToDeviceIdentifier()
        {
            return new DeviceIdentifier { Addressing = Addressing, DeviceIdentity = DeviceIdentity, DeviceCredentials = DeviceCredentials };
        }

        /// <summary>
        /// The OCV status as its enum, Unknown when none is known.
        /// </summary>
        public OcvStatus GetOcvStatus()
        {
            Proxy.OcvStatus status;
            // Matching ignores case, and null, empty or unmatched text gives Unknown. A numeric
            // string such as "1" also parses, to the member with that value.
            return Enum.TryParse(OcvStatus, true, out status) ? status : Proxy.OcvStatus.Unknown;
        }
    }
}
