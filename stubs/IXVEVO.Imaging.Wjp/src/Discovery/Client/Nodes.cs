// Stand-in for the discovery core's results and events (IXVEVO.Imaging.Wjp.Discovery.Client).
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    public enum DiscoveryResult
    {
        Complete,
        Failure,
        Stopped
    }

    public class NetworkNode
    {
        public IPAddress AddressIpv4 { get; set; }
    }

    /// <summary>A device that answered, with what it told about itself.</summary>
    public class DeviceNode : NetworkNode
    {
        public Guid GuidDiscovery { get; set; }
        public string AddressMac { get; set; }
        public string Hostname { get; set; }
        public string SerialNum { get; set; }
        public string DeviceModel { get; set; }
        public string ModellNum { get; set; }
        public string BitronicsId { get; set; }
        public string DeviceClass { get; set; }
        public string DeviceType { get; set; }
        public string DeviceManufacturer { get; set; }
        public string GdStatusId { get; set; }
        public int IpPrintPort { get; set; }
        public string NicModel { get; set; }
        public string NicVersion { get; set; }
        public string NicManufacturer { get; set; }
        public int NumPorts { get; set; }
        public string PrinterFirmwareVersion { get; set; }
        public int Port { get; set; }
        public string ResMibId { get; set; }
        public int SnmpPort { get; set; }
        public int SnmpState { get; set; }
        public int DownloadImageState { get; set; }
        public string StandardPrinterId { get; set; }
        public bool StdPrinterMib { get; set; }
        public string SysDesc { get; set; }
        public string SysName { get; set; }
        public string SysUpTime { get; set; }
        public Dictionary<string, string> ResolvedOids { get; set; }
    }

    public class EventDiscoveryDeviceResolved : Event
    {
        public DeviceNode ResolvedDeviceNode { get; set; }
    }

    public class EventDiscoveryComplete : Event
    {
        public Guid GuidDiscovery { get; set; }
        public DiscoveryResult Result { get; set; }
    }

    [Serializable]
    public class DiscoveryException : WjpException
    {
        public DiscoveryException() { }
        public DiscoveryException(string message) : base(message) { }
        public DiscoveryException(string message, Exception inner) : base(message, inner) { }
        protected DiscoveryException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
