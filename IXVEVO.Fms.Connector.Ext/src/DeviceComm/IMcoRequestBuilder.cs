namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using McoTranslation.Message;
    using EapDeviceLib;

    /// <summary>
    /// The public members of McoRequestBuilder, its one implementation.
    /// </summary>
    public interface IMcoRequestBuilder
    {
        DeviceAccess BuildDeviceAccess(DeviceRequest deviceRequest);
        /// <summary>
        /// Both overloads take the verification flag second, under different names.
        /// </summary>
        McoDeviceRequest BuildMcoDeviceRequest(DeviceRequest deviceRequest, bool doDeviceVerification);
        McoDeviceRequest BuildMcoDeviceRequest(InternalDeviceRequest request, bool performDeviceVerification);
    }
}
