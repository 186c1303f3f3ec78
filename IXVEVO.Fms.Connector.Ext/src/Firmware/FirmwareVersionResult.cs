using IXVEVO.Fms.Common.Plugins;

namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    /// <summary>
    /// Get Firmware Version return object.  Wraps a DeviceResultReason and
    /// adds the requested firmware version if successful.
    /// </summary>
    public class FirmwareVersionResult
    {
        /// <summary>
        /// Standard device result reason for setting the status.
        /// </summary>
        public DeviceResultReason Reason { get; set; }

        /// <summary>
        /// Optional, string containing the firmware version if successful.
        /// </summary>
        public string Version { get; set; }
    }
}
