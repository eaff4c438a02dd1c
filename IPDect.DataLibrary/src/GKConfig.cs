/*
 * Keeps up to 40 gatekeeper entries as parallel arrays, where one index across the five arrays
 * forms one entry and an empty IP address marks an unused slot. ReadSection fills slots from the
 * [GK] section of an input file, and WriteSection writes them back in the same field layout.
 * RemoveDuplicates blanks repeated entries in place. UpdateData compacts the used slots to the
 * front, keeps at most one entry that has only an IP and port, and moves that entry last.
 * CompareTo and CalculateHashCode look at every slot, ignoring case in strings.
 */
namespace IPDect.DataLibrary {
	using System;
	using System.IO;
	using System.Globalization;
	using System.Text;
	using System.Windows.Forms;
	using IPDect.CommonLibrary;

	/// <summary>
	/// A class to store configuration info of gatekeepers.
	/// This is a separate class so several GK config classes may be used to store and compare data.
	/// </summary>
	public class GKConfig : FileHelper, IComparable<GKConfig>, ICloneable {
		/// <summary>
		/// Count of used entries, set by ReadSection and UpdateData and bounding RemoveDuplicates
		/// and Swap; getters, setters, comparison and writing work on all 40 slots regardless.
		/// </summary>
		private int nbrOfGks;
		/// <summary>
		/// Slot n of each array holds one field of entry n; Initialize sets strings to empty,
		/// pbxType to int.MinValue meaning no PBX type, and port to 0.
		/// </summary>
		private string[] dnrPrefix = new string[MaxNbrOfGks];
		private string[] domain = new string[MaxNbrOfGks];
		private string[] ipAddress = new string[MaxNbrOfGks];
		private int[] pbxType = new int[MaxNbrOfGks];
		private int[] port = new int[MaxNbrOfGks];

		public const int GKFirstIdx = 0;
		public const int GKLastIdx = MaxNbrOfGks - 1;
		public const int GKSecondIdx = 1;
		public const int MaxNbrOfGks = 40;
		internal const string SectionGk = "[GK]";

		/// <summary>
		/// Default constructor.
		/// </summary>
		public GKConfig() {
			Initialize();
		}

