using System;
using System.Text;
using NativeInterop;

namespace LegacyDAP {
	public partial class MDAP {
		private const int InfoOffset = 64;

		/// <summary>
		/// The DAP's details: its numbers, then the notes added since the last ClearDAPArray.
		/// </summary>
		public unsafe String show() {
			String str = String.Format("RPN = {0:x}\r\nLevel = {1}\r\nCluster master = {2:x}\r\nLocal master = {3:x}\r\n",
				RPN, Level, *(int*) ((byte*) Dap + ClusterMasterOffset), LocalMaster);
			return str + new string(Module1.GetBufferChars((NativeCharBuffer*) ((byte*) Dap + InfoOffset)));
		}

		public unsafe void AddInfoString(String info) {
			NativeCharBuffer* buffer = (NativeCharBuffer*) ((byte*) Dap + InfoOffset);
			Module1.AssignBuffer(buffer, new string(Module1.GetBufferChars(buffer)) + info);
		}

		/// <summary>
		/// The DAP's place in the location plan, as the location loader writes it. LocationInit is
		/// set last, as Configure sets Initialized.
		/// </summary>
		public unsafe void SetLocation(int floor, int x, int y, String info) {
			*(int*) ((byte*) Dap + FloorOffset) = floor;
			*(int*) ((byte*) Dap + XPositionOffset) = x;
			*(int*) ((byte*) Dap + YPositionOffset) = y;
			Module1.AssignBuffer((NativeCharBuffer*) ((byte*) Dap + LocationInfoOffset), info);
			*(bool*) ((byte*) Dap + LocationInitOffset) = true;
		}

		/// <summary>
		/// Frees nothing: after SetDAPArray, Dap points into the cluster's memory.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
		}
	}

	public partial class MCluster {
		private const int PhaseDiffMatrixOffset = 2162630;

		/// <summary>
		/// One line for each radio that this RPN hears at ThresholdRSSI or above: its RPN, the RSSI
		/// and the phase difference.
		/// </summary>
		public unsafe String ShowRSIIandPhaseDiff(int RPN) {
			StringBuilder sb = new StringBuilder();
			short* prssi = (short*) ((byte*) m_Cluster + SnrMatrixOffset + RPN * SnrRowSize);
			short* pphase = (short*) ((byte*) m_Cluster + PhaseDiffMatrixOffset + RPN * SnrRowSize);

			for (int i = VisibleRadio(RPN); i < MDAP.NumDapsConst; i = NextVisibleRadio(RPN, i)) {
				sb.AppendFormat("RPN {0:x}: RSSI = {1}, phase diff = {2}\r\n", i, prssi[i], pphase[i]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Frees nothing: after SetCluster, m_Cluster points into the building's memory.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
		}
	}

	public partial class MBuilding {
		/// <summary>
		/// The building owns its block; its clusters must not be used after this.
		/// </summary>
		protected virtual unsafe void Dispose(bool disposing) {
			Module1.DeleteBlock(m_Building);
			m_Building = null;
		}
	}
}
