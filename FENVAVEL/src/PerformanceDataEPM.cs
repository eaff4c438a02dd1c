/*
 * Collects one snapshot of EPM performance data into a PerfEPMDataSet and writes it out as XML.
 * Retrieve locks on the class type, calls Request, polls IsDataComplete and then calls EndRequest.
 * Request clears the data set and has GetBoardStatistics build the skeleton rows and send a board
 * request to the system endpoint. It then sends the radio statistics and channel occupation
 * requests to the multicast endpoint. Responses arrive through the On* callbacks, each adding rows
 * under the skeleton's first rows, so the skeleton must exist before any response is handled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Net;
using System.Data;

namespace FENVAVEL
{
	public class PerformanceDataEPM
	{
		protected Diag m_Diag;
		/// <summary>
		/// Kept after GetRadioChannelOccupation so EndRequest can call Remove on it; it stays null
		/// until Request has run.
		/// </summary>
		protected ProtocolEventMessage m_EPMRadioChannelOccupationMessage;
		protected ProtocolEventMessage m_EPMRadioStatisticsMessage;
		private PerfEPMDataSet m_EPMDataSet;
		/// <summary>
		/// Both endpoints are set by Request: the board request goes to m_dectSystemEndPoint, and
		/// the two radio requests go to m_multicastEndPoint.
		/// </summary>
		private IPEndPoint m_dectSystemEndPoint;
		private IPEndPoint m_multicastEndPoint;

		public PerformanceDataEPM()
		{
			m_Diag = Global.GetDiag();
			m_EPMDataSet = new PerfEPMDataSet();
		}

		public PerfEPMDataSet DataSet
		{
			get
			{
				return m_EPMDataSet;
			}
		}

		private void GetBoardStatistics()
		{
			const string method = "PerformanceDataEPM.GetBoardStatistics";
			m_Diag.Trace(Diag.Levels.Entry, method);

			DectManagement objectProperties = new DectManagement(false);
			// The system id is the GetPari(1) value formatted as upper-case hex, so 255 becomes
			// "FF".
			string systemId = objectProperties.GetPari(1).ToString("X");

			// Adds exactly one row per table, and the callbacks reach them as index 0 (file[0],
			// header[0], data[0], rfpinfo[0], rfpchanocc[0]), which relies on Request having
			// cleared the data set first.
			m_EPMDataSet.file.AddfileRow();
			m_EPMDataSet.header.AddheaderRow(m_EPMDataSet.file[0]);
			m_EPMDataSet.systeminfo.AddsysteminfoRow(systemId, m_EPMDataSet.header[0] );
			m_EPMDataSet.boardinfo.AddboardinfoRow(0, m_EPMDataSet.header[0] );
			m_EPMDataSet.package.AddpackageRow("49000000", m_EPMDataSet.header[0] );
			m_EPMDataSet.data.AdddataRow( m_EPMDataSet.file[0] );
			m_EPMDataSet.rfpinfo.AddrfpinfoRow( m_EPMDataSet.data[0] );
			m_EPMDataSet.rfpchanocc.AddrfpchanoccRow( m_EPMDataSet.data[0] );

			// The reply is handled by OnGetBoardStatistics, which adds a boardstat row under
			// data[0].
			Result.ResultDelegate resultDelegate = new Result.ResultDelegate(OnGetBoardStatistics);
			ProtocolMessage protocolMessage = new ProtocolMessage(resultDelegate, m_dectSystemEndPoint);
			protocolMessage.GetBoardStatistics();
		}

		private void GetRadioChannelOccupation()
		{
			const string method = "PerformanceDataEPM.GetRadioChannelOccupation";
			m_Diag.Trace(Diag.Levels.Entry, method);

			Result.ResultResponseDataDelegate resultDelegate = new Result.ResultResponseDataDelegate(OnGetRadioChannelOccupation);
			m_EPMRadioChannelOccupationMessage = new ProtocolEventMessage(resultDelegate, m_multicastEndPoint);
			m_EPMRadioChannelOccupationMessage.GetRadioChannelOccupation();
		}

		private void GetRadioStatistics()
		{
			const string method = "PerformanceDataEPM.GetRadioStatistics";
			m_Diag.Trace(Diag.Levels.Entry, method);

			Result.ResultResponseDataDelegate resultDelegate = new Result.ResultResponseDataDelegate(OnGetRadioStatistics);
			m_EPMRadioStatisticsMessage = new ProtocolEventMessage(resultDelegate, m_multicastEndPoint);
			m_EPMRadioStatisticsMessage.GetRadioStatistics();
		}

		public void EndRequest()
		{
			// Both messages are created by Request, so this must only be called after Request.
			m_EPMRadioChannelOccupationMessage.Remove();
			m_EPMRadioStatisticsMessage.Remove();
		}

		public bool IsDataComplete()
		{
			int cnt = RadioCollection.Instance().CountOperational();
			// Complete means one rfpstat and one rfpchocc row per operational radio; with zero
			// operational radios this holds at once.
			return ((m_EPMDataSet.rfpstat.Count == (int)cnt)&&(m_EPMDataSet.rfpchocc.Count == (int)cnt));
		}

		public void OnGetBoardStatistics(ProtocolMessage protocolMessage)
		{
			string message = "PerformanceDataEPM.OnGetBoardStatistics, result:" + protocolMessage.GetResponseData().GetResult().ToString();
			m_Diag.Trace(Diag.Levels.Entry, message);
			// The result code is not checked here; any exception while reading the response is
			// logged and no boardstat row is added.
			try
			{
				string dateAndTime = GeneralFunctions.GetDateAndTime(protocolMessage.GetResponseData().GetBoardStatisticsDateTime());
				byte nrOfCounters=0;
				uint[] countersArray = protocolMessage.GetResponseData().GetBoardStatisticsCounters(out nrOfCounters);
				// Joins the first nrOfCounters values with commas, so {3, 7, 9} with a count of 3
				// becomes "3,7,9".
				string counters = GeneralFunctions.GetCounters(countersArray, nrOfCounters, ",");				
				m_EPMDataSet.boardstat.AddboardstatRow( dateAndTime, counters, m_EPMDataSet.data[0] );
			}
			catch (Exception exc)
			{
				m_Diag.Exception(exc);
			}
		}

		public void OnGetRadioChannelOccupation(ResponseData responseData)
		{
			string message = "PerformanceDataEPM.OnGetRadioChannelOccupation, result:" + responseData.GetResult().ToString();
			m_Diag.Trace(Diag.Levels.Entry, message);
			// A response with any other result adds no row, so that radio does not count toward
			// IsDataComplete.
			if (responseData.GetResult() == Result.Values.NoError)
			{
				string dateAndTime = GeneralFunctions.GetDateAndTime(responseData.GetRadioChannelOccupationDateTime());
				byte nrOfCounters = 0;
				byte nrOfSlots = 0;
				uint[] counters = responseData.GetRadioChannelOccupationCounters(out nrOfCounters);
				uint[] countersRelay = responseData.GetRadioChannelOccupationRelay(out nrOfSlots);
				int rfpId = responseData.GetRadioChannelOccupationRfpId();
				// The row is keyed by the radio id in hex and holds the comma-joined counters and
				// relay slots, attached under rfpchanocc[0].
				m_EPMDataSet.rfpchocc.AddrfpchoccRow(rfpId.ToString("X"), dateAndTime, GeneralFunctions.GetCounters(counters, nrOfCounters, ","), GeneralFunctions.GetCounters(countersRelay, nrOfSlots, ","), m_EPMDataSet.rfpchanocc[0]);
			}
		}

		public void OnGetRadioStatistics(ResponseData responseData)
		{
			string message = "PerformanceDataEPM.OnGetRadioStatistics, result:" + responseData.GetResult().ToString();
			m_Diag.Trace(Diag.Levels.Entry, message);
			if (responseData.GetResult() == Result.Values.NoError)
			{
				string dateAndTime = GeneralFunctions.GetDateAndTime(responseData.GetRadioStatisticsDateTime());
				byte nrOfCounters=0;
				uint[] counters = responseData.GetRadioStatisticsCounters(out nrOfCounters);
				ushort rfpId = responseData.GetRadioStatisticsRfpId();
				// The row is attached under rfpinfo[0], and each such row counts toward
				// IsDataComplete.
				m_EPMDataSet.rfpstat.AddrfpstatRow(rfpId.ToString("X"), dateAndTime, GeneralFunctions.GetCounters(counters, nrOfCounters, ","), m_EPMDataSet.rfpinfo[0]);
			}
		}

		public void Request(IPEndPoint dectSystemEndPoint, IPEndPoint multicastEndPoint)
		{
			m_dectSystemEndPoint = dectSystemEndPoint;
			m_multicastEndPoint = multicastEndPoint;

			// Clearing drops the rows of a previous request, so the index-0 lookups and the row
			// counts in IsDataComplete refer only to this request.
			m_EPMDataSet.Clear();

			// GetBoardStatistics must run first because it creates the rfpinfo and rfpchanocc rows
			// that the radio callbacks attach to.
			GetBoardStatistics();
			GetRadioStatistics();
			// Waits 200 ms after sending the radio statistics request before sending the channel
			// occupation request.
			Thread.Sleep(200); 
			GetRadioChannelOccupation();
		}

		public bool Retrieve(IPEndPoint dectSystemEndPoint, IPEndPoint multicastEndPoint)
		{
			const string METHOD = "PerformanceDataEPM.Retrieve";
			m_Diag.Trace(Diag.Levels.Entry, METHOD);

			// Locking on the type object serializes Retrieve across every instance of this class
			// in the process.
			lock(typeof(PerformanceDataEPM))
			{
				Request(dectSystemEndPoint, multicastEndPoint);

				// The loop condition count++ < 10 is checked after each pass, so the body runs at
				// most 11 times, about 5.5 s of waiting, and it leaves early once the data is
				// complete.
				int count = 0;
				do
				{
					Thread.Sleep(500);
					if(IsDataComplete())
					{
						break;
					}
				}
				while(count++ < 10);

				// Runs whether or not the data became complete.
				EndRequest();
			}
			return IsDataComplete();
		}

		public void Save(Stream outputStream)
		{
			// IgnoreSchema writes only the row data, with no inline XML schema.
			m_EPMDataSet.WriteXml(outputStream, XmlWriteMode.IgnoreSchema);
		}

		public void SaveAs(string fileName)
		{
			m_EPMDataSet.WriteXml(fileName, XmlWriteMode.IgnoreSchema);
		}
	}
}
