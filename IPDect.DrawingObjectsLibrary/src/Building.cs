/*
 * A building holds a floor collection and listens to its FloorAdded event. Each added floor can
 * widen the inherited base origin and base extent so they cover every floor, and the event is then
 * raised again to the building's own subscribers with the floor as sender. Dap and rpn membership
 * questions are passed to the floor collection. IsDapInBuilding instead tests a dap's coordinates
 * against the base extent, offset by X and Y. Assigning Floors moves the subscription from the old
 * collection to the new one.
 */
using System;
using System.Drawing;
using IPDect.CommonLibrary;
namespace IPDect.DrawingObjectsLibrary
{
	/// <summary>
	/// Summary description for Building.
	/// </summary>
	public class Building: Map
	{
		public Building()
		{
			floors = new FloorCollection();
			// Subscribing here covers the default collection; later replacements are handled by
			// the Floors setter.
			floors.FloorAdded += new IPDect.DrawingObjectsLibrary.AddedEventHandler(this.Floors_FloorAdded);

		}
		public Building(string name):this()
		{
			this.name = name;
		}
		


		bool dragged;
		FloorCollection floors;
		string name;
		RectangleF screenRectangle;

		public event AddedEventHandler FloorAdded;

		public bool Dragged
		{
			get
			{
				return dragged;
			}
			set
			{
				dragged = value;
			}
		}




		public FloorCollection Floors
		{
			get
			{
				return floors;
			}
			set
			{
				if (floors != null)
				{
					// Unsubscribing first stops the old collection from changing this building's
					// extent. A new delegate instance can be removed because delegate equality
					// compares target and method.
					floors.FloorAdded -= new IPDect.DrawingObjectsLibrary.AddedEventHandler(this.Floors_FloorAdded);
				}
				floors = value;
				if (floors != null)
				{
					floors.FloorAdded += new IPDect.DrawingObjectsLibrary.AddedEventHandler(this.Floors_FloorAdded);
				}
			}
		}



		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}




		public RectangleF ScreenRectangle
		{
			get
			{
				return screenRectangle;
			}
			set
			{
				screenRectangle = value;
			}
		}


		public bool Contains(Dap dap)
		{
			bool boolean = false;
			Diag.TraceProgramFlow();
			if (dap != null)
			{
				boolean = (this.Contains(dap.Rpn));
			}
			return boolean;
		}


		public bool Contains(int rpn)
		{
			Diag.TraceProgramFlow();
			// Floors must not be null here, or this throws NullReferenceException.
			return this.floors.Contains(rpn);

		}
		public int DapOnFloor(int rpn)
		{
			return this.floors.DapOnFloor(rpn);


		}



		public override int GetHashCode()
		{
			Diag.TraceProgramFlow();
			// A null name, as after the parameterless constructor, contributes zero.
			return base.GetHashCode() ^  this.floors.GetHashCode() ^ (this.name == null ? 0 : this.name.GetHashCode());

		}

		public bool IsDapInBuilding(Dap dap)
		{
			bool b = false;
			Diag.TraceProgramFlow();
			if(dap !=null)
			{
				// PointF is a struct, so shifting tmpPnt leaves the dap's own coordinates
				// unchanged.
				PointF tmpPnt = dap.Coordinates;
				tmpPnt.X -= this.X;
				tmpPnt.Y -= this.Y;
				// The bounds are inclusive. With X = 10 and baseWidth = 50, a dap at x 35 becomes
				// 25 and passes, and one at x 61 becomes 51 and fails.
				return (tmpPnt.X>=0 && tmpPnt.X<= this.baseWidth && tmpPnt.Y >= 0 && tmpPnt.Y <= this.baseHeight);
			}
			return b;

		}

		void Floors_FloorAdded(object sender, EventArgs e)
		{
			Floor floor =(Floor) sender;
			Diag.TraceProgramFlow();
			// The base origin only ever grows, to the largest origin of any floor added so far.
			if (floor.Origin.X > this.baseOriginX)
			{
				this.baseOriginX = floor.Origin.X;

			}
			if (floor.Origin.Y > this.baseOriginY)
			{
				this.baseOriginY = floor.Origin.Y;
			}
			// Every floor is checked again, because a larger origin moves all of them. With
			// baseOriginX 5 and a floor at X 10 and Width 20, baseWidth grows to 35 if it was
			// smaller.
			foreach (Floor tmpfloor in floors)
			{
				if (this.baseOriginX +  tmpfloor.X + tmpfloor.Width > this.baseWidth)
				{
					this.baseWidth = this.baseOriginX + tmpfloor.X + tmpfloor.Width;
				}
				if (this.baseOriginY +  tmpfloor.Y + tmpfloor.Height > this.baseHeight)
				{
					this.baseHeight = this.baseOriginY + tmpfloor.Y + tmpfloor.Height;
				}
			}
			this.OnFloorAdded(floor, e);

		}
		void OnFloorAdded(object sender, EventArgs e)
		{
			Diag.TraceProgramFlow();
			if (FloorAdded != null)
			{
				FloorAdded(sender, e);
			}
		}

	}

}
