namespace IXVEVO.Fms.Connector.Ext.Web
{
    /// <summary>
    /// Response body for api/devicelisturi. True when device list URI mode is on.
    /// </summary>
    public class DeviceListUriInfo
    {
        public bool IsDeviceListUriEnabled { get; set; }
    }
}
