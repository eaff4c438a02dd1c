/*
 * Wraps one row of the Subscription table of a DECT dataset and keeps that row in step with the
 * DECT system that owns the handset subscription. The constructor and SetAfterSynchronize fill
 * empty columns with defaults. The getters and static text mappers then read the row for display.
 * Request methods such as Allocate, Enable, Disable, Remove, Clear, ChangePIN and ChangeSubsRPN
 * first record the wanted state in the row (RequiredStatus, NewPIN, NewRPN). Each then sends a
 * ProtocolMessage whose callback chain ends in one of the On* handlers here. A successful result
 * triggers Refresh, whose OnRefresh copies the reported status and handset fields into the row,
 * persists through Data.Instance().Save(), and may chain a performance-data refresh.
 */
namespace FENVAVEL
{
	using System;
	using System.IO;
	using System.Security.Cryptography;
	using System.Xml.Schema;
	using System.Xml.Serialization;

	/// <summary>
	/// In this class, Status is written only by OnRefresh from what the DECT system reports.
	/// RequiredStatus is set by the request methods and realigned by SetAfterSynchronize, OnResult
	/// on ERROR, OnAllocate and selected OnRefresh cases.
	/// </summary>
	public class Subscription
	{
		/// <summary>
		/// The only handset state the object carries; every getter reads it and every handler
		/// writes it, and nothing reaches storage until some path calls Data.Instance().Save().
		/// </summary>
		private DectDataSet.SubscriptionRow m_SubscriptionRow;
		private Diag m_Diag;

		/// <summary>
		/// Create a subscription from a row in the Subscription table
		/// </summary>
		public Subscription(DectDataSet.SubscriptionRow subscriptionRow)
		{
			// Setup subscription from row in Subscription table
			m_SubscriptionRow = subscriptionRow;

			// Every column checked below that is still null gets a default, so later reads such as
			// the APStatus comparison in OnRefreshPerfData do not meet a null value.
			// SetAfterSynchronize writes the same defaults again.
			if (m_SubscriptionRow.IsRPNNull())
			{
				//new subscription
				m_SubscriptionRow.RPN = String.Empty;
			}
			// NewRPN starts as a copy of RPN, so IsChangingSubsRPN reports false until
			// ChangeSubsRPN stores a different pending value.
			if (m_SubscriptionRow.IsNewRPNNull())
			{
				//set new RPN
				if (m_SubscriptionRow.IsRPNNull())
				{
					m_SubscriptionRow.NewRPN = String.Empty;
				}
				else
				{
					m_SubscriptionRow.NewRPN = m_SubscriptionRow.RPN;
				}
			}
			// PIN itself is not defaulted here, so NewPIN becomes empty when PIN is null and a
			// copy of PIN otherwise; IsChangingPIN compares the two.
			if (m_SubscriptionRow.IsNewPINNull())
			{
				//set new PIN
				if (m_SubscriptionRow.IsPINNull())
				{
					m_SubscriptionRow.NewPIN = String.Empty;
				}
				else
				{
					m_SubscriptionRow.NewPIN = m_SubscriptionRow.PIN;
				}
			}
			
			// performance data
			if (m_SubscriptionRow.IsAPStatusNull())
			{
				m_SubscriptionRow.APStatus = 0;
			}
			if (m_SubscriptionRow.IsREGStatusNull())
			{
				// 255 is REGStatus.ABSENT, which GetREGStatusText shows as "Absent".
				m_SubscriptionRow.REGStatus = 255;
			}
			if (m_SubscriptionRow.IsPPModelIDNull())
			{
				m_SubscriptionRow.PPModelID = 0;
			}
			if (m_SubscriptionRow.IsPPSWVersionNull())
			{
				m_SubscriptionRow.PPSWVersion = 0;
			}

			// FWU data
			if (m_SubscriptionRow.IsFWULastCommunicationTimeNull())
			{
				m_SubscriptionRow.FWULastCommunicationTime = DateTime.MinValue;
			}
			if (m_SubscriptionRow.IsFWULastRetryTimeNull())
			{
				m_SubscriptionRow.FWULastRetryTime = DateTime.MinValue;
			}
			if (m_SubscriptionRow.IsFWUPresentNull())
			{
				m_SubscriptionRow.FWUPresent = false;
			}
			if (m_SubscriptionRow.IsFWUProgressNull())
			{
				// -1 is also the value the FWUProgress getter falls back to.
				m_SubscriptionRow.FWUProgress = -1;
			}
			if (m_SubscriptionRow.IsFWURetryAttemptsNull())
			{
				m_SubscriptionRow.FWURetryAttempts = 0;
			}
			if (m_SubscriptionRow.IsFWUStateNull())
			{
				// FWU state is kept as the integer value of HandsetState and turned back into the
				// enum by the FWUState property.
				m_SubscriptionRow.FWUState = Convert.ToInt32(CALTETIX.FWU.Common.HandsetState.IDLE);
			}
			m_Diag = Global.GetDiag();
		}

		public bool Delete()
		{
			// Only marks the row; no Save is made here and the result is true unconditionally.
			m_SubscriptionRow.Delete();
			
			return true;
		}

		/// <summary>
		/// A stored integer outside the enum still casts without error; GetStatusText then returns
		/// its fallback text for it.
		/// </summary>
		public Subscription.Status GetStatus()
		{
			return (Subscription.Status) m_SubscriptionRow.Status;
		}

		public Subscription.APStatus GetAPStatus()
		{
			return (Subscription.APStatus) m_SubscriptionRow.APStatus;
		}

		public int GetREGStatus()
		{
			return m_SubscriptionRow.REGStatus;
		}

		public string GetPpName()
		{
			return m_SubscriptionRow.Comment;
		}

		public string GetPpModelID()
		{
			// Model and software version come out as decimal text, "0" when the handset never
			// reported them.
			return m_SubscriptionRow.PPModelID.ToString();
		}

		public string GetPpSwVersion()
		{
			return m_SubscriptionRow.PPSWVersion.ToString();
		}

		public Subscription.Status GetRequiredStatus()
		{
			return (Subscription.Status) m_SubscriptionRow.RequiredStatus;
		}
		
		public string GetNumberToDisplay()
		{
			// A non-empty PrepNumber wins: PrepNumber "2345" with Number "100" displays "2345",
			// while an empty PrepNumber displays "100".
			if (m_SubscriptionRow.PrepNumber.Length != 0)
				return m_SubscriptionRow.PrepNumber;
			else
				return m_SubscriptionRow.Number;
		}

		public string GetPrepNumber()
		{
			return m_SubscriptionRow.PrepNumber;
		}

		public string GetNumber()
		{
			return m_SubscriptionRow.Number;
		}

		public DectSystem GetDectSystem()
		{
			// Looked up through the collection singleton on each call; every request method below
			// uses it for the target IP end point and the PARI or SARI.
			return DectSystemCollection.Instance().GetDectSystem(m_SubscriptionRow.DectSystemID);
		}

		public string GetUak()
		{
			return m_SubscriptionRow.UAK;
		}

		public string GetIpui()
		{
			// Returns empty text for a null column so callers such as AllocateImportedSubscription
			// can branch on Length alone.
			if (m_SubscriptionRow.IsIPUINull())
				return string.Empty;

			return m_SubscriptionRow.IPUI;
		}

		public string GetPark()
		{
			if (m_SubscriptionRow.IsParkNull())
				return string.Empty;

			return m_SubscriptionRow.Park;
		}

