/*
 * Holds the SIP server settings for the [XDS] section of a configuration file, and reads, writes,
 * compares and clones them. ReadSection fills the fields from an input file, and WriteSection
 * writes back only the values that differ from the defaults or from the gatekeeper port. Extra
 * settings are kept as "key=value" strings in a fixed array of 100 slots, packed from slot 0, with
 * a flag that says whether any are present. The string fields must be non-null before hashing,
 * comparing or writing, which holds after the constructor with defaults or after Initialize.
 * WriteSection replaces each non-empty password field with its encrypted form.
 */
namespace IPDect.DataLibrary
{
    using System;
    using System.IO;
    using System.Text;
    using System.Globalization;

    using IPDect.CommonLibrary;
    using IPDect.EncryptionLibrary;

    /// <summary>
    /// Summary description for SipConfiguration
    /// </summary>
    public class SipConfig : FileHelper, IComparable<SipConfig>, ICloneable
    {
        /// <summary>
        /// Sip server address type enum
        /// </summary>
        public enum SipServer : int
        {
            /// <summary>
            /// Other
            /// </summary>
            Other = 0,

            /// <summary>
            /// Ipc 100
            /// </summary>
            Ipc100 = 1,

            /// <summary>
            /// Ipc 500 - Ipc 100
            /// </summary>
            Ipc500Ipc100 = 2,

            /// <summary>
            /// Is 3000
            /// </summary>
            Is3000 = 3,

            /// <summary>
            /// Nortel
            /// </summary>
            Nortel = 4,

            /// <summary>
            /// SV8100
            /// </summary>
            Sv8100 = 5,

            /// <summary>
            /// Alcatel
            /// </summary>
            Alcatel = 6,

            /// <summary>
            /// Cisco
            /// </summary>
            Cisco = 7,

            /// <summary>
            /// Nortel Release 6
            /// </summary>
            NortelR6 = 8,

            /// <summary>
            /// SV8100 PC-Less
            /// </summary>
            Sv8100PCLess = 9,

            /// <summary>
            /// SipServer10.
            /// </summary>
            SipServer10 = 10,

            /// <summary>
            /// SipServer11.
            /// </summary>
            SipServer11 = 11,

            /// <summary>
            /// SipServer12.
            /// </summary>
            SipServer12 = 12,

            /// <summary>
            /// SipServer13.
            /// </summary>
            SipServer13 = 13,

            /// <summary>
            /// SipServer14.
            /// </summary>
            SipServer14 = 14,

            /// <summary>
            /// SipServer15.
            /// </summary>
            SipServer15 = 15,

            /// <summary>
            /// SipServer16.
            /// </summary>
            SipServer16 = 16,

            /// <summary>
            /// SipServer17.
            /// </summary>
            SipServer17 = 17,

            /// <summary>
            /// SipServer18.
            /// </summary>
            SipServer18 = 18,

            /// <summary>
            /// SipServer19.
            /// </summary>
            SipServer19 = 19,

            /// <summary>
            /// SipServer20.
            /// </summary>
            SipServer20 = 20,

            /// <summary>
            /// SipServer21.
            /// </summary>
            SipServer21 = 21,

            /// <summary>
            /// SipServer22.
            /// </summary>
            SipServer22 = 22,

            /// <summary>
            /// SipServer23.
            /// </summary>
            SipServer23 = 23,

            /// <summary>
            /// SipServer24.
            /// </summary>
            SipServer24 = 24,

            /// <summary>
            /// Local Proxy
            /// </summary>
            LocalProxy = 25,

            /// <summary>
            /// Unknown
            /// </summary>
            Unknown = int.MinValue
        }

        /// <summary>
        /// Max. Sip items
        /// </summary>
        public const int MaxSipItems = 100;

        /// <summary>
        /// Local Timezone key
        /// </summary>
        public const string KeyLocalTimeZone = "LOCAL_TIMEZONE";

        /// <summary>
        /// Password key
        /// </summary>
        public const string KeyPassword = "PWD";

        /// <summary>
        /// Proxy address key
        /// </summary>
        public const string KeyProxyAddress = "PROXY_ADDR";

        /// <summary>
        /// Proxy port key
        /// </summary>
        public const string KeyProxyPort = "PROXY_PORT";

        /// <summary>
        /// Realm key
        /// </summary>
        public const string KeyRealm = "REALM";

        /// <summary>
        /// Redirect key
        /// </summary>
        public const string KeyRedirect = "redirect";

