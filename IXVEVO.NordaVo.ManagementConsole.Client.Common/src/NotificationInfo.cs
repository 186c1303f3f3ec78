namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    /// <summary>
    /// Message body sent with a notification: the error, the kind of event, and the module it came
    /// from.
    /// </summary>
    public class NotificationInfo
    {
        /// <summary>
        /// Gets or sets the error info.
        /// </summary>
        /// <value>
        /// The error info.
        /// </value>
        public NotificationErrorType ErrorInfo { get; set; }

        /// <summary>
        /// Gets or sets the type of the notification information.
        /// </summary>
        /// <value>
        /// The type of the notification information.
        /// </value>
        public NotificationInformationType NotificationInfoType { get; set; }

        /// <summary>
        /// Gets or sets the type of the notification event.
        /// </summary>
        /// <value>
        /// The type of the notification event.
        /// </value>
        public NotificationEventType NotificationEventType { get; set; }

        /// <summary>
        /// Gets or sets the name of the module.
        /// </summary>
        /// <value>
        /// The name of the module.
        /// </value>
        public ClientModuleName ModuleName { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the version number.
        /// </summary>
        /// <value>
        /// The version number.
        /// </value>
        public string VersionNumber { get; set; }
    }
}
