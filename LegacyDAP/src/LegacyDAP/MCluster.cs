/*
 * Wraps a native cluster block of 4261840 bytes. It holds 1023 DAP records of 68 bytes each
 * starting at offset 8, then a matrix of 16-bit signal values with one row per RPN, then two
 * threshold ints. Most methods just pass m_Cluster to Module1 routines. VisibleRadio and the
 * threshold properties read the block directly.
 */
using System;

namespace LegacyDAP {
	public partial class MCluster {
		private const int RadiosOffset = 8;
		private const int SnrMatrixOffset = 69572;
		private const int SnrRowSize = 2046;
		private const int ThresholdRssiOffset = 4255688;
		private const int ThresholdPhaseDiffOffset = 4255692;

		protected unsafe void SetDAPArray(MDAP[] DAPArray) {
			int i;
			int a;
			// Each MDAP is pointed at its record inside the cluster rather than at a block of its
			// own. Record i sits at 8 + 68*i (for example, 144 for i = 2), and the last record
			// ends at 69572, where the matrix begins. DAPArray needs at least 1023 non-null
			// elements.
			for (i = 0, a = 0; i < MDAP.NumDapsConst; i++, a += 68) {
				DAPArray[i].Dap = (CDAP*) ((byte*) m_Cluster + RadiosOffset + a);
			}
		}

		public unsafe MCluster() {
			CCluster* cluster = (CCluster*) Module1.@new(4261840u);
			try {
				if (cluster != null) {
					m_Cluster = Module1.ConstructCluster(cluster);
				}
				else {
					m_Cluster = null;
				}
			}
			catch {
				Module1.DeleteBlock(cluster);
				throw;
			}
		}

		public unsafe void RadiosWithProblems() {
			Module1.RadiosWithProblems(m_Cluster);
		}

		public unsafe void BuildNewCluster(int RPN) {
			Module1.BuildNewCluster(m_Cluster, RPN);
		}

		public unsafe void ClearDAPArray(bool EntireTable) {
			Module1.InitializeClusters(m_Cluster, EntireTable);
		}

		public unsafe void ColorTree(int RPN) {
			Module1.ResolveClusterChain(m_Cluster, RPN);
		}

		public unsafe int CalcBestMaster(int RPN) {
			return Module1.CalcBestMaster(m_Cluster, RPN);
		}

		public unsafe int VisibleRadio(int RPN) {
			int iIndex = 0;
			// Each row is 2046 bytes, that is 1023 shorts, one per radio.
			short* pdap = (short*) ((byte*) m_Cluster + SnrMatrixOffset + RPN * SnrRowSize);

			// Returns the index of the first radio whose value reaches ThresholdRSSI, or 1023 when
			// none does.
			while ((iIndex < MDAP.NumDapsConst) && ((int) pdap[iIndex] < ThresholdRSSI)) {
				iIndex++;
			}

			if (iIndex < MDAP.NumDapsConst) {
				return iIndex;
			}
			return MDAP.NumDapsConst;
		}

		public unsafe int NextVisibleRadio(int RPN, int start) {
			return Module1.FindNextCluster(m_Cluster, RPN, start);
		}

		public unsafe int ThresholdRSSI {
			get { return *(int*) ((byte*) m_Cluster + ThresholdRssiOffset); }
			set { *(int*) ((byte*) m_Cluster + ThresholdRssiOffset) = value; }
		}

		public unsafe int ThresholdPhaseDiff {
			get { return *(int*) ((byte*) m_Cluster + ThresholdPhaseDiffOffset); }
			set { *(int*) ((byte*) m_Cluster + ThresholdPhaseDiffOffset) = value; }
		}

		public void Dispose() {
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		public unsafe CCluster* m_Cluster = null; // only exposed so I can write the legacy UI wrapper
	}
}
