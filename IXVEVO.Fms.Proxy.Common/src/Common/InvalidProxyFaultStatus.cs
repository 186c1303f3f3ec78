/*
 * Lists the reasons an InvalidProxyFault can carry; each member is marked EnumMember so its value
 * serializes as part of the WCF data contract.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    [DataContract]
    public enum InvalidProxyFaultStatus
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        InvalidProxy,
        [EnumMember]
        NoServerContact,
        [EnumMember]
        NetworkUnavailable,
        [EnumMember]
        ServiceUnavailable,
        [EnumMember]
        DNSFailure
    }
}
