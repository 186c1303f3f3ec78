namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// Discovery over explicit address ranges, with credentials and OIDs as in AutoDiscovery.
    /// </summary>
    public class IPRangeDiscovery
    {
        public IPRangeDiscoveryRange[] Ranges { get; set; }

        public CredentialsType Credentials { get; set; }

        public DeviceOid[] OidCollection { get; set; }
    }
}
