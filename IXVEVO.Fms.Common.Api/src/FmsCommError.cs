namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// The kind of failure a relayed request met, as reported back to the cloud in a CommErrorResponse.
    /// </summary>
    public enum FmsCommError
    {
        Unknown,
        Ok,
        NoError,
        ApplicationLayerError,
        BadRequestFormat,
        CommError,
        CommandHandlerFailure,
        Communication,
        DestinationNotFound,
        DeviceCommError,
        DnsFailure,
        GeneralError,
        HostNotFound,
        InternalError,
        InvalidData,
        InvalidRequest,
        InvalidSnmpRequest,
        ProtocolError,
        UnknownHost
    }
}
