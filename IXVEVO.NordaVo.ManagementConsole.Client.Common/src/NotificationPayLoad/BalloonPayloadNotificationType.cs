/*
 * Serializable enum that gives each kind of balloon notification payload a fixed numeric value.
 */
using System;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad
{
    [Serializable]
    public enum BalloonPayloadNotificationType
    {
        Information = 0,
        Warning = 1,
        Error = 2,
        SimpleMessage = 3,
        LicenseManager = 4
    }
}
