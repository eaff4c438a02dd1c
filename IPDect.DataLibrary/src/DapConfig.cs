/*
 * Holds the DAP multicast address, port range, TTL, an optional aggregate subnet mask and a
 * package name, all read from an InputFile. Initialize resets them from Defaults. ReadDapSection
 * fills the address, ports, TTL and mask from the [DAP] section. ReadDapImageSection picks the
 * package name from [DAP-IMAGEFILE] or, failing that, from a search of the whole file. Clone,
 * CompareTo and CalculateHashCode all work over the same six fields.
 */
using System;

using IPDect.CommonLibrary;
using System.Globalization;
using System.Text;

namespace IPDect.DataLibrary
{
    public class DapConfig : FileHelper, IComparable<DapConfig>, ICloneable
    {
        internal const string SectionDap = "[DAP]";
        internal const string SectionDapImage = "[DAP-IMAGEFILE]";

        string aggSubnetMask = string.Empty;
        string dapPackage = string.Empty;
        int firstPort;
        int lastPort = int.MinValue;
        /// <summary>
        /// Unlike the other strings, this stays null when the constructor gets a null defData,
        /// until Initialize, ReadDapSection or the setter assigns it.
        /// </summary>
        string multicastAddress;
        int ttl;

        /// <summary>
        /// A null defData is allowed and skips the defaults; Clone uses this before copying every
        /// field itself.
        /// </summary>
        public DapConfig(Defaults defData)
        {
            if (defData != null)
            {
                firstPort = defData.Dap.FirstPort;
                multicastAddress = defData.Dap.MulticastIP;
                ttl = defData.Dap.Ttl;
            }
        }

        public string AggSubnetMask
        {
            get { return aggSubnetMask; }
            set { aggSubnetMask = value; }
        }

        public string DapPackage
        {
            get { return dapPackage; }
            set { dapPackage = value; }
        }

        public int FirstPort
        {
            get { return firstPort; }
            set { firstPort = value; }
        }

        public int LastPort
        {
            get { return lastPort; }
            set { lastPort = value; }
        }

        public string MulticastAddress
        {
            get { return multicastAddress; }
            set { multicastAddress = value; }
        }

        public int Ttl
        {
            get { return ttl; }
            set { ttl = value; }
        }

        public int CalculateHashCode()
        {
            // Combines the six field hashes with XOR, so the order of the fields does not change
            // the result.
            return aggSubnetMask.GetHashCode() ^ dapPackage.GetHashCode() ^ firstPort.GetHashCode() ^ lastPort.GetHashCode() ^ multicastAddress.GetHashCode() ^ ttl.GetHashCode();
        }

        public object Clone()
        {
            DapConfig dap = new DapConfig(null);

            dap.aggSubnetMask = aggSubnetMask;
            dap.dapPackage = dapPackage;
            dap.firstPort = firstPort;
            dap.lastPort = lastPort;
            dap.multicastAddress = multicastAddress;
            dap.ttl = ttl;

            return dap;
        }

        /// <summary>
        /// Tests only for equality. It returns 0 when ports and TTL match and the three strings
        /// match ignoring case, otherwise 1. A null other is passed to Diag.ExceptAndThrow.
        /// </summary>
        public int CompareTo(DapConfig other)
        {
            int retVal = -1;

            if (other != null)
            {
                if (aggSubnetMask.Equals(other.aggSubnetMask, StringComparison.InvariantCultureIgnoreCase) &&
                    dapPackage.Equals(other.dapPackage, StringComparison.InvariantCultureIgnoreCase) && 
                    firstPort == other.firstPort && 
                    lastPort == other.lastPort &&
                    multicastAddress.Equals(other.multicastAddress, StringComparison.InvariantCultureIgnoreCase) &&
                    ttl == other.ttl)
                {
                    retVal = 0;
                }
                else
                    retVal = 1;
            }
            else
                Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));

