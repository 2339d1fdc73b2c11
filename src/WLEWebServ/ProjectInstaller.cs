/*
 * Registers the service with Windows when the assembly is installed through ManagedInstallerClass.
 * It runs as LocalSystem, starts automatically and is named WLEWebServ. The two installers are
 * added together, so installing or uninstalling handles both the process account and the service
 * entry.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace Jaltavan.WLEWebServ
{
	/// <summary>
	/// RunInstaller(true) is what lets InstallHelper in Program discover and run this class.
	/// </summary>
	[System.ComponentModel.RunInstaller(true)]
	public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Sets the account the service process runs under, here LocalSystem, so no user name or
        /// password is needed.
        /// </summary>
        private System.ServiceProcess.ServiceProcessInstaller webServerServiceProcessInstaller;
        /// <summary>
        /// Sets the service name, display name, description and automatic start type.
        /// </summary>
        private System.ServiceProcess.ServiceInstaller webServerServiceInstaller;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
		#region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.webServerServiceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.webServerServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // webServerServiceProcessInstaller
            // 
            this.webServerServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.webServerServiceProcessInstaller.Password = null;
            this.webServerServiceProcessInstaller.Username = null;
            // 
            // webServerServiceInstaller
            // 
            this.webServerServiceInstaller.Description = "WebLog Expert web server";
            this.webServerServiceInstaller.DisplayName = "WebLog Expert Web Server Service";
            this.webServerServiceInstaller.ServiceName = "WLEWebServ";
            this.webServerServiceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.webServerServiceProcessInstaller,
            this.webServerServiceInstaller});

        }
        #endregion

		/// <summary>
		/// The installer collection is filled here, so it exists before InstallHelper uses it.
		/// </summary>
		public ProjectInstaller()
		{ 
			// This call is required by the Designer.
			InitializeComponent();
		}
	}
}
