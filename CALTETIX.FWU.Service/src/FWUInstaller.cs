using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace CALTETIX.FWU.Service
{
	/// <summary>
	/// Installs the FWU service.
	/// </summary>
	[RunInstaller(true)]
	public class FWUInstaller : Installer
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components;

		/// <summary>
		/// Services process installer.
		/// </summary>
		private ServiceProcessInstaller processInstaller;

		/// <summary>
		/// Service installer.
		/// </summary>
		private ServiceInstaller serviceInstaller;

		/// <summary>
		/// Constructor of the Installer.
		/// </summary>
		public FWUInstaller()
		{
			// Creates the container that Dispose releases, so it must run before the installer is
			// used.
			InitializeComponent();

			this.processInstaller = new ServiceProcessInstaller();
			this.serviceInstaller = new ServiceInstaller();

			// Run as local system
			this.processInstaller.Account = ServiceAccount.LocalSystem;

			// Install to system startup
			this.serviceInstaller.StartType = ServiceStartMode.Automatic;
			// The installed service is registered under this name, so the running service has to
			// use the same name to be started and uninstalled.
			this.serviceInstaller.ServiceName = "FWUService";
			this.serviceInstaller.DisplayName = "DECT FWU Service";

			// The process installer must be added as well, otherwise the LocalSystem account set
			// above is never applied.
			this.Installers.Add(this.serviceInstaller);
			this.Installers.Add(this.processInstaller);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing &&(components != null))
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
			components = new Container();
		}
		#endregion
	}
}
