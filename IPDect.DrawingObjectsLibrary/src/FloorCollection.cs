using IPDect.CommonLibrary;
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace IPDect.DrawingObjectsLibrary
{
    /// <summary><para>A collection of <see cref="Floor"/> instances that are considered as one floor.</para></summary>
    /// <remarks>In this way it is possible to calculate the signal strengths on different levels.</remarks>
    [Serializable()]
    public class FloorCollection : IEnumerable
    {
        private ArrayList floors;
        [NonSerialized()]
        private AddedEventHandler dapAdded;
        [NonSerialized()]
        private AddedEventHandler floorAdded;
        [NonSerialized()]
        private AddedEventHandler floorChanged;

        public FloorCollection()
        {
            floors = new ArrayList();
        }

        /// <summary><para>Occurs when the DAP object has been assigned to this <see cref="Floor"/>
        /// object. </para></summary>
        public event AddedEventHandler DapAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                dapAdded += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                dapAdded -= value;
            }
        }

        /// <summary><para>It is possible to register a delegate method that will occur when a new
        /// floor is added to the FloorCollection.</para></summary>
        public event AddedEventHandler FloorAdded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                floorAdded += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                floorAdded -= value;
            }
        }

        /// <summary><para>Occurs when a floor change is requested with
        /// <see cref="FloorChange"/>.</para></summary>
        public event AddedEventHandler FloorChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                floorChanged += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                floorChanged -= value;
            }
        }

        public int Count { get { return floors.Count; } }

        public int Max
        {
            get
            {
                // An empty collection returns int.MinValue here and int.MaxValue from Min. Check
                // Count before using either value.
                int iMax = int.MinValue;

                foreach (Floor floor in floors)
                {
                    if (floor.Number > iMax)
                        iMax = floor.Number;
                }

                return iMax;
            }
        }

        public int Min
        {
            get
            {
                int iMin = int.MaxValue;

                foreach (Floor floor in floors)
                {
                    if (floor.Number < iMin)
                        iMin = floor.Number;
                }

                return iMin;
            }
        }

        /// <summary>Gets or sets the floor with the specified number.</summary>
        public Floor this[int floorId]
        {
            get
            {
                foreach (Floor floor in floors)
                {
                    if (floor.Number == floorId)
                        return floor;
                }
                // Null means no floor has that number. Area relies on this to detect new floor
                // numbers.
                return null;
            }
            set
            {
                // Only the first floor with the number is replaced. A null value throws before
                // the old floor is removed.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                foreach (Floor floor in floors)
                {
                    if (floor.Number == floorId)
                    {
                        floors.Remove(floor);
                        break;
                    }
                }
                AddFloor(value);
            }
        }

        /// <summary>Adds a floor to the collection.</summary>
        /// <returns>The index of the added floor, or -1 if nothing was added.</returns>
        public int Add(Floor floor)
        {
            var status = -1;

            Diag.TraceProgramFlow();
            if (floor != null)    // Valid Floor object
            {
                // A floor whose number already exists in the collection is not added, so the
                // indexer always finds the single floor with a given number.
                var duplicate = false;
                foreach (Floor f in floors)
                {
                    if (f.Number == floor.Number)
                    {
                        duplicate = true;
                        break;
                    }
                }
                // FloorAdded fires for every floor added here.
                if (!duplicate)
                    status = AddFloor(floor);
            }

            return status;
        }

        public int Add(object value)
        {
            var status = -1;

            Diag.TraceProgramFlow();
            if (value != null && value.GetType() == typeof(Floor))
            {
                status = Add((Floor)value);
            }

            return status;
        }

        public void Clear()
        {
            Diag.TraceProgramFlow();
            floors.Clear();
        }

        public bool Contains(int rpn)
        {
            Diag.TraceProgramFlow();
            foreach (Floor floor in floors)
            {
                if (floor.Daps.Contains(rpn)) return true;
            }
            return false;
        }

        public bool Contains(string rpn)
        {
            Diag.TraceProgramFlow();
            try
            {
                var r = int.Parse(rpn, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return Contains(r);
            }
            catch (FormatException e)
            {
                Diag.Trace(Diag.TraceLevels.Debug, e);
                return false;
            }
        }

        /// <summary>Determine on which floor the DAP with the currently displayed RPN
        /// is.</summary>
        /// <returns>Floor number.</returns>
        public int DapOnFloor(int rpn)
        {
            Diag.TraceProgramFlow();
            foreach (Floor floor in floors)
            {
                if (floor.Daps.Contains(rpn))
                {
                    return floor.Number;
                }
            }
            // int.MinValue means the RPN was not found on any floor.
            return int.MinValue;
        }

        /// <summary>Raises the FloorChanged event for the floor with the given number.</summary>
        /// <param name="floorId">Number of the floor to change to.</param>
        public void FloorChange(int floorId)
        {
            Diag.TraceProgramFlow();
            // If no floor has this number, the event is raised with a null sender. Area's handler
            // then throws on the null floor.
            OnFloorChanged(this[floorId], new EventArgs());
        }

        /// <summary>Returns to a caller an object that implements the IEnumerator
        /// interface of the contained ArrayList.</summary>
        public IEnumerator GetEnumerator()
        {
            Diag.TraceProgramFlow();
            return floors.GetEnumerator();
        }

        /// <summary>Computes for the hash code of the current object instance.</summary>
        /// <returns>The hash code number.</returns>
        public override int GetHashCode()
        {
            // The ArrayList's own hash is reference-based, so two collections with equal content
            // still hash differently.
            var rc = floors.GetHashCode();

            Diag.TraceProgramFlow();
            foreach (Floor floor in floors)
            {
                rc ^= floor.GetHashCode();
            }
            return rc;
        }

        public void Remove(Floor floor)
        {
            Diag.TraceProgramFlow();
            // Removal does not unsubscribe from the floor's DapAdded event.
            floors.Remove(floor);
        }

        /// <summary>Safely adds a floor data into the floors collection.</summary>
        private int AddFloor(Floor floor)
        {
            int status;

            Diag.TraceProgramFlow();
            status = floors.Add(floor);
            // The subscription is made on each add. A floor that is added again is subscribed
            // twice, so DapAdded is raised twice.
            floor.Daps.DapAdded += new AddedEventHandler(this.Daps_DapAdded);
            OnFloorAdded(floor);

            return status;
        }

        private void Daps_DapAdded(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            OnDapAdded(sender);
        }

        private void OnDapAdded(object sender)
        {
            Diag.TraceProgramFlow();
            if (dapAdded != null)
            {
                dapAdded(sender, new EventArgs());
            }
        }

        private void OnFloorAdded(object sender)
        {
            Diag.TraceProgramFlow();
            if (floorAdded != null)
            {
                floorAdded(sender, new EventArgs());
            }
        }

        private void OnFloorChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            if (floorChanged != null)
            {
                floorChanged(sender, e);
            }
        }
    }
}
