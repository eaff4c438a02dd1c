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
				RPN, Level, ClusterMaster, LocalMaster);
			return str + new string(Module1.GetBufferChars((NativeCharBuffer*) ((byte*) Dap + InfoOffset)));
		}

		public unsafe int ClusterMaster {
			get { return *(int*) ((byte*) Dap + ClusterMasterOffset); }
		}

		public unsafe void AddInfoString(String info) {
			Module1.AppendToBuffer((NativeCharBuffer*) ((byte*) Dap + InfoOffset), info);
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
			short* prssi = RssiRow(RPN);
			short* pphase = PhaseDiffRow(RPN);

			for (int i = VisibleRadio(RPN); i < MDAP.NumDapsConst; i = NextVisibleRadio(RPN, i)) {
				sb.AppendFormat("RPN {0:x}: RSSI = {1}, phase diff = {2}\r\n", i, prssi[i], pphase[i]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// One radio's rows of the RSSI and phase difference grids as heard by no other radio:
		/// RSSI 0, phase difference 256.
		/// </summary>
		public unsafe void ClearVisibility(int RPN) {
			short* prssi = RssiRow(RPN);
			short* pphase = PhaseDiffRow(RPN);
			for (int i = 0; i < MDAP.NumDapsConst; i++) {
				prssi[i] = 0;
				pphase[i] = 256;
			}
		}

		/// <summary>
		/// Radio RPN hears radio other at this RSSI and phase difference.
		/// </summary>
		public unsafe void SetVisibility(int RPN, int other, short rssi, short phaseDiff) {
			RssiRow(RPN)[other] = rssi;
			PhaseDiffRow(RPN)[other] = phaseDiff;
		}

		private unsafe short* RssiRow(int RPN) {
			return (short*) ((byte*) m_Cluster + SnrMatrixOffset + RPN * SnrRowSize);
		}

		private unsafe short* PhaseDiffRow(int RPN) {
			return (short*) ((byte*) m_Cluster + PhaseDiffMatrixOffset + RPN * SnrRowSize);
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
