/*
 * Handles device-cache management work items. A request that asks for flush-and-replace makes the
 * cache publish its update event; any other request is accepted and nothing is done.
 */
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    public class DeviceCacheWorkHandler : WorkHandler<DeviceCacheRequest, object>
    {
        private readonly IDeviceCache cache;

        public DeviceCacheWorkHandler(IWorkResultResponder responder, IDeviceCache cache)
            : base(responder)
        {
            this.cache = cache;
        }

        public override WorkType WorkType
        {
            get { return WorkType.MgmtDeviceCache; }
        }

        protected override Task HandleAsync(IDictionary<string, string> correlationData, DeviceCacheRequest request, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(request, "request");

            if (request.FlushAndReplaceIsRequested)
            {
                cache.PublishUpdateDeviceCacheEvent();
            }

            // The work is done synchronously, so an already completed task is returned.
            return Task.FromResult(0);
        }
    }
}
