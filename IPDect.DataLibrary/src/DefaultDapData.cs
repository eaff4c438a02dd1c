/*
 * Plain holder of DAP default values: ports, port counts, TTLs, a multicast address and a last IP
 * octet. Each sits behind a get/set property that stores whatever it is given, without checks.
 */
namespace IPDect.DataLibrary
{
    public class DefaultDapData
    {
        /// <summary>
        /// Every int field starts at int.MinValue and every string at empty. A property read before
        /// anything is assigned therefore returns one of those values rather than 0 or null.
        /// </summary>
        private int firstPort = int.MinValue;
        private int fixPorts = int.MinValue;
        private string ipLastOctet = string.Empty;
        private int maxSubsPerDap = int.MinValue;
        private int maxSubsPerDapLarge = int.MinValue;
        private int maxTtl = int.MinValue;
        private int mediaPorts = int.MinValue;
        private string multicastIP = string.Empty;
        /// <summary>
        /// Ttl and MaxTtl are separate fields, and nothing here keeps one within the other.
        /// </summary>
        private int ttl = int.MinValue;
        private int xdsPorts = int.MinValue;

        /// <summary>
        /// Leaves every field at its initial value; callers fill the instance through the setters.
        /// </summary>
        public DefaultDapData()
        {
        }

        public int FirstPort
        {
            get { return firstPort; }
            set { firstPort = value; }
        }

        public int FixPorts
        {
            get { return fixPorts; }
            set { fixPorts = value; }
        }

        public string IPLastOctet
        {
            get { return ipLastOctet; }
            set { ipLastOctet = value; }
        }

        public int MaxSubsPerDap
        {
            get { return maxSubsPerDap; }
            set { maxSubsPerDap = value; }
        }

        public int MaxSubsPerDapLarge
        {
            get { return maxSubsPerDapLarge; }
            set { maxSubsPerDapLarge = value; }
        }

        public int MaxTtl
        {
            get { return maxTtl; }
            set { maxTtl = value; }
        }

        public int MediaPorts
        {
            get { return mediaPorts; }
            set { mediaPorts = value; }
        }

        public string MulticastIP
        {
            get { return multicastIP; }
            set { multicastIP = value; }
        }

        public int Ttl
        {
            get { return ttl; }
            set { ttl = value; }
        }

        public int XdsPorts
        {
            get { return xdsPorts; }
            set { xdsPorts = value; }
        }
    }
}
