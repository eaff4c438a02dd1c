using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using IPDect.CommonLibrary;
using LegacyDAP;


namespace DapSyncTree
{
	/// <summary>
	/// The building of the analyzer: the cluster read from a visibility file, a second cluster to
	/// compare it with, and the location plan (DAP places, floors, lines) read from a location file.
	/// A radio's slot in a cluster is its RPN.
	/// </summary>
	/// <remarks>
	/// Visibility file (visadm*.txt): a first line starting with "VISIB", then one line a radio:
	/// "RPN = 2, locked on 1 at distance 001 from root 1: 1/46 3/38/12". After the colon come the
	/// radios this one hears as RPN/RSSI or RPN/RSSI/phase difference (hex, decimal, decimal; no
	/// phase difference is 0). A radio locked on itself or on no radio is a cluster master.
	/// Other lines are skipped.
	/// </remarks>
	public class Building : MBuilding
	{
		const int Warning = 1;
		const int Plus = 6;
		const int Minus = 7;
		const int Equal = 8;
		const int Changed = 9;

		static readonly Regex VisibilityLine = new Regex(
			@"^RPN\s*=\s*([0-9a-fA-F]+)\s*,\s*locked on\s*([0-9a-fA-F]*)\s+at distance\s+(\d+)\s+from root\s*([0-9a-fA-F]*)\s*:(.*)$" );

		Cluster cluster;
		Cluster compareCluster;
		IPDect.DrawingObjectsLibrary.FloorCollection floors;
		Lines lines;
		float width;
		float height;
		PointF origin;


		public Building()
		{
			cluster = new Cluster();
			SetCluster( cluster );
			cluster.Initialize();
			lines = new Lines();
			floors = new IPDect.DrawingObjectsLibrary.FloorCollection();
		}


		public Cluster Cluster
		{
			get
			{
				return cluster;
			}
		}


		public IPDect.DrawingObjectsLibrary.FloorCollection Floors
		{
			get
			{
				return floors;
			}
			set
			{
				floors = value;
			}
		}


		public float Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}


		public Lines Lines
		{
			get
			{
				return lines;
			}
		}


		/// <summary>
		/// The loader's notes: the radios of the visibility file that the location file does not
		/// place. Empty when every radio has its place.
		/// </summary>
		public string LocationFileResult
		{
			get
			{
				StringBuilder missing = new StringBuilder();
				foreach( Dap dap in cluster.DapArray )
				{
					if( dap.RPN != MDAP.NumDapsConst && ! dap.LocationInit )
					{
						missing.AppendFormat( " {0:x}", dap.RPN );
					}
				}
				return missing.Length == 0 ? string.Empty : "DAPs without a place in the location file:" + missing.ToString();
			}
		}


		public PointF Origin
		{
			get
			{
				return origin;
			}
			set
			{
				origin = value;
			}
		}


