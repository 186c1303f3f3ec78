using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// A discovery job from the cloud: IP ranges or host names to search, with the credentials
    /// and OIDs to try.
    /// </summary>
    public class DiscoveryRequest
    {
        public long? JobId { get; set; }

        public IEnumerable<DiscoveryRange> Ranges { get; set; }

        public IEnumerable<string> HostNames { get; set; }

        public int DevicesPerResult { get; set; }

        public int RouterHops { get; set; }

        public bool UseActiveDirectory { get; set; }

        public IEnumerable<DeviceCredentials> Credentials { get; set; }

        public Dictionary<string, string> Oids { get; set; }
    }

    public class DiscoveryRange
    {
        public string StartIP { get; set; }

        public string EndIP { get; set; }
    }

    /// <summary>
    /// A batch of devices a discovery job found, and how far the job has come.
    /// </summary>
    public class DiscoveryResponse
    {
        public long? JobId { get; set; }

        public int PercentComplete { get; set; }

        /// <summary>
        /// The name of a <see cref="DiscoveryResponseStatus"/> member.
        /// </summary>
        public string Status { get; set; }

        public IEnumerable<DiscoveredDevice> Devices { get; set; }

        public bool Entitle { get; set; }

        public bool ForceRestore { get; set; }

        /// <summary>
        /// The status as its enum, ignoring case; null when it names no member.
        /// </summary>
        public DiscoveryResponseStatus? StatusAsEnum()
        {
            DiscoveryResponseStatus status;
            return Enum.TryParse(Status, true, out status) ? status : (DiscoveryResponseStatus?)null;
        }

        /// <summary>
        /// The response as it may leave the connector: without the devices' IP addresses when the
        /// connector is set not to expose them.
        /// </summary>
        public DiscoveryResponse CreateIPAddressSuppressedResponse(bool suppressIPAddress)
        {
            if (!suppressIPAddress || Devices == null)
            {
                return this;
            }

            var response = (DiscoveryResponse)MemberwiseClone();
            response.Devices = Devices.Select(device => device.WithoutIPAddress()).ToList();
            return response;
        }
    }

    public enum DiscoveryResponseStatus
    {
        InProcess,
        InProgress,
        Completed,
        Failed,
        Failure,
        Running
    }

    /// <summary>
    /// What discovery learnt of one device.
    /// </summary>
    public class DiscoveredDevice
    {
        public string BitronicsId { get; set; }

        public string DeviceClass { get; set; }

        public string Manufacturer { get; set; }

        public string ModelName { get; set; }

        public string ModelNumber { get; set; }

        public string SerialNumber { get; set; }

        public string HostName { get; set; }

        public string VerifiedHostName { get; set; }

        public bool? UseHostName { get; set; }

        public string IPAddress { get; set; }

        public string MacAddress { get; set; }

        public string NicModel { get; set; }

        public string NicVersion { get; set; }

        public string FirmwareVersion { get; set; }

        public System.DateTime? FirmwareDateCode { get; set; }

        public bool? IsMsku { get; set; }

        public bool? IsColor { get; set; }

        public string Mcid { get; set; }

        public string MVDiscoveryBlob { get; set; }

        public Dictionary<string, string> Oids { get; set; }

        internal DiscoveredDevice WithoutIPAddress()
        {
            var device = (DiscoveredDevice)MemberwiseClone();
            device.IPAddress = null;
            return device;
        }
    }

    public class CancelDiscoveryRequest
    {
        public long JobId { get; set; }
    }

    public class ImportDeviceResolutionRequest
    {
        public string Hostname { get; set; }

        public string IP { get; set; }
    }

    public class ImportDeviceResolutionResponse
    {
        public bool HostnameResolutionFailed { get; set; }

        public DiscoveryResponse DiscoveryResponse { get; set; }
    }

    public class DeleteDeviceResponse
    {
        public List<long> DeviceIdsToDelete { get; set; }
    }
}
