namespace IXVEVO.Fms.CommunicationLibrary
{
    /// <summary>
    /// Reads and writes the library's settings through ISettings.
    /// </summary>
    internal class SettingsWrapper : ISettings
    {
        /// <summary>
        /// Writes go to this Settings instance and are not saved here. The constructor does not
        /// check for null.
        /// </summary>
        private readonly Settings settings;

        public SettingsWrapper(Settings settings)
        {
            this.settings = settings;
        }

        public int DefaultTimeoutMilliseconds
        {
            get { return settings.DefaultTimeoutMilliseconds; }
            set { settings.DefaultTimeoutMilliseconds = value; }
        }

        public int DefaultNumberRetries
        {
            get { return settings.DefaultNumberRetries; }
            set { settings.DefaultNumberRetries = value; }
        }

        public int DefaultPingTimeoutMilliseconds
        {
            get { return settings.DefaultPingTimeoutMilliseconds; }
            set { settings.DefaultPingTimeoutMilliseconds = value; }
        }
    }
}
