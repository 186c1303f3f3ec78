namespace IXVEVO.Fms.Common.Api.Proxy
{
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
        RegistrationKey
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
        WebProxyFailure
    }

    public enum ConnectionDiagnosisResultState
    {
        Success,
        Warning,
        Failed,
        Info,
        Error
    }
}
