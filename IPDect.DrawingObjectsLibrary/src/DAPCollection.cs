/*
 * Holds daps in an ArrayList, where Rpn acts as the key. Add allows one dap per Rpn, and the int
 * and hex-string indexers look up by Rpn, not by position. Their setters drop the dap matching the
 * key and then append the value. Add, both indexer setters and the IList indexer setter all pass
 * through AddDAP, which raises DapAdded with the dap as sender. Several IList members read their
 * int argument as an Rpn: the IList indexer, IndexOf and RemoveAt. Nothing in the collection
 * updates LastDapAdded when a dap is added.
 */
using System;
using System.Collections;
using System.Globalization;
using IPDect.CommonLibrary;
namespace IPDect.DrawingObjectsLibrary
{
	/// <summary>
	/// Summary description for DAPCollection.
	/// </summary>
	public class DapCollection: IList
	{
		ArrayList daps;
		Dap lastDapAdded;

		
		public DapCollection()
		{
			daps = new ArrayList();
		}

		
		
		public int Count
		{
			get
			{
				return daps.Count;
			}
		}

		

		public bool IsFixedSize
		{
			get
			{
				return daps.IsFixedSize;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return daps.IsSynchronized;
			}
		}

		public Dap LastDapAdded
		{
			get
			{
				return lastDapAdded;
			}
			set
			{
				if (lastDapAdded != value)
				{
					lastDapAdded = value;
				}
			}
		}

		public object SyncRoot
		{
			get
			{
				return daps.SyncRoot;
			}
		}

		object IList.this[int index]
		{
			get
			{
				// The index is passed to the Rpn indexer, so list[2] returns the dap whose Rpn is
				// 2, not the third item, or null if there is none.
				return this[index];

			}
			set
			{
				if (value.GetType() == typeof(Dap))
				{
					// The index argument is ignored; the dap is stored under its own Rpn.
					this[((Dap)value).Rpn] = (Dap)value;
				}
			}


		}


		public Dap this[int rpn]
		{
			get
			{
				foreach(Dap dap in daps)
				{
					if(dap.Rpn==rpn) return dap;
				}
				return null;
			}
			set
			{
				foreach(Dap dap in daps)
				{
					if(dap.Rpn==rpn)
					{
						daps.Remove(dap);
						break;
					}
				}
				// The dap matching rpn is removed, then value is appended at the end whatever its
				// own Rpn is.
				this.AddDAP(value);
				
			}
			
		}

		
		public Dap this[string rpn]
		{
			get
			{
				// The text is read as hex, so "0A" finds Rpn 10. Unlike Contains(string), bad text
				// throws FormatException here.
				int intRpn = Int32.Parse(rpn, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				foreach(Dap dap in daps)
				{
					if(dap.Rpn==intRpn) return dap;
				}
				return null;
			}
			set
			{
                int intRpn = Int32.Parse(rpn, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                foreach (Dap dap in daps)
				{
                    if (dap.Rpn == intRpn)
					{
						daps.Remove(dap);
						break;
					}
				}
				this.AddDAP(value);
				
			}
		}

		
		
		public int Add(Dap newDap)
		{
			int tmpInt = -1;
			Diag.TraceProgramFlow();
			if (newDap != null)
			{
				foreach (Dap dap in daps)
				{
					// A second dap with an existing Rpn is refused with -1 and raises no event.
					if (dap.Rpn == newDap.Rpn) return -1;

				}
				tmpInt = AddDAP(newDap);
			}
			return tmpInt;
		}

		public void Clear()
		{
			Diag.TraceProgramFlow();
			daps.Clear();
		}

		
		
		public bool Contains(Dap dap)
		{
			bool tmpBool = false;
			Diag.TraceProgramFlow();
			if (dap != null)
			{
	 			tmpBool = this.Contains(dap.Rpn);
			}
			return tmpBool;
		}

		
		
		public bool Contains(int rpn)
		{
			bool tmpBool = false;
			Diag.TraceProgramFlow();
			foreach (Dap dap in daps)
			{
				if (dap.Rpn == rpn)
				{
					tmpBool = true;
					break;
				}

			}
			return tmpBool ;
		}

		
		
		public bool Contains(string rpn)
		{
			bool boolean = false;
			Diag.TraceProgramFlow();
			try
			{
				int tmp = Int32.Parse(rpn, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				boolean = this.Contains(tmp);
			}
			catch (FormatException f)
			{
				Diag.Trace(Diag.TraceLevels.Error, f);
				boolean = false;
			}
			return boolean;
		}

		
		
		public void CopyTo(Array array, int index)
		{
			Diag.TraceProgramFlow();
			daps.CopyTo(array, index);
		}

		
		
		public IEnumerator GetEnumerator()
		{
			Diag.TraceProgramFlow();
			return daps.GetEnumerator();
		}

		
		
		public override int GetHashCode()
		{
			int tmpInt = daps.GetHashCode();
			Diag.TraceProgramFlow();
			foreach (Dap dap in daps)
			{
				tmpInt ^= dap.GetHashCode();
			}

			return tmpInt;
		}
		int IList.Add(object value)
		{
			Diag.TraceProgramFlow();
			if (value.GetType() == typeof(Dap))
			{
				return this.Add((Dap)value);
			}
			return -1;
}

		bool IList.Contains(object value)
		{
			Diag.TraceProgramFlow();
			return (value != null && value.GetType() == typeof(Dap) && daps.Contains((Dap)value));
		}

		
		
		public int IndexOf(object value)
		{
			int tmpInt = -1;
			Diag.TraceProgramFlow();
			if (value != null && (value.GetType() == typeof(Dap)))
			{
				if (this.Contains((Dap)value))
				{
					// Returns the Rpn, not the position. A dap with Rpn 300 stored first yields
					// 300, not 0.
					tmpInt = ((Dap)value).Rpn;
				}
			}
			return tmpInt;
		}
		
		
		
		public void Insert(int index, object value)
		{
			Diag.TraceProgramFlow();
			if (value != null && value.GetType() == typeof(Dap))
			{
				// Insert skips the duplicate-Rpn check and raises no DapAdded.
				this.daps.Insert(index, (Dap)value);
			}
		}

		
		public event AddedEventHandler DapAdded;

		public void Remove(Dap dap)
		{
			Diag.TraceProgramFlow();
			daps.Remove(dap);
		}

		

		public void Remove(int rpn)
		{
			Diag.TraceProgramFlow();
			// If no dap has this Rpn, this[rpn] is null and nothing is removed.
			daps.Remove(this[rpn]);
		}

		
		
		public void Remove(object value)
		{
			Diag.TraceProgramFlow();
			if (value != null && value.GetType() == typeof(Dap))
			{
				daps.Remove(value);
			}
		}

		
		
		public void RemoveAt(int index)
		{
			Diag.TraceProgramFlow();
			// The index is read as an Rpn, so RemoveAt(2) removes the dap with Rpn 2, whatever its
			// position.
			daps.Remove(this[index]);
		}

		protected void OnDapAdded(object sender)
		{
			Diag.TraceProgramFlow();
			if (DapAdded != null)
			{
				DapAdded(sender, new EventArgs());
			}
		}
		private int AddDAP(Dap dap)
		{
			Diag.TraceProgramFlow();
			daps.Add(dap);
			// The event is raised after the add, so handlers already find the dap in the
			// collection.
			OnDapAdded(dap);
			// Returns the Rpn instead of a list index. An Rpn of 0 or below gives -1, the same
			// value Add uses for a refusal.
			if (dap.Rpn > 0) return dap.Rpn;
			return -1;

		}

	}
}
