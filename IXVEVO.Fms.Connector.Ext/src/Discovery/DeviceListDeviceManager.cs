/*
 * Keeps a persisted list of device addresses, each tagged with a Found or NotFound result string,
 * and reads them back by result. ResetFromDiscoveryRequest drops the whole store and seeds it with
 * the request's single-address ranges as NotFound. UpdateFromDiscoveryResponse writes each
 * discovered address as Found. GetMissing and GetFound filter the stored records on the result
 * text. All reads and writes go through the injected data store, and results are compared as enum
 * names by exact string equality.
 */
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Connector.Ext.Persist;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    public class DeviceListDeviceManager : IDeviceListDeviceManager
    {
        private readonly IDeviceListDeviceDS deviceListDeviceDS;

        public DeviceListDeviceManager(IDeviceListDeviceDS deviceListDeviceDS)
        {
            this.deviceListDeviceDS = deviceListDeviceDS;
        }

        #region IDeviceListDeviceManager

        /// <summary>
        /// Loads every stored record, keeps those the predicate accepts and returns their
        /// addresses; a null store result yields an empty list rather than null.
        /// </summary>
        private IReadOnlyCollection<string> GetCollection(Func<DSDeviceListDevice, bool> check)
        {
            IReadOnlyCollection<DSDeviceListDevice> devices = deviceListDeviceDS.RetrieveDevices();

            List<string> ipAddresses = new List<string>();

            if (devices != null)
            {
                ipAddresses.AddRange(devices.Where(device => check(device))
                    .Select(device => device.IPAddress));
            }

            return ipAddresses;
        }

        public IReadOnlyCollection<string> GetMissing => GetCollection(x => x.Result.Equals(DeviceListDiscoveryResult.NotFound.ToString()));

        public IReadOnlyCollection<string> GetFound => GetCollection(x => x.Result.Equals(DeviceListDiscoveryResult.Found.ToString()));

        /// <summary>
        /// Builds one record per address with the shared result text and hands the whole batch to a
        /// single upsert call. A null collection writes nothing, while an empty one still makes the
        /// call with an empty list.
        /// </summary>
        private void AddDevices(IReadOnlyCollection<string> ipAddressCollection, bool found)
        {
            if (ipAddressCollection != null)
            {
                List<DSDeviceListDevice> devices = new List<DSDeviceListDevice>();
                string result = found ? DeviceListDiscoveryResult.Found.ToString() : DeviceListDiscoveryResult.NotFound.ToString();

                foreach (string ipAddress in ipAddressCollection)
                {
                    DSDeviceListDevice device = new DSDeviceListDevice
                    {
                        IPAddress = ipAddress,
                        Result = result,
                    };

                    devices.Add(device);
                }

                deviceListDeviceDS.UpsertDevices(devices);
            }
        }

        private void AddDevice(string ipAddress, bool found)
        {
            // Blank or whitespace addresses are ignored, so no empty record is stored.
            if (string.IsNullOrWhiteSpace(ipAddress)) return;

            List<string> collection = new List<string> { ipAddress };

            AddDevices(collection, found);
        }

        private void RemoveAllDevices()
        {
            deviceListDeviceDS.DropCollection();
        }

        public void ResetFromDiscoveryRequest(DiscoveryRequest request)
        {
            // The store is dropped before seeding, so addresses from any earlier request do not
            // remain.
            RemoveAllDevices();

            if (request?.Ranges != null)
            {
                foreach (DiscoveryRange discoveryRange in request.Ranges)
                {
                    if (discoveryRange.StartIP == discoveryRange.EndIP)
                    {
                        tracer.InfoMsg("Adding specified ip: " + discoveryRange.StartIP);
                        AddDevice(discoveryRange.StartIP, false);
                    }
                }
            }
        }

        public void UpdateFromDiscoveryResponse(DiscoveryResponse response)
        {
            if (response?.Devices == null) return;

            foreach (DiscoveredDevice device in response.Devices)
            {
                tracer.InfoMsg("Marking device as discovered: " + device.IPAddress);
                // Each address is upserted on its own, so there is one store call per discovered
                // device.
                AddDevice(device.IPAddress, true);
            }
        }
        #endregion


        static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(DeviceListDeviceManager));
    }

}
