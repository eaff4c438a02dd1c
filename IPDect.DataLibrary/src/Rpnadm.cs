/*
 * Holds the DAP table of an RPN administration file as parallel collections sharing one index: RPN
 * number, MAC, IP address, package, channel count and subnet mask. NbrOfDaps holds the count.
 * ReadFile fills the table from a file, and WriteRpnAdmSection writes it out as an [RPNADM]
 * section. Every loop runs to NbrOfDaps and indexes all the collections. Callers that change the
 * exposed collections or use the NbrOfDaps setter must therefore keep the count and every
 * collection in step. ValidRpnNumber is a separate static check for hex RPN numbers entered by a
 * user.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Collections.ObjectModel;

using IPDect.CommonLibrary;

namespace IPDect.DataLibrary
{
    /// <summary>
    /// The RPN adm file class.
    /// </summary>
    public class RpnAdm : FileHelper, IComparable<RpnAdm>
    {
        // ================= MEMBERS ================= //
        public const string RpnAdmSection = "[RPNADM]";
        private Collection<string> ipAddress = new Collection<string>();
        private Collection<string> macAddress = new Collection<string>();
        private Collection<int> nbrOfChannels = new Collection<int>();
        /// <summary>
        /// Starts at int.MinValue, but the constructor's call to Initialize sets it to 0.
        /// </summary>
        private int nbrOfDaps = int.MinValue;
        private Collection<string> package = new Collection<string>();
        private Collection<int> rpnNbr = new Collection<int>();
        private Collection<string> subnetMask = new Collection<string>();

        // ================= PROPERTIES ================= //
        /// <summary>
        /// The RPN IP address list.
        /// </summary>
        public Collection<string> IPAddress
        {
            get { return ipAddress; }
        }

        /// <summary>
        /// The RPN MAC address list.
        /// </summary>
        public Collection<string> MacAddress
        {
            get { return macAddress; }
        }

        /// <summary>
        /// The number of RPN channels list.
        /// </summary>
        public Collection<int> NbrOfChannels
        {
            get { return nbrOfChannels; }
        }

        /// <summary>
        /// The RPN NBR of DAPS.
        /// </summary>
        public int NbrOfDaps
        {
            get { return nbrOfDaps; }
            set { nbrOfDaps = value; }
        }

        /// <summary>
        /// The RPN package type list.
        /// </summary>
        public Collection<string> Package
        {
            get { return package; }
        }

        /// <summary>
        /// The RPN NBR list.
        /// </summary>
        public Collection<int> RpnNbr
        {
            get { return rpnNbr; }
        }

        /// <summary>
        /// The RPN NET-MASK list.
        /// </summary>
        public Collection<string> SubnetMask
        {
            get { return subnetMask; }
        }

        // ================= METHODS ================= //
        public RpnAdm()
        {
            Initialize();
        }

        /// <summary>
        /// Accepts hex digits only, parses them as hexadecimal and checks the value inclusively
        /// against min and max. For '1F' with min 0 and max 0xFF, the value 31 passes. Out-of-range
        /// or non-hex input shows a warning box and returns false instead of throwing. An empty
        /// input returns true when emptyAllowed is set and otherwise throws ArgumentNullException.
        /// </summary>
        public static bool ValidRpnNumber(string input, int min, int max, bool emptyAllowed)
        {
            bool rc = false;

            if (!string.IsNullOrEmpty(input))
            {
                if (Regex.IsMatch(input, @"^[A-F0-9]*$", RegexOptions.IgnoreCase))
                {
                    int value = int.Parse(input, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

                    if (value >= min && value <= max)
                    {
                        rc = true;
                    }
                    else
                    {
                        string text = General.Format("RPN number (0x{0}) is out of range!\n\nRPN Number must be between 0x{1:X} and 0x{2:X}.", input, min, max);
                        MsgBox.Show(text, General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    string text = General.Format("Invalid RPN number (0x{0}) entered!", input);
                    MsgBox.Show(text, General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else if (emptyAllowed)
            {
                rc = true;
            }
            else
            {
                throw new ArgumentNullException("input");
            }

            return rc;
        }

        /// <summary>
        /// Returns 0 only when the counts match and every index matches in all six collections,
        /// with text compared ignoring case; otherwise it returns 1. Two objects that both hold
        /// zero DAPs compare equal.
        /// </summary>
        public int CompareTo(RpnAdm other)
        {
            int rc = -1;
            Diag.TraceProgramFlow();

            if (other != null)
            {
                if (nbrOfDaps == other.nbrOfDaps)
                {
                    rc = 0;
                    for (int index = 0; index < nbrOfDaps; ++index)
                    {
                        if (   false == ipAddress[index].Equals(other.ipAddress[index], StringComparison.InvariantCultureIgnoreCase)
                            || false == macAddress[index].Equals(other.macAddress[index], StringComparison.InvariantCultureIgnoreCase)
                            || nbrOfChannels[index] != other.nbrOfChannels[index]
                            || false == package[index].Equals(other.package[index], StringComparison.InvariantCultureIgnoreCase)
                            || rpnNbr[index] != other.rpnNbr[index]
                            || false == subnetMask[index].Equals(other.subnetMask[index], StringComparison.InvariantCultureIgnoreCase))
                        {
                            rc = +1;
                            break;
                        }
                    }
                }
                else
                {
                    rc = 1;
                }
            }
            else
            {
                Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));
            }

            return rc;
        }

        public void Initialize()
        {
            nbrOfDaps = 0;
            nbrOfChannels.Clear();
            ipAddress.Clear();
            macAddress.Clear();
            package.Clear();
            rpnNbr.Clear();
            subnetMask.Clear();
        }

        /// <summary>
        /// Returns the RPN number of the DAP whose MAC matches, or int.MinValue when none does.
        /// Dashes in the argument become colons before the case-insensitive compare, so '00-11-AA'
        /// matches a stored '00:11:aa'. Stored MACs are compared as they are.
        /// </summary>
        public int IsDap(string mac)
        {
            int rpnNbr = int.MinValue;
            Diag.TraceProgramFlow();

            if (!string.IsNullOrEmpty(mac))
            {
                if (nbrOfDaps > 0)
                {
                    mac = mac.Replace('-', ':');
                    for (int index = 0; index < nbrOfDaps; ++index)
                    {
                        if (macAddress[index].Equals(mac, StringComparison.InvariantCultureIgnoreCase))
                        {
                            rpnNbr = this.rpnNbr[index];
                            break;
                        }
                    }
                }
            }
            else
            {
                throw new ArgumentNullException("mac");
            }

            return rpnNbr;
        }

        /// <summary>
        /// All data is cleared first, so a missing or unreadable file leaves an empty table. The
        /// result is true only if at least one DAP line was parsed.
        /// </summary>
        public bool ReadFile(string fullPath)
        {
            Diag.TraceProgramFlow(Path.GetFileName(fullPath));
            Initialize();

            if (File.Exists(fullPath))
            {
                StreamReader sr;
                bool opened = false;
                // Each IOException uses up one of four attempts, with General.SleepNow(100)
                // between them. Any other exception is logged and ends the loop at once.
                int retries = 4;

                while ((false == opened) && (retries > 0))
                {
                    try
                    {
                        using (sr = new StreamReader(fullPath))
                        {
                            string[] tokens;
                            string line = string.Empty;
                            // A file whose base name is rpnadm, in any case, is read as data from
                            // its first line. In any other file, lines are skipped until one
                            // contains [RPNADM], and every line after that one is parsed.
                            bool readLines = Path.GetFileNameWithoutExtension(fullPath).Equals((string)"rpnadm", StringComparison.InvariantCultureIgnoreCase);

                            while ((line = sr.ReadLine()) != null)
                            {
                                if (readLines)
                                {
                                    if (line.Length > 0)
                                    {
                                        // Replacing '. ' with '.' rejoins an address whose octets
                                        // are separated by a space, so the address stays one token
                                        // when the line is split on spaces.
                                        line = General.TrimAll(line).Replace(". ", ".");
                                        tokens = line.Split(' ');
                                        if (tokens.GetUpperBound(0) >= 5)
                                        {
                                            // A non-hex RPN number or a non-numeric channel count
                                            // makes int.Parse throw, and the general catch logs
                                            // it. Lines parsed before that point stay in the
                                            // table.
                                            this.rpnNbr.Add(int.Parse(tokens[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                                            macAddress.Add(tokens[1]);
                                            ipAddress.Add(tokens[2]);
                                            package.Add(tokens[3]);
                                            nbrOfChannels.Add(int.Parse(tokens[5], CultureInfo.InvariantCulture));
                                            // An empty subnet mask is added for every DAP to keep
                                            // the collections aligned. It is replaced by the
                                            // seventh token when one is present. At that point
                                            // nbrOfDaps still equals the index of the new entry,
                                            // because it is incremented only afterwards.
                                            SubnetMask.Add(string.Empty);
                                            if (tokens.GetUpperBound(0) >= 6)
                                            {
                                                subnetMask[nbrOfDaps] = tokens[6];
                                            }
                                            ++nbrOfDaps;
                                        }
                                    }
                                }
                                else
                                {
                                    readLines = line.IndexOf(RpnAdmSection, StringComparison.InvariantCultureIgnoreCase) >= 0;
                                }
                            }
                        }
                        opened = true;
                    }
                    catch (IOException)
                    {
                        --retries;
                        if (retries > 0)
                        {
                            General.SleepNow(100);
                        }
                        else
                        {
                            Diag.Except(General.Format("Can not access file {0}", Path.GetFileName(fullPath)));
                        }
                    }
                    catch (Exception ex)
                    {
                        opened = true;
                        Diag.Except(ex);
                    }
                }
            }

            return nbrOfDaps > 0;
        }

        /// <summary>
        /// Each DAP is written as its RPN number in three-digit upper-case hex, its MAC, its padded
        /// IP address, the dapPackage argument, and a fixed '@ 12'. The stored package, channel
        /// count and subnet mask are not written. RPN number 26 comes out as '01A'. A null tw
        /// throws ArgumentNullException.
        /// </summary>
        public void WriteRpnAdmSection(TextWriter tw, string dapPackage)
        {
            Diag.TraceProgramFlow();
            if (tw != null)
            {
                tw.WriteLine(string.Empty);
                tw.WriteLine(FormatSection(RpnAdmSection));

                for (int index = 0; index < nbrOfDaps; ++index)
                {
                    tw.WriteLine(General.Format(
                        "{0:X3} {1} {2} {3} @ 12",
                        this.rpnNbr[index],
                        this.macAddress[index],
                        FormatIPAddress(ipAddress[index]),
                        dapPackage));
                }

                tw.WriteLine(string.Empty);
            }
            else
            {
                throw new ArgumentNullException("tw");
            }
        }

        private static string FormatIPAddress(string ip)
        {
            string[] strArr = ip.Split('.');

            Diag.TraceProgramFlow();
            return General.Format(
              (string)"{0}.{1}.{2}.{3}",
              (object)strArr[0].PadLeft(3, ' '),
              (object)strArr[1].PadLeft(3, ' '),
              (object)strArr[2].PadLeft(3, ' '),
              (object)strArr[3].PadLeft(3, ' '));
        }
    }
}
