/*
 * Holds line segments, each tagged with a floor number, for enumeration. A single line is stored
 * only if no equal line is already present, while a rectangle adds its four edges without that
 * check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using IPDect.CommonLibrary;



namespace DapSyncTree
{
	public class Lines : IEnumerable<Line>
	{
		List<Line> lines;


		public Lines()
		{
			lines = new List<Line>();
		}


		/// <summary>
		/// Returns the new line's index, or -1 when the list's equality check finds an equal line
		/// already stored.
		/// </summary>
		public int Add( Line line )
		{
			Diag.TraceProgramFlow();

			if( ! lines.Contains( line ) )
			{
				lines.Add( line );
				return lines.IndexOf( line );
			}
			else
			{
				return -1;
			}
		}


		/// <summary>
		/// Adds the edges as top, right, bottom, left, each ending where the next starts; e.g. rect
		/// (0,0,10,5) gives (0,0)-(10,0), (10,0)-(10,5), (10,5)-(0,5), (0,5)-(0,0).
		/// </summary>
		public void Add( RectangleF rect, int floor )
		{
			Diag.TraceProgramFlow();

			lines.Add( new Line( rect.X, rect.Y, rect.X + rect.Width, rect.Y, floor ) );
			lines.Add( new Line( rect.X + rect.Width, rect.Y, rect.X + rect.Width, rect.Y + rect.Height, floor ) );
			lines.Add( new Line( rect.X + rect.Width, rect.Y + rect.Height, rect.X, rect.Y + rect.Height, floor ) );
			lines.Add( new Line( rect.X, rect.Y + rect.Height, rect.X, rect.Y, floor ) );
		}


		public void Clear()
		{
			Diag.TraceProgramFlow();

			lines.Clear();
		}


		#region IEnumerable<Line> Members

		IEnumerator<Line> IEnumerable<Line>.GetEnumerator()
		{
			// Reads the list by index, so lines added during enumeration are also yielded.
			for( int index = 0; index < lines.Count; index++ )
			{
				yield return lines[index];
			}
		}

		#endregion IEnumerable<Line> Members


		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<Line>)this).GetEnumerator();
		}

		#endregion IEnumerable Members


		public void Remove( Line line )
		{
			Diag.TraceProgramFlow();

			// Removes only the first equal line and does nothing if none is found.
			lines.Remove( line );
		}
	}
}
