namespace IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad
{
    /// <summary>
    /// Payload to sent along with the notification from connection manager
    /// </summary>
    public class StringValuePayload
    {
        /// <summary>
        /// payload message its a string value
        /// </summary>
        private string stringValue;

        /// <summary>
        /// type of payload
        /// </summary>
        private StringValuePayloadEnum stringValuePayloadEnum;

        /// <summary>
        /// Gets or sets the payload message is in string format.
        /// </summary>
        /// <value>
        /// The string value.
        /// </value>
        public string StringValue
        {
            get
            {
                return stringValue;
            }

            set
            {
                stringValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the connection manager payload type.
        /// </summary>
        /// <value>
        /// The string payload enum.
        /// </value>
        public StringValuePayloadEnum StringPayloadEnum
        {
            get
            {
                return stringValuePayloadEnum;
            }

            set
            {
                stringValuePayloadEnum = value;
            }
        }

        /// <summary>
        /// Gets or sets the command interpreter unique identifier.
        /// Command intetrepreter e.g.PowerShell script executer instance
        /// unique identifier.
        /// </summary>
        private string commandInterpreterGuid = string.Empty;
        public string CommandInterpreterGuid
        {
            get
            {
                return commandInterpreterGuid;
            }

            set
            {
                commandInterpreterGuid = value;
            }
        }

        /// <summary>
        /// Gets or sets the command result XML string.using this
        /// string other application components will be able to access
        /// the command result
        /// </summary>
        private string commandResultXmlString = string.Empty;
        public string CommandResultXmlString
        {
            get
            {
                return commandResultXmlString;
            }

            set
            {
                commandResultXmlString = value;
            }
        }
    }
}
