using System;

namespace IXVEVO.Fms.Connector.Ext.Web
{
    /// <summary>
    /// Flattened view of a stored device for the device list. LocalCredentials is only a flag that
    /// at least one credential set exists. ModelName is upper-cased, and unknown dates stay null.
    /// </summary>
    public class Device
    {
        public int LocalDeviceId { get; set; }

        public bool LocalCredentials { get; set; }

        public string HostName { get; set; }

        public string IPAddress { get; set; }

        public string ModelName { get; set; }

        public string SerialNumber { get; set; }

        public string MacAddress { get; set; }

        public string OcvStatus { get; set; }

        public bool IsMsku { get; set; }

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

        public DateTime? LastCommTime { get; set; }

        public bool IsAmvDevice { get; set; }
    }
}
