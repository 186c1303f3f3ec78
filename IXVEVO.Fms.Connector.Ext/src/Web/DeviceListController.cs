using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Base.Web;
using IXVEVO.Fms.Connector.Ext.DeviceComm;
using IXVEVO.Fms.Connector.Ext.Persist;

namespace IXVEVO.Fms.Connector.Ext.Web
{
    /// <summary>
    /// Device listing, a refresh trigger and invalid-device lookup, all allowing anonymous access.
    /// </summary>
    [RoutePrefix("api/devices")]
    public class DeviceListController : BaseInternalController
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DeviceListController));

        private readonly IDeviceDS deviceDS;
        private readonly IDeviceCache deviceCache;
        private readonly IFmsJsonClient client;

        public DeviceListController(IDeviceDS deviceDS, IDeviceCache deviceCache, IFmsJsonClient client)
        {
            Guard.ArgumentNotNull(deviceDS, "deviceDS");
            Guard.ArgumentNotNull(deviceCache, "deviceCache");
            Guard.ArgumentNotNull(client, "client");
            this.deviceDS = deviceDS;
            this.deviceCache = deviceCache;
            this.client = client;
        }

        [Route("")]
        [AllowAnonymousAccess]
        public IEnumerable<Device> Get()
        {
            Tracer.DebugMsg("Retrieving list of devices");
            return GetDevices();
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("refresh")]
        [HttpPost]
        [AllowAnonymousAccess]
        public async void RefreshData()
        {
            Tracer.DebugMsg("Refreshing device data");
            try
            {
                await deviceCache.UpdateDevicesAsync();
            }
            catch (Exception ex)
            {
                Tracer.ErrorMsg("Unexpected exception. Could not refresh the device data", ex);
            }
        }

        private IEnumerable<Device> GetDevices()
        {
            // Reads devices from the data store, not from the cache.
            return MapCacheDeviceToDevice(deviceDS.RetrieveDevices());
        }

        private static IEnumerable<Device> MapCacheDeviceToDevice(IEnumerable<DSDevice> devices)
        {
            List<Device> result = new List<Device>();
            if (devices != null)
            {
                foreach (DSDevice device in devices)
                {
                    // Counts as having local credentials only if at least one of the four sets is
                    // non-null. An object with all four null counts as none.
                    bool hasLocalCredentials = true;
                    if (device.LocalCredentials == null)
                    {
                        hasLocalCredentials = false;
                    }
                    else if (device.LocalCredentials.SnmpV1V2Read == null &&
                             device.LocalCredentials.SnmpV1V2ReadWrite == null &&
                             device.LocalCredentials.SnmpV3 == null &&
                             device.LocalCredentials.Admin == null)
                    {
                        hasLocalCredentials = false;
                    }

                    // Addressing, DeviceIdentity and ModelName must be non-null. One device
                    // lacking them throws and fails the whole list.
                    result.Add(new Device
                    {
                        IPAddress = device.Addressing.IPAddress,
                        HostName = device.Addressing.HostName,
                        ModelName = device.DeviceIdentity.ModelName.ToUpper(CultureInfo.InvariantCulture),
                        SerialNumber = device.DeviceIdentity.SerialNumber,
                        MacAddress = device.MacAddress,
                        OcvStatus = device.OcvStatus,
                        LocalDeviceId = device.Id,
                        LocalCredentials = hasLocalCredentials,
                        IsMsku = device.IsMsku ?? false,
                        MskuExpiration = device.MskuExpiration,
                        MskuLicenseTimestamp = device.MskuLicenseTimestamp,
                        MskuLicenseResult = device.MskuLicenseResult,
                        EliteLicenseExpiration = device.EliteLicenseExpiration,
                        EliteLicenseResult = device.EliteLicenseResult,
                        EliteLicenseTimestamp = device.EliteLicenseTimestamp,
                        EnhancedTelemetryDataLicenseExpiration = device.EnhancedTelemetryDataLicenseExpiration,
                        EnhancedTelemetryDataLicenseResult = device.EnhancedTelemetryDataLicenseResult,
                        EnhancedTelemetryDataLicenseTimestamp = device.EnhancedTelemetryDataLicenseTimestamp,
                        EnhancedServiceMessagingLicenseExpiration = device.EnhancedServiceMessagingLicenseExpiration,
                        EnhancedServiceMessagingLicenseResult = device.EnhancedServiceMessagingLicenseResult,
                        EnhancedServiceMessagingLicenseTimestamp = device.EnhancedServiceMessagingLicenseTimestamp,
                        DataCollectionResult = device.DataCollectionResult,
                        DataCollectionTimestamp = device.DataCollectionTimestamp,
                        DataCollectionLastSuccess = device.DataCollectionLastSuccess,
                        LastCommTime = device.LastCommTime,
                        IsAmvDevice = device.IsAmvDevice
                    });
                }
            }

            return result;
        }

        [Route("invalidSerialNumbers")]
        [AllowAnonymousAccess]
        public async Task<IEnumerable<ProxyInvalidDevice>> GetInvalidDevices()
        {
            Tracer.InfoMsg("Retrieving list of invalid devices");
            Stopwatch stopWatch = Stopwatch.StartNew();
            List<ProxyInvalidDevice> invalidDevices = new List<ProxyInvalidDevice>();
            try
            {
                // Only FmsJsonClientException is caught, and the caller then receives an empty
                // list. Other exceptions propagate, while the elapsed seconds are logged either
                // way.
                invalidDevices = (await client.GetAsync<IEnumerable<ProxyInvalidDevice>>("/ProxyAPI/InvalidDevices")).ToList();
            }
            catch (FmsJsonClientException ex)
            {
                Tracer.ErrorMsg("Error attempting to retrieve invalid devices from JAM.", ex);
            }
            finally
            {
                Tracer.InfoMsg("Finished retrieving invalid devices. elapsed={0}", null, stopWatch.Elapsed.TotalSeconds);
                stopWatch.Stop();
            }

            return invalidDevices;
        }
    }
}
