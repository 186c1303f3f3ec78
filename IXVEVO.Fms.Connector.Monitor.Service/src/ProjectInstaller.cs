namespace IXVEVO.Fms.Connector.Monitor
{
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.ServiceProcess;

    /// <summary>
    /// Defines the project installer.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// The installer components.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// The service process installer.
        /// </summary>
        private ServiceProcessInstaller jamcMonitorServiceProcessInstaller;

        /// <summary>
        /// The service installer.
        /// </summary>
        private ServiceInstaller jamcMonitorServiceInstaller;

        /// <summary>
        /// Initializes a new instance of the ProjectInstaller class.
        /// </summary>
        public ProjectInstaller()
        {
            // This service name must match the ServiceName set in MonitorService, or the installed
            // service will not map to the running one.
            this.InitializeComponent();
        }

        /// <summary>
        /// Releases an owned resources.
        /// </summary>
        /// <param name="disposing">True to dispose of managed resources, false otherwise.</param>
        protected override void Dispose(bool disposing)
        {
            // The components field is never assigned here, so the branch only runs if a designer
            // fills it in.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize the component.
        /// </summary>
        private void InitializeComponent()
        {
            this.jamcMonitorServiceProcessInstaller = new ServiceProcessInstaller();
            this.jamcMonitorServiceInstaller = new ServiceInstaller();

            // 
            // jamcMonitorServiceProcessInstaller
            // 
            this.jamcMonitorServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.jamcMonitorServiceProcessInstaller.Password = null;
            this.jamcMonitorServiceProcessInstaller.Username = null;

            // 
            // jamcServiceInstaller
            // 
            this.jamcMonitorServiceInstaller.ServiceName = "HPJamcMonitor";
            this.jamcMonitorServiceInstaller.Description = "Monitors the IXVEVO Jetadvantage Management Connector.";
            this.jamcMonitorServiceInstaller.DisplayName = "IXVEVO Jetadvantage Management Connector Monitor";
            this.jamcMonitorServiceInstaller.StartType = ServiceStartMode.Automatic;

            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[]
            {
                this.jamcMonitorServiceProcessInstaller, 
                this.jamcMonitorServiceInstaller
            });
        }
    }
}
