/*
 * Decodes one received protocol message: the raw bytes go to the native Analyze export, which
 * fills the message type, address, circuit and a set of preallocated marshalled record objects.
 * The code then turns that message type into a Result value and offers typed getters over the
 * records. A caller constructs the object, calls the managed Analyze(bytes, length, ref invokeID),
 * and only then reads GetResult, GetMessageType and the getters that match that type. Most getters
 * first check the stored message type and return zero, an empty string, null or a fixed default
 * when it differs. Performance records are also pushed to two static delegates that every instance
 * shares.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace FENVAVEL
{
	/// <summary>
	/// Holds the data of a received message, decoded by the external dll.
	/// </summary>
	public class ResponseData
	{
		/// <summary>
		/// GetSubscriptionPType casts the raw PpType byte to this enum only for 0 (PCO_PP) or 1
		/// (GAP_PP); any other byte maps to UNKNOWN_PP, whose value is 2.
		/// </summary>
		public enum PP_TYPE { PCO_PP, GAP_PP, UNKNOWN_PP} //type definition for PP_TYPE

		/// <summary>
		/// Values 0 to 6 line up with the raw SubscrStatus byte; GetSubscriptionStatus casts only 1
		/// to 6 and returns SUBSCR_UNKNOWN_STATUS for 0 or anything above 6.
		/// </summary>
		public enum SUBSCRIPTION_STATUS //Type definition for EntryStatus as defined in NameResolution
		{	SUBSCR_UNKNOWN_STATUS,
			SUBSCR_DISABLED,
			SUBSCR_ALLOCATED,
			SUBSCR_ENABLED,
			SUBSCR_SUBSCRIBED,
			SUBSCR_SUSPENDED,
			SUBSCR_BLACK_LISTED,
			/// <summary>
			/// Shares the value 6 with SUBSCR_BLACK_LISTED and is the upper bound of the range
			/// check in GetSubscriptionStatus; a status added after BLACK_LISTED stays out of range
			/// unless this alias moves with it.
			/// </summary>
			SUBSCR_LAST_STATUS=SUBSCR_BLACK_LISTED,
			// Names the web app's Subscription.TranslateStatus uses for the values above
			UNKNOWN = SUBSCR_UNKNOWN_STATUS,
			/// <summary>
			/// These names add no new values: FREE equals 1, so a raw byte of 1 compares equal to
			/// both FREE and SUBSCR_DISABLED, and Enum.ToString on such a value may print either
			/// name.
			/// </summary>
			FREE = SUBSCR_DISABLED,
			ALLOCATED = SUBSCR_ALLOCATED,
			ENABLED = SUBSCR_ENABLED,
			SUBSCRIBED = SUBSCR_SUBSCRIBED,
			SUSPENDED = SUBSCR_SUSPENDED,
			BLACK_LISTED = SUBSCR_BLACK_LISTED
		}

		/// <summary>
		/// Mirrors the raw DckStatus byte; GetSubscriptionDckStatus casts only 1 to 3
		/// (DCK_LAST_STATUS shares the value of DCK_ALLOCATED) and returns DCK_UNKNOWN_STATUS for 0
		/// or above 3.
		/// </summary>
		public enum DCK_STATUS
		{	DCK_UNKNOWN_STATUS,
			DCK_NOT_SUPPORTED,
			DCK_NOT_ALLOCATED,
			DCK_ALLOCATED,
			DCK_LAST_STATUS=DCK_ALLOCATED
		}

		//Message types
		private const byte SUBSCRIPTION_RECORD = 1;
		/// <summary>
		/// Codes compared with the message type byte that the native call writes. The switch in
		/// Analyze handles each code it accepts; 4, 5 and 17 have no case and take the default
		/// branch, which sets OUT_OF_RANGE and traces an exception.
		/// </summary>
		private const byte BOARD = 2;
		private const byte LINE_PART = 3;
		private const byte EVENT_RECORD = 4;
		private const byte ALARM_RECORD = 5;
		private const byte ACTION_RESULT = 6;
		/// <summary>
		/// Public, unlike most codes here, so that the MessageType class can alias it together with
		/// TBC_RECORD, MBC_RECORD, TERM_PERF_RECORD and SYNC_PERF_RECORD.
		/// </summary>
		public const byte SET_RESULT = 7;
		public const byte TBC_RECORD = 8;
		private const byte RFP_BEARER_OCC = 9;
		public const byte MBC_RECORD = 10;
		private const byte BS_CHANNEL_OCC = 11;
		public const byte TERM_PERF_RECORD = 12;
		public const byte GEN_PERF_RECORD = 13;
		private const byte CHPERD_TYPE = 14;
		private const byte DCC_PM_DATA = 15;
		private const byte RFP_PM_DATA = 16;
		private const byte RSSI_RECORD = 17;
		private const byte TERM_STAT_DATA = 18;
		public const byte SYNC_PERF_RECORD = 19;
		private const byte G729_CHAN_OCC = 20;
		private const byte G729_INFO = 21;
		private const byte CNF_SYS_DATA = 22;
		private const byte BO_INFO = 23;
		private const byte MAX_PARAM = 100;

		//Result codes as defined in cdd_if_type.h
		//error codes
		private const byte ACTION_CONF_INSERVICE = 1;
		private const byte ACTION_CONF_OUTSERVICE = 2;
		private const byte ACTION_SUBSCR_ALLOCATE_TPUI = 5;
		private const byte ACTION_SUBSCR_ENABLE = 6;
		private const byte ACTION_SUBSCR_REMOVE = 7;
		private const byte ACTION_SUBSCR_ACCESS_RIGHT_RESET = 8;
		private const byte ACTION_SUBSCR_REMOVE_ALL = 9;
		private const byte ACTION_SUBSCR_CLEANUP = 10;
		private const byte ACTION_BOARD_DIPERD = 11;
		private const byte ACTION_BOARD_CHPERD = 12;
		private const byte ACTION_BOARD_SET_PARAM = 13;
		private const byte ACTION_BOARD_REBOOT = 14;
		private const byte ACTION_BOARD_DISTRIBUTE = 15;
		private const byte ACTION_UNKNOWN_ACTION = 255;
		/// <summary>
		/// Outcome bytes for an ACTION_RESULT message: Analyze reports OK only for 1 and FAILED for
		/// every other byte, ACTION_ERROR included. They reuse the numbers 1 and 2 of the action
		/// codes above.
		/// </summary>
		private const byte ACTION_NO_ERROR = 1;
		private const byte ACTION_ERROR = 2;

		//Analyse errors
		private const byte RESULT_CMIS_ERROR = 1;
		private const byte RESULT_ROSE_ERROR = 2;
		private const byte RESULT_DECODE_ERROR= 3;
		private const byte RESULT_ENCODE_ERROR= 4;
		/// <summary>
		/// Only RESULT_NO_ERROR is tested: a SET_RESULT message whose result byte is 5 yields OK,
		/// while 1 to 4 or any other byte yields FAILED.
		/// </summary>
		private const byte RESULT_NO_ERROR= 5;  

		//is a special value, try to avoid 0 or 0xffff.                                                         
		private const ushort FIRST_OBJECT_ENTRY = 0xFFFD;

		/// <summary>
		/// Index value that GetDualBand searches for in ParamDevList.index.
		/// </summary>
		private const int FreqTable = 55; //align with max param list


		//This class is used for storing the received cdd data & is returned when a command is ready.
		//Members.
		private Result.Values m_Result;
		/// <summary>
		/// m_MessageType, m_Address, m_Circuit, m_ActionType and m_ActionResult are written by the
		/// native Analyze through pinned pointers. They must stay plain value fields so the fixed
		/// statements can take their addresses.
		/// </summary>
		private byte m_MessageType;
		private int m_Address; // a CDD address.
		/// <summary>
		/// For SUBSCRIPTION_RECORD, Analyze replaces the value the native call stored here.
		/// </summary>
		private int m_Circuit;//The local circuit.

		/// <summary>
		/// Each record object is allocated once in the constructor and passed to every native call.
		/// A second Analyze on the same instance therefore writes into the same objects instead of
		/// fresh ones.
		/// </summary>
		private ResponseData.BoardType m_Board;			//Response structure for any Board related command.
		private ResponseData.SubscriptionRecordType m_Subscr;			//Response structure for any Subscription Record related command.
		private ResponseData.RfpRecordType m_Rfp; //Response structure for any RFP Record related command.
		private ResponseData.EventRecordType m_Event;//Response structure for any Event Record Spontaneous Message.
		private ResponseData.AlarmRecordType m_Alarm;//Response structure for any Alarm Record Spontaneous Message.
		private byte m_ActionType; // Response type
		private byte m_ActionResult;
		private ResponseData.PdReplyValueType m_PdReplyValue;

		private TbcRecordType m_TbcRecord;
		private RfpBearerOccType m_RfpBearerOccupation;
		private G729ChanOccType m_G729ChanOccupation;
		private MbcRecordType m_MbcRecord;
		private TermPerfRecordType m_TermPerfRecord;
		private GenPerfRecordType m_GenPerfRecord;
		private SyncPerfRecordType m_SyncPerfRecord;
		private DccPmDataType m_DccPmData;
		private RfpPmDataType m_RfpPmData;
		private RssiRecordType m_RssiRecord;
		private TermStatType m_TermStatRecord;
		private G729InfoType m_G729InfoRecord;
		private ParamDevList m_ParamDevList;
		/// <summary>
		/// Obtained from Protocol.GetDiag() in the constructor; used for level 2 traces and for
		/// exception reports on bad input or unexpected message types.
		/// </summary>
		private Diag m_Diag;
		private BOInfoType m_BOInfoRecord;

		/// <summary>
		/// Static, so one subscriber is shared by all instances. Analyze calls it synchronously
		/// with the decoding instance for GEN_PERF_RECORD and skips it when null. m_Result is set
		/// to OK only after this call, so a handler on a fresh instance still sees TIMEOUT from
		/// GetResult.
		/// </summary>
		public static Result.ResultResponseDataDelegate m_genPerfDataDelegate;	//Reference to generic callback method for performance data
		/// <summary>
		/// Also static and shared; it is called for TBC, MBC, TERM_PERF and SYNC_PERF records after
		/// m_Result is already OK, so a handler can read GetResult and the matching getters from
		/// the instance it is passed.
		/// </summary>
		public static Result.ResultResponseDataDelegate m_UnsolicitedPerfEventDelegate;	//Reference to callback for unsolicited performance data events

		//External functions.
		//Used for converting a standard integer -> CDD address.
		[DllImport("ipdcmip.dll")]
		public static extern int CalculateIndex(uint uiTPUI);


		//Used for retrieving the address(ipui|rpn), the local cct, the response data.
		[DllImport("ipdcmip.dll")]
		public static extern unsafe int Analyze(// Control.cpp
			byte SystemType,
			ushort*length,
			byte*message,
			ushort* invoke_id,
			int* Addr,
			int*Circ,
			byte* MessageType,	//One of the MESSAGETYPExx defines from protocol.h
			[In, Out] 
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.BoardType Brd,	//Response structure for any Board related command.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.SubscriptionRecordType Subscr,	//Response structure for any Subscription Record related command.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.RfpRecordType Rfp,		//Response structure for any RFP Record related command.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.EventRecordType Event, //Response structure for any Event Record Spontaneous Message.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.AlarmRecordType Alarm,//Response structure for any Alarm Record Spontaneous Message.
			byte* ActionType,
			byte* ActionResult,
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.PdReplyValueType PdReplyValue,
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.TbcRecordType TbcRecord, //Response structure for any Tbc Record Spontaneous Message.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.RfpBearerOccType RfpBearerOccupation, //Response structure for any RfpBearerOcc Record Spontaneous Message.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.G729ChanOccType G729ChanOccupation, //Response structure for any G729 ChannelOccupation Record Spontaneous Message.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.MbcRecordType MbcRecord, //Response structure for any Mbc Record Spontaneous Message.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.TermPerfRecordType TermPerfRecord, //Response structure for any TermPerf Record Spontaneous Message.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.GenPerfRecordType GenPerfRecord, //Response structure for any GenPerf Record Spontaneous Message.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.SyncPerfRecordType SyncPerfRecord, //Response structure for any SyncPerf Record Spontaneous Message.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.DccPmDataType DccPmData,	//Response structure for any DccPmData Spontaneous Message.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.RfpPmDataType RfpPmData,	//Response structure for any RfpPmData Spontaneous Message.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.RssiRecordType RssiRecord,	//Response structure for any RssiRecord Spontaneous Message.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.TermStatType TermStatRecord, //Response structure for any TermStat Record Spontaneous Message.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.G729InfoType G729InfoRecord, //Response structure for any G729Info Spontaneous Message.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.ParamDevList ParamListRecord, //Response structure for any ParamDevList Spontaneous Message.
			[In, Out]	
			[MarshalAs(UnmanagedType.LPStruct)] 
			ResponseData.BOInfoType BOInfoRecord
			
			);

		//Constructor.
		public ResponseData()
		{
			// TIMEOUT is the starting result, so GetResult still reports it when no message has
			// been analysed or when Analyze rejected empty or short input before reaching the
			// native call.
			m_Result = Result.Values.TIMEOUT;
			// Records are created with their array fields left null. Passing them [In, Out] lets
			// the native call fill these same objects, and GetRequiredStatusMap guards against a
			// still-null array.
			m_Board = new  BoardType();
			m_Subscr = new SubscriptionRecordType();
			m_Rfp = new RfpRecordType();
			m_Event = new EventRecordType();
			m_Alarm = new AlarmRecordType();
			m_PdReplyValue = new PdReplyValueType();
			m_TbcRecord = new TbcRecordType();
			m_RfpBearerOccupation = new RfpBearerOccType();
			m_G729ChanOccupation = new G729ChanOccType();
			m_MbcRecord = new MbcRecordType();
			m_TermPerfRecord = new TermPerfRecordType();
			m_GenPerfRecord = new GenPerfRecordType();
			m_SyncPerfRecord = new SyncPerfRecordType();
			m_DccPmData = new DccPmDataType();
			m_RfpPmData = new RfpPmDataType();
			m_RssiRecord = new RssiRecordType();
			m_TermStatRecord = new TermStatType();
			m_G729InfoRecord = new G729InfoType();
			m_ParamDevList = new ParamDevList();
			m_Diag = Protocol.GetDiag();
			m_BOInfoRecord = new BOInfoType();
		}

		//Use the external Analyze() function to extract the data.
		//After a successful call of this function, the data is available.
		public unsafe bool Analyze(byte[] bytesToAnalyse, int length, ref ushort invokeID)
		{
			// Returns false when the input is rejected, and also for GEN_PERF_RECORD and
			// CHPERD_TYPE after they are handled. Every other message type returns true, including
			// unknown ones that end as OUT_OF_RANGE, so callers need GetResult as well as the
			// return value. The native call receives a pointer to invokeID, and its value after
			// the call is traced and handed back through the ref parameter.
			string debugMsg;
			debugMsg = "ResponseData.Analyze, Length:" + length;
			m_Diag.Trace(2, debugMsg);
			// check for empty message, this can happen if a wrong cdd version is used
			if (length <= 0)
			{
				// A zero or negative length is refused before any native call, leaving m_Result
				// and all records unchanged.
				debugMsg = "ResponseData.Analyze, EMPTY message received";
				m_Diag.Exception(debugMsg);
				return false;
			}
			// The native side reads length bytes from the pinned buffer, so a buffer shorter than
			// length is refused; a longer buffer is accepted and its tail is ignored.
			if (bytesToAnalyse.Length<length)
			{
				debugMsg = "ResponseData.Analyze, buffer is SHORTER than indicated length";
				m_Diag.Exception(debugMsg);
				return false;
			}

			// Call external dll to check result.
			ushort tempLength = (ushort) length;
			// The native length parameter is 16 bits wide, so the cast above keeps only the low 16
			// bits; a length of 70000 is passed as 4464. These fields belong to a heap object and
			// must be pinned so the native call can write through raw pointers while the garbage
			// collector cannot move them.
			fixed(int* pm_Address = &m_Address, pm_Circuit = &m_Circuit)
			{
				fixed(byte*pm_MessageType = &m_MessageType, pm_ActionType = &m_ActionType, pm_ActionResult = &m_ActionResult)
				{
					// Pins the message buffer and the caller's invokeID only for the duration of
					// the call; the pointers are not valid outside these blocks.
					fixed( byte* pbytesToAnalyze = bytesToAnalyse)
					fixed (ushort* pnt_InvokeID = &invokeID) 
					{
						// Arguments must follow the native signature exactly. The records are
						// marshalled by position, so swapping two record arguments would make the
						// native side write one layout into another object.
						Analyze(
							5, // Control.cpp
							&tempLength,
							pbytesToAnalyze,
							pnt_InvokeID,
							pm_Address,
							pm_Circuit,
							pm_MessageType,
							m_Board,
							m_Subscr,
							m_Rfp,
							m_Event,
							m_Alarm,
							pm_ActionType,
							pm_ActionResult,
							m_PdReplyValue,
							m_TbcRecord,
							m_RfpBearerOccupation,
							m_G729ChanOccupation,
							m_MbcRecord,
							m_TermPerfRecord,
							m_GenPerfRecord,
							m_SyncPerfRecord,
							m_DccPmData,
							m_RfpPmData,
							m_RssiRecord,
							m_TermStatRecord,
							m_G729InfoRecord,
							m_ParamDevList,
							m_BOInfoRecord
							);
					}
				}
			}
			debugMsg = "ResponseData.Analyze, InvokeID:" + invokeID
				+ ", MessageType:" + m_MessageType
				+ ", Result:" + m_ActionResult;
			m_Diag.Trace(2, debugMsg);

			// Direct action.
			switch (m_MessageType)// Control.cpp - the following contains the message type code.
			{
				// Generic performance data goes to the static delegate. This case returns false
				// although m_Result becomes OK, unlike the four record types below.
				case GEN_PERF_RECORD:
				{
					if (m_genPerfDataDelegate != null)
					{
						m_genPerfDataDelegate(this);
					}
					m_Result = Result.Values.OK;
					return false;
				}
				// These are the four codes that MessageType names as log indications. The
				// unsolicited delegate receives them after m_Result is set, and Analyze returns
				// true.
				case TBC_RECORD:
				case MBC_RECORD:
				case TERM_PERF_RECORD:
				case SYNC_PERF_RECORD:
				{
					m_Result = Result.Values.OK;
					if (m_UnsolicitedPerfEventDelegate != null)
					{
						m_UnsolicitedPerfEventDelegate(this);
					}
					return true;
				}
				case SUBSCRIPTION_RECORD:	//For Get Subscription Info, need ac calculated from tpui...
					
					// The Tpui from the decoded subscription record is converted by the native
					// CalculateIndex, and the result becomes the circuit, overwriting the value
					// the native Analyze wrote.
					m_Circuit = ResponseData.CalculateIndex( m_Subscr.Tpui);	
					m_Result = Result.Values.OK;
					break;
				
				// No further check applies to these types; a decoded record of any of them is
				// reported as OK.
				case BOARD:
				case LINE_PART:
				case RFP_BEARER_OCC:
				case DCC_PM_DATA:
				case RFP_PM_DATA:
				case G729_CHAN_OCC:
				case G729_INFO:
				case BO_INFO:
					m_Result = Result.Values.OK;
					break;
					
				// Configuration data; GetPari, GetSari, GetParameterDeviationList and the
				// parameter lookups only read their record when the message has this type.
				case CNF_SYS_DATA:
					m_Result = Result.Values.OK;
					break;

				case TERM_STAT_DATA:
				{
					// An ObjectId equal to FIRST_OBJECT_ENTRY (0xFFFD) gives OUT_OF_RANGE, while
					// Analyze still returns true; any other id, 0 included, gives OK.
					if (FIRST_OBJECT_ENTRY == m_TermStatRecord.ObjectId)
					{
						m_Result = Result.Values.OUT_OF_RANGE;
					}
					else
					{
						m_Result = Result.Values.OK;
					}
					break;
				}
					
				case ACTION_RESULT:
					// Only ACTION_NO_ERROR (1) counts as success; a result byte of 2
					// (ACTION_ERROR) or of 0 gives FAILED.
					if (m_ActionResult == ACTION_NO_ERROR)
					{
						m_Result = Result.Values.OK;
					}
					else
					{
						m_Result = Result.Values.FAILED;
					}
					break;
					
				case SET_RESULT:
					// SET_RESULT uses the other code set, with success at RESULT_NO_ERROR (5). A
					// result byte of 1 therefore means FAILED here, although the same byte means
					// OK for ACTION_RESULT.
					if (m_ActionResult == RESULT_NO_ERROR)
					{
						m_Result = Result.Values.OK;
					}
					else
					{
						m_Result = Result.Values.FAILED;
					}
					break;

				// Reported as OK, but, like GEN_PERF_RECORD, the method returns false for it.
				case CHPERD_TYPE:
					m_Result = Result.Values.OK;
					return false;

				// Event, alarm and RSSI records (4, 5, 17) and every undefined code land here: the
				// result is OUT_OF_RANGE and an exception is traced, yet the method still returns
				// true at the end.
				default:
					m_Result = Result.Values.OUT_OF_RANGE;
					debugMsg = "ResponseData.Analyze, wrong message type received: InvokeID:"+invokeID+", MessageType:" + m_MessageType;
					m_Diag.Exception(debugMsg);
					break;
			}
			return true;
		}


		/// <summary>
		/// The byte code from the last native call, widened to int; it is 0 before any decode
		/// because the field starts at its default, and 0 matches none of the codes.
		/// </summary>
		public int GetMessageType()
		{
			return m_MessageType;
		}


		//Called when the user requests data e.g. subscr_get_info
		public Result.Values GetResult()
		{
			// TIMEOUT until a native decode has run; after that, the value the switch in Analyze
			// chose.
			return m_Result;
		}


		public int GetRPN()
		{
			// Reads the RFP record without checking the message type, so after another type of
			// message it returns whatever that record last held.
			return m_Rfp.RfpId; //is set ?
		}


		//Board specific...
		public BitArray GetRequiredStatusMap()
		{
			// After a decode, ReqRadios holds 128 bytes, giving a BitArray of 1024 bits. BitArray
			// maps bit 0 of byte 0 to index 0, so a first byte of 0x05 sets indices 0 and 2. There
			// is no message type check here.
			if (m_Board.ReqRadios != null)
			{
				return new BitArray(m_Board.ReqRadios); //is set ?
			}
			else
			{
				return null;
			}
		}


		//Board specific...
		public BitArray GetActualStatusMap()
		{
			// Same 1024-bit conversion as GetRequiredStatusMap, but without a null check, so it
			// relies on an earlier decode having filled ActRadios.
			return new BitArray(m_Board.ActRadios); //is set ?
		}


		//Subscr specific...
		public string GetSubscriptionUak()
		{
			// Passes all 16 Uak bytes to the hex formatter; the result is empty when the message
			// is not a subscription record or Uak is null. UakNr is not consulted.
			string UakString = string.Empty;
			// Most typed getters open with this Diag.ExceptionIf on the expected message type and
			// then guard the read with their own type check, so the default they return does not
			// depend on what ExceptionIf does.
			m_Diag.ExceptionIf(m_MessageType == SUBSCRIPTION_RECORD,
				"ResponseData.GetSubscriptionUak, wrong message type : " + m_MessageType);
			if (m_MessageType == SUBSCRIPTION_RECORD)
			{
				if (m_Subscr.Uak!=null)
				{
					UakString = GeneralFunctions.BytesToHexString(m_Subscr.Uak,true); //Length set ?
				}
			}
			return UakString;
		}


		//Subscr specific...
		public string GetSubscriptionIpui()
		{
			// Builds the text as Li written in hex, followed by the hex of the first Li/8 ipui
			// bytes, rounded up; with 10 ipui bytes, Li up to 80 stays inside the array.
			string ipuiString = string.Empty;
			m_Diag.ExceptionIf(m_MessageType == SUBSCRIPTION_RECORD,
				"ResponseData.GetSubscriptionIpui, wrong message type : "+m_MessageType);
			if (m_MessageType == SUBSCRIPTION_RECORD)
			{
				if (m_Subscr.Ipui.ipui!=null)
				{
					ipuiString = Convert.ToString(m_Subscr.Ipui.Li,16);
					// Example: Li = 36 gives the prefix "24", and 36 / 8 = 4 with remainder 4, so
					// the count is raised to 5 and five ipui bytes follow.
					int bytes2Transfer = m_Subscr.Ipui.Li / 8;
					if (m_Subscr.Ipui.Li % 8 > 0)
					{
						bytes2Transfer++;
					}
					ipuiString = ipuiString + GeneralFunctions.BytesToHexString(m_Subscr.Ipui.ipui,0,bytes2Transfer,true);
				}
			}
			return ipuiString;
		}


		//Subscr specific...
		public string GetSubscriptionDck()
		{
			m_Diag.ExceptionIf(m_MessageType == SUBSCRIPTION_RECORD, 
				"ResponseData.GetSubscriptionDck, wrong message type : "+m_MessageType);
			if (m_MessageType == SUBSCRIPTION_RECORD)
			{
				// Passes all 8 Dck bytes; the key number is read separately by
				// GetSubscriptionDckNr.
				return GeneralFunctions.BytesToHexString(m_Subscr.Dck,true); //Length set ?
			}
			else
			{
				return string.Empty;
			}
		}


		//Subscr specific...
		public byte GetSubscriptionDckNr()
		{
			m_Diag.ExceptionIf(m_MessageType == SUBSCRIPTION_RECORD, "ResponseData.GetSubscriptionDckNr, wrong message type : "+m_MessageType);
			if (m_MessageType == SUBSCRIPTION_RECORD)
			{
				return m_Subscr.DckNr; //is set ?
			}
			else
			{
				return 0;
			}
		}


		//Subscr specific...
		public DCK_STATUS GetSubscriptionDckStatus()
		{
			// A raw 3 becomes DCK_ALLOCATED, while a raw 0 or 4 stays DCK_UNKNOWN_STATUS, as does
			// any message that is not a subscription record.
			DCK_STATUS iSubscrDckStatus = DCK_STATUS.DCK_UNKNOWN_STATUS;
			m_Diag.ExceptionIf(m_MessageType == SUBSCRIPTION_RECORD,
				"ResponseData.GetSubscriptionDckStatus, wrong message type : "+m_MessageType);
			if ((m_MessageType == SUBSCRIPTION_RECORD) &&
				(( m_Subscr.DckStatus > (byte) DCK_STATUS.DCK_UNKNOWN_STATUS) &&
				(m_Subscr.DckStatus<=(byte)DCK_STATUS.DCK_LAST_STATUS)))
			{
				iSubscrDckStatus = (DCK_STATUS)m_Subscr.DckStatus; //is set ?
			}
			return iSubscrDckStatus;
		}


		//Subscr specific...
		public string GetSubscriptionDnr()
		{
			string subscrDnrString = string.Empty;
			m_Diag.ExceptionIf(m_MessageType == SUBSCRIPTION_RECORD,
				"ResponseData.GetSubscriptionDnr, wrong message type : "+m_MessageType);
			if (m_MessageType == SUBSCRIPTION_RECORD)
			{
				// Only the first DnrLength of the 15 Dnr bytes are converted, unlike Uak, Dck and
				// Park, which are passed whole.
				subscrDnrString = GeneralFunctions.BytesToHexString(m_Subscr.Dnr,
					0,m_Subscr.DnrLength, false);	//is is set ?
			}
			return subscrDnrString;
		}


		//Subscr specific...
		public string GetSubscriptionPpName()
		{
			string ppName = string.Empty;
			m_Diag.ExceptionIf(m_MessageType == SUBSCRIPTION_RECORD,
				"ResponseData.GetSubscriptionPpName, wrong message type : "+m_MessageType);
			if ((m_MessageType == SUBSCRIPTION_RECORD) &&
				(m_Subscr.PpNameLength > 0))
			{
				// Each of the first PpNameLength bytes becomes the char with the same code; a zero
				// length returns an empty string without brackets.
				StringBuilder sb = new StringBuilder();			
				for (int i=0; i<m_Subscr.PpNameLength; i++)
				{
					sb.Append(Convert.ToChar(m_Subscr.PpName[i]));
				}
				// Keeps only the text before the first '*' and wraps it in brackets, so the bytes
				// "Ann*" give "[Ann]", and a name without '*' is kept whole.
				ppName = string.Format("[{0}]",sb.ToString().Split('*')[0]);
			}
			return ppName;
		}


		//Subscr specific...
		public PP_TYPE GetSubscriptionPType()
		{
			PP_TYPE iSubscrPpType = PP_TYPE.UNKNOWN_PP;
			m_Diag.ExceptionIf(m_MessageType == SUBSCRIPTION_RECORD,
				"ResponseData.GetSubscriptionPType, wrong message type : "+m_MessageType);
			if (m_MessageType == SUBSCRIPTION_RECORD)
			{
				// Only 0 and 1 are accepted; a raw 2 or higher gives UNKNOWN_PP, as does any other
				// message type.
				if ((m_Subscr.PpType == (byte)PP_TYPE.PCO_PP) || (m_Subscr.PpType == (byte)PP_TYPE.GAP_PP))
				{
					iSubscrPpType = (PP_TYPE)m_Subscr.PpType; //is set ?
				}
			}
			return iSubscrPpType;
		}


		//Subscr specific...
		public uint GetSubscriptionTpui()
		{
			m_Diag.ExceptionIf(m_MessageType == SUBSCRIPTION_RECORD,
				"ResponseData.GetSubscriptionTpui, wrong message type : "+m_MessageType);
			if (m_MessageType == SUBSCRIPTION_RECORD)
			{
				// The same Tpui that Analyze passed to CalculateIndex when the record arrived.
				return m_Subscr.Tpui; //is set ?
			}
			else
			{
				return 0;
			}
		}


		//Subscr specific...
		public string GetSubscriptionPark()
		{
			m_Diag.ExceptionIf(m_MessageType == SUBSCRIPTION_RECORD,
				"ResponseData.GetSubscriptionPark, wrong message type : "+m_MessageType);
			if (m_MessageType == SUBSCRIPTION_RECORD)
			{
				// Passes all 4 Park bytes to the hex formatter.
				return GeneralFunctions.BytesToHexString(m_Subscr.Park,true); //is set ?
			}
			else
			{
				return string.Empty;
			}
		}


		//Subscr specific...
		public SUBSCRIPTION_STATUS GetSubscriptionStatus()
		{
			SUBSCRIPTION_STATUS iSubscrStatus = SUBSCRIPTION_STATUS.SUBSCR_UNKNOWN_STATUS;

			m_Diag.ExceptionIf(m_MessageType == SUBSCRIPTION_RECORD,
				"ResponseData.GetSubscriptionStatus, wrong message type : "+m_MessageType);

			// A raw 4 gives SUBSCR_SUBSCRIBED, equal to SUBSCRIBED; 0 and 7 both give
			// SUBSCR_UNKNOWN_STATUS.
			if ((m_MessageType == SUBSCRIPTION_RECORD) &&
				(( m_Subscr.SubscrStatus >(byte) SUBSCRIPTION_STATUS.SUBSCR_UNKNOWN_STATUS) &&
				(m_Subscr.SubscrStatus <= (byte)SUBSCRIPTION_STATUS.SUBSCR_LAST_STATUS)))
			{
				iSubscrStatus = (SUBSCRIPTION_STATUS)m_Subscr.SubscrStatus; //is set ?
			}
			return iSubscrStatus;
		}


		//Rfp Specific
		public string GetIPAddress()
		{
			// Only a LINE_PART message passes this check, and the address comes from the 4-byte
			// IpAddr of the RFP record.
			m_Diag.ExceptionIf(m_MessageType == LINE_PART,
				"ResponseData.GetIPAddress, wrong message type : "+m_MessageType);
			if (m_MessageType == LINE_PART)
			{
				return GeneralFunctions.BytesToIPString(m_Rfp.IpAddr); //is set ?
			}
			else
			{
				return string.Empty;
			}
		}


		//Rfp Specific
		public string GetMACAddress()
		{
			m_Diag.ExceptionIf(m_MessageType == LINE_PART,
				"ResponseData.GetMACAddress, wrong message type : "+m_MessageType);
			if (m_MessageType == LINE_PART)
			{
				// Formats the 6 MacAddr bytes of the RFP record.
				return GeneralFunctions.BytesToMacString(m_Rfp.MacAddr);  //is set ?
			}
			else
			{
				return string.Empty;
			}
		}


		public uint GetPari()
		{
			m_Diag.ExceptionIf(m_MessageType == CNF_SYS_DATA,
				"ResponseData.GetPari, wrong message type : "+m_MessageType);
			if (m_MessageType == CNF_SYS_DATA)
			{
				// pari and sari follow the two parameter arrays in the deviation list and are read
				// only for CNF_SYS_DATA.
				return m_ParamDevList.pari; //is set ?
			}
			else
			{
				return 0;
			}
		}

		public int GetPABXType()
		{
			m_Diag.ExceptionIf(m_MessageType == CNF_SYS_DATA,
				"ResponseData.GetPABXType, wrong message type : "+m_MessageType);
			if (m_MessageType == CNF_SYS_DATA)
			{
				// The scan covers all PARAM_NB (57) slots, not just the first length entries, and
				// returns the value of the first entry whose index is 51. It returns 0 when
				// nothing matches or the type differs, so a missing entry looks the same as a
				// stored 0.
				for(int i = 0; i < m_ParamDevList.index.Length; i++)
				{
					if (m_ParamDevList.index[i] == 51) 
					{
						return m_ParamDevList.val[i];
					}
				}
			}
			return 0;
		}
		/// <summary>
		/// Same first-match scan, for FreqTable (55). The fallback is -1, so a caller can tell a
		/// missing entry from a stored value; since val is a byte, a match gives 0 to 255.
		/// </summary>
		public int GetDualBand()
		{
			m_Diag.ExceptionIf(m_MessageType == CNF_SYS_DATA,
				"ResponseData.GetPABXType, wrong message type : "+m_MessageType);
			if (m_MessageType == CNF_SYS_DATA)
			{
				for(int i = 0; i < m_ParamDevList.index.Length; i++)
				{
					if (m_ParamDevList.index[i] == FreqTable) 
					{
						return m_ParamDevList.val[i]; 
					}
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Same first-match scan for index 50, returning 0 when it is absent or the message type
		/// differs.
		/// </summary>
		public int RunningMode()
		{
			m_Diag.ExceptionIf(m_MessageType == CNF_SYS_DATA,
				"ResponseData.RunningMode, wrong message type : "+m_MessageType);
			if (m_MessageType == CNF_SYS_DATA)
			{
				for(int i = 0; i < m_ParamDevList.index.Length; i++)
				{
					if (m_ParamDevList.index[i] == 50) 
					{
						return m_ParamDevList.val[i];
					}
				}
			}
			return 0;
		}


		/// <summary>
		/// Combines two one-byte parameters into a 16-bit count: the entry whose index is lVal
		/// gives the high byte and the one at mVal the low byte. With l = 2 and m = 10 the result
		/// is 2 * 256 + 10 = 522. The loop does not stop at a match, so a repeated index makes the
		/// last occurrence win, and a missing index contributes 0.
		/// </summary>
		public int GetNumLics(int lVal, int mVal)
		{
			int l = 0;
			int m = 0;
			int ret = 0;

			m_Diag.ExceptionIf(m_MessageType == CNF_SYS_DATA,
				"ResponseData.GetNumLics, wrong message type : "+m_MessageType);
			if (m_MessageType == CNF_SYS_DATA)
			{
				for(int i = 0; i < m_ParamDevList.index.Length; i++)
				{
					if (m_ParamDevList.index[i] == lVal) 
					{
						l = m_ParamDevList.val[i];
					}
					if (m_ParamDevList.index[i] == mVal) 
					{
						m = m_ParamDevList.val[i];
					}
				}
			}
			// If lVal equals mVal, both parts take the same byte: a value of 3 gives 3 * 256 + 3 =
			// 771.
			ret = (l * 256) + m ;
			return ret;
		}
		


		/// <summary>
		/// Same first-match scan for index 17; 0 when it is absent or the message type differs.
		/// </summary>
		public int GetBODAPLics()
		{
			m_Diag.ExceptionIf(m_MessageType == CNF_SYS_DATA,
				"ResponseData.GetBODAPLics, wrong message type : "+m_MessageType);
			if (m_MessageType == CNF_SYS_DATA)
			{
				for(int i = 0; i < m_ParamDevList.index.Length; i++)
				{
					if (m_ParamDevList.index[i] == 17) 
					{
						return m_ParamDevList.val[i]; //is set ? 
					}
				}
			}
			return 0;
		}


		public uint GetSari()
		{
			m_Diag.ExceptionIf(m_MessageType == CNF_SYS_DATA,
				"ResponseData.GetSari, wrong message type : "+m_MessageType);
			if (m_MessageType == CNF_SYS_DATA)
			{
				return m_ParamDevList.sari; //is set ?
			}
			else
			{
				return 0;
			}
		}


		//Rfp Specific
		public string GetRadioPackageId()
		{
			// Decodes all 8 PackId bytes. Zero padding bytes stay in the string as '\0'
			// characters, and ASCIIEncoding turns bytes above 127 into '?'.
			ASCIIEncoding ascii = new ASCIIEncoding();
			m_Diag.ExceptionIf(m_MessageType == LINE_PART,
				"ResponseData.GetRadioPackageId, wrong message type : "+m_MessageType);
			if (m_MessageType == LINE_PART)
			{
				return ascii.GetString(m_Rfp.PackId);
			}
			else
			{
				return string.Empty;
			}
		}


		public byte GetRadioLinePartChannels()
		{
			m_Diag.ExceptionIf(m_MessageType == LINE_PART,
				"ResponseData.GetRadioLinePartChannels, wrong message type : "+m_MessageType);
			if (m_MessageType == LINE_PART)
			{
				return m_Rfp.LinepartChannels;
			}
			else
			{
				return 0;
			}
		}


		public byte GetRadioSubscriptions()
		{
			m_Diag.ExceptionIf(m_MessageType == LINE_PART,
				"ResponseData.GetRadioSubscriptions, wrong message type : "+m_MessageType);
			if (m_MessageType == LINE_PART)
			{
				return m_Rfp.NrRegs;
			}
			else
			{
				return 0;
			}
		}


		/// <summary>
		/// Board statistics come from DCC_PM_DATA records; AbsTime is returned as the raw uint with
		/// no conversion.
		/// </summary>
		public uint GetBoardStatisticsDateTime()
		{
			m_Diag.ExceptionIf(m_MessageType == DCC_PM_DATA,
				"ResponseData.GetBoardStatisticsDateTime, wrong message type : "+m_MessageType);
			if (m_MessageType != DCC_PM_DATA)
			{
				return 0;
			}
			else
			{
				return m_DccPmData.AbsTime; //is set ?//uint
			}
		}


		/// <summary>
		/// Unlike the time getter, this one returns the record's 30-slot array and its Length byte
		/// even when the message is of another type.
		/// </summary>
		public uint [] GetBoardStatisticsCounters(out byte length)
		{
			m_Diag.ExceptionIf(m_MessageType == DCC_PM_DATA,
				"ResponseData.GetBoardStatisticsCounters, wrong message type : "+m_MessageType);
			length = m_DccPmData.Length;
			return m_DccPmData.PmData; //is set ? //uint
		}


		public uint GetG729ChannelOccupationDateTime()
		{
			m_Diag.ExceptionIf(m_MessageType == G729_CHAN_OCC,
				"ResponseData.GetG729ChannelOccupationDateTime, wrong message type : "+m_MessageType);
			if (m_MessageType != G729_CHAN_OCC)
			{
				return 0;
			}
			else
			{
				return m_G729ChanOccupation.AbsTime;
			}
		}


		/// <summary>
		/// length is the fixed MG_G729_CHANNEL_NB (10), not a value from the message, so all ten
		/// entries of v are handed out.
		/// </summary>
		public uint [] GetG729ChannelOccupationCounters(out byte length)
		{
			m_Diag.ExceptionIf(m_MessageType == G729_CHAN_OCC,
				"ResponseData.GetG729ChannelOccupationCounters, wrong message type : "+m_MessageType);
			length = G729ChanOccType.MG_G729_CHANNEL_NB;
			return m_G729ChanOccupation.v;
		}
		
		/// <summary>
		/// Returns the record object itself, so a later Analyze on this instance changes the
		/// contents of what the caller holds.
		/// </summary>
		public ParamDevList GetParameterDeviationList()
		{
			m_Diag.ExceptionIf(m_MessageType == CNF_SYS_DATA,
				"ResponseData.GetParameterDeviationList, wrong message type : "+m_MessageType);
			if (m_MessageType != CNF_SYS_DATA)
			{
				return null;
			}

			return m_ParamDevList; //is set ?
		}


		/// <summary>
		/// RFP statistics come from RFP_PM_DATA records; 0 is returned for any other message type.
		/// </summary>
		public uint GetRadioStatisticsDateTime()
		{
			m_Diag.ExceptionIf(m_MessageType == RFP_PM_DATA,
				"ResponseData.GetRadioStatisticsDateTime, wrong message type : "+m_MessageType);
			if (m_MessageType != RFP_PM_DATA)
			{
				return 0;
			}
			else
			{
				return m_RfpPmData.AbsTime; //is set ?
			}
		}


		/// <summary>
		/// Array and Length are returned without a type gate, like the board counters.
		/// </summary>
		public uint [] GetRadioStatisticsCounters(out byte length)
		{
			m_Diag.ExceptionIf(m_MessageType == RFP_PM_DATA,
				"ResponseData.GetRadioStatisticsCounters, wrong message type : "+m_MessageType);
			length = m_RfpPmData.Length;
			return m_RfpPmData.PmData; //is set ?
		}


		/// <summary>
		/// No type gate: returns the RfpId of the last statistics record for any message.
		/// </summary>
		public ushort GetRadioStatisticsRfpId()
		{
			m_Diag.ExceptionIf(m_MessageType == RFP_PM_DATA,
				"ResponseData.GetRadioStatisticsRfpId, wrong message type : "+m_MessageType);
			return m_RfpPmData.RfpId; //is set ?
		}


		public uint GetRadioChannelOccupationDateTime()
		{
			m_Diag.ExceptionIf(m_MessageType == RFP_BEARER_OCC,
				"GetRadioChannelOccupationDateTime, wrong message type : "+m_MessageType);
			if (m_MessageType != RFP_BEARER_OCC)
			{
				return 0;
			}
			else
			{
				return m_RfpBearerOccupation.AbsTime; //is set ?//uint
			}
		}

		public uint[] GetRadioChannelOccupationCounters(out byte length)
		{
			m_Diag.ExceptionIf(m_MessageType == RFP_BEARER_OCC,
				"ResponseData.GetRadioChannelOccupationCounters, wrong message type : "+m_MessageType);
			// Both occupation arrays hold MG_BEARER_NB (13) entries, and this fixed count, not a
			// value from the message, is reported as length for v1 and v2.
			length = RfpBearerOccType.MG_BEARER_NB;
			return m_RfpBearerOccupation.v1; //is set ? //uint
		}


		public uint[]GetRadioChannelOccupationRelay(out byte length)
		{
			m_Diag.ExceptionIf(m_MessageType == RFP_BEARER_OCC,
				"ResponseData.GetRadioChannelOccupationRelay, wrong message type : "+m_MessageType);
			length =  RfpBearerOccType.MG_BEARER_NB;
			return m_RfpBearerOccupation.v2;
		}

		
		/// <summary>
		/// No type gate: returns the RfpId of the last bearer occupation record for any message.
		/// </summary>
		public ushort GetRadioChannelOccupationRfpId()
		{
			m_Diag.ExceptionIf(m_MessageType == RFP_BEARER_OCC,
				"ResponseData.RadioChannelOccupation, wrong message type : "+m_MessageType);
			return m_RfpBearerOccupation.RfpId; //is set ?
		}


		public uint GetTermStatDateTime()
		{
			m_Diag.ExceptionIf(m_MessageType == TERM_STAT_DATA,
				"ResponseData.GetTermStatDateTime, wrong message type : "+m_MessageType);
			if (m_MessageType != TERM_STAT_DATA)
			{
				return 0;
			}
			else
			{
				return m_TermStatRecord.AbsTime; //is set ?
			}
		}


		/// <summary>
		/// Returns the 30-slot PmData array and the record's Length byte without checking the
		/// message type.
		/// </summary>
		public uint [] GetTermStatCounters(out byte length)
		{
			m_Diag.ExceptionIf(m_MessageType == TERM_STAT_DATA,
				"ResponseData.GetTermStatCounters, wrong message type : "+m_MessageType);
			length = m_TermStatRecord.Length;
			return m_TermStatRecord.PmData; //is set ?
		}


		/// <summary>
		/// A value of 0xFFFD here matches the OUT_OF_RANGE result that Analyze set for this record.
		/// </summary>
		public ushort GetTermStatObjectId()
		{
			m_Diag.ExceptionIf(m_MessageType == TERM_STAT_DATA,
				"ResponseData.GetTermStatObjectId, wrong message type : "+m_MessageType);
			if (m_MessageType != TERM_STAT_DATA)
			{
				return 0;
			}
			else
			{
				return m_TermStatRecord.ObjectId; //is set ?
			}
		}

		
		/// <summary>
		/// TBC records reach callers through the unsolicited delegate, and the getters read the
		/// same m_TbcRecord; the counters come back without a type gate.
		/// </summary>
		public uint [] GetTBCCounters(out byte length)
		{
			m_Diag.ExceptionIf(m_MessageType == TBC_RECORD,
				"ResponseData.GetTBCCounters, wrong message type : "+m_MessageType);
			length = m_TbcRecord.Length;
			return m_TbcRecord.PmData;  //is set ?
		}
		
		/// <summary>
		/// Each TBC scalar getter follows this pattern: it reads the field for TBC_RECORD and
		/// returns 0 otherwise, which a caller cannot tell apart from a real 0.
		/// </summary>
		public uint GetTBCPmid()
		{
			m_Diag.ExceptionIf(m_MessageType == TBC_RECORD,
				"ResponseData.GetTBCPmid, wrong message type : "+m_MessageType);
			if (m_MessageType != TBC_RECORD)
			{
				return 0;
			}
			else
			{
				return m_TbcRecord.PmId; //is set ?//uint
			}
		}
		
		public byte GetTBCCarrier()
		{
			m_Diag.ExceptionIf(m_MessageType == TBC_RECORD,
				"ResponseData.GetTBCCarrier, wrong message type : "+m_MessageType);
			if (m_MessageType != TBC_RECORD)
			{
				return 0;
			}
			else
			{
				return m_TbcRecord.Carrier; //is set ?
			}
		}
		
		
		public uint GetTBCAbsTimeOfRelease()
		{
			m_Diag.ExceptionIf(m_MessageType == TBC_RECORD,
				"ResponseData.GetTBCAbsTimeOfRelease, wrong message type : "+m_MessageType);
			if (m_MessageType != TBC_RECORD)
			{
				return 0;
			}
			else
			{
				return m_TbcRecord.AbsTimeOfRelease;//is set ?//uint
			}
		}
		
		
		public byte GetTBCSlotPair()
		{
			m_Diag.ExceptionIf(m_MessageType == TBC_RECORD,
				"ResponseData.GetTBCSlotPair, wrong message type : "+m_MessageType);
			if (m_MessageType != TBC_RECORD)
			{
				return 0;
			}
			else
			{
				return m_TbcRecord.SlotPair; //is set ?
			}

		}
		
		
		public byte GetTBCState()
		{
			m_Diag.ExceptionIf(m_MessageType == TBC_RECORD,
				"ResponseData.GetTBCState, wrong message type : "+m_MessageType);
			if (m_MessageType != TBC_RECORD)
			{
				return 0;
			}
			else
			{
				return m_TbcRecord.State; //is set ?
			}
		}
		
		
		public uint GetTBCTbcDuration()
		{
			m_Diag.ExceptionIf(m_MessageType == TBC_RECORD,
				"ResponseData.GetTBCTbcDuration, wrong message type : "+m_MessageType);
			if (m_MessageType != TBC_RECORD)
			{
				return 0;
			}
			else
			{
				return m_TbcRecord.TbcDuration;//is set ?//uint
			}
		}
		
		
		public byte GetTBCBoardDccAddr()
		{
			m_Diag.ExceptionIf(m_MessageType == TBC_RECORD,
				"ResponseData.GetTBCBoardDccAddr, wrong message type : "+m_MessageType);
			if (m_MessageType != TBC_RECORD)
			{
				return 0;
			}
			else
			{
				return m_TbcRecord.BoardDccAddr;//is set ?
			}
		}
		
		
		public ushort GetTBCLinePartRfpId()
		{
			m_Diag.ExceptionIf(m_MessageType == TBC_RECORD,
				"ResponseData.GetTBCLinePartRfpId, wrong message type : "+m_MessageType);
			if (m_MessageType != TBC_RECORD)
			{
				return 0;
			}
			else
			{
				return m_TbcRecord.LinePartRfpId;//is set ?
			}
		}


		/// <summary>
		/// Returns PmData and Length of the terminal performance record whatever the current
		/// message type is.
		/// </summary>
		public uint []GetTermPerfCounters(out byte length)
		{
			m_Diag.ExceptionIf(m_MessageType == TERM_PERF_RECORD,
				"ResponseData.GetTermPerfCounters, wrong message type : "+m_MessageType);
			length = m_TermPerfRecord.Length;
			return m_TermPerfRecord.PmData; //is set ?
		}


		public uint GetTermPerfPmid()
		{
			m_Diag.ExceptionIf(m_MessageType == TERM_PERF_RECORD,
				"ResponseData.GetTermPerfPmid, wrong message type : "+m_MessageType);
			if (m_MessageType != TERM_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				return m_TermPerfRecord.PmId; //is set ?
			}
		}


		public uint GetTermPerfAbsTime()
		{
			m_Diag.ExceptionIf(m_MessageType == TERM_PERF_RECORD,
				"ResponseData.GetTermPefAbsTime, wrong message type : "+m_MessageType);
			if (m_MessageType != TERM_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				return m_TermPerfRecord.AbsTime; //is set ?
			}
		}


		public string GetTermPerfDnr()
		{
			string TermPerfStr = string.Empty;
			m_Diag.ExceptionIf(m_MessageType == TERM_PERF_RECORD,
				"ResponseData.etTermPerfDnr, wrong message type : "+m_MessageType);
			if (m_MessageType == TERM_PERF_RECORD)
			{
				// Converts only the first DnrLength of the 15 Dnr bytes.
				TermPerfStr = GeneralFunctions.BytesToHexString(m_TermPerfRecord.Dnr, 0, 
					m_TermPerfRecord.DnrLength, false); //is set ?
			}
			return TermPerfStr;
		}


		/// <summary>
		/// Returns PmData and Length of the MBC record whatever the current message type is.
		/// </summary>
		public uint []GetMbcCounters(out byte length)
		{
			m_Diag.ExceptionIf(m_MessageType == MBC_RECORD,
				"ResponseData.GetMbcCounters, wrong message type : "+m_MessageType);
			length = m_MbcRecord.Length;
			return m_MbcRecord.PmData; //is set ?
		}


		public uint GetMbcPmid()
		{
			m_Diag.ExceptionIf(m_MessageType == MBC_RECORD,
				"ResponseData.GetMbcPmid, wrong message type : "+m_MessageType);
			if (m_MessageType != MBC_RECORD)
			{
				return 0;
			}
			else
			{
				return m_MbcRecord.PmId; //is set ?
			}
		}


		public uint GetMbcAbsTime()
		{
			m_Diag.ExceptionIf(m_MessageType == MBC_RECORD,
				"ResponseData.GetTermPefAbsTime, wrong message type : "+m_MessageType);
			if (m_MessageType != MBC_RECORD)
			{
				return 0;
			}
			else
			{
				return m_MbcRecord.AbsTime; //is set ?
			}
		}


		public string GetMbcDnr()
		{
			string MbcStr = string.Empty;
			m_Diag.ExceptionIf(m_MessageType == MBC_RECORD,
				"ResponseData.etMbcDnr, wrong message type : "+m_MessageType);
			if (m_MessageType == MBC_RECORD)
			{
				// Converts only the first DnrLength of the 15 Dnr bytes, as for terminal
				// performance records.
				MbcStr = GeneralFunctions.BytesToHexString(m_MbcRecord.Dnr, 0, 
					m_MbcRecord.DnrLength, false);  //is set ?
			}
			return MbcStr;
		}


		public uint GetMbcCallDuration()
		{
			m_Diag.ExceptionIf(m_MessageType == MBC_RECORD,
				"ResponseData.GetMbcCallDuration, wrong message type : "+m_MessageType);
			if (m_MessageType != MBC_RECORD)
			{
				return 0;
			}
			else
			{
				return m_MbcRecord.CallDuration; //is set ?
			}
		}


		public byte GetGenType()
		{
			m_Diag.ExceptionIf(m_MessageType == GEN_PERF_RECORD,
				"ResponseData.GetGenPerfCounters, wrong message type : "+m_MessageType);
			// No type gate: returns the Type byte of the last generic performance record for any
			// message.
			return m_GenPerfRecord.Type; //is set ?
		}

		/// <summary>
		/// Generic performance counters are bytes, not uints, held in a 180-byte array
		/// (GEN_PM_DATA_MAX), with Length copied from the record.
		/// </summary>
		public byte [] GetGenPerfCounters(out byte length)
		{
			m_Diag.ExceptionIf(m_MessageType == GEN_PERF_RECORD,
				"ResponseData.GetGenPerfCounters, wrong message type : "+m_MessageType);
			length = m_GenPerfRecord.Length;
			return m_GenPerfRecord.PmData; //is set ?
		}


		public uint GetGenPerfAbsTime()
		{
			m_Diag.ExceptionIf(m_MessageType == GEN_PERF_RECORD,
				"ResponseData.GetGenPerfAbsTime, wrong message type : "+m_MessageType);
			if (m_MessageType != GEN_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				return m_GenPerfRecord.AbsTime; //is set ?
			}
		}


		public ushort GetSyncPerfRPN()
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData.GetSyncRPN, wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				// The sync performance getters read the nested msg record; for a non-matching type
				// they return before touching it.
				return m_SyncPerfRecord.msg.src_rpn; //is set ?
			}
		}

		public uint GetSyncPerfAbsTime()
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData.GetSyncPerfAbsTime, wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				return m_SyncPerfRecord.AbsTime;//is set ?
			}
		}


		public byte GetSyncPerfNrVisibleRadios()
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData., wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return 0; //is set ?
			}
			else
			{
				// len counts the entries of visib_info; the index getters below read its 30-entry
				// arrays with the same index i.
				return m_SyncPerfRecord.msg.visib_info.len;
			}
		}


		public ushort GetSyncPerfLockRPN()
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData.GetSyncPerfLockRPN, wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				return m_SyncPerfRecord.msg.lock_rpn; //is set ?
			}
		}


		public ushort GetSyncPerfRootRPN()
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData.GetSyncPerfRootRPN, wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				return m_SyncPerfRecord.msg.root_rpn; //is set ?
			}
		}


		public byte GetSyncPerfHopCount()
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData., wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				return m_SyncPerfRecord.msg.hop; //is set ?
			}
		}


		//Sync_Perf
		public string GetSyncPerfStartState()
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData.GetSyncPerfStartState, wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return "?";
			}
			else
			{
				// Returns the byte as decimal text, so a start state of 2 gives "2"; for another
				// message type the result is "?".
				return m_SyncPerfRecord.msg.start_st.ToString();
			}
		}


		public string GetSyncPerfSyncState()
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData.GetSyncPerfSyncState, wrong message type : "+m_MessageType);
			// No type gate: returns the decimal text of sync_st from the last sync record.
			return m_SyncPerfRecord.msg.sync_st.ToString(); //is set ?
		}


		public uint GetSyncPerfMultiframeCounter()
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData.GetSyncPerfMultiframeCounter, wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				return m_SyncPerfRecord.msg.mfr_counter; //is set ?
			}
		}

		public string GetSyncPerfReason()
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData.GetSyncPerfReason, wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return "?";
			}
			else
			{
				// Same pattern as the start state: decimal text of the byte, or "?" when the type
				// differs.
				return m_SyncPerfRecord.msg.reason.ToString();
			}
		}



		public ushort GetSyncPerfRPNi(int i)
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData.GetSyncPerfRPNi, wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				// i indexes the 30-entry array directly, so values outside 0 to 29 throw
				// IndexOutOfRangeException.
				return m_SyncPerfRecord.msg.visib_info.rpn[i]; //is set ?
			}
		}


		public byte GetSyncPerfRSSIi(int i)
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData.GetSyncPerfRSSIi, wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				// Same index rule as GetSyncPerfRPNi, and it reads the same position i in the
				// parallel sig_strength array.
				return m_SyncPerfRecord.msg.visib_info.sig_strength[i]; //is set ?
			}
		}


		public uint GetSyncPerfPhasei(int i)
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData.GetSyncPerfPhasei, wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				// Same index rule, reading position i of the parallel phase_dif array.
				return m_SyncPerfRecord.msg.visib_info.phase_dif[i];
			}
		}


		public byte GetSyncPerfD0Slot()
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData.GetSyncPerfD0Slot, wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				return m_SyncPerfRecord.msg.D0slot; //is set ?
			}
		}


		public byte GetSyncPerfD0Carrier()
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData.GetSyncPerfD0Carrier, wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				return m_SyncPerfRecord.msg.D0carrier; //is set?
			}
		}


		public ushort GetSyncPerfSecondlock()
		{
			m_Diag.ExceptionIf(m_MessageType == SYNC_PERF_RECORD,
				"ResponseData.GetSyncPerfSecondlock, wrong message type : "+m_MessageType);
			if (m_MessageType != SYNC_PERF_RECORD)
			{
				return 0;
			}
			else
			{
				return m_SyncPerfRecord.msg.secondlock; //is set ?
			}
		}

		//---------------------------------------------------------------------------------
		//---------------------------Structures for C# dll-----------------------------
		//---------------------------------------------------------------------------------
		//NB: When MarshalAs(UnmanagedType.ByValArray, SizeConst=xxx) is used, all arrays within are still (apparently)
		//passing xxx bytes.  By defining the correct XXX_MAX_STRING_LENGTH, we ensure that the dll pointer,
		//which is copying yyy->128 bytes for example when xxx = 128, does not CONTINUE PAST the end of the C# byte
		//array which is passed!!!  This is now done, so string lengths in the dll are unchanged.


		//BoardType start
		[StructLayout(LayoutKind.Sequential)]
			public class BoardType
		{
			/// <summary>
			/// Field order and sizes must match the native board record because the marshaller
			/// copies it by position. The two RPNBITMAP (128) byte arrays are what
			/// GetRequiredStatusMap and GetActualStatusMap turn into 1024-bit BitArrays.
			/// </summary>
			public const int RPNBITMAP = 128;
			public int Ari;
			public int Sari;
			public byte SystemType;
			public byte OpState;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=RPNBITMAP)]
			public byte [] ReqRadios;		//Byte Array
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=RPNBITMAP)]
			public byte [] ActRadios;		//Byte Array
		}
		//BoardType end


		//SubscriptionRecordType start
		[StructLayout(LayoutKind.Sequential)]
			public class IpuiType
		{
			/// <summary>
			/// Li precedes the 10-byte ipui array; GetSubscriptionIpui prints Li and then reads
			/// Li/8 of these bytes, rounded up.
			/// </summary>
			public byte Li;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=10)]
			public byte [] ipui;
		}


		[StructLayout(LayoutKind.Sequential)]
			public class SubscriptionRecordType
		{
			/// <summary>
			/// The layout must follow the native subscription record field by field, with Ipui
			/// between DnrLength and Tpui. Dnr and PpName have their own length bytes, while Uak,
			/// Dck and Park are read whole by the getters.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
			public byte [] Ac;				//Byte Array
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=15)]
			public byte [] Dnr;				//Byte Array    
			public byte DnrLength;
			public IpuiType Ipui;
			public uint Tpui;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
			public byte [] Uak;				//Byte Array
			public byte UakNr;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
			public byte [] Dck;				//Byte Array
			public byte DckNr;
			public byte DckStatus;
			public byte SubscrStatus;
			public byte PpType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=22)]
			public byte [] PpName;			//Byte Array
			public byte PpNameLength;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
			public byte [] Park;			//Byte Array
		}
		//SubscriptionRecordType end


		//RfpRecordType start		
		[StructLayout(LayoutKind.Sequential)]
			public class RfpRecordType
		{
			/// <summary>
			/// RfpId is what GetRPN returns; MacAddr (6 bytes), IpAddr (4) and PackId (8) are each
			/// passed whole to their formatters.
			/// </summary>
			public ushort RfpId;
			public byte OpState;
			public byte AdmState;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=6)]
			public byte [] MacAddr;			//Byte Array
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=4)]
			public byte [] IpAddr;			//Byte Array
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)]
			public byte [] PackId;			//Byte Array
			public byte LinepartChannels;
			public byte NrRegs;
		}
		//RfpRecordType end		


		//EventRecordType start
		[StructLayout(LayoutKind.Sequential)]
			public class EventRecordType
		{
			/// <summary>
			/// With sequential layout and default packing, the single EventType byte is followed by
			/// three pad bytes, so Par1 starts at offset 4.
			/// </summary>
			public byte EventType;
			public int Par1;
			public int Par2;
		}
		//EventRecordType end


		//AlarmRecordType start
		[StructLayout(LayoutKind.Sequential)]
			public class AlarmRecordType
		{
			public const int DNRMAXLENGTH=15;
			public uint AbsTime;
			public byte AlarmQualifier;
			public byte AlarmStatus;
			public byte Length;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=10)]
			public byte [] ExtraInfo;		//Byte Array
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
			public byte [] ObjectID;		//Byte Array
		}
		//AlarmRecordType end


		//TbcRecordType start
		[StructLayout(LayoutKind.Sequential)]
			public class TbcRecordType
		{
			/// <summary>
			/// With default packing, PmId starts at offset 4 after the one-byte State, and
			/// TbcDuration at 12, after SlotPair (8), Carrier (9) and two pad bytes; the native
			/// struct must lay out the same way. TBC_PM_DATA_MAX equals the SizeConst of PmData.
			/// </summary>
			public const int TBC_PM_DATA_MAX = 30;
			public byte State;
			public uint PmId;
			public byte SlotPair;
			public byte Carrier;
			public uint TbcDuration;
			public byte Length;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=30)]
			public uint [] PmData;		//UInt Array
			public uint AbsTimeOfRelease;
			public byte BoardDccAddr;
			public ushort LinePartRfpId;
		}
		//TbcRecordType end


		//RfpBearerOccType start
		[StructLayout(LayoutKind.Sequential)]
			public class RfpBearerOccType
		{
			/// <summary>
			/// v1 and v2 each hold MG_BEARER_NB (13) uints, separated by AbsTime; their getters
			/// report 13 as the length of both.
			/// </summary>
			public const int MG_BEARER_NB = 13;

			public ushort RfpId;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=13)]
			public uint [] v1;		//UInt Array
			public uint AbsTime;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=13)]
			public uint [] v2;
		}
		//RfpBearerOccType end

		
		//G729ChanOccType start
		[StructLayout(LayoutKind.Sequential)]
			public class G729ChanOccType
		{
			/// <summary>
			/// MG_G729_CHANNEL_NB equals the SizeConst of v and is the length
			/// GetG729ChannelOccupationCounters reports.
			/// </summary>
			public const int MG_G729_CHANNEL_NB = 10;
			public uint AbsTime;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst=10)]
			public uint [] v;   //UInt Array
		}
		//G729ChanOccType end


		//MbcRecordType start
		[StructLayout(LayoutKind.Sequential)]
			public class MbcRecordType
		{
			/// <summary>
			/// Dnr has its own DnrLength byte, placed just before it, and GetMbcDnr uses that byte
			/// to limit the conversion.
			/// </summary>
			public const int MBC_PM_DATA_MAX = 30;
			public uint PmId;
			public uint CallDuration;
			public byte Length;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=30)]
			public uint [] PmData;		//UInt Array
			public uint AbsTime;
			public byte DnrLength;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=15)]
			public byte [] Dnr;
		}
		//MbcRecordType end


		//TermPerfRecordType start
		[StructLayout(LayoutKind.Sequential)]
			public class TermPerfRecordType
		{
			public const int TERM_PM_DATA_MAX = 30;
			public uint PmId;
			public byte Length;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=30)]
			public uint [] PmData;		//UInt Array
			public uint AbsTime;
			public byte DnrLength;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=15)]
			public byte [] Dnr;	//Byte Array
		}
		//TermPerfRecordType end


		//GenPerfRecordType start
		[StructLayout(LayoutKind.Sequential)]
			public class GenPerfRecordType
		{
			/// <summary>
			/// GEN_PM_DATA_MAX is also the SizeConst below, so changing it resizes the marshalled
			/// array together with the constant.
			/// </summary>
			public const int GEN_PM_DATA_MAX = 180;
			public byte Type;
			public byte DccAddress;
			public byte Length;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=GEN_PM_DATA_MAX)]
			public byte [] PmData;
			public uint AbsTime;
		}
		//GenPerfRecordType end

		
		//Stats type start
		[StructLayout(LayoutKind.Sequential)]
			public class StatsType
		{
			/// <summary>
			/// Three single bytes embedded as the value part of IeStatsType.
			/// </summary>
			public byte relays;
			public byte g729s;
			public byte subs;
		}
		//Stats type end


		//1
		[StructLayout(LayoutKind.Sequential)]
			public class IePariType
		{
			/// <summary>
			/// The four Ie types share the ie_id, ie_li, value pattern and differ only in the
			/// value: a uint for pari and time, a StatsType for stats, and 255 bytes for unknown.
			/// </summary>
			public byte ie_id;
			public byte ie_li;
			public uint ie_value;
		}


		//2
		[StructLayout(LayoutKind.Sequential)]
			public class IeStatsType
		{
			public byte ie_id;
			public byte ie_li;
			[MarshalAs(UnmanagedType.Struct)]
			public StatsType ie_value;
		}
            	

		//3
		[StructLayout(LayoutKind.Sequential)]
			public class IeTimeType
		{
			public byte ie_id;
			public byte ie_li;
			public uint ie_value;
		}


		//4
		[StructLayout(LayoutKind.Sequential)]
			public class IeUnknownType
		{
			public byte ie_id;
			public byte ie_li;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=255)]
			public byte [] ie_value;
		}


		[StructLayout(LayoutKind.Sequential)]
			public class DapInfoType
		{
			/// <summary>
			/// logtag, then the four Ie records in this fixed order; this record sits at the end of
			/// IrfpStatus, after visib_info.
			/// </summary>
			public uint logtag;
			[MarshalAs(UnmanagedType.Struct)]
			public IePariType pari;
			[MarshalAs(UnmanagedType.Struct)]
			public IeStatsType stats;
			[MarshalAs(UnmanagedType.Struct)]
			public IeTimeType time;
			[MarshalAs(UnmanagedType.Struct)]
			public IeUnknownType unknown;
		}


		[StructLayout(LayoutKind.Sequential)]
			public class IrfpStatus //i msg
		{
			/// <summary>
			/// Read through m_SyncPerfRecord.msg; each scalar field here is returned by one
			/// GetSyncPerf getter, such as src_rpn by GetSyncPerfRPN and hop by
			/// GetSyncPerfHopCount.
			/// </summary>
			public ushort src_rpn;
			public ushort root_rpn;
			public byte hop; //nH
			public uint mfr_counter;
			public byte reason;
			public byte start_st;
			public byte sync_st;//common with irfp
			public ushort lock_rpn;
			public byte D0slot;
			public byte D0carrier;
			public ushort secondlock;
			/// <summary>
			/// VisibInfoType is a struct, so it is embedded by value; its three 30-entry arrays
			/// back GetSyncPerfRPNi, GetSyncPerfRSSIi and GetSyncPerfPhasei.
			/// </summary>
			[MarshalAs(UnmanagedType.Struct)]
			public VisibInfoType visib_info;
			[MarshalAs(UnmanagedType.Struct)]
			public DapInfoType dap_info;
		}


		//SyncPerfRecordType start
		[StructLayout(LayoutKind.Sequential)]
			public class SyncPerfRecordType
		{
			/// <summary>
			/// The status message comes first and AbsTime after it, which GetSyncPerfAbsTime
			/// returns.
			/// </summary>
			[MarshalAs(UnmanagedType.Struct)]
			public IrfpStatus msg;
			public uint AbsTime;
		}
		//SyncPerfRecordType end

		
		//DccPmDataType start
		[StructLayout(LayoutKind.Sequential)]
			public class DccPmDataType
		{
			/// <summary>
			/// DCC_PM_DATA_MAX is also the SizeConst of PmData; Length is what
			/// GetBoardStatisticsCounters reports.
			/// </summary>
			public const int DCC_PM_DATA_MAX = 30;
			public byte Length;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=DCC_PM_DATA_MAX)]
			public uint [] PmData;      //UInt Array
			public uint AbsTime;
		}
		//DccPmDataType

			
		//RfpPmDataType start
		[StructLayout(LayoutKind.Sequential)]
			public class RfpPmDataType
		{
			/// <summary>
			/// RfpId comes before Length and is what GetRadioStatisticsRfpId returns.
			/// </summary>
			public const int RFP_PM_DATA_MAX = 30;
			public ushort RfpId;
			public byte Length;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=30)]
			public uint [] PmData;  //UInt Array
			public uint AbsTime;
		}
		//RfpPmDataType

		//TermStatType
		[StructLayout(LayoutKind.Sequential)]
			public class TermStatType
		{
			/// <summary>
			/// ObjectId is the last field; Analyze compares it with FIRST_OBJECT_ENTRY to choose
			/// between OK and OUT_OF_RANGE.
			/// </summary>
			public const int PP_PM_DATA_MAX = 30;
			public byte Length;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=30)]
			public uint [] PmData;      //UInt Array
			public uint AbsTime;
			public ushort ObjectId;
		}
		//TermStatType

		//PdReplyValueType
		[StructLayout(LayoutKind.Sequential)]
		public class PdReplyValueType
		{
			/// <summary>
			/// The ten reserved bytes keep data_li and the 184-byte data block at the offsets the
			/// native record uses; PD_REPLY_DATA_MAX equals that SizeConst.
			/// </summary>
			public const int PD_REPLY_DATA_MAX = 184;
			public uint source;
			public byte status;
			public byte command;
			public byte reserved0;
			public byte reserved1;
			public byte reserved2;
			public byte reserved3;
			public byte reserved4;
			public byte reserved5;
			public byte reserved6;
			public byte reserved7; 
			public byte reserved8;
			public byte reserved9;
			public byte data_li;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=184)]
			public byte [] data;
		}
		//PdReplyValueType

		//ViblRecType
		public struct VisibRecType
		{
			/// <summary>
			/// A C# struct, which is sequential by default; it carries the same three fields as one
			/// position in the parallel arrays of VisibInfoType.
			/// </summary>
			public ushort rpn;//unsigned16 rpn;
			public byte sig_strength;//unsigned8 sig_strength;
			public uint phase_dif;//unsigned32 phase_dif;
		}
		//ViblRecType

		//RssiRecord NOTE: m_ does 10 x 24 bytes, and the rest 12 x 1 bytes
		[StructLayout(LayoutKind.Sequential)]
			public class  RssiRecordType
		{//    unsigned8 RSSIValue[MG_NCARRIERS][MG_NSLOTS];
			/// <summary>
			/// Carrier c and slot s are read as field RSSIValue&lt;c&gt; at index s (0 to 23). A
			/// carrier chosen at run time therefore needs a switch over the ten fields. State and
			/// Carrier have MG_NSLOTPAIRS (12) entries each.
			/// </summary>
			public const int MG_NCARRIERS = 10; //0... 9  This class is split into 2 equi.. arrays, not a 2d array
			public const int MG_NSLOTS = 24;	//0... 23
			public const int MG_NSLOTPAIRS = 12;//0... 11
			[MarshalAs(UnmanagedType.ByValArray, SizeConst= MG_NSLOTS)]
			public byte [] RSSIValue0;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst= MG_NSLOTS)]
			public byte [] RSSIValue1;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst= MG_NSLOTS)]
			public byte [] RSSIValue2;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst= MG_NSLOTS)]
			public byte [] RSSIValue3;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst= MG_NSLOTS)]
			public byte [] RSSIValue4;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst= MG_NSLOTS)]
			public byte [] RSSIValue5;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst= MG_NSLOTS)]
			public byte [] RSSIValue6;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst= MG_NSLOTS)]
			public byte [] RSSIValue7;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst= MG_NSLOTS)]
			public byte [] RSSIValue8;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst= MG_NSLOTS)]
			public byte [] RSSIValue9;
			public uint AbsTime; //unsigned32 abs_time;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst= MG_NSLOTPAIRS)]
			public byte [] State;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst= MG_NSLOTPAIRS)]
			public byte [] Carrier;
		}
		//RssiRecord

		//TermStState
		[StructLayout(LayoutKind.Sequential)]
			public class TermStateType
		{
			/// <summary>
			/// Same shape as TermStatType without the trailing ObjectId; m_TermStatRecord uses
			/// TermStatType, not this class.
			/// </summary>
			public const int RFP_PM_DATA_MAX = 30; //TERM_DATA_MAX
			public byte Length;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=30)]
			public uint [] PmData;		//unsigned32 pm_data[TERM_DATA_MAX];
			public uint AbsTime;
		}
		//TermStState

		[StructLayout(LayoutKind.Sequential)]
			public class G729InfoType
		{
			/// <summary>
			/// A single 16-bit field.
			/// </summary>
			public short no_channels;
		}

		
			//Param Dev List start
		[StructLayout(LayoutKind.Sequential)]
			public class ParamDevList
		{
	
			/// <summary>
			/// index and val are parallel: val[i] is the value for the parameter numbered index[i].
			/// The lookup getters scan all PARAM_NB (57) slots. The length byte comes before the
			/// arrays, and pari and sari follow them.
			/// </summary>
			public const int PARAM_NB = 57;
			public byte length;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=PARAM_NB)]
			public byte [] index;	// Byte Array
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=PARAM_NB)]
			public byte [] val;		//Byte Array
			public uint pari;
			public uint sari;
		}

		[StructLayout(LayoutKind.Sequential)]
			public class BOInfoType
		{
			public byte nbr_bo_daps;
		}


		//Visib info type start
		public struct VisibInfoType
		{
			/// <summary>
			/// Parallel arrays of DICF_MAX_NBR_OF_IRFP_VISIB (30) entries; len comes first and is
			/// what GetSyncPerfNrVisibleRadios returns.
			/// </summary>
			public const int DICF_MAX_NBR_OF_IRFP_VISIB = 30;
			public byte len;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=DICF_MAX_NBR_OF_IRFP_VISIB)]
			public ushort [] rpn;//unsigned16 visib_rpn[DICF_MAX_NBR_OF_IRFP_VISIB];
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=DICF_MAX_NBR_OF_IRFP_VISIB)]
			public byte [] sig_strength;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=DICF_MAX_NBR_OF_IRFP_VISIB)]
			public uint [] phase_dif;
		}	
		//Visib info type end

		//---------------------------------------------------------------------------------
		//-----------------Structures for C# dll ends ---------
		//---------------------------------------------------------------------------------

	}

	/// <summary>
	/// Message types of the replies to the debug trace (logging) requests.
	/// </summary>
	public static class MessageType
	{
		/// <summary>
		/// Each alias holds the same byte as its ResponseData code, so it can be compared directly
		/// with GetMessageType() after Analyze.
		/// </summary>
		public const byte START_LOGGING_RSP = ResponseData.SET_RESULT;
		public const byte TBC_LOG_IND = ResponseData.TBC_RECORD;
		public const byte MBC_LOG_IND = ResponseData.MBC_RECORD;
		public const byte TERM_LOG_IND = ResponseData.TERM_PERF_RECORD;
		public const byte SYNC_LOG_IND = ResponseData.SYNC_PERF_RECORD;
	}
}
