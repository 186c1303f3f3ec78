namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// The registration request a connector posts to /ProxyAPI/Proxies.
    /// </summary>
    public class CloudProxyIdentification
    {
        public string CloudProxyID { get; set; }

        public string RegistrationKey { get; set; }

        public string IsvApiKey { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Not nullable, so it reads as OoB, the zero member, when never set.
        /// </summary>
        public CloudProxyIdentificationAssociatedCloudProxyID AssociatedCloudProxyID { get; set; }

        public CloudProxyInformation CloudProxyInformation { get; set; }
    }

    public enum CloudProxyIdentificationAssociatedCloudProxyID
    {
        OoB,
        None
    }
}
