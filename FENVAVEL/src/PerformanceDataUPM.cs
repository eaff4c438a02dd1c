/*
 * Walks terminal statistics one object at a time and collects them into a PerfUPMDataSet that can
 * be written as XML. Request builds the skeleton rows and asks for the first terminal's
 * statistics. OnGetTermStatistics stores that terminal's values in fields and requests its
 * subscription, and OnGetSubscriptionByObjectId records them and requests the next terminal. Each
 * step sends exactly one request, so the shared fields hold one terminal's data at a time. The
 * chain runs until a non-NoError result or an exception sets m_isFinished, which Retrieve polls.
 */
using System;
using System.Threading;
using System.IO;
using System.Net;
using System.Data;

namespace FENVAVEL
{
	public class PerformanceDataUPM
	{
		private PerfUPMDataSet m_UPMDataSet;

		protected Diag m_Diag;
		private IPEndPoint m_dectSystemEndPoint;

		/// <summary>
		/// Set false by Request and set true only when a callback gets a non-NoError result or
		/// throws; this is the only way the walk ends.
		/// </summary>
		private bool m_isFinished;
		/// <summary>
		/// These four fields carry the latest term-stat response into OnGetSubscriptionByObjectId.
		/// </summary>
		private string m_dateAndTime;
		private string m_counters;
		private ushort m_objectID;
		private uint[] m_countersArray;

		public PerformanceDataUPM()
		{
			m_Diag = Global.GetDiag();
			m_UPMDataSet = new PerfUPMDataSet();
		}

		public bool Retrieve(IPEndPoint dectSystemEndPoint) 
		{
			string method = "PerformanceDataUPM.Retrieve";
			m_Diag.Trace(Diag.Levels.Entry, method);

			// Locking on the type object serializes Retrieve across all instances in the process.
			lock(typeof(PerformanceDataUPM))
			{
				Request(dectSystemEndPoint);

				// The body runs at most 31 times, about 31 s, and leaves early once m_isFinished
				// is set.
				int count = 0;
				do
				{
					Thread.Sleep(1000);
					if(IsDataComplete())
					{
						break;
					}
				}
				while(count++ < 30);
			}
			// Returns false if the walk has not finished within the wait.
			return IsDataComplete();
		}

		public void Request(IPEndPoint dectSystemEndPoint) 
		{
			m_dectSystemEndPoint = dectSystemEndPoint;
			m_UPMDataSet.Clear();
			m_isFinished = false;
			GetFirstTermStatistics();
		}

		public bool IsDataComplete() 
		{
			return m_isFinished;
		}

		private void GetFirstTermStatistics()
		{
			m_Diag.Trace(Diag.Levels.Entry, "PerformanceDataUPM.GetFirstTermStatistics");
			m_UPMDataSet.Clear();
			DectManagement objectProperties = new DectManagement(false);
			string systemId = objectProperties.GetPari(1).ToString("X");
			
			// Creates the single file, header and data rows that the callbacks reach as index 0.
			m_UPMDataSet.file.AddfileRow();
			m_UPMDataSet.header.AddheaderRow(m_UPMDataSet.file[0]);
			m_UPMDataSet.systeminfo.AddsysteminfoRow(systemId, m_UPMDataSet.header[0]);
			m_UPMDataSet.boardinfo.AddboardinfoRow(0, m_UPMDataSet.header[0]);
			m_UPMDataSet.package.AddpackageRow("49000000", m_UPMDataSet.header[0]);
			m_UPMDataSet.data.AdddataRow(m_UPMDataSet.file[0]);

			Result.ResultDelegate resultDelegate = new Result.ResultDelegate(OnGetTermStatistics);
			ProtocolMessage protocolMessage = new ProtocolMessage(resultDelegate, m_dectSystemEndPoint);
			protocolMessage.GetFirstTermStatData();
		}

		public void OnGetTermStatistics(ProtocolMessage protocolMessage)
		{
			string message = "PerformanceDataUPM.OnGetTermStatistics, result:" + protocolMessage.GetResponseData().GetResult().ToString();
			m_Diag.Trace(Diag.Levels.Entry, message);
			try
			{
				// Any result other than NoError ends the walk here.
				if(protocolMessage.GetResponseData().GetResult() == Result.Values.NoError)
				{
					m_dateAndTime = GeneralFunctions.GetDateAndTime(protocolMessage.GetResponseData().GetTermStatDateTime());
					byte nrOfCounters=0;
					m_countersArray = protocolMessage.GetResponseData().GetTermStatCounters(out nrOfCounters);
					m_counters = GetCounters(m_countersArray, nrOfCounters, ",");				
					m_objectID = protocolMessage.GetResponseData().GetTermStatObjectId();
					// The walk continues in OnGetSubscriptionByObjectId once the subscription
					// reply arrives.
					GetSubscriptionByObjectId(m_objectID);
				}
				else
				{
					m_isFinished = true;
				}
			}
			catch (Exception exc)
			{
				m_Diag.Exception(exc);
				m_isFinished = true;
			}
		}

