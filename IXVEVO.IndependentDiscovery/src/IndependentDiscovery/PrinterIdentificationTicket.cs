using System;
using System.Collections.Generic;

namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// What a discovery learned about one device.
    /// </summary>
    [Serializable]
    public class PrinterIdentificationTicket
    {
        /// <summary>
        /// [Serializable] stores each auto-property's backing field, which is named after the
        /// property. Renaming one, SytemName included, changes the serialized form.
        /// </summary>
        public Guid DiscoveryID { get; set; }
        public string IPv4Address { get; set; }
        public string MacAddress { get; set; }
        public string HostName { get; set; }
        public string SerialNumber { get; set; }
        public string ModelName { get; set; }
        public string ModelNumber { get; set; }
        public string BitronicsId { get; set; }
        public string Mcid { get; set; }
        public string DeviceClass { get; set; }
        public string DeviceType { get; set; }
        public string DeviceManufacturer { get; set; }
        public string GdStatusId { get; set; }
        /// <summary>
        /// Numeric fields are 0 when never set, so 0 can't be told apart from an unknown port or
        /// state.
        /// </summary>
        public int IpPrintPort { get; set; }
        public string NicModel { get; set; }
        public string NicVersion { get; set; }
        public string NicManufacturer { get; set; }
        public int NumberOfPorts { get; set; }
        public string PrinterFirmwareVersion { get; set; }
        public int Port { get; set; }
        public string ResourceMibId { get; set; }
        public int SnmpPort { get; set; }
        public int SnmpState { get; set; }
        public int DownloadImageState { get; set; }
        public string StandardPrinterId { get; set; }
        public bool StandardPrinterMib { get; set; }
        public string SystemDescription { get; set; }
        public string SytemName { get; set; }
        /// <summary>
        /// This is not created here: it stays null unless the producer sets it.
        /// </summary>
        public Dictionary<string, string> ResolvedOids { get; set; }
    }

    [Serializable]
    public class PrinterIdentificationTicketCollection : List<PrinterIdentificationTicket>
    {
    }
}
