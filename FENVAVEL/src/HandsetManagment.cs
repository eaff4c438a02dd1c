using System;
using System.Collections;
using System.Data;
using CALTETIX.FWU.Common;

namespace CALTETIX.FWU.Common
{
	/// -------------------------------------------------------------------------------
	/// <summary>
	/// Selectd Handset data structure
	/// </summary>
	/// -------------------------------------------------------------------------------
	public struct HandsetType
	{
		public int PPModelID;
		public string PPModelName;
		public HandsetType (int model, string name)
		{
			PPModelID = model;
			PPModelName = name;
		}
	}
}

namespace FENVAVEL
{

	/// <summary>
	/// Handset management taks, delegated from MainProgram class to
	/// decrease complexity of that class
	/// </summary>
	public class HandsetManagment
	{
		/// <summary>
		/// Diagnostics message handler
		/// </summary>
		private Diag diagnostics;

		/// <summary>
		/// Reference to Handset data table
		/// </summary>
		private DectDataSet handsetDatabase;

		/// <summary>
		/// Maps each HandsetTypes value, stored as an int key, to its PP model ID. Only the enum
		/// values listed in DefineHandsetsModelID get an entry.
		/// </summary>
		private Hashtable handsetsModelID;

		public HandsetManagment()
		{
			diagnostics = Global.GetDiag();
			// Every method in this class that touches the dataset takes this same lock on
			// typeof(Data). Any new access should take it too.
			lock (typeof(Data))
			{
				handsetDatabase = Data.Instance().GetDataSet();
			}
			handsetsModelID = new Hashtable();
			// The map must be filled before any lookup. FindHandsetTypeByModelID and
			// GetHandsetTypesList index it with every enum value.
			DefineHandsetsModelID();
			diagnostics.Trace(5, "FWU Handset managment started");
		}

		private void DefineHandsetsModelID()
		{
			// Enum values not named in the switch get no entry, so lookups for them return null.
			// Hashtable.Add throws on a repeated key, so each enum value may be added only once.
			foreach (int x in Enum.GetValues(typeof(HandsetTypes)))
			{
				switch (x)
				{
					case 228196395:
						handsetsModelID.Add(x, 415240);
						break;
					case 228196396:
						handsetsModelID.Add(x, 415241);
						break;
					case 228196406:
						handsetsModelID.Add(x, 415246);
						break;
					case 228196410:
						handsetsModelID.Add(x, 415245);
						break;
					case 228196411:
						handsetsModelID.Add(x, 415312);
						break;
					default:
						break;
				}
			}
		}

		/// -------------------------------------------------------------------------------
		/// <summary>
		/// Check if PP Handset Model ID is in one of the selected ID's
		/// </summary>
		/// <param name="ppModelID">PP Handset Model ID</param>
		/// <param name="selectedModelIDs">Array of handset model ID's</param>
		/// <returns>true if PP Handset Model ID are selected or if nothing was selected</returns>
		/// -------------------------------------------------------------------------------
		private bool IsHandsetTypeSelected (int ppModelID, int[] selectedModelIDs)
		{
			bool selected = false;
			// An empty selection means there is no model filter, so every model counts as
			// selected. A null array throws here instead.
			if (selectedModelIDs.GetLength(0) == 0)
			{
				selected = true;
			}
			else
			{
				foreach(int modelID in selectedModelIDs) 
				{
					if (ppModelID == modelID) 
					{
						selected = true;
						break;
					}
				}
			}
			return selected;
		}

		/// -------------------------------------------------------------------------------
		/// <summary>
		/// Move all handsets to idle
		/// </summary>
		/// -------------------------------------------------------------------------------
		private void RemoveAllHandsets() 
		{
			// If the table is not a SubscriptionDataTable, the cast gives null and nothing is
			// reset.
			DectDataSet.SubscriptionDataTable subscriptions = GetHandsetList() as DectDataSet.SubscriptionDataTable;
			if (subscriptions != null) 
			{
				lock (typeof(Data))
				{
					// Each matching row is reset with ignoreIdle set, so rows already IDLE are
					// left as they are. Save runs once after the whole batch, and not at all when
					// no row matches.
					string filter = Global.FwuManager.GetFilterString(true);
					DataRow[] rows = subscriptions.Select(filter, "Number ASC");
					if (rows != null && rows.Length > 0) 
					{
						foreach(DataRow row in rows) 
						{
							ResetFwuDataForSubscription(row as DectDataSet.SubscriptionRow, true);
						}
						Data.Instance().Save();
					}
				}
			}
		}

