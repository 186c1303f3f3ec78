namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// One discovered device as the cloud receives it; each *Specified flag says whether its value is sent.
    /// </summary>
    public class DeviceInfo
    {
        public string BitronicsId { get; set; }

        public string DeviceClass { get; set; }

        public string DeviceManufacturer { get; set; }

        public string DeviceModel { get; set; }

        public string DeviceType { get; set; }

        public DeviceInfoDownloadImageState DownloadImageState { get; set; }

        /// <summary>
        /// Value-typed fields default to 0, false or the first enum member. Only the matching
        /// *Specified flag tells a real value from that default.
        /// </summary>
        public bool DownloadImageStateSpecified { get; set; }

        public string GdStatusId { get; set; }

        public string Hostname { get; set; }

        public bool HttpSupported { get; set; }

        public bool HttpSupportedSpecified { get; set; }

        public int IPPrintPort { get; set; }

        public bool IPPrintPortSpecified { get; set; }

        public string IPv4Address { get; set; }

        public string MACAddress { get; set; }

        public string ModelNumber { get; set; }

        public string NicManufacturer { get; set; }

        public string NicModel { get; set; }

        public string NicVersion { get; set; }

        public int NumberOfPorts { get; set; }

        public bool NumberOfPortsSpecified { get; set; }

        /// <summary>
        /// A list, not a dictionary, so a key may appear more than once.
        /// </summary>
        public DeviceInfoOidValue[] OidValueCollection { get; set; }

        public int Port { get; set; }

        public bool PortSpecified { get; set; }

        public string PrinterFirmwareVersion { get; set; }

        public string ResourceMibId { get; set; }

        public string ScannerScnModel { get; set; }

        public string SerialNumber { get; set; }

        public int SnmpPort { get; set; }

        public bool SnmpPortSpecified { get; set; }

        public DeviceInfoSnmpState SnmpState { get; set; }

        public bool SnmpStateSpecified { get; set; }

        public string StandardPrinterId { get; set; }

        public bool StandardPrinterMib { get; set; }

        public bool StandardPrinterMibSpecified { get; set; }

        public string SystemDesc { get; set; }

        public string SystemName { get; set; }
    }
}
