using System;
using System.Data;
using System.Resources;
using System.Text;
using System.Threading;

namespace FENVAVEL
{
	/// <summary>
	/// Runs the DECT system operations for the user: PARI and SARI of the host system (1) and of
	/// the prepared system (2), the system type and the licences. Progress and errors go to the
	/// status text.
	/// </summary>
	public class DectManagement
	{
		private DectSystemCollection m_DectSystemCollection;
		protected string m_statusText;
		private AutoResetEvent m_isChanged;
		private object[] m_statusParameters;
		private bool m_wrongPBXType;

		/// <summary>
		/// With notify false the object is not registered for changes of the DECT systems, for
		/// short-lived objects that never wait for them.
		/// </summary>
		public DectManagement(bool notify)
		{
			m_DectSystemCollection = DectSystemCollection.Instance();
			m_statusText = String.Empty;
			m_statusParameters = null;

			m_isChanged = new AutoResetEvent(false);

			if (notify)
			{
				m_DectSystemCollection.NotifyMe(new DataRowChangeEventHandler(OnChanges));
			}

			m_wrongPBXType = false;
		}

		/// <summary>
		/// Set when the licence page is shown because the licence does not fit the PBX type.
		/// </summary>
		public bool WrongPBXType
		{
			get
			{
				return m_wrongPBXType;
			}
			set
			{
				m_wrongPBXType = value;
			}
		}

		public string GetTranslatedStatusText(ResourceManager rm)
		{
			// Get status in real-time
			string rt = Data.Instance().GetStatusText();
			string txt;
			lock(this)
			{
				if(rt.Length == 0) rt = m_statusText;
				txt = Translation.Translate(rm,rt,m_statusParameters);
			}
			return txt;
		}

		public void SetStatusText(string text, params object[] parameters)
		{
			lock(this)
			{
				m_statusText = text;
				m_statusParameters = parameters;
			}
		}

		public void OnChanges(object sender, System.Data.DataRowChangeEventArgs e)
		{
			SetChanged();
		}

		public void SetChanged()
		{
			m_isChanged.Set();
		}

		public void ResetChanged()
		{
			m_isChanged.Reset();
		}

		public AutoResetEvent GetChangesEvent()
		{
			return m_isChanged;
		}

		public uint GetPari(int dectSystemId)
		{
			return m_DectSystemCollection.GetDectSystem(dectSystemId).GetPari();
		}

		public uint GetSari(int dectSystemId)
		{
			return m_DectSystemCollection.GetDectSystem(dectSystemId).GetSari();
		}

		public void SetPari(uint pari, int dectSystemId)
		{
			m_DectSystemCollection.GetDectSystem(dectSystemId).SetPari(pari);
		}

		public void SetSari(uint sari, int dectSystemId)
		{
			m_DectSystemCollection.GetDectSystem(dectSystemId).SetSari(sari);
		}

		public void ResetPari(int dectSystemId)
		{
			m_DectSystemCollection.GetDectSystem(dectSystemId).ResetPari();
		}

		/// <summary>
		/// The PARK of the system's PARI, as the text the DECT library writes.
		/// </summary>
		public string GetPark(int dectSystemId)
		{
			byte[] park = DectSystem.PariToPark(GetPari(dectSystemId));
			int length = Array.IndexOf(park, (byte)0);
			return Encoding.ASCII.GetString(park, 0, length < 0 ? park.Length : length);
		}

		/// <summary>
		/// Adds the system that subscriptions are prepared for, reached like the host system.
		/// </summary>
		public void AddPrepareSystem()
		{
			DectSystem host = GetHostSystem();
			m_DectSystemCollection.CreateDectSystem(DectSystemCollection.PrepareDectSystemId, host.GetPort(), host.GetRow().IPAddress);
		}

		public void RefreshPari()
		{
			GetHostSystem().RefreshPari();
		}

		public void CheckSystemType()
		{
			GetHostSystem().CheckSystemType();
		}

		public bool CheckLicence()
		{
			return GetHostSystem().CheckLicence();
		}

		public int GetPBXType()
		{
			return GetHostSystem().getPBXType();
		}

		public bool GetDualBandMode()
		{
			return GetHostSystem().GetDualBand();
		}

		public string GetLicenceString()
		{
			return GetHostSystem().GetLicenceString();
		}

		public string GetMultiSiteLicenceString()
		{
			return GetHostSystem().GetMultiSiteLicenceString();
		}

		public int GetNumLicences()
		{
			return GetHostSystem().GetNumLicences();
		}

		public int GetNumMultiSiteLicences()
		{
			return GetHostSystem().GetNumMultiSiteLicences();
		}

		public int GetNum2ChanUpLicences()
		{
			return GetHostSystem().GetNum2ChanUpLicences();
		}

		public int GetNumG729Licences()
		{
			return GetHostSystem().GetNumG729Licences();
		}

		public int GetNumBranchOfficeDAPs()
		{
			return GetHostSystem().GetNumBranchOfficeDAPs();
		}

		/// <summary>
		/// Stores the licences when the key is valid for the host system's PARI; an invalid key
		/// throws, with the resource key of its message as the exception's message.
		/// </summary>
		public void UpdateNumLicences(int pbxType, int numLics, int numG729Lics, int num2ChannelUpgrades, int numBranchOfficeDAPs, string licString)
		{
			DectSystem host = GetHostSystem();
			if (!host.UpdateNumLicences(host.GetPari(), pbxType, numLics, numG729Lics, num2ChannelUpgrades, numBranchOfficeDAPs, licString))
			{
				throw new ArgumentException("Invalid Licence information");
			}
		}

		/// <summary>
		/// Stores the multi-site licences when the key is valid for the host system's SARI (PBX
		/// type 0 marks them as multi-site); an invalid key throws as UpdateNumLicences does.
		/// </summary>
		public void UpdateNumMultiSiteLicences(int numLics, string licString)
		{
			DectSystem host = GetHostSystem();
			if (!host.UpdateNumLicences(host.GetSari(), 0, numLics, 0, 0, 0, licString))
			{
				throw new ArgumentException("Invalid Licence information");
			}
		}

		private DectSystem GetHostSystem()
		{
			return m_DectSystemCollection.GetDectSystem(DectSystemCollection.TargetDectSystemId);
		}
	}
}