		public string FWUState
		{
			get
			{
				string result = string.Empty;
				if(!m_SubscriptionRow.IsFWUStateNull())
				{
					// The stored integer is converted to HandsetState through Enum.ToObject;
					// integers with no matching case fall to "Unknown" in GetFWUStatusText.
					result = GetFWUStatusText((CALTETIX.FWU.Common.HandsetState)Enum.ToObject(typeof(CALTETIX.FWU.Common.HandsetState), m_SubscriptionRow.FWUState));
				}
				return result;
			}
		}

		/// <summary>
		/// This and the FWU getters that follow fall back to the same defaults the constructor
		/// writes (0 retries, DateTime.MinValue times, -1 progress, false present) when the column
		/// is null.
		/// </summary>
		public int FWUNumberOfRetries
		{
			get
			{
				int retries = 0;
				if(!m_SubscriptionRow.IsFWURetryAttemptsNull())
				{
					retries = m_SubscriptionRow.FWURetryAttempts;
				}
				return retries;
			}
		}

		public DateTime FWULastRetryTime
		{
			get
			{
				DateTime dateTime = DateTime.MinValue;
				if(!m_SubscriptionRow.IsFWULastRetryTimeNull())
				{
					dateTime = m_SubscriptionRow.FWULastRetryTime;
				}
				return dateTime;
			}
		}

		public DateTime FWULastCommunicationTime
		{
			get
			{
				DateTime dateTime = DateTime.MinValue;
				if(!m_SubscriptionRow.IsFWULastCommunicationTimeNull())
				{
					dateTime = m_SubscriptionRow.FWULastCommunicationTime;
				}
				return dateTime;
			}
		}

		public int FWUProgress
		{
			get
			{
				int progress = -1;
				if(!m_SubscriptionRow.IsFWUProgressNull())
				{
					progress = m_SubscriptionRow.FWUProgress;
				}
				return progress;
			}
		}

		public bool FWUPresent
		{
			get
			{
				bool present = false;
				if(!m_SubscriptionRow.IsFWUPresentNull())
				{
					present = m_SubscriptionRow.FWUPresent;
				}
				return present;
			}
		}

		public bool IsUnknown()
		{
			return m_SubscriptionRow.Status == (int)Subscription.Status.UNKNOWN;
		}

		public bool IsFree()
		{
			return m_SubscriptionRow.Status == (int)Subscription.Status.FREE;
		}

		public bool IsAllocated()
		{
			return m_SubscriptionRow.Status == (int) Subscription.Status.ALLOCATED;
		}

		public bool IsEnabled()
		{
			return m_SubscriptionRow.Status == (int) Subscription.Status.ENABLED;
		}

		public bool IsSubscribed()
		{
			return m_SubscriptionRow.Status == (int) Subscription.Status.SUBSCRIBED;
		}

		public bool IsPresentInFWU()
		{
			// Unlike the FWUPresent property, this reads the column directly with no null check.
			return m_SubscriptionRow.FWUPresent;
		}

		/// <summary>
		/// SUBSCRIBED_BY_IMPORT is shown as "Subscribed" like a normal subscription; a value
		/// matching no case drops out of the switch to the final return.
		/// </summary>
		public static string GetStatusText(Subscription.Status status)
		{
			switch (status)
			{
				case Subscription.Status.UNKNOWN:
					return "Unknown";
                case Subscription.Status.FREE:
					return "Free";
                case Subscription.Status.ALLOCATED:
					return "Allocated";
                case Subscription.Status.ENABLED:
					return "Enabled";
                case Subscription.Status.SUBSCRIBED:
					return "Subscribed";
                case Subscription.Status.SUSPENDED:
					return "Suspended";
                case Subscription.Status.BLACK_LISTED:
					return "Black Listed";
                case Subscription.Status.SUBSCRIBED_BY_IMPORT:
					return "Subscribed";
				case Subscription.Status.CLEARED:
					return "Cleared";
			}
			return "GetStatusText is incomplete !";
		}

		/// <summary>
		/// Any HandsetState without its own case, including undefined integers cast in by FWUState,
		/// yields "Unknown".
		/// </summary>
		public static string GetFWUStatusText(CALTETIX.FWU.Common.HandsetState status)
		{
			switch (status)
			{
				case CALTETIX.FWU.Common.HandsetState.ABORTED:
					return "Aborted";
				case CALTETIX.FWU.Common.HandsetState.BUSY:
					return "Busy";
				case CALTETIX.FWU.Common.HandsetState.FAILED:
					return "Failed";
				case CALTETIX.FWU.Common.HandsetState.IDLE:
					return "Idle";
				case CALTETIX.FWU.Common.HandsetState.MOVED:
					return "Moved";
				case CALTETIX.FWU.Common.HandsetState.READY:
					return "Ready";
				case CALTETIX.FWU.Common.HandsetState.SCHEDULED:
					return "Scheduled";
				case CALTETIX.FWU.Common.HandsetState.WAITING_FOR_RESTART:
					return "Waiting For Restart";
				default:
					return "Unknown";
			}
		}

		/// <summary>
		/// UNKNOWN and any undefined value both give "Unknown", so 0 and 7 read alike.
		/// </summary>
		public static string GetAPStatusText(Subscription.APStatus apStatus)
		{
			switch (apStatus)
			{
				case Subscription.APStatus.PRESENT:
					return "Present";
				case Subscription.APStatus.ABSENT:
					return "Absent";
				case Subscription.APStatus.UNKNOWN:
					return "Unknown";
			}
			return "Unknown";
		}

		/// <summary>
		/// Integer overload: 0 gives "Registered", 255 gives "Absent", and any other code is shown
		/// raw, e.g. 1 gives "E: 1".
		/// </summary>
		public static string GetREGStatusText(int regStatus)
		{
			switch (regStatus)
			{
				case (int)Subscription.REGStatus.REGISTERED:
					return "Registered";
				case (int)Subscription.REGStatus.ABSENT:
					return "Absent";
				default:
					return "E: " + regStatus;
			}
		}

		/// <summary>
		/// Enum overload: concatenation uses the enum's name, so ERROR gives "E: ERROR", while an
		/// undefined value such as 7 gives "E: 7".
		/// </summary>
		public static string GetREGStatusText(Subscription.REGStatus regStatus)
		{
			switch (regStatus)
			{
				case Subscription.REGStatus.REGISTERED:
					return "Registered";
				case Subscription.REGStatus.ABSENT:
					return "Absent";
				default:
					return "E: " + regStatus;
			}
		}

		public bool Update(string newNumber, string newComment)
		{
			// Two-argument form always persists immediately.
			return Update(newNumber, newComment, true);
		}

		public bool Update(string newNumber, string newComment, bool save)
		{
			// Don't allow changing Number in case of non-FREE subscription
			if (m_SubscriptionRow.Number != newNumber && !IsFree())
				return false;

			// Reached when the number is unchanged or the row is FREE. For an ALLOCATED row with
			// Number "100", passing "100" updates only the comment, while passing "101" returns
			// false and writes nothing.
			m_SubscriptionRow.Number = newNumber;
			m_SubscriptionRow.Comment = newComment;
			
			// With save false the row is changed in memory only, and a later Save persists it.
			if (save)
				Data.Instance().Save();

			return true;
		}

		public bool UpdatePrepNumber(string newPrepNumber, string newComment)
		{
			// Don't allow changing PRependNumber in case of non-FREE subscription
			if (m_SubscriptionRow.PrepNumber != newPrepNumber && !IsFree())
				return false;

			// Same rule as Update but keyed on PrepNumber, and the change is always saved.
			m_SubscriptionRow.PrepNumber = newPrepNumber;
			m_SubscriptionRow.Comment = newComment;
			
			Data.Instance().Save();

			return true;
		}


