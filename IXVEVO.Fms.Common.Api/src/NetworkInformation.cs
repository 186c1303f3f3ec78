namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// How the connector is reached, and whether it goes out through a web proxy.
    /// </summary>
    public class NetworkInformation
    {
        public string Hostname { get; set; }

        /// <summary>
        /// An array, so that every address of the host can be listed.
        /// </summary>
        public string[] IPAddress { get; set; }

        public string Version { get; set; }

        public NetworkInformationWebProxy WebProxy { get; set; }
    }

    public class NetworkInformationWebProxy
    {
        public string Server { get; set; }

        public int Port { get; set; }

        public bool UseCredentials { get; set; }
    }
}
