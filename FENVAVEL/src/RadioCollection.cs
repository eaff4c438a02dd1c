/*
 * Holds the single radio collection over the radio table and keeps it in step with DECT system 1.
 * The constructor and a 30-second timer call Refresh, which requests the board. OnRefresh walks
 * the required-status bitmap, using each index as an RPN: it deletes rows whose bit is clear and
 * adds rows that are missing. For each required radio it then reports a down transition, sends a
 * per-radio refresh and stores the new status. The count methods lock the table and summarize its
 * rows, optionally filtered by branch office through GetRadioViewFilter. NotifyMe lets callers
 * subscribe to row changes and deletions.
 */
using System;
using System.Data;
using System.Net.Sockets;
using System.Globalization;
using System.Timers;
using System.Threading;
using System.Collections;

namespace FENVAVEL
{
	public class RadioCollection
	{
		/// <summary>
		/// 30 * 1000 = 30000 ms between board polls.
		/// </summary>
		private const int REFRESH_INTERVAL = 30 * 1000 ; // In milliseconds
		private static Diag							m_Diag;		
		private DectDataSet.RadioDataTable	m_Radios;
		/// <summary>
		/// Volatile so that the unlocked null check in Instance sees a fully published object.
		/// </summary>
		private static volatile RadioCollection		m_Singleton = null;		// Singleton
		private static object						lockObject = new object(); // Singleton lock
		private System.Timers.Timer m_refreshTimer;
		/// <summary>
		/// Seeded five minutes after construction. ReportRadioDown passes it to
		/// Global.GetNextAlarmTime and sets it to now after each alarm it sends.
		/// </summary>
		private DateTime m_previousAlarmTime;

		private RadioCollection()
		{
			m_Diag = Global.GetDiag();
			m_Radios = Data.Instance().GetRadios();

			m_refreshTimer = new System.Timers.Timer();
			m_refreshTimer.Elapsed+=new ElapsedEventHandler(OnRefreshTimer);
			m_refreshTimer.Interval = REFRESH_INTERVAL;
			m_refreshTimer.Start();

			m_previousAlarmTime = DateTime.Now.AddMinutes(5.0);

			Refresh();
			RefreshBOAddresses();
			// To detect which RPN the user is changing I need till know the actual RPN
			foreach(DectDataSet.RadioRow row in m_Radios)
			{
				// Seeding NewRPN equal to RPN makes IsChangingRPN false for every existing row.
				row.NewRPN = row.RPN;
			}

		}

		public static RadioCollection Instance()
		{
			try
			{
				// Support multithreaded applications through
				// 'Double checked locking pattern' which (once
				// the m_Singleton has been instantiated) avoids
				// locking each time the method is invoked
				if (m_Singleton == null)
				{											
					lock (lockObject)
					{								
						if (m_Singleton == null)
						{
							// If construction throws, the exception is logged and null is
							// returned, and the next call tries again.
							m_Singleton = new RadioCollection();							
						}
					}
				}
			}
			catch(Exception ex) {m_Diag.Exception(ex);}

			return m_Singleton;
		}

		public Radio GetRadio(int rpn)
		{
			DectDataSet.RadioRow radioRow = m_Radios.FindByRPN(rpn);
			
			if(radioRow == null)
			{
				return null;
			}
			
			// A fresh wrapper is built on each call over the same shared row; null means no row
			// has that RPN.
			return new Radio(radioRow);
		}

		private void AddRadio(int rpn)
		{
			// Changed into Trace for PDT log: No need to contaminate FENVAVEL.log with
			// this normal, rather uninteresting event. 
			m_Diag.Trace(0, "RadioCollection.AddRadio, RPN:" + rpn.ToString("X3", CultureInfo.InvariantCulture));

			// New rows are always attached to DECT system 1, the same system GetDectSystem uses.
			DectDataSet.DectSystemRow dectSystemRow = DectSystemCollection.Instance().GetDectSystem(1).GetRow();
			
			//OBS: using rpn as the primary key
			m_Radios.AddRadioRow(rpn,
				false,
				string.Empty,
				string.Empty,
				string.Empty,
				rpn,
				false,
				dectSystemRow,
				string.Empty,
				4,
				0,
				string.Empty
				);
		}

		public int CountTotal()
		{
			lock(m_Radios)
				return m_Radios.Rows.Count;
		}

		public int CountTotal(string selectedBOText)
		{
			int iReturn = 0;

			lock(m_Radios)
			using(System.Data.DataView radioView =  new DataView(m_Radios))
			{
				// An empty filter leaves the view unfiltered, so every current row is counted.
				radioView.RowFilter = GetRadioViewFilter(selectedBOText);

				iReturn = radioView.Count;	
			}

			return iReturn;
		}

