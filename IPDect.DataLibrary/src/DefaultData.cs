namespace IPDect.DataLibrary
{
    using System;

    using IPDect.CommonLibrary;

    /// <summary>
    /// Summary description for DefaultData
    /// </summary>
    public class DefaultIPRangeData
    {
        /// <summary>
        /// Number of IP ranges
        /// </summary>
        private readonly int nbrOfIpRanges;

        /// <summary>
        /// Default IP address range
        /// </summary>
        private readonly string[] addressRange;

        /// <summary>
        /// Default IP default gateway
        /// </summary>
        private readonly string[] defaultGateway;

        /// <summary>
        /// Default IP PBX type
        /// </summary>
        private readonly int[] pbxType;

        /// <summary>
        /// Default IP subnet mask
        /// </summary>
        private readonly string[] subnetMask;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultIPRangeData" /> class.
        /// </summary>
        /// <param name="nbrOfRanges">Number of IP ranges</param>
        public DefaultIPRangeData(int nbrOfRanges)
            : base()
        {
            // The count is fixed for the instance's lifetime, and all four arrays share it as
            // their length. A negative count throws when the arrays are allocated.
            this.nbrOfIpRanges = nbrOfRanges;
            this.addressRange = new string[nbrOfRanges];
            this.defaultGateway = new string[nbrOfRanges];
            this.pbxType = new int[nbrOfRanges];
            this.subnetMask = new string[nbrOfRanges];
        }

        /// <summary>
        /// Gets number of IP ranges
        /// </summary>
        public int NbrOfIPRanges
        {
            get
            {
                return this.nbrOfIpRanges;
            }
        }

        /// <summary>
        /// Get IP address range
        /// </summary>
        /// <param name="index">Address range index</param>
        /// <returns>IP address range</returns>
        public string GetAddressRange(int index)
        {
            // The string getters return null for an index that has not been set yet. The setters
            // below reject null and empty values, so a null here means "never set".
            if (index >= 0 && index < this.nbrOfIpRanges)
            {
                return this.addressRange[index];
            }
            else
            {
                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// Get IP default gateway
        /// </summary>
        /// <param name="index">Address range index</param>
        /// <returns>IP default gateway</returns>
        public string GetDefaultGateway(int index)
        {
            if (index >= 0 && index < this.nbrOfIpRanges)
            {
                return this.defaultGateway[index];
            }
            else
            {
                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// Get PBX type
        /// </summary>
        /// <param name="index">Address range index</param>
        /// <returns>PBX type</returns>
        public int GetPbxType(int index)
        {
            if (index >= 0 && index < this.nbrOfIpRanges)
            {
                // An index that has not been set returns 0.
                return this.pbxType[index];
            }
            else
            {
                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// Get IP subnet mask
        /// </summary>
        /// <param name="index">Address range index</param>
        /// <returns>IP subnet mask</returns>
        public string GetSubnetMask(int index)
        {
            if (index >= 0 && index < this.nbrOfIpRanges)
            {
                return this.subnetMask[index];
            }
            else
            {
                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// Set IP address range
        /// </summary>
        /// <param name="index">Address range index</param>
        /// <param name="range">IP address range</param>
        public void SetAddressRange(int index, string range)
        {
            // The index must be 0 to NbrOfIPRanges - 1. An empty or null range throws, so a set
            // entry is never empty.
            if (index >= 0 && index < this.nbrOfIpRanges)
            {
                if (!string.IsNullOrEmpty(range))
                {
                    this.addressRange[index] = range;
                }
                else
                {
                    throw new ArgumentNullException("range");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// Set IP default gateway
        /// </summary>
        /// <param name="index">Address range index</param>
        /// <param name="gateway">IP default gateway</param>
        public void SetDefaultGateway(int index, string gateway)
        {
            if (index >= 0 && index < this.nbrOfIpRanges)
            {
                if (!string.IsNullOrEmpty(gateway))
                {
                    this.defaultGateway[index] = gateway;
                }
                else
                {
                    throw new ArgumentNullException("gateway");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("index");
            }            
        }

        /// <summary>
        /// Set PBX type
        /// </summary>
        /// <param name="index">Address range index</param>
        /// <param name="pbx">PBX type</param>
        public void SetPbxType(int index, int pbx)
        {
            if (index >= 0 && index < this.nbrOfIpRanges)
            {
                // Only values up to 12 are stored. There is no lower bound, so negative values are
                // accepted.
                if (pbx <= 12)
                {
                    this.pbxType[index] = pbx;
                }
                else
                {
                    throw new ArgumentNullException("pbx");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("index");
            }            
        }

        /// <summary>
        /// Set IP subnet mask
        /// </summary>
        /// <param name="index">Address range index</param>
        /// <param name="mask">IP subnet mask</param>
        public void SetSubnetMask(int index, string mask)
        {
            if (index >= 0 && index < this.nbrOfIpRanges)
            {
                if (!string.IsNullOrEmpty(mask))
                {
                    this.subnetMask[index] = mask;
                }
                else
                {
                    throw new ArgumentNullException("mask");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("index");
            }
        }
    }

    /// <summary>
    /// Summary description for DefaultData
    /// </summary>
    public class DefaultDCData
    {
        /// <summary>
        /// CDA port
        /// </summary>
        private int cdaPort = int.MinValue;

        /// <summary>
        /// First port
        /// </summary>
        private int firstPort = int.MinValue;

        /// <summary>
        /// Fix ports
        /// </summary>
        private int fixPorts = int.MinValue;

        /// <summary>
        /// IP last octet
        /// </summary>
        private string ipLastOctet = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultDCData" /> class.
        /// </summary>
        public DefaultDCData()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets the CDA port
        /// </summary>
        public int CdaPort
        {
            get
            {
                return this.cdaPort;
            }

            set
            {
                this.cdaPort = value;
            }
        }

        /// <summary>
        /// Gets or sets the first port
        /// </summary>
        public int FirstPort
        {
            get
            {
                return this.firstPort;
            }

            set
            {
                this.firstPort = value;
            }
        }

        /// <summary>
        /// Gets or sets the fix ports
        /// </summary>
        public int FixPorts
        {
            get
            {
                return this.fixPorts;
            }

            set
            {
                this.fixPorts = value;
            }
        }

        /// <summary>
        /// Gets or sets the IP last octet
        /// </summary>
        public string IPLastOctet
        {
            get
            {
                return this.ipLastOctet;
            }

            set
            {
                this.ipLastOctet = value;
            }
        }
    }
}
