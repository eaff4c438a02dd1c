/*
 * A line segment from A to B with a colour and a weight; Length is the Euclidean distance between
 * the two points. Hit testing with Contains does not use A and B. It uses ScreenLine, a second
 * Line that must be set first. A point counts as on the line when it lies no farther from either
 * end of ScreenLine than its length, and its perpendicular distance from that line is within p.
 * The Point, PointF and int overloads all forward to the float version.
 */
using System;
using System.Drawing;
using IPDect.CommonLibrary;
namespace IPDect.DrawingObjectsLibrary
{
	/// <summary>
	/// Summary description for Line.
	/// </summary>
	public class Line
	{
		public Line(float x1, float y1, float x2, float y2, Color color, float weight)
		{
			this.aX = x1;
			this.bX = x2;
			this.aY = y1;
			this.bY = y2;
			this.color = color;
			this.weight = weight;
		}
		public Line(PointF a, PointF b, Color color, float weight)
			: this(a.X, a.Y, b.X, b.Y, color, weight)
		{
		}
		private float aX;
		private float bX;
		private float aY;
		private float bY;
		private System.Drawing.Color color;
		private Line screenLine;
		private float weight;
		public PointF A
		{
			get
			{
				return new PointF(aX,aY);
			}
			set
			{
				aX = value.X;
				aY = value.Y;
			}
		}
		public PointF B
		{
			get
			{
				return new PointF(bX,bY);
			}
			set
			{
				bX = value.X;
				bY = value.Y;
			}

		}
		public System.Drawing.Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
			}
		}

		public double Length
		{
			get
			{
				return  Math.Sqrt(Math.Pow((double)(aX-bX),2)+ Math.Pow((double)(aY-bY),2));
			}
		}

		public Line ScreenLine 
		{
			get
			{
				return screenLine;
			}
			set
			{
				screenLine = value;
			}
		}
		public float Weight
		{
			get
			{
				return weight;
			}
			set
			{
				weight = value;
			}
		}

		public float X1
		{
			get
			{
				return aX;
			}
			set
			{
				aX = value;
			}
		}
		public float X2
		{
			get
			{
				return bX;
			}
			set
			{
				bX = value;
			}
		}

		public float Y1
		{
			get
			{
				return aY;
			}
			set
			{
				aY = value;
			}
		}
		public float Y2
		{
			get
			{
				return bY;
			}
			set
			{
				bY = value;
			}
		}

		public bool Contains(float x, float y, int p)
		{
			Diag.TraceProgramFlow();
			// A tolerance of zero never reports a hit.
			if (p == 0) return false;
			if (this.screenLine == null)
			{
				// ScreenLine must be assigned before any hit test.
				Diag.Except("screenLine == null");
			}
			// This is a coarse range check. For a screen line from (0,0) to (10,0), of length 10,
			// the point (12,0) is 12 from A and is rejected.
			Line aline = new Line(this.screenLine.A, new PointF(x,y),Color.Black,1);
			if (aline.Length > this.screenLine.Length)
			{
				return false;
			}
			aline.A = this.screenLine.B;
			aline.B = new PointF(x,y);
			if (aline.Length > this.screenLine.Length)
			{
				return false;
			}
			double x1 = x - this.screenLine.aX;
			double y1;
			if ((this.screenLine.bX - this.screenLine.aX) !=0)
			{
				// y1 is the line's rise at the point's x, measured from A. For A(0,0), B(10,5) and
				// x 4, y1 is 2.
				y1 =x1 * (this.screenLine.bY - this.screenLine.aY) /(this.screenLine.bX - this.screenLine.aX);
			}
			else
			{
				// A vertical line has no slope, so only the horizontal offset from it is compared
				// with ±p.
				double z = (this.screenLine.bX - x);
				if (z <= p && z >= -p)
				{
					return true;
				}
				return false;
			}
			// x2 is the vertical gap between the point and the line at the same x. For the point
			// (4,5) it is 5 - 0 - 2 = 3.
			double x2 = y-this.screenLine.aY - y1;
			double x3;
			if (y1 != 0)
			{
				// x3 is the horizontal leg of the triangle formed with the gap; here 4 * 3 / 2 =
				// 6.
				x3 = x1 * x2 / y1; 
			}
			else
			{
				// y1 is zero for a horizontal line or when x equals A's x. Then the vertical
				// offset from A is compared with ±p.
				double z = (y - this.screenLine.aY);
				if (z <= p && z >= -p)
				{
					return true;
				}
				return false;
			}

			double y3 = Math.Sqrt(x2 * x2 + x3 * x3);
			double z1;
			if (y3 != 0)
			{
				// z1 is the triangle's altitude, which is the perpendicular distance. Here 6 * 3 /
				// sqrt(45) ≈ 2.68, which matches |0.5*4 - 5| / sqrt(1.25).
				z1  = x3 *x2 / y3;
			}
			else
			{
				// A zero hypotenuse means x2 is zero, so the point lies exactly on the line.
				return true;
			}
			if (z1 <= p && z1 >= -p)
			{
				return true;
			}
			return false;

		}
		public bool Contains(int x, int y, int p)
		{
			Diag.TraceProgramFlow();
			return this.Contains((float)x, (float)y, p);
		}
		public bool Contains(Point pnt, int p)
		{
			Diag.TraceProgramFlow();
			return this.Contains(pnt.X, pnt.Y, p);
		}
		public bool Contains(PointF pnt, int p)
		{
			Diag.TraceProgramFlow();
			return this.Contains(pnt.X, pnt.Y, p);
		}


		public override int GetHashCode()
		{
			Diag.TraceProgramFlow();
			// The hash covers the endpoints, colour and weight, but not ScreenLine.
			return this.aX.GetHashCode() ^ this.bX.GetHashCode() ^ this.aY.GetHashCode() ^ this.bY.GetHashCode() ^ this.color.GetHashCode() ^ this.weight.GetHashCode();
		}
	}
}
