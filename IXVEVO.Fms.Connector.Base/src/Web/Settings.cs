namespace IXVEVO.Fms.Connector.Base.Web
{
    /// <summary>
    /// The connector settings the local UI reads and posts (api/settings).
    /// </summary>
    public class Settings
    {
        public string RegistrationKey { get; set; }

        public string Version { get; set; }

        public string ConnectorGuid { get; set; }

        public string ConnectorId { get; set; }

        public string Notes { get; set; }

        public bool UseProxy { get; set; }

        public string ProxyHost { get; set; }

        /// <summary>
        /// Nullable, so JSON with no port or a null port binds to null instead of to 0.
        /// </summary>
        public int? ProxyPort { get; set; }

        public bool UseProxyCredentials { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxyPassword { get; set; }

        public string IsvApiKey { get; set; }

        public string ApiKey { get; set; }
    }
}
