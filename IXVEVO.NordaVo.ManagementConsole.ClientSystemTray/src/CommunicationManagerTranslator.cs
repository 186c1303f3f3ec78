using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract;

namespace IXVEVO.NordaVo.ManagementConsole.ClientSystemTray
{
    /// <summary>
    /// The communication manager's translator with the tray's side: a balloon type that came over the pipe becomes
    /// the popup's type.
    /// </summary>
    public class CommunicationManagerTranslator : Client.CommunicationManager.Translator.CommunicationManagerTranslator
    {
        public NotificationType BaloonDataContractNotificationTypeToPopup(BalloonDataContractNotificationType notificationType)
        {
            switch (notificationType)
            {
                case BalloonDataContractNotificationType.Information:
                    return NotificationType.Information;
                case BalloonDataContractNotificationType.Warning:
                    return NotificationType.Warning;
                // Every other value, including one not named in the enum, shows as an error rather
                // than being dropped.
                default:
                    return NotificationType.Error;
            }
        }

        /// <summary>
        /// The command interpreter's balloon payload maps the same way; a type added to one enum
        /// needs a case in both overloads.
        /// </summary>
        public NotificationType BaloonDataContractNotificationTypeToPopup(CommandInterpreterContractBalloonPayloadNotificationType notificationType)
        {
            switch (notificationType)
            {
                case CommandInterpreterContractBalloonPayloadNotificationType.Information:
                    return NotificationType.Information;
                case CommandInterpreterContractBalloonPayloadNotificationType.Warning:
                    return NotificationType.Warning;
                default:
                    return NotificationType.Error;
            }
        }
    }
}
