namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Plugins;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.CommunicationLibrary;
    using IXVEVO.Fms.CommunicationLibrary.Snmp;
    using IXVEVO.Fms.CommunicationLibrary.Snmp.Composite;
    using IXVEVO.Fms.Connector.Base;
    using IXVEVO.Fms.Connector.Ext.Snmp;
    using IXVEVO.Fms.Proxy.Snmp;

    /// <summary>
    /// Multivendor device work: reads the OIDs of every composite SNMP item from the device with
    /// plain SNMP (the device's read community, "public" when it has none) and answers with one
    /// variable binding per OID.
    /// </summary>
    public class MVDeviceWorkHandler : WorkHandler<MVDeviceRequest, MVDeviceResponse>
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(MVDeviceWorkHandler));

        private readonly ICompositeSnmp compositeSnmp;

        public MVDeviceWorkHandler(IWorkResultResponder responder, ICompositeSnmp compositeSnmp) : base(responder)
        {
            Guard.ArgumentNotNull(compositeSnmp, nameof(compositeSnmp));
            this.compositeSnmp = compositeSnmp;
        }

        public override WorkType WorkType => WorkType.MVDevicePolling;

        protected override async Task HandleAsync(IDictionary<string, string> correlationData, MVDeviceRequest request, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(request, nameof(request));
            // Read failures come back inside the response's State, so a result is posted for them
            // too.
            PostResult(correlationData, await SubmitAsync(request, cancelToken));
        }

        /// <summary>
        /// A device that doesn't answer gives an Error state with the reason DVC_TIMEOUT; an
        /// address-less request or a request without OIDs gives Failed.
        /// </summary>
        public Task<MVDeviceResponse> SubmitAsync(MVDeviceRequest request, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(request, nameof(request));
            // The SNMP read is synchronous, so it runs on the thread pool; the token only stops a
            // run that hasn't started.
            return Task.Run(() => Submit(request), cancelToken);
        }

        private MVDeviceResponse Submit(MVDeviceRequest request)
        {
            // VariableBindings starts as an empty list, so a failed response never carries null.
            var response = new MVDeviceResponse { DeviceIdentifier = request.DeviceIdentifier, VariableBindings = new List<VariableBinding>() };
            Addressing addressing = request.DeviceIdentifier?.Addressing;
            // With UseHostName true the host name is used as it stands; otherwise the IP address,
            // or the host name when the IP is null. An empty IP does not fall back and fails the
            // check below.
            string host = addressing?.UseHostName == true ? addressing.HostName : addressing?.IPAddress ?? addressing?.HostName;
            // Null item lists and null OID lists count as empty. OIDs are flattened in item order
            // with duplicates kept, and all are read as OctetString.
            var requests = (request.MVSnmpItems ?? Enumerable.Empty<CompositeSnmpItem>())
                .SelectMany(item => item.Oids ?? Enumerable.Empty<string>())
                .Select(oid => new SnmpGetRequest { ObjectIdentifier = oid, ObjectIdentifierType = SnmpOidType.OctetString })
                .ToList();
            // Nothing is sent without a host or an OID; this ends as
            // Failed/ConfigurationException.
            if (string.IsNullOrEmpty(host) || requests.Count == 0)
            {
                response.State = new State { Result = DeviceResultStatus.Failed.ToString(), Reason = DeviceResultReason.ConfigurationException.ToString() };
                return response;
            }

            // DeviceIdentifier is non-null here, since host came from it. An empty password is
            // kept; only a missing one becomes "public".
            var credentials = new SnmpCredentials { Community = request.DeviceIdentifier.DeviceCredentials?.SnmpV1V2Read?.Password ?? "public" };
            try
            {
                // Timeout and retry counts are read again on every call.
                var values = compositeSnmp.GetVariableBindingValues(new DeviceAddress { HostAddress = host }, credentials, requests,
                    Utility.GetNumberOfTimeout(), Utility.GetNumberOfRetries());
                // One binding per returned value, in the order compositeSnmp gives them.
                response.VariableBindings = values.Select(VariableBindingConverter.ConvertToVariableBinding).ToList();
                response.State = new State { Result = DeviceResultStatus.Completed.ToString(), Reason = DeviceResultReason.Success.ToString() };
            }
            catch (DeviceTimeoutException ex)
            {
                Tracer.WarningMsg("Device {0} did not answer", ex, host);
                // Only a timeout is an Error; every other failure below is Failed.
                response.State = new State { Result = DeviceResultStatus.Error.ToString(), Reason = DeviceResultReason.DVC_TIMEOUT.ToString() };
            }
            catch (Exception ex)
            {
                // This includes errors from converting values; bindings from such a run are not
                // kept, so the list stays empty.
                Tracer.WarningMsg("Reading device {0} failed", ex, host);
                response.State = new State { Result = DeviceResultStatus.Failed.ToString(), Reason = DeviceResultReason.DeviceCommunicationError.ToString() };
            }

            return response;
        }
    }
}
