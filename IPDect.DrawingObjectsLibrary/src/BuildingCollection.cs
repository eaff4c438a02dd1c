/*
 * Keeps buildings in an ArrayList. Buildings added through Add or the name indexer pass through
 * AddBuilding, which subscribes to each building's floor collection. That collection's FloorAdded
 * and DapAdded events are raised again as this collection's own events, with the original sender
 * and fresh EventArgs. Add rejects null and duplicate names with -1 using case-sensitive ==, while
 * the name indexer and RemoveAt(string) match names case-insensitively. The IList paths accept
 * only objects whose exact type is Building, so subclasses are ignored. Insert and the IList
 * indexer setter put buildings straight into the list without the event subscription.
 */
using System;
using System.Collections;
using System.Globalization;
using IPDect.CommonLibrary;
namespace IPDect.DrawingObjectsLibrary
{
	/// <summary>
	/// Summary description for BuildingCollection.
	/// </summary>
	public class BuildingCollection: IList
	{
		ArrayList buildings;
		public BuildingCollection()
		{
			buildings = new ArrayList();
		}
		public int Count
		{
			get
			{
				return buildings.Count;
			}
		}
		public bool IsFixedSize
		{
			get
			{
				return buildings.IsFixedSize;
			}
		}
		public bool IsReadOnly
		{
			get
			{
				return buildings.IsReadOnly;
			}
		}
		public bool IsSynchronized
		{
			get
			{
				return buildings.IsSynchronized;
			}
		}
		object IList.this[int index]
		{
			get
			{
				return buildings[index];

			}
			set
			{
				// A null value throws NullReferenceException from GetType. A value of any other
				// type is silently ignored.
				if (value.GetType() == typeof(Building))
				{
					buildings[index] = (Building)value;
				}
			}


		}


		public Building this[string index]
		{
			get
			{
				foreach (Building building in buildings)
				{
					// Buildings are matched with InvariantCultureIgnoreCase, so "North" and
					// "NORTH" name the same building.
					if (building.Name.Equals(index, StringComparison.InvariantCultureIgnoreCase))
					{
						return building;
					}
				}
				return null;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				// The first building whose name matches is removed, and the new value is appended
				// at the end rather than in the old position. If nothing matches, the value is
				// simply added, with no duplicate-name check.
				foreach (Building building in buildings)
				{
					if (building.Name.Equals(index, StringComparison.InvariantCultureIgnoreCase))
					{
						buildings.Remove(building);
						break;
					}
				}
				AddBuilding(value);

			}

		}

		public object SyncRoot
		{
			get
			{
				return buildings.SyncRoot;
			}
		}
		public int Add(Building newBuilding)
		{
			Diag.TraceProgramFlow();
			if (newBuilding != null)
			{
				foreach (Building building in buildings)
				{
					// Plain == is case-sensitive, so "A" and "a" can both be added even though the
					// name indexer treats them as one.
					if (building.Name == newBuilding.Name) return -1;

				}
				// Returns the ArrayList position of the newly appended building.
				return AddBuilding(newBuilding);
			}
			return -1;
		}

		public int Add(object value)
		{
			int tmpInt = -1;
			Diag.TraceProgramFlow();
			if ((value != null) && (value.GetType() == typeof(Building)))
			{
				tmpInt = Add((Building)value);
			}
			return tmpInt;
		}
		public void Clear()
		{
			Diag.TraceProgramFlow();
			buildings.Clear();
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
			foreach (Building building in buildings)
			{
				// A match on any building's floors is enough.
				if (building.Floors.Contains(rpn))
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
				// The text is read as hex, so "1F" is 31. Only FormatException is caught; a null
				// or out-of-range string still throws.
				int tmp = Int32.Parse(rpn, NumberStyles.HexNumber,CultureInfo.InvariantCulture);
				boolean = this.Contains(tmp);
			}
			catch (FormatException f)
			{
				Diag.Trace(Diag.TraceLevels.Error, f);
				boolean = false;
			}
			return boolean;
		}

		public bool Contains(Building building)
		{
			Diag.TraceProgramFlow();
			return buildings.Contains(building);
		}

		public void CopyTo(Array array, int index)
		{
			buildings.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			Diag.TraceProgramFlow();
			return buildings.GetEnumerator();
		}

		public override int GetHashCode()
		{
			// The starting value is the list's own hash. XOR with each building then makes the
			// result independent of their order.
			int tmpInt = buildings.GetHashCode();
			Diag.TraceProgramFlow();
			foreach (Building building in buildings)
			{
				tmpInt ^= building.GetHashCode();
			}

			return tmpInt;
		}



		bool IList.Contains(object value)
		{
			Diag.TraceProgramFlow();
			// A null value throws NullReferenceException from GetType rather than returning false.
			return (value.GetType() == typeof(Building) && buildings.Contains((Building)value));
		}

	

		void IList.Remove(object value)
		{
			Diag.TraceProgramFlow();
			if (value != null && value.GetType() == typeof(Building))
			{
				buildings.Remove(value);
			}
		}

		public int IndexOf(object value)
		{
			int tmpInt = -1;
			Diag.TraceProgramFlow();
			if (value != null && (value.GetType() == typeof(Building)))
			{
				tmpInt = buildings.IndexOf((Building)value);
			}
			return tmpInt;
		}
		public void Insert(int index, object value)
		{
			Diag.TraceProgramFlow();
			if (value != null && typeof(Building) == value.GetType())
			{
				// Inserting this way skips AddBuilding: there is no duplicate check and no event
				// subscription.
				this.buildings.Insert(index, value);
			}
		}

		public event AddedEventHandler DapAdded;

		public event AddedEventHandler FloorAdded;


		public void Remove(Building building)
		{
			Diag.TraceProgramFlow();
			buildings.Remove(building);
		}

		public void RemoveAt(int index)
		{
			Diag.TraceProgramFlow();
			buildings.RemoveAt(index);
		}

		public void RemoveAt(string name)
		{
			Diag.TraceProgramFlow();
			foreach (Building building in buildings)
			{
				if (building.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
				{
					buildings.Remove(building);
					break;
				}
			}

		}
		
		protected void OnDapAdded(object sender)
		{
			Diag.TraceProgramFlow();
			if (DapAdded != null)
			{
				DapAdded(sender, new EventArgs());
			}
		}
		protected void OnFloorAdded(object sender)
		{
			Diag.TraceProgramFlow();
			if (FloorAdded != null)
			{
				FloorAdded(sender, new EventArgs());
			}
		}

		int AddBuilding(Building building)
		{
			Diag.TraceProgramFlow();
			// These handlers stay attached to the floor collection the building holds at this
			// moment; removal does not detach them.
			building.Floors.FloorAdded += new AddedEventHandler(this.Building_FloorAdded);
			building.Floors.DapAdded += new AddedEventHandler(this.Floors_DAPAdded);
			return buildings.Add(building);
		}
		

		void Building_FloorAdded(object sender, EventArgs e)
		{
			Diag.TraceProgramFlow();
			// The sender from the floor collection is forwarded unchanged. The original EventArgs
			// are not passed on.
			this.OnFloorAdded(sender);
		}
		

		void Floors_DAPAdded(object sender, EventArgs e)
		{
			Diag.TraceProgramFlow();
			this.OnDapAdded(sender);
		
		}

	}
}
