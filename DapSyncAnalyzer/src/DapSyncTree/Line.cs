namespace DapSyncTree
{
	/// <summary>
	/// A wall or outline of the location plan: two points in plan coordinates and the floor it is
	/// drawn on.
	/// </summary>
	public class Line
	{
		float x1;
		float y1;
		float x2;
		float y2;
		int floor;


		public Line( float x1, float y1, float x2, float y2, int floor )
		{
			this.x1 = x1;
			this.y1 = y1;
			this.x2 = x2;
			this.y2 = y2;
			this.floor = floor;
		}


		public float X1
		{
			get
			{
				return x1;
			}
		}


		public float Y1
		{
			get
			{
				return y1;
			}
		}


		public float X2
		{
			get
			{
				return x2;
			}
		}


		public float Y2
		{
			get
			{
				return y2;
			}
		}


		public int Floor
		{
			get
			{
				return floor;
			}
		}
	}
}
