namespace IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad
{
    /// <summary>
    /// Different instance of notification payload
    /// </summary>
    public class BalloonNotificationPayload
    {
        /// <summary>
        /// notification type
        /// </summary>
        /// <value>
        /// The type of the notification.
        /// </value>
        public BalloonPayloadNotificationType NotificationType { get; set; }

        /// <summary>
        /// specify the balloon message //message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [generalpanel visible true false].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [generalpanel visible true false]; otherwise, <c>false</c>.
        /// </value>
        public bool GeneralpanelVisibleTrueFalse { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [hide close button].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [hide close button]; otherwise, <c>false</c>.
        /// </value>
        public bool HideCloseButton { get; set; }
    }
}
