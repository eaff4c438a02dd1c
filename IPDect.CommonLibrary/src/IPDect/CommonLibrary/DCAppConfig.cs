/*
 * Loads application settings from a dc_config.ini file in the application's startup folder into
 * one object that the rest of the program reads through getters. ReadFile is the entry point: it
 * checks the file's VERSION against a required minimum, then fills the fields from the GENERAL,
 * OEM, SYSTEM, COUNTRY, DEMO, CONFIG and FREQUENCIES sections through three private helpers. Until
 * ReadFile succeeds, the fields keep their initializer and constructor defaults. Missing mandatory
 * keys and bad values are reported through Diag.ExceptAndThrow with a message naming the key and
 * file.
 */
using System;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace IPDect.CommonLibrary
{



/// <summary>
/// Holds the parsed configuration; apart from Area, MultiBand, Password and ShowButtonMore, every
/// property is read-only and changes only through ReadFile.
/// </summary>
public class DCAppConfig
{
    /// <summary>The IPDect OEM codes.</summary>
    public enum OemCodes
    {
        /// <summary>
        /// Lies outside the range that ReadOemSection accepts, so a value read from the file can
        /// never become Unknown.
        /// </summary>
        Unknown = -1,
        Belveria = 0,
        Caltetix = 1,
        BelveriaSmb = 2,
        Minotra = 3,
        Elderix = 4,
        Lormevan = 5,
        Ixdalin = 6,
        /// <summary>
        /// Alias of the highest member, used by ReadOemSection as the inclusive upper bound; a new
        /// member needs Last moved to it or it will be rejected.
        /// </summary>
        Last = OemCodes.Ixdalin,
    }


    /// <summary>
    /// Fills pbxNames with built-in defaults so every one of its 20 slots holds a non-null string
    /// before ReadFile overwrites some of them from the NAMES key.
    /// </summary>
    public DCAppConfig()
    {
        this.pbxNames[0] = "Multi-Site";
        this.pbxNames[1] = "Traditional";
        this.pbxNames[2] = "iS3000";
        this.pbxNames[3] = "2000 IPS";
        this.pbxNames[4] = "IPK";
        this.pbxNames[5] = "SV7000";
        this.pbxNames[6] = "SIP";
        this.pbxNames[7] = "H323";
        this.pbxNames[8] = "IPC-500 / IPC-100";
        this.pbxNames[9] = "IPC-100";
        this.pbxNames[10] = "SV8100";
        this.pbxNames[11] = "SV8300";
        this.pbxNames[12] = "SV8500";

        // Slots 13 to 19 have no default name and are set to empty so that lookups and NAMES
        // overrides never meet a null entry.
        for (int index = 13; index < 20; index++)
        {
            this.pbxNames[index] = string.Empty;
        }
    }


    /// <summary>
    /// Starts as Dect.Areas.Unknown and is set from the DA key in ReadConfigSection; the setter
    /// lets callers change it after loading.
    /// </summary>
    public Dect.Areas Area
    {
        [DebuggerStepThrough()]
        get { return this.area; }
        [DebuggerStepThrough()]
        set { this.area = value; }
    }


    public string BetaName
    {
        [DebuggerStepThrough()]
        get { return this.betaName; }
    }


    public string Countries
    {
        [DebuggerStepThrough()]
        get { return this.countries; }
    }

    public string CountryCode
    {
        [DebuggerStepThrough()]
        get { return this.countryCode; }
    }


    public string DemoPari
    {
        [DebuggerStepThrough()]
        get { return this.demoPari; }
    }


    public bool EnableBroadcastMessaging
    {
        [DebuggerStepThrough()]
        get { return this.enableBroadcastMessaging; }
    }


    public bool EnableCda
    {
        [DebuggerStepThrough()]
        get { return this.enableCda; }
    }

    public bool EnableDisplayHandsetName
    {
        [DebuggerStepThrough()]
        get { return this.enableDisplayHandsetName; }
    }


    public bool EnableLocalMessageRelayOverride
    {
        [DebuggerStepThrough()]
        get { return this.enableLocalMessageRelayOverride; }
    }


    public bool EnableRingPattern
    {
        [DebuggerStepThrough()]
        get { return this.enableRingPattern; }
    }


    public bool EnableSipAuthentication
    {
        [DebuggerStepThrough()]
        get { return this.enableSipAuthentication; }
    }


    public bool EnableSmsPresence
    {
        [DebuggerStepThrough()]
        get { return this.enableSmsPresence; }
    }


    public bool EnableSysConfig
    {
        [DebuggerStepThrough()]
        get { return this.enableSysConfig; }
    }


    public Collection<MultiBand> Frequencies
    {
        [DebuggerStepThrough()]
        get { return this.frequencies; }
    }


    /// <summary>
    /// Not filled by ReadFile; it stays null until a caller assigns it, unlike Frequencies, which
    /// ReadFile fills.
    /// </summary>
    public MultiBand MultiBand
    {
        [DebuggerStepThrough()]
        get { return this.multiBand; }
        [DebuggerStepThrough()]
        set { this.multiBand = value; }
    }


    public OemCodes OemCode
    {
        [DebuggerStepThrough()]
        get { return this.oemCode; }
    }


    public string OemCodeName
    {
        [DebuggerStepThrough()]
        get { return this.oemCodeName; }
    }


    public string OemDapName
    {
        [DebuggerStepThrough()]
        get { return this.oemDapName; }
    }


    /// <summary>
    /// The setter ignores null and empty values, so the previous password stays in place; any other
    /// value also updates ShowButtonMore.
    /// </summary>
    public string Password
    {
        [DebuggerStepThrough()]
        get { return this.password; }
        [DebuggerStepThrough()]
        set
        {

            // The comparison is exact and case-sensitive, so only the PswdHideMore value hides the
            // More button; every other non-empty password shows it.
            if (!string.IsNullOrEmpty(value))
            {
                this.password = value;
                // Checking the Password value, for the "More" button to be made visible or not
                this.showButtonMore = this.password.Equals(PswdHideMore, StringComparison.InvariantCulture) == false;
            }
        }
    }


    public string PbxTypes
    {
        [DebuggerStepThrough()]
        get { return this.pbxTypes; }
    }


    public bool PCLessOnlyMode
    {
        [DebuggerStepThrough()]
        get { return this.pcLessOnlyMode; }
    }

    public bool PCLessMode
    {
        [DebuggerStepThrough()]
        get { return this.pcLessMode; }
    }


    public string ProductName
    {
        [DebuggerStepThrough()]
        get { return this.productName; }
    }


    /// <summary>
    /// Has no initializer, so it returns null rather than an empty string when the RILM key is
    /// absent or empty.
    /// </summary>
    public string RunningInLabMode
    {
        [DebuggerStepThrough()]
        get { return this.runningInLabMode; }
    }


    /// <summary>
    /// Can be set directly, and the Password setter and ReadFile also overwrite it, so the last of
    /// these to run decides its value.
    /// </summary>
    public bool ShowButtonMore
    {
        [DebuggerStepThrough()]
        get { return this.showButtonMore; }
        set { this.showButtonMore = value; }
    }


    public bool UserMustLogin
    {
        [DebuggerStepThrough()]
        get { return this.userMustLogin; }
    }


    public string Version
    {
        [DebuggerStepThrough()]
        get { return this.versionID; }
    }

    /// <summary>
    /// Returns the display name for a PBX type number, or an empty string for a number outside 2 to
    /// 12, even though slots 0, 1 and 13 to 19 hold values.
    /// </summary>
    public string PbxNames(int pbx)
    {
        string result = string.Empty;

        if (pbx >= 2 && pbx <= 12)
        {
            result = this.pbxNames[pbx];
        }

        return result;
    }


    /// <summary>
    /// Returns true only when the file exists, its VERSION is an integer at least requiredVersion,
    /// and every section after it has been read. For example, VERSION=7 with requiredVersion 5 goes
    /// on to load all sections, while VERSION=4 is reported as an invalid version.
    /// </summary>
    public bool ReadFile(int requiredVersion)
    {
        string tempString = string.Empty;
        InputFile iniFile = new InputFile();
        bool result = false;

        Diag.TraceProgramFlow();

        // The file is always looked for next to the executable, not in the current working
        // directory.
        iniFile.FullPath = Path.Combine(Application.StartupPath, "dc_config.ini");

        if (iniFile.FileExists == true)
        {
            tempString = iniFile.ReadIniSettings(SectionGeneral, KeyVersion);

            // An empty or missing VERSION skips all loading with no report, and the method returns
            // false.
            if (tempString.Length > 0)
            {
                try
                {
                    // Starts as one empty entry and is replaced by the split TYPES value, which
                    // NAMES is then mapped against, so TYPES must be read before NAMES.
                    string[] pbxNumbers = new string[] { string.Empty };
                    int version = int.Parse(tempString, CultureInfo.InvariantCulture);

                    // A version equal to requiredVersion is accepted; only lower numbers are
                    // rejected.
                    if (version >= requiredVersion)
                    {
                        this.versionID = tempString;

                        // Mandatory
                        tempString = iniFile.ReadIniSettings(SectionGeneral, KeyBmpk);
                        // ShowButtonMore is derived here in the same way as in the Password
                        // setter, but without going through the setter.
                        if (tempString.Length > 0)
                        {
                            // Checking the Password value, for the "More" button to be made visible or not
                            this.showButtonMore = tempString.Equals(PswdHideMore, StringComparison.InvariantCulture) == false;

                            this.password = tempString;
                        }
                        else
                        {
                            Diag.ExceptAndThrow(General.Format("Mandatory key missing ({0}) in {1}!", KeyBmpk, iniFile.FileName));
                        }

                        // Optional
                        tempString = iniFile.ReadIniSettings(SectionGeneral, KeyRilm);
                        if (tempString.Length > 0)
                        {
                            this.runningInLabMode = tempString;
                        }

                        // The optional-mode key is read before the MS key, so that an MS value of
                        // PCL can still force pcLessMode on afterwards.
                        tempString = iniFile.ReadIniSettings(SectionGeneral, PCLess);
                        if (tempString.Length > 0)
                        {
                            this.pcLessMode = InputFile.ToBln(tempString, this.pcLessMode);
                        }

                        // A present MS key with any other value, compared ignoring case, sets
                        // pcLessOnlyMode to false but leaves pcLessMode as the PCL key set it.
                        tempString = iniFile.ReadIniSettings(SectionGeneral, KeyMs);
                        if (tempString.Length > 0)
                        {
                            this.pcLessOnlyMode = tempString.Equals(PCLess, StringComparison.InvariantCultureIgnoreCase);

                            if (this.pcLessOnlyMode == true)
                            {
                                this.pcLessMode = true;
                            }
                        }

                        // OEM values are read between the GENERAL and SYSTEM sections; a
                        // non-numeric OEM code raises a FormatException, which the catch below
                        // reports with the version message.
                        ReadOemSection(iniFile);


                        tempString = iniFile.ReadIniSettings(SectionSystem, KeyTypes);
                        if (tempString.Length > 0)
                        {
                            this.pbxTypes = tempString;

                            // Kept as strings; each entry is parsed only when a matching NAMES
                            // entry is non-empty.
                            pbxNumbers = tempString.Split(',');
                        }
                        else
                        {
                            Diag.ExceptAndThrow(General.Format("Mandatory key missing ({0}) in {1}!", KeyTypes, iniFile.FileName));
                        }

                        tempString = iniFile.ReadIniSettings(SectionSystem, KeyNames);
                        if (tempString.Length > 0)
                        {
                            string[] pbxs = tempString.Split(',');

                            // Pairs NAMES and TYPES by position and stores each non-empty name
                            // under its type number. With TYPES ",2,3" and NAMES ",Foo,Bar", the
                            // empty first name is skipped, pbxNames[2] becomes Foo and pbxNames[3]
                            // becomes Bar.
                            for (int count = 0; count <= pbxs.GetUpperBound(0); count++)
                            {
                                if (pbxs[count].Length > 0)
                                {
                                    this.pbxNames[int.Parse(pbxNumbers[count], CultureInfo.InvariantCulture)] = pbxs[count];
                                }
                            }
                        }


                        tempString = iniFile.ReadIniSettings(SectionCountry, KeyCode);

                        if (tempString.Length > 0)
                        {
                            this.countryCode = tempString;
                        }
                        else
                        {
                            Diag.ExceptAndThrow(General.Format("Mandatory key missing ({0}) in {1}!", KeyCode, iniFile.FileName));
                        }


                        tempString = iniFile.ReadIniSettings(SectionDemo, KeyPari);
                        if (tempString.Length > 0)
                        {
                            this.demoPari = tempString;
                        }


                        // ReadConfigSection must run before ReadFrequenciesSection, because the
                        // frequency reader decides on the extra special and lab entries from the
                        // area that DA sets.
                        ReadConfigSection(iniFile);

                        ReadFrequenciesSection(iniFile);

                        result = true;
                    }
                    else
                    {
                        Diag.ExceptAndThrow(General.Format("Invalid version ({0}) found in {1}!", tempString, iniFile.FileName));
                    }
                }
                catch (FormatException exc)
                {
                    // The parse error is traced at debug level before the report, so the original
                    // exception details stay in the trace.
                    Diag.Trace(Diag.TraceLevels.TidDebug, exc);
                    Diag.ExceptAndThrow(General.Format("Invalid version ({0}) found in {1}!", tempString, iniFile.FileName));
                }
            }
        }
        else
        {
            Diag.ExceptAndThrow(General.Format("File {0} is missing!", iniFile.FileName));
        }

        return result;
    }


    private bool enableBroadcastMessaging;
    private bool enableCda;
    private bool enableDisplayHandsetName;
    private bool enableLocalMessageRelayOverride;
    private bool enableRingPattern;
    private bool enableSipAuthentication;
    private bool enableSmsPresence;
    private bool enableSysConfig;
    /// <summary>
    /// Stays Unknown until ReadConfigSection maps the DA key, and any later use that depends on the
    /// area sees Unknown if loading stopped early.
    /// </summary>
    private Dect.Areas area = Dect.Areas.Unknown;
    private MultiBand multiBand;
    /// <summary>
    /// Has no initializer, so before ReadOemSection runs it holds the enum value 0, not Unknown.
    /// </summary>
    private OemCodes oemCode;
    private bool pcLessOnlyMode;
    private bool pcLessMode;
    private bool showButtonMore;
    private bool userMustLogin;
    private string betaName = string.Empty;
    private string countries = string.Empty;
    /// <summary>
    /// Default country code, replaced by the mandatory COUNTRY CODE key.
    /// </summary>
    private string countryCode = "NL";
    private string demoPari = string.Empty;
    private string oemCodeName = "Example Telecom Systems";
    private string oemDapName = string.Empty;
    private string password = string.Empty;
    /// <summary>
    /// Indexed by PBX type number, not by position in the TYPES list; 20 slots, filled by the
    /// constructor.
    /// </summary>
    private string[] pbxNames = new string[20];
    /// <summary>
    /// Default TYPES list; the leading comma yields an empty first entry when split.
    /// </summary>
    private string pbxTypes = ",2,3,5,6,8";
    private string productName = "DAP Manager";
    private string runningInLabMode;
    private string versionID = string.Empty;
    /// <summary>
    /// Entries are only appended and this class never clears it, so calling ReadFile twice on one
    /// instance adds each frequency again.
    /// </summary>
    private Collection<MultiBand> frequencies = new Collection<MultiBand>();



    /// <summary>
    /// Reads the CONFIG section: boolean flags through InputFile.ToBln, numeric flags through
    /// InputFile.ToInt, and the mandatory DA area key. Each empty key leaves its field unchanged.
    /// </summary>
    private void ReadConfigSection(InputFile iniFile)
    {
        // int.MinValue is the sentinel returned by ToInt for an unparsable value, so such values
        // leave the flag unchanged.
        int digit = int.MinValue;

        string tempString = iniFile.ReadIniSettings(SectionConfig, KeyMsc);
        if (tempString.Length > 0)
        {
            this.enableSysConfig = InputFile.ToBln(tempString, this.enableSysConfig);
        }

        tempString = iniFile.ReadIniSettings(SectionConfig, KeyIcda);
        if (tempString.Length > 0)
        {
            this.enableCda = InputFile.ToBln(tempString, this.enableCda);
        }

        tempString = iniFile.ReadIniSettings(SectionConfig, KeySauth);
        if (tempString.Length > 0)
        {
            this.enableSipAuthentication = InputFile.ToBln(tempString, this.enableSipAuthentication);
        }

        tempString = iniFile.ReadIniSettings(SectionConfig, KeyPrp);
        if (tempString.Length > 0)
        {
            this.enableRingPattern = InputFile.ToBln(tempString, this.enableRingPattern);
        }

        tempString = iniFile.ReadIniSettings(SectionConfig, KeyDbm);
        if (tempString.Length > 0)
        {
            digit = InputFile.ToInt(tempString, int.MinValue);

            if (digit != int.MinValue)
            {
                // The flag is compared with the character code of '2', which is 50, so only a
                // parsed value of 50 turns it on; a value of 2 turns it off.
                this.enableBroadcastMessaging = digit == (int)'2';
            }
        }

        tempString = iniFile.ReadIniSettings(SectionConfig, KeyDdhn);
        if (tempString.Length > 0)
        {
            digit = InputFile.ToInt(tempString, int.MinValue);

            if (digit != int.MinValue)
            {
                // Compared with the character code of 'B', 66, in the same way: 66 enables the
                // option and any other number disables it.
                this.enableDisplayHandsetName = digit == (int)'B';
            }
        }

        // DA must match one of the six area constants exactly, including case; any other non-empty
        // value and an empty one are both reported.
        tempString = iniFile.ReadIniSettings(SectionConfig, KeyDa);

        if (!string.IsNullOrEmpty(tempString))
        {
            if (tempString.Equals(AreaDualband, StringComparison.InvariantCulture))
            {
                this.area = Dect.Areas.DualBand;
            }
            else if (tempString.Equals(AreaInternational, StringComparison.InvariantCulture))
            {
                this.area = Dect.Areas.International;
            }
            else if (tempString.Equals(AreaNorthAmerica, StringComparison.InvariantCulture))
            {
                this.area = Dect.Areas.NorthAmerica;
            }
            else if (tempString.Equals(AreaSelectiveCountry, StringComparison.InvariantCulture))
            {
                this.area = Dect.Areas.SelectiveCountry;
            }
            else if (tempString.Equals(AreaSpecial, StringComparison.InvariantCulture))
            {
                this.area = Dect.Areas.Special;
            }
            else if (tempString.Equals(AreaLab, StringComparison.InvariantCulture))
            {
                this.area = Dect.Areas.Lab;
            }
            else
            {
                Diag.ExceptAndThrow(General.Format("Invalid DA key ({0}) found in {1}!", tempString, iniFile.FileName));
            }
        }
        else
        {
            Diag.ExceptAndThrow(General.Format("Mandatory key ({0}) in section {1} missing!", KeyDa, SectionConfig));
        }

        tempString = iniFile.ReadIniSettings(SectionConfig, KeyDlmro);
        if (tempString.Length > 0)
        {
            digit = InputFile.ToInt(tempString, int.MinValue);

            if (digit != int.MinValue)
            {
                // Same rule as DBM: a parsed value of 50, the code of '2', enables it.
                this.enableLocalMessageRelayOverride = digit == (int)'2';
            }
        }

        tempString = iniFile.ReadIniSettings(SectionConfig, KeyDsp);
        if (tempString.Length > 0)
        {
            digit = InputFile.ToInt(tempString, int.MinValue);

            if (digit != int.MinValue)
            {
                // Same rule as DDHN: a parsed value of 66, the code of 'B', enables it.
                this.enableSmsPresence = digit == (int)'B';
            }
        }

        tempString = iniFile.ReadIniSettings(SectionConfig, KeyLrbu);
        if (tempString.Length > 0)
        {
            digit = InputFile.ToInt(tempString, int.MinValue);

            if (digit != int.MinValue)
            {
                // Login is required only when LRBU parses to exactly LoginRequiredByUser; any
                // other number clears the flag.
                this.userMustLogin = digit == LoginRequiredByUser;
            }
        }
    }


    /// <summary>
    /// Builds the Frequencies collection: COUNT numbered entries, then one extra entry when the
    /// area is Special or Lab. The FREQUENCIES section and its COUNT key are mandatory.
    /// </summary>
    private void ReadFrequenciesSection(InputFile iniFile)
    {
        string tempString = string.Empty;

        // The catch covers the whole block, so any exception raised in it, including one from a
        // MultiBand constructor, is traced and then reported as an invalid FREQ string showing the
        // last value read.
        try
        {
            if (iniFile.SectionPresent(SectionFrequencies) == true)
            {
                tempString = iniFile.ReadIniSettings(SectionFrequencies, KeyCount);

                if (tempString.Length > 0)
                {
                    // An unparsable COUNT leaves the collection empty without a report; a count of
                    // zero or less also adds nothing.
                    int count = InputFile.ToInt(tempString, int.MinValue);

                    if (count != int.MinValue)
                    {
                        for (int index = 1; index <= count; index++)
                        {
                            // Keys are built with a two-digit index: for COUNT=3 the keys read are
                            // FREQ_01, FREQ_02 and FREQ_03, and index 100 would read FREQ_100. An
                            // empty value is still passed to MultiBand.
                            tempString = iniFile.ReadIniSettings(SectionFrequencies, General.Format("{0}{1:00}", KeyFreq, index));
                            this.frequencies.Add(new MultiBand(tempString));
                        }

                        // For the Special area, FREQ_SPEC is mandatory and is appended after the
                        // numbered entries.
                        if (this.area == Dect.Areas.Special)
                        {
                            tempString = iniFile.ReadIniSettings(SectionFrequencies, KeyFreqSpec);

                            if (tempString.Length > 0)
                            {
                                this.frequencies.Add(new MultiBand(tempString));
                            }
                            else
                            {
                                Diag.ExceptAndThrow(General.Format("Mandatory key ({0}) missing in section {1}!", KeyFreqSpec, SectionFrequencies));
                            }
                        }

                        // For the Lab area, FREQ_LAB is optional; without it a default MultiBand
                        // tagged with the Lab area is appended, so a Lab area always gets one
                        // extra entry.
                        if (this.area == Dect.Areas.Lab)
                        {
                            tempString = iniFile.ReadIniSettings(SectionFrequencies, KeyFreqLab);

                            if (tempString.Length > 0)
                            {
                                this.frequencies.Add(new MultiBand(tempString));
                            }
                            else
                            {
                                MultiBand multibandLab = new MultiBand();
                                multibandLab.Area = this.area;

                                this.frequencies.Add(multibandLab);
                            }
                        }
                    }
                }
                else
                {
                    Diag.ExceptAndThrow(General.Format("Mandatory key ({0}) missing in section {1}!", KeyCount, SectionFrequencies));
                }
            }
            else
            {
                Diag.ExceptAndThrow(General.Format("Mandatory section missing ({0}) in {1}!", SectionFrequencies, iniFile.FileName));
            }
        }
        catch (Exception exc)
        {
            Diag.Trace(Diag.TraceLevels.TidDebug, exc);
            Diag.ExceptAndThrow(General.Format("Invalid FREQ string ({0}) found in {1}!", tempString, iniFile.FileName));
        }
    }


    /// <summary>
    /// Reads the OEM section: CODE and NAME are mandatory, and PRODUCTNAME, BETA and DAPNAME
    /// replace their defaults only when non-empty.
    /// </summary>
    private void ReadOemSection(InputFile iniFile)
    {
        string tempString = iniFile.ReadIniSettings(SectionOem, KeyCode);

        if (tempString.Length > 0)
        {
            // Accepts codes from 0 up to Last inclusive; for example 6 is accepted, while 7 and -1
            // are reported as invalid.
            if (int.Parse(tempString, CultureInfo.InvariantCulture) >= (int)OemCodes.Belveria &&
                int.Parse(tempString, CultureInfo.InvariantCulture) <= (int)OemCodes.Last)
            {
                oemCode = (OemCodes)int.Parse(tempString, CultureInfo.InvariantCulture);
            }
            else
            {
                Diag.ExceptAndThrow(General.Format("Invalid OEM code ({0}) in {1}!", tempString, iniFile.FileName));
            }
        }
        else
        {
            Diag.ExceptAndThrow(General.Format("Mandatory key missing ({0}) in {1}!", KeyCode, iniFile.FileName));
        }

        // NAME replaces the default OEM name; an empty value is reported as a missing mandatory
        // key.
        tempString = iniFile.ReadIniSettings(SectionOem, KeyName);
        if (tempString.Length > 0)
        {
            this.oemCodeName = tempString;
        }
        else
        {
            Diag.ExceptAndThrow(General.Format("Mandatory key missing ({0}) in {1}!", KeyName, iniFile.FileName));
        }

        tempString = iniFile.ReadIniSettings(SectionOem, KeyProductName);

        if (tempString.Length > 0)
        {
            this.productName = tempString;
        }

        tempString = iniFile.ReadIniSettings(SectionOem, KeyBeta);

        if (tempString.Length > 0)
        {
            this.betaName = tempString;
        }

        tempString = iniFile.ReadIniSettings(SectionOem, KeyDapName);

        if (tempString.Length > 0)
        {
            this.oemDapName = tempString;
        }
    }



    #region Constants

    /// <summary>
    /// Key and section names used with InputFile.ReadIniSettings; they must match the file's text
    /// exactly.
    /// </summary>
    public const string KeyCount = "COUNT";
    public const string KeyProxyPort = "PROXY_PORT";
    public const string KeyUse = "USE_SIP_SERVER";
    /// <summary>
    /// The Password setter and ReadFile compare against this exact value to decide whether the More
    /// button is shown.
    /// </summary>
    public const string PswdHideMore = "~aqWf(bvX*0pM\" b'Y$=sB";
    public const string PswdNoPassword = "~aBB+^_O1k_dwu:uBc";
    public const int PswdRetryCount = 3;
    private const string AreaDualband = "~v>s=%$h`:V:B";
    private const string AreaInternational = "~:L.^8=gM0?,Pz78wTz/qn";
    private const string AreaLab = "~LE,R'!ZnX";
    private const string AreaNorthAmerica = "~|pOqrO11ryE/09Go7X";
    private const string AreaSelectiveCountry = "~ra.>KJj8$A$y0?9W!";
    private const string AreaSpecial = "~ITl _3a%BIBM";
    private const string KeyBeta = "BETA";
    private const string KeyBmpk = "BMPK";
    private const string KeyCode = "CODE";
    private const string KeyDa = "DA";
    private const string KeyDapName = "DAPNAME";
    private const string KeyDbm = "DBM";
    private const string KeyDdhn = "DDHN";
    private const string KeyDlmro = "DLMRO";
    private const string KeyDsp = "DSP";
    private const string KeyFreq = "FREQ_";
    private const string KeyFreqLab = "FREQ_LAB";
    private const string KeyFreqSpec = "FREQ_SPEC";
    private const string KeyIcda = "ICDA";
    private const string KeyLrbu = "LRBU";
    private const string KeyMs = "MS";
    private const string KeyMsc = "MSC";
    private const string KeyName = "NAME";
    private const string KeyNames = "NAMES";
    private const string KeyPari = "PARI";
    private const string KeyPcl = "PCL";
    private const string KeyProductName = "PRODUCTNAME";
    private const string KeyPrp = "PRP";
    private const string KeyRilm = "RILM";
    private const string KeySauth = "SAUTH";
    private const string KeyTypes = "TYPES";
    private const string KeyVersion = "VERSION";
    private const int LoginRequiredByUser = 4013;
    private const string PCLess = "PCL";
    /// <summary>
    /// Section names are passed to ReadIniSettings with their square brackets included.
    /// </summary>
    private const string SectionConfig = "[CONFIG]";
    private const string SectionCountry = "[COUNTRY]";
    private const string SectionDemo = "[DEMO]";
    private const string SectionFrequencies = "[FREQUENCIES]";
    private const string SectionGeneral = "[GENERAL]";
    private const string SectionOem = "[OEM]";
    private const string SectionSystem = "[SYSTEM]";

    #endregion

}
}
