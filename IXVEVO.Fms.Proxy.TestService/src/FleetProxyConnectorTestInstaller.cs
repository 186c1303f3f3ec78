/*
 * Registers a Windows service for installation. Because of RunInstaller(true), the installation
 * tooling constructs this class, and InitializeComponent sets up a process installer and a service
 * installer.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;


using System.ComponentModel;

using System.Configuration.Install;
using System.ServiceProcess;

namespace IXVEVO.Fms.Proxy
{
    /// <summary>
    /// This is the service installer.
    /// </summary>
    [RunInstaller(true)]
    public class FleetProxyConnectorTestInstaller : Installer
    {
        private System.ComponentModel.IContainer components;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        /// <summary>
        /// Its ServiceName must match the ServiceName set by the service class, or the installed
        /// entry and the running service would not correspond.
        /// </summary>
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        public FleetProxyConnectorTestInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Adds the process installer before the service installer in one AddRange call, so install
        /// and uninstall run both; NetworkService is a built-in account, which is why Username and
        /// Password stay null.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.NetworkService;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "Provides connectivity to the IXVEVO Jetadmin cloud";
            this.serviceInstaller1.DisplayName = "FleetProxyConnector Test Service";
            this.serviceInstaller1.ServiceName = "FleetProxyConnector Test Service";
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }
    }
}
