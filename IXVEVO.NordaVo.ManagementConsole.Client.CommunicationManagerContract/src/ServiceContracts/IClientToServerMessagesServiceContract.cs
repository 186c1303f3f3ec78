using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract;
using System.ServiceModel;

namespace IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.ServiceContracts
{
    /// <summary>
    /// What the executer, the command-line interface and the tray tell the client service over
    /// net.pipe://localhost/Server.
    /// </summary>
    [ServiceContract]
    public interface IClientToServerMessagesServiceContract
    {
        [OperationContract]
        void NotifyCommandExecutionStatus(bool isSuccess, string guid, string message, string resultFileName);

        [OperationContract]
        void NotifyRegistryChange(string registryName, string registryValue);

        /// <summary>
        /// The executer has started an update package's installer.
        /// </summary>
        [OperationContract]
        void NotifyStartingExecution();

        /// <summary>
        /// Asks the client service to upload a file of the UploadFileStore to the server.
        /// </summary>
        [OperationContract]
        void NotifyUploadfile(string fileName);

        /// <summary>
        /// The tray's registration form: register this client with the management server (and the JAM connector).
        /// </summary>
        [OperationContract]
        void SendRegistrationKeyToServer(JAMRegistrationDetailDataContract jamRegistrationDetailDataContract);

        [OperationContract]
        void GetJAMRegistrationDetailfromServer();

        [OperationContract]
        void GetJAMVersionStatefromServer();

        [OperationContract]
        void UpdateJAMProxyDetailsToServer();

        /// <summary>
        /// The user's answer to the install balloon: install now or not.
        /// </summary>
        [OperationContract]
        void NotifyproceedInstallation(bool installNow);

        /// <summary>
        /// The user postponed the installation by the given minutes.
        /// </summary>
        [OperationContract]
        void NotifywaitingtimeofInstallation(double waitingTime);

        /// <summary>
        /// The user's answer to a command's OK/Cancel balloon.
        /// </summary>
        [OperationContract]
        void OkayCancelBalloonNotificationResponse(OkayCancelBalloonNotificationResponseDataContract okayCancelResponse);
    }
}
