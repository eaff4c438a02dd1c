/*
 * Wraps one native building block of 8530912 bytes, reading and writing its fields at fixed byte
 * offsets from m_Building. The block holds two cluster-sized regions: a master region at offset 12
 * and a compare region at offset 4261852. SetCluster and SetCompareCluster hand these regions to
 * MCluster wrappers. Location text is copied out of character buffers into managed strings.
 */
using System;
using NativeInterop;

namespace LegacyDAP {
	public partial class MBuilding {
		private const int CellarsOffset = 4;
		private const int NbrOfFloorsOffset = 8;
		private const int MasterClusterOffset = 12;
		private const int CompareClusterOffset = 4261852;
		private const int LocationInfoOffset = 8523700;
		private const int LocationFileMissingOffset = 8523704;

		public unsafe MBuilding() {
			// If construction throws, the raw block is freed and the exception is rethrown. A null
			// allocation leaves m_Building null.
			CBuilding* building = (CBuilding*) Module1.@new(8530912u);
			try {
				if (building != null) {
					m_Building = Module1.ConstructBuilding(building);
				}
				else {
					m_Building = null;
				}
			}
			catch {
				Module1.DeleteBlock(building);
				throw;
			}
		}

		public unsafe void ClearBuilding() {
			Module1.ResetBuilding(m_Building);
		}

		public unsafe String LocationInfo {
			get {
				// The buffer's characters are copied into a new managed string, so later changes
				// to the native buffer do not show up in the returned value.
				String str = new string(Module1.GetBufferChars((NativeCharBuffer*) ((byte*) m_Building + LocationInfoOffset)));
				return str;
			}
		}

		public unsafe int NbrOfFloors {
			get { return *(int*) ((byte*) m_Building + NbrOfFloorsOffset); }
			set { *(int*) ((byte*) m_Building + NbrOfFloorsOffset) = value; }
		}

		public unsafe int Cellars {
			get { return *(int*) ((byte*) m_Building + CellarsOffset); }
			set { *(int*) ((byte*) m_Building + CellarsOffset) = value; }
		}

		/// <summary>
		/// The cluster's own block is freed and it borrows memory inside this building, so it must
		/// not be used after the building is freed.
		/// </summary>
		protected unsafe void SetCluster(MCluster cluster) {
			Module1.DeleteBlock(cluster.m_Cluster);
			cluster.m_Cluster = (CCluster*) ((byte*) m_Building + MasterClusterOffset);
		}

		protected unsafe void SetCompareCluster(MCluster cluster) {
			Module1.DeleteBlock(cluster.m_Cluster);
			// The compare region starts 4261840 bytes after the master region, which is the size
			// MCluster allocates, so the two regions sit back to back.
			cluster.m_Cluster = (CCluster*) ((byte*) m_Building + CompareClusterOffset);
		}

		protected unsafe String LocationFileMissing {
			get {
				String str = new string(Module1.GetBufferChars((NativeCharBuffer*) ((byte*) m_Building + LocationFileMissingOffset)));
				return str;
			}
		}

		public void Dispose() {
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		public String StringInfo;
		public int Size;
		private unsafe CBuilding* m_Building = null;
	}
}
