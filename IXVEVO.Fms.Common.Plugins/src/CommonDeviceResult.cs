/*
 * Result codes and reasons for configuration items and for whole devices, in four enums. None of
 * the members is given an explicit value, so each enum is numbered from zero in declaration order.
 * The first member is therefore the default for any unset field.
 */
namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// Zero, and so the default, is Failed rather than None, so an uninitialized code reads as a
    /// failure.
    /// </summary>
    public enum CommonConfigItemResultCode
    {
        Failed,
        ItemNotFound,
        ItemNotSupported,
        None,
        Success,
        TransformNotSupported
    }

    /// <summary>
    /// The default is AclDuplicateServerAddress, the first member. None has to be assigned
    /// explicitly.
    /// </summary>
    public enum CommonConfigItemResultReason
    {
        AclDuplicateServerAddress,
        DeviceError,
        DeviceSubscriptionTableFull,
        DsmpNetworkTimeout,
        DsmpSetAuthorizationFailed,
        FileSystemAccessAuthorizationFailed,
        FileSystemAccessPasswordChangeFailed,
        HttpAuthorizationFailed,
        InvalidInput,
        ManagedByDSS,
        MappingFailed,
        NetworkConnectionRefused,
        NetworkTimeout,
        None,
        NotImplemented,
        PjlAuthorizationFailed,
        SetVerifyFailed,
        SnmpReadOnlyMode,
        SnmpSetAuthorizationFailed,
        TlsCertificateValidationFailed,
        ValueNotPresent,
        ValueNotSupported
    }

    /// <summary>
    /// Zero and default is Canceled. This enum has no None member.
    /// </summary>
    public enum CommonDeviceResultCode
    {
        Canceled,
        DeviceNotReachable,
        DeviceNotSupported,
        DeviceSupported,
        InProcess,
        MVDiscoveryOutOfDate,
        NameResolutionFailure,
        ProxyError,
        SnmpReadAuthenticationFailure,
        SnmpV3AuthenticationFailure,
        UnknownException,
        UnrecognizableDevice,
        /// <summary>
        /// Last member, value 12. Members added after it leave the earlier numbers unchanged.
        /// Inserting one elsewhere shifts every later value, which matters wherever the numbers
        /// themselves are kept.
        /// </summary>
        DeviceNotSame
    }

    /// <summary>
    /// The default is Applied, the first member, even though None exists further down.
    /// </summary>
    public enum CommonDeviceResultReason
    {
        Applied,
        CloudConnectorBadRequestFormat,
        CloudConnectorInternalError,
        CloudConnectorInvalidResponseFormat,
        CloudConnectorNameResolutionFailure,
        CloudConnectorDeviceError,
        ConnectorWebHandlerNameResolutionFailure,
        CloudConnectorTimeout,
        ConnectorWebHandlerDeviceError,
        None,
        PingFailed,
        SnmpHandlerBadRequestFormat,
        SnmpHandlerDeviceError,
        SnmpHandlerTimeout,
        SupportedModelFw,
        UnknownDeviceFw,
        UnknownNetworkFw,
        UnsupportedDeviceFw,
        UnsupportedDeviceModel,
        UnsupportedNetworkFw,
        UnsupportedNetworkModel,
        XmppProxyBadRequestFormat,
        XmppProxyConnectorUnavailable,
        XmppProxyInternalError,
        XmppProxyInvalidResponseFormat,
        XmppProxyTimeout,
        XmppProxyXmppLogOnFailure,
        XmppProxyXmppServiceUnavailable,
        XmppProxyConnectionFailure
    }
}
