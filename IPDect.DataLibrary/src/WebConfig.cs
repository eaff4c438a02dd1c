/*
 * Holds the settings kept in a web.config file and moves them between memory and that file through
 * AppConfig. ReadFile fills the fields key by key and records the path it read in filePath. Where
 * keys are missing or below a minimum, it falls back to a Defaults object or to fixed values.
 * SaveFile first uses ReadFileVersion and CheckFileVersions to decide which file becomes the
 * web.config in the data folder, then writes every field back into it. CheckFileVersions compares
 * against filePath and versionId, so ReadFile must run before SaveFile for that comparison to
 * involve a real file.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using IPDect.CommonLibrary;

namespace IPDect.DataLibrary
{
	/// <summary>
	/// The int fields start at int.MinValue and the dates at DateTime.MinValue, marking values that
	/// no read, default or setter has filled yet; Initialize and ReadFile replace most of them.
	/// </summary>
	public class WebConfig : IComparable<WebConfig>, ICloneable
	{
		#region Nested Types
		#region Enumerations
		/// <summary>
		/// The numeric values are stored in the file: ReadFile casts the integer under
		/// alarmNotification to this type and SaveFile writes it back as an integer, so NoAction to
		/// SendEmailAndWriteEventLog are 0 to 3 and Unknown is -1, the value before anything is
		/// read.
		/// </summary>
		public enum AlarmAction
		{
			NoAction,
			SendEmail,
			WriteEventLog,
			SendEmailAndWriteEventLog,
			Unknown = -1
		}

		/// <summary>
		/// Result of CheckFileVersions, which SaveFile switches on to decide whether the
		/// data-folder web.config is kept, replaced from the FENVAVEL file or replaced from the
		/// file last read.
		/// </summary>
		public enum WebCfgAction
		{
			WebNoAction,
			WebFromDataDir,
			WebFromFenvavel,
			WebFromImport,
			/// <summary>
			/// WebNotFound means neither the FENVAVEL file nor the file at filePath exists. SaveFile
			/// then returns false without writing anything.
			/// </summary>
			WebNotFound
		}
		#endregion
		#endregion

		#region Constants
		/// <summary>
		/// Length of both day arrays, so every day index is valid only from 0 to 6.
		/// </summary>
		public const int MaxDays = 7;
		public const string EventLogName = "IP-DECT Status";
		private const string KeyAlarmEmail = "alarmEmail";
		private const string KeyAlarmEmailFrom = "alarmEmailFrom";
		private const string KeyAlarmEmailTo = "alarmEmailTo";
		private const string KeyAlarmEventLogName = "alarmEventLogName";
		private const string KeyAlarmNotification = "alarmNotification";
		private const string KeyAlarmReactionTime = "alarmReactionTime";
		private const string KeyAlarmSmtpServer = "alarmSmtpServer";
		private const string KeyAlarmThresholdOccupationGrade = "alarmTresholdOccupationGrade";
		private const string KeyAlarmThresholdOccupationTime = "alarmTresholdOccupationTime";
		private const string KeyArchiveEmail = "archiveEmail";
		private const string KeyArchiveEmailMaxSize = "archiveEmailMaxSize";
		private const string KeyArchiveEmailTo = "archiveEmailTo";
		private const string KeyArchiveEmailWeekDays = "archiveEmailWeekDays";
		private const string KeyArchiveStopData = "archiveStopData";
		private const string KeyExecutionTimeout = "executionTimeout";
		private const string KeyFwuServiceIp = "FWUServiceIPAddress";
		private const string KeyFwuServicePort = "FWUServicePortNumber";
		private const string KeyHttpRuntime = "httpRuntime";
		private const string KeyPcrDaysToKeep = "PcrDaysToKeep";
		private const string KeyPcrIntervalEPM = "PcrIntervalEPM";
		private const string KeyPcrIntervalUPM = "PcrIntervalUPM";
		private const string KeyPcrStartTime = "PcrStartTime";
		private const string KeyPcrStopTime = "PcrStopTime";
		private const string KeyPcrWeekDays = "PcrWeekDays";
		private const string KeyRunningInLabMode = "RunningInLabMode";
		private const string KeyTftpFolder = "tftpFolder";
		private const string KeyUseClientResolution = "UseClientResolution";
		/// <summary>
		/// ReadFile and ReadFileVersion try this spelling first and fall back to VersionID;
		/// SaveFile writes only this one.
		/// </summary>
		private const string KeyVersionId = "versionID";
		private const string KeyVersionId2 = "VersionID";
		/// <summary>
		/// SaveFile writes this under RunningInLabMode when labMode is true; ReadFile stores
		/// whatever string it finds there without comparing it to this value.
		/// </summary>
		private const string LabModeValue = "IpDectRuleZ";
		/// <summary>
		/// Yes/No flags are read case-insensitively, so any casing of Yes gives true and any other
		/// text gives false; they are written back as exactly these strings.
		/// </summary>
		private const string NoValue = "No";
		private const string YesValue = "Yes";
		#endregion

		#region Fields
		private int alarmChannelOcc = int.MinValue;
		private int alarmChannelOccTime = int.MinValue;
		private string alarmEmailFrom = string.Empty;
		private string alarmEmailSmtp = string.Empty;
		private string alarmEventLogName = string.Empty;
		private AlarmAction alarmNotification = AlarmAction.Unknown;
		private int alarmReactionTime = int.MinValue;
		private string alarmSendTo = string.Empty;
		/// <summary>
		/// Index i says whether day i is selected; ReadFile sets entries from comma-separated
		/// indexes and SaveFile writes them back in the same form.
		/// </summary>
		private bool[] archiveDays = new bool[MaxDays];
		private bool archiveEmail;
		/// <summary>
		/// DateTime.MinValue means no archive stop date, which SaveFile writes as an empty string.
		/// </summary>
		private DateTime archiveEndDate = DateTime.MinValue;
		private int archiveMaxSize = int.MinValue;
		private string archiveSendTo = string.Empty;
		private int executionTimeOut = int.MinValue;
		/// <summary>
		/// Path of the file most recently read or saved; CheckFileVersions tests this path, and
		/// SaveFile copies from it for an import.
		/// </summary>
		private string filePath = string.Empty;
		private string fwuIp = string.Empty;
		private int fwuPort = int.MinValue;
		private bool[] pcrDays = new bool[MaxDays];
		private int pcrDaysToKeep = int.MinValue;
		private int pcrEpmInterval = int.MinValue;
		private DateTime pcrStartDate = DateTime.MinValue;
		private DateTime pcrStopDate = DateTime.MinValue;
		private int pcrUpmInterval = int.MinValue;
		private string runningInLabMode = string.Empty;
		private string tftpFolder = string.Empty;
		private bool useClientResolution;
		/// <summary>
		/// Version of the file last read, or the FENVAVEL version after SaveFile copies that file;
		/// 0 when the file had no readable version key.
		/// </summary>
		private int versionId = int.MinValue;
		#endregion

		#region Construction and Destruction
		public WebConfig()
		{
		}

		#endregion

		#region Properties
		/// <summary>
		/// The properties below get and set their backing fields directly with no checks;
		/// int.MinValue or DateTime.MinValue from a getter means the value was never set.
		/// </summary>
		public int AlarmChannelOcc
		{
			[DebuggerStepThrough]
			get
			{
				return alarmChannelOcc;
			}
			[DebuggerStepThrough]
			set
			{
				alarmChannelOcc = value;
			}
		}

		public int AlarmChannelOccTime
		{
			[DebuggerStepThrough]
			get
			{
				return alarmChannelOccTime;
			}
			[DebuggerStepThrough]
			set
			{
				alarmChannelOccTime = value;
			}
		}

		public string AlarmEmailFrom
		{
			[DebuggerStepThrough]
			get
			{
				return alarmEmailFrom;
			}
			[DebuggerStepThrough]
			set
			{
				alarmEmailFrom = value;
			}
		}

		public string AlarmEventLogName
		{
			[DebuggerStepThrough]
			get
			{
				return alarmEventLogName;
			}
			[DebuggerStepThrough]
			set
			{
				alarmEventLogName = value;
			}
		}

		public AlarmAction AlarmNotification
		{
			[DebuggerStepThrough]
			get
			{
				return alarmNotification;
			}
			[DebuggerStepThrough]
			set
			{
				alarmNotification = value;
			}
		}

		public string AlarmEmailSmtp
		{
			[DebuggerStepThrough]
			get
			{
				return alarmEmailSmtp;
			}
			[DebuggerStepThrough]
			set
			{
				alarmEmailSmtp = value;
			}
		}

		public int AlarmReactionTime
		{
			[DebuggerStepThrough]
			get
			{
				return alarmReactionTime;
			}
			[DebuggerStepThrough]
			set
			{
				alarmReactionTime = value;
			}
		}

		public string AlarmSendTo
		{
			[DebuggerStepThrough]
			get
			{
				return alarmSendTo;
			}
			[DebuggerStepThrough]
			set
			{
				alarmSendTo = value;
			}
		}

		public bool ArchiveEmail
		{
			[DebuggerStepThrough]
			get
			{
				return archiveEmail;
			}
			[DebuggerStepThrough]
			set
			{
				archiveEmail = value;
			}
		}

		public DateTime ArchiveEndDate
		{
			[DebuggerStepThrough]
			get
			{
				return archiveEndDate;
			}
			[DebuggerStepThrough]
			set
			{
				archiveEndDate = value;
			}
		}

		public int ArchiveMaxSize
		{
			[DebuggerStepThrough]
			get
			{
				return archiveMaxSize;
			}
			[DebuggerStepThrough]
			set
			{
				archiveMaxSize = value;
			}
		}

		public string ArchiveSendTo
		{
			[DebuggerStepThrough]
			get
			{
				return archiveSendTo;
			}
			[DebuggerStepThrough]
			set
			{
				archiveSendTo = value;
			}
		}

		public int ExecutionTimeOut
		{
			[DebuggerStepThrough]
			get
			{
				return executionTimeOut;
			}
			[DebuggerStepThrough]
			set
			{
				executionTimeOut = value;
			}
		}

		public string FwuIPAddress
		{
			[DebuggerStepThrough]
			get
			{
				return fwuIp;
			}
			[DebuggerStepThrough]
			set
			{
				fwuIp = value;
			}
		}

		public int FwuPort
		{
			[DebuggerStepThrough]
			get
			{
				return fwuPort;
			}
			[DebuggerStepThrough]
			set
			{
				fwuPort = value;
			}
		}

		public int PcrDaysToKeep
		{
			[DebuggerStepThrough]
			get
			{
				return pcrDaysToKeep;
			}
			[DebuggerStepThrough]
			set
			{
				pcrDaysToKeep = value;
			}
		}

		public int PcrEpmInterval
		{
			[DebuggerStepThrough]
			get
			{
				return pcrEpmInterval;
			}
			[DebuggerStepThrough]
			set
			{
				pcrEpmInterval = value;
			}
		}

		public DateTime PcrStartDate
		{
			[DebuggerStepThrough]
			get
			{
				return pcrStartDate;
			}
			[DebuggerStepThrough]
			set
			{
				pcrStartDate = value;
			}
		}

		public DateTime PcrStopDate
		{
			[DebuggerStepThrough]
			get
			{
				return pcrStopDate;
			}
			[DebuggerStepThrough]
			set
			{
				pcrStopDate = value;
			}
		}

		public int PcrUpmInterval
		{
			[DebuggerStepThrough]
			get
			{
				return pcrUpmInterval;
			}
			[DebuggerStepThrough]
			set
			{
				pcrUpmInterval = value;
			}
		}

		public string RunningInLabMode
		{
			[DebuggerStepThrough]
			get
			{
				return runningInLabMode;
			}
			[DebuggerStepThrough]
			set
			{
				runningInLabMode = value;
			}
		}

		public string TftpFolder
		{
			[DebuggerStepThrough]
			get
			{
				return tftpFolder;
			}
			[DebuggerStepThrough]
			set
			{
				tftpFolder = value;
			}
		}

		public bool UseClientResolution
		{
			[DebuggerStepThrough]
			get
			{
				return useClientResolution;
			}
			[DebuggerStepThrough]
			set
			{
				useClientResolution = value;
			}
		}

		public int VersionId
		{
			[DebuggerStepThrough]
			get
			{
				return versionId;
			}
			[DebuggerStepThrough]
			set
			{
				versionId = value;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns the version stored under "versionID", or under "VersionID" when the first key is
		/// missing. It returns 0 when neither key exists, and -1 when the file itself does not
		/// exist. CheckFileVersions treats -1 as "no FENVAVEL file".
		/// </summary>
		public static int ReadFileVersion(string fullPath)
		{
			AppConfig webConfig = new AppConfig();
			int versionId = -1;
			Diag.TraceProgramFlow();
			webConfig.CfgFile = fullPath;
			if (webConfig.FileExists())
			{
				try
				{
					// The inner try handles the older key spelling; a ConfigException from that
					// second lookup reaches the outer handler, which sets 0.
					try
					{
						versionId = (int)webConfig.GetValue(KeyVersionId, typeof(int));
					}
					catch (ConfigException configEx)
					{
						Diag.Trace(Diag.TraceLevels.Warning, configEx.Message);
						versionId = (int)webConfig.GetValue(KeyVersionId2, typeof(int));
					}
				}
				catch (ConfigException configEx)
				{
					versionId = 0;
					Diag.Trace(Diag.TraceLevels.Warning, configEx.Message);
				}
			}
			else
			{
				// The missing file is reported through Diag.Except, and versionId keeps its
				// starting value of -1 on this path.
				Diag.Except(General.Format("No web.config file found in {0}!", Path.GetDirectoryName(fullPath)));
			}

			return versionId;
		}

		/// <summary>
		/// Chooses which copy of the file wins. It compares the FENVAVEL version with versionId, which
		/// is the version of the file last read from filePath. filePath counts as the DataDir copy
		/// only when it starts with dataFolder (case-insensitive). Any other location counts as an
		/// import. For example, FENVAVEL 3 against a DataDir file of 5 gives WebFromDataDir, and FENVAVEL 5
		/// against 5 gives WebNoAction.
		/// </summary>
		public WebCfgAction CheckFileVersions(int versionFenvavelFolder, string dataFolder)
		{
			WebCfgAction retVal = WebCfgAction.WebNoAction;

			Diag.TraceProgramFlow();

			// filePath is empty when ReadFile never ran or Initialize cleared it; File.Exists
			// returns false for an empty path, so this branch runs.
			if (File.Exists(filePath) == false)
			{
				if (versionFenvavelFolder != -1)
				{
					retVal = WebCfgAction.WebFromFenvavel;
					Diag.Trace(Diag.TraceLevels.Warning, General.Format("Version web.config FENVAVEL = {0}", versionFenvavelFolder));
					Diag.Trace(Diag.TraceLevels.Warning, "No web.config present in the DataDir; Use file from FENVAVEL folder");
				}
				else
				{
					retVal = WebCfgAction.WebNotFound;
				}
			}
			else
			{
				Diag.Trace(Diag.TraceLevels.Warning, General.Format("Version web.config FENVAVEL = {0} DataDir/Import = {1}", versionFenvavelFolder, versionId));
				// A missing FENVAVEL file (-1) never wins here, because any version read from an
				// existing file is 0 or more.
				if (versionFenvavelFolder > versionId)
				{
					retVal = WebCfgAction.WebFromFenvavel;
					Diag.Trace(Diag.TraceLevels.Warning, "Newer version of web.config found in FENVAVEL folder");
				}
				else
				{
					if (versionFenvavelFolder < versionId)
					{
						// The prefix test compares the text only, ignoring case, with no
						// normalization of either path.
						if (filePath.StartsWith(dataFolder, StringComparison.InvariantCultureIgnoreCase))
						{
							retVal = WebCfgAction.WebFromDataDir;
							Diag.Trace(Diag.TraceLevels.Warning, "Newer version of web.config found in DataDir folder");
						}
						else
						{
							retVal = WebCfgAction.WebFromImport;
							Diag.Trace(Diag.TraceLevels.Warning, "Newer version of web.config found in import folder");
						}
					}
					else
					{
						// Equal versions still count as an import when the file read came from
						// outside dataFolder, so SaveFile copies it in; for example, import 4
						// against FENVAVEL 4 gives WebFromImport.
						if (filePath.StartsWith(dataFolder, StringComparison.InvariantCultureIgnoreCase) == false)
						{
							retVal = WebCfgAction.WebFromImport;
							Diag.Trace(Diag.TraceLevels.Warning, "No web.config present in the DataDir; Use file from import folder");
						}
						else
						{
							retVal = WebCfgAction.WebNoAction;
							Diag.Trace(Diag.TraceLevels.Warning, "Using web.config from DataDir folder (version info is equal)");
						}
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Copies every field, filePath included, into a new instance; the day arrays are copied
		/// element by element into the new object's own arrays, so editing days on the clone leaves
		/// this instance unchanged.
		/// </summary>
		public object Clone()
		{
			WebConfig newConfig = new WebConfig();

			newConfig.alarmChannelOcc = alarmChannelOcc;
			newConfig.AlarmChannelOccTime = alarmChannelOccTime;
			newConfig.alarmEmailFrom = alarmEmailFrom;
			newConfig.alarmEventLogName = alarmEventLogName;
			newConfig.alarmNotification = alarmNotification;
			newConfig.alarmEmailSmtp = alarmEmailSmtp;
			newConfig.alarmReactionTime = alarmReactionTime;
			newConfig.alarmSendTo = alarmSendTo;
			newConfig.archiveEmail = archiveEmail;
			newConfig.archiveEndDate = archiveEndDate;
			newConfig.archiveMaxSize = archiveMaxSize;
			newConfig.archiveSendTo = archiveSendTo;
			newConfig.executionTimeOut = executionTimeOut;
			newConfig.filePath = filePath;
			newConfig.fwuIp = fwuIp;
			newConfig.fwuPort = fwuPort;
			newConfig.pcrDaysToKeep = pcrDaysToKeep;
			newConfig.pcrEpmInterval = pcrEpmInterval;
			newConfig.pcrStartDate = pcrStartDate;
			newConfig.pcrStopDate = pcrStopDate;
			newConfig.pcrUpmInterval = pcrUpmInterval;
			newConfig.runningInLabMode = runningInLabMode;
			newConfig.tftpFolder = tftpFolder;
			newConfig.useClientResolution = useClientResolution;
			newConfig.versionId = versionId;

			for (int i = 0; i < MaxDays; i++)
			{
				newConfig.archiveDays[i] = archiveDays[i];
				newConfig.pcrDays[i] = pcrDays[i];
			}

			return newConfig;
		}

		/// <summary>
		/// Returns 0 only when all settings and both day arrays match, and 1 for any difference, so
		/// it tests equality rather than ordering. filePath is not compared, so the same settings
		/// read from two paths compare equal. fwuIp and tftpFolder ignore case; the other strings
		/// are compared case-sensitively. A null other is passed to Diag.ExceptAndThrow.
		/// </summary>
		public int CompareTo(WebConfig other)
		{
			int retVal = -1;

			if (other != null)
			{
				if ((alarmChannelOcc == other.alarmChannelOcc)
					&& (alarmChannelOccTime == other.alarmChannelOccTime)
					&& (alarmEmailFrom.Equals(other.alarmEmailFrom, StringComparison.InvariantCulture))
					&& (alarmEventLogName.Equals(other.alarmEventLogName, StringComparison.InvariantCulture))
					&& (alarmNotification == other.alarmNotification)
					&& (alarmEmailSmtp.Equals(other.alarmEmailSmtp, StringComparison.InvariantCulture))
					&& (alarmReactionTime == other.alarmReactionTime)
					&& (alarmSendTo.Equals(other.alarmSendTo, StringComparison.InvariantCulture))
					&& (archiveEmail == other.archiveEmail)
					&& (archiveEndDate == other.archiveEndDate)
					&& (archiveMaxSize == other.archiveMaxSize)
					&& (archiveSendTo.Equals(other.archiveSendTo, StringComparison.InvariantCulture))
					&& (executionTimeOut == other.executionTimeOut)
					&& (fwuIp.Equals(other.fwuIp, StringComparison.InvariantCultureIgnoreCase))
					&& (fwuPort == other.fwuPort)
					&& (pcrDaysToKeep == other.pcrDaysToKeep)
					&& (pcrEpmInterval == other.pcrEpmInterval)
					&& (pcrStartDate == other.pcrStartDate)
					&& (pcrStopDate == other.pcrStopDate)
					&& (pcrUpmInterval == other.pcrUpmInterval)
					&& (runningInLabMode.Equals(other.runningInLabMode, StringComparison.InvariantCulture))
					&& (tftpFolder.Equals(other.tftpFolder, StringComparison.InvariantCultureIgnoreCase))
					&& (useClientResolution == other.useClientResolution)
					&& (versionId == other.versionId))
				{
					retVal = CompareDays(other);
				}
				else
				{
					retVal = 1;
				}
			}
			else
			{
				Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));
			}
			return retVal;
		}

		/// <summary>
		/// day must be 0 to MaxDays - 1; for example, 7 or -1 throws ArgumentOutOfRangeException.
		/// </summary>
		public bool GetArchiveDay(int day)
		{
			if ((day < 0) || (day >= MaxDays))
			{
				throw new ArgumentOutOfRangeException("day");
			}
			return archiveDays[day];
		}

		/// <summary>
		/// Same range rule as GetArchiveDay, applied to the PCR days.
		/// </summary>
		public bool GetPcrDay(int day)
		{
			if ((day < 0) || (day >= MaxDays))
			{
				throw new ArgumentOutOfRangeException("day");
			}
			return pcrDays[day];
		}

		/// <summary>
		/// Resets every field to a starting state. Values that have a meaningful default come from
		/// defData.Web, while addresses, folder, lab mode, notification and flags get fixed empty
		/// or off values. filePath is cleared and versionId goes back to int.MinValue, so the
		/// object no longer refers to any file read earlier.
		/// </summary>
		public void Initialize(Defaults defData)
		{
			if (defData != null)
			{
				for (int i = 0; i < MaxDays; i++)
				{
					// Chained assignment: for each day, the default PCR flag goes into both
					// arrays, so the archive days also start as the default PCR days.
					archiveDays[i] = pcrDays[i] = defData.Web.GetPcrDay(i);
				}
				alarmChannelOcc = defData.Web.AlarmChannelOcc;
				alarmChannelOccTime = defData.Web.AlarmChannelOccTime;
				alarmEmailFrom = defData.Web.AlarmEmailFrom;
				alarmEventLogName = string.Empty;
				alarmNotification = AlarmAction.NoAction;
				alarmEmailSmtp = string.Empty;
				alarmReactionTime = defData.Web.AlarmReactionTime;
				alarmSendTo = string.Empty;
				archiveEmail = false;
				archiveEndDate = DateTime.MinValue;
				archiveMaxSize = defData.Web.archiveMaxSize;
				archiveSendTo = string.Empty;
				executionTimeOut = defData.Web.ExecutionTimeOut;
				filePath = string.Empty;
				fwuIp = string.Empty;
				fwuPort = int.MinValue;
				pcrDaysToKeep = defData.Web.PcrDaysToKeep;
				pcrEpmInterval = defData.Web.PcrEpmInterval;
				pcrStartDate = defData.Web.PcrStartDate;
				pcrStopDate = defData.Web.PcrStopDate;
				pcrUpmInterval = defData.Web.PcrUpmInterval;
				runningInLabMode = string.Empty;
				tftpFolder = string.Empty;
				useClientResolution = false;
				versionId = int.MinValue;
			}
			else
			{
				throw new ArgumentNullException("defData");
			}
		}

		/// <summary>
		/// Reads the file into the fields through separate try blocks, one per group of keys, so a
		/// missing key affects only its own group. Within a group, the first missing key stops the
		/// rest of that group, and the fields not reached keep their previous values. Returns false
		/// when the file does not exist or its XML fails at the first read, true otherwise.
		/// filePath is set before the existence check, so it holds the path even when the read
		/// fails.
		/// </summary>
		public bool ReadFile(string fullPath, Defaults defData)
		{
			Diag.TraceProgramFlow(Path.GetFileName(fullPath));
			if (!string.IsNullOrEmpty(fullPath))
			{
				if (defData != null)
				{
					AppConfig webConfig = new AppConfig();
					string pcrStartStopTime = string.Empty;
					string[] pcrWeekDays;
					int i = int.MinValue;
					bool retVal = false;

					Diag.TraceProgramFlow();

					filePath = fullPath;
					if (File.Exists(filePath))
					{
						webConfig.CfgFile = filePath;
						try
						{
							// This first block both detects an unparsable file and reads the
							// version. An XmlException returns false before any other field
							// changes. A missing UseClientResolution key lands in the outer
							// handler before the version is read, so versionId becomes 0 as well.
							useClientResolution = webConfig.GetValue(KeyUseClientResolution).Equals(YesValue, StringComparison.InvariantCultureIgnoreCase);
							try
							{
								versionId = (int)webConfig.GetValue(KeyVersionId, typeof(int));
							}
							catch (ConfigException configEx)
							{
								Diag.Trace(Diag.TraceLevels.Warning, configEx.Message);
								versionId = (int)webConfig.GetValue(KeyVersionId2, typeof(int));
							}
						}
						catch (ConfigException configEx)
						{
							versionId = 0;
							useClientResolution = false;
							Diag.Trace(Diag.TraceLevels.Warning, configEx.Message);
						}
						catch (XmlException xmlEx)
						{
							Diag.Trace(Diag.TraceLevels.Warning, xmlEx);
							return false;
						}

						try
						{
							// Intervals below the default are raised to it; for example, a file
							// value of 5 against a default of 15 becomes 15, while 30 stays 30.
							pcrEpmInterval = (int)webConfig.GetValue(KeyPcrIntervalEPM, typeof(int));
							if (pcrEpmInterval < defData.Web.PcrEpmInterval)
							{
								pcrEpmInterval = defData.Web.PcrEpmInterval;
							}

							pcrUpmInterval = (int)webConfig.GetValue(KeyPcrIntervalUPM, typeof(int));
							if (pcrUpmInterval < defData.Web.PcrUpmInterval)
							{
								pcrUpmInterval = defData.Web.PcrUpmInterval;
							}

							pcrStartStopTime = webConfig.GetValue(KeyPcrWeekDays);

							// For example, "1,3,5" sets pcrDays 1, 3 and 5 and clears the rest; an
							// empty value splits into one empty entry, which is skipped, leaving
							// every day cleared.
							pcrWeekDays = pcrStartStopTime.Split(new char[] { ',' });
							if (pcrWeekDays.GetLength(0) > 0)
							{
								for (i = 0; i < MaxDays; i++)
								{
									pcrDays[i] = false;
								}

								for (i = pcrWeekDays.GetLowerBound(0); i <= pcrWeekDays.GetUpperBound(0); i++)
								{
									if (pcrWeekDays[i].Length > 0)
									{
										// An index outside 0 to 6 throws IndexOutOfRangeException
										// and a non-number throws FormatException; both go to the
										// general handler below rather than the ConfigException
										// one.
										pcrDays[int.Parse(pcrWeekDays[i], CultureInfo.InvariantCulture)] = true;
									}
								}
							}
							else
							{
								for (i = 0; i <= defData.Web.pcrDays.GetUpperBound(0); i++)
								{
									pcrDays[i] = defData.Web.GetPcrDay(i);
								}
							}

							pcrStartDate = (DateTime)webConfig.GetValue(KeyPcrStartTime, typeof(DateTime));
							pcrStopDate = (DateTime)webConfig.GetValue(KeyPcrStopTime, typeof(DateTime));

							// A start equal to the stop time is treated as no usable window, so
							// both fall back to the default times.
							if (pcrStartDate == PcrStopDate)
							{
								pcrStartDate = defData.Web.pcrStartDate;
								pcrStopDate = defData.Web.pcrStopDate;
							}

							pcrDaysToKeep = (int)webConfig.GetValue(KeyPcrDaysToKeep, typeof(int));

							alarmChannelOcc = (int)webConfig.GetValue(KeyAlarmThresholdOccupationGrade, typeof(int));
							alarmChannelOccTime = (int)webConfig.GetValue(KeyAlarmThresholdOccupationTime, typeof(int));
							alarmEmailFrom = webConfig.GetValue(KeyAlarmEmailFrom);
							alarmReactionTime = (int)webConfig.GetValue(KeyAlarmReactionTime, typeof(int));
							alarmSendTo = webConfig.GetValue(KeyAlarmEmailTo);
							alarmEmailSmtp = webConfig.GetValue(KeyAlarmSmtpServer);
						}
						catch (ConfigException configEx)
						{
							Diag.Trace(Diag.TraceLevels.Warning, configEx.Message);
						}
						catch (Exception generalEx)
						{
							// Any exception other than ConfigException discards everything read so
							// far, including useClientResolution and versionId from the first
							// block, by resetting the whole object to defaults.
							Diag.Except(generalEx);
							Initialize(defData);
						}

						try
						{
							// Archive days are parsed like the PCR days, but any readable value
							// replaces the whole array; a bad entry reaches the general handler,
							// which here only restores archiveMaxSize.
							pcrWeekDays = webConfig.GetValue(KeyArchiveEmailWeekDays).Split(new char[] { ',' });
							for (i = 0; i < MaxDays; i++)
							{
								archiveDays[i] = false;
							}
							for (i = pcrWeekDays.GetLowerBound(0); i <= pcrWeekDays.GetUpperBound(0); i++)
							{
								if (pcrWeekDays[i].Length > 0)
								{
									archiveDays[int.Parse(pcrWeekDays[i], CultureInfo.InvariantCulture)] = true;
								}
							}

							archiveEmail = webConfig.GetValue(KeyArchiveEmail).Equals(YesValue, StringComparison.InvariantCultureIgnoreCase);
							pcrStartStopTime = webConfig.GetValue(KeyArchiveStopData);
							// Only an eight-character value is parsed, as four digits of year, two
							// of month and two of day; any other length, such as the empty string
							// SaveFile writes for no date, leaves archiveEndDate as it was.
							if (pcrStartStopTime.Length == 8)
							{
								archiveEndDate = new DateTime(int.Parse(pcrStartStopTime.Substring(0, 4), CultureInfo.InvariantCulture),
															  int.Parse(pcrStartStopTime.Substring(4, 2), CultureInfo.InvariantCulture),
															  int.Parse(pcrStartStopTime.Substring(6, 2), CultureInfo.InvariantCulture));
							}
							archiveMaxSize = (int)webConfig.GetValue(KeyArchiveEmailMaxSize, typeof(int));
							archiveSendTo = webConfig.GetValue(KeyArchiveEmailTo);
						}
						catch (ConfigException configEx)
						{
							Diag.Trace(Diag.TraceLevels.Warning, configEx.Message);
							// Whichever key in this group is missing, archiveMaxSize falls back to
							// the default, even when it was already read successfully before the
							// failing key.
							archiveMaxSize = defData.Web.ArchiveMaxSize;
						}
						catch (Exception generalEx)
						{
							Diag.Except(generalEx);
							archiveMaxSize = defData.Web.ArchiveMaxSize;
						}

						try
						{
							fwuIp = webConfig.GetValue(KeyFwuServiceIp);
							fwuPort = (int)webConfig.GetValue(KeyFwuServicePort, typeof(int));
						}
						catch (ConfigException configEx)
						{
							// If either key is missing, both FWU values are replaced by the
							// defaults together.
							Diag.Trace(Diag.TraceLevels.Warning, configEx.Message);
							fwuIp = defData.Web.FwuIPAddress;
							fwuPort = defData.Web.FwuPort;
						}

						try
						{
							// A missing lab mode key is stored as an empty string.
							runningInLabMode = webConfig.GetValue(KeyRunningInLabMode);
						}
						catch (ConfigException)
						{
							runningInLabMode = string.Empty;
						}

						try
						{
							tftpFolder = webConfig.GetValue(KeyTftpFolder);
						}
						catch (ConfigException configEx)
						{
							Diag.Trace(Diag.TraceLevels.Warning, configEx.Message);
							tftpFolder = string.Empty;
						}

						try
						{
							// The stored integer is cast straight to AlarmAction, so the numeric
							// order of that enumeration decides the meaning of the value in the
							// file.
							alarmNotification = (AlarmAction)webConfig.GetValue(KeyAlarmNotification, typeof(int));
							alarmEventLogName = webConfig.GetValue(KeyAlarmEventLogName);
							if ((alarmNotification == AlarmAction.WriteEventLog)
								|| (alarmNotification == AlarmAction.SendEmailAndWriteEventLog))
							{
								// Create the event source if it does not exist.
								if ((alarmEventLogName.Length > 0) && (!EventLog.SourceExists(alarmEventLogName)))
								{
									// Event-log notification needs a source with the configured
									// name; it is created only when missing, with the same name
									// used for source and log, and creating an event source needs
									// administrative rights.
									EventLog.CreateEventSource(alarmEventLogName, alarmEventLogName);
								}
							}
						}
						catch (ConfigException configEx)
						{
							Diag.Trace(Diag.TraceLevels.Warning, configEx.Message);
							// This is the fallback for files without alarmNotification: the older
							// Yes/No "alarmEmail" key maps to SendEmail or NoAction. When that key
							// is also missing, the notification becomes NoAction.
							try
							{
								if (webConfig.GetValue(KeyAlarmEmail).Equals(YesValue, StringComparison.InvariantCultureIgnoreCase))
								{
									alarmNotification = AlarmAction.SendEmail;
								}
								else
								{
									alarmNotification = AlarmAction.NoAction;
								}
							}
							catch (ConfigException oldKeyEx)
							{
								Diag.Trace(Diag.TraceLevels.Warning, oldKeyEx.Message);
								alarmNotification = AlarmAction.NoAction;
							}
						}

						try
						{
							// The timeout is an attribute of httpRuntime in the system.web
							// section, so the section is switched before reading it, after all key
							// reads above.
							webConfig.Section = "system.web";
							executionTimeOut = (int)webConfig.GetAttribute(KeyHttpRuntime, KeyExecutionTimeout, typeof(int));
						}
						catch (ConfigException configEx)
						{
							Diag.Trace(Diag.TraceLevels.Warning, configEx.Message);
							executionTimeOut = defData.Web.ExecutionTimeOut;
						}

						// Address normalization runs on every read that reaches this point, after
						// both recipient fields have been set.
						CheckAndUpdateEmailAddresses();

						retVal = true;
					}
					return retVal;
				}
				else
				{
					throw new ArgumentNullException("defData");
				}
			}
			else
			{
				throw new ArgumentNullException("fullPath");
			}
		}

		/// <summary>
		/// Makes dataDir's web.config the file to keep, then writes every in-memory setting into
		/// it. webConfigFile is the FENVAVEL copy. Its version, together with filePath and
		/// versionId from the last ReadFile, decides through CheckFileVersions whether the target
		/// is kept, replaced from FENVAVEL or replaced from the file at filePath. Returns false
		/// when neither file exists, when the target is missing afterwards, or when a write throws.
		/// On success filePath points at the target.
		/// </summary>
		public bool SaveFile(string dataDir, string webConfigFile, bool labMode)
		{
			Diag.TraceProgramFlow();

			string targetFile = Path.Combine(dataDir, "web.config");
			bool retVal = false;
			int fenvavelFileVersion = ReadFileVersion(webConfigFile);

			switch (CheckFileVersions(fenvavelFileVersion, dataDir))
			{
				case WebCfgAction.WebFromFenvavel:
					// The FENVAVEL file replaces the target, and versionId takes the FENVAVEL version so the
					// versionID written below matches the copied file. The settings held in memory
					// are then written over the copied values.
					FileHandler.RenameCurrentFileToOld(targetFile);
					File.Copy(webConfigFile, targetFile, true);
					versionId = fenvavelFileVersion;
					break;
				case WebCfgAction.WebNoAction:
				case WebCfgAction.WebFromDataDir:
					FileHandler.CopyCurrentFileToOld(targetFile);
					break;
				case WebCfgAction.WebFromImport:
					FileHandler.RenameCurrentFileToOld(targetFile);
					// File.Copy is called here without the overwrite flag, so it throws
					// IOException if targetFile still exists at this point, and that exception is
					// not caught by this method.
					File.Copy(filePath, targetFile);
					break;
				case WebCfgAction.WebNotFound:
					return false;
				default:
					return true;
			}

			if (File.Exists(targetFile))
			{
				try
				{
					AppConfig webConfig = new AppConfig();
					StringBuilder dayList = new StringBuilder();

					webConfig.CfgFile = targetFile;

					// Fields are written whatever their value, including int.MinValue
					// placeholders, so the file reflects the object as it stands.
					webConfig.SetValue(KeyVersionId, versionId);
					webConfig.SetValue(KeyPcrIntervalUPM, pcrUpmInterval);
					webConfig.SetValue(KeyPcrIntervalEPM, pcrEpmInterval);

					// For example, pcrDays set at 1, 3 and 5 gives "1,3,5"; no selected days gives
					// an empty string, which ReadFile reads back as every day cleared.
					for (int i = 0; i < MaxDays; i++)
					{
						if (pcrDays[i])
						{
							if (dayList.Length > 0)
							{
								dayList.Append(",");
							}
							dayList.Append(i);
						}
					}

					webConfig.SetValue(KeyPcrWeekDays, dayList.ToString());
					// Only hour and minute are kept, so the date part of these DateTime values is
					// not written.
					webConfig.SetValue(KeyPcrStartTime, pcrStartDate.ToString("HH:mm", CultureInfo.InvariantCulture));
					webConfig.SetValue(KeyPcrStopTime, pcrStopDate.ToString("HH:mm", CultureInfo.InvariantCulture));
					webConfig.SetValue(KeyPcrDaysToKeep, pcrDaysToKeep);

					webConfig.SetValue(KeyAlarmEmailFrom, alarmEmailFrom);
					webConfig.SetValue(KeyAlarmEmailTo, alarmSendTo);
					webConfig.SetValue(KeyAlarmEventLogName, alarmEventLogName);
					webConfig.SetValue(KeyAlarmNotification, (int)alarmNotification);
					webConfig.SetValue(KeyAlarmReactionTime, alarmReactionTime);
					webConfig.SetValue(KeyAlarmSmtpServer, alarmEmailSmtp);
					webConfig.SetValue(KeyAlarmThresholdOccupationGrade, alarmChannelOcc);
					webConfig.SetValue(KeyAlarmThresholdOccupationTime, alarmChannelOccTime);

					webConfig.SetValue(KeyArchiveEmail, archiveEmail ? YesValue : NoValue);
					webConfig.SetValue(KeyArchiveEmailTo, archiveSendTo);

					dayList = new StringBuilder();
					for (int i = 0; i < MaxDays; i++)
					{
						if (archiveDays[i])
						{
							if (dayList.Length > 0)
							{
								dayList.Append(",");
							}
							dayList.Append(i);
						}
					}
					webConfig.SetValue(KeyArchiveEmailWeekDays, dayList.ToString());
					// DateTime.MinValue is written as an empty string, the no-date form that
					// ReadFile skips.
					if (archiveEndDate != DateTime.MinValue)
					{
						webConfig.SetValue(KeyArchiveStopData, archiveEndDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
					}
					else
					{
						webConfig.SetValue(KeyArchiveStopData, string.Empty);
					}
					webConfig.SetValue(KeyArchiveEmailMaxSize, archiveMaxSize);

					webConfig.SetValue(KeyUseClientResolution, useClientResolution ? YesValue : NoValue);

					webConfig.SetValue(KeyFwuServiceIp, fwuIp);
					webConfig.SetValue(KeyFwuServicePort, fwuPort);

					if (labMode)
					{
						webConfig.SetValue(KeyRunningInLabMode, LabModeValue);
					}
					else
					{
						// With labMode false, the key is removed only when the GetValue probe
						// finds it; a ConfigException from the probe means it is absent, and
						// nothing is done.
						try
						{
							webConfig.GetValue(KeyRunningInLabMode);
							Diag.Trace(Diag.TraceLevels.Warning, "Removing lab mode key");
							webConfig.RemoveElement(KeyRunningInLabMode);
						}
						catch (ConfigException) { }
					}

					webConfig.SetValue(KeyTftpFolder, tftpFolder);

					// Switched after every key in the default section has been written, because
					// the timeout attribute lives under system.web.
					webConfig.Section = "system.web";
					webConfig.SaveAttribute(KeyHttpRuntime, KeyExecutionTimeout, executionTimeOut.ToString(CultureInfo.InvariantCulture));

					// filePath now names the saved file, so a later CheckFileVersions with the
					// same dataDir treats it as the DataDir copy.
					filePath = targetFile;
					retVal = true;
				}
				catch (ConfigException configEx)
				{
					Diag.Trace(Diag.TraceLevels.Warning, configEx.Message);
				}
				catch (Exception generalEx)
				{
					Diag.Except(generalEx);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Uses the same 0 to MaxDays - 1 range as the getters; SaveFile writes the selected
		/// indexes under archiveEmailWeekDays.
		/// </summary>
		public void SetArchiveDay(int day, bool val)
		{
			if ((day < 0) || (day >= MaxDays))
			{
				throw (new ArgumentOutOfRangeException("day"));
			}
			archiveDays[day] = val;
		}

		/// <summary>
		/// Uses the same range rule; SaveFile writes the selected indexes under PcrWeekDays.
		/// </summary>
		public void SetPcrDay(int day, bool val)
		{
			if ((day < 0) || (day >= MaxDays))
			{
				throw (new ArgumentOutOfRangeException("day"));
			}
			pcrDays[day] = val;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Returns 1 when any day differs in either array and 0 otherwise; the loop checks all
		/// seven days without stopping at the first difference.
		/// </summary>
		private int CompareDays(WebConfig other)
		{
			int retVal = 0;
			for (int i = 0; i < MaxDays; i++)
			{
				if ((archiveDays[i] != other.archiveDays[i])
					|| (pcrDays[i] != other.pcrDays[i]))
				{
					retVal = 1;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Normalizes both recipient lists. Commas become semicolons only when no semicolon is
		/// present, so "a,b" becomes "a;b" while "a;b,c" stays as it is. Escaped angle brackets are
		/// turned back into &lt; and &gt; only when &amp;gt; appears, so a value holding only
		/// &amp;lt; is left unchanged.
		/// </summary>
		private void CheckAndUpdateEmailAddresses()
		{
			// Check to see whether more than one email address should be inserted, if one comma inserted
			if ((alarmSendTo.IndexOf(";", StringComparison.InvariantCultureIgnoreCase) == -1)
				&& (alarmSendTo.IndexOf(",", StringComparison.InvariantCultureIgnoreCase) != -1))
			{
				alarmSendTo = alarmSendTo.Replace(',', ';');
			}
			// Must use &lt; instead of < and &gt; instead of >
			if (alarmSendTo.IndexOf("&gt;", StringComparison.InvariantCultureIgnoreCase) != -1)
			{
				alarmSendTo = alarmSendTo.Replace("&gt;", ">").Replace("&lt;", "<");
			}

			// Check to see whether more than one email address should be inserted, if one comma inserted
			if ((archiveSendTo.IndexOf(";", StringComparison.InvariantCultureIgnoreCase) == -1)
				&& (archiveSendTo.IndexOf(",", StringComparison.InvariantCultureIgnoreCase) != -1))
			{
				archiveSendTo = archiveSendTo.Replace(',', ';');
			}
			// Must use &lt; instead of < and &gt; instead of >
			if (archiveSendTo.IndexOf("&gt;", StringComparison.InvariantCultureIgnoreCase) != -1)
			{
				archiveSendTo = archiveSendTo.Replace("&gt;", ">").Replace("&lt;", "<");
			}
		}
		#endregion
	}
}