		public void Set(string uak, string ipei, string ipui, string park, int pPType, Subscription.Status requiredStatus, string comment)
		{
			// Writes the identity fields and the wanted status without saving and without touching
			// Status, PIN or RPN.
			m_SubscriptionRow.UAK = uak;
			m_SubscriptionRow.IPEI = ipei;
			m_SubscriptionRow.IPUI = ipui;
			m_SubscriptionRow.Park = park;
			m_SubscriptionRow.PPType = pPType;
			m_SubscriptionRow.RequiredStatus = (int) requiredStatus;
			m_SubscriptionRow.Comment = comment;
		}

		public bool SetAfterSynchronize()
		{
			// ALLOCATED and ENABLED rows keep a non-empty PIN and receive a new unique one when it
			// is missing; every other status loses its PIN.
			if (IsAllocated() || IsEnabled())
			{
				if (m_SubscriptionRow.IsPINNull() || m_SubscriptionRow.PIN.Length == 0)
				{
					// Generate new pincode after synchronize
					m_SubscriptionRow.PIN = GeneratePinCode();
				}
			}
			else
			{
				// Clear pincode for all other subscriptions
				m_SubscriptionRow.PIN = String.Empty;
			}
		
			if (m_SubscriptionRow.IsCommentNull())
			{
				// Clear comment field
				m_SubscriptionRow.Comment = String.Empty;
			}

			// Aligning RequiredStatus with the reported status leaves no pending request visible
			// after synchronisation.
			m_SubscriptionRow.RequiredStatus = (int) GetStatus();

			if (m_SubscriptionRow.IsPrepNumberNull())
			{
				// PrepNumber is derived only while the column is null, so an existing value is
				// never overwritten; Numbers without the "#*#" prefix get an empty PrepNumber.
				if (GetNumber().StartsWith("#*#"))
				{
					string ipui = GetIpui();
					// Takes the hex form of the PARI without its first digit and cuts the IPUI at
					// the first place that text occurs in any case, then drops the first three characters; the
					// rest becomes PrepNumber. If the PARI text is absent from the IPUI, IndexOf
					// returns -1 and Substring throws.
					string pari = GetDectSystem().GetPari().ToString("X");
					pari = pari.Substring(1);
					ipui = ipui.Substring(0, ipui.IndexOf(pari, StringComparison.OrdinalIgnoreCase));
					// Example: PARI 0x1ABCDE gives "ABCDE"; IPUI "0312345abcde" matches at index
					// 7, is cut to "0312345", and PrepNumber becomes "2345".
					m_SubscriptionRow.PrepNumber = ipui.Substring(3);
				}
				else
				{
					m_SubscriptionRow.PrepNumber = String.Empty;
				}
			}

			// From here on the same null defaults as in the constructor are applied, so rows
			// created before synchronisation end up alike.
			if( m_SubscriptionRow.IsRPNNull() )
			{
				//new subscription
				m_SubscriptionRow.RPN = String.Empty;
			}
			if( m_SubscriptionRow.IsNewRPNNull() )
			{
				//set new RPN
				if( m_SubscriptionRow.IsRPNNull() )
				{
					m_SubscriptionRow.NewRPN = String.Empty;
				}
				else
				{
					m_SubscriptionRow.NewRPN = m_SubscriptionRow.RPN;
				}
			}
			if( m_SubscriptionRow.IsNewPINNull() )
			{
				//set new PIN
				if( m_SubscriptionRow.IsPINNull() )
				{
					m_SubscriptionRow.NewPIN = String.Empty;
				}
				else
				{
					m_SubscriptionRow.NewPIN = m_SubscriptionRow.PIN;
				}
			}
			// performance data
			if( m_SubscriptionRow.IsAPStatusNull() )
			{
				m_SubscriptionRow.APStatus = 0;
			}
			if( m_SubscriptionRow.IsREGStatusNull() )
			{
				m_SubscriptionRow.REGStatus = 255;
			}
			if( m_SubscriptionRow.IsPPModelIDNull() )
			{
				m_SubscriptionRow.PPModelID = 0;
			}
			if( m_SubscriptionRow.IsPPSWVersionNull() )
			{
				m_SubscriptionRow.PPSWVersion = 0;
			}

			// FWU data
			if( m_SubscriptionRow.IsFWULastCommunicationTimeNull() )
			{
				m_SubscriptionRow.FWULastCommunicationTime = DateTime.MinValue;
			}
			if( m_SubscriptionRow.IsFWULastRetryTimeNull() )
			{
				m_SubscriptionRow.FWULastRetryTime = DateTime.MinValue;
			}
			if( m_SubscriptionRow.IsFWUPresentNull() )
			{
				m_SubscriptionRow.FWUPresent = false;
			}
			if( m_SubscriptionRow.IsFWUProgressNull() )
			{
				m_SubscriptionRow.FWUProgress = -1;
			}
			if( m_SubscriptionRow.IsFWURetryAttemptsNull() )
			{
				m_SubscriptionRow.FWURetryAttempts = 0;
			}
			if( m_SubscriptionRow.IsFWUStateNull() )
			{
				m_SubscriptionRow.FWUState = Convert.ToInt32(CALTETIX.FWU.Common.HandsetState.IDLE);
			}
			
			// No path returns false.
			return true;
		}

		public void RefreshSubscribed()
		{
			// OnRefreshSubscribed is the only callback; the method returns before any reply
			// arrives.
			Result.ResultDelegate resultDelegate =
				new Result.ResultDelegate(this.OnRefreshSubscribed);
			ProtocolMessage message =
				new ProtocolMessage(resultDelegate, GetDectSystem().GetIPEndPoint());
			message.GetSubscription(m_SubscriptionRow.Number);
		}

		public void OnRefreshSubscribed(ProtocolMessage message)
		{
			string s;

			// Check result code
			Result.Values result = message.GetResponseData().GetResult();

			//When the HS is already deregistered, this function should not be called
			if (result != Result.Values.SUCCESS)
			{
				// Mark subscription as absent
				m_SubscriptionRow.APStatus = (int) Subscription.APStatus.UNKNOWN;

				// The UNKNOWN APStatus set just above is not saved on this path.
				s = "Subscription.OnRefreshSubscribed, Result:" + Result.GetResultText(result);
				m_Diag.Trace( 1, s );

				return;
			}

			uint tpui = message.GetResponseData().GetSubscriptionTpui();
			// When the TPUI lacks the distributed-system bit the RPN comes back empty and replaces
			// any stored RPN.
			string rpn = GetRpnFromTpui(tpui);
			if (m_SubscriptionRow.RPN != rpn) {
				m_SubscriptionRow.RPN = rpn;
				m_SubscriptionRow.NewRPN = m_SubscriptionRow.RPN;
				// NewRPN follows RPN so no pending change appears, and the save happens only when
				// the RPN differed.
				Data.Instance().Save();				
			}
		}

		public void RefreshPerfData()
		{
			Result.ResultDelegate resultDelegate =
				new Result.ResultDelegate(this.OnRefreshPerfData);
			ProtocolMessage message =
				new ProtocolMessage(resultDelegate, GetDectSystem().GetIPEndPoint());
			// The reply is handled by OnRefreshPerfData, also reached from OnRefresh for
			// subscribed handsets that have an RPN.
			message.GetSubcriptionTermStatData(m_SubscriptionRow.Number);
		}

