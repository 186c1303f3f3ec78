using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract;
using System.ServiceModel;

namespace IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.ServiceContracts
{
    /// <summary>
    /// The client service's pipe (net.pipe://localhost/Server): the executer, the command-line interface and the tray call it.
    /// </summary>
    [ServiceContract]
    public interface IClientToServerMessagesServiceContract
    {
        [OperationContract]
        void NotifyCommandExecutionStatus(bool isSuccess, string guid, string message, string resultFileName);

        [OperationContract]
        void NotifyRegistryChange(string name, string value);

        [OperationContract]
        void NotifyStartingExecution();

        [OperationContract]
        void NotifyUploadfile(string fullyQualifiedFile);

        [OperationContract]
        void SendRegistrationKeyToServer(JAMRegistrationDetailDataContract jamRegistrationDetailDataContract);

        [OperationContract]
        void GetJAMRegistrationDetailfromServer();

        [OperationContract]
        void GetJAMVersionStatefromServer();

        [OperationContract]
        void UpdateJAMProxyDetailsToServer();

        [OperationContract]
        void NotifyproceedInstallation(bool installNow);

        [OperationContract]
        void NotifywaitingtimeofInstallation(double waitingTime);

        [OperationContract]
        void OkayCancelBalloonNotificationResponse(OkayCancelBalloonNotificationResponseDataContract okayCancelResponse);
    }

    /// <summary>
    /// The executer service's pipe (net.pipe://localhost/ExecuterClient), called by the client service.
    /// </summary>
    [ServiceContract]
    public interface IServerToExecuterMessagesServiceContract
    {
        [OperationContract]
        void SendStartExecuterServiceNotification(string scriptParameters);

        [OperationContract]
        void SendExternalCommandToExecute(ExternalCommandExecuterDataContract externalCommandExecuterDataContract);

        [OperationContract]
        void StartService(string serviceName);

        [OperationContract]
        void StopService(string serviceName);
    }
}
