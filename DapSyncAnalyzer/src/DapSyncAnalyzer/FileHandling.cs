/*
 * Loads three kinds of input for the analyzer: DAP location files, the DAP Sync Master file and
 * the Traffic Bearer Control file. For location files, OpenLocationFile checks the first line and
 * hands off to a CSV loader (delegated to Building.GetBuilding) or to an XML loader. The XML
 * loader builds a temporary Area → Building → Floor → DAP/Line model through the XmlRead* helpers,
 * then flattens it into the DapSyncTree.Building with absolute coordinates. OpenSMFile turns "set"
 * elements into a RecNum/dnr table. OpenTbcFile reads a space-delimited CSV, using column
 * definitions from a header file beside the executable when one exists. The static folder field is
 * set by OpenLocationXMLFile before parsing, and XmlReadFloor reads it to resolve floor image
 * paths, so it must only be reached through that method.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using IPDect.CommonLibrary;
using IPDect.DrawingObjectsLibrary;

namespace DapSyncAnalyzer
{
	/// <summary>
	/// A helper class to read the files used by the analyzer
	/// </summary>
	public sealed class FileHandling
	{
        /// <summary>
        /// Private so the class is never instantiated; every member is static.
        /// </summary>
        private FileHandling()
		{
            
		}

		/// <summary>
		/// Opens a file with DAP locations, either in CSV or in XML format.
		/// </summary>
		/// <param name="filePath">The file to open.</param>
		/// <param name="building">The building to store the locations in.</param>
		public static bool OpenLocationFile(string filePath, DapSyncTree.Building building)
		{
			// The file is opened only to peek at its first line and is closed before dispatch, so
			// the chosen loader can open the file again from the start.
			StreamReader reader = new StreamReader(filePath);
			Diag.TraceProgramFlow();
			string firstLine = reader.ReadLine();
			reader.Close();
			// Anything shorter than six characters cannot match a signature, and Substring(0, 6)
			// below would throw on it.
			if(firstLine == null || firstLine.Length < 6)
			{
				return false;
			}
			// Matching is case-sensitive on the first six characters. For example, "<?xml
			// version=\"1.0\"?>" yields "<?xml " and goes to the XML loader, while a CSV header
			// beginning "RPN,Floor" yields "RPN,Fl".
			switch(firstLine.Substring(0, 6))
			{
				case "RPN,Fl":
					return OpenLocationCSVFile(filePath, building);
				case "<?XML ":
				case "<?xml ":
					return OpenLocationXMLFile(filePath, building);
			}
			// Unknown formats return false without clearing or touching the building.
			return false;
		}

		/// <summary>
		/// Opens the selected DAP Sync Master file
		/// </summary>
		/// <returns>DataTable</returns>
		/// <exception cref="System.ArgumentException"></exception>
		/// <exception cref="System.IO.IOException"></exception>
		/// <exception cref="System.IO.FileNotFoundException"></exception>
		public static DataTable OpenSMFile(string filePath)
		{
			Diag.TraceProgramFlow();
			// A missing file returns null here, unlike OpenTbcFile, which throws.
			if(File.Exists(filePath) == false)
			{
				return null;
			}
			DataTable table = null;
			StreamReader reader = null;
			XmlTextReader xmlReader = null;
			try
			{
				table = new DataTable();
				reader = new StreamReader(filePath);
				xmlReader = new XmlTextReader(reader);
				// With no resolver, external DTDs and entities referenced by the file are not
				// fetched.
				xmlReader.XmlResolver = null;
				
				DataColumn column;
				column = table.Columns.Add("RecNum", typeof(int));
				column = table.Columns.Add("dnr", typeof(int));

				XmlDocument doc = new XmlDocument();
				doc.Load(xmlReader);

				IEnumerator nodeEnum;
			    
			    // Walks the document's top-level nodes looking for a "file" element; only the
			    // first one is processed (see the break below).
			    nodeEnum = doc.GetEnumerator();
			    while(nodeEnum.MoveNext())
			    {
				    XmlNode node = (XmlNode)nodeEnum.Current;
				    if(node.Name == "file")
				    {
					    // Reassigning nodeEnum to the child enumerator works only because the
					    // outer loop breaks right after this block.
					    nodeEnum = node.ChildNodes.GetEnumerator();
					    while(nodeEnum.MoveNext())
					    {
						    XmlNode childNode = (XmlNode)nodeEnum.Current;
						    if(childNode.Name == "data")
						    {
								foreach(XmlNode dataNode in childNode.ChildNodes)
								{
									if(dataNode.Name == "set")
									{
										DataRow dtRow = table.NewRow();
										// GetNamedItem returns null when RecNum is absent, and the
										// resulting NullReferenceException is not caught here, so
										// it reaches the caller unwrapped.
										dtRow["RecNum"] = XmlConvert.ToInt32(dataNode.Attributes.GetNamedItem("RecNum").Value) ;
										string data = string.Empty ;
										data = dataNode.FirstChild.Value ;
										// dnr is the third comma-separated field of the set's
										// text. Example: "a,b,42,c" gives pos1=1, pos2=3, pos3=6,
										// so Substring(4, 2) = "42". With fewer than three commas
										// pos3 is -1, and Substring throws
										// ArgumentOutOfRangeException, which is not caught here.
										int pos1 = data.IndexOf(',',0) ;
										int pos2 = data.IndexOf(',',pos1 + 1) ;
										int pos3 = data.IndexOf(',',pos2 + 1) ;
										dtRow["dnr"] = int.Parse(data.Substring(pos2+1,(pos3-pos2)-1),CultureInfo.InvariantCulture) ;
										table.Rows.Add(dtRow) ;
									}
								}
								// Only the first "data" element under "file" is read.
								break;
						    }
					    }
					    break;
				    }
			    }
			    // A file with no "set" rows is reported as null, the same result as a missing
			    // file.
			    if(table.Rows.Count == 0)
			    {
				    return null;
			    }
			    else
			    {
				    return table;
			    }
			}
			catch(DataException e)
			{
				// Parse and data errors dispose the partial table and are rethrown as IOException.
				// For XML errors, the line and position are copied into the message.
				table.Dispose();
				Diag.Except(e);
				throw new IOException("Error while reading file");
			}
			catch(XmlException ex)
			{
				table.Dispose();
				Diag.Except(ex);
				throw new IOException("Error while reading file \nLine: "+ex.LineNumber+"\nPosition: "+ex.LinePosition);
			}
			finally
			{
				// Both readers are closed on every path, including after a successful return.
				if(xmlReader != null)
				{
					xmlReader.Close();
				}
				if(reader != null)
				{
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Opens a DapSync Analyze Traffic Bearer Control File.
		/// </summary>
		/// <param name="filePath">The file to open.</param>
		/// <returns>A DataTable containing the tbc data.</returns>
		public static DataTable OpenTbcFile(string filePath)
		{
			CsvReader reader = null;
			DataTable result = null;
			Diag.TraceProgramFlow();
			
			// A missing TBC file is an error here rather than a null result.
			if(File.Exists(filePath) == false)
			{
				throw new IOException("File does not exist");
			}
			try
			{
				// OpenTbcHeader returns null when the header file is absent or cannot be read. The
				// reader is then built with false instead of a prepared column table.
				result = OpenTbcHeader(filePath) ;
				if(result == null)
				{
					reader  = new CsvReader(filePath, false, ' ');
				}
				else
				{
                    reader = new CsvReader(filePath, result, ' ');
				}

				result = reader.ReadToEnd();
				// A column named "0", if the reader produced one, is dropped before the table is
				// returned.
				if(result.Columns["0"] != null)
				{
					result.Columns.Remove("0");
				}
				return result;
				}
			catch(FormatException exc)
			{
				Diag.Except(exc);
				throw new IOException("Error while reading file");
			}
			catch(ArgumentException exc)
			{
				Diag.Except(exc);
				throw new IOException("Error while reading file");
			}
			finally
			{
				if(reader != null)
				{
					reader.Dispose();
				}
			}
		}

		/// <summary>
		/// Opens a CSV file with Dap Locations.
		/// </summary>
		/// <param name="FilePath">The file to open.</param>
		/// <param name="Building">Building to store the locations in.</param>
		private static bool OpenLocationCSVFile(string FilePath, DapSyncTree.Building Building)
		{
			Diag.TraceProgramFlow();
			try
			{
				// The building is cleared first, so a failed load still leaves it empty. Any
				// exception from the load is wrapped in an IOException that keeps the original as
				// its inner exception.
				Building.ClearBuilding();
				return Building.GetBuilding(FilePath);
			}
			catch(Exception e)
			{
				throw new IOException("Error reading CSV file: " + e.Message, e);
			}
		}

		/// <summary>
        /// Opens a DapSync Analyze Traffic Bearer Control Header File.
		/// </summary>
        /// <returns>A DataTable containing the tbc header data.</returns>
        private static DataTable OpenTbcHeader(string FilePath)
		{
			// The header is always looked up in the executable's directory under HeaderFileName,
			// independent of where the data file lives.
			string hdrFileName = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) +
				Path.DirectorySeparatorChar+HeaderFileName ;
			Diag.TraceProgramFlow();
			if(File.Exists(hdrFileName) == false)
			{
				return null;
			}
			StreamReader reader = null;
			DataTable table = null;
			try
			{
				reader = new StreamReader(hdrFileName);
				string line = reader.ReadLine();
				// The first header line is a comma-separated list of column names, and each
				// becomes a column of the returned table.
				string[] fieldValues = line.Split(',');
				table = new DataTable("Traffic Bearer Control Data");
				foreach(string field in fieldValues)
				{
					table.Columns.Add(field);
				}
				string read = null;
				// Each following line is split on '[', ']' and '"'. For example, Status[3]="Idle"
				// gives ["Status", "3", "=", "Idle", ""], which stores ExtendedProperties[3] =
				// "Idle" on column Status. Lines with fewer than four pieces, or naming an unknown
				// column, are skipped.
				char[] delimiters = new char[]{'[',']','"'};
				while((read = reader.ReadLine()) != null)
				{
					 fieldValues = read.Split(delimiters);
					if(fieldValues.Length > 3 && table.Columns[fieldValues[0]] != null)
					{
						table.Columns[fieldValues[0]].ExtendedProperties.Add(int.Parse(fieldValues[1],CultureInfo.InvariantCulture),fieldValues[3]);
					}
				}
				reader.Close();
				return table;
			}
			catch(IOException e)
			{
				Diag.Trace(Diag.TraceLevels.WARNING,e);
				if(table != null)
				{
					table.Dispose();
				}
				if(reader != null)
				{
					reader.Close();
				}
				return null;
			}
		}
		
		#region XML
        
        /// <summary>
		/// Opens an xml file with dap locations.
		/// </summary>
		/// <param name="filePath">path to the xml file to open.</param>
		/// <param name="Building">The building to add the locations to.</param>
		private static bool OpenLocationXMLFile(string filePath, DapSyncTree.Building Building)
		{
            string Version = string.Empty;
			StreamReader reader = null;
			XmlTextReader xmlReader = null;
            // Receives everything XmlReadArea parses. Its buildings and floors are then copied
            // into Building below.
            Area Area = new Area();
            Diag.TraceProgramFlow();
			try
			{
				// Building is cleared and given a fresh floor collection before parsing. If the
				// file turns out to be invalid, it stays empty.
				Building.ClearBuilding();
                Building.Floors = new FloorCollection();

                reader = new StreamReader(filePath);
				xmlReader = new XmlTextReader(reader);
				xmlReader.XmlResolver = null;
				XmlDocument doc = new XmlDocument();
                // Must be set before doc.Load and the XmlRead* calls, because XmlReadFloor
                // resolves Image paths against it.
                folder = General.QualifyPath(Path.GetDirectoryName(filePath));
				// Only significant whitespace is kept, so indentation does not appear as child
				// text nodes. Empty value elements therefore fail the HasChildNodes checks in the
				// helpers.
				xmlReader.WhitespaceHandling = WhitespaceHandling.Significant;
				doc.Load(xmlReader);
				IEnumerator enumerator;
				enumerator = doc.GetEnumerator();

				while(enumerator.MoveNext())
				{
					XmlNode node = (XmlNode)enumerator.Current ;
                    // The root is matched by local name, ignoring case. A missing Version
                    // attribute makes GetNamedItem return null, which ends in the
                    // NullReferenceException handler below.
                    if(node.LocalName.Equals("LocationXMLFile",StringComparison.InvariantCultureIgnoreCase))
					{
                        Version = node.Attributes.GetNamedItem("Version").Value ;
                        enumerator = node.ChildNodes.GetEnumerator();
						while(enumerator.MoveNext())
						{
                            XmlNode childNode = (XmlNode)enumerator.Current ;
                            // Only the first Area element is used: the method returns true as soon
                            // as it has been copied.
                            if (childNode.LocalName.Equals("Area", StringComparison.InvariantCultureIgnoreCase))
                            {
                                XmlReadArea(childNode, Area);
                                foreach (Building building in Area.Buildings)
                                {
                                    foreach (Floor floor in building.Floors)
                                    {
                                        // Floors from every building are appended, so two
                                        // buildings with the same floor number both contribute a
                                        // floor.
                                        Building.Floors.Add(floor);
                                        if (floor.Daps.Count != 0)
                                        {
                                            // Cellar and floor counts grow only from floors that
                                            // hold DAPs. Example: a floor numbered -2 with Cellars
                                            // 0 sets Cellars to 2, and a floor numbered 3 with
                                            // NbrOfFloors 2 sets NbrOfFloors to 4.
                                            if (floor.Number < 0 && -floor.Number >= Building.Cellars)
                                            {
                                                Building.Cellars = -floor.Number;
                                            }
                                            else if (floor.Number >= Building.NbrOfFloors)
                                            {
                                                Building.NbrOfFloors = floor.Number + 1;
                                            }
                                        }
                                        // Absolute offset of the floor: area origin + building
                                        // position and origin + floor position and origin.
                                        // Example: area origin X 10, building X 5, building origin
                                        // X 0, floor X 2, floor origin X 1 gives 18, and a DAP
                                        // with X 3 lands at 21.
                                        PointF buildingPoint = new PointF(
                                            Area.OriginF.X + building.X + building.OriginF.X + floor.X + floor.OriginF.X,
                                            Area.OriginF.Y + building.Y + building.OriginF.Y + floor.Y + floor.OriginF.Y);
                                        foreach (Dap dap in floor.Daps)
                                        {
                                            PointF dappoint = new PointF(buildingPoint.X + dap.X, buildingPoint.Y + dap.Y);
                                            // An empty MAC selects the AddDap overload without a
                                            // MAC argument.
                                            if (dap.Mac.Length == 0)
                                            {
                                                Building.AddDap(dap.Rpn, floor.Number, dappoint, dap.Info.ToString());
                                            }
                                            else
                                            {
                                                Building.AddDap(dap.Rpn, floor.Number, dappoint, dap.Info.ToString(), dap.Mac);
                                            }
                                        }
                                        foreach (Line line in floor.Lines)
                                        {
                                            Building.Lines.Add(new DapSyncTree.Line(
                                                line.A.X + buildingPoint.X,
                                                line.A.Y + buildingPoint.Y,
                                                line.B.X + buildingPoint.X,
                                                line.B.Y + buildingPoint.Y,
                                                floor.Number));
                                        }
                                        // One building outline per floor, tagged with that floor's
                                        // number. Its position uses only the area origin and the
                                        // building X/Y, not the building or floor origins.
                                        Building.Lines.Add(new RectangleF(
                                            Area.OriginF.X + building.X,
                                            Area.OriginF.Y + building.Y,
                                            building.Width,
                                            building.Height), floor.Number);
                                    }
                                }
                                // Floors placed directly under the Area have no building offset.
                                // Unlike building floors, they are not added to Building.Floors;
                                // only their DAPs, lines and floor counts are taken over.
                                foreach (Floor floor in Area.Floors)
                                {
                                    if (floor.Daps.Count != 0)
                                    {
                                        if (floor.Number < 0 && -floor.Number >= Building.Cellars)
                                        {
                                            Building.Cellars = -floor.Number;
                                        }
                                        else if (floor.Number >= Building.NbrOfFloors)
                                        {
                                            Building.NbrOfFloors = floor.Number + 1;
                                        }
                                    }
                                    PointF buildingPoint = new PointF(
                                        Area.OriginF.X + floor.X + floor.OriginF.X,
                                        Area.OriginF.Y + floor.Y + floor.OriginF.Y);
                                    foreach (Dap dap in floor.Daps)
                                    {
                                        PointF dappoint = new PointF(buildingPoint.X + dap.X, buildingPoint.Y + dap.Y);
                                        if (dap.Mac.Length == 0)
                                        {
                                            Building.AddDap(dap.Rpn, floor.Number, dappoint, dap.Info.ToString());
                                        }
                                        else
                                        {
                                            Building.AddDap(dap.Rpn, floor.Number, dappoint, dap.Info.ToString(), dap.Mac);
                                        }
                                    }
                                    foreach (Line line in floor.Lines)
                                    {
                                        Building.Lines.Add(new DapSyncTree.Line(
                                            line.A.X + buildingPoint.X,
                                            line.A.Y + buildingPoint.Y,
                                            line.B.X + buildingPoint.X,
                                            line.B.Y + buildingPoint.Y,
                                            floor.Number));
                                    }
                                }
                                // The building takes its size and origin from the Area, not from
                                // any building element.
                                Building.Width = Area.Width;
                                Building.Height = Area.Height;
                                Building.Origin = Area.OriginF;
                                return true;
                            }
						}
						break;
                    }
				}
			}
			catch(FormatException e)
			{
				// Parse, XML, missing-node and I/O errors are shown in a message box and reported
				// as false. Other exception types propagate to the caller.
				MsgBox.Show(e.Message, "Error while parsing XML file.", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
			}
			catch(XmlException e)
			{
				MsgBox.Show(e.Message, "Error while reading XML file.", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
			}
			catch(NullReferenceException e)
			{
				MsgBox.Show(e.Message, "Error while reading XML file.", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
			}
            catch(IOException e)
            {
				MsgBox.Show(e.Message, "Error while reading file from disk.", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
			finally
			{
				// Readers are closed on every exit, including the early return true.
				if(xmlReader != null)
				{
					xmlReader.Close();
				}
				if(reader != null)
				{
					reader.Close();
				}
			}
			// Reached when there is no LocationXMLFile root or it has no Area child.
			return false;
        }

		private static void XmlReadArea(XmlNode Node, Area Area)
		{
            // Origin defaults to (0, 0). It is assigned after the loop, so OriginX and OriginY may
            // appear in any order or be left out.
            PointF origin = new Point();
			Diag.TraceProgramFlow();
			foreach(XmlNode node in Node.ChildNodes)
			{
				// Elements without children, such as empty ones, are skipped and their fields keep
				// their defaults. Names are matched case-sensitively, and unknown names are
				// ignored.
				if(node.HasChildNodes)
				{
                    switch(node.LocalName)
                    {
                        case "Width":
                            Area.Width = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "Height":
                            Area.Height = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "OriginX":
                            origin.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "OriginY":
                            origin.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        // Both "Floors" and "FloorCollection" are accepted here. Floors listed
                        // here become Area.Floors, which the caller places without any building
                        // offset.
                        case "Floors":
                        case "FloorCollection":
                            Area.Floors = XmlReadFloors(node);
                            break;
                        case "Buildings":
                        case "BuildingCollection":
                            Area.Buildings = XmlReadBuildings(node);
                            break;
                    }
				}
			}
            Area.OriginF = origin;
		}

		private static Building XmlReadBuilding(XmlNode Node)
		{
			Building Building = new Building();
            PointF origin = new Point();
			Diag.TraceProgramFlow();
			// The Name attribute is required; if it is absent, GetNamedItem returns null and
			// .Value throws.
			Building.Name = Node.Attributes.GetNamedItem("Name").Value;
			foreach(XmlNode node in Node.ChildNodes)
			{
				if(node.HasChildNodes)
				{
                    switch(node.LocalName)
                    {
                        case "Width":
                            Building.Width = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "Height":
                            Building.Height = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "OriginX":
                            origin.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "OriginY":
                            origin.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "Info":
                            Building.Info = node.FirstChild.Value;
                            break;
                        case "X":
                            Building.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "Y":
                            Building.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        // Only "Floors" is recognised inside a building; "FloorCollection" is
                        // ignored here.
                        case "Floors":
                            Building.Floors = XmlReadFloors(node);
                            break;
                    }
				}
			}
            Building.OriginF = origin;
            return Building ;
        }

        private static BuildingCollection XmlReadBuildings(XmlNode Node)
		{
			BuildingCollection buildings = new BuildingCollection();
			Diag.TraceProgramFlow();
			foreach(XmlNode node in Node.ChildNodes)
			{
				// Child elements must be named exactly "Building", case-sensitive.
				if(node.LocalName == "Building")
				{
					buildings.Add(XmlReadBuilding(node));
				}
			}
			return buildings;
		}

        private static Dap XmlReadDAP(XmlNode Node)
		{
			Diag.TraceProgramFlow();
            Dap dap;
			// When the element has any attributes, RPN is required and parsed as hexadecimal with
			// no "0x" prefix allowed. For example, "1A" gives 26. Without attributes, the default
			// Dap constructor is used.
			if(Node.Attributes.Count > 0)
			{
                dap = new Dap(int.Parse(Node.Attributes.GetNamedItem("RPN").Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
			}
			else
			{
                dap = new Dap();
			}
			foreach (XmlNode node in Node.ChildNodes)
			{
				if (node.HasChildNodes)
				{
					switch (node.LocalName)
					{
						case "Info":
							dap.Info = node.FirstChild.Value;
							break;
						case "X":
                            dap.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case "Y":
                            dap.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case "MAC":
                            dap.Mac = node.FirstChild.Value;
							break;
					}
				}
			}
			return dap;
		}

		private static DapCollection XmlReadDAPs(XmlNode Node)
		{
            DapCollection daps = new DapCollection();
			Diag.TraceProgramFlow();
			foreach(XmlNode node in Node.ChildNodes)
			{
                // Only children named exactly "DAP" are read; others are ignored.
                if(node.LocalName == "DAP")
				{
					daps.Add(XmlReadDAP(node));
				}
			}
			return daps;
		}

		private static Floor XmlReadFloor(XmlNode Node)
		{
			// Every Floor element needs an integer Number attribute, which becomes the floor
			// number used for cellar and floor counts.
			Floor Floor = new Floor(XmlConvert.ToInt32(Node.Attributes.GetNamedItem("Number").Value));
            PointF origin = new Point();
			Diag.TraceProgramFlow();

			foreach(XmlNode node in Node.ChildNodes)
			{
				if(node.HasChildNodes)
				{
                    switch(node.LocalName)
                    {
                        case "Width":
                            Floor.Width = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "Height":
                            Floor.Height = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "OriginX":
                            origin.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "OriginY":
                            origin.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "Info":
                            Floor.Info = node.FirstChild.Value;
                            break;
                        case "X":
                            Floor.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "Y":
                            Floor.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "DAPs":
							Floor.Daps = XmlReadDAPs(node);
                            break;
                        case "Lines":
							Floor.Lines = XmlReadLines(node);
                            break;
                        case "Image":
                            // The image path is resolved against the location file's directory.
                            // Path.Combine keeps an absolute value unchanged. ImageFile is set
                            // only when the file exists, otherwise it is left as it was.
                            if (File.Exists(Path.Combine(folder, node.FirstChild.Value)))
							{
								Floor.ImageFile = Path.Combine(folder, node.FirstChild.Value);
							}
                            break;
                    }

				}
			}
            Floor.OriginF = origin;
            return Floor;
		}

		private static FloorCollection XmlReadFloors(XmlNode Node)
		{
			FloorCollection floors = new FloorCollection();
			Diag.TraceProgramFlow();
			foreach(XmlNode node in Node.ChildNodes)
			{
				// Floor elements are matched ignoring case, unlike Building, DAP and Line
				// elements.
				if(node.LocalName.Equals("Floor",StringComparison.InvariantCultureIgnoreCase))
				{
					floors.Add(XmlReadFloor(node));
				}
			}
			return floors;
		}

		private static Line XmlReadLine(XmlNode Node)
		{
            // Endpoint coordinates default to 0 when X1, Y1, X2 or Y2 are missing or empty.
            PointF A = new PointF();
            PointF B = new PointF();

			Diag.TraceProgramFlow();
			foreach(XmlNode node in Node.ChildNodes)
			{
				if(node.HasChildNodes)
				{
                    switch(node.LocalName)
                    {
                        case "X1":
                            A.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "Y1":
                            A.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "X2":
                            B.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                        case "Y2":
                            B.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
                            break;
                    }
				}
			}
			// Every line is created with Color.Black and 1f, whatever the file contains.
			return new Line(A, B, Color.Black, 1f);
		}

        private static LineCollection XmlReadLines(XmlNode Node)
		{
			LineCollection Lines = new LineCollection();
			Diag.TraceProgramFlow();
			foreach(XmlNode node in Node.ChildNodes)
			{
				// Only children named exactly "Line" are read.
				if(node.LocalName == "Line")
				{
					Lines.Add(XmlReadLine(node));
				}
			}
			return Lines;
		}
		#endregion
		#region Declarations
        /// <summary>
		/// Filename of the traffic bearer control header file
		/// </summary>
        public const string HeaderFileName = "pmtbc_hdr.txt";

        /// <summary>
        /// Directory of the last XML location file opened; it stays empty until OpenLocationXMLFile
        /// runs.
        /// </summary>
        private static string folder = string.Empty;
		#endregion
	}
}
