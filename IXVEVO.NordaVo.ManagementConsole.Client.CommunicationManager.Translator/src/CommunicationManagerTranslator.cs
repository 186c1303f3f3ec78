/*
 * Translates balloon notification severities from the common payload enums into the enums of the
 * communication manager data contract. There are two independent mappings, one for general balloon
 * notifications and one for command interpreter balloon notifications. Both keep no state and need
 * no call order.
 */
#region

using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract;

#endregion

namespace IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManager.Translator
{
    public class CommunicationManagerTranslator
    {
        /// <summary>
        /// Maps Error, Information and Warning to the contract member of the same name, so adding a
        /// payload member needs a matching case here.
        /// </summary>
        public BalloonDataContractNotificationType BaloonNotificationTypePayloadToContract(
            Common.NotificationPayLoad.BalloonPayloadNotificationType balloonNotificationType)
        {
            BalloonDataContractNotificationType result;

            switch (balloonNotificationType)
            {
                case Common.NotificationPayLoad.BalloonPayloadNotificationType.Error:
                    result = BalloonDataContractNotificationType.Error;
                    break;
                case Common.NotificationPayLoad.BalloonPayloadNotificationType.Information:
                    result = BalloonDataContractNotificationType.Information;
                    break;
                case Common.NotificationPayLoad.BalloonPayloadNotificationType.Warning:
                    result = BalloonDataContractNotificationType.Warning;
                    break;
                // Any other value, such as an integer cast to the enum that names no member, is
                // reported as Error rather than rejected or thrown.
                default:
                    result = BalloonDataContractNotificationType.Error;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Same mapping as above, but between the command interpreter enum pair, so both methods
        /// must be changed together when severities change.
        /// </summary>
        public CommandInterpreterContractBalloonPayloadNotificationType
            BaloonNotificationTypeCommandInterpreterPayloadToContract(
            Common.NotificationPayLoad.CommandInterpreterBalloonPayloadNotificationType
                commandInterpreterBalloonPayloadNotificationType)
        {
            CommandInterpreterContractBalloonPayloadNotificationType result;


            switch (commandInterpreterBalloonPayloadNotificationType)
            {
                case Common.NotificationPayLoad.CommandInterpreterBalloonPayloadNotificationType.Error:
                    result = CommandInterpreterContractBalloonPayloadNotificationType.Error;
                    break;
                case Common.NotificationPayLoad.CommandInterpreterBalloonPayloadNotificationType.Information:
                    result = CommandInterpreterContractBalloonPayloadNotificationType.Information;
                    break;
                case Common.NotificationPayLoad.CommandInterpreterBalloonPayloadNotificationType.Warning:
                    result = CommandInterpreterContractBalloonPayloadNotificationType.Warning;
                    break;
                // Unmatched values fall back to Error here as well, matching the general balloon
                // mapping.
                default:
                    result = CommandInterpreterContractBalloonPayloadNotificationType.Error;
                    break;
            }

            return result;
        }
    }
}
