/*
 * Loads subnet entries from bo_adm.txt in the data directory once per process and hands them out
 * as one shared list. Instance builds the single BOAdm under a double-checked lock, and its
 * constructor parses the file line by line into Subnet objects, keeping at most 750. A missing
 * file leaves the list empty and FileExists false.
 */
using System;
using System.IO;
using System.Collections;

namespace FENVAVEL
{
	/// <summary>
	/// Summary description for BOAdm.
	/// </summary>
	public class BOAdm
	{
		private const string FileName = "bo_adm.txt";
		private const int MaxNbrOfSubnets = 750;

		private static volatile BOAdm m_Singleton;
		private bool fileExists;
		private ArrayList subnets;
		private static Diag diag;

		private BOAdm()
		{
			// Setup the diagnostics
			diag	= Global.GetDiag();

			fileExists = true;
			subnets = new ArrayList();

			ParseFile();
		}

		public static BOAdm Instance()
		{
			try
			{
				if (m_Singleton == null)
				{
					lock (typeof(BOAdm))
					{
						// The second null check inside the lock stops two threads that both saw
						// null from each building an instance; volatile makes the stored instance
						// visible to other threads.
						if (m_Singleton == null)
						{
							m_Singleton = new BOAdm();
						}
					}
				}
			}
			catch (Exception e)
			{
				diag.Exception(e);
			}
			return m_Singleton;
		}

		public bool FileExists
		{
			get { return fileExists; }
		}


		private bool ParseFile()
		{
			string fileNameAndPath = System.IO.Path.Combine(Data.Instance().GetDataDir(), FileName);

			if (!File.Exists(fileNameAndPath))
			{
				fileExists = false;
				return false;
			}

			try
			{
				using (StreamReader sr = File.OpenText(fileNameAndPath))
				{
					String line;

					while ((line = sr.ReadLine()) != null)
					{
						ProcessLine(line);
					}
				}
			}
			catch (IOException)
			{
				return false;
			}

			return true;
		}


		private void ProcessLine(string line)
		{
			try
			{
				if (subnets.Count < BOAdm.MaxNbrOfSubnets)
				{		// to avoid FWU DB-problems
					string[] ip = line.Split(new char[] { ' ' }, 6);

					if (ip.GetUpperBound(0) >= 5)
					{	// Contains also 'gateway' address
						subnets.Add(new Subnet(ip[0], ip[1], ip[5]));
					}
					else
					{
						subnets.Add(new Subnet(ip[0], ip[1], ip[4]));
					}
				}
				else
				{
					diag.Event("Max. number of subnets is 750");

				}
			}
			catch (Exception e)
			{
				diag.Exception(e);
			}
		}

		public ArrayList GetSubnets
		{
			get { return subnets; }
		}
	}

	public class Subnet
	{
		private string subnetIP;
		private string subnetMask;
		private string subnetName;

		public Subnet(string ip, string mask, string name)
		{
			subnetIP = ip;
			subnetMask = mask;
			subnetName = name;
		}

		public string SubnetIP
		{
			get { return subnetIP; }
		}

		public string SubnetName
		{
			get { return subnetName; }
		}

		public string SubnetMask
		{
			get { return subnetMask; }
		}
	}
}
