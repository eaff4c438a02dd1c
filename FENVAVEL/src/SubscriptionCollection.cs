namespace FENVAVEL
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Diagnostics;
    using System.Globalization;
    using System.Text;
    using System.Timers;

    /// <summary>
    /// Process-wide holder for the subscription table loaded from Data.Instance(); every query
    /// builds a fresh DataView over that table and turns matching rows into Subscription objects,
    /// while a 30-second timer re-polls the rows whose state has not settled.
    /// </summary>
    public class SubscriptionCollection
    {
        /// <summary>
        /// Equals 30000 in decimal, the same value the constructor gives refreshTimer.Interval in
        /// milliseconds.
        /// </summary>
        private const int RefreshInterval = 0x7530;
        private static Diag diag;
        /// <summary>
        /// Guards both the lazy creation of the singleton and every filtered read or insert on
        /// subscriptions; Monitor locks are reentrant, so a method holding it can call another
        /// method that takes it again on the same thread.
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// One flag shared by Refresh, RefreshPerfData and RefreshSubscribed; while it is set, a
        /// second entry into either of the first two only writes a trace line and returns.
        /// </summary>
        private static bool refreshing;
        private Timer refreshTimer;
        private DectDataSet.SubscriptionDataTable subscriptions;
        /// <summary>
        /// Volatile so that the unlocked null check in Instance sees a fully published reference.
        /// </summary>
        private static volatile SubscriptionCollection singleton = null;

        private SubscriptionCollection()
        {
            // diag is static but assigned here, so it is set only once the first instance has been
            // constructed.
            diag = Global.GetDiag();
            refreshing = false;
            this.subscriptions = Data.Instance().GetSubscriptions();
            this.refreshTimer = new Timer();
            // System.Timers.Timer raises Elapsed on thread-pool threads and, with AutoReset left
            // at its default, keeps firing every interval until stopped.
            this.refreshTimer.Elapsed += new ElapsedEventHandler(this.OnRefreshTimer);
            this.refreshTimer.Interval = 30000.0;
            this.refreshTimer.Start();
            foreach (DectDataSet.SubscriptionRow row in this.subscriptions)
            {
                // Copies RPN and PIN into NewRPN and NewPIN for each loaded row, using an empty
                // string where the source column is null.
                row.NewRPN = row.IsRPNNull() ? string.Empty : row.RPN;
                row.NewPIN = row.IsPINNull() ? string.Empty : row.PIN;
            }
        }

        /// <summary>
        /// Double-checked creation: the outer check skips the lock once the instance exists, and
        /// the inner check stops two threads that both saw null from building two instances. When
        /// construction throws, singleton is not assigned and the method returns it as it stands.
        /// </summary>
        public static SubscriptionCollection Instance()
        {
            try
            {
                if (singleton == null)
                {
                    lock (lockObject)
                    {
                        if (singleton == null)
                        {
                            singleton = new SubscriptionCollection();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                diag.Exception(exception);
            }
            return singleton;
        }

        public int CountPrepNumber(string prepNumber)
        {
            int count = 0;
            lock (lockObject)
            {
                try
                {
                    using (DataView view = new DataView(this.subscriptions))
                    {
                        // Single quotes are doubled so the value stays one RowFilter string
                        // literal; for example O'Neil becomes 'O''Neil'. A null prepNumber is
                        // filtered as the empty string.
                        view.RowFilter = General.Format("PrepNumber = '{0}'", new object[] { (prepNumber ?? string.Empty).Replace("'", "''") });
                        count = view.Count;
                    }
                }
                catch (Exception exception)
                {
                    diag.Exception(exception);
                }
            }
            return count;
        }

        public int CountStatus(Subscription.Status status, int dectSystemID)
        {
            int count = 0;
            lock (lockObject)
            {
                try
                {
                    using (DataView view = new DataView(this.subscriptions))
                    {
                        // The enum is cast to its integer value and written quoted, so with
                        // dectSystemID 3 and a status whose value is 4 the filter reads
                        // DectSystemID = '3' AND Status = '4'.
                        view.RowFilter = General.Format("DectSystemID = '{0}' AND Status = '{1}'", new object[] { dectSystemID, (int) status });
                        count = view.Count;
                    }
                }
                catch (Exception exception)
                {
                    diag.Exception(exception);
                }
            }
            return count;
        }

        public int CountStatusNot(Subscription.Status status, int dectSystemID)
        {
            int count = 0;
            lock (lockObject)
            {
                try
                {
                    using (DataView view = new DataView(this.subscriptions))
                    {
                        view.RowFilter = General.Format("DectSystemID = '{0}' AND Status <> '{1}'", new object[] { dectSystemID, (int) status });
                        count = view.Count;
                    }
                }
                catch (Exception exception)
                {
                    diag.Exception(exception);
                }
            }
            return count;
        }

        public int CountTotal(int dectSystemID)
        {
            int count = 0;
            lock (lockObject)
            {
                try
                {
                    using (DataView view = new DataView(this.subscriptions))
                    {
                        // Unlike the other counters, a failure here returns -1 instead of 0, so
                        // callers can tell an error apart from a system with no rows.
                        view.RowFilter = General.Format("DectSystemID = '{0}'", new object[] { dectSystemID });
                        count = view.Count;
                    }
                }
                catch (Exception exception)
                {
                    diag.Exception(exception);
                    count = -1;
                }
            }
            return count;
        }

        public int CountUsedLicences(int dectSystemID)
        {
            int count = 0;
            lock (lockObject)
            {
                try
                {
                    using (DataView view = new DataView(this.subscriptions))
                    {
                        // Status values 1 and 0 are excluded before the loop looks at IPUI.
                        view.RowFilter = string.Format(CultureInfo.InvariantCulture, "DectSystemID = '{0}' AND Status <> '{1}' AND Status <> '{2}'", new object[] { dectSystemID, 1, 0 });
                        foreach (DataRowView view2 in view)
                        {
                            // A row with no IPUI counts as used without any further check.
                            if (((DectDataSet.SubscriptionRow) view2.Row).IsIPUINull())
                            {
                                count++;
                            }
                            else
                            {
                                // The expected IPUI is calculated from the row's Number and the
                                // PARI of DECT system 1, and the row counts only when its stored
                                // IPUI matches that value ignoring case.
                                string strB = GeneralFunctions.CalcIPUI(((DectDataSet.SubscriptionRow) view2.Row).Number, DectSystemCollection.Instance().GetDectSystem(1).GetPari());
                                if (((DectDataSet.SubscriptionRow) view2.Row).IPUI.Equals(strB, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    count++;
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    diag.Exception(exception);
                }
            }
            return count;
        }

        public int CountUsedMultiSiteLicences(int dectSystemID)
        {
            int num = 0;
            lock (lockObject)
            {
                try
                {
                    DectSystem system = DectSystemCollection.Instance().GetDectSystem(dectSystemID);
                    using (DataView view = new DataView(this.subscriptions))
                    {
                        // PARI and SARI are written as lowercase hex, so a SARI of 0x1A2B is
                        // matched as '1a2b'; a row counts when its Park equals the SARI text and
                        // differs from the PARI text, with statuses 1 and 0 excluded.
                        view.RowFilter = General.Format("DectSystemID = '{0}' AND Status <> '{1}' AND Status <> '{2}' AND Park <> '{3}' AND Park = '{4}'", new object[] { dectSystemID, 1, 0, system.GetPari().ToString("X").ToLower(), system.GetSari().ToString("X").ToLower() });
                        num = view.Count;
                    }
                }
                catch (Exception exception)
                {
                    diag.Exception(exception);
                }
            }
            return num;
        }

        /// <summary>
        /// Succeeds only when no row has this prep number yet. The count and the later insert are
        /// done under one lock, so only one caller can pass the check.
        /// </summary>
        public bool CreatePrepareSubscription(string number, string prepNumber, int dectSystemID)
        {
            lock (lockObject)
            {
                if (this.CountPrepNumber(prepNumber) == 0)
                {
                    // CreateSubscription adds nothing if the number already exists, and
                    // FindByNumber then returns the existing row, so the prep number is written
                    // onto that row either way.
                    this.CreateSubscription(number, dectSystemID);
                    DectDataSet.SubscriptionRow row = this.subscriptions.FindByNumber(number);
                    row.PrepNumber = prepNumber;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Does nothing when the number already exists, so repeated calls do not add duplicate
        /// rows. The lookup and the insert run under lockObject.
        /// </summary>
        public void CreateSubscription(string number, int dectSystemID)
        {
            lock (lockObject)
            {
            // FindByNumber looks the number up by key and returns null when no row has it.
            DectDataSet.SubscriptionRow row = this.subscriptions.FindByNumber(number);
            if (row == null)
            {
                DectSystem dectSystem = DectSystemCollection.Instance().GetDectSystem(dectSystemID);
                // The new row is linked to the chosen DECT system's row and filled with the fixed
                // initial values passed here, with both date columns set to DateTime.MinValue.
                this.subscriptions.AddSubscriptionRow(number, 0, string.Empty, string.Empty, dectSystem.GetRow(), 1, string.Empty, string.Empty, string.Empty, 2, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 0, 0xff, 0, 0, 0, 0, 0, DateTime.MinValue, DateTime.MinValue, false);
            }
            }
        }

        public ArrayList GetPrefDataSubs()
        {
            ArrayList list = new ArrayList();
            lock (lockObject)
            {
                try
                {
                    using (DataView view = new DataView(this.subscriptions))
                    {
                        // Keeps rows whose RPN is not empty and whose Status is 4.
                        view.RowFilter = " RPN <> ''  and  Status = '" + 4 + "'";
                        foreach (DataRowView view2 in view)
                        {
                            list.Add(new Subscription(view2.Row as DectDataSet.SubscriptionRow));
                        }
                    }
                }
                catch (Exception exception)
                {
                    diag.Exception(exception);
                }
            }
            return list;
        }

        public ArrayList GetPreparedSubscriptions()
        {
            ArrayList list = new ArrayList();
            lock (lockObject)
            {
                try
                {
                    using (DataView view = new DataView(this.subscriptions))
                    {
                        // Prepared subscriptions are those whose DectSystemID is 2;
                        // IsSubscriptionPrepared uses the same filter.
                        view.RowFilter = "DectSystemID = '" + 2 + "'";
                        foreach (DataRowView view2 in view)
                        {
                            list.Add(new Subscription(view2.Row as DectDataSet.SubscriptionRow));
                        }
                    }
                }
                catch (Exception exception)
                {
                    diag.Exception(exception);
                }
            }
            return list;
        }

        public Subscription GetSubscription(string number)
        {
            // Reads the table without taking lockObject and returns a new Subscription wrapper
            // around the row, or null when the number is not found.
            DectDataSet.SubscriptionRow row = this.subscriptions.FindByNumber(number);
            if (row != null)
            {
                return new Subscription(row);
            }
            return null;
        }

        public ArrayList GetSubscriptionsWithRequiredStatus(Subscription.Status status)
        {
            ArrayList list = new ArrayList();
            lock (lockObject)
            {
                try
                {
                    using (DataView view = new DataView(this.subscriptions))
                    {
                        // Matches on RequiredStatus, not on the current Status that
                        // GetSubscriptionsWithStatus filters on.
                        view.RowFilter = "RequiredStatus = '" + ((int) status) + "'";
                        foreach (DataRowView view2 in view)
                        {
                            list.Add(new Subscription(view2.Row as DectDataSet.SubscriptionRow));
                        }
                    }
                }
                catch (Exception exception)
                {
                    diag.Exception(exception);
                }
            }
            return list;
        }

        public ArrayList GetSubscriptionsWithStatus(Subscription.Status status)
        {
            ArrayList list = new ArrayList();
            lock (lockObject)
            {
                try
                {
                    using (DataView view = new DataView(this.subscriptions))
                    {
                        view.RowFilter = "Status = '" + ((int) status) + "'";
                        foreach (DataRowView view2 in view)
                        {
                            list.Add(new Subscription(view2.Row as DectDataSet.SubscriptionRow));
                        }
                    }
                }
                catch (Exception exception)
                {
                    diag.Exception(exception);
                }
            }
            return list;
        }

        public ArrayList GetUnstablePerfDataSubs()
        {
            ArrayList list = new ArrayList();
            lock (lockObject)
            {
                try
                {
                    using (DataView view = new DataView(this.subscriptions))
                    {
                        StringBuilder builder = new StringBuilder();
                        // The three appended parts build one filter. RPN must not be empty and one
                        // of three cases must hold: RequiredStatus is 4 but Status differs from
                        // it; Status is 4 and APStatus is neither 1 nor 2; or Status is 4,
                        // APStatus is 1 and REGStatus is neither 0 nor 255.
                        builder.AppendFormat(" (RPN <> '')  and ((Status <> RequiredStatus and RequiredStatus = '{0}')", 4);
                        builder.AppendFormat(" or (Status = '{0}' and (((APStatus <> '{1}') and (APStatus <> '{2}'))", 4, 1, 2);
                        builder.AppendFormat(" or ((APStatus = '{0}') and ((REGStatus <> '{1}') and (REGStatus <> '{2}'))))))", 1, 0, 0xff);
                        view.RowFilter = builder.ToString();
                        foreach (DataRowView view2 in view)
                        {
                            list.Add(new Subscription(view2.Row as DectDataSet.SubscriptionRow));
                        }
                    }
                }
                catch (Exception exception)
                {
                    diag.Exception(exception);
                }
            }
            return list;
        }

        public ArrayList GetUnstableSubscriptions()
        {
            ArrayList list = new ArrayList();
            lock (lockObject)
            {
                try
                {
                    using (DataView view = new DataView(this.subscriptions))
                    {
                        // A row is unstable when its Status has not yet reached its
                        // RequiredStatus, or when its FWUState is 5 or 7.
                        view.RowFilter = "(Status <> RequiredStatus) or (FWUState = " + 5 + " or FWUState = " + 7 + ")";
                        foreach (DataRowView view2 in view)
                        {
                            list.Add(new Subscription(view2.Row as DectDataSet.SubscriptionRow));
                        }
                    }
                }
                catch (Exception exception)
                {
                    diag.Exception(exception);
                }
            }
            return list;
        }

        public bool IsExistingPinCode(string pinCode)
        {
            int count = 0;
            lock (lockObject)
            {
                try
                {
                    using (DataView view = new DataView(this.subscriptions))
                    {
                        // Quotes are doubled as in CountPrepNumber, and a null pinCode is treated
                        // as the empty string.
                        view.RowFilter = General.Format("PIN = '{0}'", new object[] { (pinCode ?? string.Empty).Replace("'", "''") });
                        count = view.Count;
                    }
                }
                catch (Exception exception)
                {
                    diag.Exception(exception);
                }
            }
            return (count > 0);
        }

        public bool IsSubscriptionPrepared(string number)
        {
            bool flag = false;
            lock (lockObject)
            {
                try
                {
                    using (DataView view = new DataView(this.subscriptions))
                    {
                        // Every occurrence of BAB in the caller's number is replaced by #*# before
                        // comparing, so a number passed as 12BAB matches a stored 12#*#.
                        number = number.Replace("BAB", "#*#");
                        view.RowFilter = "DectSystemID = '" + 2 + "'";
                        foreach (DataRowView view2 in view)
                        {
                            // Stored numbers are compared ignoring case, and the loop stops at the
                            // first match.
                            if (((DectDataSet.SubscriptionRow) view2.Row).Number.Equals(number, StringComparison.InvariantCultureIgnoreCase))
                            {
                                flag = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    diag.Exception(exception);
                }
            }
            return flag;
        }

        /// <summary>
        /// The same handler is attached to both RowChanged and RowDeleted on the shared table; to
        /// detach it, pass the same delegate instance to UnNotifyMe.
        /// </summary>
        public void NotifyMe(DataRowChangeEventHandler notification)
        {
            this.subscriptions.RowChanged += notification;
            this.subscriptions.RowDeleted += notification;
        }

        public void OnRefreshTimer(object sender, ElapsedEventArgs eventArgs)
        {
            DateTime now = DateTime.Now;
            // With a 30-second interval, minute 0 of each hour lasts for about two ticks, so this
            // trace line appears about twice an hour and not on every tick.
            if (now.Minute == 0)
            {
                diag.Trace(3, string.Format(CultureInfo.InvariantCulture, "SubscriptionCollection_OnRefreshTimer: Run Timer {0}", new object[] { now }));
            }
            // The two refreshes run one after the other on this timer thread; each clears
            // refreshing before returning, so the second is not skipped because of the first.
            this.Refresh();
            this.RefreshPerfData();
        }

        public void Refresh()
        {
            // The unstable rows are gathered under lockObject inside GetUnstableSubscriptions, but
            // each Subscription.Refresh call runs after that lock has been released.
            if (!refreshing)
            {
                refreshing = true;
                diag.Trace(3, "SubscriptionCollection.Refresh");
                foreach (Subscription subscription in this.GetUnstableSubscriptions())
                {
                    subscription.Refresh();
                }
                refreshing = false;
            }
            else
            {
                diag.Trace(3, "Previous refresh still running, ignore");
            }
        }

        public void RefreshPerfData()
        {
            if (!refreshing)
            {
                refreshing = true;
                diag.Trace(3, "SubscriptionCollection.RefreshPerfData");
                // Only rows picked by the performance-data filter in GetUnstablePerfDataSubs are
                // refreshed here.
                foreach (Subscription subscription in this.GetUnstablePerfDataSubs())
                {
                    subscription.RefreshPerfData();
                }
                refreshing = false;
            }
            else
            {
                diag.Trace(3, "Previous refresh still running, ignore");
            }
        }

        public void RefreshSubscribed()
        {
            if (!refreshing)
            {
                refreshing = true;
                // Walks every row whose current Status is SUBSCRIBED; the list is taken under
                // lockObject, and each RefreshSubscribed call runs after the lock is released.
                foreach (Subscription subscription in this.GetSubscriptionsWithStatus(Subscription.Status.SUBSCRIBED))
                {
                    subscription.RefreshSubscribed();
                }
            }
            refreshing = false;
        }

        /// <summary>
        /// Removes the handler from both events; removing a delegate that was never attached leaves
        /// the events unchanged.
        /// </summary>
        public void UnNotifyMe(DataRowChangeEventHandler notification)
        {
            this.subscriptions.RowChanged -= notification;
            this.subscriptions.RowDeleted -= notification;
        }
    }
}
