/*
 * Plain holder of default GK values, an IP last octet and four ports, each behind an unchecked
 * get/set property.
 */
namespace IPDect.DataLibrary
{
    public class DefaultGKData
    {
        /// <summary>
        /// Until assigned, the ports read as int.MinValue and the octet as an empty string.
        /// </summary>
        private string ipLastOctet = string.Empty;
        private int ipcPort = int.MinValue;
        private int isgPort = int.MinValue;
        private int pdsPort = int.MinValue;
        private int sipPort = int.MinValue;

        public DefaultGKData()
        { }

        public string IPLastOctet
        {
            get { return ipLastOctet; }
            set { ipLastOctet = value; }
        }

        public int IpcPort
        {
            get { return ipcPort; }
            set { ipcPort = value; }
        }

        public int IsgPort
        {
            get { return isgPort; }
            set { isgPort = value; }
        }

        public int PdsPort
        {
            get { return pdsPort; }
            set { pdsPort = value; }
        }

        public int SipPort
        {
            get { return sipPort; }
            set { sipPort = value; }
        }
    }
}
