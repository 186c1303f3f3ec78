using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using System;
using System.Diagnostics.CodeAnalysis;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    /// <summary>
    /// The Device Result that is displayed in the results JSON.
    /// </summary>
    public class DeviceResult
    {
        public string DataCollectionResult { get; set; }

        /// <summary>
        /// The time a data collection was last attempted.
        /// </summary>
        public DateTime? DataCollectionLastUpdated { get; set; }

        /// <summary>
        /// The time a data collection was last successful.
        /// </summary>
        public DateTime? DataCollectionLastSuccess { get; set; }

        public string DiscoveryResult { get; set; }

        public DateTime? EnhancedAccessAuthorizationExpiration { get; set; }
        public string EnhancedAccessAuthorizationResult { get; set; }

        public DateTime? EnhancedAccessAuthorizationLastUpdated { get; set; }

        public string GenuineHPCartridgeStatus { get; set; }
        public string HostName { get; set; }

        /// <summary>
        /// The date/time that the device expires as HPManaged.
        /// </summary>
        public DateTime? HPManagedAuthorizationExpiration { get; set; }
        public string HPManagedAuthorizationResult { get; set; }

        /// <summary>
        /// The date/time that the device last queried as HPManaged.
        /// </summary>
        public DateTime? HPManagedAuthorizationLastUpdated { get; set; }

        /// <summary>
        /// Is the device HPManaged.
        /// </summary>
        public bool HPManagedDevice { get; set; }
        public string IPAddress { get; set; }

        /// <summary>
        /// The mac address sent up in the Asset, or null if one isn't reported.
        /// </summary>
        public string MacAddress { get; set; }

        public string ModelName { get; set; }

        /// <summary>
        /// The product number as returned in the asset doc
        /// </summary>
        public string ProductNumber { get; set; }

        /// <summary>
        /// The serial number as returned in the asset doc or via SNMP.
        /// </summary>
        public string SerialNumber { get; set; }

        public DeviceResult()
        {
        }

        /// <summary>
        /// Builds a Found entry from a cached device. Addressing and DeviceIdentity must be
        /// non-null or this throws.
        /// </summary>
        public DeviceResult(CacheDevice cacheDevice)
        {
            Guard.ArgumentNotNull(cacheDevice, nameof(cacheDevice));

            IPAddress = cacheDevice.Addressing.IPAddress;
            HostName = cacheDevice.Addressing.HostName;
            ModelName = cacheDevice.DeviceIdentity.ModelName;
            SerialNumber = cacheDevice.DeviceIdentity.SerialNumber;
            MacAddress = cacheDevice.MacAddress;
            // For AMV devices the cartridge status is reported as "NotApplicable" instead of the
            // cached OCV status.
            GenuineHPCartridgeStatus = cacheDevice.IsAmvDevice ? "NotApplicable" : cacheDevice.OcvStatus;
            DataCollectionResult = cacheDevice.DataCollectionResult;
            DataCollectionLastUpdated = cacheDevice.DataCollectionTimestamp;
            DataCollectionLastSuccess = cacheDevice.DataCollectionLastSuccess;
            DiscoveryResult = DeviceDiscoveryResult.Found.ToString();
            // An unknown managed state, null in the cache, is reported as not managed.
            HPManagedDevice = cacheDevice.IsMsku ?? false;
            HPManagedAuthorizationExpiration = cacheDevice.MskuExpiration;
            HPManagedAuthorizationLastUpdated = cacheDevice.MskuLicenseTimestamp;
            HPManagedAuthorizationResult = cacheDevice.MskuLicenseResult;
            EnhancedAccessAuthorizationExpiration = cacheDevice.EliteLicenseExpiration;
            EnhancedAccessAuthorizationLastUpdated = cacheDevice.EliteLicenseTimestamp;
            EnhancedAccessAuthorizationResult = cacheDevice.EliteLicenseResult;
        }
    }
}
