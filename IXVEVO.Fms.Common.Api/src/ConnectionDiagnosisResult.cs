namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// An unset Error reads as NoError and an unset State as Success, because both are the zero
    /// members.
    /// </summary>
    public class ConnectionDiagnosisResult
    {
        public ConnectionDiagnosisItem Item { get; set; }

        public ConnectionDiagnosisResultError Error { get; set; }

        public ConnectionDiagnosisResultState State { get; set; }
    }

    public enum ConnectionDiagnosisItem
    {
        ConfigFile,
        Configuration,
        InternetConnection,
        RegistrationKey,
        Certificate,
        FmsConnectionCheck,
        Registration,
        Service,
        Verisign,
        WebProxyPing,
        Xmpp
    }

    public enum ConnectionDiagnosisResultError
    {
        NoError,
        None,
        NotFound,
        LoadFailure,
        PropertyMissing,
        NoRegKeyFound,
        RequiredFieldsMissing,
        NotConfigured,
        InternetConnectionFailed,
        WebProxyConnect,
        WebProxyFailure,
        CanNotConnectFMSServer,
        CertificateRevoked,
        ConfigFileHasInvalidRegKey,
        ConfigFileMissingRegKey,
        ConfiguationFileContainsDuplicateProperties,
        ConnectionFailure,
        FailedToLogin,
        InvalidCertificate,
        MissingConfigFile,
        NotRegistered,
        ServiceNotInstalled,
        ServicePassed,
        SymantecCANotReachable,
        Timeout,
        UnableToReadConfigFile,
        UnknownConfigFormatError,
        XmppConfigServerError,
        XmppConfigServerUnreachable
    }

    public enum ConnectionDiagnosisResultState
    {
        Success,
        Warning,
        Failed,
        Info,
        Error,
        Fail,
        Pass,
        /// <summary>
        /// Good has Success's value 0, so the two cannot be told apart once stored, and formatting
        /// that value may print either name.
        /// </summary>
        Good = Success
    }
}
