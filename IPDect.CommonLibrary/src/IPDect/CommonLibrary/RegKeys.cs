using Microsoft.Win32;

namespace IPDect.CommonLibrary
{
    /// <summary>
    /// Values of the DAP controller installation in the registry
    /// (HKLM\Software\&lt;brand&gt;\DAP Controller).
    /// </summary>
    public sealed class RegKeys
    {
        private static string brandName = "Zentevik";

        private RegKeys()
        {
        }

        public static string BrandName
        {
            set { brandName = value; }
        }

        public static string GetDataDir
        {
            get { return ReadValue(General.Format(@"Software\{0}\DAP Controller", brandName), "DataDir"); }
        }

        /// <summary>
        /// The web server's root folder (IIS: HKLM\Software\Microsoft\InetStp, PathWWWRoot).
        /// </summary>
        public static string GetPathWwwRoot
        {
            get { return ReadValue(@"Software\Microsoft\InetStp", "PathWWWRoot"); }
        }

        public static string GetVersion
        {
            get { return ReadValue(General.Format(@"Software\{0}\DAP Controller", brandName), "Version"); }
        }

        /// <summary>
        /// An empty string when the key or value is missing.
        /// </summary>
        private static string ReadValue(string keyName, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                return key == null ? string.Empty : key.GetValue(valueName, string.Empty).ToString();
            }
        }
    }
}