        /// <summary>
        /// Registrar address key
        /// </summary>
        public const string KeyRegistrarAddress = "REGISTRAR_ADDR";

        /// <summary>
        /// Registrar port key
        /// </summary>
        public const string KeyRegistrarPort = "REGISTRAR_PORT";

        /// <summary>
        /// Sip domain key
        /// </summary>
        public const string KeySipDomain = "SIP_DOMAIN";

        /// <summary>
        /// Strip DNR key
        /// </summary>
        public const string KeyStripDnrPrefix = "strip_DNR_prefix";

        /// <summary>
        /// Transport protocol key
        /// </summary>
        public const string KeyTransportProtocol = "transport_protocol";

        /// <summary>
        /// User key
        /// </summary>
        public const string KeyUser = "USER";

        /// <summary>
        /// User agent key
        /// </summary>
        public const string KeyUserAgent = "USER_AGENT";

        /// <summary>
        /// Index of item default value
        /// </summary>
        public const int IdxDefaultValue = 4;

        /// <summary>
        /// Index of item description
        /// </summary>
        public const int IdxDescription = 5;

        /// <summary>
        /// Index of item's allowed values
        /// </summary>
        public const int IdxAllowedValues = 6;

        /// <summary>
        /// Index of item key
        /// </summary>
        public const int IdxItem = 3;

        /// <summary>
        /// Index of object type
        /// </summary>
        public const int IdxObjectType = 0;

        /// <summary>
        /// Index of OEM code
        /// </summary>
        public const int IdxOemCode = 1;

        /// <summary>
        /// Index of sip server type
        /// </summary>
        public const int IdxSipServer = 2;

        /// <summary>
        /// SIP configuration items
        /// </summary>
        private readonly string[] configItems = new string[MaxSipItems];

        /// <summary>
        /// Config items present flag
        /// </summary>
        private bool configItemsPresent;

        /// <summary>
        /// Local time zone
        /// </summary>
        private string localTimeZone;

        /// <summary>
        /// Proxy port
        /// </summary>
        private int proxyPort;

        /// <summary>
        /// Sip domain
        /// </summary>
        private string domain = string.Empty;

        /// <summary>
        /// Password 1
        /// </summary>
        private string password1 = string.Empty;

        /// <summary>
        /// Password 2
        /// </summary>
        private string password2 = string.Empty;

        /// <summary>
        /// Password 3
        /// </summary>
        private string password3 = string.Empty;

        /// <summary>
        /// Password 4
        /// </summary>
        private string password4 = string.Empty;

        /// <summary>
        /// Password 5
        /// </summary>
        private string password5 = string.Empty;

        /// <summary>
        /// Proxy IP address
        /// </summary>
        private string proxyIPAddress = string.Empty;

        /// <summary>
        /// Realm 1
        /// </summary>
        private string realm1 = string.Empty;

        /// <summary>
        /// Realm 2
        /// </summary>
        private string realm2 = string.Empty;

        /// <summary>
        /// Realm 3
        /// </summary>
        private string realm3 = string.Empty;

        /// <summary>
        /// Realm 4
        /// </summary>
        private string realm4 = string.Empty;

        /// <summary>
        /// Realm 5
        /// </summary>
        private string realm5 = string.Empty;

        /// <summary>
        /// Registrar IP address
        /// </summary>
        private string registrarIPAddress = string.Empty;

        /// <summary>
        /// Registrar port
        /// </summary>
        private int registrarPort = int.MinValue;

        /// <summary>
        /// User 1
        /// </summary>
        private string user1 = string.Empty;

        /// <summary>
        /// User 2
        /// </summary>
        private string user2 = string.Empty;

        /// <summary>
        /// User 3
        /// </summary>
        private string user3 = string.Empty;

        /// <summary>
        /// User 4
        /// </summary>
        private string user4 = string.Empty;

        /// <summary>
        /// User 5
        /// </summary>
        private string user5 = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="SipConfig" /> class.
        /// </summary>
        /// <param name="defData">Default data</param>
        public SipConfig(Defaults defData)
            : base()
        {
            // With null defaults nothing is initialized: the item slots stay null, localTimeZone
            // stays null and proxyPort stays 0. Clone relies on this path because it overwrites
            // every field straight after construction.
            if (defData != null)
            {
                // Fills every item slot with an empty string and clears the present flag. Later
                // StartsWith, Length and Equals calls on the slots need non-null entries.
                this.InitializeConfigItems();
                this.localTimeZone = defData.Sip.LocalTimeZone;
                this.proxyPort = defData.Sip.ProxyPort;
            }
        }

