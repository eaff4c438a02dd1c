using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.Remoting;
using CALTETIX.FWU.Common;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace CALTETIX.FWU.Service
{
	/// <summary>
	/// Handles the incoming request from clients of the FWU service
	/// </summary>
	public class RequestHandler : System.MarshalByRefObject, FWUAPICalls
	{
		/// <summary>
		/// Initializes a new instance of the RequestHandler class
		/// </summary>
		public RequestHandler()
		{
			diag = Diag.Instance();
			Initialize();
			diag.Event("The remote object was initialized");
		}

		/// <summary>
		/// Sets the configuration parameters.
		/// </summary>
		/// <param name="parameters">The configuration parameters.</param>
		/// <returns>Successful or failed result</returns>
		public Result SetConfigurationParameters(ConfigurationParameters parameters)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "RequestHandler.SetConfigurationParameters");
			string additional_info = "FWU Agent port:\t" + parameters.fwuAgentPort + 
				"\nNo. of retries:\t" + parameters.numberOfRetries +
				"\nRetry interval:\t" + parameters.retryInterval + " minutes" +
				"\nDefault max no. of simultaneous updates:\t" + parameters.defaultMaxNoOfUpdates;

			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);

			Result result = Result.ReqSucceeded;

			if (serviceManagement.ProcessState == FWUProcessState.Idle || serviceManagement.ProcessState == FWUProcessState.Paused)
			{
				handsetManagement.UpdateAgentPort(parameters.pari, parameters.fwuAgentPort);
				result = serviceManagement.SetConfigurationParameters (parameters);
			}
			else
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Setting configuration parameters is not allowed");
				result = Result.ReqFailed;
			}

			return result;
		}

		/// <summary>
		/// Gets the configuration parameters.
		/// </summary>
		/// <param name="parameters">The configuration parameters.</param>
		/// <returns>Successful or failed result</returns>
		public Result GetConfigurationParameters(out ConfigurationParameters parameters)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "RequestHandler.GetConfigurationParameters");
			Result result = serviceManagement.GetConfigurationParameters (out parameters);
			string additional_info = "FWU Agent port:\t" + parameters.fwuAgentPort + 
				"\nNo. of retries:\t" + parameters.numberOfRetries +
				"\nRetry interval:\t" + parameters.retryInterval + " minutes" +
				"\nDefault max no. of simultaneous updates:\t" + parameters.defaultMaxNoOfUpdates;

			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);
			return result;
		}

		/// <summary>
		/// Sets the update periods.
		/// </summary>
		/// <param name="updatePeriods">The update periods.</param>
		/// <returns>Successful or failed result</returns>
		public Result SetUpdatePeriods(UpdatePeriod [] updatePeriods)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "RequestHandler.SetUpdatePeriods");
			string additional_info = "";
			foreach (UpdatePeriod period in updatePeriods)
			{
				additional_info = additional_info + 
					"Start day:\t" + period.startDay + 
					"\nEnd day:\t" + period.endDay +
					"\nStart hour:\t" + period.startHour + 
					"\nEnd hour:\t" + period.endHour + 
					"\nMaximum simultaneous updates:\t" + period.nrOfUpdates +
					"\n---------------------------------\n";
			}
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);

			Result result = Result.ReqSucceeded;

			if (serviceManagement.ProcessState == FWUProcessState.Idle || serviceManagement.ProcessState == FWUProcessState.Paused)
			{
				result = serviceManagement.SetUpdatePeriods (updatePeriods);
			}
			else
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Setting update periods is not allowed");
				result = Result.ReqFailed;
			}
                
			return result;
		}

		/// <summary>
		/// Gets the update periods.
		/// </summary>
		/// <param name="updatePeriods">The update periods.</param>
		/// <returns>Successful or failed result</returns>
		public Result GetUpdatePeriods(out UpdatePeriod[] updatePeriods)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "RequestHandler.GetUpdatePeriods");
			Result result = serviceManagement.GetUpdatePeriods (out updatePeriods);

			string additional_info = "";
			foreach (UpdatePeriod period in updatePeriods)
			{
				additional_info = additional_info + 
					"Start day:\t" + period.startDay + 
					"\nEnd day:\t" + period.endDay +
					"\nStart hour:\t" + period.startHour + 
					"\nEnd hour:\t" + period.endHour + 
					"\nMaximum simultaneous updates:\t" + period.nrOfUpdates +
					"\n---------------------------------\n";
			}
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);

			return result;
		}

		/// <summary>
		/// Sets the firmware handset.
		/// </summary>
		/// <param name="firmwareVersion">The firmware version.</param>
		/// <param name="handsetType">Type of the handset.</param>
		/// <returns>Successful or failed result</returns>
		public Result SetFirmwareHandsetAssociation(string firmwareVersion, HandsetTypes handsetType)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "RequestHandler.SetFirmwareHandsetAssociation");
			string additional_info = 
				String.Format(CultureInfo.InvariantCulture, "Handset type: {0} Firmware version: {1}", handsetType.ToString(), firmwareVersion);
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);

			Result result = Result.ReqSucceeded;

			if (serviceManagement.ProcessState == FWUProcessState.Idle || serviceManagement.ProcessState == FWUProcessState.Paused)
			{
				result = serviceManagement.SetFirmwareHandsetAssociation (firmwareVersion, handsetType);
			}
			else
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Setting handset-firmware association is not allowed");
				result = Result.ReqFailed;
			}
			if (result == Result.ReqSucceeded)
			{
				// reset handset update progress
				handsetManagement.ResetHandsetUpdateProgress(handsetType);
			}
			return result;
		}

		/// <summary>
		/// Gets the firmware handset associations
		/// </summary>
		/// <param name="associations">The associations.</param>
		/// <returns>Successful or failed result</returns>
		public Result GetFirmwareHandsetAssociations (out FirmwareHandsetAssociation [] associations)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "RequestHandler.GetFirmwareHandsetAssociations");
			Result result = serviceManagement.GetFirmwareHandsetAssociations (out associations);

			string additional_info = "";
			foreach (FirmwareHandsetAssociation association in associations)
			{
				additional_info = additional_info + 
					"Handset type:\t" + association.handsetType + 
					"\nFirmware version:\t" + association.firmwareFile + 
					"\n---------------------------------\n";
			}
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);

			return result;
		}
		
		/// <summary>
		/// Sends the firmware file
		/// </summary>
		/// <param name="firmwareFileName">Name of the firmware file</param>
		/// <returns>Successful or failed result</returns>
		public Result SendFirmwareFile(byte[] fileData, string firmwareFileName)
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "RequestHandler.SendFirmwareFile");
			string additional_info = "File name:\t" + firmwareFileName + "\nFile size (in bytes):\t" + fileData.Length;
			diag.Trace(Diag.TraceLevels.FWUAPI, additional_info);
			Result result = serviceManagement.SendFirmwareFile(fileData, firmwareFileName);

			return result;
		}

		/// <summary>
		/// Removes the firmware file
		/// </summary>
		/// <param name="firmwareFileName">Name of the firmware file</param>
		/// <param name="handsetType">Type of the handset</param>
		/// <returns>Successful or failed result</returns>
		public Result RemoveFirmwareFile(string firmwareFileName, HandsetTypes handsetType)
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "RequestHandler.RemoveFirmwareFile");
			string additional_info = "File name:\t" + firmwareFileName;
			
			diag.Trace(Diag.TraceLevels.FWUAPI, additional_info);
			try
			{
				// check if this firmware is currently used and there are handsets using it
				// in this case the file cannot be removed
				string firmwareVersion = serviceManagement.GetFirmwareVersion(handsetType);
                if (firmwareFileName.Equals(firmwareVersion, StringComparison.InvariantCultureIgnoreCase) && (handsetManagement.CountByType(handsetType) > 0))
				{
					diag.Event("The " + firmwareFileName + " is used in the update process and cannot be removed");
					return Result.OtherFailure;
				}
			}
			catch (ArgumentException)
			{
				// unknown firmware file name. Proceed with delete.
				diag.Event(firmwareFileName + " is not a valid firmware file");
			}
			// proceed with file delete operation.
			Result result = serviceManagement.RemoveFirmwareFile(firmwareFileName);
			return result;
		}

		/// <summary>
		/// Adds the handset at end of processing list so that it is scheduled ASAP.
		/// </summary>
		/// <param name="handsets">The handsets.</param>
		/// <returns>Successful or failed result</returns>
		public Result AddHandsetList(Handset [] handsets)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "RequestHandler.AddHandsetList");
			Result result;
			string additional_info = "";

			foreach (Handset handset in handsets)
			{
				additional_info = additional_info + 
					"DNR:\t" + handset.dnr +
					"\nHandset type:\t" + handset.handsetType + 
					"\nFirmware version:\t" + handset.usedFirmware +
					"\nSystem PARI:\t" + handset.pari +
					"\n---------------------------------\n";
			}
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);
			if (serviceManagement.ProcessState == FWUProcessState.Idle || serviceManagement.ProcessState == FWUProcessState.Paused)
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Adding handsets is allowed");
				result = handsetManagement.AddHandsetList(handsets);
			}
			else
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Adding handsets is not allowed");
				result = Result.ReqFailed;
			}
			return result;
		}

		/// <summary>
		/// Gets the handsets.
		/// </summary>
		/// <param name="handsets">The list of handsets.</param>
		/// <returns>Successful or failed result</returns>
		public Result GetHandsetList(out Handset[] handsets)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "RequestHandler.GetHandsetList");

			Result result = handsetManagement.GetHandsetList (out handsets);

			string additional_info = "";
			foreach (Handset handset in handsets)
			{
				additional_info = additional_info + 
					"DNR:\t" + handset.dnr +
					"\nHandset type:\t" + handset.handsetType + 
					"\nHandset state:\t" + handset.state +
					"\nUploaded no. of bytes:\t" + handset.uploadedBytes +
					"\nNo. of retries:\t" + handset.nrOfRetries +
					"\n---------------------------------\n";
			}
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);

			return result;
		}

		/// <summary>
		/// Gets the process state.
		/// </summary>
		/// <param name="processState">State of the process.</param>
		/// <returns>Successful or failed result</returns>
		public Result GetProcessState (out FWUProcessState processState)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "RequestHandler.GetProcessState");
			processState = serviceManagement.ProcessState;
			string additional_info = "Process state:\t" + processState;
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);
			return Result.ReqSucceeded;
		}

		/// <summary>
		/// Starts the update. This can be called only in State Idle.
		/// </summary>
		/// <returns>Successful or failed result</returns>
		public Result StartUpdate()
		{
			diag.Event ("Starting the update process");
			string additional_info = "Desired FWU process state: Automatic";
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);
			Result result = Result.ReqSucceeded;

			FWUProcessState processState = serviceManagement.ProcessState;
			if (processState != FWUProcessState.Idle)
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Starting is not allowed because the update process state is " + processState.ToString());
				return Result.ReqFailed;
			}

			result = handsetManagement.StartUpdate ();
			if (result == Result.ReqSucceeded)
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Update started");
			}
			else
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Starting the update failed");
			}
			return result;            
		}

		/// <summary>
		/// Cancel the update process. This can be called only in State Ongoing.
		/// </summary>
		/// <returns>Successful or failed result</returns>
		public Result CancelUpdate()
		{
			diag.Event ("Canceling the update process");
			string additional_info = "Desired FWU process state: Idle";
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);
			Result result = Result.ReqSucceeded;

			FWUProcessState processState = serviceManagement.ProcessState;
			if (processState != FWUProcessState.Ongoing)
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Canceling is not allowed because the update process state is " + processState.ToString());
				return Result.ReqFailed;
			}
			result = handsetManagement.CancelUpdate ();
			if (result == Result.ReqSucceeded)
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Update canceled");
			}
			else 
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Canceling the update failed");
			}
			return result;            
		}
		
		/// <summary>
		/// Stop processing new Handsets and finish dataSocket transfers already in progress.
		/// </summary>
		/// <returns>Successful or failed result</returns>
		public Result PauseUpdate()
		{
			diag.Event ("Pausing the update process");
			string additional_info = "Desired FWU process state: Paused";
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);
			Result result = Result.ReqSucceeded;

			FWUProcessState processState = serviceManagement.ProcessState;
			if (processState != FWUProcessState.Ongoing)
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Pausing is not allowed because the update process state is " + processState.ToString());
				return Result.ReqFailed;
			}
			result = handsetManagement.PauseUpdate ();
			if (result == Result.ReqSucceeded)
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Update paused");
			}
			else
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Pausing the update failed");
			}
			return result;            
		}

		/// <summary>
		/// Resume the update process after a pause. This can be called only in State Paused.
		/// </summary>
		/// <returns>Successful or failed result</returns>
		public Result ResumeUpdate()
		{
			diag.Event ("Resuming the update process");
			string additional_info = "Desired FWU process state: Automatic";
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);
			Result result = Result.ReqSucceeded;

			FWUProcessState processState = serviceManagement.ProcessState;
			if (processState != FWUProcessState.Paused)
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Resuming is not allowed because the update process state is " + processState.ToString());
				return Result.ReqFailed;
			}
			result = handsetManagement.ResumeUpdate ();
			if (result == Result.ReqSucceeded)
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Update resumed");
			}
			else 
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "Resuming the update failed");
			}
			return result;            
		}

		/// <summary>
		/// Reschedules the handset.
		/// </summary>
		/// <param name="dnr">The handset DNR.</param>
		/// <returns>Successful or failed result</returns>
		public Result RescheduleHandset(string dnr)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "RequestHandler.RescheduleHandset");
			string additional_info = "Reschedule handset, DNR:\t" + dnr;
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);

			Result result = handsetManagement.RescheduleHandset(dnr);
            
			additional_info = "Rescheduling handset with dnr: " + dnr;            
			if (result == Result.ReqSucceeded)
			{
				additional_info = additional_info + " succeeded";
			}
			else
			{
				additional_info = additional_info + " failed";
			}

			diag.Trace (Diag.TraceLevels.BusinessLogic, additional_info);

			return result;
		}

		/// <summary>
		/// Remove the handset(s) with the state Ready.
		/// </summary>
		/// <returns>Successful or failed result</returns>
		public Result RemoveReadyHandsets()
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "RequestHandler.RemoveReadyHandsets");
			string additional_info = "Removing ready handsets ...";
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);

			Result result = handsetManagement.RemoveReadyHandsets();
            
			additional_info = "Removing ready handsets ";
			if (result == Result.ReqSucceeded)
			{
				additional_info = additional_info + " succeeded";
			}
			else
			{
				additional_info = additional_info + " failed";
			}

			diag.Trace (Diag.TraceLevels.BusinessLogic, additional_info);

			return result;
		}
        
		/// <summary>
		/// Removes the failed handset.
		/// </summary>
		/// <param name="dnr">The handset DNR.</param>
		/// <returns>Successful or failed result</returns>
		public Result RemoveFailedHandset(string dnr)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "RequestHandler.RemoveFailedHandset");
			string additional_info = "Removing failed handset, DNR:\t" + dnr;
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);

			Result result = handsetManagement.RemoveFailedHandset(dnr);
            
			additional_info = "Removing handset with dnr: " + dnr;
			if (result == Result.ReqSucceeded)
			{
				additional_info = additional_info + " succeeded";
			}
			else
			{
				additional_info = additional_info + " failed";
			}

			diag.Trace (Diag.TraceLevels.BusinessLogic, additional_info);

			return result;
		}

		/// <summary>
		/// Get a list with existing firmware files
		/// </summary>
		/// <param name="firmwareList">List with firmware files</param>
		/// <returns>Successful or failed result</returns>
		public Result GetFirmwareList(out string[] firmwareList)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "RequestHandler.GetFirmwareList");
			Result result = serviceManagement.GetFirmwareList (out firmwareList);

			string additional_info = "Existing firmware files:";
			foreach (string firmware in firmwareList)
			{
				additional_info = additional_info + '\n' + firmware;
			}

			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);

			return result;
		}

		/// <summary>
		/// Initializes the RequestHandler class
		/// </summary>
		static public void Initialize()
		{
			// read from the configuration file
			XmlDocument configuration = new XmlDocument();
			configuration.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
			
			XmlNode nChild = configuration.SelectSingleNode("configuration/appSettings");
			XmlAttribute aFile = nChild.Attributes["file"];

			if (aFile != null && aFile.Value.Length > 0)
			{
				if (serviceManagement == null)
				{
					serviceManagement = new ServiceManagement ();
				}
				if (handsetManagement == null)
				{
					handsetManagement = new HandsetManagement (serviceManagement);
				}
				int port = serviceManagement.FwuApiPort;
				if (port == 0)
				{
					port = defaultFwuApiPort;
				}
				try
				{
					if (tcpChannel == null)
					{
						tcpChannel = new TcpChannel (port);
						ChannelServices.RegisterChannel(tcpChannel, false);
					}
					RemotingConfiguration.RegisterWellKnownServiceType(typeof(RequestHandler), TcpChannelName, WellKnownObjectMode.Singleton);
				}
				catch 
				{
					// Service already Initialized. No need to Init, again
				}
			}
			else
			{
				Diag.Instance().Exception ("No configuration settings can be found. Please check the configuration file");
			}
		}	

		/// <summary>
		/// Stops the RequestHandler class
		/// </summary>
		static public void Stop()
		{
			try
			{
				FWUProcessState initialState = serviceManagement.ProcessState;
				if (initialState == FWUProcessState.Ongoing)
				{
					// pause update before closing the remoting channel
					handsetManagement.PauseUpdate();
					// wait for the Paused state to be reached
					while (serviceManagement.ProcessState != FWUProcessState.Paused)
					{
						Thread.Sleep (1000);
					}
					// return to Ongoing state
					serviceManagement.ProcessState = initialState;
				}
				ChannelServices.UnregisterChannel (tcpChannel);
				tcpChannel.StopListening(null);
			}
			catch (System.NullReferenceException nrEx)
			{
				Diag.Instance().Exception (nrEx);
				Diag.Instance().Event (String.Format(CultureInfo.InvariantCulture,"RequestHandler.Stop(): serviceManagement = {0}", (serviceManagement == null)? "null": serviceManagement.ToString()));
				Diag.Instance().Event (String.Format(CultureInfo.InvariantCulture,"RequestHandler.Stop(): handsetManagement = {0}", (handsetManagement == null)? "null": handsetManagement.ToString()));
				Diag.Instance().Event (String.Format(CultureInfo.InvariantCulture,"RequestHandler.Stop(): tcpChannel = {0}", (tcpChannel == null)? "null": tcpChannel.ToString()));
			}
		}

		/// <summary>
		/// Reschedules the moved handset.
		/// </summary>
		/// <param name="handset">The handset.</param>
		/// <returns>Successful or failed result</returns>
		public Result RescheduleMovedHandset(Handset handset)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "RequestHandler.RescheduleMovedHandset");
			string additional_info = "Rescheduling moved handset with DNR: " + handset.dnr +
				"\nNew IP Address:\t" + handset.location +
				"\nNew board number:\t" + handset.board;
			diag.Trace (Diag.TraceLevels.FWUAPI, additional_info);

			Result result = handsetManagement.RescheduleMovedHandset(handset);
            
			additional_info = "Rescheduling moved handset with DNR " + handset.dnr;
			if (result == Result.ReqSucceeded)
			{
				additional_info = additional_info + " succeeded";
			}
			else
			{
				additional_info = additional_info + " failed";
			}

			diag.Trace (Diag.TraceLevels.BusinessLogic, additional_info);

			return result;
		}

		private const string TcpChannelName = "FWUService";
		private const int defaultFwuApiPort = 28010;
		
		private static TcpChannel tcpChannel;
		private Diag diag;  
		private static ServiceManagement serviceManagement;
		private static HandsetManagement handsetManagement;
	}
}
