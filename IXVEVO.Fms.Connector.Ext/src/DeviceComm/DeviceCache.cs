namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Code.EventRouter;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Plugins;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    using IXVEVO.Fms.Connector.Ext.Persist;

    public class DeviceCache : IDeviceCache
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DeviceCache));

        private readonly IDeviceManager deviceManager;
        private readonly IDomainNameResolution domainNameResolution;
        private readonly IWorkResultResponder responder;
        private readonly ICloudProxyData cloudProxyData;
        private readonly IFmsJsonClient client;
        private readonly IEapBindingManager eapBindingManager;
        private readonly IDeviceDS deviceDS;

        private readonly ConcurrentDictionary<CacheDeviceKey, CacheDevice> cachedDevices = new ConcurrentDictionary<CacheDeviceKey, CacheDevice>();

        private const string DeviceFound = "Device found in cache.";
        private const string DeviceNotFound = "Device not found in cache.";

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceCache"/> class.
        /// </summary>
        /// <param name="deviceManager">The device manager.</param>
        /// <param name="domainNameResolution">The domain name resolution.</param>
        /// <param name="responder">The Responder</param>
        /// <param name="client">The client</param>
        /// <param name="eapBindingManager">The EAP binding manager.</param>
        /// <param name="deviceDS">the device data store</param>
        /// <param name="cloudProxyData">the cloud proxy object</param>
        public DeviceCache(IDeviceManager deviceManager, IDomainNameResolution domainNameResolution, IWorkResultResponder responder, IFmsJsonClient client, IEapBindingManager eapBindingManager, IDeviceDS deviceDS, ICloudProxyData cloudProxyData)
        {
            Guard.ArgumentNotNull(deviceManager, nameof(deviceManager));
            Guard.ArgumentNotNull(domainNameResolution, nameof(domainNameResolution));
            Guard.ArgumentNotNull(responder, nameof(responder));
            Guard.ArgumentNotNull(client, nameof(client));
            Guard.ArgumentNotNull(eapBindingManager, nameof(eapBindingManager));
            Guard.ArgumentNotNull(deviceDS, nameof(deviceDS));
            Guard.ArgumentNotNull(cloudProxyData, nameof(cloudProxyData));

            this.deviceManager = deviceManager;
            this.domainNameResolution = domainNameResolution;
            this.responder = responder;
            this.cloudProxyData = cloudProxyData;
            this.client = client;
            this.eapBindingManager = eapBindingManager;
            this.deviceDS = deviceDS;

            this.PopulateCacheFromDatabase();
        }

        /// <summary>
        /// Resolves the device in the device cache.
        /// </summary>
        /// <param name="identifier">The device to resolve.</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns>The cached device found by using the specified device identifier.</returns>
        public Task<DSDeviceResponseResult> ResolveDeviceAsync(DeviceIdentifier identifier, CancellationToken cancelToken)
        {
            return this.ResolveDeviceAsync(identifier, false, cancelToken);
        }

        /// <summary>
        /// Search the device cache for existing devices based on serial number and model.
        /// </summary>
        /// <param name="identifier">The device to resolve.</param>
        /// <param name="entitle">The entitle obligation flag</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns>
        /// The cached device found by using the specified device identifier.
        /// </returns>
        public Task<DSDeviceResponseResult> ResolveDeviceAsync(DeviceIdentifier identifier, bool entitle, CancellationToken cancelToken)
        {
            string hostName = identifier?.Addressing?.HostName;
            string ipAddress = identifier?.Addressing?.IPAddress;
            
            Tracer.InfoMsg("Entering ResolveDeviceAsync " + CreateTraceMessage(identifier));
            // Only a request with no host name and no IP address is redirected to the cached entry
            // by DeviceId; a request with any address is sent to the device as given.
            if (identifier != null && string.IsNullOrWhiteSpace(hostName) && string.IsNullOrWhiteSpace(ipAddress))
            {
                long? deviceId = identifier.DeviceIdentity?.DeviceId;
                if (deviceId != null)
                {
                    CacheDevice cachedDevice = this.GetDevice(deviceId.Value);
                    if (cachedDevice != null)
                    {
                        // The cached addressing and identity replace the empty request, so the
                        // device is reached at its last known address.
                        return this.UpdateDeviceAsync(cachedDevice.ToDeviceIdentifier(), entitle, cancelToken);
                    }
                }
            }

            // A null identifier reaches this point and UpdateDeviceAsync rejects it through the
            // guard.
            return this.UpdateDeviceAsync(identifier, entitle, cancelToken);
        }

        /// <summary>
        /// Search the device cache for existing devices based on serial number and model.
        /// </summary>
        /// <param name="deviceId">The device to resolve.</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns>
        /// The cached device found by using the specified device identifier.
        /// </returns>
        public async Task<DSDeviceResponseResult> ResolveDeviceAsync(long deviceId, CancellationToken cancelToken)
        {
            Tracer.InfoMsg("Entering ResolveDeviceAsync device={0}", deviceId);

            var cachedDevice = this.GetDevice(deviceId);
            if (cachedDevice != null)
            {
                return await this.UpdateDeviceAsync(cachedDevice.ToDeviceIdentifier(), false, cancelToken);
            }
            
            // An unknown id never goes to the device: the caller gets a Failed/AppError response
            // with detail "unexpectedNull"="cachedDevice".
            var result = new DSDeviceResponseResult()
            {
                InternalDeviceResponse = new InternalDeviceResponse()
                {
                    Response = new DeviceResponse()
                    {
                        State = new State()
                        {
                            Result = DeviceResultStatus.Failed.ToString(),
                            Reason = DeviceResultReason.AppError.ToString()
                        }
                    }
                }
            };
            result.InternalDeviceResponse.Response.State.ResultDetails.Add("unexpectedNull", "cachedDevice");
            return result;
        }

        /// <summary>
        /// Updates the device asynchronous.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="entitle">The entitle obligation flag</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns>
        /// The cached device found by using the specified device identifier.
        /// </returns>
        private async Task<DSDeviceResponseResult> UpdateDeviceAsync(DeviceIdentifier identifier, bool entitle, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(identifier, nameof(identifier));
            
            DSDeviceResponseResult dsDeviceResponseResult = new DSDeviceResponseResult();
            try
            {
                DSDevice currentDsDevice = null;
                if (identifier.DeviceIdentity != null)
                {
                    currentDsDevice = this.deviceDS.GetDevice(identifier.DeviceIdentity.ModelName, identifier.DeviceIdentity.SerialNumber);
                }

                Trace("Retrieving device data.", identifier);

                DiscoveredDeviceResponseResult discoveredDeviceResult = await this.GetDeviceDataAsync(identifier, currentDsDevice, cancelToken);
                DiscoveredDevice discoveredDevice = discoveredDeviceResult.DiscoveredDevice;
                dsDeviceResponseResult.InternalDeviceResponse = discoveredDeviceResult.InternalDeviceResponse;
                if (discoveredDevice != null)
                {
                    if (currentDsDevice == null)
                    {
                        currentDsDevice = deviceDS.GetDevice(discoveredDevice.ModelName, discoveredDevice.SerialNumber);
                    }

                    CacheDevice cacheDevice = new CacheDevice(identifier, discoveredDevice);
                    CacheDeviceKey key = this.CreateKey(cacheDevice);

                    Trace("Retrieved device data.", cacheDevice);
                    
                    if (key != null)
                    {
                        // currentDsDevice may be replaced through ref. When no stored record
                        // exists and none can be built, it stays null and the assignments below
                        // throw; the catch then returns the request's own identifier as a
                        // fallback.
                        if (this.UpdateDevice(key, cacheDevice, ref currentDsDevice))
                        {
                            TraceInfo("Posting device data to cloud.", cacheDevice);
                            this.PostDevice(discoveredDevice, entitle);
                        }
                        else
                        {
                            Trace("Data matches cached data.", cacheDevice);
                        }

                        // The stored record always takes the caller's credentials and the
                        // addressing just discovered, even when the cache reported no change.
                        currentDsDevice.DeviceCredentials = identifier.DeviceCredentials;
                        currentDsDevice.Addressing.HostName = discoveredDevice.HostName;
                        currentDsDevice.Addressing.IPAddress = discoveredDevice.IPAddress;
                        currentDsDevice.Addressing.UseHostName = discoveredDevice.UseHostName;
                        currentDsDevice.Addressing.VerifiedHostName = discoveredDevice.VerifiedHostName;
                        dsDeviceResponseResult.DSDevice = currentDsDevice;
                        return dsDeviceResponseResult;
                    }
                    
                    // do not cache device if the serialnumber is invalid just return discovered device
                    TraceInfo("Posting invalid serial number device data to cloud.", cacheDevice);
                    this.PostDevice(discoveredDevice, entitle);
                    Trace("Unable to cache device.", identifier);
                    dsDeviceResponseResult.DSDevice = new DSDevice(identifier, discoveredDevice);
                    return dsDeviceResponseResult;
                }

                Trace("Failed to retrieve device data.", identifier);
            }
            catch (Exception ex)
            {
                Trace("Failed to retrieve device data.", identifier, ex);
            }

            // Fallback for failure or an exception: the result carries the caller's addressing and
            // identity unchanged, with a copy of the credentials.
            dsDeviceResponseResult.DSDevice = new DSDevice()
            {
                Addressing = identifier.Addressing,
                DeviceCredentials = DSDevice.CopyCredentials(identifier.DeviceCredentials),
                DeviceIdentity = identifier.DeviceIdentity
            };

            // Makes sure a failed result always carries a Failed state with an AppError reason
            // instead of a null response.
            if (dsDeviceResponseResult.InternalDeviceResponse == null)
            {
                dsDeviceResponseResult.InternalDeviceResponse = ChangeDeviceResponseState(identifier, dsDeviceResponseResult.InternalDeviceResponse, DeviceResultReason.AppError, new KeyValuePair<string, string>("unexpectedNull", "deviceResponse"));
            }

            return dsDeviceResponseResult;
        }

        /// <summary>
        /// Updates the device in the device cache.
        /// </summary>
        /// <param name="device">The new device data.</param>
        public void UpdateDevice(CacheDevice device)
        {
            Guard.ArgumentNotNull(device, nameof(device));

            CacheDeviceKey key = this.CreateKey(device);
            if (key == null)
            {
                Tracer.WarningMsg(string.Format(CultureInfo.InvariantCulture, "Could not create cache key for device. Model Name: {0}, SN: {1}, MAC: {2} ", device.DeviceIdentity?.ModelName, device.DeviceIdentity?.SerialNumber, device.MacAddress));
                return;
            }

            // An inactive device is removed from both the cache and the data store; the stored
            // record is found by key, so a fresh DSDevice without cloud credentials is enough.
            if (!device.IsActiveDevice)
            {
                CacheDevice removedCachedDevice;
                this.cachedDevices.TryRemove(key, out removedCachedDevice);

                this.deviceDS.RemoveDevice(this.CreateDSDevice(device, null));
            }
            else
            {
                DSDevice dsDevice = null;
                // Treated as a cloud refresh (fromJam), so the incoming DeviceId is kept and the
                // device's own credentials become the cloud credentials.
                this.UpdateDevice(key, device, device.DeviceCredentials, ref dsDevice, true);
            }
        }

        /// <summary>
        /// Updates the device.
        /// </summary>
        /// <param name="updateRequest">The credentials to use.</param>
        /// <param name="dsDevice">The device data store device.</param>
        /// <returns>true if update was successful</returns>
        public bool UpdateDevice(DeviceCredentialsRequest updateRequest, DSDevice dsDevice)
        {
            // no request or device
            if (updateRequest == null || dsDevice == null)
            {
                return false;
            }

            // only update credentials in cache if action was upsert, cloud obtained credentials were pulled using get action
            dsDevice.CloudCredentials = updateRequest.Credentials;
            // Credentials fetched with a non-Upsert action are stored but marked so they are not
            // synced back to the cloud.
            dsDevice.DisableCloudCredentialSync = updateRequest.Action != DeviceCredentialsAction.Upsert;

            // only publish changes to FMS if credentials actually got updated in the cloud
            bool publishCredentialChanges = updateRequest.Action == DeviceCredentialsAction.Upsert;
            return this.deviceDS.UpsertDevice(dsDevice, false, publishCredentialChanges);
        }

        /// <summary>
        /// Modifies the device cache to propagate cloud changes to the device.
        /// </summary>
        /// <returns>The device.</returns>
        public async Task UpdateDevicesAsync()
        {
            try
            {
                Tracer.DebugMsg("Updating device cache from cloud.");

                // A failed cloud call throws FmsJsonClientException, which is caught below, so the
                // cache and data store keep their current contents.
                List<CacheDevice> devicesFromJam = (await this.client.GetAsync<IEnumerable<CacheDevice>>("/ProxyAPI/DeviceCache")).ToList();
                Tracer.DebugMsg("Updating {0} devices.", devicesFromJam.Count);
                var activeDevicesFromJam = devicesFromJam.Where(d => d.IsActiveDevice).ToList();

                // Removal runs before the upserts, so every cached key that is not among the
                // active cloud devices is dropped. An empty cloud list therefore clears the whole
                // cache and the matching stored records.
                this.RemoveDevicesFromCache(activeDevicesFromJam);

                foreach (var device in activeDevicesFromJam)
                {
                    CacheDeviceKey key = this.CreateKey(device);
                    // Devices without a valid key are skipped here and are also missing from the
                    // removal key list, so an earlier cached entry for such a device is removed as
                    // well.
                    if (key != null && device != null)
                    {
                        this.UpdateDeviceFromJam(key, device, device.DeviceCredentials);
                    }
                }                
            }
            catch (FmsJsonClientException exception)
            {
                Tracer.WarningMsg("Unable to update device cache from cloud.", exception);
            }
        }

        private void RemoveDevicesFromCache(IEnumerable<CacheDevice> activeDevicesFromJam)
        {
            Guard.ArgumentNotNull(activeDevicesFromJam, "managedDevicesFromJam");
            // Keys can be null here; keeping nulls in the list does not stop Contains from
            // matching the valid keys.
            var activeDeviceKeys = activeDevicesFromJam.Select(CreateKey).ToList();

            // Despite its name, this list holds the cached entries that are not active in the
            // cloud, which are the ones to remove. The snapshot is taken with ToList so entries
            // can be removed while it is enumerated.
            var devicesInCloud =  this.cachedDevices.Where(kvp => !activeDeviceKeys.Contains(kvp.Key)).ToList();
            foreach (KeyValuePair<CacheDeviceKey, CacheDevice> kvp in devicesInCloud)
            {
                CacheDevice removedCachedDevice;
                this.cachedDevices.TryRemove(kvp.Key, out removedCachedDevice);
                this.deviceDS.RemoveDevice(this.CreateDSDevice(kvp.Value, null));
            }
        }

        /// <summary>
        /// Populates the device cache from a collection of device data store devices
        /// </summary>
        public void PopulateCacheFromDatabase()
        {
            // Runs from the constructor. A null collection is treated as an empty store; a device
            // without a valid key is not loaded.
            IReadOnlyCollection<DSDevice> managedDevices = this.deviceDS.RetrieveDevices();
            if (managedDevices == null)
            {
                Tracer.InfoMsg("No devices in data store to add to device cache.");
                return;
            }

            Tracer.InfoMsg("Adding or updating {0} devices from data store to device cache.", managedDevices.Count);

            foreach (DSDevice device in managedDevices)
            {
                CacheDeviceKey key = this.CreateKey(device);

                if (key != null)
                {
                    // do not publish update event for this. just refreshing only 
                    // the cache from the datastore
                    this.cachedDevices.AddOrUpdate(key, device, (currentKey, currentDevice) =>
                    {
                        return device;
                    });
                }
            }
        }

        /// <summary>
        /// Gets the device cache devices.
        /// </summary>
        /// <returns>The devices in the device cache.</returns>
        public IEnumerable<CacheDevice> GetDevices()
        {
            return this.cachedDevices.Values;
        }

        /// <summary>
        /// Publishes a request to update the device cache.
        /// </summary>
        public void PublishUpdateDeviceCacheEvent()
        {
            ConnectorContext.EventRouter.PublishEvent(new UpdateDeviceCacheEvent());
        }

        /// <summary>
        /// Gets the cached device with the specified device identity attributes.
        /// </summary>
        /// <param name="deviceId">The id of the device to get.</param>
        /// <returns>The cached device.</returns>
        private CacheDevice GetDevice(long deviceId)
        {
            // A linear scan over the values, since the cache is keyed by model and serial/MAC and
            // not by DeviceId. With duplicate ids, whichever match is found first is returned.
            CacheDevice device = this.cachedDevices.Values.FirstOrDefault(currentKvp =>
            {
                var identity = currentKvp.DeviceIdentity;
                return identity?.DeviceId == deviceId;
            });

            if (device != null)
            {
                Trace(DeviceFound, device);
            }
            else
            {
                Trace(DeviceNotFound, deviceId);
            }

            return device;
        }

        /// <summary>
        /// Creates the specified device.
        /// </summary>
        /// <typeparam name="T">The type of object to create.</typeparam>
        /// <param name="device">The device to create from.</param>
        /// <param name="createFunc">The function to call to create the device.</param>
        /// <returns>The created device.</returns>
        private T Create<T>(CacheDevice device, Func<string, string, bool, T> createFunc)
            where T : class
        {
            // Manufacturer, model, serial and MAC are upper-cased so keys match without regard to
            // case. For example, model "m5" with serial "ab12" gives the key (M5, AB12, true).
            if (device?.DeviceIdentity != null)
            {
                DeviceIdentity identity = device.DeviceIdentity;
                string manufacturer = string.IsNullOrWhiteSpace(device.Manufacturer) ? null : device.Manufacturer.ToUpperInvariant();
                string modelName = string.IsNullOrWhiteSpace(identity.ModelName) ? null : identity.ModelName.ToUpperInvariant();

                if (manufacturer != null && modelName != null)
                {
                    bool useSerialNumber = this.UseSerialNumber(manufacturer, modelName);
                    string serialNumber = string.IsNullOrWhiteSpace(identity.SerialNumber) ? null : identity.SerialNumber.ToUpperInvariant();
                    string macAddress = string.IsNullOrWhiteSpace(device.MacAddress) ? null : device.MacAddress.ToUpperInvariant();
                    // The identity is the serial number for the listed manufacturers and the MAC
                    // address for all others. When the chosen value is missing, no key or stored
                    // device can be built.
                    if ((useSerialNumber && serialNumber != null) || (!useSerialNumber && macAddress != null))
                    {
                        return createFunc(modelName, useSerialNumber ? serialNumber : macAddress, useSerialNumber);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the device data store device
        /// </summary>
        /// <param name="device">the device to create from</param>
        /// <param name="cloudCreds">the optional cloud credentials</param>
        /// <returns>device data store device</returns>
        private DSDevice CreateDSDevice(CacheDevice device, DeviceCredentials cloudCreds)
        {
            return this.Create(device, (modelName, intrinsicId, useSerialNumber) =>
            {
                return new DSDevice(device)
                {
                    IntrinsicAttribute = new DeviceIntrinsicAttribute(modelName, intrinsicId),
                    CloudCredentials = DSDevice.CopyCredentials(cloudCreds)
                };
            });
        }

        /// <summary>
        /// Creates the device cache key for the specified device.
        /// </summary>
        /// <param name="device">The device to create the key from.</param>
        /// <returns>The device cache key.</returns>
        private CacheDeviceKey CreateKey(CacheDevice device)
        {
            return this.Create(device, (modelName, intrinsicId, useSerialNumber) =>
            {
                if (useSerialNumber)
                {
                    // A serial number that SerialNumber.IsInvalid rejects yields no key. MAC-based
                    // keys have no such check.
                    if (SerialNumber.IsInvalid(intrinsicId))
                    {
                        return null;
                    }

                    return new CacheDeviceKey(modelName, intrinsicId, true);
                }

                return new CacheDeviceKey(modelName, intrinsicId, false);
            });
        }

        /// <summary>
        /// Determines whether the device identifier should use serial number.
        /// </summary>
        /// <param name="manufacturer">The device manufacturer.</param>
        /// <param name="modelName">The device model name.</param>
        /// <returns>True if serial number should be used. False otherwise.</returns>
        private bool UseSerialNumber(string manufacturer, string modelName)
        {
            // Canon devices are keyed by serial number only when the EAP binding manager lists
            // their model; all other manufacturers besides the first two use the MAC address.
            return string.Equals("IXVEVO", manufacturer, StringComparison.OrdinalIgnoreCase) ||
                string.Equals("HEWLETT-PACKARD", manufacturer, StringComparison.OrdinalIgnoreCase) ||
                (string.Equals("CANON", manufacturer, StringComparison.OrdinalIgnoreCase) &&
                this.eapBindingManager.SupportedModels.Any(m => string.Equals(m, modelName, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Updates the device in the cache with the discovered device.
        /// </summary>
        /// <param name="key">The cache device key.</param>
        /// <param name="cachedDevice">The device found in the cache.</param>
        /// <param name="dsDevice">the corresponding data store device</param>
        /// <returns>True if device was changed or is new. False otherwise.</returns>
        private bool UpdateDevice(CacheDeviceKey key, CacheDevice cachedDevice, ref DSDevice dsDevice)
        {
            return this.UpdateDevice(key, cachedDevice, null, ref dsDevice, false);
        }

        /// <summary>
        /// Updates the device and credentials from the jam
        /// </summary>
        /// <param name="key">the key</param>
        /// <param name="device">the device that should be updated</param>
        /// <param name="cloudCredentials">the new cloud credentials</param>
        private void UpdateDeviceFromJam(CacheDeviceKey key, CacheDevice device, DeviceCredentials cloudCredentials)
        {
            DSDevice dsDevice = null;
            UpdateDevice(key, device, cloudCredentials, ref dsDevice, true);
        }

        /// <summary>
        /// Updates the device in the cache with the discovered device.
        /// </summary>
        /// <param name="key">The cache device key.</param>
        /// <param name="cachedDevice">The device to be used to update.</param>
        /// <param name="cloudCredentials">the optional cloud credentials to update</param>
        /// <param name="dsDevice">the corresponding data store device</param>
        /// <param name="fromJam">flag if this is a refresh from cloud</param>
        /// <returns>
        ///  True if device was changed or is new. False otherwise.
        /// </returns>
        private bool UpdateDevice(CacheDeviceKey key, CacheDevice cachedDevice, DeviceCredentials cloudCredentials, ref DSDevice dsDevice, bool fromJam)
        {
            // Assume that this is a new device
            bool changed = !this.cachedDevices.ContainsKey(key);

            // The update delegate may run more than once under contention, so it only assigns
            // values and sets the changed flag; the last run decides the result.
            this.cachedDevices.AddOrUpdate(key, cachedDevice, (currentKey, currentDevice) =>
            {
                if (!fromJam && cachedDevice.DeviceIdentity != null)
                {
                    // An existing entry's DeviceId is carried over to discovered data so a resolve
                    // never drops the id; a cloud refresh (fromJam) keeps the id the cloud sent.
                    cachedDevice.DeviceIdentity.DeviceId = currentDevice.DeviceIdentity.DeviceId;
                }
                
                // Create a flag to determine if we need to update the cloud representation.
                changed = currentDevice.Addressing.HostName != cachedDevice.Addressing.HostName ||
                    currentDevice.Addressing.VerifiedHostName != cachedDevice.Addressing.VerifiedHostName ||
                    currentDevice.Addressing.IPAddress != cachedDevice.Addressing.IPAddress ||
                    currentDevice.Addressing.UseHostName != cachedDevice.Addressing.UseHostName ||
                    currentDevice.IsMsku != cachedDevice.IsMsku ||
                    currentDevice.FirmwareVersion != cachedDevice.FirmwareVersion ||
                    currentDevice.FirmwareDateCode != cachedDevice.FirmwareDateCode ||
                    currentDevice.NicModel != cachedDevice.NicModel ||
                    currentDevice.NicVersion != cachedDevice.NicVersion ||
                    currentDevice.Mcid != cachedDevice.Mcid;
                return cachedDevice;
            });

            // A data store device passed in by the caller is reused so its stored fields survive;
            // a new one is built only when none exists, and CreateDSDevice returns null when no
            // identity can be derived.
            if (dsDevice == null)
            {
                dsDevice = this.CreateDSDevice(cachedDevice, cloudCredentials);
            }

            // For a local resolve the DeviceId is cleared on the stored copy, so the id from
            // discovery is never written to the data store; it is kept only in the in-memory
            // cache.
            if (!fromJam && cachedDevice.DeviceIdentity != null)
            {
                dsDevice.DeviceIdentity.DeviceId = null;
            }
            
            this.deviceDS.UpsertDevice(dsDevice);
            return changed;
        }

        /// <summary>
        /// Gets the device data asynchronous.
        /// </summary>
        /// <param name="identifier">The device identifier.</param>
        /// <param name="dsDevice">the optional data store device</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns>
        /// The response.
        /// </returns>
        private async Task<DiscoveredDeviceResponseResult> GetDeviceDataAsync(DeviceIdentifier identifier, DSDevice dsDevice, CancellationToken cancelToken)
        {
            Guid traceId = Guid.NewGuid();
            DiscoveredDeviceResponseResult discoveredDeviceResponseResult = new DiscoveredDeviceResponseResult();

            if (identifier != null)
            {
                if (identifier.Addressing == null)
                {
                    Tracer.ErrorMsg($"traceid={traceId} method={nameof(this.GetDeviceDataAsync)} message=Invalid DeviceIdentifier");
                    discoveredDeviceResponseResult.InternalDeviceResponse = ChangeDeviceResponseState(identifier, discoveredDeviceResponseResult.InternalDeviceResponse, DeviceResultReason.AppError, new KeyValuePair<string, string>("unexpectedNull", "identifierAddressing"));
                    return discoveredDeviceResponseResult;
                }

                DeviceIdentity identity = identifier.DeviceIdentity;
                DeviceCredentials credentials = identifier.DeviceCredentials;
                Addressing addressing = identifier.Addressing;
                string requestIP = addressing.IPAddress;
                string requestHostName = GetRequestHostName(addressing);
                bool successfulRequest = false;
                DeviceResponse deviceResponse = null;
                
                // Check what the caller is requesting, by default we process hostname requests FIRST. We give priority
                // to hostname requests because we can leverage SNMP over MDNS for a faster response. Also, IPv6 capable
                // devices will be able to respond to this type of request. 
                // UsbConnected devices on non-supported environments will be marked to always use HostName
                var useHostName = (!string.IsNullOrWhiteSpace(requestHostName) && (addressing.UseHostName ?? true)) || identifier.IsUsbConnectedDevice();
                deviceResponse = null;

                var details = new StateDetailsDictionary();
                if (useHostName)
                {
                    InternalDeviceResponse hostNameDeviceResponse = await this.GetDeviceDataAsync(identity, new Addressing() { HostName = requestHostName }, credentials, dsDevice, cancelToken);
                    deviceResponse = hostNameDeviceResponse?.Response;
                    discoveredDeviceResponseResult.InternalDeviceResponse = hostNameDeviceResponse;

                    successfulRequest = deviceResponse != null && this.IsSuccessful(identifier, traceId, discoveredDeviceResponseResult);
                    if (successfulRequest)
                    {
                        Tracer.InfoMsg($"traceid={traceId} method={nameof(this.GetDeviceDataAsync)} message=Retrieved device data using hostname={requestHostName}");
                    }
                    else
                    {
                        Tracer.InfoMsg($"traceid={traceId} method={nameof(this.GetDeviceDataAsync)} message=Failed to retrieve device data using hostname={requestHostName}");
                        // Once the host name attempt has failed, the IP address path is used
                        // instead, which also selects the DNS lookup branch below.
                        useHostName = false;
                        details.Add("HostNameFailed", requestHostName);
                    }
                }

                // If the device request was canceled, then we want to respond to the caller immediately.
                if (deviceResponse != null && deviceResponse.IsCanceled())
                {
                    Tracer.InfoMsg($"traceid={traceId}, method={nameof(this.GetDeviceDataAsync)}, message=Device request was canceled.");
                    discoveredDeviceResponseResult.InternalDeviceResponse.Response = DeviceResponse.CreateCanceledResponse(identifier);
                    return discoveredDeviceResponseResult;
                }

                // If we attempted to access the device using the hostname or we were not provided an IP, then we want to stop processing.
                // We can process the IP address only when necessary.
                // IPv6 capable devices should always have a hostname. Devices with only IPv6 should have hostname also.
                if (!successfulRequest && !string.IsNullOrWhiteSpace(requestIP) && !identifier.IsUsbConnectedDevice())
                {
                    InternalDeviceResponse ipDeviceResponse = await this.GetDeviceDataAsync(identity, new Addressing() { IPAddress = requestIP }, credentials, dsDevice, cancelToken);
                    deviceResponse = ipDeviceResponse?.Response;
                    discoveredDeviceResponseResult.InternalDeviceResponse = ipDeviceResponse;

                    successfulRequest = deviceResponse != null && this.IsSuccessful(identifier, traceId, discoveredDeviceResponseResult);
                    Tracer.InfoMsg(successfulRequest ? $"traceid={traceId} method={nameof(this.GetDeviceDataAsync)} message=Retrieved device data using ip address={requestIP}" : $"traceid={traceId} method={nameof(this.GetDeviceDataAsync)} message=Failed to retrieve device data using ip address={requestIP}");
                    if(!successfulRequest)
                    {
                        details.Add("IPAddressFailed", requestIP);
                        // The host name and IP failure details are only added when the IP attempt
                        // is made. A failed host name attempt alone keeps just the device's own
                        // state details.
                        discoveredDeviceResponseResult.InternalDeviceResponse?.Response?.State.ResultDetails.Add(details);
                    }
                    else
                    {
                        discoveredDeviceResponseResult.InternalDeviceResponse.Response.State.ResultDetails.Add(details);
                    }
                }

                if (deviceResponse == null)
                {
                    string identityInfo = string.Format(CultureInfo.InvariantCulture, "device identity passed by caller model={0}, serial={1}, deviceid={2}", identity?.ModelName, identity?.SerialNumber, identity?.DeviceId).ToString(CultureInfo.InvariantCulture);
                    Tracer.InfoMsg($"traceid={traceId}, method={nameof(this.GetDeviceDataAsync)}, message=DeviceResponse is null, {identityInfo}");
                    discoveredDeviceResponseResult.InternalDeviceResponse = ChangeDeviceResponseState(identifier, discoveredDeviceResponseResult.InternalDeviceResponse, DeviceResultReason.AppError, new KeyValuePair<string, string>("unexpectedNull", "deviceRepsponse"));
                }
                else if (successfulRequest)
                {
                    string modelName = GetModelName(deviceResponse);
                    string serialNumber = GetValue(deviceResponse, ConfigItemName.SerialNumber);
                    var discoveredDevice = new DiscoveredDevice()
                    {
                        UseHostName = true,
                        ModelName = modelName?.ToUpperInvariant(),
                        SerialNumber = serialNumber?.ToUpperInvariant(),
                        MacAddress = GetValue(deviceResponse, ConfigItemName.MacAddress),
                        BitronicsId = GetValue(deviceResponse, ConfigItemName.DeviceBitronics),
                        ModelNumber = GetValue(deviceResponse, ConfigItemName.DeviceModelNumber),
                        Manufacturer = GetValue(deviceResponse, ConfigItemName.Manufacturer),
                        IsMsku = GetBoolValue(deviceResponse, ConfigItemName.DeviceModelDerivative, "msku"),
                        Mcid = GetValue(deviceResponse, ConfigItemName.MCID),
                        IsColor = GetBoolValue(deviceResponse, ConfigItemName.ColourSupport),
                        FirmwareVersion = GetValue(deviceResponse, ConfigItemName.DeviceFirmwareVersion),
                        FirmwareDateCode = DeviceFirmwareDateCodeParser.Parse(GetValue(deviceResponse, ConfigItemName.DeviceFirmwareDateCode)),
                        NicModel = GetValue(deviceResponse, ConfigItemName.NetworkModelNumber),
                        NicVersion = GetValue(deviceResponse, ConfigItemName.NetworkFirmwareVersion),
                        MVDiscoveryBlob = GetValue(deviceResponse, ConfigItemName.MVDiscoveryBlob),
                    };

                    // When the host name succeeded, the caller's host name is kept and the
                    // verified name is the one actually used. The IP address comes from a forward
                    // DNS lookup, except for USB-connected devices.
                    if (useHostName || identifier.IsUsbConnectedDevice())
                    {
                        discoveredDevice.HostName = addressing.HostName;
                        discoveredDevice.VerifiedHostName = requestHostName;

                        if(!identifier.IsUsbConnectedDevice())
                        {
                            discoveredDevice.IPAddress = await this.domainNameResolution.RetrieveIPAddressAsync(requestHostName);
                        }
                    }
                    else
                    {
                        // When the IP address succeeded, the reverse DNS name is queried on the
                        // device. The full name is tried first, then the part before the first
                        // dot, and each is accepted only if that device reports the same identity.
                        string dnsHostName = await this.domainNameResolution.RetrieveHostNameAsync(requestIP);
                        string shortDnsHostName = ExtractShortDnsHostName(dnsHostName);
                        if (await this.IsValidHostNameAsync(traceId, identifier, requestHostName, dnsHostName, credentials, dsDevice, cancelToken))
                        {
                            discoveredDevice.VerifiedHostName = dnsHostName;
                            Tracer.InfoMsg($"traceid={traceId} method={nameof(this.GetDeviceDataAsync)} message=DNS returned full hostname={dnsHostName} for ip address={requestIP}");
                        } 
                        else if (await this.IsValidHostNameAsync(traceId, identifier, requestHostName, shortDnsHostName, credentials, dsDevice, cancelToken))
                        {
                            discoveredDevice.VerifiedHostName = shortDnsHostName;
                            Tracer.InfoMsg($"traceid={traceId} method={nameof(this.GetDeviceDataAsync)} message=DNS returned short hostname={shortDnsHostName} for ip address={requestIP}");
                        }
                        else
                        {
                            discoveredDevice.UseHostName = false;
                            Tracer.InfoMsg($"traceid={traceId} method={nameof(this.GetDeviceDataAsync)} message=DNS did not return a hostname for ip address={requestIP}");
                        }

                        // With no caller host name, the verified name becomes the host name and
                        // VerifiedHostName is cleared. When DNS also failed, both end up null.
                        if (!string.IsNullOrWhiteSpace(addressing.HostName))
                        {
                            discoveredDevice.HostName = addressing.HostName;
                        }
                        else
                        {
                            discoveredDevice.HostName = discoveredDevice.VerifiedHostName;
                            discoveredDevice.VerifiedHostName = null;
                        }
                        discoveredDevice.IPAddress = requestIP;
                    }

                    Tracer.InfoMsg($"traceid={traceId}, method={nameof(this.GetDeviceDataAsync)}, message=Returning the discovered device" + 
                        $", model={discoveredDevice.ModelName}, serial={discoveredDevice.SerialNumber}");
                    discoveredDeviceResponseResult.DiscoveredDevice = discoveredDevice;
                    return discoveredDeviceResponseResult;
                }
            }

            return discoveredDeviceResponseResult;
        }

        /// <summary>
        /// Gets the values specified by this method's name from the addressing object
        /// </summary>
        /// <param name="addressing">specified in method name</param>
        /// <returns>specified in method name</returns>
        private static string GetRequestHostName(Addressing addressing)
        {
            // A verified host name takes precedence over the plain host name when it is non-empty.
            if (string.IsNullOrEmpty(addressing.VerifiedHostName))
            {
                return addressing.HostName;
            }

            return addressing.VerifiedHostName;
        }

        private static string ExtractShortDnsHostName(string dnsHostName)
        {
            if (dnsHostName == null)
            {
                return null;
            }

            // The short name is the text before the first dot. For example, "prn1.corp.local"
            // gives "prn1", and a name without a dot is returned as is.
            return dnsHostName.Contains(".") ? dnsHostName.Substring(0, dnsHostName.IndexOf('.')) : dnsHostName;
        }

        /// <summary>
        /// Gets the device data asynchronous.
        /// </summary>
        /// <param name="identity">The device identity.</param>
        /// <param name="addressing">The addressing.</param>
        /// <param name="credentials">The device credentials.</param>
        /// <param name="dsDevice">The device data store object</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns> The device response. </returns>
        private Task<InternalDeviceResponse> GetDeviceDataAsync(DeviceIdentity identity, Addressing addressing, DeviceCredentials credentials, DSDevice dsDevice, CancellationToken cancelToken)
        {
            // Every ConfigItemName value is requested, so a new enum member is fetched and reaches
            // GetValue without any other change.
            return this.deviceManager.SubmitAsync(new DeviceRequest()
            {
                DeviceIdentifier = new DeviceIdentifier()
                {
                    DeviceIdentity = identity,
                    Addressing = addressing,
                    DeviceCredentials = credentials
                },
                
                ConfigItems = Enum.GetNames(typeof(ConfigItemName)).Select(name => new ConfigItem() { Name = name } )
            }, OcvStatus.NoChange, dsDevice, false, cancelToken);
        }

        /// <summary>
        /// Determines if the specified DeviceResponse was successful and contains
        /// the required config items. Also validates that the device reported a model name
        /// and serial number that don't correspond to what the caller asked.
        /// </summary>
        /// <param name="identifier">The identifier</param>
        /// <param name="traceId">The trace id.</param>
        /// <param name="discoveredDeviceResponseResult">The discovered device response result.</param>
        /// <returns>True if successful. False otherwise.</returns>
        private bool IsSuccessful(DeviceIdentifier identifier, Guid traceId, DiscoveredDeviceResponseResult discoveredDeviceResponseResult)
        {
            DeviceIdentity deviceIdentity = identifier.DeviceIdentity;
            DeviceResponse deviceResponse = discoveredDeviceResponseResult.DeviceResponse;
            string identityInfo = string.Format(CultureInfo.InvariantCulture, "device identity passed by caller model={0}, serial={1}, deviceid={2}", deviceIdentity?.ModelName, deviceIdentity?.SerialNumber, deviceIdentity?.DeviceId).ToString(CultureInfo.InvariantCulture);

            if (deviceResponse == null)
            {
                Tracer.InfoMsg($"traceid={traceId}, method={nameof(this.IsSuccessful)}, message=DeviceResponse is null, {identifier}");
                return false;
            }
            
            // Any null ConfigItems marks the result AppError with detail
            // "unexpectedNull"="configItems".
            if (deviceResponse?.ConfigItems == null)
            {
                Tracer.InfoMsg($"traceid=={traceId}, method={nameof(this.IsSuccessful)}, message=DeviceResponse is not successful because configitems are null, {identityInfo}");
                discoveredDeviceResponseResult.InternalDeviceResponse = ChangeDeviceResponseState(identifier, discoveredDeviceResponseResult.InternalDeviceResponse, DeviceResultReason.AppError, new KeyValuePair<string, string>("unexpectedNull", "configItems"));
                return false;
            }

            if (this.RequiredItemsSucceeded(traceId, deviceResponse))
            {
                // The required items alone are not enough: a device at the address that reports a
                // different model or serial number is rejected.
                return !IsIdentityMismatch(traceId, deviceIdentity, discoveredDeviceResponseResult);
            }

            AddFailedConfigItemNameAndReason(deviceResponse);
            Tracer.InfoMsg($"traceid={traceId}, method={nameof(this.IsSuccessful)}, message=The required items were not successful" + 
                $", {identityInfo}" +
                $", device response result={deviceResponse.State?.Result}" +
                $", device response reason={deviceResponse.State?.Reason}" +
                $", successful configitems=[{string.Join(",", deviceResponse.ConfigItems?.Where(c => c.State?.ResultAsEnum() == DeviceResultStatus.Success).Select(c => c.Name))}]" +
                $", failed configitems=[{string.Join(",", deviceResponse.ConfigItems?.Where(c => c.State?.ResultAsEnum() == DeviceResultStatus.Failed).Select(c => $"[{c.Name}, {c.State.Reason}]"))}]");

            return false;
        }

        /// <summary>
        /// add failed config item name and reason each to the broad level result details
        /// </summary>
        /// <param name="response">the device response</param>
        private static void AddFailedConfigItemNameAndReason(DeviceResponse response)
        {
            foreach (ConfigItemResponse configItem in response.ConfigItems.ToList())
            {
                if (configItem.State?.ResultAsEnum() == DeviceResultStatus.Failed)
                {
                    response.State.ResultDetails.Add(configItem.Name, configItem.State.Reason);
                }
            }
        }

        /// <summary>
        /// changes the device state
        /// </summary>
        /// <param name="identifier">the device identifier</param>
        /// <param name="internalDeviceResponse">the device response to update</param>
        /// <param name="reason">the reason the device is in its current state</param>
        /// <param name="details">additional state details</param>
        /// <returns>updated internal device response</returns>
        private static InternalDeviceResponse ChangeDeviceResponseState(DeviceIdentifier identifier, InternalDeviceResponse internalDeviceResponse, DeviceResultReason reason, KeyValuePair<string, string> details)
        {
            if (internalDeviceResponse == null)
            {
                internalDeviceResponse = new InternalDeviceResponse();
                internalDeviceResponse.Response = new DeviceResponse()
                {
                    DeviceIdentifier = identifier,
                    ConfigItems = new List<ConfigItemResponse>(),
                    PerformanceMetrics = new List<string>(),
                    State = new State()
                    {
                        Result = DeviceResultStatus.Failed.ToString(),
                        Reason = reason.ToString()
                    }
                };

                internalDeviceResponse.Response.State.ResultDetails.Add(details.Key, details.Value);
            }
            else if (internalDeviceResponse.Response == null)
            {
                internalDeviceResponse.Response = new DeviceResponse()
                {
                    DeviceIdentifier = identifier,
                    ConfigItems = new List<ConfigItemResponse>(),
                    PerformanceMetrics = new List<string>(),
                    State = new State()
                    {
                        Result = DeviceResultStatus.Failed.ToString(),
                        Reason = reason.ToString()
                    }
                };
                internalDeviceResponse.Response.State.ResultDetails.Add(details.Key, details.Value);
            }
            else
            {
                internalDeviceResponse.Response.State = new State()
                {
                    Result = DeviceResultStatus.Failed.ToString(),
                    Reason = reason.ToString()
                };
                internalDeviceResponse.Response.State.ResultDetails.Add(details.Key, details.Value);
            }

            return internalDeviceResponse;
        }

        /// <summary>
        /// Gets a value indicating whether the required config items succeeded.
        /// </summary>
        /// <param name="traceId">The trace id.</param>
        /// <param name="response">The device response.</param>
        /// <returns>True if successful. False otherwise.</returns>
        private bool RequiredItemsSucceeded(Guid traceId, DeviceResponse response)
        {
            if (response?.ConfigItems != null)
            {
                if (HasModel(traceId, response.ConfigItems))
                {
                    // The model is always required. The serial number counts only for serial-keyed
                    // manufacturers; otherwise a MAC address is needed. A serial-keyed device that
                    // lacks a serial number still passes when it reports a MAC address.
                    return
                        (this.UseSerialNumber(GetValue(response, ConfigItemName.Manufacturer), GetModelName(response)?.ToUpperInvariant()) && HasSerialNumber(traceId, response.ConfigItems)) ||
                        HasMacAddress(traceId, response.ConfigItems);
                }
            }

            return false;
        }

        private static bool HasModel(Guid traceId, IEnumerable<ConfigItemResponse> items)
        {
            return HasItem(traceId, items, nameof(ConfigItemName.DeviceModel));
        }

        private static bool HasMacAddress(Guid traceId, IEnumerable<ConfigItemResponse> items)
        {
            return HasItem(traceId, items, nameof(ConfigItemName.MacAddress));
        }

        private static bool HasSerialNumber(Guid traceId, IEnumerable<ConfigItemResponse> items)
        {
            return HasItem(traceId, items, nameof(ConfigItemName.SerialNumber));
        }

        private static bool HasItem(Guid traceId, IEnumerable<ConfigItemResponse> items, string itemName)
        {
            ConfigItemResponse configItem = items.FirstOrDefault(c => c.Name == itemName);
            bool configItemSucceeded = configItem?.State?.ResultAsEnum() == DeviceResultStatus.Success;
            if (!configItemSucceeded)
            {
                Tracer.InfoMsg($"traceid={traceId} method={nameof(IsSuccessful)} message=Device response does not include required item={itemName}");
            }

            return configItemSucceeded;
        }

        /// <summary>
        /// Checks to see if SNMP actually returned the correct device
        /// </summary>
        /// <param name="traceId">the trace Id</param>
        /// <param name="identity">the device identity dictionary</param>
        /// <param name="discoveredDeviceResponseResult">the device response result</param>
        /// <returns>true if the device was reported with a different name than in identity or a different serial number than identity otherwise false</returns>
        private static bool IsIdentityMismatch(Guid traceId, DeviceIdentity identity, DiscoveredDeviceResponseResult discoveredDeviceResponseResult)
        {
            string reportedModelName = GetModelName(discoveredDeviceResponseResult.DeviceResponse);
            string reportedSerialNumber = GetValue(discoveredDeviceResponseResult.DeviceResponse, ConfigItemName.SerialNumber);
            bool wrongModel = false;
            bool wrongSerial = false;

            // Each check is skipped when the request gives no value, and the request value is
            // trimmed and compared without regard to case.
            if (!string.IsNullOrWhiteSpace(identity?.ModelName))
            {
                wrongModel = !string.Equals(identity.ModelName.Trim(), reportedModelName, StringComparison.OrdinalIgnoreCase);
                if (wrongModel)
                {
                    Tracer.InfoMsg("traceId={0} method=IsIdentityMismatch message=Model name {1} returned by the device does not match the model name in request {2}", traceId, reportedModelName, identity.ModelName);
                    ChangeResponseAndConfigItemState(discoveredDeviceResponseResult.InternalDeviceResponse.Response, ConfigItemName.DeviceModel.ToString());
                }
            }

            if (!string.IsNullOrWhiteSpace(identity?.SerialNumber))
            {
                wrongSerial = !string.Equals(identity.SerialNumber.Trim(), reportedSerialNumber, StringComparison.OrdinalIgnoreCase);
                if (wrongSerial)
                {
                    Tracer.InfoMsg("traceId={0} method=IsIdentityMismatch message=Serial number {1} returned by the device does not match the serial number in request {2}", traceId, reportedSerialNumber, identity.SerialNumber);
                    ChangeResponseAndConfigItemState(discoveredDeviceResponseResult.InternalDeviceResponse.Response, ConfigItemName.SerialNumber.ToString());
                }
            }

            if (wrongModel || wrongSerial)
            {
                // only the serial number being wrong is an actual error/failure
                // the model being wrong means using an entry to access multiple devices so should not fail
                if (wrongSerial && IsInvalidSerialNumber(discoveredDeviceResponseResult.DeviceResponse))
                {
                    discoveredDeviceResponseResult.DeviceResponse.State.Result = DeviceResultStatus.Failed.ToString();
                    discoveredDeviceResponseResult.DeviceResponse.State.Reason = DeviceResultReason.ErrorSerialNumberNotFound.ToString();
                }

                // These four details are added on every mismatch. If the details collection
                // rejects duplicate keys, a second call on the same response could throw.
                discoveredDeviceResponseResult.InternalDeviceResponse.Response.State.ResultDetails.Add("ExpectedModelName", identity?.ModelName);
                discoveredDeviceResponseResult.InternalDeviceResponse.Response.State.ResultDetails.Add("RetrievedModelName", reportedModelName);
                discoveredDeviceResponseResult.InternalDeviceResponse.Response.State.ResultDetails.Add("ExpectedSerialNumber", identity?.SerialNumber);
                discoveredDeviceResponseResult.InternalDeviceResponse.Response.State.ResultDetails.Add("RetrievedSerialNumber", reportedSerialNumber);
            }

            return wrongModel || wrongSerial;
        }

        /// <summary>
        /// changes the state of the response and config item as necessary
        /// </summary>
        /// <param name="response">the device response to update</param>
        /// <param name="configItemName">the configitem name</param>
        internal static void ChangeResponseAndConfigItemState(DeviceResponse response, string configItemName)
        {
            // The whole response and the mismatched item are both marked Failed/Unknown, so later
            // checks of that item report it as missing.
            response.State.Reason = DeviceResultReason.Unknown.ToString();
            response.State.Result = DeviceResultStatus.Failed.ToString();

            foreach(ConfigItemResponse configItem in response.ConfigItems)
            {
                if (configItemName == configItem.Name)
                {
                    configItem.State = new State()
                    {
                        Reason = ConfigItemResultReason.Unknown.ToString(),
                        Result = ConfigItemResultStatus.Failed.ToString()
                    };
                }
            }
        }

        /// <summary>
        /// Determines whether a hostname is valid and should be used instead of an IP address.
        /// </summary>
        /// <param name="traceId">The trace id.</param>
        /// <param name="identifier">The device identifier.</param>
        /// <param name="attemptedHostName">The host name attempted to discover the device.</param>
        /// <param name="hostName">The host name to validate.</param>
        /// <param name="credentials">The device credentials.</param>
        /// <param name="dsDevice">the device storage device</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns>True if the hostname should be used. False otherwise.</returns>
        private async Task<bool> IsValidHostNameAsync(Guid traceId, DeviceIdentifier identifier, string attemptedHostName, string hostName, DeviceCredentials credentials, DSDevice dsDevice, CancellationToken cancelToken)
        {
            // A blank name, or the name that was already tried, is not probed again; only a
            // different name costs one more device request.
            if (!string.IsNullOrWhiteSpace(hostName) && !string.Equals(attemptedHostName, hostName, StringComparison.OrdinalIgnoreCase))
            {
                InternalDeviceResponse hostDeviceResponse = await this.GetDeviceDataAsync(identifier.DeviceIdentity, new Addressing() { HostName = hostName }, credentials, dsDevice, cancelToken);
                DiscoveredDeviceResponseResult hostDiscoveredDeviceResult = new DiscoveredDeviceResponseResult() { InternalDeviceResponse = hostDeviceResponse };
                return this.IsSuccessful(identifier, traceId, hostDiscoveredDeviceResult);
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified DeviceResponse is invalid serial number
        /// </summary>
        /// <param name="deviceResponse">The device response.</param>
        /// <returns>True if device response is an invalid serial number; otherwise, false.</returns>
        private static bool IsInvalidSerialNumber(DeviceResponse deviceResponse)
        {
            return SerialNumber.IsInvalid(GetValue(deviceResponse, ConfigItemName.SerialNumber));
        }

        /// <summary>
        /// Posts the specified device to the cloud using the responder.
        /// </summary>
        /// <param name="device">The device data from discovery to post.</param>
        /// <param name="entitle">The entitlement obligation flag</param>
        private void PostDevice(DiscoveredDevice device, bool entitle)
        {
            DiscoveryResponse discoveryResponse = new DiscoveryResponse
            {
                Devices = new[] { device },
                Entitle = entitle
            };

            WorkResult workResult = new WorkResult(WorkType.Discovery)
            {
                // The IP Address of the Device is Suppressed if the Cloud indicates that IP Address Exposure is not allowed.
                // The IP Address is applicable only for the Discovery/Sync Device contract. 
                Response = discoveryResponse.CreateIPAddressSuppressedResponse(this.cloudProxyData.IPAddressIsNotExposed)
            };

            this.responder.PostResult(workResult);
        }

        /// <summary>
        /// Gets the value of the specified first device response matching the name.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="name">The name of the item to get the value for.</param>
        /// <returns>The value.</returns>
        private static string GetValue(DeviceResponse response, ConfigItemName name)
        {
            ConfigItemResponse first = response.ConfigItems.FirstOrDefault(cir => cir.Name == name.ToString());
            string value = null;

            if (first?.Value != null)
            {
                // Values are trimmed, and a blank value is treated as missing, so callers only
                // ever see null or non-empty text.
                value = first.Value.ToString().Trim();
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }
            }

            return value;
        }

        /// <summary>
        /// Gets the truthy value of the specified first device response matching the name.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="name">The name of the item to get the value for.</param>
        /// <returns>The boolean value indicating the truthiness of the value.</returns>
        private static bool GetBoolValue(DeviceResponse response, ConfigItemName name)
        {
            return GetBoolValue(response, name, bool.TrueString);
        }

        /// <summary>
        /// Gets the truthy value of the specified first device response matching the name.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="name">The name of the item to get the value for.</param>
        /// <param name="truthyValue">The truthy value.</param>
        /// <returns>The boolean value indicating the truthiness of the value.</returns>
        private static bool GetBoolValue(DeviceResponse response, ConfigItemName name, string truthyValue)
        {
            // Matching ignores case, so "MSKU" or "True" count as true; any other value, or a
            // missing one, is false.
            return string.Equals(GetValue(response, name), truthyValue, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the model name from the response, trimmed.
        /// </summary>
        /// <param name="response">the response.</param>
        /// <returns>The trimmed model name.</returns>
        private static string GetModelName(DeviceResponse response)
        {
            return GetValue(response, ConfigItemName.DeviceModel)?.Trim();
        }

        [Localizable(false)]
        private static void Trace(string message, DeviceIdentifier identifier, Exception ex = null)
        {
            Trace(message + CreateTraceMessage(identifier), ex);
        }

        [Localizable(false)]
        private static void Trace(string message, CacheDevice cachedDevice, Exception ex = null)
        {
            Trace(message + CreateTraceMessage(cachedDevice), ex);
        }

        private static void TraceInfo(string message, CacheDevice cachedDevice)
        {
            Tracer.InfoMsg(message + CreateTraceMessage(cachedDevice));
        }

        [Localizable(false)]
        private static void Trace(string message, long deviceId)
        {
            Trace(message + CreateTraceMessage(new CacheDevice() 
            { 
                DeviceIdentity = new DeviceIdentity()
                {
                    DeviceId = deviceId
                }
            }));
        }

        private static void Trace(string message, Exception ex = null)
        {
            // Messages that come with an exception are logged at info level; all others only at
            // debug level. The exception object itself is not logged.
            if (ex != null)
            {
                Tracer.InfoMsg(message);
            }
            else
            {
                Tracer.DebugMsg(message);
            }
        }

        private static string CreateTraceMessage(DeviceIdentifier identifier)
        {
            return CreateTraceMessage(new CacheDevice(identifier));
        }

        private static string CreateTraceMessage(CacheDevice cachedDevice)
        {
            List<string> identityMessages = new List<string>();

            if (cachedDevice != null)
            {
                var identity = cachedDevice.DeviceIdentity;
                if (identity != null)
                {
                    if (identity.DeviceId != null)
                    {
                        identityMessages.Add("DeviceId=" + identity.DeviceId);
                    }

                    if (!string.IsNullOrWhiteSpace(identity.ModelName))
                    {
                        identityMessages.Add("ModelName=" + identity.ModelName);
                    }

                    if (!string.IsNullOrWhiteSpace(identity.SerialNumber))
                    {
                        identityMessages.Add("SerialNumber=" + identity.SerialNumber);
                    }
                }

                var addressing = cachedDevice.Addressing;
                if (addressing != null)
                {
                    if (!string.IsNullOrWhiteSpace(addressing.IPAddress))
                    {
                        identityMessages.Add("IPAddress=" + addressing.IPAddress);
                    }

                    if (!string.IsNullOrWhiteSpace(addressing.HostName))
                    {
                        identityMessages.Add("HostName=" + addressing.HostName);
                    }
                }
            }

            return " " + string.Join(", ", identityMessages);
        }

        /// <summary>
        /// The member names are the config item names sent to the device and matched in responses,
        /// so renaming a member changes the request.
        /// </summary>
        private enum ConfigItemName
        {
            DeviceModel,
            SerialNumber,
            MacAddress,
            DeviceBitronics,
            DeviceModelNumber,
            DeviceModelDerivative,
            Manufacturer,
            MCID,
            ColourSupport,
            DeviceFirmwareVersion,
            DeviceFirmwareDateCode,
            NetworkModelNumber,
            NetworkFirmwareVersion,
            MVDiscoveryBlob,
        }
    }
}
