/*
 * Runs a generic device request. It resolves the target through the device cache, then either
 * returns the cache's own error or cancel response, with one config item entry per requested item,
 * or submits the request to the device manager and returns its response. A resolved device record
 * supplies the OCV status and the addressing used for the submit.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Plugins;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    public class DeviceWorkExecutor : IDeviceWorkExecutor
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DeviceWorkExecutor));
        private readonly IDeviceManager deviceManager;
        private readonly IDeviceCache deviceCache;

		public DeviceWorkExecutor(IDeviceManager deviceManager, IDeviceCache deviceCache)
        {
            Guard.ArgumentNotNull(deviceManager, nameof(deviceManager));
            Guard.ArgumentNotNull(deviceCache, nameof(deviceCache));

            this.deviceManager = deviceManager;
            this.deviceCache = deviceCache;
        }

        /// <summary>
        /// The request is submitted only when the cache state is neither Error nor Cancel.
        /// Otherwise the cache's response is returned after its ConfigItems are replaced.
        /// </summary>
        public async Task<DeviceResponse> PerformDeviceWork(DeviceRequest request, CancellationToken cancelToken)
        {
            var deviceResult = await deviceCache.ResolveDeviceAsync(request.DeviceIdentifier, cancelToken);
            var device = deviceResult.DSDevice;
            var ocvStatus = OcvStatus.Unknown;
            if (deviceResult.DeviceResponse.State.Result == DeviceResultStatus.Error.ToString() ||
                   deviceResult.DeviceResponse.State.Result == DeviceResultStatus.Cancel.ToString())
            {
                // Each requested item is echoed with the device-level result and reason. For
                // example, items "A" and "B" with state Error/X yield two entries, A Error/X and B
                // Error/X.
                deviceResult.InternalDeviceResponse.Response.ConfigItems =
                GetDeviceRequestConfigItems(request, deviceResult.DeviceResponse);

                return deviceResult.InternalDeviceResponse.Response;
            }

            if (device != null)
            {
                // The device record stores OCV status as text; it is parsed into the enum passed
                // to SubmitAsync.
                System.Enum.TryParse(device.OcvStatus, out ocvStatus);
                //Replace the ip by the one from the fleet device record
                request.DeviceIdentifier.Addressing = device.Addressing;
            }

            Tracer.DebugMsg("PerformDeviceWork before deviceManager.SubmitAsync");

            var deviceWorkResult =
                await deviceManager.SubmitAsync(request, ocvStatus, device, cancelToken);
            var response = deviceWorkResult.Response;

            Tracer.DebugMsg("PerformDeviceWork after deviceManager.SubmitAsync");
            return response;
        }

      /// <summary>
      /// Builds one ConfigItemResponse per requested config item, in request order. An empty
      /// request list yields an empty list.
      /// </summary>
      private static IEnumerable<ConfigItemResponse> GetDeviceRequestConfigItems(DeviceRequest request, DeviceResponse response)
        {
            var configItems = new List<ConfigItemResponse>();
            foreach (var configItem in request.ConfigItems)
            {
                configItems.Add(GetConfigItemResponse(configItem, response));
            }
            return configItems;
        }

        /// <summary>
        /// Only the name and the device-level state are copied; the value and operation are left
        /// unset.
        /// </summary>
        private static ConfigItemResponse GetConfigItemResponse(ConfigItem item, DeviceResponse response)
        {
            return new ConfigItemResponse()
            {
                Name = item.Name,
                State = new State()
                {
                    Result = response.State.Result,
                    Reason = response.State.Reason

                },
            };
        }
    }
}
