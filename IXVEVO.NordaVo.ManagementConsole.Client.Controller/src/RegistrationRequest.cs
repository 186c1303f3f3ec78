 namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller
{
    /// <summary>
    /// The class holds no checks. The "mandatory if" rules on the proxy fields must be kept by
    /// whoever fills it. ProxyPort is nullable, so an unset port stays distinct from 0.
    /// </summary>
    public class RegistrationRequest
    {
        /// <summary>
        /// The registration key provided by CMS for the Connector.
        /// </summary>
        public string RegistrationKey { get; set; }
        public string IsvApiKey { get; set; }
       /// <summary>
        /// Flag for using Proxy
        /// </summary>
        public bool UseProxy { get; set; }
        /// <summary>
        /// Proxy host name
        /// Mandatory, if UseProxy is true
        /// </summary>
        public string ProxyHost { get; set; }
        /// <summary>
        /// Proxy port for the proxy host
        /// Mandatory, if UseProxy is true
        /// </summary>
        public int? ProxyPort { get; set; }
        /// <summary>
        /// Flag to use proxy credentials
        /// </summary>
        public bool UseProxyCredentials { get; set; }
        /// <summary>
        /// User name for Proxy host credential
        /// Mandatory, if UseProxyCredentials is true
        /// </summary>
        public string ProxyUserName { get; set; }
        /// <summary>
        /// Password for Proxy host credential
        /// Mandatory, if UseProxyCredentials is true
        /// </summary>
        public string ProxyPassword { get; set; }
        /// <summary>
        /// First name of the administrator responsible for this connector.
        /// </summary>
        public string FirstName { get; set; }
        /// <summary>
        /// Last  name of the administrator responsible for this connector.
        /// </summary>
        public string LastName { get; set; }
        /// <summary>
        /// Email  address of the administrator responsible for this connector.
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// Phone  number of the administrator responsible for this connector.
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// Any extra information about this connector.
        /// </summary>
        public string Notes { get; set; }
        /// <summary>
        /// Instance Id
        /// </summary>
        public string ConnectorId { get; set; }
        /// <summary>
        /// It has no link to ConnectorId in this class. The two are set independently.
        /// </summary>
        public string ConnectorGUID { get; set; }
    }

}