		/// -------------------------------------------------------------------------------
		/// <summary>
		/// Filter string for the subscription table.
		/// </summary>
		/// <param name="number">Directory number of the handset to match</param>
		/// <returns>Filter string</returns>
		/// -------------------------------------------------------------------------------
		internal string GetSubscriptionFilter(string number)
		{
			// Single quotes are doubled so the number stays one literal in the Select expression,
			// e.g. O'Neil becomes 'O''Neil'. A null number is treated as empty rather than
			// throwing.
			return string.Format("Number = '{0}'", (number ?? string.Empty).Replace("'", "''"));
		}

		/// -------------------------------------------------------------------------------
		/// <summary>
		/// Return if handset exists in the database
		/// </summary>
		/// <param name="dnr">Number of the handset, if there is no handset with this number
		/// return false, otherwise it leaves</param>
		/// <returns>Returns true if handset exists in the database otherwise false</returns>
		/// -------------------------------------------------------------------------------
		internal bool HandsetPresent(string dnr)
		{
			bool handsetPresent = false;
			// Unlike the Select filter, this comparison ignores case. A null dnr never matches, so
			// the method returns false.
			DectDataSet.SubscriptionRow[] rows = (DectDataSet.SubscriptionRow[])GetHandsetList().Select(Global.FwuManager.GetFilterString(true), "Number ASC");
			foreach (DectDataSet.SubscriptionRow row in rows)
			{
				if( row.Number.Equals( dnr, StringComparison.InvariantCultureIgnoreCase))
				{
					handsetPresent = true;
					break;
				}
			}
			return handsetPresent; 
		}

		/// -------------------------------------------------------------------------------
		/// <summary>
		/// Resets FWU specific subscription values to their default state.
		/// </summary>
		/// <param name="subscription">Subscription row</param>
		/// <param name="ignoreIdle">Ignores idle handsets since those handsets don't need to be resetted.
		/// States <> Idle of the Handset are reset.
		/// </param>
		/// -------------------------------------------------------------------------------
		internal void ResetFwuDataForSubscription(DectDataSet.SubscriptionRow subscription, bool ignoreIdle)
		{
			// A null row is ignored. This method only changes the row; the caller must call
			// Data.Instance().Save().
			if (subscription != null)
			{
				lock (typeof(Data))
				{
					// check if this row has not yet been reset and we need to reset it -> ignore idle states
					// this case may occur when handsets did not respond for a power failure (NEM).
					if (ignoreIdle && subscription.FWUState == (int)HandsetState.IDLE)
					{
						return;
					}
				
					// Both timestamps are cleared to DateTime.MinValue in one chained assignment.
					subscription.FWULastCommunicationTime	= subscription.FWULastRetryTime = DateTime.MinValue;
					subscription.FWUPresent			= false;
					subscription.FWUProgress			= 0;
					subscription.FWURetryAttempts	= 0;
					subscription.FWUState				= (int)HandsetState.IDLE;
				}
			}
		}


		/// -------------------------------------------------------------------------------
		/// <summary>
		/// Weryfies if handsets from the list are present in the handsets data file
		/// and set FWUPresent if so.
		/// </summary>
		/// -------------------------------------------------------------------------------
		public bool AddHandsetList(HandsetsList handsetList)
		{
			bool success = false;
			lock (typeof(Data))
			{
				// get the subscription and select not scheduled handsets
				DectDataSet.SubscriptionDataTable subscriptions = handsetDatabase.Subscription;
				DectDataSet.SubscriptionRow[] selectedRows = (DectDataSet.SubscriptionRow[])subscriptions.Select(Global.FwuManager.GetFilterString(false) ,"Number ASC");
				
				// iterate over the selected handsets
				string prefix			= string.Empty;
				string suffix			= string.Empty;
				int lengthNoSuffix		= 0;
				long parsedNumber		= 0;
				foreach (DectDataSet.SubscriptionRow subscription in selectedRows) 
				{
					// prefix, suffix and lengthNoSuffix are scratch outputs reused for each row;
					// only the numeric result is compared. From and To both -1 means no range was
					// chosen. Otherwise the range is inclusive, so From 100 and To 199 take both
					// 100 and 199. A row in range whose model is not selected gets FWUPresent set
					// to false, so this can also unmark a row. Rows outside the range keep their
					// flag.
					parsedNumber = Global.FwuManager.ParseNumber(subscription.Number, ref prefix, ref suffix, ref lengthNoSuffix);
					// if the range was not selected, or the current handset is in the required range
					if ((handsetList.From == -1 && handsetList.To == -1) || (parsedNumber >= handsetList.From && parsedNumber <= handsetList.To)) 
					{
						// mark the handset as present
						subscription.FWUPresent = IsHandsetTypeSelected(subscription.PPModelID, handsetList.Types);
					}
				}

				// Save runs and decides the result even when no row was in range.
				success = Data.Instance().Save();
			}

			return success;
		}

