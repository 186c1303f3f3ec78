namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// Settings for an automatic discovery run, with the credentials and OIDs used to query the
    /// devices it finds.
    /// </summary>
    public class AutoDiscovery
    {
        public string LdapTree { get; set; }

        public bool SkipAd { get; set; }

        public int Hops { get; set; }

        public CredentialsType Credentials { get; set; }

        public DeviceOid[] OidCollection { get; set; }
    }
}
