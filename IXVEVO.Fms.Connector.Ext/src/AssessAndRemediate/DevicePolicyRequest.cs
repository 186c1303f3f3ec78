using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Ext.AssessAndRemediate
{
    /// <summary>
    /// Input for assessing one device against a policy.
    /// </summary>
    public class DevicePolicyRequest
    {
        public DeviceRequest DevRequest { get; set; }
        public Common.Plugins.Serialization.Device Device { get; set; }     
 
        public string AssessmentCode { get; set; }
        public Environment Environment { get; set; }
         
    }
}
