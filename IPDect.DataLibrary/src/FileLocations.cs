/*
 * Holds a set of file and folder path strings in one object, each exposed through a get/set
 * property with no checking and no derived values.
 */
namespace IPDect.DataLibrary
{
    public class FileLocations
    {
        // ================= MEMBERS ================= //
        private string fenvavelDll = string.Empty;
        private string dhcpExe = string.Empty;
        private string dhcpIni = string.Empty;
        private string dhcpVersion = string.Empty;
        private string diagExe = string.Empty;
        private string ieExe = string.Empty;
        private string getInfo = string.Empty;
        private string tftpExe = string.Empty;
        private string tftpIni = string.Empty;
        private string webConfig = string.Empty;
        private string windowsTftpFolder = string.Empty;

        // ================= PROPERTIES ================= //
        public string FenvavelDll
        {
            get { return fenvavelDll; }
            set { fenvavelDll = value; }
        }

        public string DhcpExe
        {
            get { return dhcpExe; }
            set { dhcpExe = value; }
        }

        public string DhcpIni
        {
            get { return dhcpIni; }
            set { dhcpIni = value; }
        }

        public string DhcpVersion
        {
            get { return dhcpVersion; }
            set { dhcpVersion = value; }
        }

        public string DiagExe
        {
            get { return diagExe; }
            set { diagExe = value; }
        }

        /// <summary>
        /// The property name differs from its backing field ieExe, but both hold the same value.
        /// </summary>
        public string InternetExplorer
        {
            get { return ieExe; }
            set { ieExe = value; }
        }

        /// <summary>
        /// GetInfo is a stored string property like the others, not a method that fetches anything.
        /// </summary>
        public string GetInfo
        {
            get { return getInfo; }
            set { getInfo = value; }
        }

        public string TftpExe
        {
            get { return tftpExe; }
            set { tftpExe = value; }
        }

        public string TftpIni
        {
            get { return tftpIni; }
            set { tftpIni = value; }
        }

        public string WebConfig
        {
            get { return webConfig; }
            set { webConfig = value; }
        }

        public string WindowsTftpFolder
        {
            get { return windowsTftpFolder; }
            set { windowsTftpFolder = value; }
        }
    }
}
