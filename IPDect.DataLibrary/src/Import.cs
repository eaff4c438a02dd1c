/*
 * Holds four path strings, each starting empty through Initialize, which the constructor calls and
 * which can be called again to reset them. Clone builds a fresh instance and copies the four
 * values into it. CompareTo checks whether two instances hold the same four paths, ignoring case.
 */
using System;
using IPDect.CommonLibrary;

namespace IPDect.DataLibrary
{
	public class Import : IComparable<Import>, ICloneable
	{
		public Import()
		{
			Initialize();
		}

		#region Properties

		public string DapFirmwareFullPath
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return dapFirmwareFullPath;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				dapFirmwareFullPath = value;
			}
		}

		public string FenvavelDataFullPath
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return fenvavelDataFullPath;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				fenvavelDataFullPath = value;
			}
		}

		public string RpnAdmFullPath
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return rpnAdmFullPath;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				rpnAdmFullPath = value;
			}
		}

		public string SMFullPath
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return smFullPath;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				smFullPath = value;
			}
		}

		#endregion Properties

		#region ICloneable Members

		public Object Clone()
		{
			// The constructor runs Initialize first, and each field is then overwritten. Because
			// strings are immutable, sharing the references is enough.
			Import clone = new Import();
			clone.dapFirmwareFullPath = dapFirmwareFullPath;
			clone.fenvavelDataFullPath = fenvavelDataFullPath;
			clone.rpnAdmFullPath = rpnAdmFullPath;
			clone.smFullPath = smFullPath;
			return clone;
		}
		#endregion ICloneable Members

		public int CompareTo(Import other)
		{
			// This stays -1 only on the null path, if Diag.ExceptAndThrow returns.
			int returnValue = -1;
			if (other != null)
			{
				// All four paths must match, ignoring case, so "C:\A.bin" equals "c:\a.BIN". Any
				// single difference gives 1, so the result tells equal from different but gives no
				// ordering.
				if (other.dapFirmwareFullPath.Equals(dapFirmwareFullPath, StringComparison.InvariantCultureIgnoreCase) &&
					other.fenvavelDataFullPath.Equals(fenvavelDataFullPath, StringComparison.InvariantCultureIgnoreCase) &&
					other.rpnAdmFullPath.Equals(rpnAdmFullPath, StringComparison.InvariantCultureIgnoreCase) &&
					other.smFullPath.Equals(smFullPath, StringComparison.InvariantCultureIgnoreCase)
					)
				{
					returnValue = 0;
				}
				else
				{
					returnValue = 1;
				}
			}
			else
			{
				Diag.ExceptAndThrow(DataFiles.GetString("otherIsNull"));
			}
			return returnValue;
		}

		public void Initialize( )
		{
			// Empty rather than null, so a fresh instance can be compared without calling Equals
			// on a null field.
			dapFirmwareFullPath = String.Empty;
			fenvavelDataFullPath = String.Empty;
			rpnAdmFullPath = String.Empty;
			smFullPath = String.Empty;
		}

		#region Private Fields

		private string dapFirmwareFullPath;
		private string fenvavelDataFullPath;
		private string rpnAdmFullPath;
		private string smFullPath;

		#endregion Private Fields
	}
}