		public float Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}


		public void AddDap( int rpn, int floor, PointF position, string info )
		{
			AddDap( rpn, floor, position, info, string.Empty );
		}


		/// <summary>
		/// Places the radio of this RPN on a floor of the plan.
		/// </summary>
		public void AddDap( int rpn, int floor, PointF position, string info, string mac )
		{
			Diag.TraceProgramFlow();

			if( rpn < 0 || rpn >= MDAP.NumDapsConst )
			{
				throw new FormatException( General.Format( "RPN {0:x} is out of range", rpn ) );
			}
			Dap dap = cluster.DapArray[rpn];
			// The text is a line of the DAP's description, as the location window shows it before the MAC.
			dap.SetLocation( floor, (int)position.X, (int)position.Y, info + "\r\n" );
			dap.RelativePositionX = position.X;
			dap.RelativePositionY = position.Y;
			dap.Mac = mac;
		}


		/// <summary>
		/// Compares the cluster with the one of a second visibility file and marks each radio: equal
		/// when it is locked on the same radio at the same distance, a warning when it is locked
		/// otherwise, minus when the second file lacks it. Radios only the second file holds join
		/// the tree with a plus. Returns false, and marks nothing, when the files give the same
		/// cluster.
		/// </summary>
		public bool CompareClusters( string visibilityFile )
		{
			Diag.TraceProgramFlow();

			GetClusterData( visibilityFile, true );
			bool different = false;
			for( int rpn = 0; rpn < MDAP.NumDapsConst; rpn++ )
			{
				int mark = Mark( cluster.DapArray[rpn], compareCluster.DapArray[rpn] );
				different |= mark != 0 && mark != Equal;
			}
			if( ! different )
			{
				return false;
			}

			string name = Path.GetFileName( visibilityFile );
			cluster.ClearDAPArray( false );
			for( int rpn = 0; rpn < MDAP.NumDapsConst; rpn++ )
			{
				Dap dap = cluster.DapArray[rpn];
				Dap other = compareCluster.DapArray[rpn];
				switch( Mark( dap, other ) )
				{
					case Plus:
						dap.Configure( other.RPN, other.Level, other.ClusterMaster, other.LocalMaster );
						dap.Icon = Plus;
						dap.AddInfoString( "\r\nOnly in " + name + "\r\n" );
						break;
					case Minus:
						dap.Icon = Minus;
						dap.AddInfoString( "\r\nNot in " + name + "\r\n" );
						break;
					case Changed:
						dap.Icon = Warning;
						dap.AddInfoString( General.Format( "\r\nIn {0}: locked on {1:x} at distance {2:000}\r\n", name, other.LocalMaster, other.Level ) );
						break;
					case Equal:
						dap.Icon = Equal;
						break;
				}
			}
			return true;
		}


		/// <summary>
		/// Reads a visibility file into the cluster, or with compare into the compare cluster.
		/// </summary>
		public void GetClusterData( string visibilityFile, bool compare )
		{
			Diag.TraceProgramFlow();

			if( compare && compareCluster == null )
			{
				compareCluster = new Cluster();
				SetCompareCluster( compareCluster );
				compareCluster.Initialize();
			}
			Cluster target = compare ? compareCluster : cluster;
			using( StreamReader reader = new StreamReader( visibilityFile ) )
			{
				string line = reader.ReadLine();
				if( line == null || ! line.StartsWith( "VISIB", StringComparison.Ordinal ) )
				{
					throw new FormatException( "This is not a visibility file: " + visibilityFile );
				}
				target.ClearDAPArray( true );
				for( int lineNumber = 2; ( line = reader.ReadLine() ) != null; lineNumber++ )
				{
					if( line.StartsWith( "RPN", StringComparison.Ordinal ) )
					{
						ReadRadio( target, line, lineNumber );
					}
				}
			}
		}


		/// <summary>
		/// Reads a location file in the CSV layout (header "RPN,Floor,x,y,Info"; RPN in hex, the
		/// others decimal). Returns false when a column is missing.
		/// </summary>
		public bool GetBuilding( string csvFile )
		{
			Diag.TraceProgramFlow();

			CsvReader reader = new CsvReader( csvFile, true );
			try
			{
				DataTable table = reader.ReadToEnd();
				if( table.Columns["RPN"] == null || table.Columns["Floor"] == null || table.Columns["x"] == null || table.Columns["y"] == null )
				{
					return false;
				}
				foreach( DataRow row in table.Rows )
				{
					int floor = int.Parse( row["Floor"].ToString(), CultureInfo.InvariantCulture );
					AddDap( int.Parse( row["RPN"].ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture ), floor,
						new PointF( int.Parse( row["x"].ToString(), CultureInfo.InvariantCulture ), int.Parse( row["y"].ToString(), CultureInfo.InvariantCulture ) ),
						table.Columns["Info"] == null ? string.Empty : row["Info"].ToString() );
					if( floor < 0 && -floor >= Cellars )
					{
						Cellars = -floor;
					}
					else if( floor >= NbrOfFloors )
					{
						NbrOfFloors = floor + 1;
					}
				}
				return true;
			}
			finally
			{
				reader.Dispose();
			}
		}


		/// <summary>
		/// How a radio of the cluster compares with its slot in the compare cluster: 0 when neither
		/// holds a radio, else Plus, Minus, Equal or Changed.
		/// </summary>
		static int Mark( Dap dap, Dap other )
		{
			if( dap.RPN == MDAP.NumDapsConst )
			{
				return other.RPN == MDAP.NumDapsConst ? 0 : Plus;
			}
			if( other.RPN == MDAP.NumDapsConst )
			{
				return Minus;
			}
			return ( dap.LocalMaster == other.LocalMaster && dap.Level == other.Level ) ? Equal : Changed;
		}


		/// <summary>
		/// One radio's line: its place in the tree, and its row of the RSSI and phase difference
		/// grids.
		/// </summary>
		static void ReadRadio( Cluster target, string line, int lineNumber )
		{
			Match match = VisibilityLine.Match( line );
			if( ! match.Success )
			{
				throw new FormatException( General.Format( "Line {0} is not a visibility line: {1}", lineNumber, line ) );
			}
			int rpn = ReadRpn( match.Groups[1].Value, lineNumber );
			int localMaster = match.Groups[2].Value.Length == 0 ? rpn : ReadRpn( match.Groups[2].Value, lineNumber );
			int clusterMaster = match.Groups[4].Value.Length == 0 ? MDAP.NumDapsConst : ReadRpn( match.Groups[4].Value, lineNumber );
			int level = int.Parse( match.Groups[3].Value, CultureInfo.InvariantCulture );
			if( localMaster == rpn )
			{
				level = 0;
				clusterMaster = rpn;
			}

			target.ClearVisibility( rpn );
			foreach( string heard in match.Groups[5].Value.Split( new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries ) )
			{
				string[] fields = heard.Split( '/' );
				if( fields.Length < 2 || fields.Length > 3 )
				{
					throw new FormatException( General.Format( "Line {0}: \"{1}\" is not RPN/RSSI[/phase difference]", lineNumber, heard ) );
				}
				int other = ReadRpn( fields[0], lineNumber );
				target.SetVisibility( rpn, other, short.Parse( fields[1], CultureInfo.InvariantCulture ),
					fields.Length == 3 ? short.Parse( fields[2], CultureInfo.InvariantCulture ) : (short)0 );
			}
			target.DapArray[rpn].Configure( rpn, level, clusterMaster, localMaster );
		}


		static int ReadRpn( string text, int lineNumber )
		{
			int rpn = int.Parse( text, NumberStyles.HexNumber, CultureInfo.InvariantCulture );
			if( rpn >= MDAP.NumDapsConst )
			{
				throw new FormatException( General.Format( "Line {0}: RPN {1} is out of range", lineNumber, text ) );
			}
			return rpn;
		}
	}
}
