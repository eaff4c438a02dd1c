/*
 * Keeps one shared table of DECT system rows from the data store, hands out DectSystem wrappers
 * for them, and lets callers watch that table for row changes and deletions. Construction also
 * starts a ten-second timer. On each tick, the handler checks whether the DDS is running and
 * raises at most one alarm per outage, spaced from the previous alarm time.
 */
using System;
using System.Data;
using System.Timers;

namespace FENVAVEL
{
	/// <summary>
	/// Summary description for DectSystemCollection.
	/// </summary>
	public class DectSystemCollection
	{
		private DectDataSet.DectSystemDataTable	dectSystems;
		private Diag							diag;
		private static volatile DectSystemCollection singleton = null;
		public const int TargetDectSystemId = 1;
		public const int PrepareDectSystemId = 2;

		// DDS Timer attributes.
		private const int RefreshInterval = (10 * 1000);	// 10 seconds
		private System.Timers.Timer refreshTimer = null;
		private bool ddsAlarmEmailSent = false;
		/// <summary>
		/// Set five minutes after construction, so the first alarm waits for whatever
		/// GetNextAlarmTime derives from that point.
		/// </summary>
		private DateTime previousAlarmTime;
		
		public static DectSystemCollection Instance()
		{
			// Ensure that the only one instance of the DectSystemCollection exists.
			try 
			{
				if (null == singleton)
				{
					// The second null test stops two threads that both passed the first test from
					// each building an instance. If the constructor throws, the exception is
					// logged and null is returned.
					lock (typeof(Data)){
						if (null == singleton) singleton = new DectSystemCollection(); 
					}
				}
			}
			catch (Exception ex)
			{
				Global.GetDiag().Exception(ex);
			}
			return singleton;
		}
		private DectSystemCollection()
		{
			dectSystems = Data.Instance().GetDectSystems();
			diag = Global.GetDiag();
			this.previousAlarmTime = DateTime.Now.AddMinutes(5);

			refreshTimer = new System.Timers.Timer();
			refreshTimer.Elapsed += new ElapsedEventHandler(OnRefreshTimer);
			refreshTimer.Interval = RefreshInterval;
			refreshTimer.Start();
		}

		/// <summary>
		/// Method for creating a Dect system, based on given ID, port and ip-address.
		/// </summary>
		/// <param name="ID">Dect system ID</param>
		/// <param name="port">Dect system port</param>
		/// <param name="ipaddress">DDS IP address.</param>
		public void CreateDectSystem(int ID, int port, string ipaddress)
		{
			// A duplicate ID leaves both the table and the store untouched.
			if (dectSystems.FindByDectSystemID(ID) == null)
			{
				dectSystems.AddDectSystemRow(0,0,ipaddress,ID,String.Empty,port,0,0,0,0,0,1,String.Empty,0,0,0,0, false);
				Data.Instance().Save();
			}
		}

		/// <summary>
		/// Method to retrieve the Dect system denoted by given ID.
		/// </summary>
		/// <param name="id">id of Dect System to retrieve</param>
		/// <returns></returns>
		public DectSystem GetDectSystem(int id)
		{
			DectDataSet.DectSystemRow dsRow = dectSystems.FindByDectSystemID(id);
			if (dsRow != null)
			{
				// Each call builds a new wrapper over the same row, so wrappers share their data
				// through the row rather than through their own fields.
				return new DectSystem(dsRow);
			}
			return null;
		}

		public void NotifyMe(DataRowChangeEventHandler notification)
		{
			// One handler receives both changes and deletions, and UnNotifyMe must be given the
			// same delegate to remove it from both events.
			dectSystems.RowChanged += notification;
			dectSystems.RowDeleted += notification;
		}

        public void OnRefreshTimer(object sender, System.Timers.ElapsedEventArgs eventArgs)
        {
            ReportDDSDown();
        }

		public void UnNotifyMe(DataRowChangeEventHandler notification)
		{
			dectSystems.RowChanged -= notification;
			dectSystems.RowDeleted -= notification;
		}

        private void ReportDDSDown()
        {
            if (!Protocol.Instance().DDSIsRunning)
            {
                if (Global.AlarmNotificationEnabled())
                {
                    DateTime nextAlarmTime;
                    String message = String.Empty;

                    // The timer raises Elapsed on thread-pool threads, so ticks can overlap. The
                    // lock keeps the time check, the send and the flag update together.
                    lock (this)
                    {
                        nextAlarmTime = Global.GetNextAlarmTime(this.previousAlarmTime);

                        if ((false == ddsAlarmEmailSent && (DateTime.Now >= nextAlarmTime)))
                        {

                            message = String.Format(System.Globalization.CultureInfo.InvariantCulture, "The DDS service is down: is not running or is not functioning properly, time {0} {1}", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString());
                            diag.Trace(4, message);

                            if (Global.SendAlarmNotification("DDS failure", message, Global.AlarmEventIds.DdsFailure))
                            {
                                // The flag is set only when the send succeeds. A failed send is
                                // therefore tried again on a later tick, once the next alarm time
                                // is reached, because previousAlarmTime still moves forward below.
                                ddsAlarmEmailSent = true;
                            }

                            previousAlarmTime = DateTime.Now;
                        }
                        else
                        {
                            message = String.Format(System.Globalization.CultureInfo.InvariantCulture, "DectSystemCollection.ReportDDSDown, still in reaction time until {0} {1}", nextAlarmTime.ToLongDateString(), nextAlarmTime.ToLongTimeString());
                            diag.Trace(4, message);
                        }
                    }
                }
            }
            else
            {
                // Once the DDS is seen running again, the alarm is re-armed for the next outage.
                this.ddsAlarmEmailSent = false;
            }
        }
	}
}
