namespace IXVEVO.Fms.Connector.Monitor.Web
{
    /// <summary>
    /// Defines a request model to use for connector upgrade API calls.
    /// </summary>
    public class ScheduledUpgradeRequest : CorrelatedData
    {
        /// <summary>
        /// Gets or sets the delay, in milliseconds, to defer the install.
        /// </summary>
        public int Delay { get; set; }

        /// <summary>
        /// Gets or sets the arguments to supply to the installer to trigger a silent install.
        /// </summary>
        public string InstallerArguments { get; set; }

        /// <summary>
        /// Gets or sets the fully qualified path of the installer on the file system.
        /// </summary>
        public string InstallerLocation { get; set; }
    }
}
