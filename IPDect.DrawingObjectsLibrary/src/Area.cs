using IPDect.CommonLibrary;
using System;
using System.Drawing;
using System.Globalization;

namespace IPDect.DrawingObjectsLibrary
{
    /// <summary>Represents an area with Buildings, Floors and Daps.</summary>
    [Serializable()]
    public class Area : Map
    {
        /// <summary>
        /// Initialized here rather than in Clear, so Clear keeps the area name.
        /// </summary>
        private string areaName = string.Empty;

        private Color bgColor = SystemColors.Control;

        private BuildingCollection buildings;

        /// <summary>Contains all floors of this area.</summary>
        private FloorCollection floors;

        /// <summary>
        /// Clear, called from the constructor, replaces this with 0.
        /// </summary>
        private int gridSize = int.MinValue;
        private bool gridVisible;

        private DapCollection independentDaps;

        private bool snapToGrid;

        /// <summary>Initializes a new instance of the Area class.</summary>
        public Area()
        {
            // Clear also builds the collections and subscribes the event handlers. Without this
            // call Floors and Buildings would be null and Contains would throw.
            Clear();
        }

        /// <summary><para>Gets or sets the name of the Area.</para>
        /// <para>The name of the area is shown when operating the pick list window. Name the area
        /// in a
        /// way that the name of the will be comprehensible in the pick list window.</para>
        /// </summary>
        public string AreaName
        {
            get { return areaName; }
            set { areaName = value; }
        }

        /// <summary>Gets or sets the background color of the current <see cref="Area"/>
        /// instance.</summary>
        public Color BGColor
        {
            get { return bgColor; }
            set { bgColor = value; }
        }

        /// <summary>Gets or sets the buildings of this area.</summary>
        public BuildingCollection Buildings
        {
            get { return buildings; }
            set { buildings = value; }
        }

        /// <summary><para>The floor collection of the Area is a collection of all floors the DAPs in
        /// the Area are on.
        /// If one DAP is on the first floor and one on the second
        /// floor there are two entries in this collection.</para></summary>
        public FloorCollection Floors
        {
            get { return floors; }
            set { floors = value; }
        }

        public int GridSize
        {
            get { return gridSize; }
            set { gridSize = value; }
        }

        public bool GridVisible
        {
            get { return gridVisible; }
            set { gridVisible = value; }
        }

        public DapCollection IndependentDAPs
        {
            get { return independentDaps; }
            set { independentDaps = value; }
        }

        public bool SnapToGrid
        {
            get { return snapToGrid; }
            set { snapToGrid = value; }
        }

        /// <summary>Clears all the previously received information.</summary>
        public void Clear()
        {
            Diag.TraceProgramFlow();
            // Dispose is called only when an image exists, but ImageFile is reset only in that
            // case too.
            if (ImageObject != null)
            {
                ImageObject.Dispose();
                ImageFile = string.Empty;
            }
            // First delete all previous daps and floor images (memory release)
            if (floors != null)
            {
                if (floors.Count > 0)
                {
                    foreach (Floor floor in Floors)
                    {
                        if (floor.ImageObject != null) floor.ImageObject.Dispose();
                        floor.ImageFile = string.Empty;
                    }
                }
                floors.Clear();
            }

            // New collections are created even when the old ones are cleared. Event subscriptions
            // made on the old collections do not carry over.
            floors = new FloorCollection();
            // FloorChanged goes to the same handler as FloorAdded, so a floor change also grows
            // the origin and size to fit the sender.
            floors.FloorAdded += this.Floors_FloorAdded;
            floors.FloorChanged += this.Floors_FloorAdded;

            if (buildings != null)
            {
                if (buildings.Count > 0)
                {
                    foreach (Building building in Buildings)
                    {
                        foreach (Floor floor in building.Floors)
                        {
                            if (floor.ImageObject != null) floor.ImageObject.Dispose();
                            floor.ImageFile = string.Empty;
                        }
                        if (building.ImageObject != null) building.ImageObject.Dispose();
                        building.ImageFile = string.Empty;
                    }
                }
                buildings.Clear();
            }
            buildings = new BuildingCollection();
            // Each building floor added may register a new area floor with the same number and
            // grows the area to fit all buildings.
            buildings.FloorAdded += this.Buildings_FloorAdded;

            if (independentDaps != null) independentDaps.Clear();
            independentDaps = new DapCollection();

            bgColor = SystemColors.Control;
            gridVisible = false;
            gridSize = 0;
            snapToGrid = false;
            // These reset the Map base fields. Area size and origin are then rebuilt only by the
            // floor-added handlers.
            baseFillColor = Color.White;
            baseHeight = 0;
            baseOriginX = 0;
            baseOriginY = 0;
            baseWidth = 0;
        }

        /// <summary>Returns true if the RPN of the reference DAP is within this
        /// Area.</summary>
        /// <param name="dap">The DAP to be found.</param>
        /// <returns>True if the specified DAP exist, false otherwise.</returns>
        public bool Contains(Dap dap)
        {
            var test = false;
            Diag.TraceProgramFlow();
            if (dap != null)
            {
                // Only the RPN is compared. A different Dap object with the same RPN also counts
                // as contained.
                test = Contains(dap.Rpn);
            }
            return test;
        }

        /// <summary>Returns true if the specified RPN number is found in this
        /// Area.</summary>
        /// <param name="rpn">The RPN of Dap to be found.</param>
        /// <returns>True if the specified RPN exist, false otherwise.</returns>
        public bool Contains(int rpn)
        {
            Diag.TraceProgramFlow();
            // Area floors are searched first and then each building's floors. Independent DAPs are
            // never searched.
            foreach (Floor floor in Floors)
            {
                if (floor.Daps.Contains(rpn)) return true;
            }

            foreach (Building building in Buildings)
            {
                if (building.Floors.Contains(rpn)) return true;
            }

            return false;
        }