		public void OnRefreshPerfData(ProtocolMessage message)
		{
			string s;

			// Check result code
			Result.Values result = message.GetResponseData().GetResult();

			// Collects whether any column changed so the row is saved at most once per reply.
			bool changedData = false;

			try
			{
				//When the HS is already deregistered, this function should not be called
				if (result == Result.Values.SUCCESS)
				{
					byte committedOnly = 0;
					uint[] counters = message.GetResponseData().GetTermStatCounters(out committedOnly);
					// Index 29 is read, so at least 30 counters are needed; a shorter array leaves
					// the row untouched and saves nothing.
					if (counters.Length > 29)
					{
						// All five conversions run before any assignment. A counter above
						// int.MaxValue makes Convert.ToInt32 throw OverflowException, caught
						// below, and leaves the row unchanged.
						int apStatus = Convert.ToInt32(counters[23]);
						// Only the low 24 bits are kept: a counter of 0x010000FF becomes 255,
						// which is REGStatus.ABSENT.
						int regStatus = Convert.ToInt32(counters[26] & 0x00ffffff);
						int modelID = Convert.ToInt32(counters[27]);
						int swVersion = Convert.ToInt32(counters[29]);
						int localRPN = Convert.ToInt32(counters[25]);

						if (apStatus != m_SubscriptionRow.APStatus)
						{
							m_SubscriptionRow.APStatus = apStatus;
							changedData = true;
						}
						if (regStatus != m_SubscriptionRow.REGStatus)
						{
							m_SubscriptionRow.REGStatus = regStatus;
							m_Diag.Event(String.Format("new regstatus is {0}", regStatus));
							changedData = true;
						}
						// 1 is APStatus.PRESENT. The test reads APStatus after the update above,
						// so the same reply that marks the handset present also takes its model
						// and version.
						if (modelID != m_SubscriptionRow.PPModelID && m_SubscriptionRow.APStatus == 1)
						{
							m_SubscriptionRow.PPModelID = modelID;
							changedData = true;
						}
						if (swVersion != m_SubscriptionRow.PPSWVersion && m_SubscriptionRow.APStatus == 1)
						{
							m_SubscriptionRow.PPSWVersion = swVersion;
							changedData = true;
						}
						// RPN is compared in its stored "X3" text form: 42 becomes "02A" and 298
						// becomes "12A".
						if (localRPN.ToString(RPNSPECIFIER) != m_SubscriptionRow.RPN)
						{
							m_SubscriptionRow.RPN = localRPN.ToString(RPNSPECIFIER);
							m_SubscriptionRow.NewRPN = m_SubscriptionRow.RPN;
							changedData = true;
						}
					}

					if (changedData)
						Data.Instance().Save();
				}
				else
				{
					// Mark subscription as absent
					m_SubscriptionRow.APStatus = (int) Subscription.APStatus.UNKNOWN;
					
					s = "Subscription.OnRefreshPerfData, Result:" + Result.GetResultText(result);
					m_Diag.Trace( 1, s );

					// This return sits inside the try block, and the APStatus change set above is
					// not saved.
					return;
				}
			}
			catch (Exception e)
			{
				// Exceptions are logged and not rethrown, so callback invocation continues
				// normally.
				m_Diag.Exception(e);
			}
		}

		/// <summary>
		/// Returns true as soon as the request is sent; OnRefresh does the reconciliation, and
		/// OnResult calls this after every successful request.
		/// </summary>
		public bool Refresh()
		{
			Result.ResultDelegate resultDelegate =
				new Result.ResultDelegate(this.OnRefresh);
			ProtocolMessage message =
				new ProtocolMessage(resultDelegate, GetDectSystem().GetIPEndPoint());
			message.GetSubscription(m_SubscriptionRow.Number);
			return true;
		}

