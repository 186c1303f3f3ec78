using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// Builds the log messages a connector posts to the cloud: an event code and title, optionally
    /// the outcome (result and status), and optionally the device, whose id, model and serial
    /// number the message then carries.
    /// </summary>
    public static class ServerLogMessageResponseBuilder
    {
        public static ServerLogMessageResponse CreateServerLogMessageResponse(string et, string title)
        {
            return new ServerLogMessageResponse { ET = et, Title = title };
        }

        public static ServerLogMessageResponse CreateServerLogMessageResponse(string et, string title, DeviceIdentifier deviceIdentifier)
        {
            var message = CreateServerLogMessageResponse(et, title);
            message.DeviceId = deviceIdentifier?.DeviceIdentity?.DeviceId;
            message.Model = deviceIdentifier?.DeviceIdentity?.ModelName;
            message.SerialNumber = deviceIdentifier?.DeviceIdentity?.SerialNumber;
            return message;
        }

        public static ServerLogMessageResponse CreateServerLogMessageResponse(string et, string title, string result, string status)
        {
            var message = CreateServerLogMessageResponse(et, title);
            message.Result = result;
            message.Status = status;
            return message;
        }

        public static ServerLogMessageResponse CreateServerLogMessageResponse(string et, string title, string result, string status, DeviceIdentifier deviceIdentifier)
        {
            var message = CreateServerLogMessageResponse(et, title, deviceIdentifier);
            message.Result = result;
            message.Status = status;
            return message;
        }
    }
}