        /// <summary>
        /// Gets or sets config items present flag
        /// </summary>
        public bool ConfigItemsPresent
        {
            // When true, WriteSection emits the stored items and CompareConfigItems checks them
            // slot by slot. When false, both skip the items.
            get
            {
                return this.configItemsPresent;
            }

            set
            {
                this.configItemsPresent = value;
            }
        }

        /// <summary>
        /// Gets or sets domain
        /// </summary>
        public string Domain
        {
            // A non-empty domain alone is enough to make WriteSection emit the [XDS] section.
            get
            {
                return this.domain;
            }

            set
            {
                this.domain = value;
            }
        }

        /// <summary>
        /// Gets or sets local time zone
        /// </summary>
        public string LocalTimeZone
        {
            // WriteSection compares this with the default time zone ignoring case, and writes
            // local_timezone only when they differ.
            get
            {
                return this.localTimeZone;
            }

            set
            {
                this.localTimeZone = value;
            }
        }

        /// <summary>
        /// Gets or sets password 1
        /// </summary>
        public string Password1
        {
            // After WriteSection runs with a non-empty value here, this holds the encrypted
            // password, because the field is passed by ref to WriteRealmData.
            get
            {
                return this.password1;
            }

            set
            {
                this.password1 = value;
            }
        }

        /// <summary>
        /// Gets or sets password 2
        /// </summary>
        public string Password2
        {
            get
            {
                return this.password2;
            }

            set
            {
                this.password2 = value;
            }
        }

        /// <summary>
        /// Gets or sets password 3
        /// </summary>
        public string Password3
        {
            get
            {
                return this.password3;
            }

            set
            {
                this.password3 = value;
            }
        }

        /// <summary>
        /// Gets or sets password 4
        /// </summary>
        public string Password4
        {
            get
            {
                return this.password4;
            }

            set
            {
                this.password4 = value;
            }
        }

        /// <summary>
        /// Gets or sets password 5
        /// </summary>
        public string Password5
        {
            get
            {
                return this.password5;
            }

            set
            {
                this.password5 = value;
            }
        }

        /// <summary>
        /// Gets or sets proxy IP address
        /// </summary>
        public string ProxyIPAddress
        {
            // ReadSection sets this only when PROXY_ADDR is present in [XDS]. WriteSection never
            // writes it, and uses it only to decide whether registrar_addr must be written.
            get
            {
                return this.proxyIPAddress;
            }

            set
            {
                this.proxyIPAddress = value;
            }
        }

        /// <summary>
        /// Gets or sets proxy port
        /// </summary>
        public int ProxyPort
        {
            // WriteSection compares this with the gatekeeper port it is given, and writes
            // proxy_port only when they differ.
            get
            {
                return this.proxyPort;
            }

            set
            {
                this.proxyPort = value;
            }
        }

        /// <summary>
        /// Gets or sets realm 1
        /// </summary>
        public string Realm1
        {
            get
            {
                return this.realm1;
            }

            set
            {
                this.realm1 = value;
            }
        }

        /// <summary>
        /// Gets or sets realm 2
        /// </summary>
        public string Realm2
        {
            get
            {
                return this.realm2;
            }

            set
            {
                this.realm2 = value;
            }
        }

        /// <summary>
        /// Gets or sets realm 3
        /// </summary>
        public string Realm3
        {
            get
            {
                return this.realm3;
            }

            set
            {
                this.realm3 = value;
            }
        }

        /// <summary>
        /// Gets or sets realm 4
        /// </summary>
        public string Realm4
        {
            get
            {
                return this.realm4;
            }

            set
            {
                this.realm4 = value;
            }
        }

        /// <summary>
        /// Gets or sets realm 5
        /// </summary>
        public string Realm5
        {
            get
            {
                return this.realm5;
            }

            set
            {
                this.realm5 = value;
            }
        }

        /// <summary>
        /// Gets or sets registrar IP address
        /// </summary>
        public string RegistrarIPAddress
        {
            get
            {
                return this.registrarIPAddress;
            }

            set
            {
                this.registrarIPAddress = value;
            }
        }

        /// <summary>
        /// Gets or sets registrar port
        /// </summary>
        public int RegistrarPort
        {
            // Holds int.MinValue until a value is read. ReadSection passes the current value as
            // the fallback when it reads REGISTRAR_PORT.
            get
            {
                return this.registrarPort;
            }

            set
            {
                this.registrarPort = value;
            }
        }