		public void OnRefresh(ProtocolMessage message)
		{
			string s;

			// Check result code
			Result.Values result = message.GetResponseData().GetResult();

			// On failure only APStatus is touched and nothing is saved.
			if (result != Result.Values.SUCCESS)
			{
				// Mark subscription as absent
				m_SubscriptionRow.APStatus = (int) Subscription.APStatus.UNKNOWN;

				s = "Subscription.OnRefresh, Result:" + Result.GetResultText(result);
				m_Diag.Trace( 1, s );

				return;
			}

			// Get subscription status received from the DECT system
			Subscription.Status subcriptionStatus = TranslateStatus(message.GetResponseData().GetSubscriptionStatus());

			string uak = message.GetResponseData().GetSubscriptionUak();
			int pPType = (int) message.GetResponseData().GetSubscriptionPType();
            // Park and IPUI are lowercased, so a stored value that differs only in case counts as
            // a change and is replaced below.
            string park = message.GetResponseData().GetSubscriptionPark().ToLower();
            string ipui = message.GetResponseData().GetSubscriptionIpui().ToLower();
			string comment = message.GetResponseData().GetSubscriptionPpName();
			string rpn = GetRpnFromTpui(message.GetResponseData().GetSubscriptionTpui());

			// Traced before any change, showing the old status, the reported one and the required
			// one.
			s = "Subscription.OnRefresh, Number:" + GetNumberToDisplay() + ", Status:"
				+ GetStatusText((Subscription.Status) m_SubscriptionRow.Status) + " -> "
				+ GetStatusText(subcriptionStatus) + ", Required:"
				+ GetStatusText((Subscription.Status) m_SubscriptionRow.RequiredStatus);
			m_Diag.Trace( 1, s );

			bool changeFlag = false;

			// TranslateStatus also maps unrecognised platform values to UNKNOWN, so from here on
			// they behave as FREE, including for PIN clearing and the CLEARED deletion below.
			if (subcriptionStatus == Subscription.Status.UNKNOWN)
			{
				// The status received from DECT system is UNKNOWN --> set status to FREE
				subcriptionStatus = Subscription.Status.FREE;
			}

			// Check if status has changed
			if (m_SubscriptionRow.Status != (int) subcriptionStatus)
			{
				// For example, ENABLED to SUBSCRIBED clears the PIN, while ALLOCATED to ENABLED
				// keeps it.
				if (subcriptionStatus != Subscription.Status.ALLOCATED
					&& subcriptionStatus != Subscription.Status.ENABLED
					&& (m_SubscriptionRow.Status == (int) Subscription.Status.ALLOCATED
					    || m_SubscriptionRow.Status == (int) Subscription.Status.ENABLED))
				{
					// Clear pincode if status is changing from Allocated or Enabled
					// in another status
					m_SubscriptionRow.PIN = String.Empty;
				}

				if (subcriptionStatus == Subscription.Status.FREE)
				{
					# region beware
					/* It may happen that a Subscribe transaction is in progress.
					 * The platform indicated SUCCESS to be able to prepare the
					 * handset within a given amount of time. During the
					 * preparation the status may change to Free if
					 * resynchronization is performed.
					 *
					 * If the user deletes the prepared handset when the
					 * preparation is forced by resynchronization the user
					 * interface will be blocked waiting for resultDelegate to
					 * signal that the preparation has finished. Note in the
					 * actual situation this will never happen, since the
					 * platform actually deletes the handset. 
					 *
					 * NOTE for enable/allocate
					 * ------------------------ 
					 * If the allocate or enable fails the platform will be
					 * aligned when the status is refreshed in OnAllocate()
					 * or OnEnable(). Hence in the situation this change to
					 * free has no real meaning.
					 * 
					 * NOTE for disable/remove
					 * -------------------------
					 * If the disable or remove fails the platform will be
					 * aligned when the status is refreshed in OnDisable()
					 * or OnRemove().
					 */
					# endregion
					if (m_SubscriptionRow.Status == (int) Subscription.Status.ALLOCATED
						|| m_SubscriptionRow.Status == (int) Subscription.Status.ENABLED)
					{
						if (m_SubscriptionRow.RequiredStatus == (int) Subscription.Status.SUBSCRIBED)
						{
							// Status has changed from Allocated or Enabled to Free, but RequiredStatus
							// is Subscribe.
							
							// Since the platform deletes the subscription we only need to change the
							// required state here. We have to deleted it in the UserInterface anyway
							// to ensure correct operation with the Management Client.
							m_SubscriptionRow.RequiredStatus = (int) Subscription.Status.FREE;
							
							changeFlag = true;
						}
					}
				}

				// Leaving SUBSCRIBED drops both the current and the pending RPN.
				if (m_SubscriptionRow.Status == (int) Subscription.Status.SUBSCRIBED 
					&& subcriptionStatus != Subscription.Status.SUBSCRIBED)
				{
					// Handset was subscribed, but is not anymore, so set RPN 
					// to be empty
					m_SubscriptionRow.RPN = String.Empty;
					m_SubscriptionRow.NewRPN = String.Empty;
					changeFlag = true;

				}
				// Entering SUBSCRIBED takes the RPN from the TPUI, which is empty when the
				// distributed-system bit is clear.
				if (m_SubscriptionRow.Status != (int) Subscription.Status.SUBSCRIBED 
					&& subcriptionStatus == Subscription.Status.SUBSCRIBED)
				{
					// Update RPN for newly created handset
					m_SubscriptionRow.RPN = rpn;
					m_SubscriptionRow.NewRPN = m_SubscriptionRow.RPN;
					changeFlag = true;
				}
				// The only assignment to Status in this class.
				m_SubscriptionRow.Status = (int) subcriptionStatus;
				changeFlag = true;
				
				// Once RequiredStatus leaves SUBSCRIBED_BY_IMPORT, the import guards below stop
				// applying, so the same pass already copies UAK, Park, IPUI and comment from the
				// platform.
				if (m_SubscriptionRow.RequiredStatus == (int) Subscription.Status.SUBSCRIBED_BY_IMPORT
					&& subcriptionStatus == Subscription.Status.SUBSCRIBED)
				{
					// The imported handset is now subscribed, so align the required status
					m_SubscriptionRow.RequiredStatus = (int)subcriptionStatus;
				}
			}
			else if (!m_SubscriptionRow.IsPINNull() && m_SubscriptionRow.PIN.Length > 0 )
				if(m_SubscriptionRow.Status == (int)Subscription.Status.FREE || m_SubscriptionRow.Status == (int)Subscription.Status.UNKNOWN)
			{
				//a pin is present when this case is hit, this should not be permitted
				//to continue this message delivery, notice that management client is
				//not able to store unwanted text comments. Hence if this happens then
				//the management client currently will have the wrong information
				//stored until resync is performed
				m_SubscriptionRow.PIN = String.Empty;
				// Reached only when the status did not change, a PIN is stored, and the row is
				// FREE or UNKNOWN.
				changeFlag = true;
			}
			// While RequiredStatus is SUBSCRIBED_BY_IMPORT, the imported UAK, PPType, Park,
			// comment and IPUI are left as imported.
			if (m_SubscriptionRow.UAK != uak && m_SubscriptionRow.RequiredStatus != (int) Subscription.Status.SUBSCRIBED_BY_IMPORT)
			{
				m_SubscriptionRow.UAK = uak;
				changeFlag = true;
			}
			
			if (m_SubscriptionRow.PPType != pPType
				&& m_SubscriptionRow.RequiredStatus != (int) Subscription.Status.SUBSCRIBED_BY_IMPORT)
			{
				// PPType may rise from 0 or change between non-zero values, but never drops to 0:
				// stored 4 with reported 0 stays 4, while stored 0 with reported 4 becomes 4.
				if(m_SubscriptionRow.PPType == 0 || pPType != 0) //we don't revert a 4 bit encryption to 0 (not supported)
				{
					m_SubscriptionRow.PPType = pPType;
					changeFlag = true;
				}
			}

			// A null Park is filled from the reply even when it is empty text, while a non-null
			// Park is replaced only when it differs.
			if (m_SubscriptionRow.IsParkNull())
			{
				if (m_SubscriptionRow.RequiredStatus != (int)Subscription.Status.SUBSCRIBED_BY_IMPORT)
				{
					m_SubscriptionRow.Park = park;
					changeFlag = true;
				}
			}
			else if (m_SubscriptionRow.Park != park
				&& m_SubscriptionRow.RequiredStatus != (int) Subscription.Status.SUBSCRIBED_BY_IMPORT)
			{
				m_SubscriptionRow.Park = park;
				changeFlag = true;
			}
				
			// A user comment survives: "Reception" is kept, "[old]" is replaced by the platform
			// name, and an empty comment is filled only when the platform sends a non-empty name.
			if (m_SubscriptionRow.Comment.Length == 0)
			{
				if (m_SubscriptionRow.RequiredStatus != (int) Subscription.Status.SUBSCRIBED_BY_IMPORT
					&& comment.Length > 0)
				{
					m_SubscriptionRow.Comment = comment;
					changeFlag = true;
				}
			}
			else if (m_SubscriptionRow.Comment.StartsWith("[")
				&& m_SubscriptionRow.Comment != comment
				&& m_SubscriptionRow.RequiredStatus != (int) Subscription.Status.SUBSCRIBED_BY_IMPORT)
			{
				m_SubscriptionRow.Comment = comment;
				changeFlag = true;
			}

			// Same null-versus-differs handling as Park, using the lowercased IPUI.
			if (m_SubscriptionRow.IsIPUINull())
			{
				if (m_SubscriptionRow.RequiredStatus != (int)Subscription.Status.SUBSCRIBED_BY_IMPORT)
				{
					m_SubscriptionRow.IPUI = ipui;
					changeFlag = true;
				}
			}
			else if ( m_SubscriptionRow.IPUI != ipui
				&& m_SubscriptionRow.RequiredStatus != (int) Subscription.Status.SUBSCRIBED_BY_IMPORT)
			{
				m_SubscriptionRow.IPUI = ipui;
				changeFlag = true;
			}

			// A Clear request completes here: once the platform reports FREE, the row is deleted
			// and the deletion is saved.
			if (m_SubscriptionRow.RequiredStatus == (int) Subscription.Status.CLEARED
				&& m_SubscriptionRow.Status == (int) Subscription.Status.FREE)
			{
				m_SubscriptionRow.Delete();
				changeFlag = true;
			}
			
			if (changeFlag)
				Data.Instance().Save();

			// Uses locals only, so it still works after the row was deleted above; it chains a
			// performance-data request for subscribed handsets.
			if (subcriptionStatus == Subscription.Status.SUBSCRIBED && rpn.Length > 0)
			{
				// If performance data is enabled, we will update the RPN
				RefreshPerfData();
			}
		}


		/// <summary>
		/// Never returns SUBSCRIBED_BY_IMPORT or CLEARED, so those two values only ever appear in
		/// RequiredStatus.
		/// </summary>
		public static Subscription.Status TranslateStatus(ResponseData.SUBSCRIPTION_STATUS status)
		{
			switch (status)
			{
				case ResponseData.SUBSCRIPTION_STATUS.UNKNOWN:
					return Subscription.Status.UNKNOWN;
				case ResponseData.SUBSCRIPTION_STATUS.FREE:
					return Subscription.Status.FREE;
				case ResponseData.SUBSCRIPTION_STATUS.ALLOCATED:
					return Subscription.Status.ALLOCATED;
				case ResponseData.SUBSCRIPTION_STATUS.ENABLED:
					return Subscription.Status.ENABLED;
				case ResponseData.SUBSCRIPTION_STATUS.SUBSCRIBED:
					return Subscription.Status.SUBSCRIBED;
				case ResponseData.SUBSCRIPTION_STATUS.SUSPENDED:
					return Subscription.Status.SUSPENDED;
				case ResponseData.SUBSCRIPTION_STATUS.BLACK_LISTED:
					return Subscription.Status.BLACK_LISTED;
				default:
					return Subscription.Status.UNKNOWN;
			}
		}


