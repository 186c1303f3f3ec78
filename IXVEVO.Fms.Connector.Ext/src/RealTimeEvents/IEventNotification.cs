namespace IXVEVO.Fms.Connector.Ext.RealTimeEvents
{
    /// <summary>
    /// Tells the registered ISV about device events (changed devices, invalid serial numbers).
    /// </summary>
    public interface IEventNotification
    {
        void SendDeviceChangeNotification(DeviceEventInfo deviceEventInfo);
    }
}
