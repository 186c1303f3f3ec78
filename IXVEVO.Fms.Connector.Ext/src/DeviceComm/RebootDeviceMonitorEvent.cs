/*
 * Event with no data of its own; subscribers react to its type alone.
 */
using IXVEVO.Fms.Common.Code.EventRouter;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    public class RebootDeviceMonitorEvent : FmsEvent
    {
        #region ctor
        public RebootDeviceMonitorEvent()
        {
        }
        #endregion ctor
    }
}
