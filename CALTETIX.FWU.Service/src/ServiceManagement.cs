using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;
using CALTETIX.FWU.Common;

namespace CALTETIX.FWU.Service
{
	/// <summary>
	/// Handles the attributes and allows management of the service.
	/// </summary>
	public class ServiceManagement
	{
		/// <summary>
		/// Gets or sets the state of the process.
		/// </summary>
		/// <value>The state of the process.</value>
		public FWUProcessState ProcessState
		{
			get 
			{
				return processState;
			}
			set
			{
				processState = value;
				try
				{
					dataHandler.SaveFwuProcessState(value);
				}
				catch (Exception ex)
				{
					diag.Exception(ex);
				}
			}
		}

		/// <summary>
		/// Gets the port of the service where it listens for incoming FWUAPI connections.
		/// </summary>
		/// <value>The port of the service.</value>
		public ushort FwuApiPort
		{
			get 
			{
				return dataHandler.FwuApiPort;
			}
		}

		/// <summary>
		/// Gets the configuration parameters.
		/// </summary>
		/// <value>The configuration parameters.</value>
		public CALTETIX.FWU.Common.ConfigurationParameters Parameters
		{
			get 
			{
				return configParam;
			}
		}

		/// <summary>
		/// Gets the used data handler.
		/// </summary>
		/// <value>The data handler.</value>
		public DataHandler UsedDataHandler 
		{
			get 
			{
				return dataHandler;
			}
		}

		/// <summary>
		/// Gets the update periods.
		/// </summary>
		/// <value>The update periods.</value>
		public ArrayList UpdatePeriods
		{
			get 
			{
				return updatePeriods;
			}
		}

		/// <summary>
		/// Initializes a new instance of the ServiceManagement class
		/// </summary>
		public ServiceManagement()
		{
			dataHandler = new DataHandler();
				
			configParam = new ConfigurationParameters();
			processState = dataHandler.GetFwuProcessState();
			updatePeriods = new ArrayList();
			// Create an empty list, the associations will be initialized when checking
			// the firmware list
			associations = new Hashtable ();
			diag = Diag.Instance();

			dataHandler.LoadConfigurationData(ref configParam, ref updatePeriods, ref associations);
			diag.Trace (Diag.TraceLevels.BusinessLogic, "ServiceManagement initialized");
		}