        /// <summary>
        /// Gets or sets user 1
        /// </summary>
        public string User1
        {
            // A non-empty user 1 alone makes WriteSection emit the section. Users 2 to 5 do not
            // count for that test.
            get
            {
                return this.user1;
            }

            set
            {
                this.user1 = value;
            }
        }

        /// <summary>
        /// Gets or sets user 2
        /// </summary>
        public string User2
        {
            get
            {
                return this.user2;
            }

            set
            {
                this.user2 = value;
            }
        }

        /// <summary>
        /// Gets or sets user 3
        /// </summary>
        public string User3
        {
            get
            {
                return this.user3;
            }

            set
            {
                this.user3 = value;
            }
        }

        /// <summary>
        /// Gets or sets user 4
        /// </summary>
        public string User4
        {
            get
            {
                return this.user4;
            }

            set
            {
                this.user4 = value;
            }
        }

        /// <summary>
        /// Gets or sets user 5
        /// </summary>
        public string User5
        {
            get
            {
                return this.user5;
            }

            set
            {
                this.user5 = value;
            }
        }

        /// <summary>
        /// Calculate hash code
        /// </summary>
        /// <returns>Calculated hash code</returns>
        public int CalculateHashCode()
        {
            // The items array adds a hash of its text, so two instances with equal items hash
            // alike. Every string field must be non-null here, which holds after the constructor
            // with defaults, Initialize or Clone.
            Diag.TraceProgramFlow();
            // The parts are combined with XOR, so two fields with equal hashes cancel out. For
            // example, if password1 and password2 are both the same text, they add 0 to the
            // result.
            return 
                string.Concat(this.configItems).GetHashCode() ^
                this.configItemsPresent.GetHashCode() ^
                this.domain.GetHashCode() ^
                this.localTimeZone.GetHashCode() ^
                this.password1.GetHashCode() ^
                this.password2.GetHashCode() ^
                this.password3.GetHashCode() ^
                this.password4.GetHashCode() ^
                this.password5.GetHashCode() ^
                this.proxyIPAddress.GetHashCode() ^
                this.proxyPort.GetHashCode() ^
                this.realm1.GetHashCode() ^
                this.realm2.GetHashCode() ^
                this.realm3.GetHashCode() ^
                this.realm4.GetHashCode() ^
                this.realm5.GetHashCode() ^
                this.registrarIPAddress.GetHashCode() ^
                this.registrarPort.GetHashCode() ^
                this.user1.GetHashCode() ^
                this.user2.GetHashCode() ^
                this.user3.GetHashCode() ^
                this.user4.GetHashCode() ^
                this.user5.GetHashCode();
        }

        /// <summary>
        /// Clone current object
        /// </summary>
        /// <returns>Cloned object</returns>
        public object Clone()
        {
            // The null argument skips the default setup, which is fine here because every field is
            // assigned below. Strings are immutable in .NET, so copying the references gives the
            // clone values that cannot change under it.
            SipConfig c = new SipConfig(null);
            Diag.TraceProgramFlow();
            // The slots are copied one by one into the clone's own readonly array. The clone
            // therefore does not share the array with this instance, and later SetConfigItem calls
            // on either do not affect the other.
            for (int i = 0; i < MaxSipItems; i++)
            {
                c.configItems[i] = this.configItems[i];
            }

            c.configItemsPresent = this.configItemsPresent;
            c.domain = this.domain;
            c.localTimeZone = this.localTimeZone;
            c.password1 = this.password1;
            c.password2 = this.password2;
            c.password3 = this.password3;
            c.password4 = this.password4;
            c.password5 = this.password5;
            c.proxyIPAddress = this.proxyIPAddress;
            c.proxyPort = this.proxyPort;
            c.realm1 = this.realm1;
            c.realm2 = this.realm2;
            c.realm3 = this.realm3;
            c.realm4 = this.realm4;
            c.realm5 = this.realm5;
            c.registrarIPAddress = this.registrarIPAddress;
            c.registrarPort = this.registrarPort;
            c.user1 = this.user1;
            c.user2 = this.user2;
            c.user3 = this.user3;
            c.user4 = this.user4;
            c.user5 = this.user5;
            return c;
        }

