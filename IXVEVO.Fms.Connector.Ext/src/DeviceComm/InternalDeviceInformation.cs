namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    /// <summary>
    /// The identity that the device reported while answering a request.
    /// </summary>
    public class InternalDeviceInformation
    {
        public string MacAddress { get; set; }

        public string ModelName { get; set; }

        public string SerialNumber { get; set; }
    }
}
