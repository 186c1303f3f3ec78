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
    }
}
