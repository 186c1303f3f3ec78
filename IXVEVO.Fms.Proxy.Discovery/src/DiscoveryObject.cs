#define CODE_ANALYSIS
namespace IXVEVO.Fms.Proxy.Discovery
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Threading;
	using IXVEVO.Fms.Common.Api.Proxy;
	using IXVEVO.Fms.Common.Diagnostic;
	using IXVEVO.Fms.Common.Utility;
	using IXVEVO.Fms.Proxy.Common;
	using IXVEVO.IndependentDiscovery;

	/// <summary>
	/// A FMS local proxy implementation of DiscoveryObject callback interface (IDiscoveryObject).
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "AutoResetEvent handle disposed in Discovery Completion Notification Handler")]
	internal class DiscoveryObject : IDiscoveryObject
	{
        /// <summary>
        /// Shared tracer for debug and info messages; the audit logger in log receives the
        /// operational messages.
        /// </summary>
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryObject));
        private const string className = "IXVEVO.Fms.Proxy.Discovery.DiscoveryObject";
		/// <summary>
		/// Milliseconds that DiscoveryComplete waits for node batches to be counted, so the wait
		/// lasts at most 10 seconds.
		/// </summary>
		private const int jacCompletionMaxWaitTime = 10000;
		private ICloudProxyAuditLogger log;
		private int fmsDiscoveryId;
		private Guid eapDiscoveryId;
		private Uri callbackUri;
		private ServerComm.IServerRestComm serverRestComm;
		private object countLock = new object();
		/// <summary>
		/// Running total of tickets received across all NodesDiscovered batches; it is read and
		/// written only while countLock is held.
		/// </summary>
		private int count;
		/// <summary>
		/// Number of non-empty batches seen so far, capped at 99, and sent as PercentComplete while
		/// discovery is running.
		/// </summary>
		private int numberOfCallbacksReceived;
		/// <summary>
		/// Total reported by DiscoveryComplete; UpdateDeviceListCount compares the running count
		/// against it.
		/// </summary>
		private int totalDevicesCount;
		/// <summary>
		/// Signaled when the running ticket count reaches totalDevicesCount, which releases the
		/// wait in DiscoveryComplete.
		/// </summary>
		private AutoResetEvent jacProcessingCompletion;
		private IDiscoveryFacade discoveryFacade;

		/// <summary>
		/// Initializes a new instance of the DiscoveryObject class.
		/// </summary>
		/// <param name="fmsDiscoveryId">The id assigned by FMS.</param>
		/// <param name="callbackUri">The Uri that FMS listens on.</param>
		/// <param name="eapDiscoveryId">The id assigned by EAP.</param>
		/// <param name="log">a logging utility object.</param>
		/// <param name="serverRestComm">The object used to send requests to the server.</param>
		/// <param name="discoveryFacade">the facade used to cancel discovery when server is not found.</param>
		public DiscoveryObject(int fmsDiscoveryId, Uri callbackUri, Guid eapDiscoveryId, ICloudProxyAuditLogger log, ServerComm.IServerRestComm serverRestComm, IDiscoveryFacade discoveryFacade)
		{
			Guard.ArgumentNotNull(log, "log");
			Guard.ArgumentNotNull(callbackUri, "callbackUri");
			Guard.ArgumentNotNull(eapDiscoveryId, "eapDiscoveryId");
			Guard.ArgumentNotNull(serverRestComm, "serverRestComm");
			Guard.ArgumentNotNull(discoveryFacade, "discoveryFacade");

			this.log = log;
			this.callbackUri = callbackUri;
			this.fmsDiscoveryId = fmsDiscoveryId;
			this.eapDiscoveryId = eapDiscoveryId;
			this.count = 0;
			this.serverRestComm = serverRestComm;
			this.discoveryFacade = discoveryFacade;

			// The event starts unsignaled, so DiscoveryComplete blocks until UpdateDeviceListCount
			// sets it or the timeout expires.
			this.jacProcessingCompletion = new AutoResetEvent(false);
            DiscoveryObject.tracer.DebugMsg("Ctor");
        }

		/// <summary>
		/// Completed event of discovery.
		/// </summary>
		/// <param name="discoveryId">(EAP) discovery Id.</param>
		/// <param name="result">discovery result.</param>
		/// <param name="totalCount">total number of device discovered.</param>
		public void DiscoveryComplete(Guid discoveryId, DiscoveryResult result, int totalCount)
		{
			this.log.LogInfo(DiscoveryObject.className, "DiscoveryComplete() discoveryId=" + this.fmsDiscoveryId + " result=" + result);

			// Stored before waiting so that UpdateDeviceListCount, running on a batch callback,
			// can compare its running count against this total.
			this.totalDevicesCount = totalCount;

			// A Cancelled or unrecognized result yields null, so neither the wait nor the send
			// below happens.
			DiscoveryUpdateInfo dui = this.CreateDiscoveryUpdateInfoUsingResult(result, "IXVEVO.Fms.Proxy.Discovery.DiscoveryObject.DiscoveryComplete");
			if (dui != null)
            {
				// With a total of zero the wait is skipped, because no batch would ever raise the
				// count to match and set the event.
				if (totalCount > 0)
				{
					// Waits until the tickets counted so far equal totalCount, or for 10 seconds,
					// so the final Complete or Failed update tends to follow the last device batch
					// sent to FMS.
					this.jacProcessingCompletion.WaitOne(DiscoveryObject.jacCompletionMaxWaitTime, true);
				}

				this.SendDiscoveryUpdateInfoToFms("IXVEVO.Fms.Proxy.Discovery.DiscoveryObject.DiscoveryComplete", dui);
			}
		}

		/// <summary>
		/// Event to provide discovered nodes to application.
		/// </summary>
		/// <param name="param">contains a list of PrinterIdentificationTicket.</param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "We do not own this object")]
		public void NodesDiscovered(PrinterIdentificationTicketCollection param)
		{
			// An empty or null batch sends no update and does not change the running count or the
			// progress counter.
			if (param == null || param.Count == 0)
            {
                this.log.LogInfo("IXVEVO.Fms.Proxy.Discovery.DiscoveryObject.NodesDiscovered", "NodesDiscovered param is null or empty");
                return;
            }

            DiscoveryObject.tracer.DebugMsg("NodesDiscovered() count=" + param.Count);

            // Builds one trace line per ticket, leaving a field empty when its value is null, for
            // example "Model:X;ipAddr:;s/n:1;host:;mac:".
            foreach (PrinterIdentificationTicket ticket in param)
            {
                string sLine = string.Empty;
                sLine   += "Model:";
                if (ticket.ModelName != null)
                    sLine += ticket.ModelName;

                sLine   += ";ipAddr:";
                if (ticket.IPv4Address != null)
                    sLine += ticket.IPv4Address;

                sLine += ";s/n:";
                if (ticket.SerialNumber != null)
                    sLine += ticket.SerialNumber;

                sLine += ";host:";
                if (ticket.HostName != null)
                    sLine += ticket.HostName;

                sLine += ";mac:";
                if (ticket.MacAddress != null)
                    sLine += ticket.MacAddress;

                DiscoveryObject.tracer.DebugMsg(sLine);
            }

            List<DeviceInfo> deviceInfoList = CreateDeviceInfoList(param);

			DiscoveryUpdateInfo dui = this.CreateDiscoveryUpdateInfo(deviceInfoList);                    
            if (dui != null)
			{
				this.SendDiscoveryUpdateInfoToFms(DiscoveryObject.className, dui);
			}

			// The count is updated only after this batch has been sent. This means that once the
			// completion event is set, the last batch has already been put to FMS.
			this.UpdateDeviceListCount(param);
		}

		/// <summary>
		/// Converts every ticket in the batch to a DeviceInfo, keeping the order of the collection.
		/// </summary>
		private static List<DeviceInfo> CreateDeviceInfoList(PrinterIdentificationTicketCollection param)
		{
			List<DeviceInfo> deviceInfoList = new List<DeviceInfo>();
			
			foreach (PrinterIdentificationTicket ticket in param)
			{
				DeviceInfo deviceInfoObject = DiscoveryObject.CreateDeviceInfo(ticket);
				if (deviceInfoObject != null)
				{
					deviceInfoList.Add(deviceInfoObject);
				}
			}

			return deviceInfoList;
		}

		/// <summary>
		/// Builds a Running update carrying this batch's devices, with the batch count as a rough
		/// progress value: the first batch reports 1 and the 150th reports 99, never 100.
		/// </summary>
		private DiscoveryUpdateInfo CreateDiscoveryUpdateInfo(List<DeviceInfo> deviceInfoList)
		{
			DiscoveryUpdateInfo dui = new DiscoveryUpdateInfo();
			dui.Id = this.fmsDiscoveryId; 
			dui.Status = DiscoveryUpdateInfoStatus.Running;
			// The counter is capped at 99 so that only the Success path of DiscoveryComplete
			// reports 100.
			if (this.numberOfCallbacksReceived < 99)
			{
				this.numberOfCallbacksReceived++;
			}

			dui.PercentComplete = this.numberOfCallbacksReceived;              
			dui.Devices = deviceInfoList.ToArray();            
			return dui;
		}

		/// <summary>
		/// Maps the final discovery result to an update for FMS, or returns null when nothing
		/// should be sent.
		/// </summary>
		private DiscoveryUpdateInfo CreateDiscoveryUpdateInfoUsingResult(DiscoveryResult result, string componentName)
        {
			DiscoveryUpdateInfo dui = new DiscoveryUpdateInfo();
			dui.Id = this.fmsDiscoveryId;
			dui.PercentComplete = 0;

			switch (result)
			{
				case DiscoveryResult.Success:
					this.log.LogAction(componentName, "Discovery completed. (" + this.totalDevicesCount + " devices found)");
					// Success reports 100 percent and Complete; the log line uses the device total
					// stored in DiscoveryComplete.
					dui.PercentComplete = 100;
					dui.Status = DiscoveryUpdateInfoStatus.Complete;

					break;

				case DiscoveryResult.Cancelled:
					this.log.LogInfo(componentName, "Discovery was cancelled.");

					// Do not send PutDiscoveryUpdateInfo for a cancel because we are in the middle
					// of processing a DiscoveryCancel and we do not want to send two DiscoveryCanceled;
					dui = null; 
					break;

				// Failure reports 0 percent and the Failed status.
				case DiscoveryResult.Failure:
					this.log.LogAction(componentName, "Discovery failed.");
					dui.PercentComplete = 0;
					dui.Status = DiscoveryUpdateInfoStatus.Failed;

					break;
				// Any other result value is logged as an error and produces no update.
				default:
					this.log.LogError(componentName, "Invalid DiscoveryResult; ignoring :" + result);
					dui = null;
					break;
			}

			return dui;
		}

		/// <summary>
		/// Adds the batch size to the running count under countLock and sets the completion event
		/// once the count exactly equals the reported total. For example, with a total of 5 and
		/// batches of 2 and then 3, the count goes from 2 to 5 and the event is set on the second
		/// batch.
		/// </summary>
		private void UpdateDeviceListCount(PrinterIdentificationTicketCollection param)
		{
			lock (this.countLock)
			{
				if (this.count <= int.MaxValue)
				{
					this.count += param.Count;
				}

				// The check is for equality, so a count that never lands exactly on
				// totalDevicesCount leaves DiscoveryComplete to its 10 second timeout.
				if (this.count == this.totalDevicesCount)
				{
					this.jacProcessingCompletion.Set();
				}
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "we will log and ignore communications errors back to fms")]
		private void SendDiscoveryUpdateInfoToFms(string componentName, DiscoveryUpdateInfo dui)
		{
            DiscoveryObject.tracer.InfoMsg("SendDiscoveryUpdateInfoToFms()");
			try
			{
				HttpStatusCode status = this.serverRestComm.PutDiscoveryUpdateInfo(this.callbackUri, dui);
                // NotFound or Unauthorized means FMS does not recognize this discovery, so the EAP
                // discovery is cancelled through the facade, using the EAP id.
                if (status == HttpStatusCode.NotFound || status == HttpStatusCode.Unauthorized)
                {
                    // server does not recognize this discovery
                    this.log.LogAction(componentName, "canceling discovery: " + this.eapDiscoveryId);
                    try
                    {
                        discoveryFacade.CancelDiscovery(this.eapDiscoveryId);
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (status != HttpStatusCode.NoContent)
                {
                    this.log.LogError(componentName, "error calling PutDiscoveryUpdateInfo : " + status);
                }
			}
			catch (WebException web)
			{
				this.log.LogError(componentName, "error calling PutDiscoveryUpdateInfo", web);
			}
			catch (Exception e)
			{
				this.log.LogError(componentName, "error calling PutDiscoveryUpdateInfo", e);
			}
		}

		/// <summary>
		/// Copies a ticket field by field into the DeviceInfo shape sent to FMS, and throws
		/// ArgumentNullException for a null ticket.
		/// </summary>
		private static DeviceInfo CreateDeviceInfo(PrinterIdentificationTicket ticket)
		{
			if (ticket == null)
			{
				throw new ArgumentNullException("ticket");
			}

			DeviceInfo deviceInfoObject = new DeviceInfo();
			deviceInfoObject.BitronicsId = ticket.BitronicsId;
			deviceInfoObject.DeviceClass = ticket.DeviceClass;
			deviceInfoObject.DeviceManufacturer = ticket.DeviceManufacturer;
			deviceInfoObject.DeviceModel = ticket.ModelName;
			deviceInfoObject.DeviceType = ticket.DeviceType;
			// The ticket's state is converted through its integer value. It is copied and flagged
			// as specified only if that number is defined in DeviceInfoDownloadImageState;
			// otherwise the flag is false.
			if (Enum.IsDefined(typeof(DeviceInfoDownloadImageState), (int)ticket.DownloadImageState))
			{
				deviceInfoObject.DownloadImageState = (DeviceInfoDownloadImageState)ticket.DownloadImageState;
				deviceInfoObject.DownloadImageStateSpecified = true;
			}
			else
			{
				deviceInfoObject.DownloadImageStateSpecified = false;
			}
			deviceInfoObject.GdStatusId = ticket.GdStatusId;
			deviceInfoObject.Hostname = ticket.HostName;
			// HttpSupported is never filled from the ticket, so it is always marked as not
			// specified.
			deviceInfoObject.HttpSupportedSpecified = false;
			deviceInfoObject.IPPrintPort = ticket.IpPrintPort;
			// Port-type numbers are always marked as specified, even when the ticket holds its
			// default value.
			deviceInfoObject.IPPrintPortSpecified = true;
			deviceInfoObject.IPv4Address = ticket.IPv4Address;
			deviceInfoObject.MACAddress = ticket.MacAddress;
			deviceInfoObject.ModelNumber = ticket.ModelNumber;
			deviceInfoObject.NicManufacturer = ticket.NicManufacturer;
			deviceInfoObject.NicModel = ticket.NicModel;
			deviceInfoObject.NicVersion = ticket.NicVersion;
			deviceInfoObject.NumberOfPorts = ticket.NumberOfPorts;
			deviceInfoObject.NumberOfPortsSpecified = true;
			deviceInfoObject.Port = ticket.Port;
			deviceInfoObject.PortSpecified = true;
			deviceInfoObject.PrinterFirmwareVersion = ticket.PrinterFirmwareVersion;
			deviceInfoObject.ResourceMibId = ticket.ResourceMibId;
			deviceInfoObject.ScannerScnModel = null;
			deviceInfoObject.SerialNumber = ticket.SerialNumber;
			deviceInfoObject.SnmpPort = ticket.SnmpPort;
			deviceInfoObject.SnmpPortSpecified = true;
			// Uses the same integer-based mapping as the download image state: an SnmpState number
			// that is undefined in DeviceInfoSnmpState leaves SnmpStateSpecified false.
			if (Enum.IsDefined(typeof(DeviceInfoSnmpState), (int)ticket.SnmpState))
			{
				deviceInfoObject.SnmpState = (DeviceInfoSnmpState)ticket.SnmpState;
				deviceInfoObject.SnmpStateSpecified = true;				
			}
			else
			{
				deviceInfoObject.SnmpStateSpecified = false;
			}
			deviceInfoObject.StandardPrinterId = ticket.StandardPrinterId;
			deviceInfoObject.StandardPrinterMib = ticket.StandardPrinterMib;
			deviceInfoObject.StandardPrinterMibSpecified = true;
			deviceInfoObject.SystemDesc = ticket.SystemDescription;
			deviceInfoObject.SystemName = ticket.SytemName;
			// When ResolvedOids is null, OidValueCollection keeps the value it has on a new
			// DeviceInfo. Otherwise each key/value pair becomes one DeviceInfoOidValue, in
			// enumeration order.
			if (ticket.ResolvedOids != null)
			{
				// Convert the KeyValuePair into one object
				deviceInfoObject.OidValueCollection = ticket.ResolvedOids.Select(x => new DeviceInfoOidValue { key = x.Key, value = x.Value }).ToArray();
			}

			return deviceInfoObject;
		}
	}
}
