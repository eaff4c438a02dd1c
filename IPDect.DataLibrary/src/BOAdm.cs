using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using IPDect.CommonLibrary;

namespace IPDect.DataLibrary
{
    /// <summary>
    /// Subnet administration data.
    /// </summary>
    public class BOAdm : IComparable<BOAdm>, ICloneable
    {
        #region Fields

        /// <summary>
        /// Regular expression for integer numbers with minus sign.
        /// </summary>
        public const string Integer = @"^[\-0-9]*$";

        /// <summary>
        /// Max number of subnets.
        /// </summary>
        public const int MaxNbrOfSubnets = 750;

        /// <summary>
        /// Max length for subnet name.
        /// Subnet name can have max of 50 alphanumeric chars.
        /// </summary>
        public const int MaxSubnetNameLength = 50;

        /// <summary>
        /// Regular expression for rpn rumbers.
        /// RadioPagingNumber is 000 - 3FF hexadecimal.
        /// </summary>
        public const string RpnNbr = @"^[A-Fa-f0-9]*$";

        /// <summary>
        /// These are the inclusive limits for the time offset read from a line. Values outside them
        /// are treated as part of the name.
        /// </summary>
        private const int TimeOffsetMax = 55;
        private const int TimeOffsetMin = -51;
        private Collection<int> firstRpn = new Collection<int>();
        private Collection<int> lastRpn = new Collection<int>();
        /// <summary>
        /// int.MinValue marks an instance that has not been initialized. The constructor always
        /// resets this to 0.
        /// </summary>
        private int nbrOfSubnets = int.MinValue;
        private Collection<string> subnetIp = new Collection<string>();
        private Collection<string> subnetMask = new Collection<string>();
        private Collection<string> subnetName = new Collection<string>();
        private Collection<int> timeOffset = new Collection<int>();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref = "BOAdm" /> class.
        /// Constructor
        /// </summary>
        public BOAdm()
        {
            // Initialize runs so that a new instance starts with a count of 0 and empty
            // collections.
            this.Initialize();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets first radio paging numbers.
        /// </summary>
        /// <remarks>
        /// First RPN must be less than last RPN, valid range is 000 - 3FF.
        /// Setup procedure at controllers for some CCU types
        /// requires that the FirstRpn is a multiple of 64, 
        /// for example 000, 040 080, 0C0 
        /// Be aware that 0xC0+63 = 0xFF! so first 200 numbers are free then
        /// Probably similar for other type of systems.
        /// </remarks>
        public Collection<int> FirstRpn
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.firstRpn; }
        }