        public bool Contains(string rpn)
        {
            Diag.TraceProgramFlow();
            try
            {
                // The text is parsed as hexadecimal, for example "1A" is 26. OverflowException is
                // not caught.
                var r = int.Parse(rpn, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return Contains(r);
            }
            catch (FormatException e)
            {
                Diag.Trace(Diag.TraceLevels.Debug, e);
                return false;
            }
        }

        /// <summary>Computes for the hash code of the current object instance.</summary>
        /// <returns>The hash code number.</returns>
        public override int GetHashCode()
        {
            Diag.TraceProgramFlow();
            // The hash uses mutable members, so it changes whenever the area is edited.
            return (base.GetHashCode() ^ bgColor.GetHashCode() ^ buildings.GetHashCode() ^
                floors.GetHashCode() ^ gridSize.GetHashCode() ^ gridVisible.GetHashCode() ^
                independentDaps.GetHashCode() ^ snapToGrid.GetHashCode());
        }

        public bool IsBuildingOnMap(Map building)
        {
            Diag.TraceProgramFlow();
            // The building must lie fully inside the map in base coordinates. With origin X 10 and
            // width 100, X may range from -10 up to the point where X + Width reaches 90.
            if (building != null
                && building.X >= -baseOriginX && building.X + building.Width <= baseWidth - baseOriginX
                && building.Y >= -baseOriginY && building.Y + building.Height <= baseHeight - baseOriginY)
                return true;
            else
                return false;
        }

        public void Remove(object obj)
        {
            Diag.TraceProgramFlow();
            if (obj != null)
            {
                // Only exact types are matched. Subclasses and other types are ignored without any
                // error.
                if (obj.GetType() == typeof(Dap))
                {
                    Remove((Dap)obj);
                }
                else if (obj.GetType() == typeof(Building))
                {
                    Remove((Building)obj);
                }
                else if (obj.GetType() == typeof(Line))
                {
                    Remove((Line)obj);
                }
            }
        }

        /// <summary>Event handler for event fire when a floor is ready in a building to be added
        /// to the Floors collection.</summary>
        /// <param name="sender">The building where the floor is.</param>
        /// <param name="e"></param>
        /// <remarks>This handler adds the floor IF the floor Number is not found and
        /// enlarges the area to hold all buildings.</remarks>
        private void Buildings_FloorAdded(object sender, EventArgs e)
        {
            // The sender must be a Floor, otherwise the cast throws.
            int floorNumber = ((Floor)sender).Number;
            Diag.TraceProgramFlow();
            // An area floor with the same number is created only once. The building's own Floor
            // object is not added itself.
            if (floors[floorNumber] == null)
                floors.Add(new Floor(floorNumber));
            foreach (Building building in Buildings)
            {
                // The size only ever grows and is never reduced. Example: origin 10, X 50 and
                // width 100 give at least 160.
                if (baseOriginX + building.X + building.Width > baseWidth)
                    baseWidth = baseOriginX + building.X + building.Width;
                if (baseOriginY + building.Y + building.Height > baseHeight)
                    baseHeight = baseOriginY + building.Y + building.Height;
            }
        }

        /// <summary>Event handler for floor addition to a building.</summary>
        /// <param name="sender">The building where the floor is.</param>
        /// <param name="e"></param>
        private void Floors_FloorAdded(object sender, EventArgs e)
        {
            Floor floor = (Floor)sender;
            Diag.TraceProgramFlow();
            // The origin can only increase, and the largest floor origin is kept.
            if (floor.Origin.X > baseOriginX)
                baseOriginX = floor.Origin.X;
            if (floor.Origin.Y > baseOriginY)
                baseOriginY = floor.Origin.Y;
            foreach (Floor other in Floors)
            {
                if (baseOriginX + other.X + other.Width > baseWidth)
                    baseWidth = baseOriginX + other.X + other.Width;
                if (baseOriginY + other.Y + other.Height > baseHeight)
                    baseHeight = baseOriginY + other.Y + other.Height;
            }
        }

        private void Remove(Line line)
        {
            Diag.TraceProgramFlow();
            foreach (Floor floor in Floors)
            {
                floor.Lines.Remove(line);
            }
            foreach (Building building in Buildings)
            {
                foreach (Floor floor in building.Floors)
                {
                    floor.Lines.Remove(line);
                }
            }
        }

        /// <summary>
        /// The Dap is removed from the first floor holding it, searching area floors before
        /// building floors. Copies on other floors remain.
        /// </summary>
        private void Remove(Dap dap)
        {
            Diag.TraceProgramFlow();
            foreach (Floor floor in Floors)
            {
                if (floor.Daps.Contains(dap))
                {
                    floor.Daps.Remove(dap);
                    return;
                }
            }
            foreach (Building building in Buildings)
            {
                foreach (Floor floor in building.Floors)
                {
                    if (floor.Daps.Contains(dap))
                    {
                        floor.Daps.Remove(dap);
                        return;
                    }
                }
            }
        }

        private void Remove(Building building)
        {
            Diag.TraceProgramFlow();
            // The Contains check is redundant when Remove on a missing item is harmless, but it
            // keeps the intent explicit.
            if (Buildings.Contains(building))
            {
                Buildings.Remove(building);
            }
        }
    }
}
