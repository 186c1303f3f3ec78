using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract;
using IXVEVO.NordaVo.MC.Client.CommunicationManagerContractForServerCallbackTrayPipes.ServiceContracts;

namespace IXVEVO.NordaVo.ManagementConsole.ClientSystemTray
{
    /// <summary>
    /// The tray's end of the client service's callback pipe (ServerCallBackPipe): each message goes to the
    /// communication manager, which shows it in the main window or the balloon. The channel was opened on the UI
    /// thread, so the calls arrive there.
    /// </summary>
    public class ServerToClientMessagesServiceContractCallBack : IServerToClientMessagesServiceContractCallBack
    {
        public void SendNotificationMessage(BalloonNotificationDataContract notificationDataContract)
        {
            CommunicationManager.CommunicationManagerInstance.SendNotificationMessage(notificationDataContract);
        }

        public void RegistrationStatusMessage(string messagetext)
        {
            CommunicationManager.CommunicationManagerInstance.RegistrationStatusMessage(messagetext);
        }

        public void SendNotificationMessageFromCommandInterpreter(BalloonNotificationDataContractForCommandInterpreter notificationDataContract)
        {
            CommunicationManager.CommunicationManagerInstance.SendNotificationMessageFromCommandInterpreter(notificationDataContract);
        }

        public void JAMRegistrationStatusMessage(string messagetext)
        {
            CommunicationManager.CommunicationManagerInstance.JAMRegistrationStatusMessage(messagetext);
        }

        public void JAMRegistrationDetailMessage(JAMRegistrationDetailDataContract jamRegistrationDetailDataContract)
        {
            CommunicationManager.CommunicationManagerInstance.JAMRegistrationDetailMessage(jamRegistrationDetailDataContract);
        }

        public void JAMVersionStateMessage(JAMRegistrationDetailDataContract jamRegistrationDetailDataContract)
        {
            CommunicationManager.CommunicationManagerInstance.JAMVersionStateMessage(jamRegistrationDetailDataContract);
        }
    }
}
