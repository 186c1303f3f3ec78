namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// The kinds of work the cloud hands a connector and the kinds of result it posts back.
    /// </summary>
    public enum WorkType
    {
        NoOp,
        AssessAndRemediate,
        CancelDiscovery,
        CertificateResult,
        CheckDns,
        CleanTaskScheduler,
        ConnectorRestart,
        ConnectorUpgradeV2,
        CredentialsSync,
        DDMDeleteDevices,
        Device,
        DeviceCacheMissingDevice,
        DeviceCredentials,
        DeviceFirmwareUpgrade,

        // The polling processors tell their work apart by these two values.
        Inventory = 14,
        DeviceListChanged,
        DeviceListUpdate,
        DeviceMsgException,
        DevicePolling,
        ServiceObject = 19,
        DeviceRestart,
        DeviceRetrieveInformation,
        DeviceServerLog,
        Discovery,
        EapLogMessage,
        FirmwareUpgrade,
        ImportDeviceResolutionResponse,
        Internal,
        InvalidDeviceNotification,
        LogEvents,
        LogMessageRequest,
        MVDevicePolling,
        MgmtDeviceCache,
        Polling,
        RemoteEws,
        ResolverDiscover,
        ResolverHostNameDiscover,
        RetrieveConnectorSettings,
        RetrieveLogFiles,
        ServerLogMessage,
        ServerLogMessageResponse,
        ServerLogRequestMessage,
        ServiceLogMessage,
        Settings,
        UpdateConnectorSettings
    }
}
