/*
 * Stores up to three GPS entries, each an IP address and a port held in parallel arrays, and
 * writes them as the [GPS] section of a text file. A defined flag, recomputed by SetIPAddress,
 * records whether any slot has an address. WriteSection writes nothing unless that flag is set.
 * CompareTo, CalculateHashCode and Clone all work over the three slots and treat addresses without
 * regard to case.
 */
using System;
using System.IO;

using IPDect.CommonLibrary;

namespace IPDect.DataLibrary
{
    public class GpsConfig : FileHelper, IComparable<GpsConfig>, ICloneable
    {
        // ================= MEMBERS ================= //
        public const int GpsFirstIdx = 0;
        public const int GpsLastIdx = 2;
        public const int GpsSecondIdx = 1;
        public const int MaxNbrOfGps = 3;
        internal const string SectionGps = "[GPS]";
        private bool defined;
        private string[] ipAddress = new string[3];
        private int[] port = new int[3];

        public GpsConfig()
        {
            Initialize();
        }

        /// <summary>
        /// Starts from the defined flag, then for each slot multiplies by 31 and adds the address
        /// hash, then the port hash. The unchecked block lets the product wrap on overflow instead
        /// of throwing. Addresses are hashed ignoring case, matching how CompareTo compares them.
        /// </summary>
        public int CalculateHashCode()
        {
            // Combines the entries of all three slots, so two configs with equal entries hash alike.
            int hash = this.defined.GetHashCode();
            for (int index = 0; index < 3; ++index)
            {
                unchecked
                {
                    hash = hash * 31 + StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.ipAddress[index]);
                    hash = hash * 31 + this.port[index].GetHashCode();
                }
            }
            return hash;
        }

        public object Clone()
        {
            // Copies element by element into the new instance's own arrays, so changing a slot in
            // the clone leaves this object unchanged.
            GpsConfig cfg = new GpsConfig();

            // members
            cfg.defined = this.defined;
            for (int index = 0; index < 3; ++index)
            {
                cfg.ipAddress[index] = this.ipAddress[index];
                cfg.port[index] = this.port[index];
            }

            return cfg;
        }

        /// <summary>
        /// Returns 0 when all three addresses (ignoring case) and all three ports match, and +1 at
        /// the first difference. The defined flag is not compared because it follows from the
        /// addresses. A null argument goes to Diag.ExceptAndThrow.
        /// </summary>
        public int CompareTo(GpsConfig other)
        {
            int rc = -1;

            if (other != null)
            {
                for (int index = 0; index < 3; ++index)
                {
                    if (false == this.ipAddress[index].Equals(other.ipAddress[index], StringComparison.InvariantCultureIgnoreCase) ||
                        this.port[index] != other.port[index])
                    {
                        return +1;
                    }
                }
                return 0; // same
            }
            else
            {
                Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));
            }

            return rc;
        }

        public string GetIPAddress(int index)
        {
            if (index >= 0 && index < 3)
            {
                return this.ipAddress[index];
            }
            throw new ArgumentOutOfRangeException("index");
        }

        public int GetPort(int index)
        {
            if (index >= 0 && index < 3)
            {
                return this.port[index];
            }
            throw new ArgumentOutOfRangeException("index");
        }

        public void Initialize()
        {
            this.defined = false;
            for (int index = 0; index < 3; ++index)
            {
                this.ipAddress[index] = string.Empty;
                this.port[index] = 0;
            }
        }

        public void SetIPAddress(int index, string ip)
        {
            if (index >= 0 && index < 3)
            {
                if (ip != null)
                {
                    this.ipAddress[index] = ip;
                    this.defined = false;

                    for (int i = 0; i <= GpsConfig.GpsLastIdx; ++i)
                    {
                        this.defined |= this.ipAddress[i].Length > 0;
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("ip");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("index");
            }
        }

        public void SetPort(int index, int portNbr)
        {
            if (index >= 0 && index < 3)
            {
                // Values of 0x7fff (32767) and above throw; no lower bound is checked.
                if (portNbr < 0x7fff)
                {
                    this.port[index] = portNbr;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("portNbr");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("index");
            }
        }

        public void WriteSection(TextWriter tw)
        {
            Diag.TraceProgramFlow();
            if (tw != null)
            {
                if (defined)
                {
                    tw.WriteLine(string.Empty);
                    tw.WriteLine(FormatSection(SectionGps, "Start GPS address section"));
                    for (int index = 0; index < 3; ++index)
                    {
                        // Each entry is written as 'address port', and writing stops at the first
                        // empty address. An address in slot 2 is therefore left out when slot 1 is
                        // empty.
                        if (String.IsNullOrEmpty(ipAddress[index]))
                        {
                            break; // GPS only works in order
                        }
                        tw.WriteLine(General.Format("{0} {1}", ipAddress[index], port[index]));
                    }
                }
            }
            else
            {
                throw new ArgumentNullException("tw");
            }
        }
    }
}
