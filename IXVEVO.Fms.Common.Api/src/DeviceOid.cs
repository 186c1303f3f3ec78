namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// An OID to query during discovery, tagged with its kind.
    /// </summary>
    public class DeviceOid
    {
        public string Oid { get; set; }

        public DeviceOidOidType OidType { get; set; }
    }
}