		public int NbrOfGks
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return nbrOfGks;
			}

			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				nbrOfGks = value;
			}
		}

		/// <summary>
		/// Calculates hash code based on all of the individual config items.
		/// </summary>
		/// <returns>The hashcode.</returns>
		public int CalculateHashCode() {
			// Uses the content of all slots, with strings compared the same way as in CompareTo.
			int hash = nbrOfGks;
			// Unchecked lets the multiply-by-31 accumulation wrap on overflow instead of throwing;
			// unused slots feed in too, so configurations equal under CompareTo give equal hashes.
			unchecked {
				for (int iLoop = GKFirstIdx; iLoop <= GKLastIdx; ++iLoop) {
					hash = hash * 31 + StringComparer.InvariantCultureIgnoreCase.GetHashCode(dnrPrefix[iLoop]);
					hash = hash * 31 + StringComparer.InvariantCultureIgnoreCase.GetHashCode(domain[iLoop]);
					hash = hash * 31 + StringComparer.InvariantCultureIgnoreCase.GetHashCode(ipAddress[iLoop]);
					hash = hash * 31 + pbxType[iLoop];
					hash = hash * 31 + port[iLoop];
				}
			}
			return hash;
		}

		public object Clone() {
			// The constructor gives the clone its own arrays, and every slot is then overwritten;
			// only the string references are shared.
			GKConfig clone = new GKConfig();

			// Copy the number of gatekeepers as well.
			clone.nbrOfGks = this.nbrOfGks;

			for (int iLoop = 0; iLoop < MaxNbrOfGks; ++iLoop) {
				clone.dnrPrefix[iLoop] = dnrPrefix[iLoop];
				clone.domain[iLoop] = domain[iLoop];
				clone.ipAddress[iLoop] = ipAddress[iLoop];
				clone.pbxType[iLoop] = pbxType[iLoop];
				clone.port[iLoop] = port[iLoop];
			}
			return clone;
		}

		public int CompareTo(GKConfig other) {
			// Only equality is decided: any difference in count or in any slot returns 1, never
			// -1, so this cannot order configurations.
			int result = -1;

			if (other != null) {
				if (nbrOfGks != other.nbrOfGks) {
					return 1;
				}

				for (int iLoop = GKFirstIdx; iLoop <= GKLastIdx; ++iLoop) {
					if (!dnrPrefix[iLoop].Equals(other.dnrPrefix[iLoop], StringComparison.InvariantCultureIgnoreCase) || !domain[iLoop].Equals(
							other.domain[iLoop], StringComparison.InvariantCultureIgnoreCase)
					   || !ipAddress[iLoop].Equals(other.ipAddress[iLoop], StringComparison.InvariantCultureIgnoreCase) || pbxType[iLoop] != other.pbxType[iLoop]
					   || port[iLoop] != other.port[iLoop]) {
						return 1;
					}
				}
				return 0;
			}

			// A null argument goes to Diag.ExceptAndThrow; if control comes back, -1 is returned.
			Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));

			return result;
		}

		/// <summary>
		/// Valid indexes are 0 to 39 whatever nbrOfGks is; anything else throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public string GetDnrPrefix(int index) {
			if (index >= 0 && index <= GKLastIdx) {
				return dnrPrefix[index];
			} else {
				throw new ArgumentOutOfRangeException("index");
			}
		}

		public string GetDomain(int index) {
			if (index >= 0 && index <= GKLastIdx) {
				return domain[index];
			} else {
				throw new ArgumentOutOfRangeException("index");
			}
		}

		public string GetIPAddress(int index) {
			if (index >= 0 && index <= GKLastIdx) {
				return ipAddress[index];
			} else {
				throw new ArgumentOutOfRangeException("index");
			}
		}

		public int GetPbxType(int index) {
			if (index >= 0 && index <= GKLastIdx) {
				return pbxType[index];
			} else {
				throw new ArgumentOutOfRangeException("index");
			}
		}

		public int GetPort(int index) {
			if (index >= 0 && index <= GKLastIdx) {
				return port[index];
			} else {
				throw new ArgumentOutOfRangeException("index");
			}
		}

		public void Initialize() {
			nbrOfGks = 0;
			for (int iLoop = 0; iLoop <= GKLastIdx; ++iLoop) {
				dnrPrefix[iLoop] = string.Empty;
				domain[iLoop] = string.Empty;
				ipAddress[iLoop] = string.Empty;
				pbxType[iLoop] = int.MinValue;
				port[iLoop] = 0;
			}
		}

		/// <summary>
		/// Removes duplicate gatekeeper entries.
		/// </summary>
		/// <returns>Details of removed duplicates. To be used in a logfile.</returns>
		public string RemoveDuplicates() {
			StringBuilder duplicateDetails = new StringBuilder();


			// Each pair of slots within the first nbrOfGks is compared, and entries with an empty
			// IP never match. A later duplicate is blanked in place, so the count and the gap
			// remain until UpdateData compacts them. Reported indexes are 1-based: equal slots 0
			// and 2 give "Index=3 same as 1".
			for (int iLoop = 0; iLoop < this.nbrOfGks; ++iLoop) {
				for (int iLoop2 = iLoop + 1; iLoop2 < this.nbrOfGks; ++iLoop2) {
					if (ipAddress[iLoop].Length > 0 && ipAddress[iLoop2].Length > 0 && ipAddress[iLoop].Equals(ipAddress[iLoop2], StringComparison.InvariantCultureIgnoreCase) &&
							dnrPrefix[iLoop].Equals(dnrPrefix[iLoop2], StringComparison.InvariantCultureIgnoreCase) &&
							domain[iLoop].Equals(domain[iLoop2], StringComparison.InvariantCultureIgnoreCase) && pbxType[iLoop] == pbxType[iLoop2] && port[iLoop] == port[iLoop2]) {
						duplicateDetails.AppendFormat("Index={0} same as {1}: IP={2} port={3} prefix=\"{4}\" pbx={5} domain=\"{6}\"\n",
													  iLoop2 + 1, iLoop + 1, ipAddress[iLoop2], port[iLoop2], dnrPrefix[iLoop2]
													  , pbxType[iLoop2] == int.MinValue ? "\"\"" : pbxType[iLoop2].ToString(CultureInfo.InvariantCulture), domain[iLoop2]);

						// Remove the duplicated config.
						this.dnrPrefix[iLoop2] = String.Empty;
						this.domain[iLoop2] = String.Empty;
						this.ipAddress[iLoop2] = String.Empty;
						this.pbxType[iLoop2] = Int32.MinValue;
						this.port[iLoop2] = 0;
					}
				}
			}

			return duplicateDetails.ToString();

		}

		public void SetDnrPrefix(int index, string prefix) {
			if (index >= 0 && index <= GKLastIdx) {
				if (prefix != null) {
					dnrPrefix[index] = prefix;
				} else {
					throw new ArgumentNullException("prefix");
				}
			} else {
				throw new ArgumentOutOfRangeException("index");
			}
		}

		public void SetDomain(int index, string dom) {
			if (index >= 0 && index <= GKLastIdx) {
				if (dom != null) {
					domain[index] = dom;
				} else {
					throw new ArgumentNullException("dom");
				}
			} else {
				throw new ArgumentOutOfRangeException("index");
			}
		}

		/// <summary>
		/// Set the IP address in a gatekeeper.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="ip">The IP address.</param>
		public void SetIPAddress(int index, string ip) {
			if (index >= 0 && index <= GKLastIdx) {
				if (ip != null) {
					ipAddress[index] = ip;
				} else {
					throw new ArgumentNullException("ip");
				}
			} else {
				throw new ArgumentOutOfRangeException("index");
			}
		}

		public void SetPbxType(int index, int pbx) {
			if (index >= 0 && index <= GKLastIdx) {
				// Any value up to 12 is stored, including int.MinValue, which clears the type;
				// larger values throw.
				if (pbx <= 12) {
					pbxType[index] = pbx;
				} else {
					throw new ArgumentNullException("pbx");
				}
			} else {
				throw new ArgumentOutOfRangeException("index");
			}
		}

		public void SetPort(int index, int portNbr) {
			if (index >= 0 && index <= GKLastIdx) {
				// Values below 65535 are stored, negatives included; 65535 and above throw.
				if (portNbr < 65535) {
					port[index] = portNbr;
				} else {
					throw new ArgumentNullException("portNbr");
				}
			} else {
				throw new ArgumentOutOfRangeException("index");
			}
		}

		public void Swap(int index1, int index2) {
			// Both indexes must differ and be below nbrOfGks; otherwise nothing happens, which
			// UpdateData relies on when it has no entry to move.
			if (index1 >= 0 && index1 < nbrOfGks && index2 >= 0 && index2 < nbrOfGks && index1 != index2) {
				General.Swap<string>(ref dnrPrefix[index1], ref dnrPrefix[index2]);
				General.Swap<string>(ref domain[index1], ref domain[index2]);
				General.Swap<string>(ref ipAddress[index1], ref ipAddress[index2]);
				General.Swap<int>(ref pbxType[index1], ref pbxType[index2]);
				General.Swap<int>(ref port[index1], ref port[index2]);
			}
		}

		/// <summary>
		/// Updates GK data by removing any unused gatekeeper entries.
		/// </summary>
		public void UpdateData() {
			int destIndex = 0;
			int pbxIdx = Int32.MinValue;
			int i = 0;

			// First pass: i counts slots with an IP. An entry with an IP but no prefix, domain or
			// PBX type is the plain entry; the first is remembered in pbxIdx, and later ones are
			// blanked and uncounted.
			for (int iLoop = 0; iLoop < MaxNbrOfGks; ++iLoop) {
				if (!String.IsNullOrEmpty(ipAddress[iLoop])) {
					i++;
					if (dnrPrefix[iLoop].Length == 0 && domain[iLoop].Length == 0 && pbxType[iLoop] == Int32.MinValue) {
						if (pbxIdx == Int32.MinValue) {
							pbxIdx = iLoop;
							pbxType[iLoop] = int.MinValue;
						} else {
							// Means that there are more than 1 gks that are "Not PBX", nuke 2nd one
							dnrPrefix[iLoop] = String.Empty;
							domain[iLoop] = String.Empty;
							ipAddress[iLoop] = String.Empty;
							pbxType[iLoop] = Int32.MinValue;
							port[iLoop] = 0;
							i--;
						}
					}
				}
			}

			// The count is set before the final Swap, because Swap ignores indexes at or above
			// nbrOfGks.
			this.nbrOfGks = i;

			// Re-order the remaining entries.
			for (int iLoop = 0; iLoop < MaxNbrOfGks; ++iLoop) {
				// Used entries move down in their original order, and pbxIdx follows the plain
				// entry to its new slot.
				if (!String.IsNullOrEmpty(ipAddress[iLoop])) {
					if (iLoop == pbxIdx) {
						pbxIdx = destIndex;
					}
					dnrPrefix[destIndex] = dnrPrefix[iLoop];
					domain[destIndex] = domain[iLoop];
					ipAddress[destIndex] = ipAddress[iLoop];
					pbxType[destIndex] = pbxType[iLoop];
					port[destIndex] = port[iLoop];
					++destIndex;
				}
			}

			// Clear the entries left behind after re-ordering.
			for (int iLoop = destIndex; iLoop < MaxNbrOfGks; ++iLoop) {
				dnrPrefix[iLoop] = String.Empty;
				domain[iLoop] = String.Empty;
				ipAddress[iLoop] = String.Empty;
				pbxType[iLoop] = Int32.MinValue;
				port[iLoop] = 0;
			}

			// Example: plain slot 0, prefixed slot 1 and plain slot 3 give i=2 once slot 3 is
			// blanked; compaction leaves the plain entry at 0, and the swap moves it to 1. With no
			// plain entry, pbxIdx stays int.MinValue and Swap does nothing.
			if (pbxIdx != (i - 1)) {
				// The PBX entry not at the end -> need to swap it to the end
				Swap(pbxIdx, i - 1);
			}
		}

		/// <summary>
		/// Write the gatekeeper section.
		/// </summary>
		/// <param name="tw">An open stream.</param>
		/// <param name="pbx">The pbx type for context defaulting.</param>
		public void WriteSection(TextWriter tw, int pbx) {
			if (tw != null) {
				tw.WriteLine(FormatSection(SectionGk, "Start gatekeeper address section"));

				for (int iLoop = GKFirstIdx; iLoop <= GKLastIdx; ++iLoop) {
					StringBuilder output = new StringBuilder();

					if (ipAddress[iLoop].Length > 0) // Only write valid IP address to file; the first empty one ends the list.
					{
						// Fields are space-separated: IP, port, a literal 0 that ReadSection
						// skips, prefix, PBX value, domain; the later fields appear only when the
						// prefix is non-empty.
						output.AppendFormat("{0} {1}", ipAddress[iLoop], port[iLoop]);

						if (dnrPrefix[iLoop].Length > 0) {
							output.AppendFormat(" 0 {0}", dnrPrefix[iLoop]);

							if (pbxType[iLoop] != Int32.MinValue) {
								output.AppendFormat(" {0}", General.GetPbxTypeValue(pbxType[iLoop]));
							}

							if (!String.IsNullOrEmpty(domain[iLoop])) {
								// A domain must stay in the sixth field, so an unset PBX type is
								// filled from the pbx argument first: prefix 9, no type, domain x
								// and pbx 3 write IP, port, 0, 9, the General.GetPbxTypeValue
								// result for 3, then x.
								if (pbxType[iLoop] == Int32.MinValue) {
									output.AppendFormat(" {0}", General.GetPbxTypeValue(pbx));
								}

								output.AppendFormat(" {0}", domain[iLoop]);
							}
						}
						tw.WriteLine(output.ToString());
					} else {
						break;
					}
				}
			} else {
				throw new ArgumentNullException("tw");
			}
		}

		/// <summary>
		/// Reads the gatekeeper configuration from a data file.
		/// </summary>
		/// <param name="inputFile">the file.</param>
		internal void ReadSection(InputFile inputFile) {
			if (inputFile != null) {
				string[] data;

				if (inputFile.SectionPresent(SectionGk)) {
					int index = 0;

					// The count restarts from zero, but slots are not cleared first, so fields
					// missing from a shorter line keep whatever the slot held before.
					nbrOfGks = 0;
					// Lines are requested by 1-based position until GetLineInSection returns
					// false, and each line counts as one gatekeeper.
					while (inputFile.GetLineInSection(SectionGk, index + 1, 2, out data)) {
						nbrOfGks++;

						for (int iloop = 0; iloop <= data.GetUpperBound(0); ++iloop) {
							switch (iloop) {
								case 0:
									ipAddress[index] = data[0];
									break;

								case 1:
									// Int32.Parse throws FormatException on a non-numeric port or
									// PBX field.
									port[index] = Int32.Parse(data[1], CultureInfo.InvariantCulture);
									break;

								case 3:
									dnrPrefix[index] = data[3];
									break;

								case 4:
									pbxType[index] = Int32.Parse(data[4], CultureInfo.InvariantCulture);
									break;

								case 5:
									domain[index] = data[5];
									break;

								default:
									break;
							}
						}
						index++;
					}
					return;
				}
				// A missing [GK] section throws KeyNotFoundException rather than leaving an empty
				// configuration.
				throw new System.Collections.Generic.KeyNotFoundException(SectionGk);
			}
			throw new ArgumentNullException("inputFile");
		}
	}
}
