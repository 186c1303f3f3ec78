using System;
using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Api.Proxy
{
    public class DeviceRestartRequest
    {
        public long DeviceId { get; set; }

        public int CustomerId { get; set; }
    }

    public class DeviceRestartResponse
    {
        public long DeviceId { get; set; }

        public int CustomerId { get; set; }

        public State State { get; set; }
    }

    /// <summary>
    /// Asks the connector to refresh its device cache from the cloud.
    /// </summary>
    public class DeviceCacheRequest
    {
        public bool FlushAndReplaceIsRequested { get; set; }
    }

    /// <summary>
    /// Devices the cloud changed, for the connector to update in its cache.
    /// </summary>
    public class ChangedDeviceListRequest
    {
        public IEnumerable<ChangedDevice> DeviceList { get; set; }
    }

    public class ChangedDevice
    {
        public CacheDevice CacheDevice { get; set; }

        public bool? IsNotified { get; set; }
    }

    public class DeviceCacheMissingDeviceResponse
    {
        public long DeviceId { get; set; }
    }

    public class InvalidDeviceListRequest
    {
        public IEnumerable<ProxyInvalidDevice> InvalidDeviceList { get; set; }
    }

    /// <summary>
    /// A device the cloud refused for its serial number.
    /// </summary>
    public class ProxyInvalidDevice
    {
        public string ModelName { get; set; }

        public string SerialNumber { get; set; }

        public string HostName { get; set; }

        public string IPAddress { get; set; }
    }

    public class RemoteEwsRequest
    {
        public long DeviceId { get; set; }

        public Uri RemoteEwsHost { get; set; }
    }

    /// <summary>
    /// A real-time event subscription the connector made on a device.
    /// </summary>
    public class SubscriptionDetails
    {
        public string CategoryName { get; set; }

        public Guid SubscriptionGuid { get; set; }

        public long? DeviceId { get; set; }
    }

    /// <summary>
    /// The result of one config item, as the real-time eventing work reports it.
    /// </summary>
    public enum DeviceItemResult
    {
        Success,
        Failed
    }

    /// <summary>
    /// Whether a device was found, as the device result file reports it.
    /// </summary>
    public enum DeviceDiscoveryResult
    {
        Found,
        NotFound,
        FoundNotSupported
    }

    /// <summary>
    /// Composite SNMP items to read from a multi-vendor device.
    /// </summary>
    public class MVDeviceRequest
    {
        public DeviceIdentifier DeviceIdentifier { get; set; }

        public IEnumerable<CompositeSnmpItem> MVSnmpItems { get; set; }

        public long? GetDeviceId()
        {
            return DeviceIdentifier?.DeviceIdentity?.DeviceId;
        }
    }

    /// <summary>
    /// A named item read through SNMP: the OIDs whose values make it up.
    /// </summary>
    public class CompositeSnmpItem
    {
        public string Name { get; set; }

        public IEnumerable<string> Oids { get; set; }
    }

    public class MVDeviceResponse
    {
        public DeviceIdentifier DeviceIdentifier { get; set; }

        public State State { get; set; }

        public IEnumerable<VariableBinding> VariableBindings { get; set; }

        public bool IsSuccessResponse()
        {
            return State.IsSuccess();
        }

        public long? GetDeviceId()
        {
            return DeviceIdentifier?.DeviceIdentity?.DeviceId;
        }

        public MVDeviceResponse CreateIPAddressSuppressedResponse(bool suppressIPAddress)
        {
            if (!suppressIPAddress)
            {
                return this;
            }

            var response = (MVDeviceResponse)MemberwiseClone();
            response.DeviceIdentifier = DeviceIdentifier?.WithoutIPAddress();
            return response;
        }
    }

    /// <summary>
    /// Credentials the cloud adds, updates or removes, for one device or for all (global).
    /// </summary>
    public class DeviceCredentialsRequest
    {
        public DeviceCredentialsAction Action { get; set; }

        public DeviceCredentials Credentials { get; set; }

        public bool GlobalCredential { get; set; }

        public string CredType { get; set; }

        public bool IsCredentialSync { get; set; }
    }

    public class DeviceCredentialsResponse
    {
        public DeviceCredentialsAction Action { get; set; }

        public bool ActionSuccessful { get; set; }

        public string CredType { get; set; }

        public bool IsGlobal { get; set; }

        public bool IsCredentialSync { get; set; }
    }

    public enum DeviceCredentialsAction
    {
        AddCredentials,
        UpdateCredentials,
        RemoveCredentials,
        Upsert
    }

    /// <summary>
    /// The cloud asks for the connector's stored credential sets (Get) or hands it its own (Set).
    /// </summary>
    public class CredentialsSyncRequest
    {
        public SyncType SyncRequest { get; set; }

        public string ConnectorId { get; set; }

        public Dictionary<long, DeviceCredentials> Credentials { get; set; }
    }

    public class CredentialsSyncResponse
    {
        public string ConnectorId { get; set; }

        public Dictionary<long, DeviceCredentials> Credentials { get; set; }
    }

    public enum SyncType
    {
        Get,
        Set
    }

    /// <summary>
    /// The cloud's answer to a certificate signing request.
    /// </summary>
    public class CsrResponse
    {
        public CertificateResult Result { get; set; }

        public string CertificateData { get; set; }

        public string CorrelationId { get; set; }
    }

    public enum CertificateResult
    {
        Success,
        Failure
    }
}
