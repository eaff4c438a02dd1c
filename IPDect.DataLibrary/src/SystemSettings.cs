namespace IPDect.DataLibrary {
	using System;
	using System.Globalization;
	using System.IO;

	using IPDect.CommonLibrary;
	using static IPDect.CommonLibrary.Network;
	using static IPDect.CommonLibrary.Dect;

	/// <summary>
	/// Configuration settings for a system on the network
	/// </summary>
	public class SystemSettings : IComparable<SystemSettings>, ICloneable {
		public const String DefaultActivateAll = "0,1,2,3,4,5";
		public const String DefaultVersion     = "4.10.175";

		private const String SectionSystem = "[SYSTEM]";

		// Network status information
		private String   activateAll           = String.Empty;
		private DateTime creationDate          = DateTime.MinValue;
		private Boolean  dagcfgForSubnets      = false;
		private Boolean  dhcpIPRangeExclusive  = true;
		private Boolean  dhcpStartConfirmation = true;
		private Boolean  localDhcpServer       = false;
		private Boolean  localTftpServer       = false;
		private DateTime modificationDate      = DateTime.MinValue;
		private Boolean  monitorDhcp           = false;
		private Boolean  monitorTftp           = false;
		private Boolean  oldSystemIniFound     = false;
		private MultiBand multiband            = new MultiBand();
		private SipConfig.SipServer sipServer  = SipConfig.SipServer.Unknown;
		private String   tftpFolder            = String.Empty;
		private TftpServerTypes tftpServerType = TftpServerTypes.Unknown;
		private String   version               = String.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		public SystemSettings() {
			Initialize();
		}

		/// <summary>
		/// ActivateAll property
		/// </summary>
		public String ActivateAll {
			get { return (activateAll); }
			set { activateAll = value; }
		}

		/// <summary>
		/// CreationDate property
		/// </summary>
		public DateTime CreationDate {
			get { return (creationDate); }
			set { creationDate = value; }
		}

		/// <summary>
		/// DagcfgForSubnets property
		/// </summary>
		public Boolean DagcfgForSubnets {
			get { return (dagcfgForSubnets); }
			set { dagcfgForSubnets = value; }
		}

		/// <summary>
		/// DhcpIPRangeExclusive property
		/// </summary>
		public Boolean DhcpIPRangeExclusive {
			get { return (dhcpIPRangeExclusive); }
			set { dhcpIPRangeExclusive = value; }
		}

		/// <summary>
		/// DhcpStartConfirmation property
		/// </summary>
		public Boolean DhcpStartConfirmation {
			get { return (dhcpStartConfirmation); }
			set { dhcpStartConfirmation = value; }
		}

		/// <summary>
		/// LocalDhcpServer property
		/// </summary>
		public Boolean LocalDhcpServer {
			get { return (localDhcpServer); }
			set { localDhcpServer = value; }
		}

		/// <summary>
		/// LocalTftpServer property
		/// </summary>
		public Boolean LocalTftpServer {
			get { return (localTftpServer); }
			set { localTftpServer = value; }
		}

		/// <summary>
		/// ModificationDate property
		/// </summary>
		public DateTime ModificationDate {
			get { return (modificationDate); }
			set { modificationDate = value; }
		}

		/// <summary>
		/// MonitorDhcp property
		/// </summary>
		public Boolean MonitorDhcp {
			get { return (monitorDhcp); }
			set { monitorDhcp = value; }
		}

		/// <summary>
		/// MonitorTftp property
		/// </summary>
		public Boolean MonitorTftp {
			get { return (monitorTftp); }
			set { monitorTftp = value; }
		}

		/// <summary>
		/// MultiBand property
		/// </summary>
		public MultiBand MultiBand {
			get { return (multiband); }
		}

		/// <summary>
		/// SipServer property
		/// </summary>
		public SipConfig.SipServer SipServer {
			get { return (sipServer); }
			set { sipServer = value; }
		}

		/// <summary>
		/// TftpFolder property
		/// </summary>
		public String TftpFolder {
			get { return (tftpFolder); }
			set { tftpFolder = value; }
		}

		/// <summary>
		/// TftpServerType property
		/// </summary>
		public TftpServerTypes TftpServerType {
			get { return (tftpServerType); }
			set { tftpServerType = value; }
		}

		/// <summary>
		/// Version property
		/// </summary>
		public String Version {
			get { return (version); }
		}

		/// <summary>
		/// Read settings program version from settings file
		/// </summary>
		public static String ReadVersion(String fullPath) {
			String version = DefaultVersion;

			Diag.TraceProgramFlow();
			if (File.Exists(fullPath)) {
				try {
					AppConfig cfg = new AppConfig();
					cfg.CfgFile = fullPath;
					// A missing file keeps DefaultVersion. A ConfigException while reading is
					// traced as a warning and also leaves the default.
					version = cfg.GetValue("Version");
				}
				catch (ConfigException ce) {
					Diag.Trace(Diag.TraceLevels.Warning, ce.Message);
				}
			}
			return (version);
		} // ReadVersion()

		/// <summary>
		/// CompareTo method
		/// </summary>
		public int CompareTo(SystemSettings other) {
			// Gives 0 only when all the compared fields match and 1 otherwise, so it tests
			// equality rather than ordering. The folder and ActivateAll are compared ignoring
			// case, the version exactly, and MultiBand is not compared at all.
			int value = -1;

			if (other != null) {
				if ((activateAll.Equals(other.activateAll, StringComparison.InvariantCultureIgnoreCase)) &&
				    (creationDate == other.creationDate) &&
				    (dagcfgForSubnets == other.dagcfgForSubnets) &&
				    (dhcpIPRangeExclusive == other.dhcpIPRangeExclusive) &&
				    (dhcpStartConfirmation == other.dhcpStartConfirmation) &&
				    (localDhcpServer == other.localDhcpServer) &&
				    (localTftpServer == other.localTftpServer) &&
				    (modificationDate == other.modificationDate) &&
				    (monitorDhcp == other.monitorDhcp) &&
				    (monitorTftp == other.monitorTftp) &&
				    (sipServer == other.sipServer) &&
				    (tftpFolder.Equals(other.tftpFolder, StringComparison.InvariantCultureIgnoreCase)) &&
				    (tftpServerType == other.tftpServerType) &&
				    (version.Equals(other.version)))
					value = 0;
				else
					value = 1;
			}
			else {
				// A null argument raises an exception rather than sorting first.
				Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));
			}

			return (value);
		} // CompareTo()

		/// <summary>
		/// ICloneable.Clone method
		/// </summary>
		public object Clone() {
			SystemSettings tmp = new SystemSettings();

			tmp.activateAll           = this.activateAll;
			tmp.creationDate          = this.creationDate;
			tmp.dagcfgForSubnets      = this.dagcfgForSubnets;
			tmp.dhcpIPRangeExclusive  = this.dhcpIPRangeExclusive;
			tmp.dhcpStartConfirmation = this.dhcpStartConfirmation;
			tmp.localDhcpServer       = this.localDhcpServer;
			tmp.localTftpServer       = this.localTftpServer;
			tmp.modificationDate      = this.modificationDate;
			tmp.monitorDhcp           = this.monitorDhcp;
			tmp.monitorTftp           = this.monitorTftp;
			// Both copies share the same MultiBand instance, so changing Area or Country on one
			// also changes the other.
			tmp.multiband             = this.multiband;
			tmp.sipServer             = this.sipServer;
			tmp.tftpFolder            = this.tftpFolder;
			tmp.tftpServerType        = this.tftpServerType;
			tmp.version               = this.version;

			return (tmp);
		} // Clone()

		/// <summary>
		/// Initialize
		/// </summary>
		public void Initialize() {
			activateAll           = DataLibrary.SystemSettings.DefaultActivateAll;
			creationDate          = DateTime.MinValue;
			dagcfgForSubnets      = false;
			dhcpIPRangeExclusive  = true;
			dhcpStartConfirmation = true;
			localDhcpServer       = false;
			localTftpServer       = false;
			modificationDate      = DateTime.MinValue;
			monitorDhcp           = false;
			monitorTftp           = false;
			// The existing MultiBand object is reset in place, so every clone sharing it is reset
			// too.
			multiband.Area        = Areas.NotConfigured;
			multiband.Country     = SelectiveCountries.NotConfigured;
			sipServer             = SipConfig.SipServer.Unknown;
			tftpFolder            = String.Empty;
			tftpServerType        = TftpServerTypes.Unknown;
			version               = DataLibrary.SystemSettings.DefaultVersion;
		}

		/// <summary>
		/// Read all system information from file (file must exist)
		/// </summary>
		/// <param name="fullPath">Full path to file</param>
		/// <returns>true, if file is OK, false, if system information hasn't been found</returns>
		public bool ReadFile(String fullPath) {
			Diag.TraceProgramFlow(Path.GetFileName(fullPath));

			// Pre-conditions
			if (!String.IsNullOrEmpty(fullPath)) {
				// The system.ini file is deprecated, however we still need to support it for reading settings
				if (fullPath.EndsWith("system.ini", StringComparison.InvariantCultureIgnoreCase)) {
					return (ReadFromSystemIniFile(fullPath));
				}

				return (ReadFromSettingsXmlFile(fullPath));
			}
			else {
				throw new ArgumentNullException("fullPath");
			}
		} // ReadFile()

		/// <summary>
		/// Save settings file
		/// </summary>
		/// <param name="systemName">System name</param>
		/// <param name="mb">Multiband properties</param>
		/// <returns>true, if file save is OK, false, otherwise</returns>
		public bool SaveFile(String fullPath, String systemName, MultiBand mb) {
			Boolean result = false;

			Diag.TraceProgramFlow();

			// mb supplies the region values that are encrypted and saved. The multiband field is
			// not used here.
			if (mb != null) {
				// Rename the "system.ini" file to "system.ini.orig"	
				if (oldSystemIniFound) {
					// The legacy file is renamed only once, on the first save after
					// ReadFromSystemIniFile found it. The flag is then cleared, so later saves
					// leave that directory alone.
					FileHandler.RenameCurrentFileToOld(Path.Combine(Path.GetDirectoryName(fullPath),"system.ini"));
					oldSystemIniFound = false;
				}

				// Rename the current settings file to its old name
				FileHandler.RenameCurrentFileToOld(fullPath);

				try {
					AppConfig cfg = new AppConfig();
					// Create new configuration file handler
					cfg.CfgFile      = fullPath;
					cfg.MandatoryFile = false;

					// Set manager name
					cfg.SetValue("Name=", systemName);

					// The creation date is stamped on the first save only. A date read from the
					// file is kept as it is.
					if (creationDate == DateTime.MinValue) {
						creationDate = DateTime.Now;
					}

					//Set system specific settings
					cfg.SetValue("ActivateAll", activateAll);
					// Area and Country are stored as the encrypted text of their enum names,
					// written as ASCII hex. ReadFromSettingsXmlFile reverses this with
					// FromAsciiHex and then DecryptPassword.
					cfg.SetValue("Area", IPDect.CommonLibrary.General.ToAsciiHex(EncryptionLibrary.EncryptionHandler.EncryptPassword(mb.Area.ToString())));
					// Dates are written as day/month/year in the invariant culture. This matches
					// the first pattern in expDate, so a saved date reads back unchanged.
					cfg.SetValue("CreationDate", creationDate.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
					cfg.SetValue("DapcfgForSubnets", dagcfgForSubnets);
					cfg.SetValue("DhcpIpRangeExclusive", dhcpIPRangeExclusive);
					cfg.SetValue("DhcpStartConfirmation", dhcpStartConfirmation);
					cfg.SetValue("LocalDhcpServer", localDhcpServer);
					cfg.SetValue("LocalTftpServer", localTftpServer);
					cfg.SetValue("ModificationDate", modificationDate.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
					cfg.SetValue("MonitorDhcp", monitorDhcp);
					cfg.SetValue("MonitorTftp", monitorTftp);
					cfg.SetValue("Sc", IPDect.CommonLibrary.General.ToAsciiHex(EncryptionLibrary.EncryptionHandler.EncryptPassword(mb.Country.ToString())));
					// With Unknown, no SipServer key is written. The reader then gets a
					// ConfigException and sets the value back to Unknown.
					if (sipServer != SipConfig.SipServer.Unknown) cfg.SetValue("SipServer", sipServer.ToString());
					cfg.SetValue("TftpFolder", tftpFolder);
					cfg.SetValue("TftpServer", tftpServerType.ToString());
					// The version written is that of the running program, not the version field
					// that was read in, so a save upgrades the file's version.
					cfg.SetValue("Version", RegKeys.GetVersion);

					result = true;
				}
				catch (Exception e) {
					Diag.Except(e);
				}
			}
			else {
				throw new ArgumentNullException("mb");
			}

			return (result);
		} // SaveFile()

		/// <summary>
		/// Reads settings file
		/// </summary>
		/// <param name="fullPath">Full path to file</param>
		/// <returns>true, if file is OK, false, if settings couldn't read</returns>
		private bool ReadFromSettingsXmlFile(String fullPath) {
			bool result      = false;
			String tmp       = String.Empty;
			// Several patterns are accepted so that both day-first and year-first dates, with
			// either "/" or "-", can be parsed. "%d" and "%M" allow one- or two-digit days and
			// months.
			String[] expDate = { "%d/%M/yyyy HH:mm:ss", "%d-%M-yyyy HH:mm:ss",
			                     "yyyy/%M/%d HH:mm:ss", "yyyy-%M-%d HH:mm:ss" };

			Diag.TraceProgramFlow();

			AppConfig cfg = new AppConfig();
			cfg.CfgFile   = fullPath;

			if (cfg.FileExists()) {
				try {
					tmp = cfg.GetValue("CreationDate");
					if (tmp.Length > 0) {
						try {
							// A date that cannot be parsed is only traced as a warning.
							// creationDate then keeps its earlier value, and the other settings
							// are still read.
							creationDate = DateTime.ParseExact(tmp, expDate, CultureInfo.InvariantCulture, DateTimeStyles.None);
						}
						catch (FormatException fe) {
							Diag.Trace(Diag.TraceLevels.Warning, fe);
						}
						tmp = String.Empty;
					}
					// These four keys have no fallback. If one is missing, the outer handler
					// catches the ConfigException, the method returns false, and any fields
					// already set stay changed.
					dhcpIPRangeExclusive  = (Boolean)cfg.GetValue("DhcpIpRangeExclusive", typeof(Boolean));
					dhcpStartConfirmation = (Boolean)cfg.GetValue("DhcpStartConfirmation", typeof(Boolean));
					localDhcpServer       = (Boolean)cfg.GetValue("LocalDhcpServer", typeof(Boolean));
					localTftpServer       = (Boolean)cfg.GetValue("LocalTftpServer", typeof(Boolean));
					tmp = cfg.GetValue("ModificationDate");
					if (tmp.Length > 0) {
						try {
							modificationDate = DateTime.ParseExact(tmp, expDate, CultureInfo.InvariantCulture, DateTimeStyles.None);
						}
						catch (FormatException mfe) {
							Diag.Trace(Diag.TraceLevels.Warning, mfe);
						}
						tmp = String.Empty;
					}

					// Added in version 4.3 so needs to work if nothing in the settings file
					try {
						monitorDhcp = (Boolean)cfg.GetValue("MonitorDhcp", typeof(Boolean));
						monitorTftp = (Boolean)cfg.GetValue("MonitorTftp", typeof(Boolean));
					}
					catch (ConfigException ce) {
						Diag.Trace(Diag.TraceLevels.Warning, ce.Message);
						// Default values
						monitorDhcp = false;
						monitorTftp = false;
					}

					// Added in version 4.4 so needs to work if nothing in the settings file
					try {
						tmp = cfg.GetValue("SipServer");
						sipServer = (SipConfig.SipServer)Enum.Parse(typeof(SipConfig.SipServer), tmp);
					}
					catch (ArgumentException ae) {
						// Added in version 4.4 so needs to work if using an older file
						if (tmp.Equals("Ipc500", StringComparison.InvariantCultureIgnoreCase)) {
							sipServer = SipConfig.SipServer.Ipc500Ipc100; // Set to new default value
						}
						else {
							Diag.Trace(Diag.TraceLevels.Warning, ae.Message);
							sipServer = SipConfig.SipServer.Unknown; // Nothing specified in the sever type
						}
					}
					catch (ConfigException ce) {
						Diag.Trace(Diag.TraceLevels.Warning, ce.Message);
						// Default value
						sipServer = SipConfig.SipServer.Unknown; // Nothing present in settings
					}

					tftpFolder = cfg.GetValue("TftpFolder");
					try {
						// Only ConfigException falls back to Unknown here. An unparsable server
						// name throws ArgumentException, which reaches the outer handler and makes
						// the read return false.
						tftpServerType = (TftpServerTypes)Enum.Parse(typeof(TftpServerTypes),cfg.GetValue("TftpServer"));
					}
					catch (ConfigException ce) {
						Diag.Trace(Diag.TraceLevels.Warning, ce.Message);
						// Default value
						tftpServerType = TftpServerTypes.Unknown;
					}

					try {
						activateAll = cfg.GetValue("ActivateAll");
					}
					catch (ConfigException ce) {
						Diag.Trace(Diag.TraceLevels.Warning, ce.Message);
						activateAll = DataLibrary.SystemSettings.DefaultActivateAll;
					}
					if (tftpServerType == TftpServerTypes.IPDectProprierity) {
						// Drops every "3," from the list when the server type is
						// IPDectProprierity. With the default "0,1,2,3,4,5" this gives
						// "0,1,2,4,5". A trailing "3" with no comma after it is left in place.
						activateAll = activateAll.Replace("3,", String.Empty);
					}

					try {
						version = cfg.GetValue("Version");
					}
					catch (ConfigException ce) {
						Diag.Trace(Diag.TraceLevels.Warning, ce.Message);
						version = DataLibrary.SystemSettings.DefaultVersion;
					}

					// Handle region specification information
					try {
						tmp = cfg.GetValue("Area");
						if (!String.IsNullOrEmpty(tmp)) {
							tmp = EncryptionLibrary.EncryptionHandler.DecryptPassword(IPDect.CommonLibrary.General.FromAsciiHex(tmp));
							if (Enum.IsDefined(typeof(Areas), tmp)) {
								multiband.Area = (Areas)Enum.Parse(typeof(Areas), tmp);
							}
							else {
								multiband.Area = Areas.Europe;
							}
							// "Sc" is decrypted only when "Area" is non-empty. An unknown area
							// name falls back to Europe, but an unparsable country throws
							// ArgumentException, which only the outer handler catches, so the
							// whole read returns false.
							multiband.Country = (SelectiveCountries)Enum.Parse(typeof(SelectiveCountries), EncryptionLibrary.EncryptionHandler.DecryptPassword(IPDect.CommonLibrary.General.FromAsciiHex(cfg.GetValue("Sc"))));
						}
						else {
							multiband.Area    = Areas.NotConfigured;
							multiband.Country = SelectiveCountries.NotConfigured;
						}
					}
					catch (ConfigException ce) {
						Diag.Trace(Diag.TraceLevels.Warning, ce.Message);
						multiband.Area    = Areas.NotConfigured;
						multiband.Country = SelectiveCountries.NotConfigured;
					}

					// Added in version 4.2.8 so needs to work if nothing in the settings file
					try {
						// The key is spelled "DapcfgForSubnets" both here and in SaveFile. Both
						// must change together, or values already saved will no longer be found.
						dagcfgForSubnets = (Boolean)cfg.GetValue("DapcfgForSubnets", typeof(Boolean));
					}
					catch (ConfigException ce) {
						Diag.Trace(Diag.TraceLevels.Warning, ce.Message);
						dagcfgForSubnets = false;
					}
					result = true;
				}
				catch (ConfigException ce) {
					Diag.Trace(Diag.TraceLevels.Warning, ce.Message);
				}
				catch (Exception e) {
					Diag.Except(e);
				}
			}

			return (result);
		}

		/// <summary>
		/// Read the settings from the deprecated system.ini file
		/// </summary>
		/// <param name="fullPath">Full path to the settings file</param>
		/// <returns>true, if file is OK, false, if settings couldn't read</returns>
		private bool ReadFromSystemIniFile(String fullPath) {
			String tmp        = String.Empty;
			InputFile inFile  = new InputFile();
			bool result       = false;

			Diag.TraceProgramFlow();

			inFile.FullPath = fullPath;
			if (inFile.FileExists) {
				oldSystemIniFound = true;
				try {
					// In the legacy file each key sits under the [SYSTEM] section, and missing
					// keys fall back to the defaults given here.
					tmp          = InputFile.ToStr(inFile.ReadIniSettings(SectionSystem, "CREATION-DATE"), tmp);
					creationDate = DateTime.MinValue;
					if (tmp.Length > 0) {
						creationDate = DateTime.Parse(tmp, CultureInfo.InvariantCulture);
						tmp          = String.Empty;
					}

					dhcpIPRangeExclusive  = InputFile.ToBln(inFile.ReadIniSettings(SectionSystem, "DHCP-EXCL"), true);
					dhcpStartConfirmation = InputFile.ToBln(inFile.ReadIniSettings(SectionSystem, "DHCP-CONF"), true);
					localDhcpServer       = InputFile.ToBln(inFile.ReadIniSettings(SectionSystem, "LOCAL-DHCP"), false);
					// When the TFTP key is missing, 255 is used and cast to the enum; the switch
					// below treats it as a local TFTP server unless it equals WindowsServer or
					// Unknown.
					tftpServerType        = (TftpServerTypes)InputFile.ToInt(inFile.ReadIniSettings(SectionSystem, "TFTP"), 255);

					// The legacy format has no separate flag for a local TFTP server, so it is
					// worked out from the server type.
					switch (tftpServerType) {
					case TftpServerTypes.WindowsServer:
					case TftpServerTypes.Unknown:
						localTftpServer = false;
						break;
					default:
						localTftpServer = true;
						break;
					}

					tmp              = InputFile.ToStr(inFile.ReadIniSettings(SectionSystem, "MOD-DATE"), String.Empty);
					modificationDate = DateTime.MinValue;
					if (tmp.Length > 0) {
						modificationDate = DateTime.Parse(tmp, CultureInfo.InvariantCulture);
						tmp              = String.Empty;
					}

					// tmp is empty here only if MOD-DATE was empty or parsed. When a date fails to
					// parse, the exception stops the read before this line.
					tftpFolder       = InputFile.ToStr(inFile.ReadIniSettings(SectionSystem, "TFTP-FOLDER"), tmp);
					// Fields that the legacy format does not hold are reset to their defaults.
					activateAll = DataLibrary.SystemSettings.DefaultActivateAll;
					monitorDhcp = false;
					monitorTftp = false;
					sipServer   = SipConfig.SipServer.Unknown;
					version     = DataLibrary.SystemSettings.DefaultVersion;

					result      = true;
				}
				catch (Exception e) {
					// There are so many exceptions we can get here then handle all the same way for now
					Diag.Except(e);
				}
			}
			return (result);
		}
	} // SystemSettings

	/// <summary>
	/// Exception thrown when input file not found or reading is incorrect.
	/// This exception is a generic wrapper for errors encountered when
	/// reading and interpreting a text file.
	/// </summary>
	[Serializable]
	public class DataFileException : SystemException {
		private String inputFile = String.Empty;
		private String inputLine = String.Empty;

		/// <summary>
		/// Null exception
		/// </summary>
		public DataFileException() {}
		/// <summary>
		/// Exception with text message.
		/// </summary>
		/// <param name="message">Error message</param>
		public DataFileException(string message) : base(message) {}
		/// <summary>
		/// Exception with inner exception
		/// </summary>
		/// <param name="message">Error message</param>
		/// <param name="innerException">Inner exception with more information on the source of the error</param>
		public DataFileException(string message, Exception innerException) : base(message, innerException) {}
		/// <summary>
		/// Construct a new instance with reference to the failing file and
		/// a copy of the line read.
		/// </summary>
		/// <param name="file">Input file</param>
		/// <param name="input">Input line</param>
		/// <param name="innerException">Inner exception with more information on the source of the error</param>
		public DataFileException(string file, string input, Exception innerException) : base("Input file error", innerException) {
			inputFile = file;
			inputLine = input;
		}

		/// <summary>
		/// Constructs a <code>DataFileException</code> object with
		/// serialized data.
		/// </summary>
		/// <param name="info">The <code>SerializationInfo</code> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <code>StreamingContext</code> that contains contextual information about the source or destination.</param>
		protected DataFileException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
		}

		/// <summary>
		/// Failing input file
		/// </summary>
		public String InputFile {
			get { return (inputFile); }
		}
		/// <summary>
		/// Failing input line
		/// </summary>
		public String InputLine {
			get { return (inputLine); }
		}

		/// <summary>
		/// Sets the <see cref="System.Runtime.Serialization.SerializationInfo"/> with information about the exception.
		/// </summary>
		/// <param name="info">The <code>SerializationInfo</code> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <code>StreamingContext</code> that contains contextual information about the source or destination.</param>
		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			if (info != null) {
				info.AddValue("inputFile", inputFile);
				info.AddValue("inputLine", inputLine);
				base.GetObjectData(info, context);
			}
		} // GetObjectData()
	} // DataFileException
} // IPDect.DataLibrary