		private void GetSubscriptionByObjectId(ushort objectId)
		{
			Result.ResultDelegate resultDelegate = new Result.ResultDelegate(OnGetSubscriptionByObjectId);
			ProtocolMessage protocolMessage = new ProtocolMessage(resultDelegate, m_dectSystemEndPoint);
			protocolMessage.GetSubscriptionByObjectId(objectId);
		}

		public void OnGetSubscriptionByObjectId(ProtocolMessage protocolMessage)
		{
			string message = "PerformanceDataUPM.OnGetSubscriptionByObjectId, result:" + protocolMessage.GetResponseData().GetResult().ToString();
			m_Diag.Trace(Diag.Levels.Entry, message);
			try
			{
				if(protocolMessage.GetResponseData().GetResult() == Result.Values.NoError)
				{
					string IPUI = protocolMessage.GetResponseData().GetSubscriptionIpui();
					string DNR = protocolMessage.GetResponseData().GetSubscriptionDnr();
					string PPName = protocolMessage.GetResponseData().GetSubscriptionPpName();
					// An empty DNR adds no row and touches no subscription, but the walk still
					// moves on to the next object.
					if(DNR.Length != 0)
					{
						// The stored id is the object id plus one, computed as an int, so 4
						// becomes 5 and 65535 becomes 65536.
						m_UPMDataSet.ppstat.AddppstatRow(m_objectID+1, m_dateAndTime, IPUI, DNR, m_counters, m_UPMDataSet.data[0]);
						Subscription subscription = SubscriptionCollection.Instance().GetSubscription(DNR);
						// A subscription is created only if none exists and none is being
						// prepared; if one is being prepared, subscription stays null here and its
						// data is not stored.
						if(subscription == null && !SubscriptionCollection.Instance().IsSubscriptionPrepared(DNR))
						{
							SubscriptionCollection.Instance().CreateSubscription(DNR, 1);
							subscription = SubscriptionCollection.Instance().GetSubscription(DNR);
							// A newly created subscription is refreshed before its performance
							// data is saved.
							subscription.Refresh();
						}
						if(subscription != null)
						{
							subscription.SavePerfData(m_countersArray, PPName);
						}
					}

					// Asks for the object after m_objectID, and the reply is handled by
					// OnGetTermStatistics, which closes the loop.
					GetNextTermStatistics(m_objectID);
				}
				else
				{
					m_isFinished = true;
				}
			}
			catch (Exception exc)
			{
				m_Diag.Exception(exc);
				m_isFinished = true;
			}
		}

		private void GetNextTermStatistics(ushort objectId)
		{
			const string METHOD = "PerformanceDataUPM.GetNextTermStatistics";
			m_Diag.Trace(Diag.Levels.Entry, METHOD);

			Result.ResultDelegate resultDelegate = new Result.ResultDelegate(OnGetTermStatistics);
			ProtocolMessage protocolMessage = new ProtocolMessage(resultDelegate, m_dectSystemEndPoint);
			protocolMessage.GetNextTermStatData(objectId);
		}

		/// <summary>
		/// Joins the first length values with the separator, so {3, 7, 9} with length 2 and ","
		/// gives "3,7", and length 0 gives "". The length must not exceed counters.Length, or the
		/// indexing throws.
		/// </summary>
		private static string GetCounters(uint[] counters, byte length, string separator)
		{
			string result="";
			for(byte index=0;index<length;index++)
			{
				if(index != 0)
				{
					result += separator;
				}
				result += counters[index].ToString();
			}
			return result;
		}

		public void Save(Stream outputStream)
		{
			// IgnoreSchema writes only the row data, with no inline XML schema.
			m_UPMDataSet.WriteXml(outputStream, XmlWriteMode.IgnoreSchema);
		}

		public void SaveAs(string fileName)
		{
			m_UPMDataSet.WriteXml(fileName, XmlWriteMode.IgnoreSchema);
		}
	}
}
