/*
 * Installs the executer as a Windows service. The constructor adds a process installer and a
 * service installer to Installers, and a Committed handler starts the service by name once
 * installation completes.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

namespace IXVEVO.NordaVo.MC.ExecuterService
{
    /// <summary>
    /// RunInstaller(true) lets installation tools find and run this installer in the assembly.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        #region Private Constructors

        private System.ComponentModel.IContainer components;

        private string strServiceName = string.Empty;
        private string strServiceDisplayName = string.Empty;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;
        public ProjectInstaller()
        {
            strServiceName = "HPNordaVoExecuterService";
            strServiceDisplayName = "HPDeviceConnectExecuterService";

            ServiceProcessInstaller serviceProcessInstaller = new ServiceProcessInstaller();
            ServiceInstaller serviceInstaller = new ServiceInstaller();

            // With ServiceAccount.User and no user name or password set, installation prompts for
            // the account credentials.
            serviceProcessInstaller.Account = ServiceAccount.User;
            serviceInstaller.DisplayName = this.strServiceDisplayName;
            serviceInstaller.Description = "Device Connect-Management Console executer service";
            serviceInstaller.StartType = ServiceStartMode.Automatic;
            serviceInstaller.ServiceName = this.strServiceName;

            Installers.Add(serviceProcessInstaller);
            Installers.Add(serviceInstaller);
            // Hooking Committed rather than Install means the service is started only after the
            // whole installation has been committed.
            this.Committed += new InstallEventHandler(ServiceInstaller_Committed);
        }
        void ServiceInstaller_Committed(object sender, InstallEventArgs e)
        {
            // Uses the same service name as the installer above, so the two must stay equal.
            ServiceController controller = new ServiceController(this.strServiceName);
            controller.Start();
        }
        #endregion Private Constructors

        #region Private Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();

            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceInstaller1.ServiceName = "HPNordaVoExecuterService";

            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }
        #endregion Private Methods
    }
}
