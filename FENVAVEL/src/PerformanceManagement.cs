/*
 * Front end for performance data: it retrieves and saves EPM and UPM data and drives the shared
 * PerformanceDebugTrace singleton. Start and stop block the calling thread, polling in 500 ms
 * steps until a start response arrives or the trace's stop timer has closed the files. An
 * unsolicited performance event that arrives while no trace runs starts a new trace.
 */
using System.Xml.Serialization;
using System.IO;
using System.Threading;

namespace FENVAVEL
{
	/// <summary>
	/// Summary description for PerformanceManagement.
	/// </summary>
	public class PerformanceManagement
	{
		private PerformanceDataEPM m_EPM;
		private PerformanceDataUPM m_UPM;
		private PerformanceDebugTrace m_DebugTrace;

		protected Diag m_Diag = null;


		public PerformanceManagement()
		{
			m_Diag = Global.GetDiag();
			m_Diag.Trace(DiagLevel.FUNCTIONS, "PerformanceManagement.PerformanceManagement");

			m_EPM				= new PerformanceDataEPM();
			m_UPM				= new PerformanceDataUPM();
			m_DebugTrace		= PerformanceDebugTrace.Instance();

			// Register for unsolicited perf events
			ResponseData.m_UnsolicitedPerfEventDelegate = new Result.ResultResponseDataDelegate(OnUnsolicitedPerfEvent);
		}	

		public bool RetrieveEPMData()
		{
			// Both retrievals target DECT system 1 from GetDectSystem.
			return m_EPM.Retrieve(this.GetDectSystem().GetIPEndPoint(), Data.Instance().GetDAPMulticastEndPoint());
		}

		public bool RetrieveUPMData()
		{
			return m_UPM.Retrieve(this.GetDectSystem().GetIPEndPoint());
		}

		/// <summary>
		/// Waits up to 11 × 500 ms = 5.5 s for the first start response, then returns true either
		/// way. Start failures surface as exceptions, not as false.
		/// </summary>
		public bool StartDebugTrace()
		{
			string traceStr = "PerformanceManagement.StartDebugTrace";
			m_Diag.Trace(DiagLevel.FUNCTIONS, traceStr);

			if (m_DebugTrace.Start(this.GetDectSystem().GetIPEndPoint(), Data.Instance().GetDAPMulticastEndPoint()))
			{
				int i = 0;
				do
				{
					System.Threading.Thread.Sleep(500);
					if (m_DebugTrace.IsResponseReceived())
					{
						break;
					}
				}
				while (i++ < 10);
			}
			return true;
		}


		public void StopDebugTrace()
		{
			// For the moment just forget about the responses
			m_DebugTrace.Stop();

			// Ends only when IsRunning turns false, which happens after the stop timer closes the
			// files.
			do 
			{
				System.Threading.Thread.Sleep(500);
			} 
			while (m_DebugTrace.IsRunning());
		}

		public void SaveTraceFiles()
		{
			m_DebugTrace.SaveTraceFiles();
		}

		public bool IsDebugTraceRunning()
		{
			return m_DebugTrace.IsRunning();
		}

		public bool SaveVisibility()
		{
			return PerformanceCounterRetrieval.Instance().SaveVisibility();
		}

		private DectSystem GetDectSystem()
		{
			return DectSystemCollection.Instance().GetDectSystem(1);
		}
		
		public void SaveEPM(System.IO.Stream outputStream)
		{
			m_EPM.Save(outputStream);
		}

		public void SaveUPM(System.IO.Stream outputStream)
		{
			m_UPM.Save(outputStream);
		}

		/// <summary>
		/// Calls StartDebugTrace directly, so this handler blocks for up to 5.5 s, and any
		/// exception from Start propagates to the caller.
		/// </summary>
		private void OnUnsolicitedPerfEvent(ResponseData responseData)
		{
			if (!m_DebugTrace.IsRunning())
			{
				// This will only happen sporadically.
				m_Diag.Trace(DiagLevel.FUNCTIONS, "Unsolicited PERF message received (DAP trace still active)");
				// Restart the debugTrace 
				this.StartDebugTrace();
			}
		}
	}
}
