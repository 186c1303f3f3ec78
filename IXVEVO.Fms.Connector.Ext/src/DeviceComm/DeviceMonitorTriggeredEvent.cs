/*
 * Router event that stores the cid passed in under the key "cid" and carries a Status string.
 */
using IXVEVO.Fms.Common.Code.EventRouter;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    public class DeviceMonitorTriggeredEvent : FmsEvent
    {
        public string Status { get; set; }

        public DeviceMonitorTriggeredEvent(string cid) 
        { 
            this["cid"] = cid;
        }
    }
}
