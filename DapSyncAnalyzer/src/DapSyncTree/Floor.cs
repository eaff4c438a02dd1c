/*
 * Keeps a text summary of the DAP units on one floor and orders floors by number. The constructor
 * writes a header and records where the unit count belongs, AddDap appends one line per unit and
 * raises the count, and Info splices the current count into a copy of the text at that recorded
 * spot.
 */
using System;
using System.Text;
using System.Globalization;
using System.Resources;
using IPDect.CommonLibrary;


namespace DapSyncTree
{
	public class Floor : IComparable
	{
		StringBuilder info;
		int nrDAPsPosition;
		int number;
		int numberOfDaps;


		public Floor( int floorNbr )
		{
			info = new StringBuilder();
			info.AppendFormat( "Floor = {0}\r\n", floorNbr );
			info.Append( "Number of DAPs: " );
			// Marks the end of the count label, so Info can insert the count there once all units
			// have been added.
			nrDAPsPosition = info.Length;

			number = floorNbr;
		}


		public int Count
		{
			get
			{
				return numberOfDaps;
			}
		}


		public string Info
		{
			get
			{
				StringBuilder sb = new StringBuilder( info.ToString() );
				// Works on a copy, so repeated reads never stack counts; e.g. after two AddDap
				// calls, "2\r\n" lands right after the label.
				sb.Insert( nrDAPsPosition, numberOfDaps.ToString( CultureInfo.InvariantCulture ) + string.Format( CultureInfo.InvariantCulture, "\r\n" ) );
				return sb.ToString();
			}
		}


		public int Number
		{
			get
			{
				return number;
			}
		}


		public void AddDap( LegacyDAP.MDAP dap )
		{
			if( dap != null )
			{
				info.AppendFormat( "RPN {0:x} ({1}, {2})\r\n", dap.RPN, dap.XPosition, dap.YPosition );
				numberOfDaps++;
			}
			else
			{
				throw new ArgumentNullException( "dap" );
			}
		}


		#region IComparable Members

		public int CompareTo( object obj )
		{
			int compareResult = 0;
			if( obj != null )
			{
				// A null argument compares as equal; e.g. floor 3 against floor 1 gives 2, so
				// lower numbers sort first.
				compareResult = number - ((Floor)obj).Number;
			}
			return compareResult;
		}

		#endregion IComparable Members


		public override string ToString()
		{
			return General.Format( "Floor {0}", number );
		}
	}
}
