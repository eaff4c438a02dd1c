/*
 * Records performance-trace data from the radios and the DECT system into text files under the
 * data directory's PM folder, with one file each for TBC, MBC, terminal, sync and generic data.
 * Start opens the TBC, MBC, terminal and sync files in append mode and sends a start-logging
 * command to two endpoints: the radio multicast group and the DECT system. Replies and log
 * indications come back through the two callbacks, which count start responses and route each
 * record to its file. Stop sends stop commands and arms a one-shot timer that later releases the
 * message objects and closes the files. Separate static and instance helpers rename finished files
 * with a timestamp and purge old ones.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Configuration;
using System.Xml.Serialization;
using System.Timers; 

namespace FENVAVEL
{
	/// <summary>
	/// Summary description for PerformanceDebugTrace.
	/// </summary>
	public class PerformanceDebugTrace
	{
		protected const string SPACE					= " ";
		public const string PERF_TRACE_FOLDER			= "PM";
		public const string DATETIME_FORMAT				= "yyyy-MM-dd HH.mm.ss";
		/// <summary>
		/// 10 × 1024 × 1024 = 10485760 bytes; the generic file is rotated once it reaches this
		/// size.
		/// </summary>
		public const int MAX_FILE_SIZE					= 1024 * 1024 * 10;		// 10 MB
		/// <summary>
		/// Generic record type whose payload is written as ASCII text instead of hex bytes.
		/// </summary>
		public const int PM_DATA_ASCII					= 6;
		/// <summary>
		/// Set by the radio-collection handler while logging runs; ResendStartLogging consumes it
		/// and clears it.
		/// </summary>
		private bool m_resendStartLog;


		/// <summary>
		/// Volatile, so the unlocked null check in Instance sees a fully constructed object.
		/// </summary>
		private static volatile PerformanceDebugTrace m_Singleton;
		protected TBCFile	m_TbcFile;
		protected MBCFile	m_MbcFile;
		protected TermFile	m_TermFile;
		protected GenFile	m_GenFile;
		protected SyncFile	m_SyncFile;

		/// <summary>
		/// Start resets both counters; the start-response callbacks increment them and
		/// IsResponseReceived reads them.
		/// </summary>
		protected int				m_nrOfStartedLoggingObjects;
		protected int				m_nrOfFailedLoggingObjects;
		protected Diag				m_Diag = null;
		/// <summary>
		/// Both endpoints stay null until the first Start; Stop uses that to skip when logging was
		/// never started.
		/// </summary>
		private System.Net.IPEndPoint		m_dectSystemEndPoint  = null;
		private System.Net.IPEndPoint		m_multicastEndPoint = null;

		protected ProtocolEventMessage m_ProtocolEventMessageStopLoggingRadios = null;
		protected ProtocolEventMessage m_ProtocolEventMessageRadios = null;
		protected ProtocolEventMessage m_ProtocolEventMessageDDS = null;
		/// <summary>
		/// Milliseconds that Stop waits before OnStopTimeOut tears logging down.
		/// </summary>
		protected double STOP_LOGGING_INTERVAL = 1500;
		

		/// <summary>
		/// Static and replaced on each Stop; it fires once because AutoReset is off.
		/// </summary>
		private static System.Timers.Timer m_TimeOutForStop = null;

		/// <summary>
		/// Private so that Instance is the only creator; the handlers registered here stay tied to
		/// the single instance.
		/// </summary>
		private PerformanceDebugTrace()
		{
			m_Diag = Global.GetDiag();
			m_Diag.Trace(DiagLevel.FUNCTIONS, "PerformanceDebugTrace.PerformanceDebugTrace");

	
			// Register for RadioCollection change notifications
			System.Data.DataRowChangeEventHandler myDataRowChangeEventHandler = new System.Data.DataRowChangeEventHandler(OnRadioCollectionNotify);
			RadioCollection.Instance().NotifyMe(myDataRowChangeEventHandler);

			// Register for generic performance data events
			ResponseData.m_genPerfDataDelegate = new Result.ResultResponseDataDelegate(OnLogGenPerfData);

				
			m_resendStartLog = false;
		}

		/// <summary>
		/// Double-checked locking: the second null check inside the lock stops two racing threads
		/// from each building an instance.
		/// </summary>
		public static PerformanceDebugTrace Instance()
		{
			if (m_Singleton == null)
			{
				lock(typeof(PerformanceDebugTrace))
				{
					if (m_Singleton == null)
					{
						m_Singleton = new PerformanceDebugTrace();
					}
				}
			}
			return m_Singleton;
		}

		/// <summary>
		/// Returns false until Start has created all four file objects, then true while at least
		/// one of them is open. The generic file is not counted.
		/// </summary>
		public bool IsRunning()
		{
			lock (this)
			{
				if (m_TbcFile == null || m_MbcFile == null || m_TermFile == null || m_SyncFile == null)
				{
					return false;
				}
				return (m_TbcFile.IsOpen || m_MbcFile.IsOpen || m_TermFile.IsOpen || m_SyncFile.IsOpen);
			}
		}

		/// <summary>
		/// Throws if logging is already running. File open failures do not throw: TxtFile.Open logs
		/// them and leaves that file closed. The method returns true only if both start commands
		/// were sent.
		/// </summary>
		public bool Start(IPEndPoint dectSystemEndPoint, IPEndPoint multicastEndPoint)
		{
			string traceStr = "PerformanceDebugTrace.Start";
			m_Diag.Trace(DiagLevel.FUNCTIONS, traceStr);

			lock (this)
			{
				// IsRunning takes the same lock again; Monitor locks are re-entrant, so this does
				// not block.
				if (IsRunning())
				{
					throw new Exception("Logging was already started");
				}
                m_dectSystemEndPoint = dectSystemEndPoint;
                m_multicastEndPoint  = multicastEndPoint;
            

				try
				{
					m_TbcFile  = new TBCFile();
					m_MbcFile  = new MBCFile();
					m_TermFile = new TermFile();
					m_SyncFile = new SyncFile();

					m_TbcFile.Open(true);
					m_MbcFile.Open(true);
					m_TermFile.Open(true);
					m_SyncFile.Open(true);

					// Counters are reset before the commands go out so responses from an earlier
					// run are not counted.
					m_nrOfFailedLoggingObjects = 0;
					m_nrOfStartedLoggingObjects = 0;

					Result.ResultResponseDataDelegate d = new Result.ResultResponseDataDelegate(OnRadioDebugTraceData);
					// Radio replies arrive on the multicast endpoint and go to
					// OnRadioDebugTraceData; the DDS object below uses the DECT system endpoint
					// and OnDdsDebugTraceData.
					m_ProtocolEventMessageRadios = new ProtocolEventMessage(d, m_multicastEndPoint);
					m_ProtocolEventMessageRadios.StartTermTBCLogging();


					Result.ResultResponseDataDelegate e = new Result.ResultResponseDataDelegate(OnDdsDebugTraceData);
					m_ProtocolEventMessageDDS = new ProtocolEventMessage(e, m_dectSystemEndPoint);
					m_ProtocolEventMessageDDS.StartTermTBCLogging();

					traceStr = "PerformanceDebugTrace.Start, STARTED";
					m_Diag.Event(traceStr);
				}
				catch(Exception e)
				{
					// Closing the files sets IsRunning back to false, so a later Start is allowed.
					m_TbcFile.Close();
					m_MbcFile.Close();
					m_TermFile.Close();
					m_SyncFile.Close();

					m_Diag.Exception(e);
					throw;
				}
			}
			return true;
		}

		/// <summary>
		/// Only acts when the flag was raised by OnRadioCollectionNotify; it sends the start
		/// command again on both existing message objects and then clears the flag. Always returns
		/// true.
		/// </summary>
		public bool ResendStartLogging()
		{
			if (m_resendStartLog)
			{
				m_Diag.Trace(DiagLevel.FUNCTIONS, "Resending the Start Logging command to all radios ...");
				if ((object)m_ProtocolEventMessageRadios != null)
				{
					m_ProtocolEventMessageRadios.StartTermTBCLogging();
				}
				m_Diag.Trace(DiagLevel.FUNCTIONS, "Resending the Start Logging command to DDS ...");
				if ((object)m_ProtocolEventMessageDDS != null)
				{
					m_ProtocolEventMessageDDS.StartTermTBCLogging();
				}
				m_resendStartLog = false;
			}
			return true;
		}
		
		/// <summary>
		/// True once any start response, success or failure, has arrived since the last Start.
		/// StartDebugTrace polls this.
		/// </summary>
		public bool IsResponseReceived()
		{
			if (m_nrOfStartedLoggingObjects > 0 || m_nrOfFailedLoggingObjects > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Radio callback. A start response updates a counter, each log indication is written to
		/// its matching file, and a failure result on any other message ends radio logging.
		/// </summary>
		public void OnRadioDebugTraceData(ResponseData responseData)
		{
			string traceStr = "PerformanceDebugTrace.OnRadioDebugTraceData, MessageType: " + responseData.GetMessageType();
			m_Diag.Trace(DiagLevel.FUNCTIONS, traceStr);

			switch (responseData.GetMessageType())
			{
				case MessageType.START_LOGGING_RSP:
				{
					if (responseData.GetResult() == Result.Values.Success)
					{
						m_nrOfStartedLoggingObjects++;
					}
					else
					{
						traceStr = "PerformanceDebugTrace.OnRadioDebugTraceData, Failed to start logging on one or more DAPs";
						m_Diag.Exception(traceStr);
						m_nrOfFailedLoggingObjects++;
					}
					break;
				}
				// File WriteLine calls do nothing once a file is closed, so records that arrive
				// late are dropped.
				case MessageType.TBC_LOG_IND:
				{
					m_TbcFile.WriteLine(responseData);
					break;
				}
				case MessageType.MBC_LOG_IND:
				{
					m_MbcFile.WriteLine(responseData);
					break;
				}
				case MessageType.SYNC_LOG_IND:
				{
					m_SyncFile.WriteLine(responseData);
					break;
				}
				case MessageType.TERM_LOG_IND:
				{
					m_TermFile.WriteLine(responseData);
					break;
				}
				default:
				{
					if (responseData.GetResult() == Result.Values.Failure)
					{
						traceStr = "PerformanceDebugTrace.OnRadioDebugTraceData, Failed to start logging on DAPs";
						m_Diag.Exception(traceStr);
						m_nrOfFailedLoggingObjects++;

						// The terminal file is left open here because the DDS path also writes to
						// it and closes it.
						if ((object)m_ProtocolEventMessageRadios != null)
						{
							m_ProtocolEventMessageRadios.Remove();
							m_ProtocolEventMessageRadios = null;
							m_TbcFile.Close();
							m_MbcFile.Close();
							m_SyncFile.Close();
						}
					}
					else
					{
						traceStr = "PerformanceDebugTrace.OnRadioDebugTraceData, unexpected message received, MessageType:" + responseData.GetMessageType();
						m_Diag.Exception(traceStr);
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// DDS callback. It counts start responses and writes terminal records; a failure ends DDS
		/// logging and closes only the terminal file.
		/// </summary>
		public void OnDdsDebugTraceData(ResponseData responseData)
		{
			string traceStr = "PerformanceDebugTrace.OnDdsDebugTraceData, MessageType: " + responseData.GetMessageType();
			m_Diag.Trace(DiagLevel.FUNCTIONS, traceStr);

			switch (responseData.GetMessageType())
			{
				case MessageType.START_LOGGING_RSP:
				{
					if (responseData.GetResult() == Result.Values.Success)
					{
						traceStr = "PerformanceDebugTrace.OnDdsDebugTraceData, Logging started successfully on DDS";
						m_Diag.Event(traceStr);
						m_nrOfStartedLoggingObjects++;
					}
					else
					{
						traceStr = "PerformanceDebugTrace.OnDdsDebugTraceData, Failed to start logging on DDS";
						m_Diag.Exception(traceStr);

						m_nrOfFailedLoggingObjects++;
						if ((object)m_ProtocolEventMessageDDS != null)
						{
							m_ProtocolEventMessageDDS.Remove();
							m_ProtocolEventMessageDDS = null;
							m_TermFile.Close();
						}
					}
					break;
				}
				case MessageType.TERM_LOG_IND:
				{
					m_TermFile.WriteLine(responseData);
					break;
				}
				default:
				{
					if (responseData.GetResult() == Result.Values.Failure)
					{
						traceStr = "PerformanceDebugTrace.OnDdsDebugTraceData, Failed to start logging on DDS";
						m_Diag.Exception(traceStr);
						m_nrOfFailedLoggingObjects++;

						if ((object)m_ProtocolEventMessageDDS != null)
						{
							m_ProtocolEventMessageDDS.Remove();
							m_ProtocolEventMessageDDS = null;
							m_TermFile.Close();
						}
					}
					else
					{
						traceStr = "PerformanceDebugTrace.OnDdsDebugTraceData, unexpected message received, MessageType:" + responseData.GetMessageType();
						m_Diag.Exception(traceStr);
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Sends stop commands but does not close anything itself. OnStopTimeOut does that after
		/// STOP_LOGGING_INTERVAL, and StopDebugTrace waits for it by polling IsRunning.
		/// </summary>
		public void Stop()
		{
			string traceStr = "PerformanceDebugTrace.Stop";

			m_Diag.Trace(DiagLevel.FUNCTIONS, traceStr);
			// The endpoints are assigned only in Start, so this branch applies only before the
			// first Start.
			if (m_multicastEndPoint == null || m_dectSystemEndPoint == null )
			{
				traceStr = "PerformanceDebugTrace.Stop was skipped, because it was never started";
				m_Diag.Trace(DiagLevel.FUNCTIONS, traceStr);
				return;
			}

			// The timer is armed before the commands are sent, so teardown happens even if no
			// reply ever comes.
			SetStopTimer();

			Result.ResultResponseDataDelegate d = new Result.ResultResponseDataDelegate(OnRadioStopLogging);
			m_ProtocolEventMessageStopLoggingRadios = new ProtocolEventMessage(d, m_multicastEndPoint);

			m_ProtocolEventMessageStopLoggingRadios.StopTermTBCLogging();
			

			Result.ResultDelegate e = new Result.ResultDelegate(OnDdsStopLogging);
			// The DDS stop uses a one-shot ProtocolMessage, and its reply goes to
			// OnDdsStopLogging.
			ProtocolMessage message = new ProtocolMessage(e, m_dectSystemEndPoint);
			message.StopTermTBCLogging();
		}

		/// <summary>
		/// Renames each of the four live files to "&lt;name&gt;, &lt;DATETIME_FORMAT&gt;.dat" when
		/// it exists. PurgePMFiles matches this comma-and-timestamp form with "pm*,*.dat", and
		/// GetFileCreationTime parses it. All four share one timestamp.
		/// </summary>
		public void SaveTraceFiles()
		{
			// Save the PM files
			string timeString = DateTime.Now.ToString(DATETIME_FORMAT);
			string pmPath = Path.Combine(Data.Instance().GetDataDir(), PERF_TRACE_FOLDER);

			string srcName = Path.Combine(pmPath, "pmtbc.dat");
			string dstName = Path.Combine(pmPath, "pmtbc, " + timeString + ".dat");
			if (File.Exists(srcName))
			{
				File.Move(srcName, dstName);
			}

			srcName = Path.Combine(pmPath, "pmmbc.dat");
			dstName = Path.Combine(pmPath, "pmmbc, " + timeString + ".dat");
			if (File.Exists(srcName))
			{
				File.Move(srcName, dstName);
			}

			srcName = Path.Combine(pmPath, "pmterm.dat");
			dstName = Path.Combine(pmPath, "pmterm, " + timeString + ".dat");
			if (File.Exists(srcName))
			{
				File.Move(srcName, dstName);
			}

			srcName = Path.Combine(pmPath, "pmsync.dat");
			dstName = Path.Combine(pmPath, "pmsync, " + timeString + ".dat");
			if (File.Exists(srcName))
			{
				File.Move(srcName, dstName);
			}
		}


		/// <summary>
		/// The generic-file counterpart of SaveTraceFiles; CheckGenFileLength calls it when the
		/// file reaches MAX_FILE_SIZE.
		/// </summary>
		public void RenameTraceFiles()
		{
			// Save the PM files
			string timeString = DateTime.Now.ToString(DATETIME_FORMAT);
			string pmPath = Path.Combine(Data.Instance().GetDataDir(), PERF_TRACE_FOLDER);

			string srcName = Path.Combine(pmPath, "pmgen.dat");
			string dstName = Path.Combine(pmPath, "pmgen, " + timeString + ".dat");
			if (File.Exists(srcName))
			{
				File.Move(srcName, dstName);
			}
		}

		public void OnRadioStopLogging(ResponseData responseData)
		{
			// Responses from all DAPs are ignored
			string traceStr = "PerformanceDebugTrace.OnRadioStopLogging";
			m_Diag.Trace(DiagLevel.FUNCTIONS, traceStr);
		}


		/// <summary>
		/// If the reply carries START_LOGGING_RSP, it ends DDS logging early without waiting for
		/// the stop timer. The check under the lock avoids a double Remove when OnStopTimeOut runs
		/// at the same time.
		/// </summary>
		public void OnDdsStopLogging(ProtocolMessage protocolMessage)
		{
			string traceStr = "PerformanceDebugTrace.OnDdsStopLogging";
			m_Diag.Trace(DiagLevel.FUNCTIONS, traceStr);
			if (protocolMessage.GetResponseData().GetMessageType() == MessageType.START_LOGGING_RSP)
			{
				lock (this)
				{
					if ((object)m_ProtocolEventMessageDDS != null)
					{
						m_ProtocolEventMessageDDS.Remove();
						m_ProtocolEventMessageDDS = null;
						m_TermFile.Close();
					}
				}
			}
		}
		
		/// <summary>
		/// Replaces the static timer on each call. The Elapsed event runs OnStopTimeOut on a
		/// thread-pool thread.
		/// </summary>
		private void SetStopTimer()
		{
			m_TimeOutForStop = new System.Timers.Timer();
			m_TimeOutForStop.Elapsed += new ElapsedEventHandler(OnStopTimeOut);
			m_TimeOutForStop.Interval = STOP_LOGGING_INTERVAL;
			m_TimeOutForStop.AutoReset = false;
			m_TimeOutForStop.Start();
		}


		 
		/// <summary>
		/// Removes whichever of the three message objects still exist and closes their files. This
		/// makes IsRunning false, which ends the wait loop in StopDebugTrace.
		/// </summary>
		protected void OnStopTimeOut(object sender, System.Timers.ElapsedEventArgs eventArgs)
		{
			string traceStr = "PerformanceDebugTrace.OnStopTimeOut";
			m_Diag.Trace(DiagLevel.FUNCTIONS, traceStr);

			lock (this)
			{
				if ((object)m_ProtocolEventMessageDDS != null)
				{
					m_ProtocolEventMessageDDS.Remove();
					m_ProtocolEventMessageDDS = null;
					m_TermFile.Close();
				}

				if ((object)m_ProtocolEventMessageRadios != null)
				{
					m_ProtocolEventMessageRadios.Remove();
					m_ProtocolEventMessageRadios = null;
					m_TbcFile.Close();
					m_MbcFile.Close();
					m_SyncFile.Close();
				}

				if ((object)m_ProtocolEventMessageStopLoggingRadios != null)
				{
					m_ProtocolEventMessageStopLoggingRadios.Remove();
					m_ProtocolEventMessageStopLoggingRadios = null;
				}

				traceStr = "PerformanceDebugTrace.OnStopTimeOut, Logging Stopped";
				m_Diag.Event(traceStr);
			}
		}

		/// <summary>
		/// Converts seconds since 1970-01-01 to "yy&lt;sep&gt;M&lt;sep&gt;d". The year is two
		/// digits, and month and day are not padded.
		/// </summary>
		private static string GetDate(long AbsTime, string separator)
		{
			DateTime Jan1_1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			DateTime time = Jan1_1970.AddSeconds(AbsTime);
			string retStr = (time.Year % 100).ToString("d2") + separator + time.Month + separator + time.Day;
			return retStr;
		}

		/// <summary>
		/// Converts seconds since 1970-01-01 to zero-padded "HH&lt;sep&gt;mm&lt;sep&gt;ss". For
		/// example, 3661 gives "01:01:01" with ":".
		/// </summary>
		private static string GetTime(long AbsTime, string separator)
		{
			DateTime Jan1_1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			DateTime time = Jan1_1970.AddSeconds(AbsTime);
			string retStr = time.Hour.ToString("d2") + separator + time.Minute.ToString("d2") + separator + time.Second.ToString("d2");
			return retStr;
		}

		/// <summary>
		/// Joins the first length counters with separator, using format[i] where it is set and
		/// plain decimal otherwise. For example, counters {255, 7} with format {"X8", null} give
		/// "000000FF 7".
		/// </summary>
		private static string GetCounters(uint[] counters, byte length, string separator, string[] format)
		{
			System.Text.StringBuilder retStr = new System.Text.StringBuilder();
			for (int i=0; i < length; ++i)
			{
				if (i!=0)
				{
					retStr.Append(separator);
				}
				if (format[i] != null)
				{
					retStr.Append(counters[i].ToString(format[i]));
				}
				else
				{
					retStr.Append(counters[i]);
				}
			}
			return retStr.ToString();
		}


		//============================ RadioCollection notification ================================
		private void OnRadioCollectionNotify(object sender, System.Data.DataRowChangeEventArgs e)
		{
			// Only raises m_resendStartLog; the commands are sent again only when
			// ResendStartLogging is called.
			bool restartLogging = false;
			DectDataSet.RadioRow radioRow = (DectDataSet.RadioRow) e.Row;
			if (e.Action == System.Data.DataRowAction.Add)
			{
				// A new radio has been added
				m_Diag.Trace(DiagLevel.FUNCTIONS, "A new radio was added in the RadioCollection.");
				restartLogging = true;
				
			}
			if (e.Action == System.Data.DataRowAction.Change)
			{
				// An existing radio has been restarted
				if (radioRow.Status == true && radioRow.RequiredStatus == true)
				{
					restartLogging = true;
					m_Diag.Trace(DiagLevel.FUNCTIONS, "An existing radio was restarted.");
				}
			}

			// Outside a running trace there is nothing to resend, so the flag is left unchanged.
			if (restartLogging == true && IsRunning())
			{
				m_resendStartLog = true;
			}
		}
		
		/// <summary>
		/// Opens, writes and closes the generic file for each record, so the file is not held open
		/// and can be renamed between records.
		/// </summary>
		private void OnLogGenPerfData(ResponseData responseData)
		{
			m_GenFile = new GenFile();
			m_GenFile.Open(true);
			m_GenFile.WriteLine(responseData);
			m_GenFile.Close();
			CheckGenFileLength();
		}

		/// <summary>
		/// Rotates pmgen.dat once it reaches MAX_FILE_SIZE, and the next write starts a new file.
		/// Errors, such as the file not existing, are logged and swallowed.
		/// </summary>
		public void CheckGenFileLength()
		{
			string pmPath = Path.Combine(Data.Instance().GetDataDir(), PERF_TRACE_FOLDER);
            pmPath = Path.Combine(pmPath, "pmgen.dat");
			try 
			{
				FileInfo fileInfo = new FileInfo(pmPath);
				long fileLen = fileInfo.Length;
				if (fileLen >= MAX_FILE_SIZE)
				{
					RenameTraceFiles();
				} 
			}
			catch (Exception e)
			{
				m_Diag.Exception(e);
				return;
			}
		}

		/// <summary>
		/// Static; deletes timestamped PM files whose name time is more than PcrDaysToKeep days
		/// before now. The live files have no comma, so the pattern never matches them.
		/// Convert.ToInt32 turns a missing setting into 0, which makes every timestamped file old
		/// enough to delete.
		/// </summary>
		public static void PurgePMFiles()
		{
			string  pmPath = Path.Combine(Data.Instance().GetDataDir(), PERF_TRACE_FOLDER);
			
			if (!Directory.Exists(pmPath))
			{
				// Nothing to do
				return;
			}

			string[] pmFiles = Directory.GetFiles(pmPath, "pm*,*.dat");

			Int32 defaultPCRLifeTime = Convert.ToInt32(ConfigurationManager.AppSettings.Get("PcrDaysToKeep"));
			TimeSpan maxLifeTimePCRFile = new TimeSpan(defaultPCRLifeTime, 0, 0, 0);

			foreach (string pmFileName in pmFiles)
			{
				DateTime dtFileCreation = GetFileCreationTime(pmFileName);
			    if (dtFileCreation < (DateTime.Now - maxLifeTimePCRFile))
				{
					Global.GetDiag().Trace(DiagLevel.FUNCTIONS, "PerformanceDebugTrace.PurgePMFiles, Deleting:" + Path.GetFileName(pmFileName));
					File.Delete(pmFileName);
				}
			}
		}

		/// <summary>
		/// A timestamped name ends with 19 timestamp characters plus ".dat", so the timestamp
		/// starts 23 characters from the end. The dots in its time part become colons so
		/// DateTime.Parse can read it. If parsing fails, the file's last write time is used
		/// instead.
		/// </summary>
		private static DateTime GetFileCreationTime(string fileName)
		{
            // In PM file names DateTime is (....yyyy-MM-dd HH.mm.ss has been added)
            // Extract DateTime creat from file name
			try
			{
				string strTimeCreatFile = fileName.Substring(fileName.Length-23, 19);
				strTimeCreatFile =  strTimeCreatFile.Replace(".", ":");
				DateTime dtTimeCreat = DateTime.Parse(strTimeCreatFile);
				return dtTimeCreat;
			}
			catch(Exception e)
			{
				Global.GetDiag().Exception(e);
				return File.GetLastWriteTime(fileName);
			}
		}

		/// <summary>
		/// Only acts while logging runs; it flushes all four trace files and closes them when
		/// closeFiles is true. Exceptions are logged, not rethrown.
		/// </summary>
		public void FlushAndCloseTraceFiles(bool closeFiles)
		{
			try
			{
				if (IsRunning())
				{
					lock (this)
					{
						m_TbcFile.Flush();
						m_MbcFile.Flush();
						m_TermFile.Flush();
						m_SyncFile.Flush();
						if (closeFiles)
						{
							m_TbcFile.Close();
							m_MbcFile.Close();
							m_TermFile.Close();
							m_SyncFile.Close();
						}
					}
				}
			}
			catch (Exception e)
			{
				m_Diag.Exception(e);
			}
		}

		/// <summary>
		/// Base for the trace files: it fixes the path as data directory/PM/fileName and tracks
		/// whether a writer is open. Close and Flush do nothing while it is closed.
		/// </summary>
		public class TxtFile
		{
			protected StreamWriter m_File;
			private string	m_FileName;
			private bool   m_isOpen = false;
			public TxtFile(string fileName)
			{
				m_FileName	= Path.Combine(Data.Instance().GetDataDir(), PERF_TRACE_FOLDER);
				m_FileName	= Path.Combine(m_FileName, fileName);
				m_isOpen = false;
			}
			public bool IsOpen
			{
				get
				{
					return m_isOpen;
				}
			}
			/// <summary>
			/// Creates the PM folder if needed, then appends to the file or truncates it. On
			/// failure it logs the error, leaves IsOpen false and returns false instead of
			/// throwing.
			/// </summary>
			public bool Open(bool append)
			{
				try
				{
					string pmPath = Path.Combine(Data.Instance().GetDataDir(), PERF_TRACE_FOLDER);
					Directory.CreateDirectory(pmPath);

					if (append)
					{
						m_File = File.AppendText(m_FileName);
					}
					else
					{
						m_File = File.CreateText(m_FileName);
					}

					m_isOpen = true;

					return true;
				}
				catch (Exception e)
				{
					Global.GetDiag().Exception(e);
					m_isOpen = false;
					return false;
				}
			}

			public void Close()
			{
				if (IsOpen)
				{
					m_File.Close();
					m_isOpen = false;
				}
			}

			public void Flush()
			{
				if (IsOpen)
				{
					m_File.Flush();
				}
			}
		}

		public class TBCFile : TxtFile
		{
			public TBCFile() : base("pmtbc.dat")
			{
			}

			/// <summary>
			/// Line layout: literal "000000", PMID as 8 hex digits, RFP id in decimal then in hex,
			/// slot pair, carrier, duration, release time and date, then the counters with the
			/// first one in 8-digit hex.
			/// </summary>
			public void WriteLine(ResponseData responseData)
			{
				if (IsOpen)
				{
					byte length=0;
					uint[] counters = responseData.GetTBCCounters(out length);
					string[] format = new string[length];
					format[0] = "X8";

					System.Text.StringBuilder line = new System.Text.StringBuilder("000000");
					line.Append(SPACE);
					line.Append(responseData.GetTBCPmid().ToString("X8"));
					line.Append(SPACE);
					line.Append(responseData.GetTBCLinePartRfpId());
					line.Append(SPACE);
					line.Append(responseData.GetTBCLinePartRfpId().ToString("X"));
					line.Append(SPACE);
					line.Append(responseData.GetTBCSlotPair());
					line.Append(SPACE);
					line.Append(responseData.GetTBCCarrier());
					line.Append(SPACE);
					line.Append(responseData.GetTBCTbcDuration());
					line.Append(SPACE);
					line.Append(GetTime(responseData.GetTBCAbsTimeOfRelease(), ":"));
					line.Append(SPACE);
					line.Append(GetDate(responseData.GetTBCAbsTimeOfRelease(), "/"));
					line.Append(SPACE);

					// Append the counters
					line.Append(GetCounters(counters, length, SPACE, format));
					m_File.WriteLine(line.ToString());
				}
			}
		}

		public class MBCFile : TxtFile
		{
			public MBCFile() : base("pmmbc.dat")
			{
			}

			public void WriteLine(ResponseData responseData)
			{
				if (IsOpen)
				{
					byte length=0;
					uint[] counters = responseData.GetMbcCounters(out length);
					string[] format = new string[length];
					format[0] = "X8";

					 // An empty number is written as "000000" so each line keeps the same number
					 // of fields.
					 string dnr = responseData.GetMbcDnr();
					 if (dnr.Length == 0)
					{
						 dnr = "000000";
					}

					System.Text.StringBuilder line = new System.Text.StringBuilder(dnr);
					line.Append(SPACE);
					line.Append(responseData.GetMbcPmid().ToString("X8"));
					line.Append(SPACE);
					line.Append(responseData.GetMbcCallDuration());
					line.Append(SPACE);
					line.Append(GetTime(responseData.GetMbcAbsTime(), ":"));
					line.Append(SPACE);
					line.Append(GetDate(responseData.GetMbcAbsTime(), "/"));
					line.Append(SPACE);

					// Append the counters
					line.Append(GetCounters(counters, length, SPACE, format));
					m_File.WriteLine(line.ToString());
				}
			}
		}

		public class TermFile : TxtFile
		{
			public TermFile() : base("pmterm.dat")
			{
			}
			
			/// <summary>
			/// Same layout as the MBC line without a duration field: number, PMID in hex, time,
			/// date, counters.
			/// </summary>
			public void WriteLine(ResponseData responseData)
			{
				if (IsOpen)
				{
					byte length=0;
					uint[] counters = responseData.GetTermPerfCounters(out length);
					string[] format = new string[length];
					format[0] = "X8";

					string dnr = responseData.GetTermPerfDnr();
					if (dnr.Length == 0)
					{
						dnr = "000000";
					}

					System.Text.StringBuilder line = new System.Text.StringBuilder(dnr);
					line.Append(SPACE);
					line.Append(responseData.GetTermPerfPmid().ToString("X8"));
					line.Append(SPACE);
					line.Append(GetTime(responseData.GetTermPerfAbsTime(), ":"));
					line.Append(SPACE);
					line.Append(GetDate(responseData.GetTermPerfAbsTime(), "/"));
					line.Append(SPACE);

					// Append the counters
					line.Append(GetCounters(counters, length, SPACE, format));
					m_File.WriteLine(line.ToString());
				}
			}
		}

		public class GenFile : TxtFile
		{
			public GenFile() : base("pmgen.dat")
			{
			}

			/// <summary>
			/// Writes type, time and date, then the payload. Type PM_DATA_ASCII is decoded as text;
			/// any other type is written as space-separated two-digit hex bytes. For example, bytes
			/// {0x0A, 0xFF} give " 0A FF".
			/// </summary>
			public void WriteLine(ResponseData responseData)
			{
				if (IsOpen)
				{
					byte length=0;
					byte[] counters = responseData.GetGenPerfCounters(out length);

					System.Text.StringBuilder line = new System.Text.StringBuilder(responseData.GetGenType().ToString());
					line.Append(SPACE);
					line.Append(GetTime(responseData.GetGenPerfAbsTime(), ":"));
					line.Append(SPACE);
					line.Append(GetDate(responseData.GetGenPerfAbsTime(), "/"));

					// Append the counters
					if (responseData.GetGenType() == PM_DATA_ASCII)
					{
						ASCIIEncoding ae = new ASCIIEncoding();
						line.Append(SPACE);
						line.Append(ae.GetString(counters, 0, length));
					}
					else
					{
						for (int i=0; i < length; ++i)
						{
							line.Append(SPACE);
							line.Append(counters[i].ToString("X2"));
						}
					}
					m_File.WriteLine(line.ToString());
				}
			}
		}

		public class SyncFile : TxtFile
		{
			public SyncFile() : base("pmsync.dat")
			{
			}

			/// <summary>
			/// Writes fixed fields from RPN to second lock, then one RPN, RSSI and phase triple per
			/// visible radio. The visible-radio count is written too, so readers can tell how many
			/// triples follow.
			/// </summary>
			public void WriteLine(ResponseData responseData)
			{
				if (IsOpen)
				{
					int length=0;

			
					length = responseData.GetSyncPerfNrVisibleRadios();


					System.Text.StringBuilder line;
					int i;

					ushort x = responseData.GetSyncPerfRPN();
			
					line = new System.Text.StringBuilder(x.ToString("X2"));
	
		
					line.Append(SPACE);
					line.Append(GetTime(responseData.GetSyncPerfAbsTime(), ":"));
					line.Append(SPACE);
					line.Append(GetDate(responseData.GetSyncPerfAbsTime(), "/"));
					line.Append(SPACE);

					// Append the counters
					line.Append(responseData.GetSyncPerfLockRPN().ToString("X2"));
					line.Append(SPACE);
					line.Append(responseData.GetSyncPerfHopCount());
					line.Append(SPACE);

					line.Append(responseData.GetSyncPerfRootRPN().ToString("X2"));
					line.Append(SPACE);
					line.Append(responseData.GetSyncPerfStartState());
					line.Append(SPACE);

					line.Append(responseData.GetSyncPerfSyncState());
					line.Append(SPACE);
					line.Append(responseData.GetSyncPerfMultiframeCounter().ToString("X8"));
					line.Append(SPACE);

					line.Append(responseData.GetSyncPerfReason());
					line.Append(SPACE);
					line.Append(length);
					line.Append(SPACE);

					line.Append(responseData.GetSyncPerfD0Slot().ToString("X1"));
					line.Append(SPACE);
					line.Append(responseData.GetSyncPerfD0Carrier().ToString("X1"));
					line.Append(SPACE);

		
					line.Append(responseData.GetSyncPerfSecondlock().ToString("X2"));
			
					for ( i=0; i<length; i++)
					{
						line.Append(SPACE);
						line.Append(responseData.GetSyncPerfRPNi(i).ToString("X2"));
						line.Append(SPACE);

						line.Append(responseData.GetSyncPerfRSSIi(i).ToString("X2"));
						line.Append(SPACE);

						line.Append(responseData.GetSyncPerfPhasei(i).ToString("X8"));
					}
					m_File.WriteLine(line.ToString());
				}
			}
		}
	}
}
