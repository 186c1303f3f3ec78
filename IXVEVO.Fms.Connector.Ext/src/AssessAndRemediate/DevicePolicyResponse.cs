using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Plugins;

namespace IXVEVO.Fms.Connector.Ext.AssessAndRemediate
{
    /// <summary>
    /// This is used to contain the results from processing a <see cref="DevicePolicyRequest"/>.
    /// </summary>
    public class DevicePolicyResponse
    {
        /// <summary>
        /// Gets or sets the resulting status of the operation from the plugin.
        /// </summary>
        public ResultStatus Status { get; set; }

        /// <summary>
        /// The response for a <see cref="DeviceRequest"/>.
        /// </summary>
        public DeviceResponse DevResponse { get; set; }


        /// <summary>
        /// Carries the same value as the request's AssessmentCode, so a response can be matched to
        /// its request.
        /// </summary>
        public string AssessmentCode { get; set; }
        
    }
}