        /// <summary>
        /// Comparer
        /// </summary>
        /// <param name="other">Other object</param>
        /// <returns>Comparison result</returns>
        public int CompareTo(SipConfig other)
        {
            // The result starts at -1, and the null-other path leaves it unchanged. Otherwise the
            // method returns 0 for equal or 1 for different, so it works as an equality test
            // rather than an ordering.
            int rc = -1;
            Diag.TraceProgramFlow();
            if (other != null)
            {
                // Domain, users, passwords and realms must match exactly under the current
                // culture. The time zone and the proxy and registrar addresses match ignoring
                // case. The first mismatch stops the chain and gives 1.
                if (this.configItemsPresent == other.configItemsPresent &&
                    this.domain.Equals(other.domain, StringComparison.CurrentCulture) &&
                    this.localTimeZone.Equals(other.localTimeZone, StringComparison.InvariantCultureIgnoreCase) &&
                    this.password1.Equals(other.password1, StringComparison.CurrentCulture) &&
                    this.password2.Equals(other.password2, StringComparison.CurrentCulture) &&
                    this.password3.Equals(other.password3, StringComparison.CurrentCulture) &&
                    this.password4.Equals(other.password4, StringComparison.CurrentCulture) &&
                    this.password5.Equals(other.password5, StringComparison.CurrentCulture) &&
                    this.proxyIPAddress.Equals(other.proxyIPAddress, StringComparison.InvariantCultureIgnoreCase) &&
                    this.proxyPort == other.proxyPort &&
                    this.realm1.Equals(other.realm1, StringComparison.CurrentCulture) &&
                    this.realm2.Equals(other.realm2, StringComparison.CurrentCulture) &&
                    this.realm3.Equals(other.realm3, StringComparison.CurrentCulture) &&
                    this.realm4.Equals(other.realm4, StringComparison.CurrentCulture) &&
                    this.realm5.Equals(other.realm5, StringComparison.CurrentCulture) &&
                    this.registrarIPAddress.Equals(other.registrarIPAddress, StringComparison.InvariantCultureIgnoreCase) &&
                    this.registrarPort == other.registrarPort &&
                    this.user1.Equals(other.user1, StringComparison.CurrentCulture) &&
                    this.user2.Equals(other.user2, StringComparison.CurrentCulture) &&
                    this.user3.Equals(other.user3, StringComparison.CurrentCulture) &&
                    this.user4.Equals(other.user4, StringComparison.CurrentCulture) &&
                    this.user5.Equals(other.user5, StringComparison.CurrentCulture))
                {
                    // Both present flags are equal at this point, so the item slots are compared
                    // only when both instances carry items.
                    rc = this.CompareConfigItems(other);
                }
                else
                {
                    rc = 1;
                }
            }
            else
            {
                // The message comes from the resource key "otherIsNull". If this call returns, the
                // method returns -1.
                Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));
            }

