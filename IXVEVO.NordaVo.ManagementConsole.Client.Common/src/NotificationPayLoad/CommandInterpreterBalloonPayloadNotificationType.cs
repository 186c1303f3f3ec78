/*
 * Serializable enum of command interpreter balloon kinds; its last member is set to 5, so values 3
 * and 4 are not used.
 */
using System;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad
{
    [Serializable]
    public enum CommandInterpreterBalloonPayloadNotificationType
    {
        Information = 0,
        Warning = 1,
        Error = 2,
        OkayCancelButtonWithURLWithBodyInputs = 5
    }
}
