/*
 * Loads and saves location maps. OpenFile looks at a file's first line and passes the file to one
 * of four readers: the CSV location layout, the visibility list, LocationXML or RPN-ADM text. The
 * SaveFile overloads send an Area to the writer for the visibility, LocationXML or RPN-ADM format.
 * The LocationXML reader walks the tree from the area down through buildings, floors, DAPs and
 * lines in small XmlRead* methods, and the XmlWrite* methods mirror it using the same element-name
 * constants. The area being saved, the output stream, the saved path, the image folder of the file
 * being read and its format version live in static fields shared by every member, so loads and
 * saves must run one at a time.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using IPDect.CommonLibrary;
using IPDect.DrawingObjectsLibrary;

namespace LocationBuilder
{
	#region File Handling
	public sealed class FileHandling
	{
		//Change this value whenever the xml format for location maps changes:
		public const int XmlVersion = 2;
		/// <summary>
		/// Element and attribute names shared by the XML reader and writer. The XmlRead* switch
		/// statements compare node names against these case-sensitively, while the collection
		/// readers for buildings, floors, DAPs and lines match case-insensitively, so renaming a
		/// constant changes the format on both sides at once.
		/// </summary>
		private const string ElementArea = "Area";
		private const string ElementBgColor = "BgColor";
		private const string ElementBuilding = "Building";
		private const string ElementBuildingCollection = "BuildingCollection";
		private const string ElementBuildings = "Buildings";
		private const string ElementColor = "Color";
		private const string ElementDap = "DAP";
		private const string ElementDaps = "DAPs";
		private const string ElementFillColor = "FillColor";
		private const string ElementFloor = "Floor";
		private const string ElementFloorCollection = "FloorCollection";
		private const string ElementFloors = "Floors";
		private const string ElementGridSize = "GridSize";
		private const string ElementGridVisible = "GridVisible";
		private const string ElementHeight = "Height";
		private const string ElementImage = "Image";
		private const string ElementIndependentDaps = "IndependentDAPs";
		private const string ElementInfo = "Info";
		private const string ElementLine = "Line";
		private const string ElementLineColor = "LineColor";
		private const string ElementLineWeight = "LineWeight";
		private const string ElementLines = "Lines";
		private const string ElementMac = "MAC";
		private const string ElementName = "Name";
		private const string ElementNumber = "Number";
		private const string ElementOriginX = "OriginX";
		private const string ElementOriginY = "OriginY";
		private const string ElementRpn = "RPN";
		private const string ElementSnapToGrid = "SnapToGrid";
		private const string ElementTransparant = "Transparant";
		private const string ElementVersion = "Version";
		private const string ElementWeight = "Weight";
		private const string ElementWidth = "Width";
		private const string ElementX = "X";
		private const string ElementX1 = "X1";
		private const string ElementX2 = "X2";
		private const string ElementY = "Y";
		private const string ElementY1 = "Y1";
		private const string ElementY2 = "Y2";
		/// <summary>
		/// Area being saved. The private SaveFile sets it before calling a writer, because the
		/// Save*File writers take no parameters and read the area from here.
		/// </summary>
		private static Area area;
		/// <summary>
		/// Directory of the LocationXML file being read. ReadLocationXmlFile sets it before
		/// parsing, and XmlReadArea, XmlReadBuilding and XmlReadFloor put it in front of stored
		/// image names.
		/// </summary>
		private static string folder;
		/// <summary>
		/// Path of the last file saved through the path-based SaveFile. XmlWriteImage copies images
		/// into its directory, so a save made through the Stream overload alone reuses whatever
		/// path was stored last.
		/// </summary>
		private static string fullPath;
		/// <summary>
		/// Output stream for the current save. Each writer wraps it in a StreamWriter and closes it
		/// when finished, so every save needs a fresh stream.
		/// </summary>
		private static Stream saveFileStream;
		/// <summary>
		/// Version read from the root Version attribute of the last LocationXML file opened.
		/// XmlReadFloor checks it while that same file is still being parsed, so it must be set
		/// before XmlReadArea runs.
		/// </summary>
		private static int xmlVersion;

		/// <summary>
		/// Private constructor: the class has only static members and is never instantiated.
		/// </summary>
		private FileHandling()
		{
		}

		#region Properties
		/// <summary>
		/// Version of the most recently read LocationXML file. It is 0 until such a file has been
		/// read, and saving does not change it.
		/// </summary>
		public static int GetXmlVersion
		{
			get
			{
				return xmlVersion;
			}
		}
		#endregion Properties

		#region Methods
		//***********************************************************************
		/// <summary>
		/// Opens a file
		/// </summary>
		/// <param name="filePath">Path to file</param>
		/// <returns>Area or DapCollection</returns>
		public static object OpenFile(string filePath)
		{
			string firstLine = string.Empty;

			Diag.TraceProgramFlow();
			//Open the file:
			using (StreamReader sr = new StreamReader(filePath))
			{
				//First determine what kind of file this is by looking at the first line:
				firstLine = sr.ReadLine();				
			}			
			// At least five characters are needed to compare the prefix. An empty file, where
			// ReadLine gives null, or a shorter first line falls through to return null.
			if (!string.IsNullOrEmpty(firstLine) && firstLine.Length >= 5)
			{
				int index;

				// The first five characters choose the reader: a CSV header starting "RPN,F", a
				// line starting "VISIB" as SaveVisibilityFile writes, or an XML declaration. Of
				// the XML declarations, only all-lower and all-upper "xml" are matched.
				switch (firstLine.Substring(0, 5))
				{
					case "RPN,F":
						return ReadLocationFile(filePath);
					case "VISIB":
						return ReadVisibilityFile(filePath);
					case "<?XML":
					case "<?xml":
						return ReadLocationXmlFile(filePath);
					default:
						// Any other first line is tried as RPN-ADM text, whose lines begin with a
						// hex RPN and a space. For "1a 00:01:02:03:04:05 ..." the space is at
						// index 2, "1a" parses as hex, and the whole file goes to ReadRpnAdmFile.
						index = firstLine.IndexOf(" ", StringComparison.InvariantCultureIgnoreCase);
						// A space at index 0, or no space at all (-1), fails this test, and the
						// method returns null.
						if (index > 0)
						{
							try
							{
								int field = int.Parse(firstLine.Substring(0, index), NumberStyles.HexNumber, CultureInfo.InvariantCulture);

								return ReadRpnAdmFile(filePath);
							}
							catch (FormatException)
							{
								// The first word is not hex, so the file is not recognised.
								return null;
							}
						}
						break;
				}
			}
			return null;
		} //OpenFile

		//***********************************************************************
		/// <summary>
		/// Save async file stream
		/// </summary>
		/// <param name="fileStream">File stream</param>
		/// <param name="area">Area object</param>
		/// <param name="filetype">File type</param>
		public static void SaveFile(Stream fileStream, Area area, FileType filetype)
		{
			Diag.TraceProgramFlow();
			// Stores the stream in the static field, where the writers read it. Calling this
			// overload directly leaves fullPath unchanged, so a LocationXML save copies images
			// into the folder of the last path-based save.
			saveFileStream = fileStream;
			SaveFile(area, filetype);
		} //SaveFile

		//***********************************************************************
		/// <summary>
		/// Save file based on file path
		/// </summary>
		/// <param name="filePath">Path to file</param>
		/// <param name="area">Area object</param>
		/// <param name="filetype">File type</param>		
		public static void SaveFile(string filePath, Area area, FileType filetype)
		{
			Diag.TraceProgramFlow();
			// The path is recorded first because XmlWriteImage, called from the LocationXML writer
			// and XmlWriteMap, takes the image target folder from it.
			fullPath = filePath;
			// A stream can still be open here only if the previous save had an unknown file type
			// and no writer ran to close it.
			if (saveFileStream != null)
			{
				saveFileStream.Close();
			}
			// File.Create creates or truncates the file, so a save cancelled later, as
			// SaveRpnAdmFile allows, leaves the file empty.
			saveFileStream = File.Create(filePath);
			// Continues through the Stream overload, which stores the stream and dispatches on the
			// file type.
			SaveFile(saveFileStream, area, filetype);
		} //SaveFile
				#endregion Methods
		#region PRIVATE METHODS --
		//******************************************************************
		/// <summary>
		/// Reads a location (RPN-LAYOUT.CSV) file.
		/// </summary>
		/// <param name="filePath">Path to file</param>
		/// <returns>FloorCollection</returns>
		private static FloorCollection ReadLocationFile(string filePath)
		{
			// Floors are created on demand from the Floor column, so the collection holds only
			// floors that have at least one row.
			FloorCollection floors = new FloorCollection();
			DataTable dt;
			// The finally block disposes the reader whether parsing succeeds or throws.
			CsvReader csvReader = new CsvReader(filePath, true);

			Diag.TraceProgramFlow();
			try
			{
				dt = csvReader.ReadToEnd();
				dt.TableName = "Location";
				int floor;

				foreach (DataRow row in dt.Rows)
				{
					// Floor must be a decimal integer. A non-numeric value throws FormatException,
					// which abandons the whole file and returns null instead of skipping the row.
					// Other exceptions, such as a missing column, are not caught here.
					floor = int.Parse(row["Floor"].ToString(), CultureInfo.InvariantCulture);
					if (floors[floor] == null)
					{
						floors[floor] = new Floor(floor);
					}
					// Each DAP is stored in its floor's collection under its RPN text, with the x,
					// y and Info columns passed to Dap as strings.
					floors[floor].Daps[row["RPN"].ToString()] = new Dap(row["RPN"].ToString(), floor, row["x"].ToString(),
						row["y"].ToString(), row["Info"].ToString());
				}
				return floors;
			}
			catch (FormatException exc)
			{
				Diag.Except(exc);
				MsgBox.Show(exc.Message, "Error while parsing CSV file.",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
			finally
			{
				csvReader.Dispose();
			}
		}//ReadLocationFile

		//***********************************************************************
		/// <summary>
		/// Reads a LocationXML file
		/// </summary>
		/// <param name="filePath">Path to file</param>
		/// <returns>Area</returns>
		private static Area ReadLocationXmlFile(string filePath)
		{
			Area area = null;
			StreamReader sr = null;
			XmlTextReader tr = null;

			Diag.TraceProgramFlow();
			try
			{
				XmlDocument xdoc = new XmlDocument();

				// Image names in the file are bare file names and are joined to this folder by
				// plain string concatenation. folder therefore has to end in a directory
				// separator: the system's own, as the image reader hands the path to native code.
				folder = Path.GetDirectoryName(filePath) + Path.DirectorySeparatorChar;
				sr = new StreamReader(filePath);
				tr = new XmlTextReader(sr);
				// Significant whitespace handling drops the indentation-only text nodes left by
				// the indented writer, so the child-node loops see elements and their values
				// rather than formatting.
				tr.WhitespaceHandling = WhitespaceHandling.Significant;
				// A null resolver stops the reader from fetching external resources such as those
				// a DOCTYPE could name. The files written here carry a DOCTYPE with no
				// identifiers.
				tr.XmlResolver = null;
				xdoc.Load(tr);
				//First node is the xml definition
				//Second node is the root node:
				foreach (XmlNode allNode in xdoc)
				{
					//Continue searching nodes that are indentifiers:
					//Is this a valid LocationXML file?
					if (allNode.LocalName.Equals("LocationXMLFile", StringComparison.InvariantCultureIgnoreCase))
					{
						//Determine what version of LocationXml we're reading:
						xmlVersion = (int)double.Parse(allNode.Attributes.GetNamedItem(ElementVersion).Value, CultureInfo.InvariantCulture);
						// The Version value just read is parsed as a double and truncated, so "2"
						// and "2.0" both give 2. A missing Version attribute ends in the
						// NullReferenceException handler. Only the first Area child is read, and
						// the loop stops there.
						foreach (XmlNode node in allNode.ChildNodes)
						{
							if (node.LocalName.Equals(ElementArea, StringComparison.InvariantCultureIgnoreCase))
							{
								area = new Area();
								XmlReadArea(node, area);
								break;
							}
						}
						// Only the first top-level node named LocationXMLFile, matched
						// case-insensitively, is examined.
						break;
					}
				}
				// A root with another name, or a LocationXMLFile root without an Area child,
				// leaves area null. That case is then reported through the XmlException handler,
				// the same as a malformed document.
				if (area == null)
				{
					throw new XmlException("This file is not a valid LocationXML file");
				}
				return area;
			}
			catch (FormatException exc)
			{
				Diag.Except(exc);
				MsgBox.Show(exc.Message, "Error while reading XML file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
			catch (XmlException exc)
			{
				Diag.Except(exc);
				MsgBox.Show(exc.Message, "Error while reading XML file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
			catch (NullReferenceException exc)
			{
				// Catches missing required attributes, such as a building's Name or a floor's
				// Number, because GetNamedItem returns null for them.
				Diag.Except(exc);
				MsgBox.Show(exc.Message, "Error while reading XML file", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
			catch (IOException exc)
			{
				// An I/O error has no return of its own here. Execution continues past the finally
				// block and returns the area variable.
				Diag.Except(exc);
				MsgBox.Show(exc.Message, "Error while reading file from disk", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			finally
			{
				// Both readers are closed whether loading succeeded or failed, the XML reader
				// before the StreamReader beneath it.
				if (tr != null)
				{
					tr.Close();
				}

				if (sr != null)
				{
					sr.Close();
				}
			}
			return area;
		} //ReadLocationXmlFile

		//******************************************************************
		/// <summary>
		/// Reads a RPN-ADM.CSV file
		/// </summary>
		/// <param name="filePath">Path to file</param>
		/// <returns>DapCollection</returns>
		private static DapCollection ReadRpnAdmFile(string filePath)
		{
			DapCollection newDaps = new DapCollection();
			string line = string.Empty;
			int startIndex, stopIndex, index;
			StreamReader sr = new StreamReader(filePath);

			Diag.TraceProgramFlow();
			try
			{
				// Each line is handled on its own, and the inner catch skips a malformed line
				// instead of ending the read.
				while ((line = sr.ReadLine()) != null)
				{
					//Hex part of line:
					startIndex = line.IndexOf(" ", StringComparison.InvariantCultureIgnoreCase);
					// startIndex now points just past the first space. With no space, IndexOf
					// gives -1, startIndex becomes 0, and the check below rejects the line.
					startIndex++;

					//First stop; MAC part of line:
					stopIndex = line.IndexOf(" ", startIndex, StringComparison.InvariantCultureIgnoreCase);

					//We need at least a valid hex number followed by a MAC address:
					if (startIndex > 1 && stopIndex > startIndex)
					{
						try
						{
							index = newDaps.Add(new Dap(int.Parse(line.Substring(0, startIndex),	NumberStyles.HexNumber, CultureInfo.InvariantCulture)));
							//Get MAC address:
							newDaps[index].Mac = line.Substring(startIndex, stopIndex - startIndex);
							// A MAC containing "xx", such as the placeholder SaveRpnAdmFile writes
							// for DAPs without one, is cleared, so that DAP reads back with an
							// empty MAC.
							if (newDaps[index].Mac.Length > 0 &&
								newDaps[index].Mac.IndexOf("xx", StringComparison.InvariantCultureIgnoreCase) >= 0)
							{
								//This MAC address is not valid:
								newDaps[index].Mac = string.Empty;
							}
						}
						catch
						{
							//Skip this entry...
						}
					}
				}
				//Everything read:
				return newDaps;
			}
			catch (FormatException exc)
			{
				Diag.Except(exc);
				MsgBox.Show(exc.Message, General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
			catch (IOException exc)
			{
				// An I/O error while reading ends the read and returns null, discarding any DAPs
				// already collected.
				Diag.Except(exc);
				MsgBox.Show(exc.Message, General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
			finally
			{
				sr.Close();
			}
		} //ReadRpnAdmFile


		//******************************************************************
		/// <summary>
		/// Reads a visibility file
		/// </summary>
		/// <param name="filePath">Path to file</param>
		/// <returns>DapCollection</returns>
		private static DapCollection ReadVisibilityFile(string filePath)
		{
			DapCollection newDaps = new DapCollection();
			string line = string.Empty;
			StreamReader sr = new StreamReader(filePath);

			Diag.TraceProgramFlow();
			try
			{
				//Skip the header:
				while ((line = sr.ReadLine()) != null)
				{
					// Only lines starting "RPN =", compared case-insensitively, carry data. The
					// header and all other lines are skipped.
					if (line.StartsWith("RPN =", StringComparison.InvariantCultureIgnoreCase))
					{
						// The hex RPN lies between the "RPN =" prefix and the first comma. For
						// "RPN = 1a, locked on ..." the comma is at 8, Substring(5, 3) is " 1a",
						// HexNumber allows the leading space, and the RPN is 26. A non-hex value
						// throws FormatException, which abandons the whole file.
						newDaps.Add(new Dap(int.Parse(line.Substring(5, line.IndexOf(',') - 5), NumberStyles.HexNumber, CultureInfo.InvariantCulture)));
					}
				}
				//Everything read:
				return newDaps;
			}
			catch (FormatException exc)
			{
				Diag.Except(exc);
				MsgBox.Show(exc.Message, "Error while parsing Visibility file.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
			catch (IOException exc)
			{
				Diag.Except(exc);
				MsgBox.Show(exc.Message, "Error while reading Visibility file.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return null;
			}
			finally
			{
				sr.Close();
			}
		} //ReadVisibilityFile

		//******************************************************************
		/// <summary>
		/// Save file
		/// </summary>
		/// <param name="currentArea">Area to save</param>
		/// <param name="filetype">Filetype to save</param>
		private static void SaveFile(Area currentArea, FileType filetype)
		{
			// Publishes the area for the parameterless writers. It is cleared once the writer
			// returns.
			area = currentArea;
			Diag.TraceProgramFlow();
			switch (filetype)
			{
				case FileType.Visibility:
					SaveVisibilityFile();
					break;
				case FileType.LocationXml:
					SaveLocationXMLFile();
					break;
				case FileType.Rpn:
					SaveRpnAdmFile();
					break;
				default:
					// An unknown type writes nothing to the stream and returns early.
					Diag.Trace(Diag.TraceLevels.Debug, "Unknown file type (" + filetype.ToString() + ")");
					return;
			}
			area = null;
		} //SaveFile

		//******************************************************************
		/// <summary>
		/// Save LocationXML file
		/// </summary>
		private static void SaveLocationXMLFile()
		{
			// The XmlTextWriter writes through this StreamWriter into saveFileStream. Both are
			// closed in the finally block, which also closes the stream.
			StreamWriter sw = new StreamWriter(saveFileStream);
			XmlTextWriter xw = new XmlTextWriter(sw);

			Diag.TraceProgramFlow();
			try
			{
				xw.Formatting = Formatting.Indented;
				xw.WriteStartDocument();
				// Writes a DOCTYPE named LocationXML with no public or system identifier. When the
				// file is read back, this is one of the top-level nodes the root search in
				// ReadLocationXmlFile passes over.
				xw.WriteDocType("LocationXML", null, null, null);
				xw.WriteStartElement("LocationXMLFile");
				// The version written is always the XmlVersion constant, not the version of the
				// file that was opened, so a file read as version 1 is saved as version 2 in the
				// current layout.
				xw.WriteAttributeString(ElementVersion, XmlConvert.ToString(XmlVersion));
				xw.WriteStartElement(ElementArea);
					// Colours use HTML notation through ColorTranslator, and the readers turn them
					// back with FromHtml. Numbers and booleans go through XmlConvert, so they read
					// back the same whatever the current culture.
					xw.WriteElementString(ElementBgColor, ColorTranslator.ToHtml(area.BGColor));
					xw.WriteElementString(ElementFillColor, ColorTranslator.ToHtml(area.FillColor));
					xw.WriteElementString(ElementHeight, XmlConvert.ToString(area.Height));
					xw.WriteElementString(ElementWidth, XmlConvert.ToString(area.Width));
					xw.WriteElementString(ElementName, area.AreaName);
					xw.WriteElementString(ElementOriginX, XmlConvert.ToString(area.OriginF.X));
					xw.WriteElementString(ElementOriginY, XmlConvert.ToString(area.OriginF.Y));
					xw.WriteElementString(ElementInfo, area.Info);
					xw.WriteElementString(ElementGridSize, XmlConvert.ToString(area.GridSize));
					xw.WriteElementString(ElementGridVisible, XmlConvert.ToString(area.GridVisible));
					xw.WriteElementString(ElementSnapToGrid, XmlConvert.ToString(area.SnapToGrid));
					// Copies the area image next to the saved file when needed and stores only its
					// file name; XmlWriteImage does the work.
					XmlWriteImage(xw, Path.GetDirectoryName(fullPath), area.ImageFile);
					// Area-level buildings and floors use the *Collection element names, while
					// building floors use Floors. The reader accepts either name in both places.
					xw.WriteStartElement(ElementBuildingCollection);
					foreach (Building building in area.Buildings)
					{
						XmlWriteBuilding(xw, building);
					}
					xw.WriteEndElement();
					xw.WriteStartElement(ElementFloorCollection);
					foreach (Floor floor in area.Floors)
					{
						XmlWriteFloor(xw, floor);
					}
					xw.WriteEndElement();
					// DAPs not placed on any floor are written as a flat list, which XmlReadArea
					// reads back into IndependentDAPs.
					xw.WriteStartElement(ElementIndependentDaps);
					foreach (Dap dap in area.IndependentDAPs)
					{
						XmlWriteDAP(xw, dap);
					}
					xw.WriteEndElement();
				xw.WriteEndElement();
				xw.WriteEndElement();
			}
			catch (XmlException exc)
			{
				// Only XmlException is reported here. Other exceptions, such as I/O errors while
				// copying an image, reach the caller after the writers have been closed.
				Diag.Except(exc);
				MsgBox.Show(exc.Message, "Error while writing XML file!",	MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			finally
			{
				// Closing the XML writer first flushes its output before the StreamWriter beneath
				// it is closed.
				xw.Close();
				sw.Close();
			}
		} //SaveLocationXMLFile

		//******************************************************************
		/// <summary>
		/// Save RPN-ADM file
		/// </summary>
		private static void SaveRpnAdmFile()
		{
			Diag.TraceProgramFlow();
			// The using block disposes the StreamWriter, which also closes saveFileStream,
			// including on the early return below.
			using (StreamWriter sw = new StreamWriter(saveFileStream))
			{
				//Create one daps collection and write all to the output file:
				ArrayList allDaps = new ArrayList();

				// Gathers DAPs from the area floors and from every floor of every building.
				// IndependentDAPs are left out of this file, unlike the visibility file.
				foreach (Floor floor in area.Floors)
				{
					foreach (Dap dap in floor.Daps)
					{
						allDaps.Add(dap);
					}
				}
				foreach (Building building in area.Buildings)
				{
					foreach (Floor floor in building.Floors)
					{
						foreach (Dap dap in floor.Daps)
						{
							allDaps.Add(dap);
						}
					}
				}

				// Sorted with Dap's own comparison, so the line order, and with it the IP address
				// each DAP receives, follows that order.
				allDaps.Sort();
				StringBuilder sb = new StringBuilder();

				foreach (Dap dap in allDaps)
				{
					if (dap.Mac.Length > 0)
					{
						// A MAC is flagged unless it is exactly 17 characters long, as in
						// "00:01:02:03:04:05", and Network.IsValidMac accepts it with colons
						// turned into hyphens. An empty result from IsValidMac counts as
						// rejection. DAPs with no MAC are not checked.
						if (dap.Mac.Length != 17 || Network.IsValidMac(dap.Mac.Replace(':', '-')).Length == 0)
						{
							// {0:X3} prints the RPN as upper-case hex padded to three digits, so
							// RPN 26 appears as "RPN-01A".
							sb.AppendFormat("\nRPN-{0:X3} MAC = {1}", dap.Rpn, dap.Mac);
						}
					}
				}

				if (sb.Length > 0)
				{
					sb.Insert(0, "The following MAC addresses are not valid:\n");
					sb.Append("\n\nDo you want to continue?");
					// Answering No returns before any line is written. The using block still
					// closes the stream, so a file created by the path overload stays empty.
					if (MsgBox.Show(sb.ToString(), General.AppWarning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
					{
						return;
					}
				}

				// Addresses are handed out in sorted order starting at 192.168.001.001. The host
				// part runs from 1 to 254, then wraps to 1 in the next subnet.
				int currentSubnet = 1;
				int currentLocalHost = 1;
				string strValue = string.Empty;
				int index;

				foreach (Dap dap in allDaps)
				{
					// Entries with RPN -1 are skipped and do not use up an address.
					if (dap.Rpn != -1)
					{
						strValue = string.Empty;

						// {0:x} writes the RPN as unpadded lower-case hex, so 26 becomes "1a", the
						// form ReadRpnAdmFile parses back.
						sw.Write("{0:x} ", dap.Rpn);
						if (dap.Mac.Length == 0)
						{
							//Use a cheat MAC address so that DEMAC can receive the
							//configuration from the OMM instead of the wrong MAC address
							//from the RPN-ADM file:
							strValue = "08:00:6F:xx:xx:xx";
						}
						else
						{
							strValue = dap.Mac;
						}
						sw.Write(strValue + " ");
						if (currentLocalHost == 255)
						{
							currentLocalHost = 1;
							currentSubnet++;
						}
						// The {0:000} fields ask for three-digit octets, so subnet 1 with host 7
						// gives 192.168.001.007.
						strValue = General.Format("192.168.{0:000}.{1:000}", currentSubnet, currentLocalHost);
						currentLocalHost++;
						sw.Write(strValue + " ");
						// Each line has six space-separated fields: hex RPN, MAC, IP address, the
						// fixed value 49100000, a name, and the fixed value 10.
						sw.Write("49100000 ");
						// The name is the first word of Info. An Info with no space, or one that
						// starts with a space, is written whole, and an empty Info gives "@" so
						// the field is never blank.
						if (dap.Info.Length > 0)
						{
							//Use new (hex) format of name:
							//Find first whitespace:
							index = dap.Info.IndexOf(' ');
							if (index > 0)
							{
								strValue = dap.Info.Substring(0, index);
							}
							else
							{
								strValue = dap.Info;
							}
						}
						else
						{
							strValue = "@";
						}
						sw.Write(strValue + " ");
						sw.WriteLine("10");
					}
				} //foreach dap
			}
		} //SaveRpnAdmFile

		//******************************************************************
		/// <summary>
		/// Save visibility file
		/// </summary>
		private static void SaveVisibilityFile()
		{
			Diag.TraceProgramFlow();
			using (StreamWriter sw = new StreamWriter(saveFileStream))
			{
				// The header starts with "VISIB", the prefix OpenFile uses to send the file to
				// ReadVisibilityFile.
				sw.WriteLine("VISIBILITY INFORMATION:");
				//Create one daps collection and write all to the output file:
				ArrayList allDaps = new ArrayList();

				foreach (Floor floor in area.Floors)
				{
					foreach (Dap dap in floor.Daps)
					{
						allDaps.Add(dap);
					}
				}
				foreach (Building building in area.Buildings)
				{
					foreach (Floor floor in building.Floors)
					{
						foreach (Dap dap in floor.Daps)
						{
							allDaps.Add(dap);
						}
					}
				}

				// Unlike the RPN-ADM writer, this file also includes the independent DAPs.
				foreach (Dap dap in area.IndependentDAPs)
				{
					allDaps.Add(dap);
				}
				allDaps.Sort();

				string parentText = string.Empty;
				foreach (Dap dap in allDaps)
				{
					// Each DAP with a real RPN gives one line starting "RPN = <hex>,", the only
					// part ReadVisibilityFile reads back.
					if (dap.Rpn != -1)
					{
						sw.Write("RPN = {0:x}, locked on ", dap.Rpn);
						if (!string.IsNullOrEmpty(parentText))
						{
							parentText = dap.ToStringShort();
							//If a location has an absolute position and contains a RPN it
							//will have a RPN of -1 (we don't need to save this):
							if (parentText.Length > 0)
							{
								sw.Write(parentText + " at distance {0:000} from root ", 0);
							}
						}
						else
						{
							sw.Write(parentText + " at distance {0:000} from root ", 1);
						}
						sw.WriteLine(parentText + ":");
					}
				}
			}
		} //SaveVisibilityFile

		//******************************************************************
		/// <summary>
		/// Read XML Area
		/// </summary>
		/// <param name="currentNode">Current node</param>
		/// <param name="area">Area object</param>
		private static void XmlReadArea(XmlNode currentNode, Area area)
		{
			Diag.TraceProgramFlow();
			// Origin is collected in a local and assigned once after the loop, so OriginX and
			// OriginY may appear in either order. A missing coordinate stays 0, because the empty
			// Point converts to PointF (0, 0).
			PointF origin = new Point();

			foreach (XmlNode node in currentNode.ChildNodes)
			{
				// Elements with no child node, such as the empty Info or Image elements the writer
				// can produce, are skipped, and the object keeps its default for that field.
				if (node.HasChildNodes)
				{
					// This is a plain string switch, so element names must match the constants
					// exactly, including case.
					switch (node.LocalName)
					{
						case ElementBgColor:
							area.BGColor = ColorTranslator.FromHtml(node.FirstChild.Value);
							break;
						case ElementFillColor:
							area.FillColor = ColorTranslator.FromHtml(node.FirstChild.Value);
							break;
						case ElementWidth:
							area.Width = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementHeight:
							area.Height = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementOriginX:
							origin.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementOriginY:
							origin.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementInfo:
							area.Info = node.FirstChild.Value;
							break;
						case ElementName:
							area.AreaName = node.FirstChild.Value;
							break;
						case ElementGridSize:
							area.GridSize = XmlConvert.ToInt16(node.FirstChild.Value);
							break;
						case ElementGridVisible:
							area.GridVisible = XmlConvert.ToBoolean(node.FirstChild.Value);
							break;
						case ElementSnapToGrid:
							area.SnapToGrid = XmlConvert.ToBoolean(node.FirstChild.Value);
							break;
						case ElementImage:
							// Stored image names are joined to the folder of the XML file. If that
							// image does not exist, the image is left unset instead of failing the
							// load.
							if (File.Exists(folder + node.FirstChild.Value))
							{
								area.ImageFile = folder + node.FirstChild.Value;
							}
							break;
						// Area floors are read with no building, which makes XmlReadFloor clear
						// the size of floors numbered above 0.
						case ElementFloors:
						case ElementFloorCollection:
							area.Floors = XmlReadFloors(node, null);
							break;
						case ElementBuildings:
						case ElementBuildingCollection:
							area.Buildings = XmlReadBuildings(node);
							break;
						case ElementIndependentDaps:
							area.IndependentDAPs = XmlReadDaps(node);
							break;
						// Unknown elements are only traced at debug level, so files with extra
						// elements still load.
						default:
							Diag.Trace(Diag.TraceLevels.Debug, "Unknown node: node = " + node.LocalName +
								" value = " + node.FirstChild.Value);
							break;
					}
				}
			}
			area.OriginF = origin;
		} //XmlReadArea

		//******************************************************************
		/// <summary>
		/// Read XML building
		/// </summary>
		/// <param name="currentNode">Current node</param>
		/// <returns>Building</returns>
		private static Building XmlReadBuilding(XmlNode currentNode)
		{
			Building building = new Building();
			Diag.TraceProgramFlow();
			// Name is a required attribute. Without it, GetNamedItem returns null and the load
			// ends in the NullReferenceException handler of ReadLocationXmlFile.
			building.Name = currentNode.Attributes.GetNamedItem(ElementName).Value;
			PointF origin = new Point();

			foreach (XmlNode node in currentNode.ChildNodes)
			{
				if (node.HasChildNodes)
				{
					switch (node.LocalName)
					{
						case ElementWidth:
							building.Width = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementHeight:
							building.Height = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementOriginX:
							origin.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementOriginY:
							origin.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementInfo:
							building.Info = node.FirstChild.Value;
							break;
						case ElementX:
							building.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementY:
							building.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementImage:
							if (File.Exists(folder + node.FirstChild.Value))
							{
								building.ImageFile = folder + node.FirstChild.Value;
							}
							break;
						case ElementFloors:
						case ElementFloorCollection:
							// Passing the building lets XmlReadFloor copy the building's size onto
							// each floor of a version 1 file. That copy uses the building's Height
							// and Width as read so far, so they must come before the Floors
							// element in the file.
							building.Floors = XmlReadFloors(node, building);
							break;
						case ElementFillColor:
							building.FillColor = ColorTranslator.FromHtml(node.FirstChild.Value);
							break;
						case ElementLineColor:
							building.LineColor = ColorTranslator.FromHtml(node.FirstChild.Value);
							break;
						case ElementLineWeight:
							building.LineWeight = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementTransparant:
							building.Transparant = XmlConvert.ToBoolean(node.FirstChild.Value);
							break;
						default:
							Diag.Trace(Diag.TraceLevels.Debug, "Unknown node: node = " + node.LocalName +
								" value = " + node.FirstChild.Value);
							break;
					}
				}
			}
			building.OriginF = origin;
			return building;
		} //XmlReadBuilding

		//******************************************************************
		/// <summary>
		/// Read XML buildings
		/// </summary>
		/// <param name="currentNode">Current node</param>
		/// <returns>BuildingCollection</returns>
		private static BuildingCollection XmlReadBuildings(XmlNode currentNode)
		{
			BuildingCollection buildings = new BuildingCollection();
			Diag.TraceProgramFlow();

			foreach (XmlNode node in currentNode.ChildNodes)
			{
				// Children other than Building elements are ignored; the name is matched
				// case-insensitively.
				if (node.LocalName.Equals(ElementBuilding, StringComparison.InvariantCultureIgnoreCase))
				{
					buildings.Add(XmlReadBuilding(node));
				}
			}
			return buildings;
		} //XmlReadBuildings

		//******************************************************************
		/// <summary>
		/// Read XML DAP
		/// </summary>
		/// <param name="currentNode">Current node</param>
		/// <returns>Dap</returns>
		private static Dap XmlReadDAP(XmlNode currentNode)
		{
			Diag.TraceProgramFlow();
			Dap dap;
			// A DAP element with any attribute must have an RPN attribute, parsed as hex to match
			// the form XmlWriteDAP writes. A DAP element without attributes gets Dap's
			// parameterless constructor.
			if (currentNode.Attributes.Count > 0)
			{
				dap = new Dap(int.Parse(currentNode.Attributes.GetNamedItem(ElementRpn).Value,	NumberStyles.HexNumber, CultureInfo.InvariantCulture));
			}
			else
			{
				dap = new Dap();
			}
			foreach (XmlNode node in currentNode.ChildNodes)
			{
				if (node.HasChildNodes)
				{
					switch (node.LocalName)
					{
						case ElementInfo:
							dap.Info = node.FirstChild.Value;
							break;
						case ElementX:
							dap.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementY:
							dap.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementMac:
							dap.Mac = node.FirstChild.Value;
							break;
						default:
							Diag.Trace(Diag.TraceLevels.Debug, "Unknown node: node = " + node.LocalName +
								" value = " + node.FirstChild.Value);
							break;
					}
				}
			}
			return dap;
		} //XmlReadDAP

		//******************************************************************
		/// <summary>
		/// Read XML DAPs
		/// </summary>
		/// <param name="currentNode">Current node</param>
		/// <returns>DapCollection</returns>
		private static DapCollection XmlReadDaps(XmlNode currentNode)
		{
			DapCollection daps = new DapCollection();
			Diag.TraceProgramFlow();

			foreach (XmlNode node in currentNode.ChildNodes)
			{
				// Other children are ignored, and DAPs are added in document order.
				if (node.LocalName.Equals(ElementDap, StringComparison.InvariantCultureIgnoreCase))
				{
					daps.Add(XmlReadDAP(node));
				}
			}
			return daps;
		} //XmlReadDaps

		//******************************************************************
		/// <summary>
		/// Read XML Floor
		/// </summary>
		/// <param name="currentNode">Current node</param>
		/// <param name="building">Building object</param>
		/// <returns>Floor</returns>
		private static Floor XmlReadFloor(XmlNode currentNode, Building building)
		{
			// Number is a required attribute, parsed as a decimal integer.
			int number = XmlConvert.ToInt32(currentNode.Attributes.GetNamedItem(ElementNumber).Value);
			Floor floor = new Floor(number);
			PointF origin = new Point();
			Diag.TraceProgramFlow();
			foreach (XmlNode node in currentNode.ChildNodes)
			{
				if (node.HasChildNodes)
				{
					switch (node.LocalName)
					{
						case ElementWidth:
							floor.Width = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementHeight:
							floor.Height = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementOriginX:
							origin.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementOriginY:
							origin.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementInfo:
							floor.Info = node.FirstChild.Value;
							break;
						case ElementX:
							floor.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementY:
							floor.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementImage:
							if (File.Exists(folder + node.FirstChild.Value))
							{
								floor.ImageFile = folder + node.FirstChild.Value;
							}
							break;
						case ElementDaps:
							floor.Daps = XmlReadDaps(node);
							break;
						case ElementLines:
							floor.Lines = XmlReadLines(node);
							break;
						case ElementFillColor:
							floor.FillColor = ColorTranslator.FromHtml(node.FirstChild.Value);
							break;
						case ElementLineColor:
							floor.LineColor = ColorTranslator.FromHtml(node.FirstChild.Value);
							break;
						case ElementLineWeight:
							floor.LineWeight = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementTransparant:
							floor.Transparant = XmlConvert.ToBoolean(node.FirstChild.Value);
							break;
						default:
							Diag.Trace(Diag.TraceLevels.Debug, "Unknown node: node = " + node.LocalName +
								" value = " + node.FirstChild.Value);
							break;
					}

					//Because we cannot define separate floor plans for buildings and always want to adopt
					//(inherit) the building plan size for each floor we some times skip assigning a new
					//size to floors when inside buildings.
					if (building != null)
					{
						//This should only happen in old files:
						if (xmlVersion == 1)
						{
							// For floors inside a building in a version 1 file, the size is
							// replaced by the building's after every child element, so any Width
							// or Height given in the floor itself is overwritten.
							floor.Height = building.Height;
							floor.Width = building.Width;
						}
					}
					else if (number > 0)
					{
						// For area-level floors numbered above 0, any size read is reset to 0 and
						// an event is logged. This check runs after each child, so the event can
						// be logged more than once. Floor 0 and negative-numbered floors keep
						// their size.
						if (floor.Height > 0 || floor.Width > 0)
						{
							Diag.Event(General.Format("Area floor ({0}) height/width reset to 0", number));
							floor.Height = 0;
							floor.Width = 0;
						}
					}
				}
			}
			// Origin is assigned once after the loop, as in XmlReadArea.
			floor.OriginF = origin;
			return floor;
		} //XmlReadFloor

		//******************************************************************
		/// <summary>
		/// Read XML floors
		/// </summary>
		/// <param name="currentNode">Current node</param>
		/// <param name="building">Building object</param>
		/// <returns>FloorCollection</returns>
		private static FloorCollection XmlReadFloors(XmlNode currentNode, Building building)
		{
			FloorCollection floors = new FloorCollection();
			Diag.TraceProgramFlow();

			foreach (XmlNode node in currentNode.ChildNodes)
			{
				if (node.LocalName.Equals(ElementFloor, StringComparison.InvariantCultureIgnoreCase))
				{
					floors.Add(XmlReadFloor(node, building));
				}
			}
			return floors;
		} //XmlReadFloors

		//******************************************************************
		/// <summary>
		/// Read XML Line
		/// </summary>
		/// <param name="currentNode">Current node</param>
		/// <returns>Line</returns>
		private static Line XmlReadLine(XmlNode currentNode)
		{
			// Defaults used when an element is missing: black, weight 1, and both endpoints at (0,
			// 0).
			Color color = Color.Black;
			PointF start = new Point();
			PointF end = new Point();
			float weight = 1;
			Diag.TraceProgramFlow();

			foreach (XmlNode node in currentNode.ChildNodes)
			{
				if (node.HasChildNodes)
				{
					switch (node.LocalName)
					{
						case ElementX1:
							start.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementY1:
							start.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementX2:
							end.X = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementY2:
							end.Y = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						case ElementColor:
							color = ColorTranslator.FromHtml(node.FirstChild.Value);
							break;
						case ElementWeight:
							weight = (float)XmlConvert.ToDouble(node.FirstChild.Value);
							break;
						default:
							Diag.Trace(Diag.TraceLevels.Debug, "Unknown node: node = " + node.LocalName + " value = " + node.FirstChild.Value);
							break;
					}
				}
			}
			return new Line(start, end, color, weight);
		} //XmlReadLine

		//******************************************************************
		/// <summary>
		/// Read XML lines
		/// </summary>
		/// <param name="currentNode">Current node</param>
		/// <returns>LineCollection</returns>
		private static LineCollection XmlReadLines(XmlNode currentNode)
		{
			LineCollection lines = new LineCollection();
			Diag.TraceProgramFlow();

			foreach (XmlNode node in currentNode.ChildNodes)
			{
				if (node.LocalName.Equals(ElementLine, StringComparison.InvariantCultureIgnoreCase))
				{
					lines.Add(XmlReadLine(node));
				}
			}
			return lines;
		} //XmlReadLines

		//******************************************************************
		/// <summary>
		/// Save building to xml
		/// </summary>
		/// <param name="xw">Xml text writer</param>
		/// <param name="building">Building to save</param>
		private static void XmlWriteBuilding(XmlTextWriter xw, Building building)
		{
			Diag.TraceProgramFlow();
			xw.WriteStartElement(ElementBuilding);
			// The building name goes in an attribute, which XmlReadBuilding requires.
			xw.WriteAttributeString(ElementName, building.Name);
				// The shared map fields come first, so the building's Height and Width precede its
				// Floors element, as XmlReadBuilding needs for version 1 floor sizing.
				XmlWriteMap(xw, building);
				xw.WriteStartElement(ElementFloors);
				foreach (Floor floor in building.Floors)
				{
					XmlWriteFloor(xw, floor);
				}
				xw.WriteEndElement();
			xw.WriteEndElement();
		} //XmlWriteBuilding

		//******************************************************************
		/// <summary>
		/// Save DAP to xml
		/// </summary>
		/// <param name="xw">Xml text writer</param>
		/// <param name="dap">DAP to save</param>
		private static void XmlWriteDAP(XmlTextWriter xw, Dap dap)
		{
			Diag.TraceProgramFlow();
			xw.WriteStartElement(ElementDap);
			// The RPN is written as an unpadded hex attribute, which XmlReadDAP parses back with
			// NumberStyles.HexNumber.
			xw.WriteAttributeString(ElementRpn, General.Format("{0:x}", dap.Rpn));
			xw.WriteElementString(ElementX, XmlConvert.ToString(dap.X));
			xw.WriteElementString(ElementY, XmlConvert.ToString(dap.Y));
			xw.WriteElementString(ElementMac, dap.Mac);
			xw.WriteElementString(ElementInfo, dap.Info.ToString());
			xw.WriteEndElement();
		} //XmlWriteDAP

		//******************************************************************
		/// <summary>
		/// Save floor to xml
		/// </summary>
		/// <param name="xw">Xml text writer</param>
		/// <param name="floor">Floor to save</param>
		private static void XmlWriteFloor(XmlTextWriter xw, Floor floor)
		{
			Diag.TraceProgramFlow();
			xw.WriteStartElement(ElementFloor);
			// The floor number is written as an attribute, which XmlReadFloor requires. The DAPs
			// and lines follow the shared map fields.
			xw.WriteAttributeString(ElementNumber, XmlConvert.ToString(floor.Number));
			XmlWriteMap(xw, floor);
			xw.WriteStartElement(ElementDaps);
			foreach (Dap dap in floor.Daps)
			{
				XmlWriteDAP(xw, dap);
			}
			xw.WriteEndElement();
			xw.WriteStartElement(ElementLines);
			foreach (Line line in floor.Lines)
			{
				XmlWriteLine(xw, line);
			}
			xw.WriteEndElement();
			xw.WriteEndElement();
		} //XmlWriteFloor

		//******************************************************************
		/// <summary>
		/// Save image to xml
		/// </summary>
		/// <param name="xw">Xml text writer</param>
		/// <param name="folder">Folder</param>
		/// <param name="imageFile">Image to save</param>
		private static void XmlWriteImage(XmlTextWriter xw, string folder, string imageFile)
		{
			// An empty image name writes an empty Image element, which the readers skip.
			if (imageFile.Length > 0)
			{
				if (File.Exists(imageFile))
				{
					// The image is copied into the saved file's folder only if no file of that
					// name is there yet. An existing file with the same name is kept and
					// referenced as it is.
					if (!File.Exists(Path.Combine(folder, Path.GetFileName(imageFile))))
					{
						File.Copy(imageFile, Path.Combine(folder, Path.GetFileName(imageFile)));
					}
					// Only the file name is written. The readers put the XML file's own folder in
					// front of it, so the image must sit beside the saved file.
					xw.WriteElementString(ElementImage, Path.GetFileName(imageFile));
				}
				else
				{
					Diag.Except(General.Format("Image file {0} not found!", imageFile));
					// A missing source image is logged through Diag.Except and written as an empty
					// element, so the save goes on without it.
					xw.WriteElementString(ElementImage, string.Empty);
				}
			}
			else
			{
				xw.WriteElementString(ElementImage, string.Empty);
			}
		} //XmlWriteImage

		//******************************************************************
		/// <summary>
		/// Save line to xml
		/// </summary>
		/// <param name="xw">Xml text writer</param>
		/// <param name="line">Line to save</param>
		private static void XmlWriteLine(XmlTextWriter xw, Line line)
		{
			Diag.TraceProgramFlow();
			xw.WriteStartElement(ElementLine);
			xw.WriteElementString(ElementX1, XmlConvert.ToString(line.X1));
			xw.WriteElementString(ElementY1, XmlConvert.ToString(line.Y1));
			xw.WriteElementString(ElementX2, XmlConvert.ToString(line.X2));
			xw.WriteElementString(ElementY2, XmlConvert.ToString(line.Y2));
			xw.WriteElementString(ElementColor, ColorTranslator.ToHtml(line.Color));
			xw.WriteElementString(ElementWeight, XmlConvert.ToString(line.Weight));
			xw.WriteEndElement();
		} //XmlWriteLine

		//******************************************************************
		/// <summary>
		/// Save map to xml
		/// </summary>
		/// <param name="xw">Xml text writer</param>
		/// <param name="map">Map to save</param>
		private static void XmlWriteMap(XmlTextWriter xw, Map map)
		{
			Diag.TraceProgramFlow();
			// Writes the fields shared by buildings and floors, each of which XmlReadBuilding and
			// XmlReadFloor read back. Colours, numbers and booleans use the same conversions as
			// the area fields.
			xw.WriteElementString(ElementHeight, XmlConvert.ToString(map.Height));
			XmlWriteImage(xw, Path.GetDirectoryName(fullPath), map.ImageFile);
			xw.WriteElementString(ElementInfo, map.Info.ToString());
			xw.WriteElementString(ElementFillColor, ColorTranslator.ToHtml(map.FillColor));
			xw.WriteElementString(ElementLineColor, ColorTranslator.ToHtml(map.LineColor));
			xw.WriteElementString(ElementLineWeight, XmlConvert.ToString(map.LineWeight));
			xw.WriteElementString(ElementOriginX, XmlConvert.ToString(map.OriginF.X));
			xw.WriteElementString(ElementOriginY, XmlConvert.ToString(map.OriginF.Y));
			xw.WriteElementString(ElementTransparant, XmlConvert.ToString(map.Transparant));
			xw.WriteElementString(ElementWidth, XmlConvert.ToString(map.Width));
			xw.WriteElementString(ElementX, XmlConvert.ToString(map.X));
			xw.WriteElementString(ElementY, XmlConvert.ToString(map.Y));
		} //XmlWriteMap

		#endregion Methods
	}
	#endregion File Handling
}