            return retVal;
        }

        /// <summary>
        /// Clears the mask and package, and restores port, multicast address and TTL from defData.
        /// Calling it before ReadDapImageSection matters, because that method only tries its later
        /// sources while dapPackage is empty.
        /// </summary>
        public void Initialize(Defaults defData)
        {
            if (defData != null)
            {
                this.aggSubnetMask = string.Empty;
                this.dapPackage = string.Empty;
                this.firstPort = defData.Dap.FirstPort;
                this.lastPort = int.MinValue;
                this.multicastAddress = defData.Dap.MulticastIP;
                this.ttl = defData.Dap.Ttl;
            }
            else
                throw new ArgumentNullException("defData");
        }

        public void ReadDapImageSection(InputFile inputFile)
        {
            if (inputFile != null)
            {
                string[] parts = null;

                if (inputFile.SectionPresent(SectionDapImage))
                {
                    if (inputFile.GetLineInSection(SectionDapImage, 1, 1, out parts)
                        && parts[0].Substring(2, 1) == "1")
                    {
                        this.dapPackage = parts[0];
                    }

                    if (this.dapPackage.Length == 0 && inputFile.GetLineInSection(SectionDapImage, 2, 1, out parts)
                        && parts[0].Substring(2, 1) == "1")
                    {
                        this.dapPackage = parts[0];
                    }
                }

                // The file-wide search runs even when [DAP-IMAGEFILE] is missing, and the first
                // returned part becomes the package name.
                if (this.dapPackage.Length == 0 && inputFile.SearchItemInFile("491\\w{5}.dwl", false, out parts))
                    this.dapPackage = parts[0];

            }
            else
                throw new ArgumentNullException("inputFile");
        }

        /// <summary>
        /// Needs a [DAP] section and a line that GetLineInSection accepts with at least four
        /// fields: multicast address, first port, last port and TTL. These are parsed with the
        /// invariant culture, so a non-numeric field throws.
        /// </summary>
        public void ReadDapSection(InputFile inputFile)
        {
            if (inputFile != null)
            {
                string[] parts = null;

                if (inputFile.SectionPresent(SectionDap))
                {
                    if (inputFile.GetLineInSection(SectionDap, 1, 4, out parts))
                    {
                        this.multicastAddress = parts[0];
                        this.firstPort = int.Parse(parts[1], CultureInfo.InvariantCulture);
                        this.lastPort = int.Parse(parts[2], CultureInfo.InvariantCulture);
                        this.ttl = int.Parse(parts[3], CultureInfo.InvariantCulture);

                        // GetUpperBound(0) > 3 means five or more fields. The fifth becomes the
                        // aggregate mask and anything after it is ignored. With only four fields,
                        // the mask keeps whatever value it had before.
                        if (parts.GetUpperBound(0) > 3)
                            aggSubnetMask = parts[4];
                    }
                    else
                    {
                        // Builds "invalid [DAP] sectionFoundIn file" from the resource texts, with
                        // AppendFormat putting a space before each piece. The same text is stored
                        // in inputFile.OriginalLine before it is reported.
                        StringBuilder info = new StringBuilder(DataFiles.GetString("invalid"));
                        info.AppendFormat(" {0}", SectionDap);
                        info.AppendFormat(" {0}", DataFiles.GetString("sectionFoundIn"));
                        info.AppendFormat(" {0}", inputFile.FileName);
                        inputFile.OriginalLine = info.ToString();

                        Diag.ExceptAndThrow(info.ToString());
                    }
                }
                else
                {
                    // Same layout for a file with no [DAP] section, starting from the "no" text.
                    StringBuilder info = new StringBuilder(DataFiles.GetString("no"));
                    info.AppendFormat(" {0}", SectionDap);
                    info.AppendFormat(" {0}", DataFiles.GetString("sectionFoundIn"));
                    info.AppendFormat(" {0}", inputFile.FileName);
                    inputFile.OriginalLine = info.ToString();

                    Diag.ExceptAndThrow(info.ToString());
                }
            }
            else
                throw new ArgumentNullException("inputFile");
        }
    }
}
