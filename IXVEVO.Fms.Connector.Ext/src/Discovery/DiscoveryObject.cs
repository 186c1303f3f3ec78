/*
 * Adapts progress callbacks from an independent discovery run into DiscoveryResponse messages for
 * one job. Each message goes to the callback given at construction, together with the local job id
 * and correlation data. NodesDiscovered turns each non-empty batch of printer tickets into an
 * in-process response whose percentage is a running batch count. DiscoveryComplete sends the final
 * Completed or Failed response. The batch counter is kept on the instance and grows with every
 * batch sent, and a cancelled run sends no final response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.IndependentDiscovery;

namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    class DiscoveryObject : IDiscoveryObject
    {
        private readonly Guid localJobId;
        private readonly long? jobId;
        private readonly IDictionary<string, string> correlationData;
        private readonly Action<Guid, IDictionary<string, string>, DiscoveryResponse> callback;

        /// <summary>
        /// Counts batches sent, capped at 99 so in-process percentages never reach the 100 used for
        /// a completed run.
        /// </summary>
        private int numberOfCallbacksReceived;
        /// <summary>
        /// Set only by DiscoveryComplete and used only in the completion log line.
        /// </summary>
        private int totalDeviceCount;

        public DiscoveryObject(Guid localJobId, long? jobId, IDictionary<string, string> correlationData, Action<Guid, IDictionary<string, string>, DiscoveryResponse> callback)
        {
            Guard.ArgumentNotNull(callback, "callback");

            this.localJobId = localJobId;
            this.jobId = jobId;
            this.correlationData = correlationData;
            this.callback = callback;
        }


        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryObject));

        public void DiscoveryComplete(Guid discoveryId, DiscoveryResult result, int totalCount)
        {
            // The count is stored before building the response because CreateResponse logs it on
            // success.
            totalDeviceCount = totalCount;
            DiscoveryResponse response = CreateResponse(result);
            SendResponse(response);
        }


        public void NodesDiscovered(PrinterIdentificationTicketCollection tickets)
        {
            // tickets?.Count keeps this log line from throwing when the batch is null.
            Tracer.InfoMsg("Discovered devices: jobId={0}, deviceCount={1}", null, jobId, tickets?.Count);

            // A null or empty batch sends nothing and leaves the batch counter unchanged.
            if (tickets != null && tickets.Count > 0)
            {
                foreach (PrinterIdentificationTicket ticket in tickets)
                {
                    List<string> deviceProperties = new List<string>();
                    if (jobId != null)
                    {
                        deviceProperties.Add("jobId=" + jobId);

                    }
                    if (!string.IsNullOrWhiteSpace(ticket.ModelName))
                    {
                        deviceProperties.Add("modelName=" + ticket.ModelName);
                    }
                    if (!string.IsNullOrWhiteSpace(ticket.SerialNumber))
                    {
                        deviceProperties.Add("serialNumber=" + ticket.SerialNumber);
                    }
                    if (!string.IsNullOrWhiteSpace(ticket.MacAddress))
                    {
                        deviceProperties.Add("macAddress=" + ticket.MacAddress);
                    }
                    if (!string.IsNullOrWhiteSpace(ticket.IPv4Address))
                    {
                        deviceProperties.Add("ipAddress=" + ticket.IPv4Address);
                    }
                    if (!string.IsNullOrWhiteSpace(ticket.HostName))
                    {
                        deviceProperties.Add("hostName=" + ticket.HostName);
                    }
                    Tracer.DebugMsg("Discovered: " + string.Join(", ", deviceProperties));
                }

                IEnumerable<DiscoveredDevice> devices = CreateDevices(tickets);
                DiscoveryResponse response = CreateResponse(devices);
                SendResponse(response);
            }
        }

        private DiscoveryResponse CreateResponse(IEnumerable<DiscoveredDevice> devices)
        {
            DiscoveryResponse response = new DiscoveryResponse
                                              {
                                                  JobId = jobId,
                                                  Status = DiscoveryResponseStatus.InProcess.ToString()
                                              };
            // Percent complete is the batch count, not a fraction of devices: the first three
            // batches report 1, 2 and 3, and from the 99th batch on every response reports 99.
            if (numberOfCallbacksReceived < 99)
            {
                numberOfCallbacksReceived++;
            }
            response.PercentComplete = numberOfCallbacksReceived;
            // ToArray copies the devices into an array so the response holds a fixed list.
            response.Devices = devices.ToArray();

            return response;
        }

        private DiscoveryResponse CreateResponse(DiscoveryResult result)
        {
            DiscoveryResponse response = new DiscoveryResponse
                                              {
                                                  JobId = jobId,
                                                  PercentComplete = 0
                                              };

            // Success reports 100 and Completed. Cancelled returns null, which SendResponse drops.
            // Any other result keeps the 0 percentage and is marked Failed.
            switch (result)
            {
                case DiscoveryResult.Success:
                    Tracer.InfoMsg("Discovery completed. deviceCount={0}", null, totalDeviceCount);
                    response.PercentComplete = 100;
                    response.Status = DiscoveryResponseStatus.Completed.ToString();
                    break;

                case DiscoveryResult.Cancelled:
                    Tracer.InfoMsg("Discovery was canceled.");
                    response = null;
                    break;

                default:
                    Tracer.WarningMsg("Discovery failed.");
                    response.Status = DiscoveryResponseStatus.Failed.ToString();
                    break;
            }

            return response;
        }

        private static IEnumerable<DiscoveredDevice> CreateDevices(PrinterIdentificationTicketCollection tickets)
        {
            List<DiscoveredDevice> devices = new List<DiscoveredDevice>();
            foreach (PrinterIdentificationTicket ticket in tickets)
            {
                DiscoveredDevice device = CreateDevice(ticket);
                if (device != null)
                {
                    devices.Add(device);
                }
            }
            return devices;
        }

        private void SendResponse(DiscoveryResponse response)
        {
            if (callback != null)
            {
                // A null response, which comes from a cancelled run, is dropped without calling
                // back.
                if (response != null)
                {
                    callback(localJobId, correlationData, response);
                }
            }
            else
            {
                Tracer.ErrorMsg("Discovery callback action is null.");
            }
        }

        /// <summary>
        /// Copies ticket fields into a DiscoveredDevice, upper-casing model name and serial number
        /// with the invariant culture, so "abc123" becomes "ABC123" regardless of the machine's
        /// locale.
        /// </summary>
        private static DiscoveredDevice CreateDevice(PrinterIdentificationTicket ticket)
        {
            Guard.ArgumentNotNull(ticket, "ticket");

            DiscoveredDevice discoveredDevice = new DiscoveredDevice
            {
                BitronicsId = ticket.BitronicsId,
                DeviceClass = ticket.DeviceClass,
                Manufacturer = ticket.DeviceManufacturer,
                ModelName = ticket.ModelName?.ToUpperInvariant(),
                HostName = ticket.HostName,
                IPAddress = ticket.IPv4Address,
                MacAddress = ticket.MacAddress,
                ModelNumber = ticket.ModelNumber,
                NicModel = ticket.NicModel,
                NicVersion = ticket.NicVersion,
                FirmwareVersion = ticket.PrinterFirmwareVersion,
                SerialNumber = ticket.SerialNumber?.ToUpperInvariant()
            };

            // Oids are assigned only when the ticket has them; otherwise the device keeps its own
            // default.
            if (ticket.ResolvedOids != null)
            {
                discoveredDevice.Oids = ticket.ResolvedOids;
            }


            return discoveredDevice;
        }
    }
}