		/// -------------------------------------------------------------------------------
		/// <summary>
		/// Find handset PP Model ID using Handset Type
		/// </summary>
		/// <param name="type">Handset Type</param>
		/// <returns>ID of the handset model</returns>
		/// -------------------------------------------------------------------------------
		public int FindHandsetModelIDByType(HandsetTypes type)
		{
			int modelID = -1;
			// The Hashtable indexer returns null for a missing key, so an unmapped type gives -1.
			if (handsetsModelID[(int)type] != null)
				modelID = (int)handsetsModelID[(int)type];
			return modelID;
		}

		/// -------------------------------------------------------------------------------
		/// <summary>
		/// Find handset PP Model type using PP ID eq. 415240, 415241 etc
		/// </summary>
		/// <param name="modelID">Model ID</param>
		/// <returns>Handset type of the model, or null</returns>
		/// -------------------------------------------------------------------------------
		public object FindHandsetTypeByModelID(int modelID)
		{
			object type = null;
			foreach (HandsetTypes x in Enum.GetValues(typeof(HandsetTypes)))
			{
				// Every enum value must have a map entry, because unboxing a missing entry throws.
				// The loop does not stop at a match, so if two types share a model ID the last one
				// wins. The result is null when none match.
				if ((int)handsetsModelID[(int)x] == modelID) 
					type = x;
			}

			return type;
		}

		/// -------------------------------------------------------------------------------
		/// <returns cref="DectDataSet.SubscriptionDataTable"></returns>
		/// -------------------------------------------------------------------------------
		public DataTable GetHandsetList()
		{
			return handsetDatabase.Subscription;
		}

		/// -------------------------------------------------------------------------------
		/// <summary>
		/// Get all of the handset types defined in the system datafile
		/// </summary>
		/// <returns>Handset definitions array</returns>
		/// -------------------------------------------------------------------------------
		public HandsetType[] GetHandsetTypesList()
		{
			ArrayList lst				= new ArrayList();

			lock(typeof(Data))
			{
				DectDataSet.HandsetTypesDataTable handsetTypesTable = handsetDatabase.HandsetTypes;
				// The HandsetTypes table is filled only while it is empty, and only from mapped
				// types that PpData knows. The new rows are not saved here, and later calls reuse
				// the table as it is.
				if(handsetTypesTable.Rows.Count == 0)
				{
					PpData pp			= PpData.Instance();
					foreach (int x in Enum.GetValues(typeof(HandsetTypes)))
					{
						if(pp.IsHandsetDefined(handsetsModelID[x].ToString()))
						{
							DectDataSet.HandsetTypesRow row	= null;
							row	= handsetTypesTable.NewHandsetTypesRow();
							row.HandsetTypeName				= pp.GetPpType( handsetsModelID[x].ToString());
							row.HandsetTypeID					= (int)handsetsModelID[x];
							handsetTypesTable.AddHandsetTypesRow(row);
						}
					}
				}
				foreach(DectDataSet.HandsetTypesRow row in handsetTypesTable)
				{
					HandsetType handsetType = new HandsetType(row.HandsetTypeID, row.HandsetTypeName);
					lst.Add(handsetType);
				}
			}
			return (HandsetType[])lst.ToArray(typeof(HandsetType));
		}

		/// -------------------------------------------------------------------------------
		/// <summary>
		/// Removes the handsets form the database
		/// </summary>
		/// -------------------------------------------------------------------------------
		public bool RemoveHandsets(string[] handsetList)
		{
			bool success = false;
			// A null list returns false. An empty list returns true without saving. Unknown
			// numbers are skipped, and only the first matching row is reset, in every state
			// because ignoreIdle is false.
			if (handsetList != null)
			{
				if (handsetList.Length > 0)
				{
					lock(typeof(Data))
					{
						foreach(string number in handsetList)
						{
							// get the handset from number
							DectDataSet.SubscriptionRow[] rows	= (DectDataSet.SubscriptionRow[])handsetDatabase.Subscription.Select(GetSubscriptionFilter(number));
							if (rows.Length > 0)
							{
								DectDataSet.SubscriptionRow row	= rows[0];
								// remove FWUPresent and FWUState = Pending, move other states to Idle
								ResetFwuDataForSubscription(row, false);
							}
						}
						success		= Data.Instance().Save();
					}
				}
				else
				{
					success = true;
				}
			}
			
			return success;
		}

