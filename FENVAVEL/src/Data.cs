/*
 * Holds one shared copy of the DECT configuration dataset, kept in an XML file in a data directory
 * whose path comes from the registry, and reads addresses and ports from the bracketed sections of
 * dapcfg.txt. Construction reads the registry values, loads the dataset (which also parses dapcfg
 * and saves), opens Protocol with the receive port and TTL that loading derived, and then starts
 * three FileSystemWatchers on the data directory. The watcher handlers refresh GPS lines,
 * ping-error entries and the cluster count under a lock on the instance, and set isChanged so that
 * a thread waiting on GetChangesEvent() learns of the change. Web pages call the Download methods
 * to stream a file or to redirect to a copy of one. Most failures are logged through Diag and kept
 * in statusText, which GetStatusText returns unless Protocol reports its own status.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Data;
using System.Web;
using Microsoft.Win32;
using System.Configuration;
using System.Collections;

namespace FENVAVEL
{
	/// <summary>
	/// Reached only through Instance(), because the constructor is private; the constructor throws
	/// when registry values, the data directory or the dapcfg settings are missing, so those setup
	/// errors surface on the first Instance() call.
	/// </summary>
	public class Data
	{
		/// <summary>
		/// File names relative to the data directory; where this class opens one, it combines the
		/// name with GetDataDir().
		/// </summary>
		public const string FileSettings      = "settings.xml";
		public const string FileCustomer      = "customer.xml";
		public const string FileVisAdmClusters = "visadm-clusters.txt";
		public const string FileVisAdm        = "visadm.txt";
		public const string FileDapcfg        = "dapcfg.txt";
		public const string FileDhcp          = "dhcpsrv.ini";
		/// <summary>
		/// A wildcard pattern, used both as a watcher filter and as a Directory.GetFiles search
		/// pattern, so several ping error files can be tracked at once.
		/// </summary>
		public const string FilePingError     = "ping_errors_*.txt";
		public const string FileBoAdm         = "bo_adm.txt";
		public const string FileRpnAdm        = "rpnadm.txt";
		public const string FileSystem        = "system.ini";
		public const string FileWeb           = "web.config";
		public const string FileDs            = "ds.txt";
		public const string FileGpsData       = "gps_data.txt";
		public const string FileDapIni        = "dapconf.exe.config";
		public const string FileSm            = "sm.xml";
		public const string FileTftp          = "3CTftpSvc.ini";
		public const string FileDcIni         = "dc_config.ini";
		public const string FileFenvavelData       = "FENVAVELData.xml";
		public const string FileFwucfg        = "FWUSettings.config";
		public const string FileFwuSrvcfg     = "FWU.Service.exe.config";

		/// <summary>
		/// DAP_HISTORY_FILENAME is the name of the copy offered for download; HISTORY_FILENAME is
		/// the live log in the data directory that gets copied and whose write time is checked.
		/// </summary>
		public const string DAP_HISTORY_FILENAME = "DAP-History.txt";
		private const string HISTORY_FILENAME = "radio-activity.log";

		public const string IP_REGULAR_EXPRESION = "^(?:(?:25[0-5]|2[0-4][0-9]|[0-1]?[0-9]{1,2})[.](?:25[0-5]|2[0-4][0-9]|[0-1]?[0-9]{1,2})[.](?:25[0-5]|2[0-4][0-9]|[0-1]?[0-9]{1,2})[.](?:25[0-5]|2[0-4][0-9]|[0-1]?[0-9]{1,2}))$";

		/// <summary>
		/// PBX type codes, stored as plain ints; the values skip 4.
		/// </summary>
		public const int PbxTypeMultiSite = 0;
		public const int PbxTypeUnknown = 1;
		public const int PbxTypeIs3000 = 2;
		public const int PbxType2000Ips = 3;
		public const int PbxTypeSv7000 = 5;
		public const int PbxTypeSip = 6;
		public const int PbxTypeH323 = 7;
		public const int PbxTypeIpc500 = 8;

		/// <summary>
		/// Value names read under the controller key in HKLM by the Read...FromRegistry methods.
		/// </summary>
		public const string RegValueSystemType = "System Type";
		public const string RegValueDataDir = "DataDir";
		public const string RegValueVersion = "Version";
		public const string RegValueIniFilesDir = "IniFilesDir";
		public const string RegValueSystemFolder = "SystemFolder";

		/// <summary>
		/// AppSettings keys; FWU counts as present only when both are set and non-empty.
		/// </summary>
		internal const string FwuIpaddress = "FWUServiceIPAddress";
		internal const string FwuPortNumber = "FWUServicePortNumber";
		/// <summary>
		/// Written into the Global row when GetGlobalData creates that row.
		/// </summary>
		private const int DataSetVersion = 2;
		private Diag diag;

		/// <summary>
		/// Static, so every caller works on the same dataset; Load clears it and rereads it from
		/// the XML file.
		/// </summary>
		private static DectDataSet dataSet = new DectDataSet();
		/// <summary>
		/// Computed in RefreshIPandPorts and handed to Protocol.Open by the constructor.
		/// </summary>
		private int receivePort;
		/// <summary>
		/// Starts at 1 and is replaced by the fourth token of the [DAP] line when that token is
		/// numeric.
		/// </summary>
		private int ipTimeToLive;
		private string dataDir;
		private string iniFilesDir;
		/// <summary>
		/// Message of the last failure or incomplete configuration; Load resets it to empty.
		/// </summary>
		private string statusText;
		private string version;
		private bool allowImportRPNs;
		private string installationType;
		/// <summary>
		/// First token of the [DAP-IMAGEFILE] line; Load fails when it stays empty.
		/// </summary>
		private string downloadFile;

		private const int NbrOfGps = 3;
		/// <summary>
		/// One slot per GPS line, "GPS0" to "GPS2"; the constructor fills it with empty strings so
		/// that the handler can assign by index.
		/// </summary>
		private List<string> gpsData = new List<string>(NbrOfGps);
		/// <summary>
		/// -1 means no frequency was parsed from a "GPS info" line.
		/// </summary>
		private int gpsFrequency;
		private string systemFolder;
        /// <summary>
        /// Auto-reset, so each Set releases one waiter; several Sets before a wait count as a
        /// single signal.
        /// </summary>
        private AutoResetEvent isChanged;
        /// <summary>
        /// "-" means no count is known, either before any file is read or after the file goes away.
        /// </summary>
        private string nbrOfClusters = "-";
        /// <summary>
        /// Each entry is "fileName|lastWriteTime|line1|line2...", built by PingErrorUpdata; entries
        /// are located by their file-name prefix.
        /// </summary>
        private List<string> pingErrorData = new List<string>();
        private bool licenseRequired;
        private bool fwuPresence;

		/// <summary>
		/// Used only by Save; Load, GetGlobalData and Instance lock typeof(Data), and the watcher
		/// handlers lock this.
		/// </summary>
		private object lockObject = new Object();

		/// <summary>
		/// Volatile so that the double-checked test in Instance() sees a fully published instance.
		/// </summary>
		private volatile static Data singleton = null;

		/// <summary>
		/// Kept in fields so that the watchers stay referenced and keep raising events for as long
		/// as the instance lives.
		/// </summary>
		private FileSystemWatcher gpsDataFile;
		private FileSystemWatcher pingErrorFile;
		private FileSystemWatcher visadmClustersFile;

		/// <summary>
		/// Order matters: the registry reads come first and each throws KeyNotFoundException when
		/// its value is missing; Load must succeed before Protocol is opened with receivePort and
		/// ipTimeToLive, and isChanged must exist before any handler can call SetChanged.
		/// </summary>
		private Data()
		{
			this.diag                   = Global.GetDiag();
			this.receivePort            = 0;
			this.ipTimeToLive           = 1;
			this.statusText             = String.Empty;
			this.dataDir                = ReadDataDirFromRegistry();
			this.iniFilesDir            = ReadIniFilesDirFromRegistry();
			this.version                = ReadVersionFromRegistry();
			this.licenseRequired 		= true;
			this.installationType       = ReadInstallationTypeFromRegistry();
			this.allowImportRPNs        = false;
            this.fwuPresence            = ReadFWUPresence();
            this.systemFolder			= ReadSystemFolderFromRegistry();
			// Checked before Load, because every file path below is built from dataDir.
			if (!System.IO.Directory.Exists(this.dataDir))
			{
				throw new DirectoryNotFoundException("DataDir not present");
			}
			// Load returns false when no firmware package name or no complete DDS address and port
			// is found in dapcfg.
			if (!this.Load())
			{
				throw new System.IO.FileNotFoundException("dapcfg.txt file not found");
			}
			// Uses the receive port and TTL that Load set through RefreshIPandPorts.
			Protocol.Instance().Open(this.receivePort, this.ipTimeToLive);

			// Created before the watchers and the first handler calls, which all end in
			// SetChanged.
			this.isChanged = new AutoResetEvent(false);

			for (int i = 0; i < NbrOfGps; i++)
			{
				this.gpsData.Add(String.Empty);
			}
			this.gpsFrequency = -1;
			// The filter is the exact file name; renames go to a separate handler that maps them
			// onto the common one.
			this.gpsDataFile = new FileSystemWatcher(this.GetDataDir());
			this.gpsDataFile.Filter = FileGpsData;
			this.gpsDataFile.Created += new FileSystemEventHandler(this.OnGpsDataFileCreatedChangedOrDeleted);
			this.gpsDataFile.Changed += new FileSystemEventHandler(this.OnGpsDataFileCreatedChangedOrDeleted);
			this.gpsDataFile.Deleted += new FileSystemEventHandler(this.OnGpsDataFileCreatedChangedOrDeleted);
			this.gpsDataFile.Renamed += new RenamedEventHandler(this.OnGpsDataFileRenamed);
			this.gpsDataFile.EnableRaisingEvents = true;
			// A watcher reports only later changes, so a file that already exists is read now
			// through a made-up Created event.
			if (File.Exists(Path.Combine(this.GetDataDir(), FileGpsData)))
			{
				FileSystemEventArgs fsea = new FileSystemEventArgs(WatcherChangeTypes.Created, this.GetDataDir(), FileGpsData);
				this.OnGpsDataFileCreatedChangedOrDeleted(this, fsea);
			}
            this.pingErrorFile = new FileSystemWatcher(this.GetDataDir());
            this.pingErrorFile.Filter = FilePingError;
            this.pingErrorFile.Created += new FileSystemEventHandler(this.OnPingErrorFileCreatedOrChangedOrDeleted);
            this.pingErrorFile.Changed += new FileSystemEventHandler(this.OnPingErrorFileCreatedOrChangedOrDeleted);
            this.pingErrorFile.Deleted += new FileSystemEventHandler(this.OnPingErrorFileCreatedOrChangedOrDeleted);
            this.pingErrorFile.Renamed += new RenamedEventHandler(this.OnPingErrorFileRenamed);
            this.pingErrorFile.EnableRaisingEvents = true;
            // Each ping error file already present becomes an entry, as though it had just been
            // created.
            string[] activePingErrorFiles = Directory.GetFiles(this.GetDataDir(), FilePingError);
            if (activePingErrorFiles.GetLength(0) > 0)
            {
                for (int fileIndex = 0; fileIndex < activePingErrorFiles.GetLength(0); fileIndex++)
                {
                    FileSystemEventArgs fsea = new FileSystemEventArgs(WatcherChangeTypes.Created, this.GetDataDir(), Path.GetFileName(activePingErrorFiles[fileIndex]));
                    this.OnPingErrorFileCreatedOrChangedOrDeleted(this, fsea);
                }
            }
			this.visadmClustersFile = new FileSystemWatcher(this.GetDataDir());
			this.visadmClustersFile.Filter = FileVisAdmClusters;
			this.visadmClustersFile.Created += new FileSystemEventHandler(this.OnVisadmClustersFileCreatedOrChangedOrDeleted);
			this.visadmClustersFile.Changed += new FileSystemEventHandler(this.OnVisadmClustersFileCreatedOrChangedOrDeleted);
			this.visadmClustersFile.Deleted += new FileSystemEventHandler(this.OnVisadmClustersFileCreatedOrChangedOrDeleted);
			this.visadmClustersFile.Renamed += new RenamedEventHandler(this.OnVisadmClustersFileRenamed);
			this.visadmClustersFile.EnableRaisingEvents = true;
            // The same array variable is reused for the clusters file; with an exact file name as
            // the pattern there is at most one match.
            activePingErrorFiles = Directory.GetFiles(this.GetDataDir(), FileVisAdmClusters);
			if (activePingErrorFiles.GetLength(0) > 0)
			{
				for (int fileIndex = 0; fileIndex < activePingErrorFiles.GetLength(0); fileIndex++)
				{
					FileSystemEventArgs fsea = new FileSystemEventArgs(WatcherChangeTypes.Created, this.GetDataDir(), Path.GetFileName(activePingErrorFiles[fileIndex]));
					this.OnVisadmClustersFileCreatedOrChangedOrDeleted(this, fsea);
				}
			}
		}

		/// <summary>
		/// Double-checked locking on typeof(Data); the constructor's Load takes the same lock again
		/// on the same thread, which Monitor allows.
		/// </summary>
		public static Data Instance()
		{
			if (singleton == null)
			{
				lock (typeof(Data))
				{
					if (singleton == null)
					{
						singleton = new Data();
					}
				}
			}
			return singleton;
		}

		public string CalculateMainMenuHeight()
		{
			// Base height 200 plus 20 for a ping error, 80 when a license is required and 20 in
			// lab mode; with all three true it returns "320px;".
			int height = 200 + (this.PingError ? 20 : 0) + (this.licenseRequired ? 80 : 0) + (RunningInLabMode() ? 20 : 0);
			return General.Format("{0}px;", height);
		}

		/// <summary>
		/// Sends a file from the data directory as an attachment; a name that resolves outside that
		/// directory, or a file that does not exist, only sets statusText.
		/// </summary>
		public void DownLoadRequestedFile(string filename, HttpResponse response)
		{
			try
			{
				diag.Trace(4, General.Format("File {0} requested for download", filename));
				// Null when the name climbs out of the data directory, for example "..\\x.txt".
				string filePath = this.GetDataDirFilePath(filename);
				if (filePath != null && File.Exists(filePath))
				{
					// response.End ends the request here with a ThreadAbortException, so no code
					// after it in this request runs; that end is no error of the download.
					response.ContentType = "binary/octet-stream";
					response.AddHeader("Content-Disposition", "attachment; filename=" + filename);
					response.WriteFile(filePath);
					response.End();
				}
                else
                    this.statusText = General.Format("The file {0} does not exists in {1}", filename, this.GetDataDir());
			}
			catch (Exception e) when (!(e is ThreadAbortException))
			{
				diag.Exception(e);
				this.statusText = e.Message;
			}
		}

		/// <summary>
		/// Hands on the export that an export page names in Session["FileToDownload"]: "Export" (the
		/// prepared subscriptions), "ExportSubsFile" or "ExportSubsFileAndRemove" (the subscriptions
		/// set by SetExportSubscriptions) is written to Export.xml in the data dir and downloaded as
		/// the frameset's get_file= action downloads a file.
		/// </summary>
		public void DownLoadExport(string export, SubscriptionManagement subscriptionManagement, HttpResponse response)
		{
			// A fixed name, so each export overwrites the previous Export.xml.
			string fileName = Path.Combine(this.GetDataDir(), "Export.xml");
			// Any other value, null included, takes the ExportSubsFile branch, and subscriptions
			// are removed only for "ExportSubsFileAndRemove".
			if (export == "Export")
				subscriptionManagement.Export(fileName);
			else
				subscriptionManagement.ExportSubsFile(fileName, export == "ExportSubsFileAndRemove");
			this.DownLoadRequestedFile(Path.GetFileName(fileName), response);
		}

		/// <summary>
		/// Copies the live activity log into a Temp folder, records the time it was viewed and
		/// redirects the browser to the copy; IsHistoryChanged compares later log writes against
		/// this time.
		/// </summary>
		public void DownloadHistoryFile(HttpResponse response, HttpRequest request)
		{
			try
			{
                // Keeps the requested page's physical directory with its trailing separator, so
                // "C:\\site\\page.aspx" gives "C:\\site\\", and adding "Temp" gives
                // "C:\\site\\Temp".
                int pos = request.PhysicalPath.LastIndexOf(Path.DirectorySeparatorChar) + 1;
                string currentDirectory = request.PhysicalPath.Substring(0, pos);
                string destinationDirectory = "Temp";
                string actualHistoryFile = Path.Combine(this.GetDataDir(), HISTORY_FILENAME);
                string DownloadHistoryFile = Path.Combine(currentDirectory + destinationDirectory, DAP_HISTORY_FILENAME);

                Directory.CreateDirectory(currentDirectory + destinationDirectory);

                diag.Event("Data.DownloadHistoryFile, Copy From:" + actualHistoryFile + ", To:" + DownloadHistoryFile);
                // Overwrites any earlier copy.
                File.Copy(actualHistoryFile, DownloadHistoryFile, true);

                // The same variable now holds the URL under the application path instead of the
                // physical path.
                DownloadHistoryFile = request.ApplicationPath + "/" + destinationDirectory + "/" + DAP_HISTORY_FILENAME;

                // Set before the redirect, so IsHistoryChanged stays false until the log is
                // written again; GetGlobalData may first create and save the Global row.
                GetGlobalData().HistoryViewed = DateTime.Now;
                // With false the response is not ended, so no ThreadAbortException reaches the
                // catch below.
                response.Redirect(DownloadHistoryFile, false);
			}
			catch (Exception ex)
			{
				diag.Exception(ex);
				this.statusText = ex.Message;
			}
		}

        /// <summary>
        /// Create a file from the collected data and send a redirect to the file.
        /// </summary>
        public void DownloadPingErrorFile(HttpResponse response, HttpRequest request)
        {
            try
            {
                string tempDirectoryPath = Path.Combine(request.PhysicalApplicationPath, "Temp");
                string pingErrorFilePath = Path.Combine(tempDirectoryPath, "PingError.txt");

                if (!Directory.Exists(tempDirectoryPath))
                    Directory.CreateDirectory(tempDirectoryPath);

                // The entries begin with their file names, so sorting orders the output by file
                // name.
                pingErrorData.Sort();
                using(StreamWriter pingError = new StreamWriter(pingErrorFilePath))
                {
                    for (int rowIndex = 0; rowIndex < pingErrorData.Count; rowIndex++)
                    {
                        string[] lines = pingErrorData[rowIndex].Split('|');
                        // Place an empty line betwen coloums
                        if (rowIndex > 0)
                            pingError.WriteLine(String.Empty);
                        for (int innerIndex = 0; innerIndex < lines.GetLength(0); innerIndex++)
                        {
                            switch (innerIndex)
                            {
                                case 0:
                                    // Do nothing
                                    break;
                                case 1:
                                    pingError.WriteLine(General.Format("Timestamp : {0}", lines[innerIndex]));
                                    break;
                                case 2:
                                    pingError.WriteLine(General.Format("Subnet    : {0}", lines[innerIndex]));
                                    break;
                                default:
                                    pingError.WriteLine(General.Format("Details   : {0}", lines[innerIndex]));
                                    break;
                            }
                        }
                    }
                }
                // The physical path is replaced by the matching URL under the application path.
                pingErrorFilePath = General.Format("{0}/Temp/PingError.txt", request.ApplicationPath);
                response.Redirect(pingErrorFilePath, false);
            }
            catch (Exception ex)
            {
                diag.Exception(ex);
                this.statusText = ex.Message;
            }
        }

		/// <summary>
		/// Create a file from the collected data and send a redirect to the file.
		/// </summary>
		public void DownloadVisadmClusterFile(HttpResponse response, HttpRequest request)
		{
			try
			{
				string tempDirectoryPath = Path.Combine(request.PhysicalApplicationPath, "Temp");
				string visadmClusterFilePath = Path.Combine(tempDirectoryPath, FileVisAdmClusters);

				if (!Directory.Exists(tempDirectoryPath))
					Directory.CreateDirectory(tempDirectoryPath);

				// File.Copy throws when the data directory has no clusters file, and that lands in
				// the catch as statusText.
				File.Copy(Path.Combine(this.GetDataDir(), Data.FileVisAdmClusters), visadmClusterFilePath, true);
				visadmClusterFilePath = General.Format("{0}/Temp/{1}", request.ApplicationPath, Data.FileVisAdmClusters);
				response.Redirect(visadmClusterFilePath, false);
			}
			catch (Exception ex)
			{
				diag.Exception(ex);
				this.statusText = ex.Message;
			}
		}

		public AutoResetEvent GetChangesEvent()
		{
			return this.isChanged;
		}

		/// <summary>
		/// Null when the configuration is incomplete; IPAddress.Parse is outside any try here, so
		/// an address token that is not a valid IP throws to the caller.
		/// </summary>
		public IPEndPoint GetDAPMulticastEndPoint()
		{
			int port = 0;
			string ipAddress = String.Empty;
			if (this.GetDAPMulticastIPAddressAndPort(out ipAddress, out port))
			{
				return new IPEndPoint(IPAddress.Parse(ipAddress), port);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// [DAPPRF] takes precedence: its first token is the address and its second the port, and a
		/// missing port falls back to the second token of [DS]; without [DAPPRF], the first two
		/// tokens of [DAP] are used.
		/// </summary>
		public bool GetDAPMulticastIPAddressAndPort(out string ipAddress, out int port)
		{
			ipAddress = String.Empty;
			port = 0;

			try
			{
				char [] split = new char[] {' ', '-', '\t'};
				string configurationFilePath = System.IO.Path.Combine(GetDataDir(), FileDapcfg);
				string text;
				if ((text = GetLine(configurationFilePath, "[DAPPRF]")) != null) 
				{
					diag.Trace(2, "Data.GetDAPMulticastIPAddressAndPort, [DAPPRF] section is present in DapCfg.txt");
					ipAddress = String.Empty;
					port = 0;
					int j;
					string [] values = text.Split(split);
					j = 0;
					foreach (string value in values)
					{
						if (value.Length == 0)
							continue;
						if (j == 0)
							ipAddress = value;
						if (j == 1)
						{
							try
                            {
								port = Convert.ToInt32(value, 10);
							}
							catch
							{
								diag.Trace(2, "Data.GetDAPMulticastIPAddressAndPort, The port info is not specified in [DAPPRF] section");
							}
						}
						j++;
					}
					// A port of 0 also covers a non-numeric port token, because the conversion
					// failure above only logs.
					if (port == 0)
					{
						diag.Trace(2, "Data.GetDAPMulticastIPAddressAndPort, Obtaining the port info from [DS] section");

						// Here [DS] supplies only its second token, taken as the port itself,
						// while RefreshIPandPorts adds 4 to the same number.
						if ((text = GetLine(configurationFilePath, "[DS]")) != null)
						{
							string [] values2 = text.Split(split);
							j = 0;
							foreach (string value in values2)
							{
								if (value.Length == 0)
									continue;
								if (j == 1)
								{
									try
                                    {
										port = Convert.ToInt32(value, 10);
									}
									catch
									{
										diag.Trace(2, "Data.GetDAPMulticastIPAddressAndPort, The port info is not specified neither in [DS] section");
									}
								}
								j++;
							}
						}
					}

				}
				else if ((text = GetLine(configurationFilePath, "[DAP]")) != null)
				{
					diag.Trace(2, "Data.GetDAPMulticastIPAddressAndPort, [DAPPRF] section is not present in DapCfg.txt, obtaining settings from [DAP] section");
					string [] values = text.Split(split);
					int j = 0;
					foreach (string value in values)
					{
						if (value.Length == 0)
							continue;
						if (j == 0)
							ipAddress = value;
						if (j == 1)
						{
							// Not wrapped in its own try, so a non-numeric port jumps to the outer
							// catch with the address already set and the port 0, which makes the
							// method return false.
							port = Convert.ToInt32(value, 10);
							break;
						}
						j++;
					}
				}
			}
			catch (Exception e)
			{
				diag.Exception(e);
				this.statusText = e.Message;
			}

			diag.Trace(2, "Data.GetDAPMulticastIPAddressAndPort, using IP address:" + ipAddress + " and port:" + port);

			// False when either part is missing; the reason is stored in statusText and logged.
			if (ipAddress.Length == 0 || port == 0)
			{
                this.statusText = "Data.GetDAPMulticastIPAddressAndPort, Incomplete IP/port information in configuration file";
				diag.Exception(this.statusText);
				return false;
			}
			return true;
		}

		public string GetDataDir()
		{
			return this.dataDir;
		}

		public DectDataSet GetDataSet()
		{
			return dataSet;
		}

		public DectDataSet.DectSystemDataTable GetDectSystems()
		{
			return dataSet.DectSystem;
		}

		public string GetDownloadFile()
		{
			return this.downloadFile;
		}

		/// <summary>
		/// Creates the single Global row with DataSetVersion and the current time the first time it
		/// is needed, and saves it at once.
		/// </summary>
		public DectDataSet.GlobalRow GetGlobalData()
		{
			DectDataSet.GlobalRow ret;
			lock (typeof(Data))
			{
				if (this.GetDataSet().Global.Rows.Count == 0)
				{
					this.GetDataSet().Global.AddGlobalRow(Data.DataSetVersion, DateTime.Now);
					this.Save();
				}
				ret = this.GetDataSet().Global[0];
			}
			return ret;
		}

		/// <summary>
		/// DateTime.MinValue when the log is missing or unreadable, which can never be later than
		/// HistoryViewed, so IsHistoryChanged is false in that case.
		/// </summary>
		public DateTime GetHistoryChangedTime()
		{
			DateTime time = DateTime.MinValue;
			try
			{
				string file = Path.Combine(this.GetDataDir(), HISTORY_FILENAME);
				if (File.Exists(file))
				{
					time = File.GetLastWriteTime(file);
				}
			}
			catch (Exception ex)
			{
				diag.Exception(ex);
				this.statusText = ex.Message;
			}
			return time;
		}


		public string GetIniFilesDir()
		{
			return this.iniFilesDir;
		}

		public string GetInstallationType()
		{
			return this.installationType;
		}

		/// <summary>
		/// Returns the first line after a header line starting with key, skipping lines that start
		/// with ";"; gives null when the key is absent, when the next line starts with "[", or at
		/// end of file, and gives "" for a blank line right after the header. OpenText throws when
		/// the file does not exist.
		/// </summary>
		public static string GetLine(string fileName, string key)
		{
			System.IO.TextReader file = System.IO.File.OpenText(fileName);
			string line;
			bool keyFound = false;
			while ((line = file.ReadLine()) != null)
			{
                if (line.StartsWith(";"))
                    continue;
				if (line.StartsWith(key))
				{
					keyFound = true;
					continue;
				}
				if (keyFound && line.StartsWith("["))
					break;
				if (keyFound)
				{
					file.Close();
					return line;
				}
			}
			file.Close();
			return null;
		}

        /// <summary>
        /// Looks in the parent of the data directory for a nightly archive written around midnight;
        /// the first match in pattern order wins, so today at 23h beats today at 00h, which beats
        /// yesterday at 23h.
        /// </summary>
        public string GetNightlyArchiveFileName(DateTime currentDate)
        {
            string systemName = this.GetSystemName();
            string parentDirectory = System.IO.Directory.GetParent(this.GetDataDir()).ToString();
            string fileString = currentDate.ToString("yy_MM_dd");
            string searchString;

            // Handle the case when user logins just after midnight. In this case the latest nightly file is from the
            // previous day at 23:xx.
            DateTime yesterday = currentDate.Subtract(new TimeSpan(1, 0, 0, 0));
            string yesterdayString = yesterday.ToString("yy_MM_dd");

            ArrayList searchPatterns = new ArrayList();
            ArrayList nightlyArchivesFilenames = new ArrayList();
            // With system name "S1" the first pattern is "Archive_S1_<yy_MM_dd>_23*.zip"; the
            // patterns without a system name are added only for a single-system installation.
            searchPatterns.Add(General.Format("Archive_{0}_{1}_23*.zip", systemName, fileString));
            searchPatterns.Add(General.Format("Archive_{0}_{1}_00*.zip", systemName, fileString));
            searchPatterns.Add(General.Format("Archive_{0}_{1}_23*.zip", systemName, yesterdayString));
            if (!this.MultipleSystems())
            {
                searchPatterns.Add(General.Format("Archive_{0}_23*.zip", fileString));
                searchPatterns.Add(General.Format("Archive_{0}_00*.zip", fileString));
                searchPatterns.Add(General.Format("Archive_{0}_23*.zip", yesterdayString));
            }

            foreach (string pattern in searchPatterns)
            {
                string[] filenames = Directory.GetFiles(parentDirectory, pattern);
                foreach (string filename in filenames)
                {
                    nightlyArchivesFilenames.Add(filename);
                }
            }

            // Within one pattern, the order of matches is whatever Directory.GetFiles returns.
            if (nightlyArchivesFilenames.Count > 0)
            {
                return nightlyArchivesFilenames[0].ToString();
            }
            else
            {
                return null;
            }
        }

		public DectDataSet.RadioDataTable GetRadios()
		{
			return dataSet.Radio;
		}

		/// <summary>
		/// A non-empty Protocol status always takes priority over this class's own statusText.
		/// </summary>
		public string GetStatusText()
		{
			string protocolStatusText = Protocol.Instance().GetStatusText();
			if (protocolStatusText.Length != 0)
				return protocolStatusText;
			return this.statusText;
		}

		public DectDataSet.SubscriptionDataTable GetSubscriptions()
		{
			return dataSet.Subscription;
		}

		public string GetSystemFolder()
		{
			return this.systemFolder;
		}

		/// <summary>
		/// The name of the system that the FENVAVEL is running on. 
		/// </summary>
		public string GetSystemName()
		{
            // The last part of the data directory path: "D:\\Data\\SiteA" gives "SiteA", while a
            // path ending in a separator gives an empty string.
            return System.IO.Path.GetFileName(this.dataDir);
		}

		public string GetVersion()
		{
			return this.version;
		}

		public bool IsFWUPresent()
		{
			return this.fwuPresence;
		}

		public bool IsHistoryChanged()
		{
            return (this.GetHistoryChangedTime() > this.GetGlobalData().HistoryViewed);
		}

		/// <summary>
		/// Runs under the typeof(Data) lock: it rereads the XML, adds the defaults that are
		/// missing, fills the licensed fields from the unlicensed ones, clears HandsetTypes, and
		/// then requires a firmware package name and a complete DDS address and port, returning
		/// false without either.
		/// </summary>
		public bool Load()
		{
			lock (typeof(Data))
			{
				string file = Path.Combine(this.GetDataDir(), Data.FileFenvavelData);
				
				statusText = String.Empty;
				// When the XML file is missing the dataset is not cleared, so it keeps whatever
				// rows it already held.
				if (System.IO.File.Exists(file))
				{
					try
					{
						// Clearing before ReadXml keeps a reload from merging the new rows into
						// the old ones.
						dataSet.Clear();
						diag.Event(General.Format("Loading {0}", file));
						dataSet.ReadXml(file);

					}
					catch (ConstraintException e)
					{
						// Rows that broke a constraint are deleted by ClearDataRowError and the
						// result is saved, so a reload does not meet them again; a
						// ConstraintException without row errors is dropped silently.
						if (dataSet.HasErrors)
	                    {
							diag.Exception(e);
	                        foreach (DataTable table in dataSet.Tables)
	                        {
	                            if (table.HasErrors)
	                            {
	                                for (int rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
	                                {
	                                    this.ClearDataRowError(table.Rows[rowIndex]);
	                                }
	                            }
	                        }
	                        this.Save();
						}
					}
				}

				// make sure the one and only DectSystems-row is present
				if (dataSet.DectSystem.Count == 0)
				{
					dataSet.DectSystem.AddDectSystemRow(0, 0, String.Empty, 1, String.Empty, (int) 0, (int) 0, (int) 0,
						(UInt32) 0, (short) 0, (int) 0, (int) 1, String.Empty, (int) 0, (short) 0, (int) 0, 0, (bool) false);
				}

				if (dataSet.NofChannels.Count == 0)
				{
					// IDs 1 to 6 get twice their ID as the channel count, so ID 1 has 2 channels
					// and ID 6 has 12.
					for (int i = 1; i <= 6; i++)
					{
						DectDataSet.NofChannelsRow newRow = dataSet.NofChannels.NewNofChannelsRow();
						newRow.NofChannelsID = i;
						newRow.NumberOfChannels = 2 * i;
						dataSet.NofChannels.AddNofChannelsRow(newRow);
					}
				}

	            foreach (DectDataSet.DectSystemRow row in dataSet.DectSystem.Rows)
	            {
	                // Older files may lack the licensed columns; these are copied from PBXType and
	                // PARI, and a null licence string becomes empty.
	                if (row.IsLicensedPBXTypeNull() && !row.IsPBXTypeNull())
	                {
	                    row.LicensedPBXType = row.PBXType;
	                }
	                if (row.IsLicensedPARINull() && !row.IsPARINull())
	                {
	                    row.LicensedPARI = row.PARI;
	                }
	                if (row.IsLicenceStringNull())
	                {
	                    row.LicenceString = string.Empty;
	                }
	            }
				dataSet.HandsetTypes.Rows.Clear();
				// Returning here leaves the lock; the constructor turns this false into a
				// FileNotFoundException.
				if (!ReadDapFirmwarePackageName())
					return false;
				if (!this.RefreshIPandPorts())
					return false;
			}
			return true;
		}


		public bool MultipleSystems()
		{
			// Matches "Multiple System" ignoring case; any other registry value counts as a single
			// system.
			return this.installationType.Equals("Multiple System", StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Takes the first non-empty token of the [DAP-IMAGEFILE] line; because '-' is a separator,
		/// "pkg-1.bin" yields only "pkg".
		/// </summary>
		public bool ReadDapFirmwarePackageName()
		{
			char [] split = new char[] {' ', '-', '\t'};
			this.downloadFile = String.Empty;
			string text;
			if ((text = GetLine(System.IO.Path.Combine(this.GetDataDir(), Data.FileDapcfg), "[DAP-IMAGEFILE]")) != null) 
			{
				string [] values = text.Split(split);
				foreach (string value in values)
				{
					if (value.Length == 0)
						continue;
					this.downloadFile = value;
					break;
				}
			}
			return this.downloadFile.Length > 0;
		}

		/// <summary>
		/// The [DS] line gives the DDS address and a base port: PortOfDDS is base+4 and receivePort
		/// base+5, so base 4000 gives 4004 and 4005. [FENVAVEL] can replace the receive port, and
		/// the fourth token of [DAP] sets the TTL.
		/// </summary>
		public bool RefreshIPandPorts()
		{
			// ';' is a separator too, so a trailing comment after a value becomes separate tokens.
			char [] split = new char[] {' ', '-', '\t', ';'};
			string text;
			string configurationFilePath = System.IO.Path.Combine(this.GetDataDir(), Data.FileDapcfg);

            // Row 1 is used without a null check, so the DectSystem table must contain ID 1; row 2
            // only mirrors the values when it exists.
            DectDataSet.DectSystemRow dsAddress = dataSet.DectSystem.FindByDectSystemID(1);
			DectDataSet.DectSystemRow dsPortInfo = dataSet.DectSystem.FindByDectSystemID(2);
			
			if ((text = GetLine(configurationFilePath, "[DS]")) != null) 
			{
				string [] values = text.Split(split);
				int j = 0;
				foreach (string value in values)
				{
					if (value.Length == 0)
						continue;
					if (j == 0) 
					{
						dsAddress.IPAddress = value;
						if (dsPortInfo != null)
							dsPortInfo.IPAddress = dsAddress.IPAddress;
					}
					if (j == 1) 
					{
						// Convert.ToInt32 throws FormatException on a non-numeric port, and
						// nothing here catches it, so it propagates out of Load and the
						// constructor.
						dsAddress.PortOfDDS = Convert.ToInt32(value, 10) + 4;
						if (dsPortInfo != null)
							dsPortInfo.PortOfDDS = dsAddress.PortOfDDS;
						// receivePortOfFENVAVEL = portOfDDS + 1
                        receivePort = Convert.ToInt32(value, 10) + 5;
						break;
					}
					j++;
				}
			}

			// A [FENVAVEL] line read after [DS] overrides the receive port derived from the [DS] base,
			// so the order of these two blocks decides which value wins.
			if ((text = GetLine(configurationFilePath, "[FENVAVEL]")) != null) 
			{
				string [] values = text.Split(split);
				int j = 0;
				foreach (string value in values)
				{
					if (value.Length == 0)
						continue;
					if (j == 1) 
					{
						receivePort = Convert.ToInt32(value, 10);
						break;
					}
					j++;
				}
			}

			if ((text = GetLine(configurationFilePath, "[DAP]")) != null) 
			{
				string [] values = text.Split(split);
				int j = 0;
				foreach (string value in values)
				{
					if (value.Length == 0)
						continue;
					// The fourth non-empty token; when it is not a number the TTL keeps its
					// previous value, 1 at startup.
					if (j == 3) 
					{
						try
						{
							ipTimeToLive = Convert.ToInt32(value, 10);
						}
						catch (FormatException ex)
						{
							diag.Exception(ex.Message);
						}
						break;
					}
					j++;
				}
			}
            this.diag.Event(General.Format("Data.RefreshIPandPorts, IP of DDS: {0}, Port of DDS: {1}, Receive port: {2}", dsAddress.IPAddress, dsAddress.PortOfDDS, receivePort));

			// A zero port, an empty address or a zero receive port fails; only a complete set is
			// saved.
			if (dsAddress.PortOfDDS == 0 || dsAddress.IPAddress.Length == 0 || receivePort == 0)
			{
                this.statusText = "Data.RefreshIPandPorts, Incomplete IP information in configuration file";
				this.diag.Exception(this.statusText);
				return false;
			}
            else
            {
                this.Save();
            }
            return true;
		}

		public bool LicenseRequired
		{
			get 
			{ 
				return licenseRequired;
			}
			set
			{
				licenseRequired = value;
			}
		}

		public bool AllowImportRPNs
		{
			get 
			{ 
				return allowImportRPNs;
			}
			set
			{
				allowImportRPNs = value;
			}
		}

		/// <summary>
		/// Returns the live list, whose slots the GPS handler overwrites in place under lock(this).
		/// </summary>
		public List<string> GetGpsData
		{
			get 
			{ 
				return gpsData;
			}
		}

        public int GpsFrequency
        {
			get 
			{ 
				return gpsFrequency;
			}
        }

        public string NbrOfClusters
        {
            get
            {
                return nbrOfClusters;
            }
        }

        /// <summary>
        /// True while at least one ping error file has an entry.
        /// </summary>
        public bool PingError
        {
            get
            {
                return (pingErrorData.Count > 0);
            }
        }

        public static bool RunningInLabMode()
        {
            // Lab mode needs this appSetting to equal a fixed value exactly, case included; a
            // missing or empty setting means false.
            string labModeKey = ConfigurationManager.AppSettings["RunningInLabMode"];
            bool isStartInLabMode = false;
            if (!string.IsNullOrEmpty(labModeKey))
            {
                isStartInLabMode = labModeKey.Equals("IpDectRuleZ", StringComparison.InvariantCulture);
            }
            return isStartInLabMode;
        }

		/// <summary>
		/// Writes the dataset under lockObject after copying the previous file aside; returns false
		/// and sets statusText on any exception.
		/// </summary>
		public bool Save()
		{
            try
            {
                lock (this.lockObject)
                {
                    string file = Path.Combine(this.GetDataDir(), Data.FileFenvavelData);
                    diag.Trace(3, "Data.Save(): Locked... ThreadID:" + Thread.CurrentThread.ManagedThreadId);
                    if (File.Exists(file))
                    {
                        // ChangeExtension swaps ".xml", so the copy is FENVAVELData.backup,
                        // overwritten on each save.
                        File.Copy(file, Path.ChangeExtension(file, ".backup"), true);
                    }
                    dataSet.WriteXml(file);
                }
                diag.Trace(3, "Data.Save(): End Locked... ThreadID:" + Thread.CurrentThread.ManagedThreadId);
            }
            catch (Exception e)
            {
                diag.Exception(e);
                statusText = e.Message;
                return false;
            }
            return true;
		}

        /// <summary>
        /// Wakes one thread waiting on GetChangesEvent(); the event then resets itself.
        /// </summary>
        public void SetChanged()
        {
            isChanged.Set();
        }

		/// <summary>
		/// Deletes a row that has errors and logs the names of its failing columns; a row without
		/// errors is left untouched.
		/// </summary>
		private void ClearDataRowError(DataRow myRow)
		{
			if (myRow.HasErrors)
			{
				DataColumn[] columns = myRow.GetColumnsInError();
				System.Text.StringBuilder errorText = new System.Text.StringBuilder("Error in column: ");
				for (int columnIndex = 0; columnIndex < columns.Length; columnIndex++)
				{
					errorText.AppendFormat(" {0}", columns[columnIndex].ColumnName);
				}
				myRow.Delete();
				diag.Event(errorText.ToString());
			}
		}

		/// <summary>
		/// Resolves the name against the data directory and returns null when the result lies
		/// outside it; the added trailing separator keeps "D:\\Data\\SiteAB\\x" from passing the
		/// prefix test for "D:\\Data\\SiteA".
		/// </summary>
		private string GetDataDirFilePath(string filename)
		{
			string baseDir = Path.GetFullPath(this.GetDataDir());
			if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseDir += Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(Path.Combine(baseDir, filename));
			return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
		}

		/// <summary>
		/// Acts only when DectSystem row 1 has DualBand set; otherwise the event is ignored and
		/// nothing is signalled. Each pass clears the slots first, so a deleted file leaves them
		/// empty and the frequency at -1.
		/// </summary>
		private void OnGpsDataFileCreatedChangedOrDeleted(object source, FileSystemEventArgs e)
		{
            int retries = 4;
			diag.Trace(3, General.Format("OnGpsDataFileCreatedChangedOrDeleted: {0}", e.Name));
			lock (this)
			{
                if (dataSet.DectSystem.FindByDectSystemID(1).IsDualBandNull() == false && dataSet.DectSystem.FindByDectSystemID(1).DualBand == true)
                {
                    // An IOException, such as a file still held by its writer, is retried after
                    // 100 ms; after four failures the loop ends with the slots cleared and no
                    // change signalled.
                    while (retries > 0)
                    {
                        try
                        {
                            this.gpsFrequency = -1;
                            for (int i = 0; i < NbrOfGps; i++)
                            {
                                this.gpsData[i] = String.Empty;
                            }
                            if (File.Exists(e.FullPath))
                            {
                                using (StreamReader sr = new StreamReader(e.FullPath))
                                {
                                    String line;
                                    while ((line = sr.ReadLine()) != null)
                                    {
                                        if (line.Length > 0)
                                        {
                                            // the GPS signal lines starts with either "GPS0", "GPS1" or "GPS2"
                                            // There are other lines also containing the sub string GPS, so we have to be more specific
                                            if (line.StartsWith("GPS", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                // The fourth character selects the slot: "GPS1 ..."
                                                // goes to slot 1, and any other character is logged.
                                                string gpsIndex = line.Substring(3, 1);
                                                switch (gpsIndex)
                                                {
                                                    case "0":
                                                        this.gpsData[0] = line;
                                                        break;
                                                    case "1":
                                                        this.gpsData[1] = line;
                                                        break;
                                                    case "2":
                                                        this.gpsData[2] = line;
                                                        break;
                                                    default:
                                                        diag.Exception(General.Format("OnGpsDataFileChanged: GPS index ({0}) out of range", line.Substring(3, 1)));
                                                        break;
                                                }
                                            }
                                            else if (line.IndexOf("GPS info", StringComparison.InvariantCultureIgnoreCase) != -1)
                                            {
                                                // The frequency is the first space-separated word of
                                                // the "GPS info" line; a non-numeric word leaves it at -1.
                                                int frequency;
                                                // Lines starting with "GPS" are caught by the branch
                                                // above, so only a line with "GPS info" later in the
                                                // text gets here; "123 GPS info" gives 123.
                                                if (Int32.TryParse(line.Split(' ')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out frequency))
                                                {
                                                    this.gpsFrequency = frequency;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            diag.Trace(0, "GPS data changed");
                            this.SetChanged();
                            break;
                        }
                        catch (IOException)
                        {
                            if (retries > 0)
                            {
                                retries--;
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                    }
                }
			}
		}

		/// <summary>
		/// A rename to a ".txt" name is handled as a creation of the new name; any other rename
		/// passes the old name with the Renamed type, the file is then not found, and the slots are
		/// cleared.
		/// </summary>
		private void OnGpsDataFileRenamed(object source, RenamedEventArgs e)
		{
			if (Path.GetExtension(e.Name).Equals(".txt", StringComparison.InvariantCultureIgnoreCase))
			{
				this.OnGpsDataFileCreatedChangedOrDeleted(source, new FileSystemEventArgs(WatcherChangeTypes.Created, this.GetDataDir(), e.Name));
			}
			else
			{
				this.OnGpsDataFileCreatedChangedOrDeleted(source, new FileSystemEventArgs(e.ChangeType, this.GetDataDir(), e.OldName));
			}
		}

        /// <summary>
        /// Finds the entry that starts with the file name; Created and Changed add or refresh it,
        /// Deleted and Renamed remove it, and the remaining count is then logged.
        /// </summary>
        private void OnPingErrorFileCreatedOrChangedOrDeleted(object source, FileSystemEventArgs e)
        {
            diag.Trace(3, "OnPingErrorFileCreatedOrChangedOrDeleted");
            lock (this)
            {
                int index = Int32.MinValue;
                for (int collectionIndex = 0; collectionIndex < pingErrorData.Count; collectionIndex++)
                {
                    // Position 0 means the entry starts with this file name, compared ignoring
                    // case.
                    if (pingErrorData[collectionIndex].IndexOf(e.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        index = collectionIndex;
                        break;
                    }
                }
                switch (e.ChangeType)
                {
                    case WatcherChangeTypes.Created:
                    case WatcherChangeTypes.Changed:
                        if (index == Int32.MinValue)
                        {
                            // A new file first gets an empty placeholder at the end, which
                            // PingErrorUpdata then fills.
                            index = pingErrorData.Count;
                            pingErrorData.Add(String.Empty);
                        }
                        
                        if (index != Int32.MinValue)
                        {
                            PingErrorUpdata(index, e);
                            diag.Trace(3, "Ping error data changed");
                            this.SetChanged();
                        }
                        
                        break;

                    case WatcherChangeTypes.Deleted:
                    case WatcherChangeTypes.Renamed:
                        if (index != Int32.MinValue)
                        {
                                pingErrorData.RemoveAt(index);
                                diag.Trace(3, "Ping error data changed");
                                this.SetChanged();
                        }
                        break;
                    default:
                        break;
                }
                if (pingErrorData.Count == 0)
                {
                    diag.Event("Multicast problem(s) solved");
                }
                else
                {
                    diag.Event(General.Format("Multicast problem{0} present", (pingErrorData.Count > 1 ? "s" : "")));
                }
            }
        }

        /// <summary>
        /// A rename to a ".txt" name is handled as a creation of the new name; otherwise the entry
        /// for the old name is removed through the Renamed branch.
        /// </summary>
        private void OnPingErrorFileRenamed(object source, RenamedEventArgs e)
        {
            if (Path.GetExtension(e.Name).Equals(".txt", StringComparison.InvariantCultureIgnoreCase))
            {
                this.OnPingErrorFileCreatedOrChangedOrDeleted(source, new FileSystemEventArgs(WatcherChangeTypes.Created, this.GetDataDir(), e.Name));
            }
            else
            {
                this.OnPingErrorFileCreatedOrChangedOrDeleted(source, new FileSystemEventArgs(e.ChangeType, this.GetDataDir(), e.OldName));
            }
        }

		/// <summary>
		/// On Created or Changed, every line ending in "cluster(s)" sets the count to its first
		/// word, so the last such line wins ("3 cluster(s)" gives "3"); a file without such a line
		/// keeps the old value. Any other change resets it to "-". IOException is retried like the
		/// GPS file.
		/// </summary>
		private void OnVisadmClustersFileCreatedOrChangedOrDeleted(object source, FileSystemEventArgs e)
		{
			int retries = 4;
			diag.Trace(3, "OnVisadmClustersFileCreatedOrChangedOrDeleted");
			lock (this)
			{
				while (retries > 0)
				{
					try
					{
						switch (e.ChangeType)
						{
						case WatcherChangeTypes.Created:
						case WatcherChangeTypes.Changed:
							using (StreamReader sr = new StreamReader(e.FullPath))
							{
								String line;
								while ((line = sr.ReadLine()) != null)
								{
                                    String[] words;
                                    if (line.EndsWith("cluster(s)", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        words = line.Split(' ');
                                        nbrOfClusters = words[0];
                                    }
                                }
                            }
                            break;
                        default:
                            nbrOfClusters = "-";
                            break;
                        }
                        diag.Trace(3, "Cluster data changed");
                        this.SetChanged();
                        break;
                    }
                    catch (IOException)
                    {
                        if (retries > 0)
                        {
                            retries--;
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A rename to a ".txt" name rereads the new name; any other rename reaches the default
        /// branch and resets the count to "-".
        /// </summary>
        private void OnVisadmClustersFileRenamed(object source, RenamedEventArgs e)
        {
            if (Path.GetExtension(e.Name).Equals(".txt", StringComparison.InvariantCultureIgnoreCase))
            {
                this.OnVisadmClustersFileCreatedOrChangedOrDeleted(source, new FileSystemEventArgs(WatcherChangeTypes.Created, this.GetDataDir(), e.Name));
            }
            else
            {
                this.OnVisadmClustersFileCreatedOrChangedOrDeleted(source, new FileSystemEventArgs(e.ChangeType, this.GetDataDir(), e.OldName));
            }
        }

        private void PingErrorUpdata(int index, FileSystemEventArgs e)
        {
            int retries = 4;
            while (retries > 0)
            {
                try
                {
                    StringBuilder text = new StringBuilder();
                    using (StreamReader sr = new StreamReader(e.FullPath))
                    {
                        String line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            text.AppendFormat("|{0}", line);
                        }
                    }
                    pingErrorData[index] = General.Format("{0}|{1}{2}", e.Name, File.GetLastWriteTime(e.FullPath).ToLocalTime(), text.ToString());
                }
                catch (IOException)
                {
                    if (retries > 0)
                    {
                        retries--;
                        Thread.Sleep(100);
                    }
                    continue;
                }
                break;
            }
        }

		/// <summary>
		/// Opens the controller key under HKLM and returns its DataDir value; a missing key or an
		/// empty value throws KeyNotFoundException naming the key and the value. The following
		/// registry readers work the same way for their own values.
		/// </summary>
		private static string ReadDataDirFromRegistry()
		{
			string dataDir = String.Empty;
			RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Zentevik\\DAP Controller");
			if (rk != null)
				dataDir = rk.GetValue(RegValueDataDir, String.Empty).ToString();
			if (String.IsNullOrEmpty(dataDir))
			{
				throw new System.Collections.Generic.KeyNotFoundException(General.Format("Missing registry key: {0}, value: {1}", 
						@"Software\Zentevik\DAP Controller", RegValueDataDir));
			}
			return dataDir;
		}

        private static bool ReadFWUPresence()
        {
			// Both FWU settings must be non-empty; one set alone counts as no FWU.
			return (!String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get(Data.FwuIpaddress)) && !String.IsNullOrEmpty(ConfigurationManager.AppSettings.Get(Data.FwuPortNumber)));
        }

		private static string ReadIniFilesDirFromRegistry()
		{
			string iniFilesDir = String.Empty;
			RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Zentevik\\DAP Controller");
			if (rk != null)
				iniFilesDir = rk.GetValue(RegValueIniFilesDir, String.Empty).ToString();
			if (String.IsNullOrEmpty(iniFilesDir))
			{
				throw new System.Collections.Generic.KeyNotFoundException(General.Format("Missing registry key: {0}, value: {1}", 
						@"Software\Zentevik\DAP Controller", RegValueIniFilesDir));
			}
			return iniFilesDir;
		}


		private static string ReadInstallationTypeFromRegistry()
		{
			RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Zentevik\\DAP Controller");
			string installationType = String.Empty;
			if (rk != null)
				installationType = rk.GetValue(RegValueSystemType, String.Empty).ToString();
			if (String.IsNullOrEmpty(installationType))
			{
				throw new System.Collections.Generic.KeyNotFoundException(General.Format("Missing registry key: {0}, value: {1}", 
						@"Software\Zentevik\DAP Controller", RegValueSystemType));
			}
			return installationType;
		}

		private static string ReadSystemFolderFromRegistry()
		{
			RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Zentevik\\DAP Controller");
			string systemFolder = String.Empty;
			if (rk != null)
				systemFolder = rk.GetValue(RegValueSystemFolder, String.Empty).ToString();
			if (String.IsNullOrEmpty(systemFolder))
			{
				throw new System.Collections.Generic.KeyNotFoundException(General.Format("Missing registry key: {0}, value: {1}", 
						@"Software\Zentevik\DAP Controller", RegValueSystemFolder));
			}
			return systemFolder;
		}

		private static string ReadVersionFromRegistry()
		{
			RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software\\Zentevik\\DAP Controller");
			string ver = String.Empty;
			if (rk != null)
				ver = rk.GetValue(RegValueVersion, String.Empty).ToString();
			if (String.IsNullOrEmpty(ver))
			{
				throw new System.Collections.Generic.KeyNotFoundException(General.Format("Missing registry key: {0}, value: {1}", 
						@"Software\Zentevik\DAP Controller", RegValueVersion));
			}
			return ver;
		}
	}
}
