/*
 * Wraps one 68-byte native DAP record. The record is either allocated by the constructor or, after
 * MCluster.SetDAPArray, located inside a cluster block. Configure fills the identity fields and
 * marks the record initialized. The other properties each read or write a single field at a fixed
 * offset, and most of them are read-only.
 */
using System;
using NativeInterop;

namespace LegacyDAP {
	public partial class MDAP {
		private const int InitializedOffset = 4;
		private const int LocationInitOffset = 5;
		private const int IconOffset = 8;
		private const int RpnOffset = 12;
		private const int LevelOffset = 16;
		private const int ClusterMasterOffset = 20;
		private const int LocalMasterOffset = 24;
		private const int FloorOffset = 32;
		private const int XPositionOffset = 36;
		private const int YPositionOffset = 40;
		private const int LocationInfoOffset = 52;

		public unsafe MDAP() {
			// A failed allocation leaves Dap null. If ConstructDap throws, the block is freed and
			// the exception is rethrown.
			CDAP* dap = (CDAP*) Module1.@new(68u);
			try {
				if (dap != null) {
					Dap = Module1.ConstructDap(dap);
				}
				else {
					Dap = null;
				}
			}
			catch {
				Module1.DeleteBlock(dap);
				throw;
			}
		}

		/// <summary>
		/// Writes RPN, level and both master fields first and sets the Initialized flag last.
		/// </summary>
		public unsafe void Configure(int rpn, int lvl, int clstr_mstr, int lcl_mstr) {
			*(int*) ((byte*) Dap + RpnOffset) = rpn;
			*(int*) ((byte*) Dap + LevelOffset) = lvl;
			*(int*) ((byte*) Dap + ClusterMasterOffset) = clstr_mstr;
			*(int*) ((byte*) Dap + LocalMasterOffset) = lcl_mstr;
			*(bool*) ((byte*) Dap + InitializedOffset) = true;
		}

		public unsafe bool Initialized {
			// The getter reads the raw byte, so any nonzero value counts as true, while the setter
			// stores a bool.
			get { return *((byte*) Dap + InitializedOffset) != 0; }
			
			set { *(bool*) ((byte*) Dap + InitializedOffset) = value; }
		}

		public unsafe int Level {
			get { return *(int*) ((byte*) Dap + LevelOffset); }
		}

		public unsafe int RPN {
			get { return *(int*) ((byte*) Dap + RpnOffset); }
		}

		public unsafe int LocalMaster {
			get { return *(int*) ((byte*) Dap + LocalMasterOffset); }
		}

		public static int NumDapsConst {
			// This count equals the number of records in a cluster and the number of shorts in
			// each row of the cluster's signal matrix.
			get { return 1023; }
		}

		public unsafe int Icon {
			get { return *(int*) ((byte*) Dap + IconOffset); }
			set { *(int*) ((byte*) Dap + IconOffset) = value; }
		}

		public unsafe int Floor {
			get { return *(int*) ((byte*) Dap + FloorOffset); }
		}

		public unsafe int XPosition {
			get { return *(int*) ((byte*) Dap + XPositionOffset); }
		}

		public unsafe int YPosition {
			get { return *(int*) ((byte*) Dap + YPositionOffset); }
		}

		public unsafe String LocationInfo {
			get {
				String str = new string(Module1.GetBufferChars((NativeCharBuffer*) ((byte*) Dap + LocationInfoOffset)));
				return str;
			}
		}

		public unsafe bool LocationInit {
			get { return *((byte*) Dap + LocationInitOffset) != 0; }
		}

		public void Dispose() {
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		public unsafe CDAP* Dap = null; // only exposed so I can write the legacy UI wrapper
	}
}
