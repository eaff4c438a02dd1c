namespace IPDect.DataLibrary
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Text;
	using IPDect.CommonLibrary;

	/// <summary>
	/// DS data values.
	/// </summary>
	public class DS : Dect, IComparable<DS>, ICloneable
	{
		/// <summary>
		/// Section label for PARI in :\basestation\ds.txt file.
		/// </summary>
		public const string PariSection = "[PARI]";

		/// <summary>
		/// Section label for PARAM DEV LIST in :\basestation\ds.txt file.
		/// </summary>
		public const string ParamSection = "[PARAM DEV LIST]";

		/// <summary>
		/// A system is defined by this pari (member of TPBS).
		/// </summary>
		private const int Par1 = 0;

		/// <summary>
		/// A system is defined by this pari (member of TPBS).
		/// </summary>
		private const int Par2 = 1;

		/// <summary>
		/// Section label for SARI in :\basestation\ds.txt file.
		/// </summary>
		private const string SariSection = "[SARI]";

		/// <summary>
		/// Country index.
		/// </summary>
		private readonly int country;

		/// <summary>
		/// Frequency.
		/// </summary>
		private readonly Frequencies frequency;

		/// <summary>
		/// Differences with compared object.
		/// </summary>
		private StringBuilder differences;

		/// <summary>
		/// Last entry in the ds.txt file.
		/// </summary>
		private int lastEntry = 70;

		/// <summary>
		/// Paramlist of the system.
		/// </summary>
		private int[] paramList = new int[99];

		/// <summary>
		/// The pari of the system.
		/// </summary>
		private string pari = string.Empty;

		/// <summary>
		/// The sari of the system.
		/// </summary>
		private string sari = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="DS"/> class.
		/// </summary>
		/// <param name="config">Application configuration.</param>
		/// <param name="defData">Default data.</param>
		public DS(DCAppConfig config, Defaults defData)
		{
			if (config != null)
			{
				if (defData != null)
				{
					// IndexOf gives a character offset into the Countries string, and dividing by
					// 3 assumes each country occupies three characters. For example, an offset of
					// 12 gives index 4. An unknown code gives -1 / 3, which is 0 in integer
					// division, so it silently selects the first country.
					this.country = defData.Countries.IndexOf(config.CountryCode, StringComparison.InvariantCultureIgnoreCase) / 3;
					this.frequency = config.MultiBand.Frequency;
					// Initialize reads this.country, so the country must be set on the line above
					// before Initialize runs.
					this.Initialize(config.MultiBand);
				}
				else
				{
					throw new ArgumentNullException("defData");
				}
			}
			else
			{
				throw new ArgumentNullException("config");
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DS"/> class.
		/// </summary>
		public DS()
		{
		}

		/// <summary>
		/// Gets the differences (for NCL download) to leave one setting and make persistant some other settings.
		/// </summary>
		/// <value>The differences.</value>
		public string Differences
		{
			[DebuggerStepThrough]
			get
			{
				return this.differences.ToString();
			}
		}

		/// <summary>
		/// Gets or sets the pari.
		/// </summary>
		/// <value>The pari.</value>
		public string Pari
		{
			[DebuggerStepThrough]
			get
			{
				return this.pari;
			}

			[DebuggerStepThrough]
			set
			{
				this.pari = value;
			}
		}

		/// <summary>
		/// Gets or sets the index of the sari item.
		/// </summary>
		/// <value>Index of the sari item.</value>
		public string Sari
		{
			[DebuggerStepThrough]
			get
			{
				return this.sari;
			}

			[DebuggerStepThrough]
			set
			{
				this.sari = value;
			}
		}

		/// <summary>
		/// Performs the deep copy.
		/// </summary>
		/// <returns>Deep copied object.</returns>
		public object Clone()
		{
			DS clone = new DS();
			clone.pari = this.pari;
			clone.sari = this.sari;
			for (int i = 0; i < 99; i++)
			{
				clone.SetParamListEntry(i, this.paramList[i]);
			}

			return clone;
		}

		/// <summary>
		/// Compares to.
		/// </summary>
		/// <param name="other">The other.</param>
		/// <returns>0 when equals, otherwise 1</returns>
		public int CompareTo(DS other)
		{
			// A null other never returns -1, because ExceptAndThrow is expected to throw first. A
			// non-null other returns only 0 or 1, so this is an equality test rather than an
			// ordering.
			int result = -1;

			if (other != null)
			{
				result = 0;
				// The differences are rebuilt on every comparison, and Differences only reflects
				// the most recent CompareTo. Reading Differences before any comparison
				// dereferences a null builder.
				this.differences = new StringBuilder();

				if (!this.pari.Equals(other.pari, StringComparison.InvariantCultureIgnoreCase))
				{
					result = 1;
					this.differences.AppendFormat("Pari: from {0} into {1}", this.pari, other.pari);
				}

				if (!this.sari.Equals(other.sari, StringComparison.InvariantCultureIgnoreCase))
				{
					result = 1;
					if (this.differences.Length > 0)
					{
						this.differences.Append("\n");
					}

					this.differences.AppendFormat("Sari: from {0} into {1}", this.sari, other.sari);
				}

				// Entries 0 to 16 are left out of the comparison, matching WriteParamListSection,
				// which never writes them.
				for (int i = 17; i < 99; i++)
				{
					if (this.paramList[i] != other.paramList[i])
					{
						result = 1;
						if (this.differences.Length > 0)
						{
							this.differences.Append("\n");
						}

						this.differences.AppendFormat("Paramlist index = {0} from {1} into {2}", i, this.paramList[i], other.paramList[i]);
					}
				}
			}
			else
			{
				Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));
			}

			return result;
		}

		/// <summary>
		/// Sets a given default value to an entry if not set until now.
		/// </summary>
		/// <param name="index">Index of value to set.</param>
		/// <param name="defaultValue">Default value to set.</param>
		public void InitParamListEntry(ParamList index, int defaultValue)
		{
			Diag.TraceProgramFlow();
			// int.MinValue marks an entry that has not been set, so a value that is already set,
			// even 0, is kept.
			if (this.paramList[(int)index] == int.MinValue)
			{
				this.paramList[(int)index] = defaultValue;
			}
		}

		/// <summary>
		/// Initialize the object and set required default values.
		/// </summary>
		/// <param name="multiBand">The multi band data.</param>
		public void Initialize(MultiBand multiBand)
		{
			if (multiBand != null)
			{
				this.pari = string.Empty;
				this.sari = string.Empty;
				// Every entry is reset to the int.MinValue "unset" marker. Entries that get no
				// value below stay unset, and the writer skips them.
				for (int i = 0; i < 99; i++)
				{
					this.paramList[i] = int.MinValue;
				}

				InitializeParamListDefaultValues();

				// The regional carrier and power values become defaults only when the area is
				// known. Otherwise the built-in defaults remain.
				SetDefaultValue(ParamList.CountryIndex, this.country);
				if (multiBand.Area != Areas.Unknown)
				{
					SetDefaultValue(ParamList.DectCarrier1, multiBand.Carrier1);
					SetDefaultValue(ParamList.DectCarrier2, multiBand.Carrier2);
					SetDefaultValue(ParamList.RadioPower, multiBand.Power);
				}

				// This copies the defaults into the list, so it must come after the
				// SetDefaultValue calls above, or those overrides would be lost.
				this.SetParamListEntry(ParamList.DectPwrRestrict, GetDefaultValue(ParamList.DectPwrRestrict));
				this.SetParamListEntry(ParamList.DummyBearer, GetDefaultValue(ParamList.DummyBearer));
				this.SetParamListEntry(ParamList.DummyNeighborQual, GetDefaultValue(ParamList.DummyNeighborQual));
				this.SetParamListEntry(ParamList.RadioFPmaxResetTime, GetDefaultValue(ParamList.RadioFPmaxResetTime));
				this.SetParamListEntry(ParamList.FreqCorrectSpeed, GetDefaultValue(ParamList.FreqCorrectSpeed));
				this.SetParamListEntry(ParamList.DectHandoverMode, GetDefaultValue(ParamList.DectHandoverMode));
				this.SetParamListEntry(ParamList.CountryIndex, GetDefaultValue(ParamList.CountryIndex));
				this.SetParamListEntry(ParamList.FreqTableIndex, GetDefaultValue(ParamList.FreqTableIndex));
				this.SetParamListEntry(ParamList.DectCarrier1, GetDefaultValue(ParamList.DectCarrier1));
				this.SetParamListEntry(ParamList.DectCarrier2, GetDefaultValue(ParamList.DectCarrier2));
				this.SetParamListEntry(ParamList.SignalPPM, GetDefaultValue(ParamList.SignalPPM));
				this.SetParamListEntry(ParamList.InitFarID, GetDefaultValue(ParamList.InitFarID));
				this.SetParamListEntry(ParamList.DectPagingRepitions, GetDefaultValue(ParamList.DectPagingRepitions));
				// Frequency comes from the multi band data rather than from the defaults table.
				this.SetParamListEntry(ParamList.Frequency, (int)multiBand.Frequency);
				this.SetParamListEntry(ParamList.DectTrafficPwr, GetDefaultValue(ParamList.DectTrafficPwr));
				this.SetParamListEntry(ParamList.DectCrystalCorrect, GetDefaultValue(ParamList.DectCrystalCorrect));
				this.SetParamListEntry(ParamList.DectARCsearch, GetDefaultValue(ParamList.DectARCsearch));
				this.SetParamListEntry(ParamList.DectEncryptHb, GetDefaultValue(ParamList.DectEncryptHb));
				this.SetParamListEntry(ParamList.DectSearchMode, GetDefaultValue(ParamList.DectSearchMode));
				this.SetParamListEntry(ParamList.RadioPower, GetDefaultValue(ParamList.RadioPower));
				this.SetParamListEntry(ParamList.AudioSettings5to7, GetDefaultValue(ParamList.AudioSettings5to7));
				this.SetParamListEntry(ParamList.DectAutomatic, GetDefaultValue(ParamList.DectAutomatic));
				this.SetParamListEntry(ParamList.DectColdBoot, GetDefaultValue(ParamList.DectColdBoot));
				this.SetParamListEntry(ParamList.StatusLED, GetDefaultValue(ParamList.StatusLED));
				return;
			}
			else
			{
				throw new ArgumentNullException("multiBand");
			}
		}

		/// <summary>
		/// Get a parameter value from the parameterlist.
		/// </summary>
		/// <param name="index">Index of the paramter.</param>
		/// <returns>Value of the entry.</returns>
		public int ParamListEntry(int index)
		{
			int result = int.MinValue;

			Diag.TraceProgramFlow();
			// Negative indexes are not checked here and fail as an array index error. An index of
			// 99 or more is reported through Diag.Except and returns int.MinValue.
			if (index < 99)
			{
				result = this.paramList[index];
			}
			else
			{
				Diag.Except(General.Format(DataFiles.GetString("indexOutOfRange"), index));
			}

			return result;
		}

		/// <summary>
		/// Gets the index entry.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>The paramlist entry</returns>
		[DebuggerStepThrough]
		public int ParamListEntry(ParamList index)
		{
			Diag.TraceProgramFlow();
			return this.paramList[(int)index];
		}

		/// <summary>
		/// Reads the given ds.txt file.
		/// </summary>
		/// <param name="fullPath">Path and file to read.</param>
		/// <param name="pbxType">Type of the PBX.</param>
		/// <returns>True when successfull, otherwise false.</returns>
		public bool ReadFile(string fullPath, ref int pbxType)
		{
			InputFile inputFile = new InputFile();
			bool result = false;

			Diag.TraceProgramFlow(Path.GetFileName(fullPath));
			inputFile.FullPath = fullPath;
			if (inputFile.FileExists)
			{
				string[] fields;

				try
				{
					// A missing PARI section is an error only when the file is named ds. A file
					// with any other name returns false and leaves this object unchanged.
					if (inputFile.SectionPresent(PariSection))
					{
						if (inputFile.GetLineInSection(PariSection, 1, 1, out fields))
						{
							this.pari = fields[0];
						}
						else
						{
							Diag.ExceptAndThrow(General.Format("Invalid {0} section found in {1}!", PariSection, inputFile.FileName));
						}
					}
					else if (Path.GetFileNameWithoutExtension(fullPath).Equals("ds", StringComparison.InvariantCultureIgnoreCase))
					{
						Diag.ExceptAndThrow(General.Format("No {0} section found in {1}!", PariSection, inputFile.FileName));
					}
					else
					{
						return false;
					}

					if (inputFile.SectionPresent(SariSection))
					{
						if (inputFile.GetLineInSection(SariSection, 1, 1, out fields))
						{
							this.sari = fields[0];
						}
						else
						{
							Diag.ExceptAndThrow(General.Format("Invalid {0} section found in {1}!", SariSection, inputFile.FileName));
						}
					}
					else
					{
						Diag.ExceptAndThrow(General.Format("No {0} section found in {1}!", SariSection, inputFile.FileName));
					}
				}
				catch (Exception e)
				{
					// Any failure in the PARI or SARI part is wrapped with the file name and the
					// offending line.
					throw new DataFileException(inputFile.FileName, inputFile.OriginalLine, e);
				}

				// The file is opened a second time to scan the parameter list, which begins after
				// the [PARAM DEV LIST] header.
				StreamReader sr = new StreamReader(fullPath);
				try
				{
					bool afterPARAMDEVLIST = false;
					int index = int.MinValue;
					string line = string.Empty;

					int indexValue = int.MinValue;
					while ((line = sr.ReadLine()) != null)
					{
						if (afterPARAMDEVLIST)
						{
							// Loop until all lines are scanned.
							if (!line.StartsWith(";", StringComparison.InvariantCultureIgnoreCase))
							{
								// A line needs at least an index and a value. Lines with a single
								// field, and comment lines starting with ';', are skipped.
								fields = General.TrimAll(line).Split(' ');
								if (fields.GetUpperBound(0) > 0)
								{
									index = int.Parse(fields[0], System.Globalization.CultureInfo.InvariantCulture);
									indexValue = int.Parse(fields[1], System.Globalization.CultureInfo.InvariantCulture);
									// Negative indexes and negative values pass these checks. An
									// index of 99 or more, or a value above 255, throws.
									if (index >= 99)
									{
										Diag.ExceptAndThrow(General.Format("The ds.txt file contains a not existing parameter {0} with value {1}!", fields[0], fields[1]));
									}
									else if (indexValue > 255)
									{
										Diag.ExceptAndThrow(General.Format("Value {0} is out of range for parameter {1}", fields[1], fields[0]));
									}

									// Indexes above 70 raise lastEntry, so the writer also writes
									// these extra entries back out. For example, reading 85 makes
									// the writer loop from 17 to 85.
									if (index > 70)
									{
										this.lastEntry = index;
										Diag.Event(General.Format("The ds.txt file contains a (new) parameter {0} with value {1}!", fields[0], fields[1]));
									}

									this.paramList[index] = indexValue;
									switch (index)
									{
										case (int)ParamList.PbxType:
											pbxType = this.paramList[index];
											// Values above 128 drop 128 to get the PBX type. For
											// example, 130 gives 2, while 128 itself stays 128.
											if (this.paramList[index] > 128)
											{
												pbxType = this.paramList[index] - 128;
											}

											break;
										case (int)ParamList.Frequency:
											// The configured frequency always overrides the value
											// in the file.
											if (this.paramList[index] != (int)this.frequency)
											{
												Diag.Event(General.Format("Frequency update from: {0} into: {1}!", this.paramList[index], this.frequency));
												this.paramList[index] = (int)this.frequency;
											}

											break;

										default:
											break;
									}

									// The result is true only when at least one parameter line was
									// parsed. A list with only comments returns false.
									result = true;
								}
							}
						}
						else
						{
							// Skip all lines until [PARAM DEV LIST]
							afterPARAMDEVLIST = line.IndexOf(ParamSection, StringComparison.InvariantCultureIgnoreCase) >= 0;
						}
					}

					// A file without a [PARAM DEV LIST] header throws even though the PARI and
					// SARI sections were read.
					if (!afterPARAMDEVLIST)
					{
						Diag.ExceptAndThrow(General.Format("Missing {0} section in ds.txt file!", ParamSection));
					}
				}
				finally
				{
					if (sr != null)
					{
						((IDisposable)sr).Dispose();
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Resets a specific bit in an entry of the paramlist.
		/// </summary>
		/// <param name="index">Paramlist identifier.</param>
		/// <param name="bitPosition">Bitposition for selected paramater.</param>
		public void ResetBitInEntry(ParamList index, int bitPosition)
		{
			Diag.TraceProgramFlow();
			// Masking with 255 also clears every bit above bit 7. For example, clearing bit 2
			// masks with 251.
			this.paramList[(int)index] = this.paramList[(int)index] & (255 - (int)Math.Pow(2, bitPosition));
		}

		/// <summary>
		/// Creates a Base PARI-SARI-DS.txt file.
		/// </summary>
		/// <param name="fullPath">Path name for the new file.</param>
		/// <param name="name">Name of the system.</param>
		/// <param name="newSystem">Flag for new system.</param>
		/// <param name="area">PCR area code</param>
		/// <returns>True when successfull, otherwise false.</returns>
		public bool SaveFile(string fullPath, string name, bool newSystem, Areas area)
		{
			bool success = false;

			Diag.TraceProgramFlow();
			// The existing file is renamed before the new one is written.
			FileHandler.RenameCurrentFileToOld(fullPath);
			using (StreamWriter sw = new StreamWriter(fullPath))
			{
				this.WriteFileHeader(sw, name, false);
				this.WriteParamListSection(sw, newSystem, area);
				success = true;
			}

			return success;
		}

		/// <summary>
		/// Sets a specific bit in an entry of the paramlist.
		/// </summary>
		/// <param name="index">Paramlist identifier.</param>
		/// <param name="bitPosition">Bitposition for selected paramater.</param>
		public void SetBitInEntry(ParamList index, int bitPosition)
		{
			Diag.TraceProgramFlow();
			this.paramList[(int)index] = this.paramList[(int)index] | (int)Math.Pow(2, bitPosition);
		}

		/// <summary>
		/// Sets an entry in the paramlist.
		/// </summary>
		/// <param name="index">Paramlist identifier.</param>
		/// <param name="indexValue">Value to stor in entry position.</param>
		public void SetParamListEntry(int index, int indexValue)
		{
			Diag.TraceProgramFlow();
			if (index < 99)
			{
				this.paramList[index] = indexValue;
			}
			else
			{
				Diag.Except(General.Format(DataFiles.GetString("indexOutOfRange"), index));
			}
		}

		/// <summary>
		/// Sets the param list entry.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="indexValue">Index of the value.</param>
		public void SetParamListEntry(ParamList index, int indexValue)
		{
			Diag.TraceProgramFlow();
			this.paramList[(int)index] = indexValue;
		}

		/// <summary>
		/// Writes the header of the ds.txt file.
		/// </summary>
		/// <param name="tw">Text writer to write to.</param>
		/// <param name="name">Name of the system.</param>
		/// <param name="pcLess">True for an PC less config, otherwise false.</param>
		public void WriteFileHeader(TextWriter tw, string name, bool pcLess)
		{
			if (tw != null)
			{
				tw.WriteLine(PariSection);
				tw.WriteLine(General.Format(" {0}", this.pari));

				if (!pcLess)
				{
					tw.WriteLine(SariSection);
					// An empty SARI is written as FFFFFFFF.
					tw.WriteLine(General.Format(" {0}", (this.sari.Length > 0) ? this.sari : "FFFFFFFF"));

					tw.WriteLine(ParamSection);
					tw.WriteLine(General.Format("; {0} for system {1}", "ds.txt", name));
					tw.WriteLine(General.Format("; Created by {0} on {1}", General.AppExeName, DateTime.Now));
				}
				else
				{
					// The PC-less header writes no SARI section.
					tw.WriteLine(string.Empty);
					tw.WriteLine(ParamSection);
				}
			}
			else
			{
				throw new ArgumentNullException("tw");
			}
		}

		/// <summary>
		/// Writes the part [PARAM DEV LIST] of the ds.txt file.
		/// </summary>
		/// <param name="tw">Text writer to write to.</param>
		/// <param name="newSystem">Flag for new system.</param>
		/// <param name="area">PCR area code</param>
		public void WriteParamListSection(TextWriter tw, bool newSystem, Areas area)
		{
			if (tw != null)
			{
				// Only entries 17 to lastEntry are written, which is 70 unless a read file held
				// higher indexes.
				for (int i = 17; i <= this.lastEntry; i++)
				{
					bool skipDefaultValue = false;
					switch (i)
					{
						case (int)ParamList.DectPropDelayHigh:
							// Always write this value
							this.paramList[i] = 255;
							break;

						case (int)ParamList.SpecialSettings:
							if (newSystem)
							{
								// This to stop updating the callmax parameter!
								this.paramList[i] = 16;
							}

							break;

						case (int)ParamList.Frequency:
							// For Frequency, 255 counts as the default and is not written.
							skipDefaultValue = this.paramList[i] == 255;
							break;

						case (int)ParamList.AudioSettings5to7:
							// Bit 2 (audio-switching): set for EN-areas, otherwise reset
							this.InitParamListEntry(ParamList.AudioSettings5to7, GetDefaultValue(ParamList.AudioSettings5to7));
							switch (area)
							{
								case Areas.Europe:
								case Areas.Norway:
									this.SetBitInEntry(ParamList.AudioSettings5to7, 2);
									break;

								default:
									this.ResetBitInEntry(ParamList.AudioSettings5to7, 2);
									break;
							}

							if (this.ParamListEntry(ParamList.DectSyncMode) == 5)
							{
								this.SetBitInEntry(ParamList.AudioSettings5to7, 3);
							}

							skipDefaultValue = this.paramList[i] == GetDefaultValue(ParamList.AudioSettings5to7);
							break;

						case (int)ParamList.MyPari1:
						case (int)ParamList.MyPari2:
						case (int)ParamList.RadioPSCNFrequencies:
						case (int)ParamList.DectPagingType:
							// These are left out only for new systems. Existing systems keep the
							// values they have.
							skipDefaultValue = newSystem;
							break;

						case (int)ParamList.MyPari3:
						case (int)ParamList.MyPari4:
						case (int)ParamList.DectErrorPrecision:
							// Never write these values
							skipDefaultValue = true;
							break;

						default:
							skipDefaultValue = this.SkipDefaultValue(i, GetDefaultValue((ParamList)i));
							break;
					}

					// Unset entries, marked by int.MinValue, are never written.
					if (!skipDefaultValue && this.paramList[i] != int.MinValue)
					{
						tw.WriteLine(General.Format("{0} {1}", i, this.paramList[i]));
					}
				}
			}
			else
			{
				throw new ArgumentNullException("tw");
			}
		}

		/// <summary>
		/// Skips the default value: if default value for a given parameter,
		/// no value will be writen into the ds.txt file to keep the original file very small!
		/// </summary>
		/// <param name="index">Index of the parameter to set.</param>
		/// <param name="defaultValue">Default value to set.</param> 
		/// <returns>True when parameter value is default, otherwise false.</returns>
		private bool SkipDefaultValue(int index, int defaultValue)
		{
			bool skipDefaultValue = false;

			if (this.paramList[index] == defaultValue)
			{
				skipDefaultValue = true;
				Diag.Trace(Diag.TraceLevels.Lowest, General.Format(DataFiles.GetString("defaultValue"), this.paramList[index], index));
			}

			return skipDefaultValue;
		}
	}
}
