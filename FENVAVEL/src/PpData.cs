using System;
using System.Collections;
using System.IO;

namespace FENVAVEL
{
	public class PpData
	{
		private static volatile PpData m_Singleton;

		// file to read portable data from
		const String FileName = "pp_data.ini";
		private bool m_fileExists;

		private ArrayList m_portableCollection;

		private  static Diag	m_Diag;
		/// <summary>
		/// Constructor
		/// </summary>
		private PpData()
		{
			m_Diag = Global.GetDiag();

			m_fileExists = true;
			m_portableCollection = new ArrayList();
			// Parsing runs once per process; the file is not re-read after the singleton exists.
			ParseFile();
		}
		public static PpData Instance()
		{
			try
			{
				if (m_Singleton == null)
				{
                    lock (typeof(PpData))
    				{
    					if (m_Singleton == null)
    					{
    							m_Singleton = new PpData();
    					}
    				}
                }
			}
			catch(Exception exception)
			{
				// On failure the exception is logged and null is returned, so callers must allow
				// for a null instance.
				m_Diag.Exception(exception);
			}
			return m_Singleton;
		}

		/// <summary>
		/// Accessor FileExists  (read only)
		/// </summary>
		public bool FileExists
		{
			get {return m_fileExists;}
		}
		/// <summary>
		/// Returns the PP type given the model id.
		/// </summary>
		/// <param name="modelID">Model id</param>
		/// <returns>empty string if not found</returns>
		public String GetPpType(String modelID)
		{
			String ppType = String.Empty;

			PpElement ppElement = FindPortable(modelID);
			if (ppElement != null)
			{
				ppType = ppElement.Type;
			}
			return ppType;
		}
		/// <summary>
		/// Returns the last SW version given the model id.
		/// </summary>
		/// <param name="id">Model id</param>
		/// <returns>empty string if not found</returns>
		public String GetLastSwVersion(String id)
		{
			String ppLastSwVersion = String.Empty;

			PpElement ppElement = FindPortable(id);
			if (ppElement != null)
			{
				ppLastSwVersion = ppElement.LastSwVersion;
			}
			return ppLastSwVersion;
		}
		/// <summary>
		/// Returns the PP model ID given the pp type string.
		/// </summary>
		/// <param name="ppType">pp type</param>
		/// <returns>0 if not found</returns>
		public int GetPpModelID(String ppType)
		{
			int id = 0;

			foreach (PpElement pp in m_portableCollection)
			{
				if (pp.Type == ppType)
				{
					try
					{
						// Model ids that are not numeric are skipped and the search goes on to the
						// next entry with the same type; the first numeric match wins.
						id = Convert.ToInt32(pp.ModelID);
						break;
					}
					catch
					{
					}
				}
			}
			return id;
		}
		/// <summary>
		/// Returns the entire pp list.
		/// </summary>
		/// <returns>pp list</returns>
		public ArrayList GetPpPortableList()
		{
			// Returns the live list, so changes made by callers affect all later lookups.
			return m_portableCollection;
		}
		/// <summary>
		/// Checks if a given pp model id is in the list of handsets.
		/// </summary>
		/// <param name="modelID">Model id</param>
		/// <returns>handset defined</returns>
		public bool IsHandsetDefined(String modelID)
		{
			bool handsetDefined = false;

			foreach (PpElement pp in m_portableCollection)
			{
				if (pp.ModelID == modelID)
				{
					handsetDefined = true;
					break;
				}
			}
			return handsetDefined;
		}
		/// <summary>
		/// Finds a portable given a modelID
		/// </summary>
		/// <param name="modelID">Model id.</param>
		/// <returns> null if not found.</returns>
		private PpElement FindPortable(String modelID)
		{
			
			// First entry with a matching model id wins; later duplicates are never returned.
			foreach (PpElement portable in m_portableCollection)
			{
				if (portable.ModelID == modelID)
				{
					return portable;
				}
			}
			return null;
		}
		/// <summary>
		/// Parses the ini file.
		/// </summary>
		/// <returns>true if file could be parsed else false</returns>
		private bool ParseFile()
		{
			String fileName = System.IO.Path.Combine(Data.Instance().GetIniFilesDir(), FileName);
			if (!File.Exists(fileName))
			{
				// A missing file leaves the list empty, so every lookup reports not found.
				m_fileExists = false;
				return false;
			}
			try
			{
				StreamReader sr = File.OpenText(fileName);
				String line;		
				while ((line = sr.ReadLine())!=null)
				{
					ProcessLine(line);
				}
				sr.Close();
			}
			catch(System.IO.IOException)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Processes one line from the file.
		/// </summary>
		/// <param name="line">line.</param>
		private void ProcessLine(String line)
		{
			// only PP_1, PP_2 etc. starts are relevant
			if (!line.StartsWith("PP_"))
			{
				return;
			}
			// Keeps only the text after the first '='; a line with no '=' gives IndexOf -1, so the
			// whole line is kept, "PP_" prefix and all.
			line = line.Substring(line.IndexOf('=') + 1);
			// Splits into at most three parts, so any further commas stay inside the version
			// field.
			String[] es = line.Split(new char[] {','}, 3);
			if (es.Length < 3)
			{
				// Short lines are padded with nulls, so a line with one or two fields still adds
				// an element whose missing type or model is null.
				Array.Resize(ref es, 3);
			}
			if (es[2] != null)
			{
				// Version is normalised by dropping dashes and then leading zeros, e.g. "01-23"
				// becomes "123"; an all-zero version becomes empty.
				es[2] = es[2].Replace("-", "");
				es[2] = es[2].TrimStart('0');
			}
			else
			{
				es[2] = String.Empty;
			}
			m_portableCollection.Add(new PpElement(es[0], es[1], es[2]));
		}
	}

	/// <summary>
	/// PpElement class
	/// </summary>
	public class PpElement
	{
		// member variables.
		private String m_ppModelID;
		private String m_ppType;
		private String m_ppLastSwVersion;
	
		/// <summary>
		/// PpElement constructor
		/// </summary>
		public PpElement(String modelID, String type, String lastSwVersion)
		{
			m_ppModelID = modelID;
			m_ppType = type;
			m_ppLastSwVersion = lastSwVersion;
		}
		/// <summary>
		/// Accessor ModelID  (read only)
		/// </summary>
		public String ModelID
		{
			get {return m_ppModelID;}
		}
		/// <summary>
		/// Accessor Type  (read only)
		/// </summary>
		public String Type
		{
			get {return m_ppType;}
		}
		/// <summary>
		/// Accessor LastSwVersion  (read only)
		/// </summary>
		public String LastSwVersion
		{
			get {return m_ppLastSwVersion;}
		}
	}
}
