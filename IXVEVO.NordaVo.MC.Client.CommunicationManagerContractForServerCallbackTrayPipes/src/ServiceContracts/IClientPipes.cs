using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract;
using System.ServiceModel;

namespace IXVEVO.NordaVo.MC.Client.CommunicationManagerContractForServerCallbackTrayPipes.ServiceContracts
{
    /// <summary>
    /// The client service's callback pipe (net.pipe://localhost/ServerCallBackPipe): a tray calls in with its id and
    /// the service keeps the tray's callback channel.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IServerToClientMessagesServiceContractCallBack))]
    public interface IClientPipes
    {
        [OperationContract]
        void ClientCallbackHeartBeat(string clientId);
    }

    /// <summary>
    /// What the client service pushes back to a tray over its callback channel.
    /// </summary>
    public interface IServerToClientMessagesServiceContractCallBack
    {
        [OperationContract(IsOneWay = true)]
        void SendNotificationMessage(BalloonNotificationDataContract notificationDataContract);

        [OperationContract(IsOneWay = true)]
        void RegistrationStatusMessage(string messagetext);

        [OperationContract(IsOneWay = true)]
        void SendNotificationMessageFromCommandInterpreter(BalloonNotificationDataContractForCommandInterpreter notificationDataContract);

        [OperationContract(IsOneWay = true)]
        void JAMRegistrationStatusMessage(string messagetext);

        [OperationContract(IsOneWay = true)]
        void JAMRegistrationDetailMessage(JAMRegistrationDetailDataContract jamRegistrationDetailDataContract);

        [OperationContract(IsOneWay = true)]
        void JAMVersionStateMessage(JAMRegistrationDetailDataContract jamRegistrationDetailDataContract);
    }
}