		/// <summary>
		/// Sets the configuration parameters.
		/// </summary>
		/// <param name="parameters">The configuration parameters.</param>
		/// <returns>Successful or failed result</returns>
		public Result SetConfigurationParameters(ConfigurationParameters parameters)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "ServiceManagement.SetConfigurationParameters");
			Result result = Result.OtherFailure;
			if (dataHandler.SaveConfigurationData (parameters, updatePeriods, associations))
			{
				configParam = parameters;
				result = Result.ReqSucceeded;
			}
			return result;
		}

		/// <summary>
		/// Gets the configuration parameters.
		/// </summary>
		/// <param name="parameters">The configuration parameters.</param>
		/// <returns>Successful or failed result</returns>
		public Result GetConfigurationParameters (out ConfigurationParameters parameters)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "ServiceManagement.GetConfigurationParameters");
			parameters = configParam;
			Result result = Result.ReqSucceeded;
			return result;
		}

		/// <summary>
		/// Sets the update periods.
		/// </summary>
		/// <param name="periods">The update periods.</param>
		/// <returns>Successful or failed result</returns>
		public Result SetUpdatePeriods (UpdatePeriod[] periods)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "ServiceManagement.SetUpdatePeriods");
			Result result = Result.OtherFailure;
			if (dataHandler.SaveConfigurationData (configParam, ArrayList.Adapter (periods), associations))
			{
				updatePeriods = ArrayList.Adapter (periods);
				result = Result.ReqSucceeded;
			}
			return result;
		}

		/// <summary>
		/// Gets the update periods.
		/// </summary>
		/// <param name="periods">The update periods.</param>
		/// <returns>Successful or failed result</returns>
		public Result GetUpdatePeriods (out UpdatePeriod[] periods)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "ServiceManagement.GetUpdatePeriods");
			periods = (UpdatePeriod[]) updatePeriods.ToArray (typeof(UpdatePeriod));
			Result result = Result.ReqSucceeded;
			return result;
		}

		/// <summary>
		/// Sets the firmware handset.
		/// </summary>
		/// <param name="firmwareVersion">The firmware version.</param>
		/// <param name="handsetType">Type of the handset.</param>
		/// <returns>Successful or failed result</returns>
		public Result SetFirmwareHandsetAssociation (string firmwareVersion, HandsetTypes handsetType)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "ServiceManagement.SetFirmwareHandsetAssociation");
			Result result = Result.OtherFailure;

			// verify if association already exists --> do nothing and return
			if (associations.ContainsKey(handsetType) && ((FirmwareHandsetAssociation) associations[handsetType]).firmwareFile.Equals(firmwareVersion,StringComparison.InvariantCultureIgnoreCase))
			{
				diag.Trace (Diag.TraceLevels.BusinessLogic, "ServiceManagement, Association already defined");
				return Result.ReqSucceeded;
			}
			
			// remove existing association for this handset type
			associations.Remove(handsetType);

			// insert new association
			FirmwareHandsetAssociation association = new FirmwareHandsetAssociation();
			association.handsetType = handsetType;
			association.firmwareFile = firmwareVersion;
			
			associations.Add (handsetType, association);

			diag.Equals ("ServiceManagement.Save");
			if (dataHandler.SaveConfigurationData (configParam, updatePeriods, associations))
			{
				result = Result.ReqSucceeded;
			}
			// There is no way to signal the dispatcher that the currently processed file is out of scope.
			// Hopefully this is corrected by the user by first stopping the service, changing the configuration
			// file and then restarting the service.
			return result;
		}

		/// <summary>
		/// Gets the firmware handset associations
		/// </summary>
		/// <param name="assoc">The associations.</param>
		/// <returns>Successful or failed result</returns>
		public Result GetFirmwareHandsetAssociations (out FirmwareHandsetAssociation[] assoc)
		{
			diag.Trace (Diag.TraceLevels.BusinessLogic, "ServiceManagement.GetFirmwareHandsetAssociations");
			assoc = new FirmwareHandsetAssociation[associations.Count];
			associations.Values.CopyTo(assoc,0);
			return Result.ReqSucceeded;
		}

		/// <summary>
		/// Sends the firmware file
		/// </summary>
		/// <param name="firmwareFileName">Name of the firmware file</param>
		/// <returns>Successful or failed result</returns>
		public Result SendFirmwareFile(byte [] fileData, string firmwareFileName)
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "ServiceManagement.SendFirmwareFile");
			if (!IsPlainFileName(firmwareFileName))
			{
				diag.Event(firmwareFileName + " is not a valid firmware file name");
				return Result.OtherFailure;
			}
			AsyncStoreFile aaf = new AsyncStoreFile(dataHandler.SaveFirmwareFile);
			aaf.BeginInvoke(fileData, firmwareFileName, new AsyncCallback(FileSaved), aaf);
			return Result.ReqSucceeded;
		}

		/// <summary>
		/// Removes the firmware file
		/// </summary>
		/// <param name="firmwareFileName">Name of the firmware file</param>
		/// <returns>Successful or failed result</returns>
		public Result RemoveFirmwareFile(string firmwareFileName)
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "ServiceManagement.RemoveFirmwareFile");
			if (!IsPlainFileName(firmwareFileName))
			{
				diag.Event(firmwareFileName + " is not a valid firmware file name");
				return Result.OtherFailure;
			}
			AsyncDeleteFile daf = new AsyncDeleteFile(dataHandler.RemoveFirmwareFile);
			daf.BeginInvoke(firmwareFileName, new AsyncCallback(FileDeleted), new object [] {daf, firmwareFileName});
			return Result.ReqSucceeded;
		}
		
		/// <summary>
		/// Get a list with existing firmware files
		/// </summary>
		/// <param name="firmwareList">List with firmware files</param>
		/// <returns>Successful or failed result</returns>
		public Result GetFirmwareList(out string [] firmwareList)
		{
			diag.Trace(Diag.TraceLevels.BusinessLogic, "ServiceManagement.GetFirmwareList");
			Result result = Result.ReqSucceeded;
			ArrayList files = dataHandler.GetFirmwareList();
			firmwareList = new string[files.Count];
			files.CopyTo(firmwareList, 0);
			return result;
		}


		/// <summary>
		/// Gets the type of the firmware version.
		/// </summary>
		/// <param name="type">The handset type.</param>
		/// <returns>firmware file name</returns>
		public string GetFirmwareVersion(HandsetTypes type)
		{
			if (associations.ContainsKey(type))
			{
				return ((FirmwareHandsetAssociation)associations[type]).firmwareFile;
			}
			return String.Empty;
		}

		private void FileDeleted(IAsyncResult result)
		{
			object [] state = (object[]) result.AsyncState;

			AsyncDeleteFile daf = (AsyncDeleteFile) state[0];
			daf.EndInvoke(result);
			// check if this is used and if we have to set to empty the firmware
			bool needToRemove = false;
			CALTETIX.FWU.Common.HandsetTypes handsetType = default(CALTETIX.FWU.Common.HandsetTypes);
			string fileName = (string) state[1];

			CALTETIX.FWU.Common.FirmwareHandsetAssociation [] assoc;

			if (this.GetFirmwareHandsetAssociations(out assoc) == CALTETIX.FWU.Common.Result.ReqSucceeded && assoc != null)
			{
				diag.Event("The following firmware file will be deleted " + fileName);
			}
            // Clear association of firmware that has been deleted
            lock (typeof(HandsetCollection))
            {
                foreach (CALTETIX.FWU.Common.FirmwareHandsetAssociation ass in assoc)
                {
                    if (ass.firmwareFile.Equals (fileName))
                    {
                        needToRemove = true;
                        handsetType = ass.handsetType;
                        break;
                    }
                }
            }
			if (needToRemove)
			{
				// set to empty the entry in the association
				this.SetFirmwareHandsetAssociation (String.Empty, handsetType);
			}
		}

		private static bool IsPlainFileName(string fileName)
		{
			if (String.IsNullOrEmpty(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				return false;
			}
			return fileName != "." && fileName != "..";
		}

		static private void FileSaved(IAsyncResult result)
		{
			ServiceManagement.AsyncStoreFile aaf = (ServiceManagement.AsyncStoreFile) result.AsyncState;
			aaf.EndInvoke(result);
		}
		
		#region Private members
		private delegate void AsyncDeleteFile(string fileName);
		private delegate void AsyncStoreFile(byte [] fileData, string fileName);
                  		
		private DataHandler dataHandler;

		private Diag diag;
		private ConfigurationParameters configParam;
		private FWUProcessState processState;
		private ArrayList updatePeriods;
		private Hashtable associations;
		#endregion
	}
}
