namespace IXVEVO.Fms.Connector.Ext.Web
{
    /// <summary>
    /// Request body naming the path and port of the local listener for device change callbacks.
    /// </summary>
    public class DeviceNotificationCallback
    {
        public string Path { get; set; }

        public int Port { get; set; }
    }
}
