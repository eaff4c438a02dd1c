/*
 * Map holds a background bitmap loaded from a file, together with float position, size and origin
 * values and line and fill drawing settings. The int-based views (Coordinates, Origin, Size) and
 * the float-based ones (X, Y, OriginF, SizeF, Width, Height) read and write the same fields, so a
 * change through one view shows in the other. Setting ImageFile loads a new bitmap and disposes
 * the one it replaces, and Dispose releases the current one. IsDapOnMap and IsLineOnMap test
 * coordinates against the map rectangle shifted by the origin.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using IPDect.CommonLibrary;

namespace IPDect.DrawingObjectsLibrary
{
	/// <summary>
	/// A Map holding a background image with its size, origin and drawing settings
	/// </summary>
	public class Map : IDisposable
	{
		#region -	Protected member variables	-
		// Declare protected members so constructor can initialize the
		// properties which are linked to these variables
		protected Color baseFillColor;
		protected float baseHeight;
		protected string baseImageFile;
		/// <summary>
		/// Owned by this Map: the ImageFile setter replaces and disposes it, and Dispose releases
		/// it.
		/// </summary>
		protected Bitmap baseImageObject;
		protected string baseInfo;
		protected Color baseLineColor;
		protected float baseLineWeight;
		/// <summary>
		/// The origin shifts the valid coordinate range in IsDapOnMap and IsLineOnMap to run from
		/// minus the origin to the size minus the origin.
		/// </summary>
		protected float baseOriginX;
		protected float baseOriginY;
		protected bool baseTransparant;
		protected float baseWidth;
		protected float baseX;
		protected float baseY;
		#endregion

		#region -	Properties	-
		public Point Coordinates
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// The int cast truncates toward zero, so X = 3.9 gives 3 and X = -3.9 gives -3.
				return new Point((int)baseX, (int)baseY);
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				baseX = value.X;
				baseY = value.Y;
			}
		}

		public Color FillColor
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return baseFillColor;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				baseFillColor = value;
			}
		}

		public float Height
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return baseHeight;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				baseHeight = value;
			}
		}

		public string ImageFile
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return baseImageFile;
			}
			set
			{
				// Any previous bitmap is disposed once the new one is in place, so a reference taken
				// earlier from ImageObject is unusable after this setter runs.
				Bitmap previousImageObject = baseImageObject;
				// A null or empty value clears both the file name and the bitmap.
				if (!String.IsNullOrEmpty(value))
				{
					// Get the image from a file
					Bitmap fileBitmap = new Bitmap(value);
					// Reference filename
					baseImageFile = value;
					// Copy bitmap
					baseImageObject = new Bitmap(fileBitmap);
					// Release file access
					fileBitmap.Dispose();
				}
				else
				{
					baseImageFile = String.Empty;
					baseImageObject = null;
				}
				// The old bitmap is disposed only after the new state is stored, so a failed load
				// never leaves the Map pointing at a disposed image.
				if (previousImageObject != null)
				{
					previousImageObject.Dispose();
				}
			}
		}

		public Bitmap ImageObject
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return baseImageObject;
			}
		}

		public string Info
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return baseInfo;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				baseInfo = value;
			}
		}

		public Color LineColor
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return baseLineColor;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				baseLineColor = value;
			}
		}

		public float LineWeight
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return baseLineWeight;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				baseLineWeight = value;
			}
		}

		public Point Origin
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return new Point((int)baseOriginX, (int)baseOriginY);
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				baseOriginX = value.X;
				baseOriginY = value.Y;
			}
		}

		public PointF OriginF
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return new PointF(baseOriginX, baseOriginY);
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				baseOriginX = value.X;
				baseOriginY = value.Y;
			}
		}

		public Size Size
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Unlike Coordinates and Origin, this rounds, and Math.Round sends midpoints to
				// even: 10.5 gives 10, 11.5 gives 12 and 10.6 gives 11.
				return new Size((int)Math.Round(baseWidth, 0), (int)Math.Round(baseHeight, 0));
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				baseWidth = value.Width;
				baseHeight = value.Height;
			}
		}

		public SizeF SizeF
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return new SizeF(baseWidth, baseHeight);
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				baseWidth = value.Width;
				baseHeight = value.Height;
			}
		}

		public bool Transparant
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return baseTransparant;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				baseTransparant = value;
			}
		}

		public float Width
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return baseWidth;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				baseWidth = value;
			}
		}

		public float X
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return baseX;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				baseX = value;
			}
		}

		public float Y
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return baseY;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				baseY = value;
			}
		}
		#endregion

		#region -	Constructors	-
		public Map()
		{
			// Default some values
			baseFillColor = Color.Empty;
			// ImageFile and Info start as empty strings rather than null; ImageObject stays null
			// until ImageFile is set.
			baseImageFile = String.Empty;
			baseInfo = String.Empty;
			baseLineColor = Color.Black;
			baseLineWeight = 1F;
		}
		#endregion

		#region -	Overridden methods	-
		public void Dispose()
		{
			Dispose(true);
			// Cleanup has already run, so the finalizer is not needed for this object.
			GC.SuppressFinalize(this);
		}

		public override int GetHashCode()
		{
			Diag.TraceProgramFlow();

			// XOR of all field hashes leaves out the bitmap itself, and swapped values cancel out:
			// X = 5, Y = 7 hashes the same as X = 7, Y = 5 when every other field is equal.
			return baseFillColor.GetHashCode() ^ baseHeight.GetHashCode() ^
				baseImageFile.GetHashCode() ^ baseInfo.GetHashCode() ^
				baseLineColor.GetHashCode() ^ baseLineWeight.GetHashCode() ^
				baseOriginX.GetHashCode() ^ baseOriginY.GetHashCode() ^
				baseTransparant.GetHashCode() ^ baseWidth.GetHashCode() ^
				baseX.GetHashCode() ^ baseY.GetHashCode();
		}
		#endregion

		#region -	Public methods	-
		public bool IsDapOnMap(Dap dap)
		{
			bool retVal = false;

			Diag.TraceProgramFlow();

			// A null dap gives false. The bounds are inclusive: with Width 100 and OriginX 20, X
			// may run from -20 to 80.
			if (dap != null &&
				dap.X >= -baseOriginX && dap.X <= (baseWidth - baseOriginX) &&
				dap.Y >= -baseOriginY && dap.Y <= (baseHeight - baseOriginY))
			{
				retVal = true;
			}

			return retVal;
		}

		public bool IsLineOnMap(Line line)
		{
			bool retVal = false;

			Diag.TraceProgramFlow();

			// Both endpoints must lie inside the bounds, so a line that crosses the map with
			// either end outside returns false.
			if (line != null &&
				line.X1 >= -baseOriginX && line.X1 <= (baseWidth - baseOriginX) &&
				line.X2 >= -baseOriginX && line.X2 <= (baseWidth - baseOriginX) &&
				line.Y1 >= -baseOriginY && line.Y1 <= (baseHeight - baseOriginY) &&
				line.Y2 >= -baseOriginY && line.Y2 <= (baseHeight - baseOriginY))
			{
				retVal = true;
			}

			return retVal;
		}
		#endregion

		#region -	Protected methods	-
		/// <summary>
		/// Releases the bitmap only when disposing is true. The field keeps its reference
		/// afterward, so ImageObject still returns the disposed bitmap.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && baseImageObject != null)
			{
				baseImageObject.Dispose();
			}
		}
		#endregion
	}
}
