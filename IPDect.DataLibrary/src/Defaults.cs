/*
 * Loads default settings from the application configuration and answers lookups derived from them.
 * ReadFile checks the configured VersionID against a required version, then fills the shared
 * sub-objects for DAPs, DAP controller, gatekeeper, file locations, IP ranges, SIP, web and XDS.
 * Path values pass through SetCorrectFolderName, which expands placeholders into real folders.
 * GetDefaultGKPort, GetDefaultIPRange and GetDefaultSubnetMask read those objects afterwards, so
 * ReadFile should run first. Before it does, ip is null, so the range and mask lookups return
 * empty strings and the port lookup reads a freshly constructed gatekeeper object.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System;

namespace IPDect.DataLibrary
{
    /// <summary>
    /// Holds one set of defaults for a single brand and hands out its sub-objects through
    /// properties; most of them can be replaced by callers after loading.
    /// </summary>
    public class Defaults
    {
        /// <summary>
        /// The brand name is kept for substituting the [BRAND_NAME] placeholder in configured
        /// paths.
        /// </summary>
        public Defaults(string name)
        {
            brandName = name;
        }

        private const string HashCodeCheckingDisabled = "DiSaBlEd";
        private const string HashCodeCheckingEnabled = "EnAbLeD";
        /// <summary>
        /// Stays null until ReadFile creates it with the configured entry count; the range and mask
        /// lookups check for null.
        /// </summary>
        private DefaultIPRangeData ip;
        private string brandName = string.Empty;
        private string countries = string.Empty;
        private DefaultDapData dap = new DefaultDapData();
        private DefaultDCData dc = new DefaultDCData();
        private FileLocations files = new FileLocations();
        private DefaultGKData gk = new DefaultGKData();
        private DefaultSipData sip = new DefaultSipData();
        /// <summary>
        /// Set from VersionID by ReadFile; int.MinValue means no file has been read yet.
        /// </summary>
        private int version = int.MinValue;
        private WebConfig web = new WebConfig();
        private DefaultXdsData xds = new DefaultXdsData();

        public string BrandName
        {
            [DebuggerStepThrough()]
            get { return brandName; }
        }

        public string Countries
        {
            [DebuggerStepThrough()]
            get { return countries; }
        }

        public DefaultDCData DC
        {
            [DebuggerStepThrough()]
            set { dc = value; }
            [DebuggerStepThrough()]
            get { return dc; }
        }

        public DefaultDapData Dap
        {
            [DebuggerStepThrough()]
            set { dap = value; }
            [DebuggerStepThrough()]
            get { return dap; }
        }

        public FileLocations Files
        {
            [DebuggerStepThrough()]
            set { files = value; }
            [DebuggerStepThrough()]
            get { return files; }
        }

        public DefaultGKData GK
        {
            [DebuggerStepThrough()]
            set { gk = value; }
            [DebuggerStepThrough()]
            get { return gk; }
        }

        public DefaultIPRangeData IP
        {
            [DebuggerStepThrough()]
            set { ip = value; }
            [DebuggerStepThrough()]
            get { return ip; }
        }

        public DefaultSipData Sip
        {
            [DebuggerStepThrough()]
            set { sip = value; }
            [DebuggerStepThrough()]
            get { return sip; }
        }

        public WebConfig Web
        {
            [DebuggerStepThrough()]
            get { return web; }
        }

        public DefaultXdsData Xds
        {
            [DebuggerStepThrough()]
            set { xds = value; }
            [DebuggerStepThrough()]
            get { return xds; }
        }

        /// <summary>
        /// Maps a PBX type to the gatekeeper port field read by ReadFile; several PBX types share
        /// one port, and a type with no case returns int.MinValue.
        /// </summary>
        public int GetDefaultGKPort(int pbxType)
        {
            int ret = int.MinValue;
            CommonLibrary.Diag.TraceProgramFlow();

            switch (pbxType)
            {
                case (int)PbxType.Ericsson_ISG:
                    ret = gk.IsgPort;
                    break;
                case (int)PbxType.Ericsson_PDS:
                case (int)PbxType.SranoCallManager:
                case (int)PbxType.Siemens_SIP_Controller:
                    ret = gk.PdsPort;
                    break;
                case (int)PbxType.Ascom_IPC_Small:
                case (int)PbxType.Ascom_IPC_Medium:
                case (int)PbxType.Ascom_IPC_Large:
                    ret = gk.IpcPort;
                    break;
                case (int)PbxType.Siemens_OpenScape:
                    ret = gk.SipPort;
                    break;
            }
            return ret;
        }

        public string GetDefaultIPRange(int pbxType, Defaults.IPRanges range)
        {
            int index = 0;
            string newIPRange = string.Empty;
            string suffix = string.Empty;

            if (ip != null)
            {
                // Only the first match counts, so duplicate PBX types in the configuration leave
                // later entries unused here.
                for (int i = 0; i < ip.NbrOfIPRanges; ++i)
                {
                    if (ip.GetPbxType(i) == pbxType)
                    {
                        index = i;
                        break;
                    }
                }

                string curentIPRange = ip.GetAddressRange(index);
                string[] parts = curentIPRange.Split('.');

                // The stored range must split into exactly three parts; a full four-octet value
                // takes the else branch.
                if (parts.GetUpperBound(0) == 2)
                {
                    switch (range)
                    {
                        case Defaults.IPRanges.Daps:

                            suffix = dap.IPLastOctet;
                            break;
                        case Defaults.IPRanges.DapController:

                            suffix = dc.IPLastOctet;
                            break;
                        case Defaults.IPRanges.DefaultGateway:

                            suffix = ip.GetDefaultGateway(index);
                            break;
                        case Defaults.IPRanges.GateKeeper:

                            suffix = gk.IPLastOctet;
                            break;
                        case Defaults.IPRanges.MulticastAddress:

                            parts = dap.MulticastIP.Split('.');
                            suffix = parts[3];
                            break;
                    }

                    // IPRanges.Unknown has no case, so suffix stays empty and the result ends in a
                    // trailing dot, such as "10.1.2.".
                    newIPRange = CommonLibrary.General.Format("{0}.{1}.{2}.{3}",
                        parts[0], parts[1], parts[2], suffix);
                }
                else
                {
                    // Reports the malformed range; if Except returns, the method returns an empty
                    // string.
                    CommonLibrary.Diag.Except(CommonLibrary.General.Format("Invalid format IP address ({0})",
                        ip.GetAddressRange(index)));
                }
            }

            return newIPRange;
        }

        /// <summary>
        /// Uses the same first-match lookup as GetDefaultIPRange, also falling back to entry 0 when
        /// no PBX type matches.
        /// </summary>
        public string GetDefaultSubnetMask(int pbxType)
        {
            int index = 0;
            string ret = string.Empty;

            if (ip != null)
            {
                for (int i = 0; i < ip.NbrOfIPRanges; ++i)
                {
                    if (ip.GetPbxType(i) == pbxType)
                    {
                        index = i;
                        break;
                    }
                }
                ret = ip.GetSubnetMask(index);
            }
            return ret;
        }

        /// <summary>
        /// Returns true only after every value has loaded; a version older than requiredVersion
        /// goes to ExceptAndThrow, and a missing or malformed numeric value fails in int.Parse or
        /// in the typed GetValue call.
        /// </summary>
        public bool ReadFile(int requiredVersion)
        {
            CommonLibrary.AppConfig config = new CommonLibrary.AppConfig();
            string[] parts;
            bool ret = false;
            int ipRangeItems = int.MinValue;

            CommonLibrary.Diag.TraceProgramFlow();

            // Parsed with the invariant culture; a non-numeric VersionID throws before any field
            // changes.
            version = int.Parse(config.GetValue("VersionID"), CultureInfo.InvariantCulture);

            if (version >= requiredVersion)
            {
                countries = config.GetValue("Countries");
                dap.FirstPort = (int)config.GetValue("DapFirstPort", typeof(int));
                dap.FixPorts = (int)config.GetValue("DapFixPorts", typeof(int));
                dap.IPLastOctet = config.GetValue("DapIpLastOctet");
                dap.MaxSubsPerDap = (int)config.GetValue("DapMaxSub", typeof(int));
                dap.MaxSubsPerDapLarge = (int)config.GetValue("DapMaxSubLarge", typeof(int));
                dap.MaxTtl = (int)config.GetValue("DapMaxTtl", typeof(int));
                dap.MediaPorts = (int)config.GetValue("DapMediaPorts", typeof(int));
                dap.MulticastIP = config.GetValue("DapMulticastAddress");
                dap.Ttl = (int)config.GetValue("DapTtl", typeof(int));
                dap.XdsPorts = (int)config.GetValue("DapPorts", typeof(int));
                dc.CdaPort = (int)config.GetValue("CdaPort", typeof(int));
                dc.FixPorts = (int)config.GetValue("DcFixPorts", typeof(int));
                dc.FirstPort = (int)config.GetValue("DcFirstPort", typeof(int));
                dc.IPLastOctet = config.GetValue("DcIpLastOctet");
                // Each path value is expanded through SetCorrectFolderName, which also warns about
                // missing executables.
                files.FenvavelDll = SetCorrectFolderName(config.GetValue("FenvavelDll"));
                files.DhcpExe = SetCorrectFolderName(config.GetValue("DhcpExe"));
                files.DhcpIni = SetCorrectFolderName(config.GetValue("DhcpIni"));
                files.DhcpVersion = config.GetValue("DhcpVersion");
                files.DiagExe = SetCorrectFolderName(config.GetValue("DiagExe"));
                files.GetInfo = SetCorrectFolderName(config.GetValue("GetInfoExe"));
                
                // for backwards compatability
                if (!File.Exists(files.DiagExe))
                {
                    // brandTag is the other of the two brand names: if brandName matches the first
                    // case-insensitively, the second is used, otherwise the first.
                    string brandTag = brandName.Equals("Zentevik",
                        StringComparison.InvariantCultureIgnoreCase) ? "CALTETIX" : "Zentevik";

                    // The raw value is read again because files.DiagExe already had [BRAND_NAME]
                    // replaced with brandName, which leaves nothing to substitute.
                    string exeFile = config.GetValue("DiagExe");
                    if (exeFile.IndexOf("[BRAND_NAME]", StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        exeFile = exeFile.Replace("[BRAND_NAME]", brandTag);
                    }
                    // brandTag is already in place, so SetCorrectFolderName only expands the
                    // folder placeholder and keeps the alternate brand.
                    files.DiagExe = SetCorrectFolderName(exeFile);
                }

                files.InternetExplorer = SetCorrectFolderName(config.GetValue("IeExe"));
                files.TftpExe = SetCorrectFolderName(config.GetValue("TftpExe"));
                files.TftpIni = SetCorrectFolderName(config.GetValue("TftpIni"));
                files.WebConfig = SetCorrectFolderName(config.GetValue("WebConfig"));
                files.WindowsTftpFolder = SetCorrectFolderName(config.GetValue("TftpFolder"));
                gk.IPLastOctet = config.GetValue("GkIpLastOctet");
                gk.IpcPort = (int)config.GetValue("GkIpcPort", typeof(int));
                gk.PdsPort = (int)config.GetValue("GkPdsPort", typeof(int));
                gk.SipPort = (int)config.GetValue("GkSipPort", typeof(int));
                gk.IsgPort = (int)config.GetValue("GkIsgPort", typeof(int));
                ipRangeItems = (int)config.GetValue("IpRangeCount", typeof(int));
                // IpRangeCount sizes the range table; the keys read below run from IpRange1 to
                // IpRange{count} and are stored at zero-based indexes.
                ip = new DefaultIPRangeData(ipRangeItems);

                for (int i = 1; i <= ipRangeItems; ++i)
                {
                    parts = config.GetValue("IpRange" + i.ToString(CultureInfo.InvariantCulture)).ToString().Split(',');
                    ip.SetPbxType(i - 1, int.Parse(parts[0], CultureInfo.InvariantCulture));
                    ip.SetAddressRange(i - 1, parts[1]);
                    ip.SetSubnetMask(i - 1, parts[2]);
                    ip.SetDefaultGateway(i - 1, parts[3]);
                }

                sip.AdvancedItemIdx = (int)config.GetValue("SipAdvancedItemIndex", typeof(int));
                sip.LocalTimeZone = config.GetValue("SipLocalTimeZone");
                // ItemCount is set before the loop so SetItem runs for indexes 0 to ItemCount - 1.
                sip.ItemCount = (int)config.GetValue("SipItemsCount", typeof(int));

                for (int j = 1; j <= sip.ItemCount; ++j)
                {
                    // Keys are padded to two digits, so item 1 reads SipItem01 and item 12 reads
                    // SipItem12.
                    sip.SetItem(j - 1, config.GetValue("SipItem" + j.ToString("00", CultureInfo.InvariantCulture)));
                }

                // Expects exactly two comma-separated numbers, such as "80,5", giving the
                // occupation alarm level 80 and its time value 5; any other count of fields goes
                // to Except and leaves both untouched.
                string[] values = config.GetValue("ChannelOccupation").Split(',');
                if (values.GetUpperBound(0) == 1)
                {
                    web.AlarmChannelOcc = int.Parse(values[0], CultureInfo.InvariantCulture);
                    web.AlarmChannelOccTime = int.Parse(values[1], CultureInfo.InvariantCulture);
                }
                else
                {
                    CommonLibrary.Diag.Except("Incorrect ChannelOccupation value in dapconf.exe.config");
                }

                web.AlarmEmailFrom = config.GetValue("From");
                web.AlarmReactionTime = (int)config.GetValue("ReactionTime", typeof(int));
                web.ArchiveMaxSize = (int)config.GetValue("MaxSize", typeof(int));
                web.ExecutionTimeOut = (int)config.GetValue("ExecutionTimeOut", typeof(int));
                parts = config.GetValue("PcrDays").Split(',');

                // All seven days are cleared first so that only the days listed in PcrDays end up
                // enabled.
                for (int i = 0; i < 7; ++i)
                {
                    web.SetArchiveDay(i, false);
                    web.SetPcrDay(i, false);
                }

                // Each listed day index turns on both the archive day and the PCR day, so "1,3"
                // enables days 1 and 3 for both. PcrDays must list at least one index, since an
                // empty value fails in int.Parse.
                for (int i = 0; i <= parts.GetUpperBound(0); ++i)
                {
                    web.SetArchiveDay(int.Parse(parts[i], CultureInfo.InvariantCulture), true);
                    web.SetPcrDay(int.Parse(parts[i], CultureInfo.InvariantCulture), true);
                }

                web.PcrDaysToKeep = (int)config.GetValue("PcrDaysToKeep", typeof(int));
                web.PcrEpmInterval = (int)config.GetValue("PcrEpmValue", typeof(int));
                web.PcrStartDate = (DateTime)config.GetValue("PcrStartTime", typeof(DateTime));
                web.PcrStopDate = (DateTime)config.GetValue("PcrStopTime", typeof(DateTime));
                web.PcrUpmInterval = (int)config.GetValue("PcrUpmValue", typeof(int));
                xds.HandsetSharingCloseSign = config.GetValue("HsCloseSign");
                xds.HandsetSharingPrefix = config.GetValue("HsPrefix");
                xds.ThreePartyConferenceDigit = config.GetValue("TpcInitDigit");
                ret = true;
            }
            else
            {
                CommonLibrary.Diag.ExceptAndThrow(CommonLibrary.General.Format("Old version ({0}) of {1} found",
                    version, "dapconf.exe.config"));
            }
            return ret;
        }

        /// <summary>
        /// Expands the first matching location placeholder, checked in the order below, then
        /// [BRAND_NAME] separately. "[PROGRAM_FILES]\[BRAND_NAME]\x.exe" becomes the Program Files
        /// folder, then the brand name, then x.exe.
        /// </summary>
        private string SetCorrectFolderName(string path)
        {
            if (path.IndexOf("[SYSTEM_DRIVE]", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                // The system drive is the first two characters of windir, so "C:\Windows" gives
                // "C:".
                path = path.Replace("[SYSTEM_DRIVE]",
                    Environment.GetEnvironmentVariable("windir").Substring(0, 2));
            }
            else if (path.IndexOf("[WINDOWS_DIR]", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                path = path.Replace("[WINDOWS_DIR]", Environment.GetEnvironmentVariable("windir"));
            }
            else if (path.IndexOf("[COMMON_FILES]", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                path = path.Replace("[COMMON_FILES]",
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));
            }
            else if (path.IndexOf("[PROGRAM_FILES]", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                path = path.Replace("[PROGRAM_FILES]", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            }
            else if (path.IndexOf("[WWW_ROOT]", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                // The registry web root is preferred; an empty value falls back to the fixed
                // default folder.
                if (CommonLibrary.RegKeys.GetPathWwwRoot.Length > 0)
                {
                    path = path.Replace("[WWW_ROOT]", CommonLibrary.RegKeys.GetPathWwwRoot);
                }
                else
                {
                    path = path.Replace("[WWW_ROOT]", @"C:\Inetpub\wwwroot");
                }
            }

            if (path.IndexOf("[BRAND_NAME]", StringComparison.InvariantCultureIgnoreCase) != -1)
            {
                path = path.Replace("[BRAND_NAME]", brandName);
            }

            // A missing file is returned unchanged; only names ending in ".exe" produce a warning
            // trace.
            if (!File.Exists(path))
            {
                if (path.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                {
                    CommonLibrary.Diag.Trace(CommonLibrary.Diag.TraceLevels.Warning,
                        "File ", path, " not found");
                }
            }

            return path;
        }

        #region enums

        /// <summary>
        /// Selects which device's last octet GetDefaultIPRange appends; MulticastAddress takes the
        /// whole DAP multicast address, and Unknown has no case there.
        /// </summary>
        public enum IPRanges
        {
            Daps,
            DapController,
            DefaultGateway,
            GateKeeper,
            MulticastAddress,
            Unknown
        }

        #endregion enums
    }
}
