/*
 * Applies a pushed list of changed devices to the in-memory device cache and announces the flagged
 * ones. An entry that arrives without credentials takes the stored device's credentials, and every
 * entry is then written to the cache. Entries marked for notification are reduced to their
 * addressing, identity and active flag. Each request sends one DeviceChanged notification carrying
 * the collected entries.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.Persist;
using IXVEVO.Fms.Connector.Ext.RealTimeEvents;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    public class DeviceChangeNotificationWorkHandler : WorkHandler<ChangedDeviceListRequest, object>
    {
        private readonly IDeviceDS deviceDS;
        private readonly IEventNotification eventNotification;
        private readonly IDeviceCache deviceCache;

        public DeviceChangeNotificationWorkHandler(IWorkResultResponder responder, IDeviceDS deviceDS, IEventNotification eventNotification, IDeviceCache deviceCache)
            : base(responder)
        {
            this.deviceDS = deviceDS;
            this.eventNotification = eventNotification;
            this.deviceCache = deviceCache;
        }

        public override WorkType WorkType
        {
            get { return WorkType.DeviceListChanged; }
        }

        protected override Task HandleAsync(IDictionary<string, string> correlationData, ChangedDeviceListRequest request, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(request, "request");
            Guard.ArgumentNotNull(request.DeviceList, "request.DeviceList");

            var deviceList = request.DeviceList;

            var devicesToNotify = new List<DeviceChangeNotificationData>();

            foreach (var changedDevice in deviceList)
            {
                // The stored device is looked up by its cloud id; a null id throws.
                var device = deviceDS.GetDeviceByCloudId(changedDevice.CacheDevice.DeviceIdentity.DeviceId.Value);
                if (device != null)
                {
                    // Keeps the stored credentials when the change omits them, so the cache update
                    // below does not drop them; credentials that are supplied replace the stored
                    // ones.
                    if(changedDevice.CacheDevice.DeviceCredentials == null)
                    {
                        changedDevice.CacheDevice.DeviceCredentials = device.DeviceCredentials;
                    }
                }
                //Add/Update our in memory cache with the changed device
                deviceCache.UpdateDevice(changedDevice.CacheDevice);

                // IsNotified is nullable; both null and false skip notification.
                if (changedDevice.IsNotified == true)
                {
                    devicesToNotify.Add(new DeviceChangeNotificationData()
                    {
                        Addressing = changedDevice.CacheDevice.Addressing,
                        DeviceIdentity = changedDevice.CacheDevice.DeviceIdentity,
                        IsActiveDevice = changedDevice.CacheDevice.IsActiveDevice
                    });
                }
            }
            // Sent even when no device was flagged, in which case the list is empty.
            var eventInfo = new DeviceEventInfo
            {
                DevicesToNotify = devicesToNotify,
                EventType = "DeviceChanged"
            };
            eventNotification.SendDeviceChangeNotification(eventInfo);
            return Task.FromResult(0);
        }
    }

    /// <summary>
    /// Trimmed view of a changed device, carried in the notification.
    /// </summary>
    public class DeviceChangeNotificationData
    {
        public Addressing Addressing { get; set; }
        public DeviceIdentity DeviceIdentity { get; set; }
        public bool? IsActiveDevice { get; set; }
    }
}