		/// <summary>
		/// Nothing is saved here; the new PIN and RequiredStatus reach storage through later saves,
		/// for example in OnRefresh.
		/// </summary>
		public bool Allocate(Result.ResultDelegate resultDelegate, bool usePrepNumberForIpui)
		{
			byte[] ipui;
			byte Nlen;

			// Allocate, AllocateImportedSubscription, Copy, Enable, EnableMultiSite, Disable,
			// Remove and Clear all build and send their requests under this same lock object, so
			// only one of them runs that section at a time.
			lock (typeof(int)) {
				m_Diag.Trace( 1, "Subscription.Allocate: Locked...");
				// Create random pincode
				m_SubscriptionRow.PIN = GeneratePinCode();
				m_SubscriptionRow.NewPIN = m_SubscriptionRow.PIN;
				m_SubscriptionRow.RequiredStatus = (int) Subscription.Status.ENABLED;
			
                // The IPUI and its length Nlen are computed from either PrepNumber or Number
                // combined with the PARI.
                if (usePrepNumberForIpui)
                    ipui = GeneralFunctions.CalcIPUI(m_SubscriptionRow.PrepNumber, GetDectSystem().GetPari(), out Nlen);
                else
                    ipui = GeneralFunctions.CalcIPUI(m_SubscriptionRow.Number, GetDectSystem().GetPari(), out Nlen);

				// The caller's delegate is combined first, so on the reply it runs before
				// OnAllocate.
				resultDelegate += new Result.ResultDelegate(this.OnAllocate);
				ProtocolMessage message =
					new ProtocolMessage(resultDelegate, GetDectSystem().GetIPEndPoint());
				// The display number travels with the message as its memento.
				message.SetMemento(GetNumberToDisplay());

				// Send request to the DECT system
				message.AllocateSubscription(m_SubscriptionRow.Number, Nlen, ipui);
				m_Diag.Trace( 1, "Subscription.Allocate: End Locked...");
			}
			// True only means the request was sent; the outcome arrives through the delegates.
			return true;
		}

		public bool AllocateImportedSubscription(Result.ResultDelegate resultDelegate)
		{
			byte[] ipui;
			byte Nlen;

			lock (typeof(int))
			{
				m_Diag.Trace( 1, "Subscription.AllocateImportedSubscription: Locked...");
				// Create random pincode
				m_SubscriptionRow.PIN = GeneratePinCode();
				// Without a stored IPUI the value is calculated from Number and PARI as in
				// Allocate.
				if (GetIpui().Length == 0)
				{
					ipui = GeneralFunctions.CalcIPUI(m_SubscriptionRow.Number, GetDectSystem().GetPari(), out Nlen);
				}
				else
				{
					string strIpui = GetIpui().Substring(2);
					ipui = GeneralFunctions.HexStringToBytes(strIpui);
					// The stored IPUI text carries its length as the first two hex digits:
					// "0512345abc" gives Nlen 5 and the bytes of "12345abc".
					Nlen = Convert.ToByte((GetIpui().Substring(0, 2)), 16);
				}

				// Unlike Allocate, this sets neither RequiredStatus nor NewPIN.
				resultDelegate += new Result.ResultDelegate(this.OnAllocate);
				ProtocolMessage message =
					new ProtocolMessage(resultDelegate, GetDectSystem().GetIPEndPoint());
				message.SetMemento(GetNumberToDisplay());

				// Send request to the DECT system
				message.AllocateSubscription(m_SubscriptionRow.Number, Nlen, ipui);
				m_Diag.Trace( 1, "Subscription.AllocateImportedSubscription: End Locked...");
			}
			return true;
		}

		/// <summary>
		/// Formats with at least four digits, so 42 becomes "0042".
		/// </summary>
		public static string GeneratePinCode()
		{
			string pinCode;

			do {
				pinCode = NextPinValue().ToString("D4");
			}
			while(SubscriptionCollection.Instance().IsExistingPinCode(pinCode));			

			return pinCode;
		}

		private static int NextPinValue()
		{
			byte[] buffer = new byte[4];
			uint value;
			// Values at or above 4294960461, the largest multiple of 9999 that fits in uint, are
			// drawn again, so the remainder is uniform over 0 to 9998.
			do {
				m_PinCode.GetBytes(buffer);
				value = BitConverter.ToUInt32(buffer, 0);
			}
			while (value >= uint.MaxValue - (uint.MaxValue % 9999));
			return (int) (value % 9999);
		}

		public void OnAllocate(ProtocolMessage message)
		{
			string s;

			s = "Subscription.OnAllocate, Number:" + GetNumberToDisplay() + ", Result:"
				+ Result.GetResultText(message.GetResponseData().GetResult());
			m_Diag.Trace( 1, s );
			
			// OnResult runs first; for INSUFFICIENT_RESOURCES it takes its default branch and
			// changes nothing.
			OnResult(message);

			// Check result code
			if (message.GetResponseData().GetResult() == Result.Values.INSUFFICIENT_RESOURCES)
			{
				// The PIN and wanted status are reset without saving, and the exception propagates
				// to whatever invokes the delegate.
				m_SubscriptionRow.PIN = String.Empty;
				m_SubscriptionRow.RequiredStatus = (int) Subscription.Status.FREE;
				throw new Exception("Allocate failed!!");
			}

		}

		public bool Copy(Result.ResultDelegate resultDelegate)
		{
			byte[] park;

			lock (typeof(int))
			{
				m_Diag.Trace( 1, "Subscription.Copy: Locked...");
				// Only copy non-subscribed subscriptions
				if (GetStatus() != Subscription.Status.SUBSCRIBED)
				{
					// For a SUBSCRIBED row nothing is sent and the caller's delegate is never
					// invoked, yet true is still returned.
					resultDelegate += new Result.ResultDelegate(this.OnCopy);
					ProtocolMessage message =
						new ProtocolMessage(resultDelegate, GetDectSystem().GetIPEndPoint());
					message.SetMemento(GetNumberToDisplay());

					// The non-short-circuit | evaluates both tests. An empty Park or "00000000"
					// uses the system PARI, which Convert.ToString writes as lowercase hex without
					// leading zeros.
					if (m_SubscriptionRow.Park.Length == 0 | m_SubscriptionRow.Park == "00000000")	// Base Park
					{
						park = GeneralFunctions.HexStringToBytes(Convert.ToString(GetDectSystem().GetPari(), 16));
					}
					else
					{
						park = GeneralFunctions.HexStringToBytes(m_SubscriptionRow.Park);
					}
					
					// Send request to the DECT system
					message.CopySubscription(m_SubscriptionRow.Number, park, m_SubscriptionRow.UAK, m_SubscriptionRow.PPType, m_SubscriptionRow.Status);
				}
			}
			m_Diag.Trace( 1, "Subscription.Copy: End Locked...");
			return true;
		}

		public void OnCopy(ProtocolMessage message)
		{
			string s;

			s = "Subscription.OnCopy, Number:" + GetNumberToDisplay() + ", Result:"
				+ Result.GetResultText(message.GetResponseData().GetResult());
			m_Diag.Trace( 1, s );
			
			// OnCopy, OnEnable, OnDisable, OnRemove and OnClear only trace and delegate to
			// OnResult.
			OnResult(message);
		}

		// Enable home subscription
		public bool Enable(Result.ResultDelegate resultDelegate)
		{
			lock (typeof(int))
			{
				m_Diag.Trace( 1, "Subscription.Enable: Locked...");

				// Indicate that this subscription should be subscribed
				m_SubscriptionRow.RequiredStatus = (int) Subscription.Status.SUBSCRIBED;

				// Sends the stored PIN together with the PARI of the subscription's DECT system,
				// converted to hex bytes.
				resultDelegate += new Result.ResultDelegate(this.OnEnable);
				ProtocolMessage message =
					new ProtocolMessage(resultDelegate, GetDectSystem().GetIPEndPoint());
				message.SetMemento(GetNumberToDisplay());

				// Send request to the DECT system
				message.EnableSubscription(m_SubscriptionRow.Number, m_SubscriptionRow.PIN, GeneralFunctions.HexStringToBytes(Convert.ToString(GetDectSystem().GetPari(), 16)));
				m_Diag.Trace( 1, "Subscription.Enable: End Locked...");
			}
			return true;
		}