		public int CountOperational()
		{
			int iReturn = 0;

			lock(m_Radios)
			foreach(DectDataSet.RadioRow row in m_Radios)
			{
				if(row.Status) iReturn++;
			}

			return iReturn;
		}

		public int CountOperational(string selectedBOText)
		{
			int iReturn = 0;

			lock(m_Radios)
			using(System.Data.DataView radioView =  new DataView(m_Radios))
			{
				string filter = GetRadioViewFilter(selectedBOText);
				radioView.RowFilter = filter.Length > 0 ? filter + " and Status = true" : " Status = true ";		
				iReturn = radioView.Count;		
			}

			return iReturn;

		}

		/// <summary>
		/// Sums the channels beyond 2 for radios with a positive count whose PackageID does not
		/// start with "4900", then halves the sum. For example, radios with 4 and 6 channels give
		/// (2 + 4) / 2 = 3, and the integer division turns a lone 3-channel radio into 0.
		/// </summary>
		public int CountUsed2ChannelUpgrades()
		{
			int iReturn =0;
			lock(m_Radios)
			foreach(DectDataSet.RadioRow row in m_Radios)
			{
				if(!row.IsNofChannelsNull() && (!row.PackageID.StartsWith("4900")) && (row.NofChannels > 0))
					iReturn = iReturn + row.NofChannels -2;
			}
			return iReturn/2;
		}

		/// <summary>
		/// Same sum without the positive-count test and without halving, so a 0-channel row adds
		/// -2; for example, rows with 4 and 0 channels give 2 - 2 = 0.
		/// </summary>
		public int CountUsedBranchOfficeDAPs()
		{
			int iReturn =0;
			lock(m_Radios)
			foreach(DectDataSet.RadioRow row in m_Radios)
			{
				if(!row.IsNofChannelsNull() && (!row.PackageID.StartsWith("4900")))
					iReturn = iReturn + row.NofChannels -2;
			}
			return iReturn;
		}
		
		/// <summary>
		/// The same sum as CountUsedBranchOfficeDAPs, halved with integer division.
		/// </summary>
		public int CountUsedChannels()
		{
			int iReturn =0;
			lock(m_Radios)
			foreach(DectDataSet.RadioRow row in m_Radios)
			{
				if(!row.IsNofChannelsNull() && (!row.PackageID.StartsWith("4900")))
					iReturn = iReturn + row.NofChannels -2;
			}
			return iReturn/2;
		}

		public DectSystem GetDectSystem()
		{
			return DectSystemCollection.Instance().GetDectSystem(1);
		}
		
		public void OnRefreshTimer(object sender, System.Timers.ElapsedEventArgs eventArgs)
		{
			DateTime timer = DateTime.Now;
			// With a 30-second interval this matches one or two ticks in minute 0 of each hour,
			// which gives a roughly hourly event.
			if (timer.Minute == 0)
			{
				string strEvent = "RadioCollection_OnRefreshTimer: Run Timer " + timer.ToString();
				m_Diag.Event(strEvent);
			}
			Refresh();
		}

		public void Refresh()
		{
			Result.ResultDelegate resultDelegate = new Result.ResultDelegate(OnRefresh);
			
			ProtocolMessage message = new ProtocolMessage(resultDelegate, GetDectSystem().GetIPEndPoint());
			message.GetBoard();
		}

		public void OnRefresh(ProtocolMessage message)
		{
			// Changed into Trace for PDT log: No need to contaminate FENVAVEL.log with
			// this normal, rather uninteresting event. 
			m_Diag.Trace(0, "RadioCollection.OnRefresh");
			
			BitArray requiredStatusMap = message.GetResponseData().GetRequiredStatusMap();
			// A null map leaves the table untouched.
			if(requiredStatusMap != null)
			{
				BitArray actualStatusMap = message.GetResponseData().GetActualStatusMap();
				lock(m_Radios)
				for(int i = 0, stop = requiredStatusMap.Count; i < stop; i++)
				{
					DectDataSet.RadioRow radioRow =  m_Radios.FindByRPN(i);
					
					if(!requiredStatusMap[i])
					{
						if(radioRow != null)
						{
							// Delete marks the row for removal, which raises RowDeleted for the
							// subscribers registered through NotifyMe.
							radioRow.Delete();

							// Changed into Trace for PDT log: No need to contaminate FENVAVEL.log with
							// this normal, rather uninteresting event. 
							string evHdr = "RadioCollection.OnRefresh, Deleted:" + i.ToString("X3");
							m_Diag.Trace(0, evHdr);

						}
					}
					else
					{

						if(radioRow == null)
						{
							AddRadio(i);

							// The lookup is repeated so the rest of the loop works on the newly
							// added row.
							radioRow = m_Radios.FindByRPN(i);
						}

						Radio radio = new Radio(radioRow);
						// This runs before UpdateStatus, so radio.GetStatus() still holds the
						// previous poll's status, which is how a change from up to down is
						// detected.
						ReportRadioDown(radio, requiredStatusMap[i], actualStatusMap[i]);
						// Sends one per-radio request for every required radio on every poll.
						radio.Refresh();

						radio.UpdateStatus(requiredStatusMap[i], actualStatusMap[i]);
					}

				}

				PerformanceDebugTrace.Instance().ResendStartLogging();
			}
		}

