using System.Runtime.Serialization;
using System.ServiceModel;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference
{
    /// <summary>
    /// The answer to RegisterClient: an empty Error.ErrorMessage means the server registered this client.
    /// </summary>
    [DataContract(Name = "RegistrationStatus", Namespace = "http://schemas.datacontract.org/2004/07/IXVEVO.NordaVo.ManagementConsole.Contract")]
    public class RegistrationStatus
    {
        /// <summary>
        /// The Name and Namespace above must match the server's contract exactly, or the reply no
        /// longer maps onto this type.
        /// </summary>
        [DataMember] public Error Error { get; set; }
        [DataMember] public int CustomerId { get; set; }
        [DataMember] public int InstanceId { get; set; }
        [DataMember] public string AuthorizationKey { get; set; }
    }

    /// <summary>
    /// An information or error notice that the client reports to the server (NotifyInfoOrError).
    /// </summary>
    [DataContract(Name = "TaskInfoContract", Namespace = "http://schemas.datacontract.org/2004/07/IXVEVO.NordaVo.ManagementConsole.Contract")]
    public class TaskInfoContract
    {
        [DataMember] public EnumsClientModuleName ModuleName { get; set; }
        [DataMember] public EnumsNotificationErrorType NotificationErrorType { get; set; }
        [DataMember] public EnumsNotificationInformationType NotificationInformationType { get; set; }
        [DataMember] public EnumsNotificationEventType NotificationEventType { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public string VersionNumber { get; set; }
        [DataMember] public string RegistrationKey { get; set; }
    }

    /// <summary>
    /// A streamed file upload: the file's details in headers, its bytes as the body.
    /// </summary>
    [MessageContract(WrapperName = "RemoteFileInfo", WrapperNamespace = "http://IXVEVO.NordaVo/ManagementConsole", IsWrapped = true)]
    public class RemoteFileInfo : System.IDisposable
    {
        /// <summary>
        /// In a streamed message the stream must be the only body member, so every other value
        /// travels as a header.
        /// </summary>
        [MessageHeader(Namespace = "http://IXVEVO.NordaVo/ManagementConsole")] public string FileName;
        [MessageHeader(Namespace = "http://IXVEVO.NordaVo/ManagementConsole")] public int InstanceId;
        /// <summary>
        /// Sent as given: nothing here sets it from the stream.
        /// </summary>
        [MessageHeader(Namespace = "http://IXVEVO.NordaVo/ManagementConsole")] public long Length;
        [MessageHeader(Namespace = "http://IXVEVO.NordaVo/ManagementConsole")] public string UserId;
        [MessageBodyMember(Namespace = "http://IXVEVO.NordaVo/ManagementConsole", Order = 1)] public System.IO.Stream FileByteStream;

        /// <summary>
        /// A second call does nothing, as the stream is cleared after the first.
        /// </summary>
        public void Dispose()
        {
            FileByteStream?.Dispose();
            FileByteStream = null;
        }
    }

    /// <summary>
    /// Carries no data. An operation that takes a message contract must return one too, or void.
    /// </summary>
    [MessageContract(WrapperName = "UploadFileResponse", WrapperNamespace = "http://IXVEVO.NordaVo/ManagementConsole", IsWrapped = true)]
    public class UploadFileResponse
    {
    }
}
