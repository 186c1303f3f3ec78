namespace IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad
{
    /// <summary>
    /// Payload message in UpdateCommandStatus notification
    /// </summary>
    public class UpdateCommandStatusPayload
    {
        /// <summary>
        /// Possible Command status values
        /// </summary>
        public enum PayLoadCommandStatus
        {
            InQueue = 1,
            CommandPicked,
            CommandAccepted,
            CommandCancelled,
            InProcess,
            ProcessCompleted,
            ProcessFailed,
            ProcessTimedOut
        }
        /// <summary>
        /// Gets or sets the GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public string Guid { get; set; }

        /// <summary>
        /// Gets or sets the command status.
        /// </summary>
        /// <value>
        /// The command status.
        /// </value>
        public PayLoadCommandStatus CommandStatus { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }
        /// <summary>
        /// Plain auto-property; no rule on its value is set here.
        /// </summary>
        public string ResultFileName { get; set; }
    }
}
