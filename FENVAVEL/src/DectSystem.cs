using System;
using System.Net;
using System.Data;
using System.Runtime.InteropServices;

namespace FENVAVEL
{
	/// <summary>
	/// Summary description for DectSystem.
	/// </summary>
	
	public class DectSystem
	{
		private DectDataSet.DectSystemRow			m_DectSystemRow			=						null;
		private ResponseData.ParamDevList			m_parameterDevList		=						null;
		private IPEndPoint							m_IPEndPoint			=						null;
		private Diag								m_Diag					=						null;
		private static int							m_retrieveParamsNumber  =						0;

		const int			UnlicensedPbxMask   =   0x7f;  // Mask off limited/unlimited in PBX type.

		const int 			MaskPlus255			=   0x20;  // In running mode - mask + 255 subscribers.

		const int			MaxNrOfRetriesForParamList	= 5;

		#region External DLL Imports.
		
		//
		//  ipdcm.dll functions known to FENVAVEL...
		//
		[DllImport("ipdcmip.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int CheckLicence(uint pari, uint num, string licString);
		
		[DllImport("ipdcmip.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern int CheckNewLicence(uint pari, ushort pbxType, uint num,
			ushort numG729Lics, ushort num2ChannelUpgrades, string licString);

		[DllImport("ipdcmip.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int CheckNewLicenceFull( uint pari, ushort pbxType, uint num,
			ushort numG729Lics, ushort num2ChannelUpgrades,
			ushort numBranchOfficeDAPs, string licString );

	    [DllImport("ipdcmip.dll", CallingConvention=CallingConvention.StdCall)]
		public static extern unsafe int GetPark(uint pari, byte *park);

		#endregion

		#region Constructor
		public DectSystem(DectDataSet.DectSystemRow dectSystemRow)
		{
			m_DectSystemRow = dectSystemRow;
			m_Diag = Global.GetDiag();
			// A null branch office DAP count is filled with 0 and saved, so later code can read it
			// without a null check.
			if (m_DectSystemRow.IsMaxNrOfBranchOfficeDAPsNull())
			{
				m_DectSystemRow.MaxNrOfBranchOfficeDAPs = 0;
				Data.Instance().Save();
			}
		}
		#endregion

		public IPEndPoint GetIPEndPoint()
		{
			// Built once; later address or port changes in the row are not seen by this instance.
			if (m_IPEndPoint == null)
			{
				m_IPEndPoint = new IPEndPoint(GetIPAddress(),GetPort());
			}
			return m_IPEndPoint;
		}

		public System.Net.IPAddress GetIPAddress()
		{
			// An empty address logs an exception and falls back to loopback; a malformed one makes
			// Parse throw.
			if (m_DectSystemRow.IPAddress.Length == 0)
			{
				m_Diag.Exception("DectSystem.GetIPAddress, NO IP-address !");
				return System.Net.IPAddress.Loopback;
			}
			else
			{
				return System.Net.IPAddress.Parse(m_DectSystemRow.IPAddress);
			}
		}

		public int GetPort()
		{
			return m_DectSystemRow.PortOfDDS;
		}

		const int UNKNOWN_N_OF_CHANNELS = 57;

		public void RefreshPari()
		{
			Result.ResultDelegate result = new Result.ResultDelegate(this.OnRefreshPari);
			ProtocolMessage protocol = new ProtocolMessage( result, GetIPEndPoint() );
			protocol.RetrieveCnfSysData();
		}

		// We populate the first set of fields via RetrieveCnfSysData which then steers a call back into OnRetrieveParameterDeviationList.
		public void OnRefreshPari(ProtocolMessage message)
		{
			SetPari(message.GetResponseData().GetPari());
			SetSari(message.GetResponseData().GetSari());

			// CR 1352

            int unmodifiedPABXType  = message.GetResponseData().GetPABXType();
            // The raw type keeps the limited/unlimited flag above bit 6; masking with 0x7f drops
            // it, e.g. 0x82 becomes 2.
            int modifiedPABXType    = message.GetResponseData().GetPABXType() & UnlicensedPbxMask;
            // A licence is required only when the raw type is exactly 2 with no flag set, so 0x82
            // (masked to 2) counts as not requiring one.
            Data.Instance().LicenseRequired = unmodifiedPABXType == modifiedPABXType && modifiedPABXType == 2;

			// Bit 0x20 of the running mode allows importing RPNs; any other bits are ignored.
			Data.Instance().AllowImportRPNs = Convert.ToBoolean(message.GetResponseData().RunningMode() & MaskPlus255); 

			// we must currently mask off the unlimited flag, if present
			SetPABXType(modifiedPABXType);
			// TM 893549
			SetDualBand(message.GetResponseData().GetDualBand() == 4);

			// Without a licence requirement the controller's own counts are stored as the licensed
			// values; each count is built from the two parameter indexes given.
			if (!Data.Instance().LicenseRequired) {
				UpdateDataWithoutLicense(message.GetResponseData().GetPari(), modifiedPABXType,
										 message.GetResponseData().GetNumLics(56, 57), // Num subscribers.
										 message.GetResponseData().GetNumLics(20, 21),	// Num of G.729 channels.
										 message.GetResponseData().GetNumLics(18, 19), // Num of 2 channel upgrades.
										 message.GetResponseData().GetBODAPLics()); // Num of branch office DAPs.
			}
		}

        public bool GetDualBand()
        {
            bool dualBand = false;
            if (!m_DectSystemRow.IsDualBandNull())
            {
                dualBand = m_DectSystemRow.DualBand;
            }
            return dualBand;
        }

        public void SetDualBand(bool dualBand)
        {
            m_DectSystemRow.DualBand = dualBand;
        }

		public void SetPari(uint pari)
		{
			// Zero is ignored so an empty reply never clears a known PARI.
			if (pari == 0)
				return;

			if (pari != m_DectSystemRow.PARI)
			{
				string str = "DectSystem.SetPari, Pari:" + pari + ", DectSystem:"+m_DectSystemRow.DectSystemID;
				m_Diag.Event(str);
				m_DectSystemRow.PARI = pari;
				Data.Instance().Save();
			}
		}

		public void SetPABXType(int type)
		{
			if (type == 0)
				return;

			if (type != m_DectSystemRow.PBXType)
			{
				string str = "DectSystem.SetPABXType, Type:" + type + ", DectSystem:"+m_DectSystemRow.DectSystemID;
				m_Diag.Event(str);
				m_DectSystemRow.PBXType = type;
				Data.Instance().Save();
			}
		}

		public void SetLicensedPari(uint pari)
		{
			if (pari == 0) return;

			if (m_DectSystemRow.IsLicensedPARINull() || pari != m_DectSystemRow.LicensedPARI)
			{
				string str = "DectSystem.SetLicensedPari, Pari:" + pari + ", DectSystem:" + m_DectSystemRow.DectSystemID;
				m_Diag.Event(str);
				m_DectSystemRow.LicensedPARI = pari;
				Data.Instance().Save();
			}
		}

		public void SetLicensedPabxType(int type)
		{
			if( type == 0 ) return;

			if( m_DectSystemRow.IsLicensedPBXTypeNull() || type != m_DectSystemRow.LicensedPBXType )
			{
				string str = "DectSystem.SetLicensedPabxType, Type:" + type + ", DectSystem:" + m_DectSystemRow.DectSystemID;
				m_Diag.Event(str);
				m_DectSystemRow.LicensedPBXType = type;
				Data.Instance().Save();
			}
		}

		public void SetSari(uint sari)
		{
			// A null SARI is always written, even as 0; otherwise 0 is ignored.
			if (m_DectSystemRow.IsSARINull() || (sari != 0 && sari != m_DectSystemRow.SARI) )
			{
				string str = "DectSystem.SetSari, Sari:" + sari + ", DectSystem:"+m_DectSystemRow.DectSystemID;
				m_Diag.Event(str);
				m_DectSystemRow.SARI = sari;
				Data.Instance().Save();
			}
		}

		public void ResetPari() 
		{
			m_Diag.Event("DectSystem.ResetPari, DectSystem:"+m_DectSystemRow.DectSystemID);
			m_DectSystemRow.PARI = 0;
			Data.Instance().Save();
		}

		public DectDataSet.DectSystemRow GetRow()
		{
			return m_DectSystemRow;
		}

		public bool UpdateNumLicences(uint ari, int pbxType, int num, int numG729Lics, int num2ChannelUpgrades, int numBranchOfficeDAPs, string licString)
		{
			// ========================================
			//  VALIDATE THIS LIC STRING with DDS.
			//
			//  TRY LICENSE CHECK WITH AN OLD INTERFACE...
			//
			
			int numCst;

			//
			//  Check in which format the license string is for Quio 1.x systems...
			//
			if( (pbxType == 1) && (numG729Lics == 0) && (num2ChannelUpgrades == 0) ) { 
				// The old interface is tried first only for type 1 with no G.729 or 2-channel
				// counts; the key is lowercased before every check.
				numCst = CheckLicence( ari, Convert.ToUInt32( num ), licString.ToLower() );

				// A result of zero or below means rejected, so the full interface gets a second
				// try with the same values.
				if( numCst <= 0 ) { 
					//
					//  NEW INTERFACE...up to 256...
					//

					numCst = CheckNewLicenceFull( ari, Convert.ToUInt16( pbxType ), Convert.ToUInt32( num ), Convert.ToUInt16( numG729Lics ),
						Convert.ToUInt16( num2ChannelUpgrades ), Convert.ToUInt16( numBranchOfficeDAPs ), licString.ToLower() );

					if( numCst <= 0 ) {
						return false;
					}
				}
			}
			//
			//  If any of the above options is valid...save the new license info...o.k.
			//
			else {
				numCst = CheckNewLicenceFull( ari, Convert.ToUInt16( pbxType ), Convert.ToUInt32( num ), Convert.ToUInt16( numG729Lics ),
					Convert.ToUInt16( num2ChannelUpgrades ), Convert.ToUInt16( numBranchOfficeDAPs ), licString.ToLower() );

				if( numCst <= 0 ) { 
					return false;
				}
			}
				
			// Type 0 stores the count and key as the multi-site licence and skips the push to the
			// controller.
			if (pbxType != 0) //if its an AC DC optiset then the pbxtype is 0 but it still has to work for this
			{
				m_DectSystemRow.LicensedPBXType = pbxType;
				m_DectSystemRow.LicensedPARI = ari;
				m_DectSystemRow.MaxNrOfG729Channels = numG729Lics;
				m_DectSystemRow.MaxNrOf2ChannelUpgrades = num2ChannelUpgrades;
				m_DectSystemRow.MaxNrOfSubscriptions = num;
				m_DectSystemRow.LicenceString = licString;
				m_DectSystemRow.MaxNrOfBranchOfficeDAPs = numBranchOfficeDAPs;

				// The controller's data is re-read so its current parameter list can be patched
				// with the new limits.
				Result.ResultDelegate result = new Result.ResultDelegate(this.OnRetrieveParameterDeviationList);
				ProtocolMessage protocol = new ProtocolMessage( result, GetIPEndPoint() );
				protocol.RetrieveCnfSysData();
			}
			else
			{
				m_DectSystemRow.MaxNrOfMultiSiteSubscriptions = num;
				m_DectSystemRow.MultiSiteLicenceString = licString;
			}
			// Saved only after the key passed a check; a rejected key returns false with the row
			// left untouched.
			Data.Instance().Save();

			// License is o.k...
			//  --> update the local license info.
			return true;
		}

		// If we do not have license, then simply update DataSet with the incoming data.
		private void UpdateDataWithoutLicense(uint pari, int pbxType, int num, int numG729Lics, int num2ChannelUpgrades, int numBranchOfficeDAPs)
		{
			m_DectSystemRow.LicensedPBXType = pbxType;
			m_DectSystemRow.LicensedPARI = pari;
			m_DectSystemRow.MaxNrOfG729Channels = numG729Lics;
			// The stored value is half the controller's field, e.g. a field of 10 stores 5;
			// OnRetrieveParameterDeviationList doubles it again before writing it back.
			m_DectSystemRow.MaxNrOf2ChannelUpgrades = num2ChannelUpgrades / 2;	// num of field divided by 2
			m_DectSystemRow.MaxNrOfSubscriptions = num;
			// Multi-site subscriptions mirror the plain subscription count here.
			m_DectSystemRow.MaxNrOfMultiSiteSubscriptions = num;	// Same value as above.
			m_DectSystemRow.MaxNrOfBranchOfficeDAPs = numBranchOfficeDAPs;
		}

		public void OnRetrieveParameterDeviationList(ProtocolMessage message)
		{
			// Bonus Channels are obtained from DataSet as opposed to 'licence-string'.
			int bonusSubs = m_DectSystemRow.MaxNrOf2ChannelUpgrades * 2;	// from DataSet

			//Get parameter deviation list from response data.
			m_parameterDevList = message.GetResponseData().GetParameterDeviationList();

			if (m_parameterDevList != null)
			{
				bool send = true;

				// New Optisets (from level 5) have two custom license forms.
				// In optiset context, do not allow sending license string if string is EMPTY !


				// CR1352
				//
				// Licensed system can't be licensed until the license key has been entered.
				// HOWEVER, when first reading back license before entering the key the next condition must be false in order to get the correct state of the system.
				// It appears possible to be in StateDlg.UpdateStatus() and have an update fail so that license has not been read.

				// Cheeky Java on the DDS side gives us the pbxType in a form which is always valid but which hides certain information.  The only way 
				// to see the real setting is to see if the value is EXACTLY 2.
				m_retrieveParamsNumber = 0;
				// With a licence required and no key stored, the list is not sent back, so the
				// controller keeps its current values.
				if (Data.Instance().LicenseRequired && (String.IsNullOrEmpty(m_DectSystemRow.LicenceString)))
				{
					send = false;
				}

				m_Diag.Event(String.Format(System.Globalization.CultureInfo.InvariantCulture, "ParamDevList: licensed = {0} license string valid = {1} send = {2}",
					Data.Instance().LicenseRequired, !String.IsNullOrEmpty(m_DectSystemRow.LicenceString), send));


				if(send)
				{
					// Extradonus values checked in CheckNewLicence...
					//		0   <  NrExtraDonusSubscribers   <=  504

					SetValueInParamDevList(19,   Convert.ToByte(bonusSubs % 256));	// low byte
					SetValueInParamDevList(18,   Convert.ToByte(bonusSubs / 256));	// high byte
					SetValueInParamDevList(21,  Convert.ToByte(m_DectSystemRow.MaxNrOfG729Channels % 256));	// low byte
					SetValueInParamDevList(20,  Convert.ToByte(m_DectSystemRow.MaxNrOfG729Channels / 256));	// high byte
					// A single byte, so more than 255 branch office DAPs makes Convert.ToByte
					// throw.
					SetValueInParamDevList(17, Convert.ToByte(m_DectSystemRow.MaxNrOfBranchOfficeDAPs));

					Result.ResultDelegate result = new Result.ResultDelegate(this.OnStoreParameterDeviationList);
					ProtocolMessage protocol = new ProtocolMessage( result, GetIPEndPoint() );
					protocol.StoreParameterDeviationList(m_parameterDevList);
				}
			}
			else
			{
				m_Diag.Event("DectSystem.OnRetrieveParameterDeviationList, Invalid parameter deviation list");
				// The counter is static, so retries are shared across every DectSystem instance;
				// after five in a row only an exception is logged.
				if (m_retrieveParamsNumber < MaxNrOfRetriesForParamList)
				{
					m_retrieveParamsNumber++;
					Result.ResultDelegate result = new Result.ResultDelegate(this.OnRetrieveParameterDeviationList);
					ProtocolMessage protocol = new ProtocolMessage( result, GetIPEndPoint() );
					protocol.RetrieveCnfSysData();
				}
				else
				{
					m_Diag.Exception("DectSystem.OnRetrieveParameterDeviationList, There are serious problems in retrieving the parameter deviation list!");
				}
			}
		}

		public void OnStoreParameterDeviationList(ProtocolMessage message)
		{
			Result.Values result = message.GetResponseData().GetResult();
			
			if( result == 0 ) {
			}
		}

		public int GetNumLicences()
		{
			return m_DectSystemRow.MaxNrOfSubscriptions;
		}

		public int GetNumMultiSiteLicences()
		{
			int num = 0;
			if (!m_DectSystemRow.IsMaxNrOfMultiSiteSubscriptionsNull())
			{
				num = m_DectSystemRow.MaxNrOfMultiSiteSubscriptions;
			}
			return num;
		}

		public string GetMultiSiteLicenceString()
		{
			string strLic = string.Empty;
			if (!m_DectSystemRow.IsMultiSiteLicenceStringNull())
			{
				strLic = m_DectSystemRow.MultiSiteLicenceString;
			}
			return strLic;
		}

		public string GetLicenceString()
		{
			return m_DectSystemRow.LicenceString;
		}

		public uint GetPari()
		{
			return m_DectSystemRow.PARI;
		}

		public uint GetSari()
		{
			uint sari = 0;
			if (!m_DectSystemRow.IsSARINull())
			{
				sari = m_DectSystemRow.SARI;
			}
			return sari;
		}

		public uint GetLicensedPari()
		{
			uint pari = 0;
			if (!m_DectSystemRow.IsLicensedPARINull())
			{
				pari = m_DectSystemRow.LicensedPARI;
			}
			return pari;
		}

		public int GetLicensedPabxType()
		{
			int type = 0;
			if (!m_DectSystemRow.IsLicensedPBXTypeNull())
			{
				type = m_DectSystemRow.LicensedPBXType;
			}
			return type;
		}

		public bool CheckLicence()
		{
			bool valid = true;
			bool license_ok = false;

			// The multi-site key is checked against the SARI only when a key exists and the SARI
			// is set and not all ones; otherwise that part counts as valid.
			if (!m_DectSystemRow.IsMultiSiteLicenceStringNull()	&&
				m_DectSystemRow.MultiSiteLicenceString.Length > 0 && 
				!m_DectSystemRow.IsSARINull()				&&	
				m_DectSystemRow.SARI != UInt32.MaxValue)
                valid = CheckNewLicenceFull(GetSari(), 0, System.Convert.ToUInt32(m_DectSystemRow.MaxNrOfMultiSiteSubscriptions), 0, 0, 0, m_DectSystemRow.MultiSiteLicenceString.ToLower()) == 1;
			
			// The old interface is tried first; the full interface is only asked when it rejects
			// the key.
			if (!this.CheckLicence(m_DectSystemRow.MaxNrOfSubscriptions, m_DectSystemRow.LicenceString))
			{
				license_ok = valid & this.CheckNewLicence();
			}
			else
				license_ok = valid;

			if (!license_ok)
			{
				uint maxSubs = Convert.ToUInt32(m_DectSystemRow.MaxNrOfSubscriptions);
				ushort maxG729Subs = Convert.ToUInt16(m_DectSystemRow.MaxNrOfG729Channels);
				ushort max2ChanUps = Convert.ToUInt16(m_DectSystemRow.MaxNrOf2ChannelUpgrades);
				ushort numBranchOfficeDAPs = Convert.ToUInt16(m_DectSystemRow.MaxNrOfBranchOfficeDAPs);

				int type = getPBXType();

				// For type 2, a last try is made with 6 as the PBX type before the check is
				// reported as failed.
				if( type == 2 ) {
                    license_ok = CheckNewLicenceFull(GetPari(), 6, maxSubs, maxG729Subs, max2ChanUps, numBranchOfficeDAPs, m_DectSystemRow.LicenceString.ToLower( System.Globalization.CultureInfo.InvariantCulture )) > 0;
				}	
			}

			if (!license_ok)
			{
				m_Diag.Event("DectSystem.CheckLicence FAILED !" + DumpLicenseInfo());
			}
			
			return license_ok;
		}


		public bool CheckNewLicence()
		{
			return CheckNewLicenceFull(
				GetPari(),
				Convert.ToUInt16(getPBXType()),
				Convert.ToUInt32(m_DectSystemRow.MaxNrOfSubscriptions),
				Convert.ToUInt16(m_DectSystemRow.MaxNrOfG729Channels),
				Convert.ToUInt16(m_DectSystemRow.MaxNrOf2ChannelUpgrades),
				Convert.ToUInt16(m_DectSystemRow.MaxNrOfBranchOfficeDAPs),
                m_DectSystemRow.LicenceString.ToLower(System.Globalization.CultureInfo.InvariantCulture)) > 0;
		}

		private bool CheckLicence(int num, string licString)
		{
            return CheckLicence( GetPari(), Convert.ToUInt32( num ), licString.ToLower( System.Globalization.CultureInfo.InvariantCulture ) ) > 0;
		}

		/// <summary>
		/// The native call writes into a fixed 100-byte buffer, which is pinned only for the call;
		/// trailing bytes past what it writes stay zero.
		/// </summary>
		unsafe public static byte[] PariToPark(uint pari)
		{
			byte[] park = new byte[100];
       
			fixed (byte *p = park)
			{
				GetPark(pari, p);
			}
			return park;
		}

		public void Restart()
		{
			string str = "DectSystem.Restart, Dectsystem:"+m_DectSystemRow.DectSystemID;
			m_Diag.Event(str);
			Result.ResultDelegate result = new Result.ResultDelegate(this.OnRestart);
			ProtocolMessage protocol = new ProtocolMessage( result, GetIPEndPoint() );
			protocol.RebootBoard();
		}

		public void OnRestart(ProtocolMessage message)
		{
			//we don't really care about any response from the system 
			//- it's possible that the network was too busy for any response to come through
		}

		private short GetG729Info()
		{
			short info = 0;
			if (!m_DectSystemRow.IsG729InfoNull())
			{
				info = m_DectSystemRow.G729Info;
			}
			return info;
		}

		public int GetNumG729Licences()
		{
			int num = 0;
			if (!m_DectSystemRow.IsMaxNrOfG729ChannelsNull())
			{
				num = m_DectSystemRow.MaxNrOfG729Channels;
			}
			return num;
		}

		public int GetNum2ChanUpLicences()
		{
			int num = 0;
			if (!m_DectSystemRow.IsMaxNrOf2ChannelUpgradesNull())
			{
				num = m_DectSystemRow.MaxNrOf2ChannelUpgrades;
			}
			return num;
		}

		public int getPBXType()
		{
			int type = 1; // mini pabx
			if (!m_DectSystemRow.IsPBXTypeNull())
			{
				type = m_DectSystemRow.PBXType;
			}
			return type;
		}

		public int GetNumBranchOfficeDAPs()
		{
			int num = 0;
			if( !m_DectSystemRow.IsMaxNrOfBranchOfficeDAPsNull() )
			{
				num = m_DectSystemRow.MaxNrOfBranchOfficeDAPs;
			}
			return num;
		}

		private void SetValueInParamDevList(byte index, byte val)
		{
			if (m_parameterDevList != null)
			{
				// An index that is already present is overwritten in place; otherwise the value is
				// appended at the end.
				for (int i = 0; i < m_parameterDevList.length; i++)
				{
					if (m_parameterDevList.index[i] == index)
						{
						m_parameterDevList.val[i] = val;
						return;
					}
				}
				// Appending needs room in the arrays; when the list came from the controller their
				// size is set there, not here.
				m_parameterDevList.index[m_parameterDevList.length] = index;
				m_parameterDevList.val[m_parameterDevList.length] = val;
				m_parameterDevList.length = Convert.ToByte(m_parameterDevList.length + 1);
			}
			else
			{
				m_parameterDevList = new ResponseData.ParamDevList();
                // A list built here holds at most 57 entries.
                m_parameterDevList.index = new byte[UNKNOWN_N_OF_CHANNELS]; //the DDS says this is required
                m_parameterDevList.val = new byte[UNKNOWN_N_OF_CHANNELS]; //the DDS says this is required
				m_parameterDevList.index[0] = index;
				m_parameterDevList.val[0] = val;
				m_parameterDevList.length = 1;
			}
		}

		private string DumpLicenseInfo()
		{
			string strResult = string.Empty;
			strResult += "PARI="+GetPari().ToString();
			strResult += "\r\nSARI="+GetSari().ToString();
			strResult += "\r\nPBXType="+getPBXType().ToString();
			strResult += "\r\nMaxPPs="+GetNumLicences().ToString();
			strResult += "\r\nG729="+GetG729Info().ToString();
			strResult += "\r\n2ChanUpgrades="+GetNum2ChanUpLicences().ToString();
			strResult += "\r\nBODAPs="+GetNumBranchOfficeDAPs().ToString();
			strResult += "\r\nLicenceString="+GetLicenceString();
			strResult += "\r\nMaxMultisitePPs="+GetNumMultiSiteLicences().ToString();
			strResult += "\r\nMultisiteLicenceString="+GetMultiSiteLicenceString();
			return strResult;
		}

		public bool IsConfigurationOK()
		{
			//
			//  46646 - for a brand new system, initialize the persistent variables using current configuration 
			//          of system to prevent first display from always being "Configuration Error".
			//
			if( GetLicensedPabxType() == 0 || GetLicensedPari() == 0 ) {
				SetLicensedPabxType( getPBXType() );
				SetLicensedPari( GetPari() );
				return true;
			}
			else { 
				return (GetPari() == GetLicensedPari()) && (GetLicensedPabxType() == getPBXType());
			}
		}

		public void CheckSystemType()
		{
			Result.ResultDelegate result = new Result.ResultDelegate(this.OnCheckSystemType);
			ProtocolMessage protocol = new ProtocolMessage( result, GetIPEndPoint() );
			protocol.RetrieveCnfSysData();
		}

		public void OnCheckSystemType(ProtocolMessage message)
		{
			// Refreshes the identity first so LicenseRequired is current before the parameter list
			// is checked.
			OnRefreshPari(message);
			OnRetrieveParameterDeviationList(message);
		}
    }
}