		// Enable a MultiSite subscription in a not declared park (SARI)
		public bool EnableMultiSite(Result.ResultDelegate resultDelegate)
		{
			lock (typeof(int))
			{
				m_Diag.Trace( 1, "Subscription.EnableMultiSite: Locked...");

				// Indicate that this subscription should be subscribed
				m_SubscriptionRow.RequiredStatus = (int) Subscription.Status.SUBSCRIBED;

				resultDelegate += new Result.ResultDelegate(this.OnEnable);
				ProtocolMessage message =
					new ProtocolMessage(resultDelegate, GetDectSystem().GetIPEndPoint());
				message.SetMemento(GetNumberToDisplay());

				// Send request to the DECT system
				message.EnableSubscription(m_SubscriptionRow.Number, m_SubscriptionRow.PIN, GeneralFunctions.HexStringToBytes(Convert.ToString(GetDectSystem().GetSari(), 16)));
				m_Diag.Trace( 1, "Subscription.EnableMultiSite: End Locked...");
			}
			return true;
		}

		public void OnEnable(ProtocolMessage message)
		{
			string s;

			s = "Subscription.OnEnable, Number:" + GetNumberToDisplay() + ", Result:"
				+ Result.GetResultText(message.GetResponseData().GetResult());
			m_Diag.Trace( 1, s );
			
			OnResult(message);
		}

		public bool Disable(Result.ResultDelegate resultDelegate)
		{
			lock (typeof(int))
			{
				m_Diag.Trace( 1, "Subscription.Disable: Locked...");

				// Indicate that this subscription should be free
				m_SubscriptionRow.RequiredStatus = (int) Subscription.Status.FREE;
				// Disable resets the performance data and comment but keeps the PIN. OnRefresh
				// clears the PIN later, once the status leaves ALLOCATED or ENABLED.
				m_SubscriptionRow.APStatus = (int) Subscription.APStatus.UNKNOWN;
				m_SubscriptionRow.REGStatus = 255;
				m_SubscriptionRow.PPModelID = 0;
				m_SubscriptionRow.PPSWVersion = 0;
				m_SubscriptionRow.Comment = string.Empty;

				resultDelegate += new Result.ResultDelegate(this.OnDisable);
				ProtocolMessage message =
					new ProtocolMessage(resultDelegate, GetDectSystem().GetIPEndPoint());
				message.SetMemento(GetNumberToDisplay());

				// Send request to the DECT system
				message.DisableSubscription(m_SubscriptionRow.Number);
				m_Diag.Trace( 1, "Subscription.Disable: End Locked...");
			}
			return true;
		}

		public void OnDisable(ProtocolMessage message)
		{
			string s;

			s = "Subscription.OnDisable, Number:" + GetNumberToDisplay() + ", Result:"
				+ Result.GetResultText(message.GetResponseData().GetResult());
			m_Diag.Trace( 1, s );
			
			OnResult(message);
		}

		public bool Remove(Result.ResultDelegate resultDelegate)
		{
			lock (typeof(int))
			{
				m_Diag.Trace( 1, "Subscription.Remove: Locked...");

				// Indicate that this subscription should be free
				m_SubscriptionRow.RequiredStatus = (int) Subscription.Status.FREE;
				// Unlike Disable, Remove clears the PIN immediately.
				m_SubscriptionRow.PIN = String.Empty;
				m_SubscriptionRow.APStatus = (int) Subscription.APStatus.UNKNOWN;
				m_SubscriptionRow.REGStatus = 255;
				m_SubscriptionRow.PPModelID = 0;
				m_SubscriptionRow.PPSWVersion = 0;
				m_SubscriptionRow.Comment = string.Empty;

				resultDelegate += new Result.ResultDelegate(this.OnRemove);
				ProtocolMessage message =
					new ProtocolMessage(resultDelegate, GetDectSystem().GetIPEndPoint());
				message.SetMemento(GetNumberToDisplay());

				// Send request to the DECT system
				message.RemoveSubscription(m_SubscriptionRow.Number);
				m_Diag.Trace( 1, "Subscription.Remove: End Locked...");
			}
			return true;
		}

		public void OnRemove(ProtocolMessage message)
		{
			string s;

			s = "Subscription.OnRemove, Number:" + GetNumberToDisplay() + ", Result:"
				+ Result.GetResultText(message.GetResponseData().GetResult());
			m_Diag.Trace( 1, s );

			OnResult(message);
		}

		public bool Clear(Result.ResultDelegate resultDelegate)
		{
			lock (typeof(int))
			{
				m_Diag.Trace( 1, "Subscription.Clear: Locked...");

				// Indicate that this subscription should be cleared
				m_SubscriptionRow.RequiredStatus = (int) Subscription.Status.CLEARED;				

				// Clear sends the same RemoveSubscription request as Remove but leaves the PIN,
				// performance data and comment in place; OnRefresh deletes the row once the
				// platform reports FREE.
				resultDelegate += new Result.ResultDelegate(this.OnClear);
				ProtocolMessage message =
					new ProtocolMessage(resultDelegate, GetDectSystem().GetIPEndPoint());
				message.SetMemento(GetNumberToDisplay());

				// Send request to the DECT system
				message.RemoveSubscription(m_SubscriptionRow.Number);
				m_Diag.Trace( 1, "Subscription.Clear: End Locked...");
			}
			return true;
		}

		public void OnClear(ProtocolMessage message)
		{
			string s;

			s = "Subscription.OnClear, Number:" + GetNumberToDisplay() + ", Result:"
				+ Result.GetResultText(message.GetResponseData().GetResult());
			m_Diag.Trace( 1, s );

			OnResult(message);
		}


		/// <summary>
		/// On SUCCESS a new Refresh request is sent, so the row is updated only when that reply
		/// arrives. Other results return false and change nothing.
		/// </summary>
		public bool OnResult(ProtocolMessage message)
		{
			switch (message.GetResponseData().GetResult())
			{
				case Result.Values.SUCCESS:
					Refresh();
					break;
				case Result.Values.ERROR:
					// On ERROR the wanted status falls back to the reported one, so nothing stays
					// pending, and APStatus becomes UNKNOWN; neither change is saved here.
					if (m_SubscriptionRow.RequiredStatus != (int) Subscription.Status.SUBSCRIBED_BY_IMPORT)
					{
						// Don't update for import subscriptions, since this will remove the info
						// from platform and make the subscription FREE
						m_SubscriptionRow.RequiredStatus = m_SubscriptionRow.Status;
					}
					m_SubscriptionRow.APStatus = (int) Subscription.APStatus.UNKNOWN;
					break;
				default:
					return false;
			}

			return true;
		}

		#region RPN specific functions
		/// <summary>
		/// Bit 16 of a TPUI marks the RPN as valid, and the low 10 bits hold it, so RPN text runs
		/// from "000" to "3FF".
		/// </summary>
		const uint DistributedSystemMask = 0x00010000;
		const uint RpnMask = 0x000003FF;
		const string RPNSPECIFIER = "X3";

		/// <summary>
		/// Example: 0x0001012A has bit 16 set and gives "12A", while 0x0000012A gives empty text.
		/// </summary>
		private static string GetRpnFromTpui(uint tpui)
		{
			// Test if RPN is valid part of tpui by testing DistributedSystemMask
			if ((tpui & DistributedSystemMask) == DistributedSystemMask)
				return (tpui & RpnMask).ToString(RPNSPECIFIER);
			else
				return String.Empty;
		}

