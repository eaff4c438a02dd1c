using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using IPDect.CommonLibrary;
using Diag=IPDect.CommonLibrary.Diag;

namespace IPDect.DataLibrary {
	/// <summary>
	/// [CONFIG]
	/// </summary>
	public class BootConfig : FileHelper, IComparable<BootConfig>, ICloneable {
		#region Constants
		public const string SectionConfig= "[CONFIG]";
		#endregion
		#region Constructors
		public BootConfig() {
		}
		#endregion
		#region Enum
		/// <summary>
		/// Replace or erase
		/// </summary>
		public enum BootOptions {
			/// <summary>
			/// Unknown is never set by the code shown; reading and initializing give only Erase or
			/// Replace.
			/// </summary>
			Erase= 0, Replace= 1, Unknown= -1
		}
		#endregion
		#region Fields (CONFIG)
		/// <summary>
		/// If <c>true</c> the values are used if present
		/// </summary>
		private bool defined;
		/// <summary>
		/// CONFIG.CONFIGFILE: <c>True</c> when download will replace the current configuration
		/// </summary>
		private BootOptions configFile;
		/// <summary>
		/// CONFIG.IPCONFIG: <c>True</c> when download will replace the current IP configuration
		/// </summary>
		private BootOptions ipConfig;
		#endregion
		#region Properties
		/// <summary>
		/// Is this section defined
		/// </summary>
		public bool Defined {
			get {
				return defined;
			}
			set {
				defined= value;
			}
		}
		#endregion
		#region CONFIG
		/// <summary>
		/// [CONFIG] CONFIGFILE
		/// </summary>
		/// <remarks>When download will replace the current configuration</remarks>
		public BootOptions ConfigFile {
			get {
				return configFile;
			}
			set {
				configFile= value;
			}
		}
		/// <summary>
		/// [CONFIG] IPCONFIG
		/// </summary>
		/// <remarks>When download will replace the current IP configuration</remarks>
		public BootOptions IPConfig {
			get {
				return ipConfig;
			}
			set {
				ipConfig= value;
			}
		}
		#endregion
		#region Public methods
		#region CalculateHashCode
		/// <summary>
		/// Calculate the hashcode for this entry
		/// </summary>
		/// <returns>hashcode</returns>
		public int CalculateHashCode() {
			Diag.TraceProgramFlow();
			// XOR of the three field hashes; equal instances give equal hashes, but different
			// instances can collide.
			return defined.GetHashCode() ^ configFile.GetHashCode() ^ ipConfig.GetHashCode();
		}
		#endregion
		#region Clone
		/// <summary>
		/// Return a clone of the instance
		/// </summary>
		/// <returns>New object with the same data</returns>
		public object Clone() {
			BootConfig clone= new BootConfig();
			Diag.TraceProgramFlow();
			//Clone all fields and properties
			#region Clone
			clone.configFile= configFile;
			clone.defined= defined;
			clone.ipConfig= ipConfig;
			#endregion
			return clone;
		}
		#endregion
		#region Comparing
		/// <summary>
		/// Compare this instance with another to see if they have identical values.
		/// </summary>
		/// <param name="other">The other instance</param>
		/// <returns><c>0</c> - Identical<br/><c>1</c> - Non-identical values</returns>
		public int CompareTo(BootConfig other) {
			int compareResult= -1;
			Diag.TraceProgramFlow();
			if(other != null) {
				if(defined == other.defined && configFile == other.configFile && ipConfig == other.ipConfig) {
					return 0;
				}
				return 1;
			}
				// Throws when other is null, so the -1 below is not reached when ExceptAndThrow
				// raises.
				Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));
			return compareResult;
		}
		#endregion
		#region Initialize
		/// <summary>
		/// All fields are made empty.
		/// </summary>
		public void Initialize() {
			Diag.TraceProgramFlow();
			#region Section CONFIG
			defined= false;
			configFile= BootOptions.Erase;
			ipConfig= BootOptions.Erase;
			#endregion
		}
		#endregion
		#region ReadSection
		/// <summary>
		/// Read the content from the file
		/// </summary>
		/// <param name="inputFile">From this file</param>
		public void ReadSection(InputFile inputFile) {
			if(inputFile != null) {
				string temp= string.Empty;
				if(inputFile.SectionPresent(SectionConfig)) {
					#region CONFIG
					// The value from the last step is passed as the fallback, so a missing key
					// returns the previous value.
					temp= InputFile.ToStr(inputFile.ReadIniSettings(SectionConfig, "CONFIGFILE"), temp);
					if(temp.Length > 0) {
						defined= true;
						// Only "replace", in any case, gives Replace; any other non-empty value is
						// read as Erase.
						configFile= string.Compare(temp, "replace", true, CultureInfo.InvariantCulture) == 0 ? BootOptions.Replace : BootOptions.Erase;
					}
					// temp still holds CONFIGFILE's value here, so a missing IPCONFIG copies that
					// value and also sets defined.
					temp= InputFile.ToStr(inputFile.ReadIniSettings(SectionConfig, "IPCONFIG"), temp);
					if(temp.Length > 0) {
						defined= true;
						ipConfig= string.Compare(temp, "replace", true, CultureInfo.InvariantCulture) == 0 ? BootOptions.Replace : BootOptions.Erase;
					}
					// The two options must agree; a mismatch is reported and both are forced to
					// Replace.
					if(defined && configFile != ipConfig) {
						Diag.Except("Inconsistency found in [CONFIG] section of " + inputFile.FileName + "!");
						configFile= ipConfig= BootOptions.Replace;
					}
					#endregion
				}
			} else {
				throw new ArgumentNullException("inputFile");
			}
		}
		#endregion
		#region WriteSection
		/// <summary>
		/// Write the instance to the file
		/// </summary>
		/// <param name="tw">To this file</param>
		public void WriteSection(TextWriter tw) {
			Diag.TraceProgramFlow();
			if(tw != null) {
				// An undefined section writes nothing, so a file read without [CONFIG] is saved
				// without it.
				if(defined) {
					tw.WriteLine(string.Empty);
					tw.WriteLine(FormatSection(SectionConfig, "Start of static config section"));
					tw.WriteLine("CONFIGFILE=" + (configFile == BootOptions.Replace ? "replace" : "erase"));
					tw.WriteLine("IPCONFIG=" + (ipConfig == BootOptions.Replace ? "replace" : "erase"));
				}
			} else {
				throw new ArgumentNullException("tw");
			}
		}
		#endregion
		#endregion
	}
}
