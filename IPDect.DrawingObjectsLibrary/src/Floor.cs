using IPDect.CommonLibrary;
using System;
using System.Globalization;

namespace IPDect.DrawingObjectsLibrary
{
    /// <summary>The Floor class is a <see cref="Map"/> instance (loaded with an image) that
    /// superimposes onto another Map instance. The DAP objects are collected and actually drawn
    /// onto the floor they are situated on.
    /// </summary>
    [Serializable()]
    public class Floor : Map, IComparable
    {
        /// <summary>
        /// Floor numbers are plain integers, and 0 marks the ground floor.
        /// </summary>
        public const int GroundFloor = 0;
        private DapCollection daps;
        private int floorId;
        private LineCollection lines;
        /// <summary>Class constructor.</summary>
        public Floor(int floorId)
        {
            this.floorId = floorId;
            daps = new DapCollection();
            // The handler only casts the sender. A sender that is not a Dap makes it throw.
            daps.DapAdded += this.DAPs_DAPAdded;
            lines = new LineCollection();
        }

        /// <summary>The series of Dap objects found on this floor.</summary>
        public DapCollection Daps
        {
            get { return daps; }
            set { daps = value; }
        }

        /// <summary>The lines present on this floor.</summary>
        public LineCollection Lines
        {
            get { return lines; }
            set { lines = value; }
        }

        /// <summary><para>The number (or reference number) of the floor.</para></summary>
        public int Number { get { return floorId; } }

        public int CompareTo(object obj)
        {
            var rc = 0;

            Diag.TraceProgramFlow();
            if (obj != null && obj.GetType() == typeof(Floor))
            {
                var floorB = (Floor)obj;

                if (floorId > floorB.floorId)
                    rc = 1;
                else if (floorId == floorB.floorId)
                {
                    // With equal numbers, a floor with more DAPs sorts higher. With fewer it
                    // returns 0 rather than -1, so the ordering is not symmetric.
                    if (daps.Count > floorB.daps.Count)
                        rc = 1;
                    else
                        rc = 0;
                }
                else
                    rc = -1;
            }
            return rc;
        }

        /// <summary>Computes for the hash code of the current object instance.</summary>
        /// <returns>The hash code number.</returns>
        public override int GetHashCode()
        {
            Diag.TraceProgramFlow();
            // The hash depends on the collection references and the base map, not only on the
            // floor number.
            return (base.GetHashCode() ^ floorId.GetHashCode() ^ daps.GetHashCode() ^
                lines.GetHashCode());
        }

        /// <summary>Returns a string value of the Floor Number property.</summary>
        public override string ToString()
        {
            Diag.TraceProgramFlow();
            return floorId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Handles the addition of a DAP to this floor.</summary>
        /// <param name="sender">The DAP sending the event.</param>
        /// <param name="e"></param>
        private void DAPs_DAPAdded(object sender, EventArgs e)
        {
            DrawingObjectsLibrary.Dap dap = (DrawingObjectsLibrary.Dap)sender;

            Diag.TraceProgramFlow();
        }
    }
}
