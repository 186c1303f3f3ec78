using IXVEVO.Fms.Common.Code.EventRouter;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    /// <summary>
    /// This class represents an event that indicates that the Device cache should be refreshed.
    /// </summary>
    public class UpdateDeviceCacheEvent : FmsEvent
    {
    }
}
