namespace IXVEVO.NordaVo.ManagementConsole.Client.Common.NotificationPayLoad
{
    /// <summary>
    /// Payload to sent along with the notification from connection manager
    /// </summary>
    public  class JAMRegistrationStatusPayload
    {
        /// <summary>
        /// payload message its a string value
        /// </summary>
        private string stringValue;

        /// <summary>
        /// type of payload
        /// </summary>
        private JAMRegistrationStatusPayloadEnum jamRegistrationStatusPayloadEnum;

        /// <summary>
        /// jamstatus
        /// </summary>
        private string jamStatus;

        /// <summary>
        /// jam version
        /// </summary>
        private string jamVersion;

        /// <summary>
        /// Gets or sets the payload message is in string format.
        /// </summary>
        /// <value>
        /// The string value.
        /// </value>
        public string StringValue
        {
            // Plain backing-field accessors with no validation. Any string, including null, is
            // stored as given.
            get
            {
                return this.stringValue;
            }

            set
            {
                this.stringValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the JAMRegistrationPayload payload type.
        /// </summary>
        /// <value>
        /// The string payload enum.
        /// </value>
        public JAMRegistrationStatusPayloadEnum JAMRegistrationPayloadEnum
        {
            // Tells the receiver how to read the other fields of this payload.
            get
            {
                return this.jamRegistrationStatusPayloadEnum;
            }

            set
            {
                this.jamRegistrationStatusPayloadEnum = value;
            }
        }

        /// <summary>
        /// Gets or sets the JAMStatus.
        /// </summary>
        /// <value>
        /// The JAM Status.
        /// </value>
        public string JamStatus
        {
            get
            {
                return this.jamStatus;
            }

            set
            {
                this.jamStatus = value;
            }
        }

        /// <summary>
        /// Gets or sets the JAM Version.
        /// </summary>
        /// <value>
        /// The JAM Version.
        /// </value>
        public string JamVersion
        {
            get
            {
                return this.jamVersion;
            }

            set
            {
                this.jamVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the jam registration stauts payloadDCRegistrationKey
        /// </summary>
        /// <value>
        /// The DC registration key.
        /// </value>
        public string DcRegistrationKey { get; set; }

        /// <summary>
        /// Gets or sets the jam registration stauts payloadJamRegistrationkey.
        /// </summary>
        /// <value>
        /// The JAM registration key.
        /// </value>
        public string JamRegistrationkey { get; set; }

        /// <summary>
        /// Gets or sets the jam registration stauts payloadJAM First name.
        /// </summary>
        /// <value>
        /// The JAM first name.
        /// </value>
        public string JamFirstName { get; set; }

        /// <summary>
        /// Gets or sets the jam registration stauts payload JAM last name.
        /// </summary>
        /// <value>
        /// The JAM last name.
        /// </value>
        public string JamLastName { get; set; }

        /// <summary>
        /// Gets or sets the jam registration stauts payload JAM email address.
        /// </summary>
        /// <value>
        /// The JAM email address.
        /// </value>
        public string JamEmail { get; set; }

        /// <summary>
        /// Gets or sets the jam registration stauts payload JAM phone number.
        /// </summary>
        /// <value>
        /// The JAM phone number.
        /// </value>
        public string JamPhone { get; set; }

        /// <summary>
        /// Gets or sets the jam registration stauts payload JAM notes.
        /// </summary>
        /// <value>
        /// The JAM notes.
        /// </value>
        public string JamNotes { get; set; }
    }
}