		/// <summary>
		/// True while a ChangeSubsRPN request is outstanding, because NewRPN is set before sending
		/// and realigned in OnChangeSubsRPN.
		/// </summary>
		public bool IsChangingSubsRPN()
		{
			return (m_SubscriptionRow.NewRPN != GetSubsRPN());
		}

		public string GetSubsRPN()
		{
			return m_SubscriptionRow.RPN;
		}

		public bool ChangeSubsRPN(Result.ResultDelegate resultDelegate,
			string newRPN)
		{
			m_SubscriptionRow.NewRPN = newRPN;
            resultDelegate += new Result.ResultDelegate(this.OnChangeSubsRPN);
			ProtocolMessage message = new ProtocolMessage(resultDelegate, GetDectSystem().GetIPEndPoint());
			// The old RPN travels as the memento, and the new one is sent with the subscription
			// number.
			message.SetMemento(GetSubsRPN());
			message.ChangeSubsRPN(GetNumber(), newRPN);
			return true;
		}

		public void OnChangeSubsRPN(ProtocolMessage message)
		{
			string s;
			s = " Subscription.OnChangeSubsRPN, result:"
				+ message.GetResponseData().GetResult() + ", oldRPN:"
				+ GetSubsRPN() + ", newRPN:" + m_SubscriptionRow.NewRPN;
			m_Diag.Trace( 1, s );
			// Success commits the pending RPN and failure reverts it; either way the row is saved.
			if (message.GetResponseData().GetResult() == Result.Values.SUCCESS)
			{
				m_Diag.Trace(1, "Updating existing subscription : oldRPN="
					+ m_SubscriptionRow.RPN + ", newRPN=" + m_SubscriptionRow.NewRPN);
				m_SubscriptionRow.RPN = m_SubscriptionRow.NewRPN;
				m_Diag.Trace(1, "Update succcesfull");
			}
			else
			{
				m_SubscriptionRow.NewRPN = GetSubsRPN();
			}
			Data.Instance().Save();
		}
		#endregion

		#region PIN specific functions
		/// <summary>
		/// True while a ChangePIN request is outstanding; it is false again once OnChangePIN
		/// commits or reverts.
		/// </summary>
		public bool IsChangingPIN()
		{
			return (m_SubscriptionRow.NewPIN != GetPIN());
		}

		public string GetPIN()
		{
			return m_SubscriptionRow.PIN;
		}

		public bool ChangePIN(Result.ResultDelegate resultDelegate,
			string newPIN)
		{
			m_SubscriptionRow.NewPIN = newPIN;
            resultDelegate += new Result.ResultDelegate(this.OnChangePIN);
			ProtocolMessage message = new ProtocolMessage(resultDelegate, GetDectSystem().GetIPEndPoint());
			message.SetMemento(GetPIN());
			// Sends the new PIN with the PARI bytes and the current reported status.
			message.ChangePIN(GetNumber(), newPIN, GeneralFunctions.HexStringToBytes(Convert.ToString(GetDectSystem().GetPari(), 16)), m_SubscriptionRow.Status);
			return true;
		}

		public void OnChangePIN(ProtocolMessage message)
		{
			string s;
			s = " Subscription.OnChangePIN, result:"
				+ message.GetResponseData().GetResult();
			m_Diag.Trace( 1, s );
			// Success commits NewPIN into PIN and failure restores NewPIN from PIN; the row is
			// saved in both cases.
			if (message.GetResponseData().GetResult() == Result.Values.SUCCESS)
			{
				m_Diag.Trace(1, "Updating existing subscription PIN");
				m_SubscriptionRow.PIN = m_SubscriptionRow.NewPIN;
				m_Diag.Trace(1, "Update PIN succcesfully");
			}
			else
			{
				m_SubscriptionRow.NewPIN = GetPIN();
			}
			Data.Instance().Save();
		}
		#endregion

		/// <summary>
		/// Applies the same counter rules as OnRefreshPerfData but without the RPN, and also takes
		/// the handset name into the comment.
		/// </summary>
		public void SavePerfData(uint[] counters, String ppname)
		{
			bool changedData = false;

			try
			{
				if (counters.Length > 29)
				{
					int apStatus = Convert.ToInt32(counters[23]);
					int regStatus = Convert.ToInt32(counters[26] & 0x00ffffff);
					int modelID = Convert.ToInt32(counters[27]);
					int swVersion = Convert.ToInt32(counters[29]);

					if (apStatus != m_SubscriptionRow.APStatus)
					{
						m_SubscriptionRow.APStatus = apStatus;
						changedData = true;
					}
					if (regStatus != m_SubscriptionRow.REGStatus)
					{
						m_SubscriptionRow.REGStatus = regStatus;
						m_Diag.Event(String.Format("new regstatus is {0}", regStatus));
						changedData = true;
					}
					if (modelID != m_SubscriptionRow.PPModelID && m_SubscriptionRow.APStatus == 1)
					{
						m_SubscriptionRow.PPModelID = modelID;
						changedData = true;
					}
					if (swVersion != m_SubscriptionRow.PPSWVersion && m_SubscriptionRow.APStatus == 1)
					{
						m_SubscriptionRow.PPSWVersion = swVersion;
						changedData = true;
					}

					// Check if we should update ppname, only update if empty or existing comment 
					// starts with "["
					if (ppname != m_SubscriptionRow.Comment)
					{
						// "[Desk 1]" or an empty comment is replaced by ppname, while a typed
						// comment such as "Reception" is kept.
						if (m_SubscriptionRow.Comment.StartsWith("[") || m_SubscriptionRow.Comment.Length == 0)
						{
							m_SubscriptionRow.Comment = ppname;
							changedData = true;
						}
					}
				}

				if (changedData)
					Data.Instance().Save();
			}
			catch (Exception e)
			{
				// Exceptions are logged and swallowed, and nothing is saved if one occurs before
				// the Save.
				m_Diag.Exception(e);
			}
		}

		/// <summary>
		/// The DECT systems that PARI and SARI are asked for: RFPI is the host system, AUTONOMOUS
		/// the system that subscriptions are prepared for (pack and go).
		/// </summary>
		public static class CalcRegion
		{
			public const int RFPI = DectSystemCollection.TargetDectSystemId;
			public const int AUTONOMOUS = DectSystemCollection.PrepareDectSystemId;
		}

		#region Status enums
		/// <summary>
		/// Stored in the row as integers. 100 and 101 never come from TranslateStatus and only
		/// appear in RequiredStatus.
		/// </summary>
		public enum Status
		{
			UNKNOWN = 0,
			FREE = 1,
			ALLOCATED = 2,
			ENABLED = 3,
			SUBSCRIBED = 4,
			SUSPENDED = 5,
			BLACK_LISTED = 6,
			SUBSCRIBED_BY_IMPORT = 100,
			CLEARED = 101,
		}
		
		/// <summary>
		/// PRESENT (1) is the literal that the performance-data code compares against.
		/// </summary>
		public enum APStatus
		{
			UNKNOWN = 0,
			PRESENT = 1,
			ABSENT = 2,
		}
		/// <summary>
		/// ABSENT (255) is the default REGStatus written by the constructor, Disable and Remove.
		/// </summary>
		public enum REGStatus
		{
			REGISTERED = 0,
			ERROR = 1,
			ABSENT = 255,
		}
		#endregion

		/// <summary>
		/// One generator is shared by all instances and used only by NextPinValue.
		/// </summary>
		private static RandomNumberGenerator m_PinCode = RandomNumberGenerator.Create();
	}
}