		private void ReportRadioDown(Radio radio, bool requiredStatus, bool actualStatus)
		{
			try
			{
				// Only the poll that sees the change from up to down can raise an alarm. After
				// UpdateStatus stores the down status, later polls for that radio skip this block.
				if(requiredStatus == true && actualStatus == false && radio.GetStatus() == true && Global.AlarmNotificationEnabled())
				{
					DateTime nextAlarmTime = Global.GetNextAlarmTime(m_previousAlarmTime);
					string occupationText = String.Empty;
					if(DateTime.Now>=nextAlarmTime)
					{
						occupationText = String.Format(CultureInfo.InvariantCulture,"DAP not working: RPN-{0:X3} comment = {1} IP address = {2} time = {3} {4}",radio.GetRPN(),radio.Comment,radio.IPAddressAsString,DateTime.Now.ToLongDateString(),DateTime.Now.ToLongTimeString());
						Global.SendAlarmNotification("DAP failure", occupationText, Global.AlarmEventIds.DapFailure);
						m_previousAlarmTime = DateTime.Now; // Set time to now 
					}
					else 
					{
						// While still inside the reaction time the failure is only traced, and
						// m_previousAlarmTime is left unchanged.
						occupationText = String.Format(CultureInfo.InvariantCulture,"PerformanceAnalysis.ReportOccupation, still in reaction time until {0} {1}",nextAlarmTime.ToLongDateString(),nextAlarmTime.ToLongTimeString());
						m_Diag.Trace(4,occupationText);
					}
				}
			}
			catch (Exception exc)
			{
				m_Diag.Exception(exc);
			}
		}
		
		public void RebootAll(Result.ResultDelegate resultDelegate)
		{
			ProtocolMessage message = new ProtocolMessage(resultDelegate, this.GetDectSystem().GetIPEndPoint());
			message.RebootAllRadios();
		}

		public void ImportRPNs(Result.ResultDelegate resultDelegate)
		{
			lock(m_Radios)
				this.m_Radios.Clear();
			ProtocolMessage message = new ProtocolMessage(resultDelegate, this.GetDectSystem().GetIPEndPoint());
			message.ImportRPNs();
		}

		public void NotifyMe(DataRowChangeEventHandler notification)
		{
			// Both changes and deletions go to the same handler. Removing the handler matches by
			// target and method, so UnNotifyMe works with an equal new delegate.
			this.m_Radios.RowChanged += notification;
			this.m_Radios.RowDeleted += notification;
		}

		public void UnNotifyMe(DataRowChangeEventHandler notification)
		{
			this.m_Radios.RowChanged -= notification;
			this.m_Radios.RowDeleted -= notification;
		}

		private void RefreshBOAddresses()
		{
			foreach(DectDataSet.RadioRow row in m_Radios)
			{
				Radio radio = new Radio(row);
				radio.RefreshBOAddress();
			}
		}

		public static string GetRadioViewFilter(string selectedText)
		{
			String filter = string.Empty;
			String strBOAddress =string.Empty;

			// Check if this is the All entry
			if(selectedText.LastIndexOf("(", StringComparison.InvariantCultureIgnoreCase) > 0 && selectedText.LastIndexOf(")", StringComparison.InvariantCultureIgnoreCase) > 0)
				strBOAddress = selectedText.Substring(selectedText.LastIndexOf("(", StringComparison.InvariantCultureIgnoreCase)+1,(selectedText.Length-selectedText.LastIndexOf("(", StringComparison.InvariantCultureIgnoreCase)-2));

			if(strBOAddress.Length>0)
				filter = String.Format(" BOAddress = '{0}'",strBOAddress.Replace("'", "''"));

			return filter;
		}

	}
}