        /// <summary>
        /// Gets last radio paging numbers.
        /// </summary>
        public Collection<int> LastRpn
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.lastRpn; }
        }

        /// <summary>
        /// Gets or sets nbr Of subnets.
        /// </summary>
        public int NbrOfSubnets
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.nbrOfSubnets; }

            [System.Diagnostics.DebuggerStepThrough]
            set { this.nbrOfSubnets = value; }
        }

        /// <summary>
        /// Gets IP adresses of subnets.
        /// </summary>
        public Collection<string> SubnetIP
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.subnetIp; }
        }

        /// <summary>
        /// Gets subnet masks of subnets.
        /// </summary>
        public Collection<string> SubnetMask
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.subnetMask; }
        }

        /// <summary>
        /// Gets Subnet names.
        /// </summary>
        public Collection<string> SubnetName
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.subnetName; }
        }

        /// <summary>
        /// Gets Time offsets.
        /// </summary>
        public Collection<int> TimeOffset
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.timeOffset; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Checks rpnNbr validity.
        /// </summary>
        /// <returns>True if rpnNbr is valid, else false.</returns>
        public static bool ValidRpnNbr(string rpnNbr)
        {
            bool result = false;
            Diag.TraceProgramFlow();

            // The hex pattern is anchored, so any character outside 0-9, A-F and a-f rejects the
            // whole string.
            if (rpnNbr.Length > 0 && Regex.IsMatch(rpnNbr, RpnNbr))
            {
                // HexNumber parsing allows no sign, so nbr cannot be negative here. The upper
                // check accepts 0x000 up to 0x3FF (1023).
                int nbr = int.Parse(rpnNbr, NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                result = (nbr >= 0) && (nbr <= 0x3FF);
            }

            return result;
        }

        /// <summary>
        /// Gets a copy of the object.
        /// </summary>
        /// <returns>Deep copy of the object.</returns>
        public object Clone()
        {
            BOAdm bO = new BOAdm();
            // The copy shares no collection with the source, and its entries are value types and
            // immutable strings, so editing one instance never affects the other.
            bO.nbrOfSubnets = this.nbrOfSubnets;
            // The six collections are parallel and indexed by subnet. Copying relies on each
            // holding at least nbrOfSubnets entries.
            for (int i = 0; i < this.nbrOfSubnets; i++)
            {
                bO.firstRpn.Add(this.firstRpn[i]);
                bO.lastRpn.Add(this.lastRpn[i]);
                bO.subnetIp.Add(this.subnetIp[i]);
                bO.subnetMask.Add(this.subnetMask[i]);
                bO.subnetName.Add(this.subnetName[i]);
                bO.timeOffset.Add(this.timeOffset[i]);
            }

            return bO;
        }

        /// <summary>
        /// Compares objects.
        /// </summary>
        /// <param name="other">BO to compare this BO to.</param>
        /// <returns>C style: 0 equal, 1 greater, -1 less.</returns>
        public int CompareTo(BOAdm other)
        {
            // When other is null, ExceptAndThrow is expected to throw. -1 is only returned if it
            // does not.
            int result = -1;
            if (other != null)
            {
                // This is an equality test rather than an ordering: any difference, including a
                // different count, returns 1 and never -1. The string fields are compared without
                // regard to case.
                if (this.nbrOfSubnets == other.nbrOfSubnets)
                {
                    for (int i = 0; i < this.nbrOfSubnets; i++)
                    {
                        if ((this.firstRpn[i] != other.firstRpn[i])
                            || (this.lastRpn[i] != other.lastRpn[i])
                            || (!this.subnetIp[i].Equals(other.subnetIp[i], StringComparison.InvariantCultureIgnoreCase))
                            || (!this.subnetMask[i].Equals(other.subnetMask[i], StringComparison.InvariantCultureIgnoreCase))
                            || (!this.subnetName[i].Equals(other.subnetName[i], StringComparison.InvariantCultureIgnoreCase))
                            || (this.timeOffset[i] != other.timeOffset[i]))
                        {
                            return 1;
                        }
                    }

                    return 0;
                }

                return 1;
            }

            Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));
            return result;
        }

        /// <summary>
        /// Initializes data.
        /// </summary>
        public void Initialize()
        {
            // The count is reset together with the collections so that the loops bounded by
            // nbrOfSubnets never index past their ends.
            this.nbrOfSubnets = 0;
            this.firstRpn.Clear();
            this.lastRpn.Clear();
            this.subnetIp.Clear();
            this.subnetMask.Clear();
            this.subnetName.Clear();
            this.timeOffset.Clear();
        }

        /// <summary>
        /// Reads AM file.
        /// </summary>
        /// <param name="fullPath">Full filepath.</param>
        /// <returns>True if read file ok, else false.</returns>
        public bool ReadFile(string fullPath)
        {
            Diag.TraceProgramFlow(Path.GetFileName(fullPath));
            this.Initialize();

            if (File.Exists(fullPath))
            {
                using (StreamReader sr = new StreamReader(fullPath))
                {
                    int cItem = 0;
                    string line = string.Empty;
                    while ((line = sr.ReadLine()) != null)
                    {
                        System.Text.StringBuilder stringValue = new System.Text.StringBuilder();
                        // Fields are separated by a single space, and SaveFile writes them in the
                        // same order and format.
                        string[] s = line.Split(' ');
                        cItem = 0;

                        // At least four separators (five tokens) are needed before the fields are
                        // read. Shorter lines are only traced and skipped, so blank or
                        // comment-like lines do not abort the read.
                        if (s.GetUpperBound(0) >= 3)
                        {
                            // malformed data should not cause at error but failure to initialize rest of data
                            if (this.subnetIp.Count < MaxNbrOfSubnets)
                            {
                                // IPAddress _subnetIP
                                if (Network.ValidIPAddress(s[cItem]))
                                {
                                    this.subnetIp.Add(s[cItem]);
                                }
                                else
                                {
                                    Diag.Except(General.Format(DataFiles.GetString("invalidSubnet"), s[cItem], line));
                                    // An invalid field ends the read at once, leaving the
                                    // collections partly filled. Because subnetIp may already hold
                                    // an entry for this line, the parallel collections can differ
                                    // in length afterwards.
                                    return false;
                                }

                                cItem++;

                                // string _subnetMask
                                if (Network.ValidIPAddress(s[cItem]))
                                {
                                    this.subnetMask.Add(s[cItem]);
                                }
                                else
                                {
                                    Diag.Except(General.Format(DataFiles.GetString("invalidSubnetmask"), s[cItem], line));
                                    return false;
                                }

                                cItem++;

                                // int _firstRadioPagingCode
                                if (ValidRpnNbr(s[cItem]))
                                {
                                    this.firstRpn.Add(int.Parse(s[cItem], NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else
                                {
                                    Diag.Except(General.Format(DataFiles.GetString("invalidFirstRpn"), s[cItem], line));
                                    return false;
                                }

                                cItem++;

                                // int _lastRadioPagingCode
                                if (ValidRpnNbr(s[cItem]))
                                {
                                    this.lastRpn.Add(int.Parse(s[cItem], NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else
                                {
                                    Diag.Except(General.Format(DataFiles.GetString("invalidLastRpn"), s[cItem], line));
                                    return false;
                                }

                                cItem++;

                                // A non-numeric fifth token means the line has no offset, so 0 is
                                // stored and that token starts the name.
                                if (Regex.IsMatch(s[cItem], Integer))
                                {
                                    int i;
                                    if (cItem < s.GetUpperBound(0) && int.TryParse(s[cItem], NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out i))
                                    {
                                        // An offset outside -51..55 is stored as 0, and because
                                        // cItem is not advanced the token becomes the first word
                                        // of the name. For example "99 Lab" gives offset 0 and the
                                        // name "99 Lab".
                                        if (i >= TimeOffsetMin && i <= TimeOffsetMax)
                                        {
                                            this.timeOffset.Add(i);
                                            cItem++;
                                        }
                                        else
                                        {
                                            this.timeOffset.Add(0);
                                        }
                                    }
                                    else
                                    {
                                        this.timeOffset.Add(0);
                                    }
                                }
                                else
                                {
                                    this.timeOffset.Add(0);
                                }

                                // The remaining tokens are joined with single spaces to rebuild a
                                // name that contained spaces. Runs of spaces in the file collapse,
                                // because Split yields empty entries that are appended between
                                // separators.
                                for (int i = cItem; i <= s.GetUpperBound(0); i++)
                                {
                                    if (stringValue.Length > 0)
                                    {
                                        stringValue.Append(" ");
                                    }

                                    stringValue.Append(s[i]);
                                }

                                // Truncation happens after joining, so a 60-character name is cut
                                // to its first 50 characters on read, and SaveFile then writes the
                                // shortened form.
                                if (stringValue.Length > MaxSubnetNameLength)
                                {
                                    stringValue.Length = MaxSubnetNameLength;
                                }

                                this.subnetName.Add(stringValue.ToString());
                                this.nbrOfSubnets++;
                            }
                            else
                            {
                                Diag.Except(General.Format(DataFiles.GetString("maxSubnets"), line));
                            }
                        }
                        else
                        {
                            Diag.Trace(Diag.TraceLevels.Info, General.Format(DataFiles.GetString("skipLine"), line));
                        }
                    }
                }
            }

            // The read counts as successful only if at least one subnet was loaded, so a file that
            // exists but is empty returns false.
            return this.nbrOfSubnets > 0;
        }

        /// <summary>
        /// Saves AM file.
        /// </summary>
        /// <param name="fullPath">Full filepath.</param>
        /// <returns>Result, true if ok.</returns>
        public bool SaveFile(string fullPath)
        {
            Diag.TraceProgramFlow();

            if (!string.IsNullOrEmpty(fullPath))
            {
                bool result = false;

                // Rename old file for backup
                FileHandler.RenameCurrentFileToOld(fullPath);

                using (StreamWriter sw = new StreamWriter(fullPath))
                {
                    for (int i = 0; i < this.nbrOfSubnets; i++)
                    {
                        System.Text.StringBuilder stringValue = new System.Text.StringBuilder();
                        // RPNs are written as three uppercase hex digits (for example 64 becomes
                        // "040"), which matches what ReadFile parses back with HexNumber. The
                        // offset comes before the name so that the name can contain spaces.
                        stringValue.AppendFormat("{0} {1} {2:X3} {3:X3} {4} {5}", this.subnetIp[i], this.subnetMask[i], this.firstRpn[i], this.lastRpn[i], this.timeOffset[i], this.subnetName[i]);
                        sw.WriteLine(stringValue.ToString());
                    }

                    result = true;
                }

                return result;
            }
            else
            {
                // Both null and empty paths are reported as ArgumentNullException.
                throw new ArgumentNullException("fullPath");
            }
        }

        #endregion Methods
    }
}
