/*
 * Holds the overall result state of a device response together with its per-item responses.
 */
namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using IXVEVO.Fms.Common.Plugins;

    public class ResolvedDeviceResponse
    {
        private readonly Collection<DeviceItemResponse> deviceItemResponses = new Collection<DeviceItemResponse>();

        public DeviceResultState DeviceResultState { get; set; } = new DeviceResultState();

        /// <summary>
        /// Exposes the one backing collection, so callers add items to it directly; it is never
        /// null.
        /// </summary>
        public ICollection<DeviceItemResponse> DeviceItemResponses => deviceItemResponses;
    }
}
