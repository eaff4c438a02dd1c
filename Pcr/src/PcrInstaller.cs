using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Pcr
{
    /// <summary>
    /// Installer class (used by InstallUtil.exe)
    /// </summary>
    [RunInstaller(true)]
    public class PcrInstaller : System.Configuration.Install.Installer
    {
        /// <summary>
        /// Service process installer
        /// </summary>
        private ServiceProcessInstaller processInstaller;

        /// <summary>
        /// Service installer
        /// </summary>
        private ServiceInstaller serviceInstaller;


        /// <summary>
        /// Install PcrService dependent on the IIS services
        /// </summary>
        public PcrInstaller()
        {
            this.processInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();

            // The service runs as LocalSystem, so its requests to the web server use that
            // account's default credentials.
            this.processInstaller.Account = ServiceAccount.LocalSystem;

            // Manual start: the service does not start at boot by itself.
            this.serviceInstaller.StartType = ServiceStartMode.Manual;

            // Must match the ServiceName set at runtime, or the service control manager cannot map
            // the installed service to this process.
            this.serviceInstaller.ServiceName = PcrService.Name;
            this.serviceInstaller.DisplayName = "DAP Controller (PCR)";
            // Windows starts these IIS services before this one and stops this one when they stop.
            this.serviceInstaller.ServicesDependedOn = new string[] { "W3SVC", "IISADMIN" };

            // Both installers are needed; the process installer supplies the account for the
            // service.
            this.Installers.Add(this.serviceInstaller);
            this.Installers.Add(this.processInstaller);
        }
    }
}