		/// -------------------------------------------------------------------------------
		/// <summary>
		/// Scan handsets from the list and update the current list respectivly.
		/// </summary>
		/// <param name="handsetList">Handsets list to scan with pending progress states</param>
		/// -------------------------------------------------------------------------------
		public bool UpdateHandsetList(Handset[] handsetList)
		{
			bool success = false;
			if (handsetList != null && handsetList.Length > 0)
			{
				Hashtable schedule = new Hashtable();
				lock(typeof(Data))
				{
					diagnostics.Trace(5, "HandsetManagement.UpdateHandsetList: Locked...");
					ArrayList currentHandsetList	= new ArrayList();
					// The list starts with every filtered row. Each reported row that was already
					// present is removed, so what is left are rows the service no longer reports.
					currentHandsetList.AddRange(handsetDatabase.Subscription.Select(Global.FwuManager.GetFilterString(true)));
					bool changed					= false;
					PpData pp	= PpData.Instance();

					foreach(CALTETIX.FWU.Common.Handset newHandset in handsetList)
					{
						DectDataSet.SubscriptionRow[] rows	= (DectDataSet.SubscriptionRow[])handsetDatabase.Subscription.Select(GetSubscriptionFilter(newHandset.dnr));
						if (rows.Length > 0)
						{
							DectDataSet.SubscriptionRow subscription				= rows[0];
							// PPModelID is overwritten only when PpData knows the mapped ID. A
							// handsetType with no map entry throws on ToString.
							if (pp.IsHandsetDefined(handsetsModelID[(int)newHandset.handsetType].ToString()))
							{
								subscription.PPModelID = (int)handsetsModelID[(int)newHandset.handsetType];
							}
							subscription.FWULastCommunicationTime	= newHandset.lastCommunicationTime;
							subscription.FWULastRetryTime			= newHandset.lastRetryTime;
							subscription.FWUProgress				= newHandset.uploadedBytes;
							subscription.FWURetryAttempts			= newHandset.nrOfRetries;
							subscription.FWUState					= (int)newHandset.state;
							
							// mark that the handset is present
							if (subscription.FWUPresent)
							{
								currentHandsetList.Remove(subscription);
							}
							else
							{
								subscription.FWUPresent = true;
							}

							if(newHandset.state == HandsetState.MOVED || newHandset.state == HandsetState.MOVED_OK)
							{
								// Hashtable.Add throws if the same subscription is reported as
								// moved twice in one list.
								schedule.Add(subscription, newHandset.location);
							}
							
							changed = true;
						}
					}
					// Unreported rows are reset and the data saved only if at least one reported
					// handset matched a subscription. Otherwise nothing is written and the method
					// returns true.
					if (changed)
					{
						if (currentHandsetList.Count > 0)
						{
							diagnostics.Event(string.Empty + currentHandsetList.Count + " found subscriptions not present in FWU Service");
							foreach (DectDataSet.SubscriptionRow subscription in currentHandsetList)
							{
								DectDataSet.SubscriptionRow[] rows	= (DectDataSet.SubscriptionRow[])handsetDatabase.Subscription.Select(this.GetSubscriptionFilter(subscription.Number));
								// ignoreIdle is true, so unreported rows that are already IDLE
								// stay untouched.
								ResetFwuDataForSubscription(rows[0], true);
							}				
						}
						success	= Data.Instance().Save();
					} 
					else
					{
						success = true;
					}
				}
				diagnostics.Trace(5, "HandsetManagement.UpdateHandsetList: End Locked...");
				// Moved handsets are rescheduled after Save, outside the Data lock.
				foreach(DectDataSet.SubscriptionRow row in schedule.Keys)
				{
					Global.FwuManager.RescheduleMovedHandset(row,schedule[row] as string);
				}
			} 
			else 
			{
				// A null or empty report means the service has no handsets, so all filtered rows
				// go to idle. The result is true whatever Save returns.
				RemoveAllHandsets();
				success = true;
			}

			return success;
		}

	}
}
