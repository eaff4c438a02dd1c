/*
 * Keeps the list of handsets that receive firmware updates and runs a background upgrade thread
 * that starts updates up to a limit of simultaneous updates. The constructor loads stored handset
 * data, routes the serializer's responses and failures to per-handset callbacks, and starts a
 * one-minute timer that sets that limit from the configured update periods or the default.
 * CancelUpdate and PauseUpdate set shouldStop and signal stopThreadEvent; the thread polls that
 * event, then either clears the list and stops the serializer or pauses. Several operations lock
 * on this instance, and SaveData persists handset state after list changes, data responses and
 * thread exit.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Diagnostics;
using CALTETIX.FWU.Common;

namespace CALTETIX.FWU.Service
{
	public class HandsetManagement
	{
        #region Private Members

		private Diag diag;
		private DataHandler dataHandler;
		private Serializer serializer;
		private ServiceManagement serviceManagement;
		private HandsetCollection handsetCollection;

		/// <summary>
		/// Volatile because CancelUpdate, PauseUpdate and the finished check write it while the
		/// upgrade thread reads it once its loop ends; true means cancel (clear list, NotActive)
		/// and false means pause.
		/// </summary>
		private volatile bool shouldStop;
		/// <summary>
		/// Current cap on handsets in progress at once, compared against CountHandsetsInProgress by
		/// the upgrade thread and changed only through ProcessNewMaxUpdatesNumber or the
		/// constructor.
		/// </summary>
		private short maxUpdates;
		/// <summary>
		/// Seconds between limit checks; multiplied by 1000 below because the timer interval is in
		/// milliseconds.
		/// </summary>
		private readonly int checkUpdatesInterval = 60;
		private System.Timers.Timer checkUpdatesTimer;
		/// <summary>
		/// Signalled by CancelUpdate and PauseUpdate, polled without blocking by StopUpdateProcess,
		/// and reset both when a thread starts and after a stop has been handled.
		/// </summary>
		private ManualResetEvent stopThreadEvent;
		private Thread upgradeThread;

        #endregion	
        #region Constructors
		
		public HandsetManagement(ServiceManagement serviceManagement)
		{
			handsetCollection = new HandsetCollection();
			this.serviceManagement = serviceManagement;

			dataHandler = serviceManagement.UsedDataHandler;
			serializer = new Serializer();
			serializer.messageFailed += new MessageFailedEventHandler(OnMessageFailed);
			AddResponseHandlers();
			diag = Diag.Instance();
						
			checkUpdatesTimer = new System.Timers.Timer();
			// Elapsed runs on a thread-pool thread, so OnTimeCheck can run alongside the upgrade
			// thread and the response handlers.
			checkUpdatesTimer.Elapsed +=new System.Timers.ElapsedEventHandler(OnTimeCheck);
			checkUpdatesTimer.Interval = (checkUpdatesInterval * 1000);
			checkUpdatesTimer.AutoReset = true;
			checkUpdatesTimer.Enabled = true;
			checkUpdatesTimer.Start();		 
			// Runs the period check once now instead of after the first minute; the handset list
			// is still empty at this point.
			OnTimeCheck(null, null);

			System.Collections.ArrayList handsetDataList = dataHandler.LoadHandsetData();
            if(handsetDataList != null)
            {
                lock(this)
                {
                    foreach(CALTETIX.FWU.Common.Handset handset in handsetDataList)
                    {
                        FirmwareFileHandler fileHandler = null;
                        string fileVersion = serviceManagement.GetFirmwareVersion(handset.handsetType);
                        // A type with no firmware version still gets an entry here, with a null
                        // file handler, whereas AddHandsetList skips such handsets.
                        if(fileVersion.Length > 0)
                        {
                            fileHandler = dataHandler.GetFileHandler(fileVersion);
                        }
                        HandsetElement element = new HandsetElement(handset, serializer, fileHandler);
                        handsetCollection.Add(element);
                    }
                }
            }

			// Starts from the default limit; the next timer tick replaces it with a matching
			// period's value when one applies.
			maxUpdates = serviceManagement.Parameters.defaultMaxNoOfUpdates;
			// Defaults to cancel, so a thread that ends without PauseUpdate clears the list.
			shouldStop = true;
			stopThreadEvent = new ManualResetEvent(false);
			if(serviceManagement.ProcessState == FWUProcessState.Active)
			{
				StartUpdate();
			}

			diag.Trace(Diag.TraceLevels.BusinessLogic, "HandsetManagement initialized");
		}

        #endregion
        #region Public Operations
		
		/// <summary>
		/// Replaces the whole list while carrying over progress for handsets that keep their DNR
		/// and type; an empty array returns Fail and leaves the current list untouched.
		/// </summary>
		public Result AddHandsetList(CALTETIX.FWU.Common.Handset[] handsets)
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "HandsetManagement.AddHandsetList");

			Result result = Result.Success;

			if(handsets.Length <= 0)
			{
				diag.Event("AddHandsetList: Empty handset list received");
				return Result.Fail;
			}

			lock(this)
			{
				// Snapshot of the current list so per-handset progress can be copied into the
				// rebuilt entries.
				HandsetCollection oldList = new HandsetCollection();
				handsetCollection.CopyTo(oldList);
				handsetCollection.RemoveAll();
				foreach(CALTETIX.FWU.Common.Handset handset in handsets)
				{
					// Handsets in Unknown state or of a type with no firmware version are not
					// added.
					if(handset.state != HandsetState.Unknown)
                    {
                        FirmwareFileHandler fileHandler = null;
				        string fileVersion = serviceManagement.GetFirmwareVersion(handset.handsetType);
                        if(fileVersion.Length > 0)
                        {
					        fileHandler = dataHandler.GetFileHandler(fileVersion);
					        HandsetElement element = new HandsetElement(handset, serializer, fileHandler);
					        handsetCollection.Add(element);
					        HandsetElement oldElement = oldList.Find(element.ToString());
					        if(oldElement != null)
					        {
						        // Progress is copied only when the type is unchanged, since
						        // GetFirmwareVersion is keyed by type and another type can use
						        // another firmware file.
						        if(element.Type == oldElement.Type)
						        {
							        element.LastCommunicationTime = oldElement.LastCommunicationTime;
							        element.LastRetryTime = oldElement.LastRetryTime;
							        element.NbrOfRetries = oldElement.NbrOfRetries;
							        element.ActualUploadedBytes = oldElement.ActualUploadedBytes;
							        element.UploadedBytes = oldElement.UploadedBytes;
						        }
						        else
						        {
							        diag.Event("Handset type was changed for DNR " + element.Dnr + " from " + oldElement.Type + " to " + element.Type);
						        }

						        // A finished handset reported at a new address goes back to
						        // Waiting so it is updated again.
						        if((element.State == HandsetState.Finished)&&
							        (element.Address != oldElement.Address))
						        {
						            element.State = HandsetState.Waiting;
						        }
						        // Removing matched entries leaves only handsets missing from the
						        // new list, which are logged below.
						        oldList.Remove(oldElement.ToString());
					        }
				        }
                    }
				}

				foreach(HandsetElement oldElement in oldList.Handsets)
				{
					diag.Event("Handset not anymore handled for DNR: " + oldElement.Dnr);
				}
				oldList.RemoveAll();

				SaveData();
			}

			return result;
		}


		public Result CancelUpdate()
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "HandsetManagement.CancelUpdate");

			// The flag is set before the event, so the thread sees cancel when StopUpdateProcess
			// returns true; the event stays set until the next StartUpgradeThread.
			shouldStop = true;
			stopThreadEvent.Set();

			return Result.Success;
		}


		/// <summary>
		/// Reads the collection without taking the lock.
		/// </summary>
		public int CountByType(HandsetTypes handsetType)
		{
			return handsetCollection.Count(handsetType);
		}


		public CALTETIX.FWU.Common.Result GetHandsetList(out Handset[] handsets)
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "HandsetManagement.GetHandsetList");

			Result result = Result.Success;

			lock(this)
			{
				// Array sized from the count taken under the same lock as the loop, so index stays
				// in range.
				handsets = new Handset[handsetCollection.CountAll];
				int index = 0;
				foreach(HandsetElement element in handsetCollection.Handsets)
				{
					Handset listElement = new Handset();
					listElement.dnr = element.Dnr;
					listElement.location = element.Address;
					listElement.port = element.Port;
					listElement.board = element.Board;
					listElement.state = element.State;
					listElement.handsetType = element.Type;
					listElement.usedFirmware = element.UsedFirmware;
					listElement.nrOfRetries = element.NbrOfRetries;
					listElement.pari = element.Pari;
					listElement.lastCommunicationTime = element.LastCommunicationTime;
					listElement.lastRetryTime = element.LastRetryTime;

					string fileVersion = serviceManagement.GetFirmwareVersion(element.Type);
					FirmwareFileHandler fileHandler = dataHandler.GetFileHandler(fileVersion);
					// uploadedBytes is reported as progress in hundredths of a percent, 0 to
					// 10000; with no file handler or an empty file it is 0.
					if((fileHandler != null)&&(fileHandler.FileLength > 0))
					{
						if(fileHandler.NbrOfBytesToUpload > 0)
						{
							if(element.ActualUploadedBytes >= fileHandler.NbrOfBytesToUpload)
							{
								listElement.uploadedBytes = 10000;
							}
							else
							{
								// Example: 2500 of 10000 bytes to upload gives 2500, shown as
								// 25.00%; at or past the total it is capped at 10000 above.
								listElement.uploadedBytes = (int) ((float)element.ActualUploadedBytes/
									(float)fileHandler.NbrOfBytesToUpload*10000f);
							}
						}
						else
						{
							// When NbrOfBytesToUpload is 0, progress falls back to UploadedBytes
							// against the full file length; this branch has no cap.
							listElement.uploadedBytes = (int) ((float)element.UploadedBytes/
								(float)fileHandler.FileLength*10000f);
						}
					}
					else
					{
						listElement.uploadedBytes = 0;
					}

					handsets[index++] = listElement;
				}
			}

			return result;
		}


		public CALTETIX.FWU.Common.Result PauseUpdate()
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "HandsetManagement.PauseUpdate");

			// False makes the thread end in Paused and keep the handset list instead of clearing
			// it.
			shouldStop = false;
			stopThreadEvent.Set();

			return Result.Success;
		}
	

		/// <summary>
		/// Only a handset in Failed state is removed; other states give IllegalParameter and an
		/// unknown DNR gives Fail. No lock is taken and nothing is saved here.
		/// </summary>
		public Result RemoveFailedHandset(string dnr)
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "HandsetManagement.RemoveFailedHandset");

			Result result = Result.Success;
			HandsetElement element = handsetCollection.Find(dnr);
			if(element != null)
			{
				if(element.State == HandsetState.Failed)
				{
					handsetCollection.Remove(dnr);
				}
				else
				{
					result = Result.IllegalParameter;
				}
			}
			else
			{
				result = Result.Fail;
			}
			return result;
		}

		public Result RemoveReadyHandsets()
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "HandsetManagement.RemoveReadyHandsets");

			Result result = Result.Success;
			// Removes every handset in Ready state; the result is always Success.
			handsetCollection.Remove(HandsetState.Ready);
			return result;
		}

		public Result RescheduleHandset(string dnr)
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "HandsetManagement.RescheduleHandset");

			Result result = Result.Success;
			HandsetElement element = handsetCollection.Find(dnr);
			if(element != null)
			{
				// Only a failed handset that has used up all configured retries can be rescheduled
				// by hand.
				if((element.State == HandsetState.Failed) &&
					(element.NbrOfRetries >= serviceManagement.Parameters.numberOfRetries))
				{
					element.Reschedule();
				}
				else
				{
					result = Result.IllegalParameter;
				}
			}
			else
			{
				result = Result.Fail;
			}
			return result;
		}


		public Result RescheduleMovedHandset(CALTETIX.FWU.Common.Handset handset)
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "HandsetManagement.RescheduleMovedHandset");

			Result result = Result.Success;
			HandsetElement element = handsetCollection.Find(handset.dnr);
			if(element != null)
			{
				// Only finished or failed handsets take the new location and board before
				// rescheduling; one still in progress gives IllegalParameter.
				if((element.State == HandsetState.Finished) ||
					(element.State == HandsetState.Failed))
				{
					element.Address = handset.location;
					element.Board = handset.board;
					element.Reschedule();
				}
				else
				{
					result = Result.IllegalParameter;
				}
			}
			else
			{
				diag.Event("Handset with DNR " + handset.dnr + " is not present (anymore) at FWU Service level.");
				result = Result.Fail;
			}
			return result;
		}

		public void ResetHandsetUpdateProgress(HandsetTypes handsetType)
		{
			handsetCollection.ResetProgress(handsetType);
		}

		public Result ResumeUpdate()
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "HandsetManagement.ResumeUpdate");

			// Starts a new upgrade thread and then marks the process Active; the Active state is
			// what StopUpdateProcess needs to detect a finished run.
			StartUpgradeThread();
			
			serviceManagement.ProcessState = FWUProcessState.Active;

			return Result.Success;
		}


		public Result StartUpdate()
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "HandsetManagement.StartUpdate");

			StartUpgradeThread();
			
			serviceManagement.ProcessState = FWUProcessState.Active;

			return Result.Success;
		}

		public void UpdateAgentPort(int pari, int fwuAgentPort)
		{
			handsetCollection.UpdateAllAgentPort(pari, fwuAgentPort);
		}
        #endregion
        #region Private Operations


		private void AddResponseHandlers()
		{
			// The call-release indication is routed to OnReleaseConfirmResponse; each handler
			// checks operationID again before acting.
			serializer.AddResponseHandler(FWUServiceResponse.FWUServiceCallSetupConfirm, new ResponseEventHandler(OnSetupConfirmResponse));
			serializer.AddResponseHandler(FWUServiceResponse.FWUServiceCallReleaseIndication, new ResponseEventHandler(OnReleaseConfirmResponse));
			serializer.AddResponseHandler(FWUServiceResponse.FWUServiceDataIndication, new ResponseEventHandler(OnDataResponse));
		}

		private void OnDataResponse(object sender, ResponseEventArgs responseInfo)
		{
			if(responseInfo.Details is GenericResponse)
			{
				GenericResponse response = (GenericResponse) responseInfo.Details;
				if(response.operationID != FWUServiceResponse.FWUServiceDataIndication)
				{
					diag.Exception("Not a valid data response");
					return;
				}
	
				// Only a handset currently waiting for a response for this DNR receives the data;
				// otherwise the response is logged and dropped.
				HandsetElement element = handsetCollection.HandsetWaitingResponse(response.dnr);
				if(element == null)
				{
					diag.Exception("No one waits for this response");
					return;
				}
	
				GenericTransparentDataMessage data = (GenericTransparentDataMessage) response.responseParameters;
				element.DataResponseReceived(data.transparentData, responseInfo.Stream);
				
				// Saved after every data indication so upload progress is kept in stored data.
				SaveData();
			}
			else
			{
				diag.Exception("OnDataResponse, Not a response received");
			}
		}

		private void OnMessageFailed(object sender, MessageFailedEventArgs eventInfo)
		{
			HandsetElement element = handsetCollection.Find(eventInfo.Dnr);
			if(element != null)
			{
				// The configured retry limit is passed so the element itself decides between
				// retrying and failing.
				element.MessageFailedResponseReceived(serviceManagement.Parameters.numberOfRetries);
			}
			else
			{
				diag.Exception("Message failed for a non existing DNR: " + eventInfo.Dnr);
			}
		}


		private void OnReleaseConfirmResponse(object sender, ResponseEventArgs responseInfo)
		{		
			if(responseInfo.Details is GenericResponse)
			{
				GenericResponse response = (GenericResponse) responseInfo.Details;
				if(response.operationID != FWUServiceResponse.FWUServiceCallReleaseIndication)
				{
					diag.Exception("Not a valid service call release indication");
					return;
				}
	
				HandsetElement element = handsetCollection.HandsetWaitingResponse(response.dnr);
				if(element == null)
				{
					diag.Exception("No one waits for this response");
					return;
				}
	
				ServiceCallReleaseConfirmation service = (ServiceCallReleaseConfirmation) response.responseParameters;
				// releaseCause is passed by ref, so the element may change it before the check
				// below reads it.
				element.ServiceCallReleasedResponseReceived(ref service.releaseCause);
				if((byte)service.releaseCause != (byte) ServiceCallReleaseCause.NormalRelease)
				{
					// An abnormal release counts as a failed message only when the handset was not
					// already releasing, finished or ready.
					if((element.State != HandsetState.Releasing)&&
						(element.State != HandsetState.Finished)&&
						(element.State != HandsetState.Ready))
					{
						element.MessageFailedResponseReceived(serviceManagement.Parameters.numberOfRetries);
					}
				}
			}
			else
			{
				diag.Exception("OnReleaseConfirmResponse, Not a response received");
			}
		}


		private void OnSetupConfirmResponse(object sender, ResponseEventArgs responseInfo)
		{
			if(responseInfo.Details is GenericResponse)
			{
				GenericResponse response = (GenericResponse) responseInfo.Details;
				if(response.operationID != FWUServiceResponse.FWUServiceCallSetupConfirm)
				{
					diag.Exception("Not a valid service call setup indication");
					return;
				}
	
				HandsetElement element = handsetCollection.HandsetWaitingResponse(response.dnr);
				if(element == null)
				{
					diag.Exception("No one waits for this response");
					return;
				}
	
				element.ServiceCallSetupResponseReceived();
			}
			else
			{
				diag.Exception("OnSetupConfirmResponse, Not a response received");
			}
		}


		private void OnTimeCheck(object sender, System.Timers.ElapsedEventArgs e)
		{
			// The timer is disabled while the check runs so ticks cannot overlap; both exits
			// enable it again.
			checkUpdatesTimer.Enabled = false;
			DateTime now = DateTime.Now;
			// Today in the stored day numbering, where Monday is 0 and Sunday is 6 (DayOfWeek has
			// Sunday as 0).
			int today = ((int)now.DayOfWeek + 6) % 7;
			// The first matching period wins. Example: on a Wednesday DayOfWeek is 3, so today is
			// (3 + 6) % 7 = 2.
			foreach (UpdatePeriod updatePeriod in serviceManagement.UpdatePeriods)
			{
				// A period matches only when today lies between its start and end day and the
				// current hour is in [startHour, endHour). A period ending on Sunday covers every
				// day from its start day.
				if (((today >= updatePeriod.startDay) 
					&& (today <= updatePeriod.endDay))
					&& ((now.Hour >= updatePeriod.startHour)
					&& (now.Hour < updatePeriod.endHour)))
				{
					if(updatePeriod.nrOfUpdates != maxUpdates)
					{
						// The active period has changed.
						ProcessNewMaxUpdatesNumber(updatePeriod.nrOfUpdates);
					}
					checkUpdatesTimer.Enabled = true;
					return;
				}
			}

			// No period matches now, so the default limit applies.
			if(serviceManagement.Parameters.defaultMaxNoOfUpdates != maxUpdates)
			{
				// The active period has changed.
				this.ProcessNewMaxUpdatesNumber(serviceManagement.Parameters.defaultMaxNoOfUpdates);
			}
			checkUpdatesTimer.Enabled = true;
		}

		/// <summary>
		/// When the process is not Active only the number is stored; otherwise handsets are
		/// released or held back under the lock to match the new cap.
		/// </summary>
		private void ProcessNewMaxUpdatesNumber(short newMaxUpdates)
		{
			diag.Event("Maximum number of simultaneous updates was changed from " + maxUpdates + 
				" to " + newMaxUpdates);
			if(serviceManagement.ProcessState != FWUProcessState.Active)
			{
				maxUpdates = newMaxUpdates;
				return;
			}

			lock(this)
			{
				// Check whether there are less updates going on than the new maximum number.
				if(maxUpdates < newMaxUpdates)
				{
					// Example: 2 in progress and a new max of 4 clears StopUpdate on up to two
					// waiting handsets that did not fail before (count 3, then 4 stops the loop).
					int count = handsetCollection.CountHandsetsInProgress();
					foreach(HandsetElement element in handsetCollection.Handsets)
					{	
						// Start update for new handsets.
						if(element.State == HandsetState.Waiting)
						{
							if(element.WaitingAfterFailed == false)
							{
								element.StopUpdate = false;
								if(++count >= newMaxUpdates)
								{
									break;
								}			
							}
						}	
					}
					maxUpdates = newMaxUpdates;
				}
                else
				{
					// Stop updates
					int count = 0;	
					// Handsets keep their update in collection order until newMaxUpdates active
					// ones are counted; later active ones get StopUpdate. Example: max 3 to 1 with
					// three active keeps the first and flags the other two.
					foreach(HandsetElement element in handsetCollection.Handsets)
					{
						// Do not interrupt active updates or these which are established.
						if(count < newMaxUpdates)
						{
							if(element.ServiceCallSetup == true ||  element.WaitingToRestart == true) 
							{
								count++;
								continue;
							}
						}

						// Stop active update.
						if(element.ServiceCallSetup == true ||  element.WaitingToRestart == true) 
						{
							element.StopUpdate = true;
						}
					}
					maxUpdates = newMaxUpdates;
				}
			}
		}

		private bool SaveData()
		{
			ArrayList handsets = new ArrayList();
			// Handset must be a struct, since its fields are set on an unassigned local; each Add
			// stores a boxed copy, so reusing the one variable is fine.
			CALTETIX.FWU.Common.Handset data;
			foreach (HandsetElement element in handsetCollection.Handsets)
			{
				data.dnr = element.Dnr;
				data.location = element.Address;
				data.port = element.Port;
				data.board = element.Board;
				data.state = element.State;
				// Raw byte count is stored here, not the 0 to 10000 progress value from
				// GetHandsetList.
				data.uploadedBytes = element.UploadedBytes;
				data.handsetType = element.Type;
				data.usedFirmware = element.UsedFirmware;
				data.nrOfRetries = element.NbrOfRetries;
				data.pari = element.Pari;
				data.lastCommunicationTime = element.LastCommunicationTime;
				data.lastRetryTime = element.LastRetryTime;
				handsets.Add(data);
			}

			// A failed save is logged and returns false; callers do not check the result.
			if(dataHandler.SaveHandsetData(handsets) == false)
			{
				diag.Exception("Handset data cannot be saved");
				return false;
			}

			return true;
		}

		private void StartUpgradeThread()
		{
			// Clears any signal left from an earlier cancel or pause so the new thread does not
			// stop at once.
			stopThreadEvent.Reset();
			try
			{
				upgradeThread = new Thread(new ThreadStart(UpgradeThreadEntryPoint));
				upgradeThread.Name = "Upgrade thread";
				upgradeThread.Start();
			}
			catch (Exception e)
			{
				diag.Exception(e);
			}
		}


		private bool StopUpdateProcess()
		{
			// A zero timeout polls the event without blocking. On a manual stop all handsets are
			// told to stop and the thread waits in one-second steps until none is in progress.
			if(stopThreadEvent.WaitOne(0, true))
			{
				diag.Trace(Diag.TraceLevels.BusinessLogic, "Update manually stopped");
				handsetCollection.StopUpdate(true);
				while(handsetCollection.CountHandsetsInProgress() > 0)
				{
					Thread.Sleep(1000);	
				}
				stopThreadEvent.Reset();
				return true;
			}
			else
			{
				// An active run with an empty list counts as finished and takes the cancel path.
				if((serviceManagement.ProcessState == FWUProcessState.Active) && 
					(handsetCollection.CountAll <= 0))
				{
					diag.Trace(Diag.TraceLevels.BusinessLogic, "Update finished");
					shouldStop = true;
					return true;
				}
			}
			return false;
		}

		private bool UpdateNextScheduledHandset()
		{
			HandsetElement element = handsetCollection.FindScheduledHandset();
			// Returning false ends the thread's fill loop until its next one-second round.
			if((element == null)||(element.StopUpdate == true))
			{
				return false;
			}

			string fileVersion = serviceManagement.GetFirmwareVersion(element.Type);
			if(fileVersion.Length > 0)
			{
				FirmwareFileHandler fileHandler = dataHandler.GetFileHandler(fileVersion);
				// The handler is re-fetched from the current version for the type, so a handset
				// whose stored handler differs is switched before its update starts.
				if(fileHandler != element.FirmwareHandler)
				{
					diag.Event("Incorrect firmware handler used for handset: " + element.Dnr);
					element.FirmwareHandler = fileHandler;
				}
				element.StartUpdate();
				return true;
			}
			return false;
		}

		private void UpgradeThreadEntryPoint()
		{
			if(!EventLog.SourceExists("DECT FWU Service"))
			{
				EventLog.CreateEventSource("DECT FWU Service", "Application");
			}
			EventLog eventLog = new EventLog();		
			eventLog.Source = "DECT FWU Service";
	
			try
			{
				diag.Event("Starting the upgrade thread");
				diag.Trace(Diag.TraceLevels.BusinessLogic, "Maximum updates: " + maxUpdates);
			}
			catch
			{
				// Diag failures go to the Windows event log under the source created above.
				eventLog.WriteEntry("Diag@Net error");
			}

			// Handsets left mid-establish or mid-release are put back to Waiting before scheduling
			// starts.
			handsetCollection.ChangeState(HandsetState.Establishing, HandsetState.Waiting);
			handsetCollection.ChangeState(HandsetState.Releasing, HandsetState.Waiting);

			do
			{
				// Starts scheduled handsets until the cap is reached or none can start, then
				// sleeps one second before checking for a stop.
				while(handsetCollection.CountHandsetsInProgress() < maxUpdates)
				{
					if(UpdateNextScheduledHandset() == false)
					{
						break;
					}
				}
				Thread.Sleep(1000);
			}
			while(!StopUpdateProcess());

			diag.Event("Stopping the upgrade thread");

			if(shouldStop)
			{
				handsetCollection.RemoveAll();
				serviceManagement.ProcessState = FWUProcessState.NotActive;
				serializer.Stop();
			}
			else
			{
				serviceManagement.ProcessState = FWUProcessState.Paused;
				// On pause the list is kept and StopUpdate(false) is applied to it, the opposite
				// value of the true used when stopping.
				handsetCollection.StopUpdate(false);
				serializer.Pause();
			}

			SaveData();
		}

        #endregion
    }
}
