/*
 * Registers the connector as a Windows service for installer tools that honor RunInstaller(true).
 * The process installer runs it under the NetworkService account, and the service installer
 * supplies its name, display name and description.
 */
namespace IXVEVO.Fms.Proxy
{
    using System.Configuration.Install;
    using System.ServiceProcess;

    [System.ComponentModel.RunInstaller(true)]
    public class CloudProxyInstaller : Installer
    {
        private System.ComponentModel.IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;

        public CloudProxyInstaller()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = ServiceAccount.NetworkService;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "Provides connectivity to the IXVEVO JetAdvantage Management";
            this.serviceInstaller1.DisplayName = "IXVEVO JetAdvantage Management Connector";
            this.serviceInstaller1.ServiceName = "IXVEVO JetAdvantage Management Connector";
            // 
            // CloudProxyInstaller
            // 
            this.Installers.AddRange(new Installer[] { this.serviceProcessInstaller1, this.serviceInstaller1 });
        }
    }
}
