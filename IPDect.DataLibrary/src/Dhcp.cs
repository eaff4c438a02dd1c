namespace IPDect.DataLibrary
{
	using IPDect.CommonLibrary;
	using System;
	using System.Globalization;
	using System.IO;
	using FileResult = IPDect.CommonLibrary.FileHandler.FileResult;

	/// <summary>
	/// Represents the data from the DHCP server INI file.
	/// </summary>
	public class Dhcp : IComparable<Dhcp>, ICloneable
	{
		// =========
		// Constants
		// =========

		/// <summary>
		/// The maximum number of DHCP entries that can be stored in the data objects.
		/// </summary>
		public const int MaxNbrOfDhcpEnries = 255;

		// ----------

		/// <summary>
		/// Key to read the installation location from the startup file.
		/// </summary>
		private const string KeyFolder = "Folder";

		/// <summary>
		/// The upper bound of the dot separated parts in an IP address.
		/// </summary>
		private const int NbrOfIpAddressOctets = 3;

		// -----

		/// <summary>
		/// Section for default gateway.
		/// </summary>
		private const string SectionGeneral = "[GENERAL]";

		/// <summary>
		/// Section with installation location.
		/// </summary>
		private const string SectionLocation = "[Location]";

		/// <summary>
		/// Section for settings.
		/// </summary>
		private const string SectionSettings = "[SETTINGS]";

		/// <summary>
		/// Section for system information.
		/// </summary>
		private const string SectionSystem = "[SYSTEM]";

		// =================
		// Module-level data
		// =================

		/// <summary>
		/// Default gateway.
		/// </summary>
		private string defaultGateway = string.Empty;

		/// <summary>
		/// The result of reading the file.
		/// </summary>
		private FileResult fileResult = FileResult.NoFile;

		/// <summary>
		/// IP address pool.
		/// </summary>
		private string ipAddressPool = string.Empty;

		/// <summary>
		/// Leased IP addresses.
		/// </summary>
		private string[] leasedIpAddress = new string[MaxNbrOfDhcpEnries];

		/// <summary>
		/// MAC addresses.
		/// </summary>
		private string[] macAddress = new string[MaxNbrOfDhcpEnries];

		/// <summary>
		/// Number of DHCP entries actually in use.
		/// </summary>
		private int nbrOfDhcpEntries = int.MinValue;

		/// <summary>
		/// The subnet mask.
		/// </summary>
		private string subnetMask = string.Empty;

		/// <summary>
		/// The DHCP server system name.
		/// </summary>
		private string systemName = string.Empty;

		/// <summary>
		/// The IP address of the TFTP server to be used for any downloading.
		/// </summary>
		private string tftpServerIpAddress = string.Empty;

		// ----
		// Code
		// ----

		/// <summary>
		/// Initializes a new instance of the Dhcp class.
		/// </summary>
		public Dhcp()
		{
			this.Initialize();
		}

		// ----------
		// Properties
		// ----------

		/// <summary>
		/// Gets or sets the default gateway address.
		/// </summary>
		public string DefaultGateway
		{
			get
			{
				return this.defaultGateway;
			}

			set
			{
				defaultGateway = value;
			}
		}

		/// <summary>
		/// Gets or sets the IP address pool.
		/// </summary>
		public string IPAddressPool
		{
			get
			{
				return this.ipAddressPool;
			}

			set
			{
				this.ipAddressPool = value;
			}
		}

		/// <summary>
		/// Gets or sets the number of DHCP entries.
		/// </summary>
		public int NbrOfDhcpEntries
		{
			get
			{
				return this.nbrOfDhcpEntries;
			}

			set
			{
				this.nbrOfDhcpEntries = value;
			}
		}

		/// <summary>
		/// Gets the result of reading the data file.
		/// </summary>
		public FileResult Result
		{
			get
			{
				return this.fileResult;
			}
		}

		/// <summary>
		/// Gets or sets the subnet mask
		/// </summary>
		public string SubnetMask
		{
			get
			{
				return this.subnetMask;
			}

			set
			{
				this.subnetMask = value;
			}
		}

		/// <summary>
		/// Gets or sets the DHCP server system name.
		/// </summary>
		public string SystemName
		{
			get
			{
				return this.systemName;
			}

			set
			{
				this.systemName = value;
			}
		}

		/// <summary>
		/// Gets or sets the IP address of the TFTP.
		/// </summary>
		public string TftpServerIPAddress
		{
			get
			{
				return this.tftpServerIpAddress;
			}

			set
			{
				this.tftpServerIpAddress = value;
			}
		}

		// -------
		// Methods
		// -------

		/// <summary>
		/// Gets the installation location from the given startup file.
		/// </summary>
		/// <param name="fullPath">The full path to the file.</param>
		/// <returns>The resulting value.</returns>
		public static string GetIniFileLocation(string fullPath)
		{
			InputFile inputFile = new InputFile();
			string location = string.Empty;

			Diag.TraceProgramFlow(Path.GetFileName(fullPath));

			inputFile.FullPath = fullPath;

			if (inputFile.FileExists)
			{
				// An empty string is returned when the file does not exist.
				location = inputFile.ReadIniSettings(Dhcp.SectionLocation, Dhcp.KeyFolder);
			}

			return location;
		}

		// ---
		// API
		// ---

		/// <summary>
		/// Saves the startup file.
		/// </summary>
		/// <param name="fullPath">Full path to DHCP server startup file</param>
		/// <param name="dataDir">Folder with file to be saved.</param>
		/// <returns>True if file saved</returns>
		public static bool SaveFile(string fullPath, string dataDir)
		{
			bool retc = false;

			Diag.TraceProgramFlow();

			if (!string.IsNullOrEmpty(fullPath))
			{
				if (!string.IsNullOrEmpty(dataDir))
				{
					// The current file is kept as the old copy before it is overwritten with only
					// the Location section.
					FileHandler.RenameCurrentFileToOld(fullPath);

					using (StreamWriter oStreamWriter = new StreamWriter(fullPath))
					{
						oStreamWriter.WriteLine(Dhcp.SectionLocation);
						oStreamWriter.WriteLine(
							General.Format("{0}={1}", Dhcp.KeyFolder, dataDir));

						retc = true;
					}
				}
				else
				{
					throw new ArgumentNullException("dataDir");
				}
			}
			else
			{
				throw new ArgumentNullException("fullPath");
			}

			return retc;
		}

		/// <summary>
		/// Clones this dhcp object.
		/// </summary>
		/// <returns>Copy of this dhcp.</returns>
		public object Clone()
		{
			Dhcp retc = new Dhcp();

			retc.defaultGateway = this.defaultGateway;
			retc.ipAddressPool = this.ipAddressPool;
			// fileResult is not copied, so a clone always reports NoFile.
			retc.nbrOfDhcpEntries = this.nbrOfDhcpEntries;
			retc.subnetMask = this.subnetMask;
			retc.systemName = this.systemName;
			retc.tftpServerIpAddress = this.tftpServerIpAddress;

			// All slots are copied so that CompareTo, which walks every slot, treats the clone as
			// equal. The strings are shared, which is harmless because strings are immutable.
			for (int j = 0; j < Dhcp.MaxNbrOfDhcpEnries; j++)
			{
				retc.macAddress[j] = this.macAddress[j];
				retc.leasedIpAddress[j] = this.leasedIpAddress[j];
			}

			return (object)retc;
		}

		/// <summary>
		/// Compares this to the given object.
		/// </summary>
		/// <param name="other">Other settings.</param>
		/// <returns>Zero if equal, otherwise non-zero.</returns>
		public int CompareTo(Dhcp other)
		{
			// This gives equality only, not an ordering: 0 when equal and 1 otherwise. Sorting on
			// it would not give a stable order.
			int retc = -1;

			// --------------
			// Argument check
			// --------------

			if (other != null)
			{
				if (
					this.defaultGateway.Equals(other.defaultGateway, StringComparison.InvariantCultureIgnoreCase)
					&& this.ipAddressPool.Equals(other.ipAddressPool, StringComparison.InvariantCultureIgnoreCase)
					&& this.nbrOfDhcpEntries == other.nbrOfDhcpEntries
					&& this.subnetMask.Equals(other.subnetMask, StringComparison.InvariantCultureIgnoreCase)
					&& this.systemName.Equals(other.systemName, StringComparison.InvariantCultureIgnoreCase)
					&& this.tftpServerIpAddress.Equals(other.tftpServerIpAddress, StringComparison.InvariantCultureIgnoreCase))
				{
					// Bindings are compared only when both objects have entries, since the counts
					// already matched above. All slots are compared, not just the used ones, and a
					// null slot would throw.
					if (this.nbrOfDhcpEntries > 0)
					{
						for (int j = 0; j < Dhcp.MaxNbrOfDhcpEnries; j++)
						{
							if (!this.leasedIpAddress[j].Equals(other.leasedIpAddress[j], StringComparison.InvariantCultureIgnoreCase)
								|| !this.macAddress[j].Equals(other.macAddress[j], StringComparison.InvariantCultureIgnoreCase))
							{
								return 1;
							}
						}
					}

					retc = 0;
				}
				else
				{
					retc = 1;
				}
			}
			else
			{
				Diag.ExceptAndThrow("dhcp = null");
			}

			return retc;
		}

		/// <summary>
		/// Gets an item in the leased IP address array.
		/// </summary>
		/// <param name="index">The index (0..MaxNbrOfDhcpEnries-1).</param>
		/// <returns>Item at index.</returns>
		public string GetLeasedIPAddress(int index)
		{
			if ((index >= 0) && (index < Dhcp.MaxNbrOfDhcpEnries))
			{
				return this.leasedIpAddress[index];
			}
			else
			{
				throw new ArgumentOutOfRangeException("index");
			}
		}

		/// <summary>
		/// Gets an item in the MAC address array.
		/// </summary>
		/// <param name="index">The index (0..MaxNbrOfDhcpEnries-1).</param>
		/// <returns>Item at index.</returns>
		public string GetMacAddress(int index)
		{
			if ((index >= 0) && (index < Dhcp.MaxNbrOfDhcpEnries))
			{
				return this.macAddress[index];
			}
			else
			{
				throw new ArgumentOutOfRangeException("index");
			}
		}

		/// <summary>
		/// Resets the various items to the default values.
		/// </summary>
		public void Initialize()
		{
			this.defaultGateway = string.Empty;
			this.ipAddressPool = string.Empty;
			for (int j = 0; j < Dhcp.MaxNbrOfDhcpEnries; j++)
			{
				this.leasedIpAddress[j] = string.Empty;
				this.macAddress[j] = string.Empty;
			}

			// Initialize resets the count to 0, overriding the int.MinValue field default, and
			// sets every slot to empty instead of null so string comparisons work.
			this.nbrOfDhcpEntries = 0;
			this.fileResult = FileResult.NoFile;
			this.subnetMask = string.Empty;
			this.systemName = string.Empty;
			this.tftpServerIpAddress = string.Empty;
		}

		/// <summary>
		/// Reads the DHCP server startup file
		/// </summary>
		/// <param name="fullPath">Full path to file..</param>
		/// <param name="requiredName">If not empty, the system name must match this.</param>
		/// <returns>The reading result.</returns>
		public FileResult ReadFile(string fullPath, string requiredName)
		{
			InputFile inputFile = new InputFile();

			Diag.TraceProgramFlow(Path.GetFileName(fullPath));

			// An empty requiredName accepts any system name, while null is rejected, so callers
			// must pass string.Empty to skip the name check.
			if (requiredName != null)
			{
				bool compareNames = true;

				// Invalid remains the result when the file does not exist. In that case the
				// earlier field values are kept.
				this.fileResult = FileResult.Invalid;
				inputFile.FullPath = fullPath;
				if (inputFile.FileExists)
				{
					this.systemName = InputFile.ToStr(inputFile.ReadIniSettings(Dhcp.SectionSystem, "NAME"));

					if (requiredName.Length > 0)
					{
						// Exact match is required
						this.fileResult = FileResult.BadName;
						compareNames = this.systemName.Equals(requiredName, StringComparison.InvariantCultureIgnoreCase);
					}

					if (compareNames)
					{
						this.fileResult = FileResult.Ok;

						// ----------------
						// Default gateway:
						// ----------------

						this.defaultGateway = InputFile.ToStr(inputFile.ReadIniSettings(Dhcp.SectionGeneral, "ROUTER_1"));

						if (this.defaultGateway.Length == 0)
						{
							// A missing key downgrades the result to Warnings but reading goes on,
							// so every field is still filled in.
							this.fileResult = FileResult.Warnings;
							Diag.Trace(Diag.TraceLevels.Informational, "Default gateway not present");
						}

						// -------------
						// IP pool etc.:
						// -------------

						this.ipAddressPool = InputFile.ToStr(inputFile.ReadIniSettings(Dhcp.SectionSettings, "IPPOOL_1"));
						string[] ipAddressParts = this.ipAddressPool.Split('.');
						if ((this.ipAddressPool.Length == 0) || (ipAddressParts.GetUpperBound(0) != NbrOfIpAddressOctets))
						{
							this.fileResult = FileResult.Warnings;
							Diag.Except(string.Concat("Invalid IPPOOL_1 parameter (", this.ipAddressPool, ")"));
						}

						this.subnetMask = InputFile.ToStr(inputFile.ReadIniSettings(Dhcp.SectionGeneral, "SUBNETMASK"));

						if (this.subnetMask.Length == 0)
						{
							this.fileResult = FileResult.Warnings;
							Diag.Trace(Diag.TraceLevels.Informational, "Subnet mask not present");
						}

						this.tftpServerIpAddress = InputFile.ToStr(inputFile.ReadIniSettings(Dhcp.SectionGeneral, "NEXTSERVER"));

						if (this.tftpServerIpAddress.Length == 0)
						{
							this.fileResult = FileResult.Warnings;
							Diag.Trace(Diag.TraceLevels.Informational, "Next server not present");
						}

						// -----------------
						// The DHCP entries:
						// -----------------

						this.nbrOfDhcpEntries = 0;

						// This is handled separately, since the INI file has
						// a great number of special stuff, and the MAC and IP
						// combos are repeated many times.

						using (StreamReader streamReader = new StreamReader(fullPath))
						{
							bool ipAddressExpected = false;
							string str = string.Empty;

							while ((str = streamReader.ReadLine()) != null)
							{
								if (ipAddressExpected)
								{
									if (str.StartsWith("IPADDR=", StringComparison.InvariantCultureIgnoreCase))
									{
										ipAddressExpected = false;
										// An IPADDR line is taken only after a MAC line has set
										// ipAddressExpected, so nbrOfDhcpEntries is at least 1
										// here and the index refers to the entry just opened. Only
										// the first IPADDR after each MAC is kept; later ones are
										// ignored until the next MAC line.
										this.leasedIpAddress[this.nbrOfDhcpEntries - 1] = str.Substring(str.IndexOf("=") + 1);
									}
								}
								else if (Network.IsValidMac(str).Length > 0)
								{
									ipAddressExpected = true;
									this.nbrOfDhcpEntries++;
									// The MAC stored is the value returned by IsValidMac, not the
									// raw line, so section brackets or other decoration in the
									// file are not kept.
									this.macAddress[this.nbrOfDhcpEntries - 1] = Network.IsValidMac(str);
								}
							}
						}

						if (this.nbrOfDhcpEntries > 0)
						{
							// Only entries in use are checked, so an empty MAC or IP beyond the
							// count does not cause a warning.
							for (int j = 0; j < this.nbrOfDhcpEntries; j++)
							{
								if ((this.macAddress[j].Length == 0) || (this.leasedIpAddress[j].Length == 0))
								{
									this.fileResult = FileResult.Warnings;
									Diag.Trace(Diag.TraceLevels.Informational, "MAC or IP address is empty");
								}
							}
						}
					}
					else
					{
						// Mismatched name
						this.fileResult = FileResult.BadName;
					}
				}
			}
			else
			{
				throw new ArgumentNullException("requiredName");
			}

			return fileResult;
		}

		/// <summary>
		/// Saves the DHCP server startup file.
		/// </summary>
		/// <param name="fullPath">Full path to DHCP server startup file</param>
		/// <param name="name">System name.</param>
		/// <param name="settings">Application settings.</param>
		/// <param name="rpnAdm">RPN administrator instance.</param>
		/// <param name="dcIP">IP address of DC.</param>
		/// <returns>True if file saved.</returns>
		public bool SaveFile(string fullPath, string name, SystemSettings settings, RpnAdm rpnAdm, string dcIP)
		{
			bool retc = false;

			Diag.TraceProgramFlow();

			// --------------
			// Argument check
			// --------------

			if (string.IsNullOrEmpty(fullPath))
			{
				throw new ArgumentNullException("fullPath");
			}

			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}

			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}

			if (rpnAdm == null)
			{
				throw new ArgumentNullException("rpnAdm");
			}

			if (string.IsNullOrEmpty(dcIP))
			{
				throw new ArgumentNullException("dcIP");
			}

			// The current file is renamed to its old name before a new one is created, so the
			// previous settings stay on disk if the write fails part way.
			FileHandler.RenameCurrentFileToOld(fullPath);

			using (StreamWriter outputFile = new StreamWriter(fullPath))
			{
				// -------------------
				// Create the contents
				// -------------------

				outputFile.WriteLine(";");
				outputFile.WriteLine(General.Format("; {0} for system {1}", "dhcpsrv.ini", name));
				outputFile.WriteLine(General.Format("; Created by {0} on {1}", General.AppExeName, DateTime.Now));
				outputFile.WriteLine(";");
				outputFile.WriteLine(Dhcp.SectionSystem);
				outputFile.WriteLine(General.Format("NAME={0}", name));
				outputFile.WriteLine(string.Empty);
				outputFile.WriteLine("[General]");
				outputFile.WriteLine(General.Format("SUBNETMASK={0}", this.subnetMask));
				outputFile.WriteLine(General.Format("ROUTER_1={0}", this.defaultGateway));
				outputFile.WriteLine("NODETYPE=8  ; Hybrid");

				// For an external TFTP server the stored address is written out; otherwise boot
				// requests are pointed at dcIP, the same address the server binds to in IPBIND_0.
				if (settings.TftpServerType == Network.TftpServerTypes.External)
				{
					outputFile.WriteLine(General.Format("NEXTSERVER={0}", this.tftpServerIpAddress));
				}
				else
				{
					outputFile.WriteLine(General.Format("NEXTSERVER={0}", dcIP));
				}

				outputFile.WriteLine(General.Format("BOOTFILE={0}", "dapcfg.txt"));
				outputFile.WriteLine(string.Empty);
				outputFile.WriteLine("[Settings]");
				outputFile.WriteLine("Trace=1");
				outputFile.WriteLine(General.Format("TraceFile={0}", Path.Combine(Path.GetDirectoryName(fullPath), "dhcptrc.txt")));
				outputFile.WriteLine(General.Format("IPBIND_0={0}", dcIP));
				outputFile.WriteLine(General.Format("IPPOOL_1={0}", this.ipAddressPool));

				if (settings.DhcpIPRangeExclusive)
				{
					outputFile.WriteLine("VENDORCLASS=\"D(ECT)AP 49\"");
				}

				outputFile.WriteLine("IgnoreUnknownClients=1");
				outputFile.WriteLine("InstallAsService=2");

				if (this.nbrOfDhcpEntries > 0)
				{
					int rpn = int.MinValue;
					// The loop covers every slot rather than just nbrOfDhcpEntries, so bindings
					// set through SetMacAddress beyond the count are still written; slots with an
					// empty MAC are left out.
					for (int j = 0; j < Dhcp.MaxNbrOfDhcpEnries; j++)
					{
						if (this.macAddress[j].Length > 0)
						{
							rpn = rpnAdm.IsDap(this.macAddress[j]);

							// IsDap returns int.MinValue when the MAC is not a known base station.
							// Only base station bindings are checked against the pool; all other
							// bindings are always written.
							if (rpn != int.MinValue)
							{
								if (IpInDapRange(this.leasedIpAddress[j], this.ipAddressPool))
								{
									outputFile.WriteLine(General.Format("[{0}]", this.macAddress[j]));
									outputFile.WriteLine(General.Format("IPADDR={0}", this.leasedIpAddress[j]));
								}
								else
								{
									// {0:X3} prints the RPN as three hex digits, so 26 appears as
									// "RPN-01A".
									Diag.Event(General.Format("IP address of RPN-{0:X3} is not within the defined IP range; relation skipped", rpn));
								}
							}
							else
							{
								outputFile.WriteLine(General.Format("[{0}]", this.macAddress[j]));
								outputFile.WriteLine(General.Format("IPADDR={0}", this.leasedIpAddress[j]));
							}
						}
					}
				}

				retc = true;
			}

			return retc;
		}

		/// <summary>
		/// Writes to an item of leased IP addresses.
		/// </summary>
		/// <param name="index">The index (0..MaxNbrOfDhcpEnries-1).</param>
		/// <param name="ipAddress">IP address to be written.</param>
		public void SetLeasedIPAddress(int index, string ipAddress)
		{
			if ((index >= 0) && (index < Dhcp.MaxNbrOfDhcpEnries))
			{
				if (ipAddress != null)
				{
					this.leasedIpAddress[index] = ipAddress;
				}
				else
				{
					throw new ArgumentNullException("ipAddress");
				}
			}
			else
			{
				throw new ArgumentOutOfRangeException("index");
			}
		}

		/// <summary>
		/// Writes to an item of MAC addresses.
		/// </summary>
		/// <param name="index">The index (0..MaxNbrOfDhcpEnries-1).</param>
		/// <param name="mac">Hex string of MAC address.</param>
		public void SetMacAddress(int index, string mac)
		{
			if ((index >= 0) && (index < Dhcp.MaxNbrOfDhcpEnries))
			{
				if (mac != null)
				{
					this.macAddress[index] = mac;
				}
				else
				{
					throw new ArgumentNullException("mac");
				}
			}
			else
			{
				throw new ArgumentOutOfRangeException("index");
			}
		}

		/// <summary>
		/// Checks if the given IP is within the DAP range.
		/// </summary>
		/// <param name="ip">Full IP to be checked.</param>
		/// <param name="ipRange">The IP range.</param>
		/// <returns>True if within range.</returns>
		private static bool IpInDapRange(string ip, string ipRange)
		{
			bool retc = false;

			Diag.TraceProgramFlow();

			try
			{
				// Range begins after the last dot.
				string ipRangeOnly = ipRange.Substring(ipRange.LastIndexOf('.') + 1);
				if (ipRangeOnly.Length > 0)
				{
					int ipRangeStart = int.Parse(ipRangeOnly.Substring(0, ipRangeOnly.IndexOf("-")), CultureInfo.InvariantCulture);
					int ipRangeEnd = int.Parse(ipRangeOnly.Substring(ipRangeOnly.IndexOf("-") + 1), CultureInfo.InvariantCulture);
					if (ipRange.StartsWith(ip.Substring(0, ip.LastIndexOf('.') + 1), StringComparison.InvariantCultureIgnoreCase))
					{
						int ipOnly = int.Parse(ip.Substring(ip.LastIndexOf('.') + 1), CultureInfo.InvariantCulture);
						retc = (ipOnly >= ipRangeStart) && (ipOnly <= ipRangeEnd);
					}
				}
			}
			catch (Exception ex)
			{
				Diag.Except(ex);
			}

			return retc;
		}
	}
}
