using System.ServiceModel;
using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract;

namespace IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.ServiceContracts
{
    /// <summary>
    /// What the client service asks of the executer service over net.pipe://localhost/ExecuterClient.
    /// </summary>
    [ServiceContract]
    public interface IServerToExecuterMessagesServiceContract
    {
        /// <summary>
        /// Runs the update package's installer from the given package folder.
        /// </summary>
        [OperationContract]
        void SendStartExecuterServiceNotification(string scriptParameters);

        /// <summary>
        /// Runs a command library script.
        /// </summary>
        [OperationContract]
        void SendExternalCommandToExecute(ExternalCommandExecuterDataContract externalCommandExecuterDataContract);

        [OperationContract]
        void StartService(string serviceName);

        [OperationContract]
        void StopService(string serviceName);
    }
}
