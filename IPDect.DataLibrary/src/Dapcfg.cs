using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using IPDect.CommonLibrary;
using Dect=IPDect.CommonLibrary.Dect;
using Diag=IPDect.CommonLibrary.Diag;

namespace IPDect.DataLibrary {
	/// <summary>
	/// Used for a mix of both dapcfg.txt and ds.txt.
	/// <para>The configuration together with the DS is the SIP-SU (SU = User).</para>
	/// </summary>
	/// <remarks>Contains all available parameters and can fairly easily grow with additional parameters.</remarks>
	public class Dapcfg : FileHelper, IComparable<Dapcfg>, ICloneable {
		#region Fields (received by constructor)
		private BootConfig boot;
		private CdaConfig cda;
		private DapConfig dap;
		private DCConfig dc;
		/// <summary>
		/// SIP and H.323
		/// </summary>
		private GKConfig gk;
		private GpsConfig gps;
		private QosConfig qos;
		private SipConfig sip;
		/// <summary>
		/// HotPOT
		/// </summary>
		private string systemName;
		/// <summary>
		/// Unknown sections and parameters
		/// </summary>
		private Collection<string> unknownData;
		/// <summary>
		/// HotPOT
		/// </summary>
		private XdsConfig xds;
		#endregion
		#region Fields
		/// <summary>
		/// Default settings.
		/// </summary>
		/// <remarks>Used to compare the related settings and not save them if they are the default ones.</remarks>
		private Defaults def= new Defaults(string.Empty);
		#endregion
		#region Constructors
		/// <summary>
		/// Constructor for this class
		/// </summary>
		/// <param name="defData">DS = <b>MUST BE</b> valid</param>
		public Dapcfg(Defaults defData) {
			// Every section object is created here, so the other members can assume none of them
			// is null once construction succeeds.
			Diag.TraceProgramFlow();
			if(defData == null) {
				Diag.ExceptAndThrow(DataFiles.GetString("configFileNotFound"));
			} else {
				def = defData;
				#region Construct the sections
				boot = new BootConfig();
				cda = new CdaConfig();
				dap = new DapConfig(defData);
				dc = new DCConfig(defData);
				gk = new GKConfig();
				gps = new GpsConfig();
				qos = new QosConfig();
				sip = new SipConfig(defData);
				systemName = string.Empty;
				xds = new XdsConfig(defData);
				#endregion
				#region Construct container for other data (unknown parameters and sections)
				unknownData = new Collection<string>();
				#endregion
			}
		}
		#endregion
		#region Properties
		/// <summary>
		/// [CONFIG]
		/// </summary>
		public BootConfig Boot {
			get {
				return boot;
			}
			set {
				boot = value;
			}
		}
		/// <summary>
		/// [CDA]
		/// </summary>
		public CdaConfig Cda {
			get {
				return cda;
			}
			set {
				cda = value;
			}
		}
		/// <summary>
		/// [DS], [DAPPRF]
		/// </summary>
		public DCConfig DC {
			get {
				return dc;
			}
			set {
				dc = value;
			}
		}
		/// <summary>
		/// [DAPIMAGEFILE], [DAP]
		/// </summary>
		public DapConfig Dap {
			get {
				return dap;
			}
			set {
				dap = value;
			}
		}
		/// <summary>
		/// [GK] (old SIP-SU implementation)
		/// </summary>
		/// <remarks><c>IPAddress</c> and <c>Port</c> are used also for the [SIP] section.</remarks>
		public GKConfig GK {
			get {
				return gk;
			}
			set {
				gk = value;
			}
		}
		/// <summary>
		/// [GPS]
		/// </summary>
		public GpsConfig Gps {
			get {
				return gps;
			}
			set {
				gps = value;
			}
		}
		/// <summary>
		/// [QOSGLOBAL]
		/// </summary>
		public QosConfig Qos {
			get {
				return qos;
			}
			set {
				qos = value;
			}
		}
		/// <summary>
		/// [SIP]
		/// </summary>
		public SipConfig Sip {
			get {
				return sip;
			}
			set {
				sip = value;
			}
		}
		/// <summary>
		/// HotPOT
		/// </summary>
		public string SystemName {
			get {
				return systemName;
			}
		}
		/// <summary>
		/// Unknown sections and parameters
		/// </summary>
		public Collection<string> UnknownData {
			get {
				return unknownData;
			}
		}
		/// <summary>
		/// [XDS]
		/// </summary>
		public XdsConfig Xds {
			get {
				return xds;
			}
			set {
				xds = value;
			}
		}
		#endregion
		#region Public methods
		#region Clone method
		/// <summary>
		/// Return a clone of the instance
		/// </summary>
		/// <returns>New object with the same data</returns>
		/// <seealso cref="BootConfig.Clone"/><seealso cref="CdaConfig.Clone"/>
		/// <seealso cref="DCConfig.Clone"/><seealso cref="DapConfig.Clone"/><seealso cref="GKConfig.Clone"/>
		/// <seealso cref="GpsConfig.Clone"/><seealso cref="QosConfig.Clone"/><seealso cref="SipConfig.Clone"/>
		/// <seealso cref="XdsConfig.Clone"/>
		public object Clone() {
			// The constructor builds fresh sections from the shared defaults, and the lines below
			// then replace them with copies of this instance's sections.
			Dapcfg clone= new Dapcfg(def);
			#region Clone the sections
			clone.boot = (BootConfig)boot.Clone();
			clone.cda = (CdaConfig)cda.Clone();
			clone.dap = (DapConfig)dap.Clone();
			clone.dc = (DCConfig)dc.Clone();
			// The defaults object is shared with the clone on purpose, so both instances compare
			// and save against the same defaults.
			clone.def = def;	//Do not clone!
			clone.gk = (GKConfig)gk.Clone();
			clone.gps = (GpsConfig)gps.Clone();
			clone.qos = (QosConfig)qos.Clone();
			clone.sip = (SipConfig)sip.Clone();
			clone.systemName = systemName;
			clone.xds = (XdsConfig)xds.Clone();
			#endregion
			#region Clone unknown data
			// The strings are copied into the clone's own list, so adding or removing entries on
			// one instance leaves the other unchanged.
			for(int i= 0; i < unknownData.Count; i++) {
				clone.unknownData.Add(unknownData[i]);
			}
			#endregion
			return clone;
		}
		#endregion
		#region Comparing
		/// <summary>
		/// Compare this instance with another to see if they have identical values.
		/// <remarks>Unknown data is compared for CONTENT and ORDER.</remarks>
		/// </summary>
		/// <param name="other">The other instance</param>
		/// <returns><c>0</c> - Identical<br/><c>-1</c> - Fatal error<br/><c>1</c> - Non-identical values</returns>
		/// <seealso cref="BootConfig.CompareTo"/><seealso cref="CdaConfig.CompareTo"/>
		/// <seealso cref="DCConfig.CompareTo"/><seealso cref="DapConfig.CompareTo"/><seealso cref="GKConfig.CompareTo"/>
		/// <seealso cref="GpsConfig.CompareTo"/><seealso cref="QosConfig.CompareTo"/><seealso cref="SipConfig.CompareTo"/>
		/// <seealso cref="XdsConfig.CompareTo"/>
		public int CompareTo(Dapcfg other) {
			int compareResult= -1;
			if(other == null) {
				Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));
			} else {
				compareResult= 0;
				// The cheap count check comes before the loop, so the loop below only runs on
				// lists of equal length.
				if(boot.CompareTo(other.boot) != 0 || cda.CompareTo(other.cda) != 0 || dap.CompareTo(other.dap) != 0
				|| dc.CompareTo(other.dc) != 0 || gk.CompareTo(other.gk) != 0 || gps.CompareTo(other.gps) != 0
				|| qos.CompareTo(other.qos) != 0 || sip.CompareTo(other.sip) != 0 || !systemName.Equals(other.systemName)
				|| unknownData.Count != other.unknownData.Count || xds.CompareTo(other.xds) != 0) {
					compareResult= 1;
				} else {
					for(int i= 0; i < unknownData.Count; i++) {
						// Unknown entries must match in order, but case is ignored, so "[ABC],x"
						// equals "[abc],X".
						if(!unknownData[i].Equals(other.unknownData[i], StringComparison.InvariantCultureIgnoreCase)) {
							compareResult= 1;
							break;
						}
					}
				}
			}
			return compareResult;
		}
		#endregion
		#region Initialize
		/// <summary>
		/// All fields are made empty - but the others must also be cleared!.
		/// </summary>
		public void Initialize(Defaults defData) {
			if(defData == null) {
				Diag.ExceptAndThrow(DataFiles.GetString("configFileNotFound"));
			}
			// The section objects are reset in place and never replaced, so references held
			// elsewhere stay valid.
			boot.Initialize();
			cda.Initialize();
			dap.Initialize(defData);
			dc.Initialize(defData);
			gk.Initialize();
			gps.Initialize();
			qos.Initialize();
			sip.Initialize(defData);
			systemName= string.Empty;
			xds.Initialize(defData);
			unknownData.Clear();
		}
		#endregion
		#region Read file
		/// <summary>
		///	Read one dapcfg.txt file into the instance
		///	<br/>
		///	<b>NO default values are set for variables that are not in the file</b>
		/// </summary>
		/// <param name="fullPath">Path and filename</param>
		/// <returns><c>True</c> if the file exists</returns>
		public bool ReadFile(string fullPath) {
			InputFile inputFile= new InputFile();
			int line= int.MinValue;
			string data= string.Empty;
			string[] parts;
			bool readOk= false;
			Diag.TraceProgramFlow(Path.GetFileName(fullPath));
			try {
				inputFile.FullPath= fullPath;
				if(inputFile.FileExists) {
					#region 1. [DAPIMAGEFILE] and [DAP]
					// The sections are read in a fixed order because later steps depend on earlier
					// ones; the SIP proxy values come from the gatekeeper data read in step 3.
					dap.ReadDapImageSection(inputFile);
					dap.ReadDapSection(inputFile);
					#endregion
					#region 2. [DS] and [DAPPRF]
					dc.ReadDsSection(inputFile);
					dc.ReadDapPrfSection(inputFile);
					#endregion
					#region 3. [GK], the first entry also supplies the SIP proxy parameters
					gk.ReadSection(inputFile);
					// An empty first gatekeeper address leaves the SIP proxy and registrar values
					// as they were.
					if(gk.GetIPAddress(0).Length > 0) {
						sip.ProxyIPAddress= gk.GetIPAddress(0);
						// The proxy and registrar both take the first gatekeeper's port.
						sip.ProxyPort= sip.RegistrarPort= gk.GetPort(0);
						if(gk.GetDnrPrefix(0).Length > 0 || gk.GetPbxType(0) != int.MinValue) {
							Diag.Except("Last gatekeeper entry can not have a DNR prefix and/or PBX type");
						}
					}
					#endregion
					#region 4. [GPS]
					// Each line must have at least two fields, and the index goes up by one per
					// line read; a port that is not a number throws and aborts the whole read.
					for(line= 0; inputFile.GetLineInSection("[GPS]", line + 1, 2, out parts); line++) {
						gps.SetIPAddress(line, parts[0]);
						gps.SetPort(line, int.Parse(parts[1], CultureInfo.InvariantCulture));
					}
					#endregion
					#region 5. [CDA]
					if(inputFile.SectionPresent("[CDA]") && inputFile.GetLineInSection("[CDA]", 1, 2, out parts)) {
						cda.IPAddress= parts[0];
						cda.Port= int.Parse(parts[1], CultureInfo.InvariantCulture);
					}
					#endregion
					#region 6. [XDS] and [SIP]
					// The SIP section is only read when an [XDS] section is present.
					if(inputFile.SectionPresent("[XDS]")) {
						// Each ToX call falls back to the current value when the key is missing,
						// so absent keys keep their earlier values and are not reset to defaults.
						xds.HandsetSharingEnabled= InputFile.ToBln(inputFile.ReadIniSettings("[XDS]", "PS"), xds.HandsetSharingEnabled);
						xds.HandsetSharingCloseSign= InputFile.ToStr(inputFile.ReadIniSettings("[XDS]", "PS_CS"), xds.HandsetSharingCloseSign);
						xds.HandsetSharingPrefix= InputFile.ToStr(inputFile.ReadIniSettings("[XDS]", "PS_PREFIX"), xds.HandsetSharingPrefix);
						xds.ThreePartyConferenceDigit= InputFile.ToStr(inputFile.ReadIniSettings("[XDS]", "3PCD"), xds.ThreePartyConferenceDigit);
						xds.ConferenceId= InputFile.ToStr(inputFile.ReadIniSettings("[XDS]", "CONFERENCE_ID"), xds.ConferenceId);
						xds.ConferenceIPAddress= InputFile.ToStr(inputFile.ReadIniSettings("[XDS]", "CONFERENCE_IP"), xds.ConferenceIPAddress);
						xds.NoCli= InputFile.ToStr(inputFile.ReadIniSettings("[XDS]", "NO_CLI"), xds.NoCli);
						xds.Softkeys= InputFile.ToStr(inputFile.ReadIniSettings("[XDS]", "D_SK_REL"), xds.Softkeys);
						xds.NotReachableAction= InputFile.ToInt(inputFile.ReadIniSettings("[XDS]", "NR_ACTION"), xds.NotReachableAction);
						xds.RejectAction= InputFile.ToInt(inputFile.ReadIniSettings("[XDS]", "REJECT"), xds.RejectAction);
						xds.RingPattern= InputFile.ToInt(inputFile.ReadIniSettings("[XDS]", "RING_PAT"), xds.RingPattern);
						xds.MultiLineMode= InputFile.ToInt(inputFile.ReadIniSettings("[XDS]", "ML"), xds.MultiLineMode);
						xds.MaxToneDuration= InputFile.ToInt(inputFile.ReadIniSettings("[XDS]", "MTD"), xds.MaxToneDuration);
						xds.MwiMode= InputFile.ToInt(inputFile.ReadIniSettings("[XDS]", "MWI"), xds.MwiMode);
						xds.SwapG711Codec= InputFile.ToBln(inputFile.ReadIniSettings("[XDS]", "AULAW"), xds.SwapG711Codec);
						xds.OwnNumber= InputFile.ToBln(inputFile.ReadIniSettings("[XDS]", "OWNNR"), xds.OwnNumber);
						sip.ReadSection(inputFile, def.Sip);
					}
					#endregion
					#region 7. [CONFIG]
					boot.ReadSection(inputFile);
					#endregion
					#region 8. [QOSGLOBAL]
					qos.ReadSection(inputFile);
					#endregion
					#region 9. unknown stuff
					// A file with a [PARI] section is handled as the alternative layout: unknown
					// sections are not collected, and the system name is taken from the header
					// comment.
					if(!inputFile.SectionPresent("[PARI]")) {
						#region HotPOT, read unknown stuff
						Collection<string> unknownSections= CheckForUnknownSections(fullPath);
						if(unknownSections.Count > 0) {
							for(int sects= 0; sects < unknownSections.Count; sects++) {
								line= 1;
								while(inputFile.GetLineInSection(unknownSections[sects], line, out data)) {
									line++;
									// Each stored entry has the form "section,line", and
									// WriteUnknownSections splits it back at the first comma.
									unknownData.Add(unknownSections[sects] + "," + data);
								}
							}
						}
						#endregion
					} else if(inputFile.SearchItemInFile("dapcfg.txt for system", true, out parts)) {
						#region DAP, get system name
						StringBuilder temp= new StringBuilder();
						// The system name starts at the fifth field of the matched header line,
						// and the remaining fields are joined without separators.
						for(int i= 4; i < parts.GetLength(0); i++) {
							temp.Append(parts[i]);
						}
						systemName= temp.ToString();
						#endregion
					}
					// This runs after all [XDS] keys have been read, because the unknown-parameter
					// check relies on the keys already marked as processed.
					xds.UnknownData= CheckForUnknownParameters(inputFile);
					readOk= true;
					#endregion
				} else {
					Diag.ExceptAndThrow(General.Format("File {0} not found!", inputFile.FileName));
				}
			} catch(Exception ex) {
				// Any failure, including a missing file, is rethrown with the file name and the
				// line being processed.
				throw new DataFileException(inputFile.FileName, inputFile.OriginalLine, ex);
			}
			return readOk;
		}
		#endregion
		#region Remove unknown data
		/// <summary>
		/// Clear all unknown data (parameters and sections) from the dataset
		/// </summary>
		public void RemoveUnknownData() {
			Diag.TraceProgramFlow();
			unknownData.Clear();
		}
		/// <summary>
		/// Remove the specified item from the list of unknown data
		/// </summary>
		/// <param name="item">Item to remove</param>
		/// <returns><c>True</c> if item was removed successfully; if <c>false</c> is returned, <c>item</c> is not found</returns>
		public bool RemoveUnknownData(string item) {
			bool removed= false;
			Diag.TraceProgramFlow();
			if(unknownData.Contains(item)) {
				unknownData.Remove(item);
				removed= true;
			}
			return removed;
		}
		#endregion
		#region Save file
		/// <summary>
		/// Store all data in the original format
		/// </summary>
		/// <param name="fullPath">Filename with path</param>
		/// <param name="name">Name of system</param>
		/// <param name="defData">Available/default values</param>
		/// <param name="ds">DS - <b>MUST BE</b> valid</param>
		/// <param name="rpnAdm">HOTPOT RPN administration</param>
		/// <param name="forBranchOffice">Special case for ISDN or DAP with RFP</param>
		public bool SaveFile(string fullPath, string name, int pbxType, Defaults defData, DS ds, RpnAdm rpnAdm, bool forBranchOffice) {
			bool saveOk= false;
			Diag.TraceProgramFlow();
			// The current file is renamed before the arguments are checked, so a null argument
			// still leaves the file renamed.
			FileHandler.RenameCurrentFileToOld(fullPath);
			if(defData == null) {
				throw new ArgumentNullException("defData");
			} else {
				if(ds == null) {
					throw new ArgumentNullException("ds");
				} else {
					try {
						// StreamWriter overwrites the path, and the using block closes it even
						// when writing fails.
						using(StreamWriter sw= new StreamWriter(fullPath)) {
							sw.WriteLine(";");
							sw.WriteLine(General.Format("; {0} for system {1}", "dapcfg.txt", name));
							sw.WriteLine(General.Format("; Created by {0} on {1}", General.AppExeName, DateTime.Now));
							sw.WriteLine(";");
							sw.WriteLine("; Please do not modify this file!!");
							sw.WriteLine(";");
							#region DAP-IMAGE
							sw.WriteLine(FormatSection("[DAP-IMAGEFILE]", "Start of DAP image file section"));
							// The image name is written in lower case, and the same lower-cased
							// value goes into the RPN section.
							sw.WriteLine(dap.DapPackage.ToLower(CultureInfo.InvariantCulture));
							sw.WriteLine(string.Empty);
							#endregion
							#region DS
							sw.WriteLine(FormatSection("[DS]", "Start of DS address section"));
							sw.WriteLine(General.Format("{0} {1}-{2}", dc.IPAddress, dc.FirstPort, dc.LastPort));
							sw.WriteLine(string.Empty);
							#endregion
							#region DAP
							sw.WriteLine(FormatSection("[DAP]", "Start of DAP address section"));
							if(!forBranchOffice) {
								// When no aggregate subnet mask is set, a lone ";" is written
								// instead, so the position holds only a comment.
								sw.WriteLine(General.Format("{0} {1}-{2} {3} {4}", dap.MulticastAddress, dap.FirstPort, dap.LastPort, dap.Ttl, dap.AggSubnetMask.Length > 0 ? dap.AggSubnetMask : ";"));
							} else {
								sw.WriteLine(General.Format("{0} {1}-{2} 1;", dap.MulticastAddress, dap.FirstPort, dap.LastPort));
							}
							sw.WriteLine(string.Empty);
							#endregion
							#region DAPPRF
							sw.WriteLine(FormatSection("[DAPPRF]", "Start of DAPPRF address section"));
							sw.WriteLine(dc.IPPrfAddress);
							sw.WriteLine(string.Empty);
							#endregion
							#region CDA
							// [CDA] is only written when an address is set, so an empty CDA leaves
							// no section behind.
							if(cda.IPAddress.Length > 0) {
								sw.WriteLine(FormatSection("[CDA]", "Start of CDA address section"));
								sw.WriteLine(General.Format("{0} {1}", cda.IPAddress, cda.Port));
								sw.WriteLine(string.Empty);
							}
							#endregion
							#region Gatekeeper(s)
							gk.WriteSection(sw, pbxType);
							#endregion
							#region H.323 DAP additional values, SIP specific additional values
							// PBX types that match neither group write no XDS or SIP section.
							switch(pbxType) {
								case Dect.Pbx.EricssonMD110:
								case Dect.Pbx.GenericH323:
								case Dect.Pbx.SiemensHicom:
									xds.WriteSection(sw, defData);
									break;
								case Dect.Pbx.CosminePABXGenericSipSu:
								case Dect.Pbx.GenericSIP:
								case Dect.Pbx.GenericSipSu:
								case Dect.Pbx.ShoreTel:
									// The SIP writer reports whether the registrar was written,
									// and the XDS writer uses that result.
									bool saveRegistrar= sip.WriteSection(sw, gk.GetPort(0), ds.Pari, defData);
									xds.WriteSection(sw, saveRegistrar, defData);
									break;
							}
							#endregion
							#region BOOT
							boot.WriteSection(sw);
							#endregion
							#region Skip the following when writing for HotPOT OR when saving for HotPOT
							// A null rpnAdm means a plain dapcfg file; otherwise GPS, QoS and
							// unknown sections are skipped, and the RPN and DS data are appended
							// instead.
							if(rpnAdm == null) {
								#region GPS
								gps.WriteSection(sw);
								#endregion
								#region QOS
								qos.WriteSection(sw);
								#endregion
								#region Write unknown sections from the DapCfg
								WriteUnknownSections(sw);
								#endregion
							} else {
								rpnAdm.WriteRpnAdmSection(sw, dap.DapPackage.ToLower(CultureInfo.InvariantCulture));
								#region Write DS params, again but this time both DS params and parameter list
								ds.WriteFileHeader(sw, name, true);
								ds.WriteParamListSection(sw, false, Dect.Areas.Undefined);
								#endregion
							}
							#endregion
						}
						saveOk= true;
					} catch(Exception ex) {
						// Write errors are logged and do not propagate, so callers find out only
						// from the false return value.
						Diag.Except(ex);
					}
				}
			}
			return saveOk;
		}
		#endregion
		#endregion
		#region Private methods
		#region Check for unknown data
		/// <summary>
		/// Check for unknown parameters in a file
		/// </summary>
		/// <param name="inputFile">What</param>
		private static Collection<string> CheckForUnknownParameters(InputFile inputFile) {
			Collection<string> unknown= new Collection<string>();
			Diag.TraceProgramFlow();
			if(inputFile.SectionPresent("[XDS]")) {
				string data;
				int i= 1;
				while(inputFile.GetLineInSection("[XDS]", i, out data)) {
					i++;
					//Extract the parameter name
					int equalsPos= data.IndexOf("=", StringComparison.InvariantCultureIgnoreCase);
					// The key is compared including its "=" and in lower case, because that is the
					// form checked against the processed keys; lines without "=" are ignored.
					if(equalsPos != -1 && !inputFile.CheckIfKeyProcessed(data.Substring(0, equalsPos + 1).ToLower(CultureInfo.InvariantCulture))) {
						Diag.Trace(Diag.TraceLevels.Level1, new string[] { "Unknown parameter in ", "[XDS]", ": ", data});
						unknown.Add(data);
					}
				}
			}
			return unknown;
		}
		/// <summary>
		/// Check for unknown sections data
		/// </summary>
		/// <param name="fullPath">Which file</param>
		private static Collection<string> CheckForUnknownSections(string fullPath) {
			Collection<string> unknownSections= new Collection<string>();
			if(File.Exists(fullPath)) {
				using(StreamReader file= new StreamReader(fullPath)) {
					string data;
					while((data= file.ReadLine()) != null) {
						int commentAt= data.IndexOf(";", StringComparison.InvariantCultureIgnoreCase);
						// Only a ";" after the first character cuts the line, so a full comment
						// line stays whole but fails the bracket test.
						if(commentAt > 0) {
							data= data.Substring(0, commentAt);
						}
						data= data.Trim();
						if(data.StartsWith("[", StringComparison.InvariantCultureIgnoreCase) && data.EndsWith("]", StringComparison.InvariantCultureIgnoreCase)) {
							// The match is exact and case-sensitive, so a known section written in
							// another case counts as unknown.
							switch(data) {
								//Known sections
								case("[CDA]"):
								case("[CONFIG]"):
								case("[DAP]"):
								case("[DAP-IMAGEFILE]"):
								case("[DAPPRF]"):
								case("[DS]"):
								case("[GK]"):
								case("[GPS]"):
								case("[QOSGLOBAL]"):
								case("[XDS]"):
									Diag.Trace(Diag.TraceLevels.Level1, new string[] { "Skip section: ", data});
									break;
								//Unknown section
								default:
									Diag.Trace(Diag.TraceLevels.Level1, new string[] { "Unknown section: ", data});
									unknownSections.Add(data);
									break;
							}
						}
					}
				}
			}
			return unknownSections;
		}
		#endregion
		#region WriteUnknownSections method
		private void WriteUnknownSections(TextWriter tw) {
			Diag.TraceProgramFlow();
			if(unknownData.Count > 0) {
				//Write a section header whenever the section changes
				string lastSection= string.Empty;
				for(int i= 0; i < unknownData.Count; i++) {
					string[] data= unknownData[i].Split(new char[] { ',' }, 2);
					// Only the first comma separates the section from the line, so commas inside
					// the data are kept.
					if(data.GetLength(0) == 2) {
						// A header is only written when the section changes, so each run of
						// entries from one section gets a single header.
						if(!data[0].Equals(lastSection, StringComparison.InvariantCultureIgnoreCase)) {
							lastSection= data[0];
							tw.WriteLine(string.Empty);
							tw.WriteLine(FormatSection(data[0]));
						}
						tw.WriteLine(data[1]);
					} else {
						Diag.Trace(Diag.TraceLevels.Level1, new string[] { "Invalid unknown data ", unknownData[i]});
					}
				}
			}
		}
		#endregion
		#endregion
	}
}
