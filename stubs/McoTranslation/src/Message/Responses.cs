// Stand-in for the device library's MCO translation (McoTranslation.Message): the response to a
// device request, with the result of the device as a whole and of each MCO.
using System.Collections.Generic;
using System.Collections.Specialized;
using EapDeviceLib;
using McoCommonLib.MCObjectModel;

namespace McoTranslation.Message
{
    /// <summary>The result of one MCO, and of a request as a whole.</summary>
    public enum McoResultCode
    {
        Success,
        NotSupported,
        Failure,
        Unavailable,
        Cancelled,
    }

    public enum McoResultReason
    {
        None,
        /// <summary>The MCO name is outside the library's table.</summary>
        UnsupportedItem,
        /// <summary>The device has no value at the item's OID.</summary>
        NotPresent,
        /// <summary>The device refused to write the item.</summary>
        NotWritable,
        /// <summary>The value does not fit the item (refused before or by the device).</summary>
        InvalidValue,
        /// <summary>The device answered with another SNMP error.</summary>
        DeviceError,
        CommunicationTimeout,
        /// <summary>The device could not be asked (bad address, identity mismatch, no operation).</summary>
        DeviceFailure,
    }

    public class McoResponseResult
    {
        public McoResultCode ResultCode { get; set; }

        public McoResultReason ResultReason { get; set; }

        /// <summary>Details of the result: the item's OID, the device's SNMP error.</summary>
        public NameValueCollection ResultDetails { get; } = new NameValueCollection();
    }

    public class McoResponse
    {
        /// <summary>One result per MCO of the request, keyed by the request's own MCO objects.</summary>
        public Dictionary<Mco, McoResponseResult> McoResponses { get; } = new Dictionary<Mco, McoResponseResult>();
    }

    public class McoDeviceResponse : McoResponse
    {
        /// <summary>The caller's correlation data; the stand-in's requests carry none.</summary>
        public string CorrelationData { get; set; }

        public DeviceResultCode DeviceResultCode { get; set; }

        public DeviceResultReason DeviceResultReason { get; set; }

        /// <summary>Details of the device result: the address, the SNMP version that answered, an error.</summary>
        public NameValueCollection DeviceResultDetails { get; } = new NameValueCollection();

        public MCInfo MCInfo { get; set; }

        /// <summary>The identity the device reported; null when the device was not reached.</summary>
        public ResolvedDeviceInformation ResolvedDeviceInformation { get; set; }

        public McoResultCode ResponseResultCode { get; set; }

        public McoResultReason ResponseResultReason { get; set; }
    }

    /// <summary>Information about the MCO configuration a device was answered with; the stand-in has none.</summary>
    public class MCInfo
    {
    }
}
