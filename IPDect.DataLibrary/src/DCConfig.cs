/*
 * Holds a DC address, a separate PRF address and a port range, read from the [DS] and [DAPPRF]
 * sections of an InputFile. Initialize resets the fields from Defaults. ReadDsSection then
 * supplies the address and ports. ReadDapPrfSection takes the PRF address, or copies the DS
 * address when none is given, so it must run after ReadDsSection for that copy to hold a value.
 * Clone, CompareTo and CalculateHashCode all work over the same four fields.
 */
using System;
using System.Globalization;
using System.Text;

using IPDect.CommonLibrary;

namespace IPDect.DataLibrary
{
    public class DCConfig : FileHelper, IComparable<DCConfig>, ICloneable
    {
        internal const string SectionDapPrf = "[DAPPRF]";
        internal const string SectionDs = "[DS]";

        int firstPort;
        string ipAddress = string.Empty;
        string ipPrfAddress = string.Empty;
        /// <summary>
        /// Starts at int.MinValue, and Initialize sets it back to that, until a [DS] line supplies
        /// the real last port; firstPort instead comes from Defaults.
        /// </summary>
        int lastPort = int.MinValue;

        /// <summary>
        /// A null defData is accepted and leaves firstPort at 0. Clone relies on this to build an
        /// empty instance before copying the fields.
        /// </summary>
        public DCConfig(Defaults defData)
        {
            if (defData != null)
                firstPort = defData.DC.FirstPort;
        }

        public int FirstPort
        {
            get { return firstPort; }
            set { firstPort = value; }
        }

        public string IPAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        public string IPPrfAddress
        {
            get { return ipPrfAddress; }
            set { ipPrfAddress = value; }
        }

        public int LastPort
        {
            get { return lastPort; }
            set { lastPort = value; }
        }

        /// <summary>
        /// XORs the hashes of the same four fields that CompareTo checks.
        /// </summary>
        public int CalculateHashCode()
        {
            return firstPort.GetHashCode() ^ ipAddress.GetHashCode() ^ ipPrfAddress.GetHashCode() ^ lastPort.GetHashCode();
        }

        public Object Clone()
        {
            DCConfig dc = new DCConfig(null);

            dc.firstPort = firstPort;
            dc.ipAddress = ipAddress;
            dc.ipPrfAddress = ipPrfAddress;
            dc.lastPort = lastPort;

            return dc;
        }

        /// <summary>
        /// Tests only for equality. It returns 0 when both ports match and both addresses match
        /// ignoring case, otherwise 1, so it gives no sort order. A null other goes to
        /// Diag.ExceptAndThrow, and -1 is what remains if that call returns.
        /// </summary>
        public int CompareTo(DCConfig other)
        {
            int retVal = -1;

            if (other != null)
            {
                if (firstPort == other.firstPort && ipAddress.Equals(other.ipAddress, StringComparison.InvariantCultureIgnoreCase)
                    && ipPrfAddress.Equals(other.ipPrfAddress, StringComparison.InvariantCultureIgnoreCase)
                    && lastPort == other.lastPort)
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
        /// Unlike the constructor, throws on null. It also clears both addresses, so a reused
        /// instance keeps nothing from an earlier file.
        /// </summary>
        internal void Initialize(Defaults defData)
        {
            if (defData != null)
            {
                this.firstPort = defData.DC.FirstPort;

                this.ipAddress = string.Empty;
                this.ipPrfAddress = string.Empty;
                this.lastPort = int.MinValue;
            }
            else
                throw new ArgumentNullException("defData");
        }

        internal void ReadDapPrfSection(InputFile inputFile)
        {
            if (inputFile != null)
            {
                string[] strParts = null;

                if (inputFile.SectionPresent(SectionDapPrf)
                    && inputFile.GetLineInSection(SectionDapPrf, 1, 1, out strParts))
                {
                    ipPrfAddress = strParts[0];
                }

                // With no PRF address, the DS address is used; if ipAddress is still empty,
                // ipPrfAddress stays empty too.
                if (ipPrfAddress.Length == 0)
                    this.ipPrfAddress = ipAddress;
            }
            else
                throw new ArgumentNullException("inputFile");
        }

        internal void ReadDsSection(InputFile inputFile)
        {
            if (inputFile != null)
            {
                if (inputFile.SectionPresent(SectionDs))
                {
                    string[] parts = null;

                    if (inputFile.GetLineInSection(SectionDs, 1, 3, out parts))
                    {
                        ipAddress = parts[0];
                        // int.Parse with the invariant culture throws FormatException or
                        // OverflowException for a non-numeric or out-of-range port field.
                        firstPort = int.Parse(parts[1], CultureInfo.InvariantCulture);
                        lastPort = int.Parse(parts[2], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // The message is the "invalid" text, the section name, a space, the
                        // "sectionFoundIn" text and then the file name.
                        StringBuilder info = new StringBuilder(DataFiles.GetString("invalid", " "));
                        info.Append(SectionDs); info.Append(" "); info.Append(DataFiles.GetString("sectionFoundIn"));
                        info.Append(inputFile.FileName);

                        Diag.ExceptAndThrow(info.ToString());
                    }
                }
                else
                {
                    // Same layout, starting from the "no" text, used when the file has no [DS]
                    // section at all.
                    StringBuilder info = new StringBuilder(DataFiles.GetString("no", " "));
                    info.Append(SectionDs); info.Append(" "); info.Append(DataFiles.GetString("sectionFoundIn"));
                    info.Append(inputFile.FileName);

                    Diag.ExceptAndThrow(info.ToString());
                }
            }
            else
                throw new ArgumentNullException("inputFile");
        }
    }
}