            return rc;
        }

        /// <summary>
        /// Get a SIP configuration item
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns>Configuration item</returns>
        public string GetConfigItem(int index)
        {
            // Only indexes 0 to 99 are valid. Any other index raises ArgumentOutOfRangeException.
            if (index >= 0 && index < MaxSipItems)
            {
                return this.configItems[index];
            }

            throw new ArgumentOutOfRangeException("index");
        }

        /// <summary>
        /// Get a SIP configuration item
        /// </summary>
        /// <param name="item">Configuration item key</param>
        /// <returns>Configuration item</returns>
        public string GetConfigItem(string item)
        {
            // A null or empty key is rejected with ArgumentNullException.
            if (!string.IsNullOrEmpty(item))
            {
                string value = string.Empty;
                for (int i = 0; i < MaxSipItems; i++)
                {
                    // This is a case-insensitive prefix match on the stored "key=value" text, and
                    // the first matching slot wins. For example, "realm" matches a slot holding
                    // "REALM1=x", and the whole entry "REALM1=x" is returned, not just "x". When
                    // no slot matches, an empty string is returned.
                    if (this.configItems[i].StartsWith(item, 
                        StringComparison.InvariantCultureIgnoreCase))
                    {
                        value = this.configItems[i];
                        break;
                    }
                }

                return value;
            }
            else
            {
                throw new ArgumentNullException("item");
            }
        }

        /// <summary>
        /// Initialize the SIP Server Details
        /// </summary>
        /// <param name="defData">Default data</param>
        public void Initialize(Defaults defData)
        {
            Diag.TraceProgramFlow();
            if (defData != null)
            {
                // Clears the item slots and the present flag before the scalar fields are reset.
                this.InitializeConfigItems();
                this.domain = string.Empty;
                // Only the time zone and the proxy port take values from the defaults. The other
                // strings become empty, and the registrar port becomes int.MinValue.
                this.localTimeZone = defData.Sip.LocalTimeZone;
                this.password1 = string.Empty;
                this.password2 = string.Empty;
                this.password3 = string.Empty;
                this.password4 = string.Empty;
                this.password5 = string.Empty;
                this.proxyIPAddress = string.Empty;
                this.proxyPort = defData.Sip.ProxyPort;
                this.realm1 = string.Empty;
                this.realm2 = string.Empty;
                this.realm3 = string.Empty;
                this.realm4 = string.Empty;
                this.realm5 = string.Empty;
                this.registrarIPAddress = string.Empty;
                this.registrarPort = int.MinValue;
                this.user1 = string.Empty;
                this.user2 = string.Empty;
                this.user3 = string.Empty;
                this.user4 = string.Empty;
                this.user5 = string.Empty;
            }
            else
            {
                // Unlike the constructor, this method refuses null defaults and throws.
                throw new ArgumentNullException("defData");
            }
        }

        /// <summary>
        /// Initialize the config items
        /// </summary>
        public void InitializeConfigItems()
        {
            this.ConfigItemsPresent = false;
            // All 100 slots are reset, so items stored by an earlier ReadSection or SetConfigItem
            // call do not survive.
            for (int i = 0; i < MaxSipItems; i++)
            {
                this.configItems[i] = string.Empty;
            }
        }
        
        /// <summary>
        /// Read sip configuration section from the input file
        /// </summary>
        /// <param name="inputFile">Input file</param>
        /// <param name="sipDefaults">Sip defaults</param>
        public void ReadSection(InputFile inputFile, DefaultSipData sipDefaults)
        {
            if (inputFile != null)
            {
                if (sipDefaults != null)
                {
                    // When the section is missing, nothing changes: the fields keep their values
                    // and the item slots are not cleared.
                    if (inputFile.SectionPresent("[XDS]"))
                    {
                        string proxyIPAddress = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          KeyProxyAddress), string.Empty);

                        // The proxy address is taken only when it is non-empty. Otherwise the
                        // current value is kept, and the proxy port key is not read at all.
                        if (proxyIPAddress.Length > 0)
                        {
                            this.proxyIPAddress = proxyIPAddress;
                            Diag.Trace(Diag.TraceLevels.Normal, 
                                General.Format("Obsolete {0}={1} present in [XDS] section", KeyProxyAddress,
                                this.ProxyIPAddress));
                            int proxyPort = InputFile.ToInt(inputFile.ReadIniSettings("[XDS]",
                              KeyProxyPort), 0);
                            // A port of 0 is the "absent" fallback from ToInt, so only a nonzero
                            // value replaces the current proxy port.
                            if (proxyPort != 0)
                            {
                                this.proxyPort = proxyPort;
                                Diag.Trace(Diag.TraceLevels.Normal, General.Format(
                                    "Obsolete {0}={1} present in [XDS] section", KeyProxyPort, this.ProxyPort));
                            }
                        }

                        // For this and the following keys, the current field value is passed as
                        // the fallback argument. Values from Initialize or from an earlier read
                        // can therefore carry through.
                        this.domain = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          KeySipDomain), this.domain);

                        this.localTimeZone = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          KeyLocalTimeZone), this.localTimeZone);

                        this.registrarIPAddress = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          KeyRegistrarAddress), this.registrarIPAddress);

                        this.registrarPort = InputFile.ToInt(inputFile.ReadIniSettings("[XDS]",
                          KeyRegistrarPort), this.registrarPort);

                        // The realm, user and password keys are built by appending the slot
                        // number. Slot 1 reads REALM1, USER1 and PWD1.
                        this.realm1 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}1", KeyRealm)), this.realm1);

                        this.user1 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}1", KeyUser)), this.user1);

                        this.password1 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}1", KeyPassword)), this.password1);

                        this.realm2 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}2", KeyRealm)), this.realm2);

                        this.user2 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}2", KeyUser)), this.user2);

                        this.password2 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}2", KeyPassword)), this.password2);

                        this.realm3 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}3", KeyRealm)), this.realm3);

                        this.user3 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}3", KeyUser)), this.user3);

                        this.password3 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}3", KeyPassword)), this.password3);

                        this.realm4 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}4", KeyRealm)), this.realm4);

                        this.user4 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}4", KeyUser)), this.user4);

                        this.password4 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}4", KeyPassword)), this.password4);

                        this.realm5 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}5", KeyRealm)), this.realm5);

                        this.user5 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}5", KeyUser)), this.user5);

                        this.password5 = InputFile.ToStr(inputFile.ReadIniSettings("[XDS]",
                          General.Format("{0}5", KeyPassword)), this.password5);

                        #pragma warning disable 168
                        string userAgent = InputFile.ToStr(
                            inputFile.ReadIniSettings("[XDS]", KeyUserAgent), string.Empty);
                        #pragma warning restore 168

                        int configItemsCount; 
                        string item;
                        configItemsCount = -1;
                        item = string.Empty;
                        // Clears all slots and the present flag before the items are read again
                        // from this file.
                        this.InitializeConfigItems();
                        // Each default item is a comma-separated record, and field IdxItem (3) is
                        // the key to look up in [XDS]. A record with fewer than four fields raises
                        // IndexOutOfRangeException.
                        for (int i = 0; i < sipDefaults.ItemCount; i++)
                        {
                            #pragma warning disable 168
                            string[] configItem = sipDefaults.GetItem(i).Split(',');
                            #pragma warning restore 168
                            item = inputFile.ReadIniSettings("[XDS]", configItem[SipConfig.IdxItem]);
                            // Only keys with a non-empty value are stored, and they are packed
                            // into consecutive slots from 0. For example, if only defaults 1 and 3
                            // are found, they land in slots 0 and 1. A 101st found key would reach
                            // index 100, which SetConfigItem rejects.
                            if (item.Length > 0)
                            {
                                configItemsCount++;
                                this.SetConfigItem(configItemsCount, 
                                    General.Format("{0}={1}", configItem[SipConfig.IdxItem], item));
                            }
                        }

                        // The counter is still -1 when no key is found, which leaves the flag
                        // false.
                        this.ConfigItemsPresent = (configItemsCount >= 0);
                    }
                }
                else
                {
                    throw new ArgumentNullException("sipDefaults");
                }
            }
            else
            {
                throw new ArgumentNullException("inputFile");
            }
        }
        
        /// <summary>
        /// Set a SIP configuration item
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="item">Configuration item</param>
        public void SetConfigItem(int index, string item)
        {
            if (index >= 0 && index < MaxSipItems)
            {
                // A null item is rejected, so every slot stays a non-null string.
                if (item != null)
                {
                    this.configItems[index] = item;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("item");
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>
        /// Write sip configuration section to the output file
        /// </summary>
        /// <param name="tw">Output file</param>
        /// <param name="gkPort">Gatekeeper port number</param>
        /// <param name="pari">PARI</param>
        /// <param name="defData">Default data</param>
        /// <returns>Section present flag</returns>
        public bool WriteSection(TextWriter tw, int gkPort, string pari, Defaults defData)
        {
            bool rc = false;
            Diag.TraceProgramFlow();
            if (tw != null)
            {
                if (!string.IsNullOrEmpty(pari))
                {
                    if (defData != null)
                    {
                        // The section is written only if at least one of these holds: the proxy
                        // port differs from the gatekeeper port, the domain is set, the time zone
                        // differs from the default, a registrar address differs from the proxy
                        // address, user 1 is set, or items are present. For example, with both
                        // ports at 5060, empty domain, user 1 and registrar, the default time zone
                        // and no items, nothing is written and the method returns false.
                        if (this.proxyPort != gkPort || this.Domain.Length > 0 ||
                            !this.localTimeZone.Equals(defData.Sip.LocalTimeZone, StringComparison.InvariantCultureIgnoreCase) ||
                            (this.registrarIPAddress.Length > 0 && !this.registrarIPAddress.Equals(this.proxyIPAddress,
                            StringComparison.InvariantCultureIgnoreCase)) || (this.user1.Length > 0 || this.ConfigItemsPresent))
                        {
                            rc = true;
                            // A blank line is written ahead of the section header.
                            tw.WriteLine(string.Empty);
                            tw.WriteLine(FileHelper.FormatSection("[XDS]", "Start SIP section"));
                            if (this.proxyPort != gkPort)
                            {
                                tw.WriteLine(General.Format("proxy_port={0}", this.proxyPort));
                            }

                            if (this.domain.Length > 0)
                            {
                                tw.WriteLine("sip_domain=" + this.domain);
                            }

                            if (!this.localTimeZone.Equals(defData.Sip.LocalTimeZone,
                                StringComparison.InvariantCultureIgnoreCase))
                            {
                                tw.WriteLine("local_timezone=" + this.localTimeZone);
                            }

                            // The registrar address is written only when it is non-empty and
                            // differs from the proxy address, ignoring case.
                            if ((this.registrarIPAddress.Length > 0) && !this.registrarIPAddress.Equals(
                                this.proxyIPAddress, StringComparison.InvariantCultureIgnoreCase))
                            {
                                tw.WriteLine("registrar_addr=" + this.registrarIPAddress);
                            }

                            #pragma warning disable 168
                            // The PARI is parsed as hexadecimal with the invariant culture, so
                            // "1A" gives 26. Text that is not hexadecimal makes Int32.Parse throw
                            // FormatException after the header lines are already written.
                            int actPari = Int32.Parse(pari, NumberStyles.HexNumber,
                                CultureInfo.InvariantCulture);
                            #pragma warning restore 168
                            // The && chain stops at the first realm slot that has no data, so
                            // later slots are never written. For example, if slots 1 and 2 have
                            // data and slot 3 is empty, slots 4 and 5 are skipped even if they
                            // hold values. Slot 5 is written only after slots 1 to 4 all wrote.
                            if(
                            SipConfig.WriteRealmData(tw, 1, actPari, this.realm1, this.user1, ref this.password1) &&
                              SipConfig.WriteRealmData(tw, 2, actPari, this.realm2, this.user2, ref this.password2) &&
                              SipConfig.WriteRealmData(tw, 3, actPari, this.realm3, this.user3, ref this.password3) && 
                              SipConfig.WriteRealmData(tw, 4, actPari, this.realm4, this.user4, ref this.password4))
                            {
                                SipConfig.WriteRealmData(tw, 5, actPari, this.realm5, this.user5, ref this.password5);
                            }

                            if (this.configItemsPresent)
                            {
                                // Non-empty slots are written verbatim, as stored "key=value"
                                // lines, in slot order. Empty slots are skipped.
                                for (int i = 0; i < MaxSipItems; i++)
                                {
                                    if (this.configItems[i].Length > 0)
                                    {
                                        tw.WriteLine(this.configItems[i]);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new ArgumentNullException("defData");
                    }
                }
                else
                {
                    throw new ArgumentNullException("pari");
                }
            }
            else
            {
                throw new ArgumentNullException("tw");
            }

            return rc;
        }

        /// <summary>
        /// Write changed realm data
        /// </summary>
        /// <param name="tw">Output text file</param>
        /// <param name="index">Index</param>
        /// <param name="pari">PARI</param>
        /// <param name="realm">Realm</param>
        /// <param name="user">User</param>
        /// <param name="password">Password</param>
        /// <returns>Realm data present flag</returns>
        private static bool WriteRealmData(TextWriter tw, int index, int pari, string realm, string user, ref string password)
        {
            bool rc = false;
            // A slot counts as present if it has a realm, or both a user and a password. For
            // example, user "100" with an empty password and no realm writes nothing and returns
            // false. A realm with a user but no password writes the realm and user lines.
            if ((realm.Length > 0) || ((user.Length > 0) && (password.Length > 0)))
            {
                rc = true;
                if (realm.Length > 0)
                {
                    tw.WriteLine(General.Format("realm{0}={1}", index, realm));
                }

                if (user.Length > 0)
                {
                    tw.WriteLine(General.Format("user{0}={1}", index, user));
                }

                if (password.Length > 0)
                {
                    // The password is encrypted with the parsed PARI, and the result goes back
                    // through the ref parameter into the caller's field. After the call, that
                    // field holds the encrypted text rather than the value that was read.
                    password = EncryptionHandler.EncryptPassword(pari, password);
                    tw.WriteLine(General.Format("pwd{0}={1}", index, password));
                }
            }

            return rc;
        }

        /// <summary>
        /// Compare config items
        /// </summary>
        /// <param name="other">Other object</param>
        /// <returns>Comparison result</returns>
        private int CompareConfigItems(SipConfig other)
        {
            int rc = 0;
            // When this instance has no items, the slots are not compared and the result is 0.
            if (this.configItemsPresent)
            {
                for (int i = 0; i < MaxSipItems; i++)
                {
                    // Slots are compared pairwise ignoring case, so the same items in a different
                    // slot order count as different and give 1.
                    if (!this.configItems[i].Equals(other.configItems[i], StringComparison.InvariantCultureIgnoreCase))
                    {
                        rc = 1;
                        break;
                    }
                }
            }

            return rc;
        }
    }
}
