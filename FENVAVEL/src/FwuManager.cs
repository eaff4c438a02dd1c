/*
 * Keeps handsets' firmware updates in step between the local subscription tables and a remote FWU
 * service, which is reached through a request handler. The constructor reads the service endpoint
 * from the application settings. When that endpoint is valid, a startup thread connects, and a
 * 30-second timer then reconnects and refreshes a local cache of configuration, handset list,
 * update periods and firmware associations; each refresh also uploads queued firmware packages and
 * signals the changes event. The start, pause, resume and cancel calls first check the service's
 * process state under one API lock, and start and resume push the local handset rows before
 * acting. While the static automatic flag is on, a 15-minute timer queues handsets whose software
 * version is below their type's associated firmware file, clears ready handsets, reschedules or
 * removes failed ones, and then restarts or resumes the process through ContinueUpdate.
 */
using System;
using System.Linq;
using System.Threading;

namespace FENVAVEL
{
    /// <summary>
    /// Three locks are in play: fwuApiSyncRoot guards service calls, typeof(FwuTempData) guards the
    /// cache, and typeof(Data) guards reads of the subscription table. Several helpers reach the
    /// manager through Global.FwuManager rather than this, so they assume that global refers to
    /// this same instance.
    /// </summary>
    public class FwuManager
    {
        /// <summary>
        /// Besides capping the number of handsets, this value of 10 is passed as the numeric base
        /// to Convert.ToInt64 and Convert.ToInt32 in the parsing code. It also sets the starting
        /// capacity of the lists in RescheduleFailedHandsets, which still grow past it when needed.
        /// </summary>
        public const int MaximumWorkingHandsets = 10;

        /// <summary>
        /// SetConfigurationParameters rejects any array whose length differs from this, so callers
        /// must build arrays of exactly five slots, indexed by the constants below.
        /// </summary>
        internal const int ConfigParamsArrayLength = 5;
        internal const int DefaultMaxUpdatesIndex = 0;
        internal const int MaximumRetriesIndex = 1;
        /// <summary>
        /// SetConfigurationParameters copies this slot into cp.pari. Arrays built by
        /// GetConfigurationParameters leave it at zero, so a caller that round-trips them has to
        /// fill it first, as SetAutomaticUpdateParameter does from the cache.
        /// </summary>
        internal const int PariIndex = 3;
        internal const int RetryIntervalIndex = 2;
        /// <summary>
        /// Added to the first port number found in the DAP section of dapcfg.txt to give the agent
        /// port sent to the service.
        /// </summary>
        internal const int FwuAgentPortOffset = 3;
        /// <summary>
        /// GetConfigurationParameters fills this slot from the cache, but
        /// SetConfigurationParameters ignores it and sends the static automaticFirmwareUpdate flag
        /// instead.
        /// </summary>
        internal const int automticFirmwareUpdateIndex = 4;

        private Diag diag;
        /// <summary>
        /// Holds FirmwarePackage items that are waiting to be uploaded. Writers lock the list
        /// itself, and SendFirmwarePackagesToFWU drains it during each cache refresh.
        /// </summary>
        private System.Collections.ArrayList fileQueue;
        /// <summary>
        /// Every call to the service that needs to be serialized goes through this handler while
        /// holding fwuApiSyncRoot.
        /// </summary>
        private CALTETIX.FWU.Common.RequestHandler fwuApi;
        private object fwuApiSyncRoot;
        /// <summary>
        /// Local copy of what the service last reported. It is written by UpdateFwuData,
        /// SetConfigurationParameters and SetUpdatePeriods, and read by the getters, all under
        /// lock(typeof(FwuTempData)).
        /// </summary>
        private FwuTempData fwuCache;
        /// <summary>
        /// Stays null when the endpoint settings are missing or invalid. In that case the
        /// constructor creates neither timer nor the startup thread, and the timer helpers check
        /// for null before using them.
        /// </summary>
        private System.Net.IPEndPoint fwuLocation;
        private HandsetManagment handsetManagment;
        /// <summary>
        /// Created unsignaled. SetChanged sets it after each successful cache refresh; as an
        /// AutoResetEvent it releases one waiter and then resets by itself, and ResetChanged clears
        /// it without waiting.
        /// </summary>
        private System.Threading.AutoResetEvent isChanged;
        /// <summary>
        /// Periodic reconnect and refresh timer; its handler stops it on entry and restarts it on
        /// exit.
        /// </summary>
        private System.Timers.Timer updateTimer;
        /// <summary>
        /// Drives the automatic update pass. It runs only while the automatic flag is on, and the
        /// handler restarts it only in that case.
        /// </summary>
        private System.Timers.Timer automaticUpdateTimer;
        /// <summary>
        /// Static, so every instance shares it. It is loaded from the cached configuration at
        /// startup and changed by SwitchAutomaticFirmwareUpdate.
        /// </summary>
        private static bool automaticFirmwareUpdate = false;
        /// <summary>
        /// Static as well. While it is true, the automatic timer pass is skipped and ContinueUpdate
        /// does not resume a paused process.
        /// </summary>
        private static bool userHasPaused = false;

        /// <summary>
        /// The lock object and the helpers are created before GetFwuLocation, so that the startup
        /// thread and the timer handlers find every field ready when they first run.
        /// </summary>
        public FwuManager()
        {
            fwuApiSyncRoot = new object();

            this.diag = Global.GetDiag();

            this.diag.Trace(5, "!!! FWU Manager starting ...");

            this.handsetManagment = new HandsetManagment();
            this.fwuApi = new CALTETIX.FWU.Common.RequestHandler();
            this.fileQueue = new System.Collections.ArrayList();
            this.isChanged = new System.Threading.AutoResetEvent(false);
            this.fwuLocation = this.GetFwuLocation();

            if (this.fwuLocation != null)
            {
                // The interval is 30,000 ms, that is 30 seconds; UpdateFwuManagerTimer can change
                // it later. The timer is not started here: StartupThreadEntryPoint starts it after
                // its first connection attempt.
                updateTimer = new System.Timers.Timer(30000);
                updateTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimerElapsed);

                // The interval is 900,000 ms, that is 15 minutes. It is started only once the
                // automatic flag is known to be on.
                automaticUpdateTimer = new System.Timers.Timer(900000);
                automaticUpdateTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnAutomaticUpdateTimerElapsed);
              
                // Connecting can block, so the first connection runs on its own thread and the
                // constructor returns straight away.
                System.Threading.Thread thread = new System.Threading.Thread(StartupThreadEntryPoint);
                thread.Start();
            }

            this.diag.Trace(5, "!!! FWU Manager started ...");
        }

        /// <summary>
        /// Reports whether the handler's connection state is FWUConnected, read under the API lock.
        /// Most public operations check it first and return false or an error code when it is not.
        /// </summary>
        public bool IsFwuPresent
        {
            get
            {
                bool isConnected = false;
                lock (this.fwuApiSyncRoot)
                {
                    if (this.fwuApi.FwuConnection == CALTETIX.FWU.Common.FwuConnectionState.FWUConnected)
                        isConnected = true;
                }
                return isConnected;
            }
        }

        internal bool IsFwuConfigured
        {
            get
            {
                // Depends on defaultMaxNoOfUpdates in the cache, so a configuration that has never
                // been filled with a value of zero or more reads as not configured.
                return fwuCache.Configuration.defaultMaxNoOfUpdates >= 0;
            }
        }

        /// <summary>
        /// Read-only view of the shared static flag; SwitchAutomaticFirmwareUpdate is the public
        /// way to change it.
        /// </summary>
        public bool AutomaticFirmwareUpdate
        {
            get
            {
                return automaticFirmwareUpdate;
            }
        }

        public bool UserHasPaused
        {
            get
            {
                return userHasPaused;
            }
            set
            {
                userHasPaused = value;
            }
        }
        /// <summary>
        /// Wraps a single number as a one-element range with no handset types. For example, "1234"
        /// becomes "1234-1234" together with an empty int array.
        /// </summary>
        public bool AddHandset(string dnr)
        {
            System.Text.StringBuilder range = new System.Text.StringBuilder();
            range.AppendFormat("{0}-{1}", dnr, dnr);
            System.Collections.ArrayList types = new System.Collections.ArrayList();

            return this.AddHandsetList(range.ToString(), (int[])types.ToArray(typeof(int)));
        }

        /// <summary>
        /// Adds handsets only while the service reports Idle or Paused. It returns false when the
        /// state query fails or the state is different, and it throws when the range is malformed.
        /// </summary>
        public bool AddHandsetList(string range, int[] handsetTypes)
        {   
            bool success = false;
            this.diag.Trace(5, "{0}.{1}, Parameters: range = {2},handsetTypes.Length = {3}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, range, handsetTypes.Length);
            lock (this.fwuApiSyncRoot)
            { 
                CALTETIX.FWU.Common.FWUProcessState processState;
                CALTETIX.FWU.Common.Result result = this.fwuApi.GetProcessState(out processState);
                if (result == CALTETIX.FWU.Common.Result.Success)
                {
                    if (processState == CALTETIX.FWU.Common.FWUProcessState.Idle ||
                        processState == CALTETIX.FWU.Common.FWUProcessState.Paused)
                    {
                        // Needs a "from-to" form. Without a second part, _range[1] is out of
                        // bounds and throws.
                        string[] _range = range.Split('-');
                        HandsetsList hlist;
                        hlist.Types = handsetTypes;
                        string from_p = string.Empty;
                        string from_pf = string.Empty;
                        string to_p = string.Empty;
                        string to_pf = string.Empty;
                        int to_w = 0;
                        int from_w = 0;
                        hlist.To = this.ParseNumber(_range[1], ref to_p, ref to_pf, ref to_w);
                        hlist.From = this.ParseNumber(_range[0], ref from_p, ref from_pf, ref from_w);
                        // Both ends must agree on prefix, postfix and digit width, and From must
                        // be non-zero and not above To. For example, "*100-*120" passes with
                        // prefix "*" and width 3, while "100-0120" fails because the widths are 3
                        // and 4.
                        if (from_p != to_p ||
                            from_pf != to_pf ||
                            to_w != from_w ||
                            hlist.From == 0 ||
                            hlist.From > hlist.To)
                            throw new System.Exception("Please specify a valid number range.");
                        hlist.Prefix = from_p;
                        hlist.Postfix = from_pf;
                        hlist.NumberPartWidth = to_w;
                        // The width is stored so that leading zeros can be kept when numbers in
                        // the range are rebuilt.
                        success = this.handsetManagment.AddHandsetList(hlist);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Cancels only from the Update or Paused state. Any other state gives InvalidState and
        /// false, and when the service is not connected the method returns false without asking.
        /// </summary>
        public bool CancelUpdate()
        {
            this.diag.Trace(5, "Cancel update received.");

            bool success = false;

            CALTETIX.FWU.Common.Result result = CALTETIX.FWU.Common.Result.Error;

            if (this.IsFwuPresent)
            {
                lock (this.fwuApiSyncRoot)
                {
                    CALTETIX.FWU.Common.FWUProcessState processState;
                    if (this.fwuApi.GetProcessState(out processState) == CALTETIX.FWU.Common.Result.Success)
                    {
                        if (processState == CALTETIX.FWU.Common.FWUProcessState.Update ||
                            processState == CALTETIX.FWU.Common.FWUProcessState.Paused)
                        {
                            result = this.fwuApi.CancelUpdate();
                            // Refreshes the cache at once so that readers of the changes event see
                            // the cancelled handsets, without waiting for the next timer tick.
                            this.UpdateFwuData();
                        }
                        else
                        {
                            result = CALTETIX.FWU.Common.Result.InvalidState;
                                diag.Trace(5, "FWU Process not in the correct state");
                        }
                    }
                }
                success = result == CALTETIX.FWU.Common.Result.Success ? true : false;
                this.diag.Trace(5, "Canceling update process: " + (success == true ? "successful." : "failed"));
            }

            return success;
        }

        /// <summary>
        /// Callers wait on this event to learn that UpdateFwuData has refreshed the cache, and then
        /// read through the getters.
        /// </summary>
        public System.Threading.AutoResetEvent GetChangesEvent()
        {
            this.diag.Trace(5, "FWUManager.GetChangesEvent");
            return this.isChanged;
        }

        public int[] GetConfigurationParameters()
        {
            // The array is built in index order: 0 holds max updates, 1 retries, 2 retry interval,
            // and 4 the automatic flag. The PariIndex slot stays 0 here.
            int[] configParams = new int[ConfigParamsArrayLength];

            // The values come from the cache and not from the service, so they are only as fresh
            // as the last UpdateFwuData or SetConfigurationParameters.
            lock (typeof(FwuTempData))
            {
                configParams[DefaultMaxUpdatesIndex] = this.fwuCache.Configuration.defaultMaxNoOfUpdates;
                configParams[MaximumRetriesIndex] = Convert.ToInt32(this.fwuCache.Configuration.numberOfRetries);
                configParams[RetryIntervalIndex] = Convert.ToInt32(this.fwuCache.Configuration.retryInterval);
                configParams[automticFirmwareUpdateIndex] = this.fwuCache.Configuration.automaticHandsetFirmwareUpdate;
            }

            return configParams;
        }

        /// <summary>
        /// Returns the service's firmware names for one model, trimmed to "name_vdigits", or null
        /// when the type is unknown, the list could not be fetched, or nothing matches.
        /// </summary>
        public string[] GetFirmwareFileList(int ppModelID)
        {
            string[] fileList = null;
            string[] firmwareList = null;

            try
            {
                lock (this.fwuApiSyncRoot)
                {
                    this.fwuApi.GetFirmwareList(out firmwareList);
                }
            }
            catch (System.Exception se)
            {
                this.diag.Exception(se);
            }

            string typeName = GetHandsetTypeNameById(ppModelID);
            // For a type name "ABC" the pattern keeps group 1 and drops the rest, so
            // "abc_v123.bin" becomes "abc_v123", matched case-insensitively. A name with nothing
            // after the digits does not match, because .+ needs at least one character.
            string pattern = string.Format(@"^({0}_v\d+).+$", typeName);
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (typeName != null &&
                typeName.Length > 0 &&
                firmwareList != null)
            {
                System.Collections.ArrayList temp = new System.Collections.ArrayList();
                foreach (string s in firmwareList)
                {
                    if (regex.IsMatch(s))
                        temp.Add(regex.Replace(s, @"$1"));
                }

                if (temp.Count > 0)
                    fileList = (string[])temp.ToArray(typeof(string));
            }

            return fileList;
        }

        /// <summary>
        /// A failed query is only traced; the method still returns whatever the out parameter was
        /// set to, which callers such as FindAssociation check for null.
        /// </summary>
        public CALTETIX.FWU.Common.FirmwareHandsetAssociation[] GetFirmwareHandsetAssociation()
        {
            this.diag.Trace(5, "{0}.{1}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);

            CALTETIX.FWU.Common.FirmwareHandsetAssociation[] items;
            lock (this.fwuApiSyncRoot)
            {
                if (this.fwuApi.GetFirmwareHandsetAssociations(out items) != CALTETIX.FWU.Common.Result.Success)
                {
                    this.diag.Trace(5, "Error while retrieveing FWU configuration parameters!");
                }
            }
            return items;
        }

        /// <summary>
        /// Builds a table that maps each handset state name to the number of active, supported rows
        /// in that state. Everything is done under the Data lock so that the counts come from one
        /// consistent view of the table.
        /// </summary>
        public System.Collections.Hashtable GetFwuStatistics()
        {
            System.Collections.Hashtable statistics;
            DectDataSet.SubscriptionDataTable subscriptionDataSet;
            int nrOfHandsets = 0;

            lock (typeof(Data))
            {
                subscriptionDataSet = (DectDataSet.SubscriptionDataTable)this.handsetManagment.GetHandsetList();
                statistics = new System.Collections.Hashtable();

                nrOfHandsets = 0;

                // HandsetState names each value several times; each value is counted once.
                foreach (CALTETIX.FWU.Common.HandsetState item in Enum.GetValues(typeof(CALTETIX.FWU.Common.HandsetState)).Cast<CALTETIX.FWU.Common.HandsetState>().Distinct())
                {
                    // With supported models 10 and 20 and a state value of 3, the filter reads
                    // "((PPModelID = '10' OR PPModelID = '20') AND Status='4' AND FWUPresent =
                    // 'true') AND FWUState=3".
                    nrOfHandsets = subscriptionDataSet.Select(string.Format("({0}) AND FWUState={1}", this.GetFilterString(true), (int)item)).Length;
                    statistics.Add(Enum.GetName(typeof(CALTETIX.FWU.Common.HandsetState), item), nrOfHandsets);
                }
            }

            return statistics;
        }

        public System.Data.DataTable GetHandsetList()
        {
            return this.handsetManagment.GetHandsetList();
        }

        /// <summary>
        /// Returns null when handset management has not been created; otherwise it delegates to it.
        /// </summary>
        public CALTETIX.FWU.Common.HandsetType[] GetHandsetTypesList()
        {
            CALTETIX.FWU.Common.HandsetType[] handsetTypes = null;

            if (this.handsetManagment != null)
                handsetTypes = this.handsetManagment.GetHandsetTypesList();

            return handsetTypes;
        }

        /// <summary>
        /// Returns the service process state name with "State" removed. It returns "Unknown" when
        /// the lock cannot be taken within 5 seconds or the call throws, and an empty string when
        /// the service reports a failure. Callers test the result with EndsWith.
        /// </summary>
        public string GetProcessState()
        {
            string state = string.Empty;
            try
            {
                // The bounded wait keeps callers such as the timer handlers from blocking behind a
                // long service operation that holds the API lock; a timeout goes to the catch
                // below.
                if (!Monitor.TryEnter(this.fwuApiSyncRoot, TimeSpan.FromSeconds(5)))
                {
                    throw new ApplicationException("Timeout waiting for lock");
                }
                try
                {
                    CALTETIX.FWU.Common.FWUProcessState processState;

                    CALTETIX.FWU.Common.Result result = this.fwuApi.GetProcessState(out processState);
                    if (result == CALTETIX.FWU.Common.Result.Success)
                    {
                        state = Enum.GetName(typeof(CALTETIX.FWU.Common.FWUProcessState), processState);
                    }
                }
                finally
                {
                    // Released in finally, so that an exception from the service call cannot leave
                    // the monitor held.
                    Monitor.Exit(this.fwuApiSyncRoot);
                }
            }
            catch (Exception xe)
            {
                diag.Event("Get process State Timed out");
                state = "Unknown";
            }
            diag.Event("Exit FWU GetProcessState with result " + state );

            // Every occurrence of "State" is removed, so callers compare suffixes such as "Idle",
            // "Paused", "Automatic" or "Unknown" rather than exact names.
            return state.Replace("State", string.Empty);           
        }

        /// <summary>
        /// Formats a numeric software version by putting a dot before each trailing pair of digits.
        /// "0" gives an empty string, "156" gives "1.56", "5" is padded to "005" and gives "0.05",
        /// and "12345" gives "1.23.45".
        /// </summary>
        public string GetSWVersionToDisplay(string swVersion)
        {
            if (swVersion == "0")
                return string.Empty;
            if (swVersion.Length < 3)
                swVersion = swVersion.PadLeft(3, '0');

            // Working right to left, each pair of digits that has a digit before it gets a leading
            // dot, so the leftmost group keeps one or two digits.
            return System.Text.RegularExpressions.Regex.Replace(swVersion, @"(?<=\d)(\d{2})", ".$1", System.Text.RegularExpressions.RegexOptions.RightToLeft);
        }

        /// <summary>
        /// Returns the cached array under the cache lock; the service is not asked.
        /// </summary>
        public CALTETIX.FWU.Common.UpdatePeriod[] GetUpdatePeriods()
        {
            lock (typeof(FwuTempData))
            {
                return this.fwuCache.UpdatePeriods;
            }
        }

        /// <summary>
        /// Pauses only from the Update state. Any other state gives InvalidState, and a
        /// disconnected service gives false without a call.
        /// </summary>
        public bool PauseUpdate()
        {
            this.diag.Trace(5, "Pause update process.");

            bool success = false;

            CALTETIX.FWU.Common.Result result = CALTETIX.FWU.Common.Result.Error;

            if (this.IsFwuPresent)
            {
                lock (this.fwuApiSyncRoot)
                {
                    CALTETIX.FWU.Common.FWUProcessState processState;
                    if (this.fwuApi.GetProcessState(out processState) == CALTETIX.FWU.Common.Result.Success)
                    {
                        if (processState == CALTETIX.FWU.Common.FWUProcessState.Update )
                        {
                            result = this.fwuApi.PauseUpdate();
                        }
                        else
                        {
                            result = CALTETIX.FWU.Common.Result.InvalidState;
                                diag.Trace(5, "FWU Process not in the correct state");
                        }
                    }
                }

                success = result == CALTETIX.FWU.Common.Result.Success ? true : false;

                this.diag.Trace(5, "Pausing update process: " + (success == true ? "successful." : "failed"));

            }

            return success;
        }

        /// <summary>
        /// Calls the service without taking fwuApiSyncRoot, and returns false for a null package
        /// name without calling it.
        /// </summary>
        public bool RemoveFirmwareFile(string fwPackage, CALTETIX.FWU.Common.HandsetTypes handsetType)
        {
            bool success = false;
            if (fwPackage != null)
                success = (CALTETIX.FWU.Common.Result.Success == this.fwuApi.RemoveFirmwareFile(fwPackage, handsetType));

            return success;
        }

        /// <summary>
        /// Refuses with false while the process is in the Update state. For each number it finds
        /// the first matching subscription; a row whose FWUState is 7 is first removed on the
        /// service side, and the first such failure stops the loop. Null or empty input returns
        /// true with nothing done.
        /// </summary>
        public bool RemoveHandsets(string[] dnrs)
        {
            this.diag.Trace(5, "Remove handsets.");
            bool success = true;
            {
                {
                    CALTETIX.FWU.Common.FWUProcessState processState;
                    lock (this.fwuApiSyncRoot)
                    {
                        // The result code is not checked, so only the returned processState
                        // decides whether the method refuses.
                        this.fwuApi.GetProcessState(out processState);
                        if (processState == CALTETIX.FWU.Common.FWUProcessState.Update)
                        {
                            this.diag.Trace(5, "Invalid process state.");
                            return false;
                        }
                    }

                    if (dnrs != null && dnrs.Length >= 1)
                    {
                        lock (typeof(Data))
                        {
                            foreach (string dnr in dnrs)
                            {
                                DectDataSet.SubscriptionRow[] rows = (DectDataSet.SubscriptionRow[])this.handsetManagment.GetHandsetList().Select(this.handsetManagment.GetSubscriptionFilter(dnr));
                                DectDataSet.SubscriptionRow fwu = rows.Length > 0 ? rows[0] : null;
                                if (fwu != null)
                                {
                                    if (fwu.FWUState == 7 &&
                                        this.fwuApi.RemoveFailedHandset(dnr) != CALTETIX.FWU.Common.Result.Success)
                                    {
                                        success = false;
                                        this.diag.Trace(5, "Failed to reschedule dnr: " + dnr);
                                        break;
                                    }
                                }
                            }
                            // Runs after the loop even when it stopped on a failure, so every
                            // given number is removed locally while the method still returns
                            // false.
                            this.handsetManagment.RemoveHandsets(dnrs);
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// After a successful service call the cache is refreshed at once. Exceptions are logged
        /// and give false.
        /// </summary>
        public bool RemoveReadyHandsets()
        {
            this.diag.Trace(5, "Remove ready handsets from the update process.");
            bool success = false;
            try
            {
                CALTETIX.FWU.Common.Result result;
                lock (this.fwuApiSyncRoot)
                {
                    result = this.fwuApi.RemoveReadyHandsets();
                }

                success = result == CALTETIX.FWU.Common.Result.Success ? true : false;

                if (success)
                {
                  this.UpdateFwuData();
                }

            }
            catch (System.Exception e)
            {
                this.diag.Exception(e);
            }
            
            return success;
        }
        
        /// <summary>
        /// Takes the lock once per number and stops at the first failure. Numbers already
        /// rescheduled stay rescheduled, and null or empty input returns true.
        /// </summary>
        public bool RescheduleHandset(string[] dnrs)
        {
            this.diag.Trace(5, "Rescheduling handsets.");
            bool success = true;
            if (dnrs != null && dnrs.Length > 0)
                foreach (string dnr in dnrs)
                {
                    lock (this.fwuApiSyncRoot)
                    {

                        if (this.fwuApi.RescheduleHandset(dnr) != CALTETIX.FWU.Common.Result.Success)
                        {
                            success = false;
                            this.diag.Trace(5, "Failed to reschedule dnr: " + dnr);
                            break;
                        }
                    }
                }

            return success;
        }

        public void ResetChanged()
        {
            this.diag.Trace(5, "FWUManager.ResetChanged");
            this.isChanged.Reset();
        }

        /// <summary>
        /// Resumes only from Paused. The local handset rows are pushed before the resume, so that
        /// handsets added while paused reach the service.
        /// </summary>
        public bool ResumeUpdate()
        {
            this.diag.Trace(5, "Resume update process.");

            bool success = false;

            CALTETIX.FWU.Common.Result result = CALTETIX.FWU.Common.Result.Error;

            if (this.IsFwuPresent)
            {
                lock (this.fwuApiSyncRoot)
                {
                    CALTETIX.FWU.Common.FWUProcessState processState;
                    if (this.fwuApi.GetProcessState(out processState) == CALTETIX.FWU.Common.Result.Success)
                    {
                        if (processState == CALTETIX.FWU.Common.FWUProcessState.Paused)
                        {
                            this.SendHandsetDataToFWU();
                            result = this.fwuApi.ResumeUpdate();
                        }
                        else
                        {
                            result = CALTETIX.FWU.Common.Result.InvalidState;
                                diag.Trace(5, "FWU Process not in the correct state");
                        }
                    }
                }
                success = result == CALTETIX.FWU.Common.Result.Success ? true : false;

                this.diag.Trace(5, "Resuming update process: " + (success == true ? "successful." : "failed"));
            }

            return success;
        }

        /// <summary>
        /// Only queues the package; the upload happens in SendFirmwarePackagesToFWU during the next
        /// cache refresh. It returns false when the file is absent or an equal package is already
        /// queued.
        /// </summary>
        public bool SendFirmwareFile(string fwPackage, int ppModelID)
        {
            bool success = false;

            if (System.IO.File.Exists(fwPackage))
            {
                FirmwarePackage firmware = new FirmwarePackage(fwPackage, ppModelID, false);
                lock (this.fileQueue)
                {
                    // IndexOf relies on FirmwarePackage's Equals, so that method decides what
                    // counts as a duplicate.
                    if (this.fileQueue.IndexOf(firmware) < 0)
                    {
                        this.fileQueue.Add(firmware);
                        success = true;
                    }
                }
            }

            return success;
        }

        public void SetChanged()
        {
            this.diag.Trace(5, "FWUManager.SetChanged");
            this.isChanged.Set();
        }

        /// <summary>
        /// Needs exactly five values. Conversion overflow, such as a retry interval of 300, which
        /// does not fit a byte, is caught and logged and gives false. The cache is replaced only
        /// when the service accepts the values.
        /// </summary>
        public bool SetConfigurationParameters(int[] configParams)
        {
            bool success = false;
            if (configParams != null &&
                configParams.Length == ConfigParamsArrayLength)
            {
                CALTETIX.FWU.Common.ConfigurationParameters cp = new CALTETIX.FWU.Common.ConfigurationParameters();

                try
                {
                    // The first two values go to Int16 and the retry interval to Byte; a value out
                    // of range throws OverflowException before anything is sent.
                    cp.defaultMaxNoOfUpdates = Convert.ToInt16(configParams[DefaultMaxUpdatesIndex]);
                    cp.numberOfRetries = Convert.ToInt16(configParams[MaximumRetriesIndex]);
                    cp.retryInterval = Convert.ToByte(configParams[RetryIntervalIndex]);
                    // The automatic switch comes from the static flag, not from the array, so
                    // SwitchAutomaticFirmwareUpdate sets the flag before it calls this method
                    // through SetAutomaticUpdateParameter.
                    cp.automaticHandsetFirmwareUpdate = automaticFirmwareUpdate ? 1 : 0;
                    cp.pari = configParams[PariIndex];
                    // Re-reads dapcfg.txt on every call; when no port is found, -1 is sent.
                    cp.fwuAgentPort = this.GetFwuAgentPort();

                    CALTETIX.FWU.Common.Result result;

                    lock (this.fwuApiSyncRoot)
                    {
                        result = this.fwuApi.SetConfigurationParameters(cp);
                    }

                    if (result == CALTETIX.FWU.Common.Result.Success)
                    {
                        lock (typeof(FwuTempData))
                        {
                            this.fwuCache.Configuration = cp;
                        }

                        this.diag.Trace(5, "Configuration parameters sentsuccessfully to the FWU Service!");
                        success = true;
                    }
                    else
                    {
                        this.diag.Trace(5, "Sending of configuration parameters failed due to: " + Enum.GetName(typeof(CALTETIX.FWU.Common.Result), result));
                    }
                }
                catch (System.Exception e)
                {
                    this.diag.Exception(e);
                }
            }
            else
            {
                this.diag.Trace(5, "Sending of configuration parameters failed due to:Invalid parameters received. ");
            }

            return success;
        }

        /// <summary>
        /// Sends the association's file and handset type under the API lock; exceptions are logged
        /// and give false.
        /// </summary>
        public bool SetFirmwareHandsetAssociation(CALTETIX.FWU.Common.FirmwareHandsetAssociation fwHandsetAssociation)
        {
            this.diag.Trace(5, "{0}.{1}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            bool success = false;
            lock (this.fwuApiSyncRoot)
            {
                try
                {
                    if (this.fwuApi.SetFirmwareHandsetAssociation(fwHandsetAssociation.firmwareFile, fwHandsetAssociation.handsetType) == CALTETIX.FWU.Common.Result.Success)
                        success = true;
                }
                catch (System.Exception e)
                {
                    this.diag.Exception(e);
                }
            }

            return success;
        }

        /// <summary>
        /// The cache is written before the service call and keeps the new periods even when the
        /// service refuses them, until the next UpdateFwuData refresh replaces them with the
        /// service's own.
        /// </summary>
        public bool SetUpdatePeriods(CALTETIX.FWU.Common.UpdatePeriod[] updatePeriods)
        {
            bool success = false;
            lock (typeof(FwuTempData))
            {
                this.fwuCache.UpdatePeriods = updatePeriods;
                lock (this.fwuApiSyncRoot)
                {
                    success = CALTETIX.FWU.Common.Result.Success == this.fwuApi.SetUpdatePeriods(updatePeriods);
                }
            }

            return success;
        }

        /// <summary>
        /// Starts only from Idle. Handset data is pushed, the update is started and the cache is
        /// refreshed, all in one hold of the API lock; Monitor is re-entrant, so the nested locks
        /// in the helpers do not block.
        /// </summary>
        public bool StartUpdate()
        {
            this.diag.Trace(5, "Start update process.");

            bool success = false;

            if (this.IsFwuPresent)
            {
                CALTETIX.FWU.Common.FWUProcessState processState;
                CALTETIX.FWU.Common.Result result;
                lock (this.fwuApiSyncRoot)
                {
                    result = this.fwuApi.GetProcessState(out processState);
                    if (result == CALTETIX.FWU.Common.Result.Success)
                    {
                        if (processState == CALTETIX.FWU.Common.FWUProcessState.Idle)
                        {
                            this.SendHandsetDataToFWU();
                            result = this.fwuApi.StartUpdate();
                            this.UpdateFwuData();
                        }
                        else
                        {
                            result = CALTETIX.FWU.Common.Result.InvalidState;
                                diag.Trace(5, "FWU Process not in the correct state");
                        }
                    }
                }
                success = result == CALTETIX.FWU.Common.Result.Success ? true : false;

                this.diag.Trace(5, "Starting update process: " + (success == true ? "successful." : "failed"));

            }

            return success;
        }

        /// <summary>
        /// The interval is in milliseconds. It has no effect when no endpoint is configured,
        /// because then the timer was never created.
        /// </summary>
        public void UpdateFwuManagerTimer(int newInterval)
        {
            if (this.updateTimer != null)
                this.updateTimer.Interval = newInterval;
        }

        /// <summary>
        /// Associates a firmware package with a handset type and queues the handsets of that type.
        /// It refuses while handsets of that type are still mid-update in a running process, then
        /// pauses any automatic run, sets the association and queues the handsets. Whatever the
        /// outcome, the process is restarted or resumed from the state captured at entry.
        /// </summary>
        public UpdateErrorCodes UpdateHandsetsWithFirmwarePackage(CALTETIX.FWU.Common.FirmwareHandsetAssociation association, UpdateReason updateReason)
        {
            UpdateErrorCodes success = UpdateErrorCodes.NoError;

            diag.Event("Start Update Handsets with firmware package " + association.firmwareFile);
            string state = GetProcessState();
            // When the process is Idle, nothing is mid-update, so the in-progress check is
            // skipped.
            if (!state.EndsWith("Idle"))
            {
                DectDataSet.SubscriptionRow[] subscriptions;
                DectDataSet.SubscriptionDataTable subscriptionDataSet;
                lock (typeof(Data))
                {
                    subscriptionDataSet = (DectDataSet.SubscriptionDataTable)this.handsetManagment.GetHandsetList();
                    subscriptions = (DectDataSet.SubscriptionRow[])(subscriptionDataSet.Select(GetFilterString(true)));
                    if (!newFirmwareUpdateAllowed(subscriptions, association.handsetType))
                        success = UpdateErrorCodes.FirmwareUpdateNotAllowed;
                }
            }
            // PauseFailed is preset, so it is the result when PauseAutomaticUpdate returns false.
            if (success == UpdateErrorCodes.NoError)
            {
                success = UpdateErrorCodes.PauseFailed;
                if (PauseAutomaticUpdate())
                {
                    if (SetFirmwareHandsetAssociation(association))
                    {
                        success = AutomaticUpdateHandsetType(association, updateReason);
                    }
                    else
                        success = UpdateErrorCodes.FirmwareAssociationFailed;
                }
            }
            diag.Event("Exit Update Handsets with firmware package with " + success.ToString() );
            
            // Runs on every path, including errors, so a process that was paused for this call is
            // resumed, and one that was idle is started if there are active rows.
            ContinueUpdate(state);
            return success;
        }

        /// <summary>
        /// Shared split and trim sets for GetVersionFromFileName.
        /// </summary>
        static readonly char[] punct = { '.' };
        static readonly char[] zero = { '0' };

        /// <summary>
        /// Takes the text between "_v" and the first dot of a file name, with leading zeros
        /// removed. "ABC_v0160.bin" gives "160". A name with no dot, with "_v" at position 0, or
        /// with only zeros after it gives an empty string, which CheckIfUpdateAllowed treats as
        /// FileNameError.
        /// </summary>
        public string GetVersionFromFileName(string fileName)
        {
            string version = string.Empty;
            string[] parts = fileName.Split(punct);
            if (parts.Length > 1)
            {
                int pos = parts[0].IndexOf("_v");
                if (pos > 0)
                {
                    version = parts[0].Substring(pos + 2);
                    version = version.TrimStart(zero);
                }
            }

            return version;

        }

        /// <summary>
        /// Stops the automatic timer, pauses any automatic run and then changes the shared flag.
        /// Switching on runs an immediate pass over all types and restarts the timer, while
        /// switching off leaves the timer stopped. The process state captured at entry is continued
        /// at the end.
        /// </summary>
        public bool SwitchAutomaticFirmwareUpdate(bool SwitchedOn)
        {
            bool success = false;
            StopAutomaticUpdateTimer();
            string state = GetProcessState();
            if (PauseAutomaticUpdate())
            {
                // The flag is changed before the parameter send and stays changed even when
                // SetAutomaticUpdateParameter refuses, in which case the method returns false.
                automaticFirmwareUpdate = SwitchedOn;
                if (SetAutomaticUpdateParameter())
                {
                    if (automaticFirmwareUpdate)
                    {
                        diag.Event("Automatic Firmware Update switched on");
                        // AutomaticUpdateStart lets HandsetMustBeUpdated queue outdated handsets
                        // whatever their APStatus.
                        AutomaticUpdateAllHandsets(UpdateReason.AutomaticUpdateStart);
                        StartAutomaticUpdateTimer();
                    }
                    else
                        diag.Event("Automatic Firmware Update switched off");
                    success = true;
                }
            }
            ContinueUpdate(state);
            return success;
        }

         #region internals
        /// <summary>
        /// Builds the service's handset record from a subscription row. An empty dnr on return
        /// means the row was skipped, and callers test for that.
        /// </summary>
        internal CALTETIX.FWU.Common.Handset ConvertSubscriptionRowToHandset(DectDataSet.SubscriptionRow sub)
        {
            CALTETIX.FWU.Common.Handset inputHandset = new CALTETIX.FWU.Common.Handset();
            inputHandset.dnr = sub.Number;
            inputHandset.handsetType = (CALTETIX.FWU.Common.HandsetTypes)FindHandsetTypeByModelID(sub.PPModelID);
            inputHandset.lastCommunicationTime = sub.FWULastCommunicationTime;
            inputHandset.lastRetryTime = sub.FWULastRetryTime;

            // RPN is stored as hexadecimal text but matched as decimal in the radio table. For
            // example, "1A" gives the filter RPN='26'.
            string filter = "RPN='" + System.Convert.ToInt32(sub.RPN, 16) + "'";
            DectDataSet.RadioDataTable radios = Data.Instance().GetRadios();
            DectDataSet.RadioRow[] radio = (DectDataSet.RadioRow[])radios.Select(filter);
            if (radio.Length > 0 && !radio[0].IsIPAddressNull())
                inputHandset.location = radio[0].IPAddress;

            inputHandset.nrOfRetries = (byte)sub.FWURetryAttempts;
            // An FWUState of 0 is sent as state value 1; other values are cast through
            // Enum.ToObject unchanged.
            inputHandset.state = sub.FWUState == 0 ? (CALTETIX.FWU.Common.HandsetState)1 : (CALTETIX.FWU.Common.HandsetState)System.Enum.ToObject(typeof(CALTETIX.FWU.Common.HandsetState), sub.FWUState);
            inputHandset.usedFirmware = sub.PPSWVersion.ToString();
            // Park is read as hexadecimal, so "1F" gives a pari of 31.
            inputHandset.pari = System.Convert.ToInt32(sub.Park, 16);
            inputHandset.board = 255;
            inputHandset.port = this.GetFwuAgentPort();

            // Handsets of the type whose numeric value is 228196411 with PPSWVersion below 156 are
            // taken off the local update list, logged, and returned with an empty dnr.
            if ((int)inputHandset.handsetType == 228196411 && sub.PPSWVersion < 156)
            {
                RemoveHandsetWhenPresent(inputHandset.dnr);
                diag.Event(string.Format("Handset {0} type {1} with SW version {2} is skipped because FWU is not supported in this version", inputHandset.dnr, inputHandset.handsetType, GetSWVersionToDisplay(sub.PPSWVersion.ToString())));
                inputHandset.dnr = string.Empty;
            }

            return inputHandset;
        }

        internal int FindHandsetModelIDByType(CALTETIX.FWU.Common.HandsetTypes type)
        {
            int modelID = -1;
            modelID = this.handsetManagment.FindHandsetModelIDByType(type);
            return modelID;
        }

        /// <summary>
        /// Returns the handset type boxed as object; callers cast it back to HandsetTypes.
        /// </summary>
        internal object FindHandsetTypeByModelID(int modelID)
        {
            object type = null;
            type = (CALTETIX.FWU.Common.HandsetTypes)this.handsetManagment.FindHandsetTypeByModelID(modelID);
            return type;
        }

        /// <summary>
        /// Builds a DataTable filter for active rows of supported models. With models 10 and 20 and
        /// true it returns "(PPModelID = '10' OR PPModelID = '20') AND Status='4' AND FWUPresent =
        /// 'true'". With no supported types it returns an empty string.
        /// </summary>
        internal string GetFilterString(bool fwuPresent)
        {
            System.Text.StringBuilder ppModelId = new System.Text.StringBuilder(); ;
            CALTETIX.FWU.Common.HandsetType[] handsetTypes = Global.FwuManager.GetHandsetTypesList();
            foreach (CALTETIX.FWU.Common.HandsetType t in handsetTypes)
            {
                if (ppModelId.Length == 0)
                    ppModelId.AppendFormat("(PPModelID = '{0}'", t.PPModelID);
                else
                    ppModelId.AppendFormat(" OR PPModelID = '{0}'", t.PPModelID);
            }

            if (ppModelId.Length > 0)
                ppModelId.AppendFormat(") AND Status='4' AND FWUPresent = '{0}'", fwuPresent ? "true" : "false");

            return ppModelId.ToString();
        }

        /// <summary>
        /// Returns the first matching PPModelName, or an empty string when the model id is not
        /// among the supported types.
        /// </summary>
        internal string GetHandsetTypeNameById(int ppModelID)
        {
            CALTETIX.FWU.Common.HandsetType[] handsetTypes = GetHandsetTypesList();
            string typeName = string.Empty;
            foreach (CALTETIX.FWU.Common.HandsetType item in handsetTypes)
            {
                if (item.PPModelID == ppModelID)
                {
                    typeName = item.PPModelName;
                    break;
                }
            }

            return typeName;
        }

        /// <summary>
        /// True when the model id appears in the supported types list.
        /// </summary>
        internal bool IsSuportedHandsetType(int handsetType)
        {
            bool supportFwu = false;
            CALTETIX.FWU.Common.HandsetType[] handsetTypes = Global.FwuManager.GetHandsetTypesList();
            foreach (CALTETIX.FWU.Common.HandsetType item in handsetTypes)
            {
                if (item.PPModelID == handsetType)
                {
                    supportFwu = true;
                    break;
                }
            }

            return supportFwu;
        }

        /// <summary>
        /// Compares names with ==, so the match is case-sensitive and exact.
        /// </summary>
        internal bool IsSuportedHandsetType(string handsetTypeName)
        {
            bool supportFwu = false;
            CALTETIX.FWU.Common.HandsetType[] handsetTypes = Global.FwuManager.GetHandsetTypesList();
            foreach (CALTETIX.FWU.Common.HandsetType item in handsetTypes)
            {
                if (item.PPModelName == handsetTypeName)
                {
                    supportFwu = true;
                    break;
                }
            }

            return supportFwu;
        }

        /// <summary>
        /// Splits a dial string into a prefix of * and #, decimal digits, and a postfix. "*0042#"
        /// gives prefix "*", number 42, postfix "#" and width 4. When there is no match it returns
        /// -1 and leaves the ref values as they were.
        /// </summary>
        internal long ParseNumber(string input, ref string prefix, ref string postfix, ref int width)
        {
            long number = -1;

            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(input, "^(?<prefix>[*#]*)(?<number>\\d+)(?<postfix>[*#]*)$");
            if (m.Success)
            {
                prefix = m.Groups["prefix"].Value;
                postfix = m.Groups["postfix"].Value;
                // The constant 10 acts as the base here. Very long digit strings overflow Int64
                // and throw.
                number = Convert.ToInt64(m.Groups["number"].Value, FwuManager.MaximumWorkingHandsets);
                // The width counts leading zeros, which is what lets AddHandsetList reject ranges
                // whose ends are written with different widths.
                width = m.Groups["number"].Value.Length;
            }

            return number;
        }


        internal void RemoveHandsetWhenPresent(string dnr)
        {
            if (this.handsetManagment.HandsetPresent(dnr))
                this.handsetManagment.RemoveHandsets(new string[] { dnr });
        }

        /// <summary>
        /// Tells the service about a handset whose base station IP changed, unless the conversion
        /// skipped the row or the location matches oldIpAddress.
        /// </summary>
        internal void RescheduleMovedHandset(DectDataSet.SubscriptionRow subscription, string oldIpAddress)
        {
            CALTETIX.FWU.Common.Handset handset = this.ConvertSubscriptionRowToHandset(subscription);
            if (handset.dnr.Length > 0 && handset.location != oldIpAddress)
            {
                this.diag.Event("DNR: " + handset.dnr + " - The IP address was changed");
                lock (this.fwuApiSyncRoot)
                {
                    this.fwuApi.RescheduleMovedHandset(handset);
                }
            }
        }

        #endregion internals

        #region private_

        /// <summary>
        /// Checks whether the service already lists the package, comparing bare file names without
        /// regard to case; an empty or null list gives false.
        /// </summary>
        private bool CheckFileTransfer(FirmwarePackage fwPackage)
        {
            bool contains = false;
            string[] list;
            lock (this.fwuApiSyncRoot)
            {
                this.fwuApi.GetFirmwareList(out list);
            }

            if (list != null && list.Length > 0)
                foreach (string item in list)
                    if (System.IO.Path.GetFileName(item).Equals(System.IO.Path.GetFileName(fwPackage.FirmwarePackageName),
                                                                StringComparison.InvariantCultureIgnoreCase))
                    {
                        contains = true;
                        break;
                    }

            return contains;
        }

        /// <summary>
        /// Reads dapcfg.txt from the data directory. After a line containing "[DAP]", the first
        /// line with a "digits-digits" pair gives the agent port as the first number plus 3;
        /// "5000-5010" gives 5003. It returns -1 when the file or the pair is missing or an IO
        /// error occurs.
        /// </summary>
        private int GetFwuAgentPort()
        {
            int port = -1;
            string line;
            System.IO.StreamReader r = null;
            try
            {
                string file = System.IO.Path.Combine(Data.Instance().GetDataDir(), "dapcfg.txt");

                r = new System.IO.StreamReader(file);
                bool found = false;

                while ((line = r.ReadLine()) != null)
                {
                    // Once the header has been seen, found stays true, so the first later line
                    // matching the pair is used, even past other sections.
                    if (line.IndexOf("[DAP]", StringComparison.InvariantCultureIgnoreCase) > -1)
                        found = true;
                    else
                        if (found)
                        {
                            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(line, @"(?<port>\d+)-\d+");
                            if (m.Success)
                            {
                                string portValue = m.Groups["port"].Value;
                                port = System.Convert.ToInt32(portValue, FwuManager.MaximumWorkingHandsets) + FwuAgentPortOffset;
                                break;
                            }
                        }
                }
            }
            catch (System.IO.IOException e)
            {
                this.diag.Exception(e);
            }
            finally
            {
                if (r != null)
                    r.Close();
            }

            return port;
        }

        /// <summary>
        /// Builds the service endpoint from the FWUServiceIPAddress and FWUServicePortNumber
        /// settings. It returns null when either is empty, when the address is not a dotted IPv4
        /// quad in the 0–255 range, when the port is not all digits, or when construction throws,
        /// for example on a port above 65535.
        /// </summary>
        private System.Net.IPEndPoint GetFwuLocation()
        {
            System.Net.IPEndPoint iPEndPoint = null;

            string IPAddress = string.Empty;
            string portNumber = string.Empty;

            IPAddress = System.Configuration.ConfigurationManager.AppSettings.Get("FWUServiceIPAddress");
            portNumber = System.Configuration.ConfigurationManager.AppSettings.Get("FWUServicePortNumber");

            if (!string.IsNullOrEmpty(IPAddress) && !string.IsNullOrEmpty(portNumber))
            {
               
                    try
                    {
                        if (System.Text.RegularExpressions.Regex.IsMatch(IPAddress,
                                                                         "^(?:(?:25[0-5]|2[0-4][0-9]|[0-1]?[0-9]{1,2})[.](?:25[0-5]|2[0-4][0-9]|[0-1]?[0-9]{1,2})[.](?:25[0-5]|2[0-4][0-9]|[0-1]?[0-9]{1,2})[.](?:25[0-5]|2[0-4][0-9]|[0-1]?[0-9]{1,2}))$") &&
                            System.Text.RegularExpressions.Regex.IsMatch(portNumber, @"^\d+$"))
                            iPEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(IPAddress),
                                                                   Convert.ToInt32(portNumber, FwuManager.MaximumWorkingHandsets));
                        else
                            this.diag.Event(GetType().Name + ": Invalid combination of IP address and port number entered.");
                    }
                    catch (Exception exc)
                    {
                        this.diag.Exception(exc);
                    }
             }

            return iPEndPoint;
        }

        /// <summary>
        /// Each tick reconnects when disconnected, refreshing the cache and restarting the
        /// automatic timer on success, or only refreshes the cache when connected. Stopping on
        /// entry and restarting at the end counts the next interval from the end of this run.
        /// </summary>
        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.updateTimer.Stop();

            this.diag.Trace(5, "FWU Update timer elapsed ...");
            this.diag.Trace(5, " FWU connection: " + this.IsFwuPresent);

            if (!this.IsFwuPresent)
            {
                lock (this.fwuApiSyncRoot)
                {
                    // Connect is called under the API lock, so other service calls wait until the
                    // attempt finishes.
                    if (this.fwuApi.Connect(this.fwuLocation))
                    {
                        this.UpdateFwuData();

                        if (automaticFirmwareUpdate)
                        {
                            diag.Event("automatic Firmware Update is on");
                            StartAutomaticUpdateTimer();
                        }
                    }
                    else
                    {
                        string format = "FWU Update Timer: Connection to FWU Failed.Retrying to connect in {0} seconds.";
                        // The interval is in milliseconds; dividing by 1000 logs seconds, such as
                        // 30 for the default.
                        string msg = string.Format(format, this.updateTimer.Interval / 1000d);

                        this.diag.Trace(5, msg);
                    }
                }
            }
            else
            {
                this.UpdateFwuData();
            }

            this.updateTimer.Start();
         }

        /// <summary>
        /// Uploads queued packages in two passes. An unsent item is read whole, sent and marked
        /// Sent; after 2 seconds, if the service lists it, it is dequeued, the local file is
        /// deleted and the association is set, otherwise it stays queued as pending. On a later
        /// pass a Sent item is associated and dequeued if listed, or logged as failed and dropped.
        /// </summary>
        private void SendFirmwarePackagesToFWU()
        {
            this.diag.Trace(5, GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
            if (this.fileQueue != null &&
                this.fileQueue.Count > 0)
            {
                CALTETIX.FWU.Common.Result result;

                System.Collections.ArrayList fwFiles;
                lock (this.fileQueue)
                {
                    // Iterates over a copy, so that removing items from fileQueue inside the loop
                    // does not break the enumeration.
                    fwFiles = new System.Collections.ArrayList(this.fileQueue);

                    foreach (FirmwarePackage item in fwFiles)
                    {
                        // An unsent item whose file no longer exists, or whose upload returned a
                        // failure, stays queued and unsent and is tried again on the next refresh.
                        if (item.Sent == false)
                        {
                            if (System.IO.File.Exists(item.FirmwarePackageName))
                            {
                                using (System.IO.FileStream source = System.IO.File.OpenRead(item.FirmwarePackageName))
                                {
                                    byte[] rawPackage = new byte[source.Length];
                                    source.Read(rawPackage, 0, (int)source.Length);

                                    //upload the package to the FWU service
                                    result = this.fwuApi.SendFirmwareFile(rawPackage, System.IO.Path.GetFileName(item.FirmwarePackageName));

                                    if (result == CALTETIX.FWU.Common.Result.Success)
                                    {
                                        item.Sent = true;
                                        // Gives the service time to register the file before
                                        // CheckFileTransfer asks for its list.
                                        System.Threading.Thread.Sleep(2000);
                                        if (this.CheckFileTransfer(item))
                                        {
                                            this.fileQueue.Remove(item);                                    
                                            
                                            //after uploading the firmware package make handset - association 
                                            string firmwareFile = System.IO.Path.GetFileName(item.FirmwarePackageName);
                                            
                                            // close all file handles to be able to delete the file
                                            try
                                            {
                                                source.Close();
                                                System.IO.File.Delete(item.FirmwarePackageName);
                                            }
                                            catch(System.Exception ex)
                                            {
                                                diag.Trace(5,GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ex.ToString());
                                            }

                                            lock (this.fwuApiSyncRoot)
                                            {
                                                result = this.fwuApi.SetFirmwareHandsetAssociation(firmwareFile, (CALTETIX.FWU.Common.HandsetTypes)item.HandsetType);
                                            }

                                            if (result != CALTETIX.FWU.Common.Result.Success)
                                            {
                                                this.diag.Event("Invalid firmware to handset association");
                                            }
                                        }
                                        else
                                        {
                                            this.diag.Event("Transfer of file: " + System.IO.Path.GetFileName(item.FirmwarePackageName) + " pending.");
                                        }
                                    }
                                }
                            } 
                        }
                        else
                        {
                            // This branch handles items whose upload succeeded earlier but were
                            // not yet listed; it is their one remaining check.
                            if (this.CheckFileTransfer(item))
                            {
                                this.fileQueue.Remove(item);
                                string firmwareFile = System.IO.Path.GetFileName(item.FirmwarePackageName);
                                lock (this.fwuApiSyncRoot)
                                {
                                    result = this.fwuApi.SetFirmwareHandsetAssociation(firmwareFile, (CALTETIX.FWU.Common.HandsetTypes)item.HandsetType);                                   
                                }
                               
                            }
                            else
                            {
                                this.diag.Event("Transfer of file: " + System.IO.Path.GetFileName(item.FirmwarePackageName) + " failed.");
                                this.fileQueue.Remove(item);
                            }
                        }
                    }
                }
            }
            else
            {
                this.diag.Trace(5, GetType().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + ": No files to transfer.");
            }
        }

        /// <summary>
        /// Sends the active, supported subscription rows to the service. Rows the conversion skips
        /// are marked Failed in the local table instead, and the service is called only when at
        /// least one handset remains.
        /// </summary>
        private void SendHandsetDataToFWU()
        {
            System.Collections.ArrayList handsets = new System.Collections.ArrayList();
            DectDataSet.SubscriptionDataTable subscriptionDataSet;
            DectDataSet.SubscriptionRow[] subscriptions;
            CALTETIX.FWU.Common.Handset inputHandset;
            lock (typeof(Data))
            {
                subscriptionDataSet = (DectDataSet.SubscriptionDataTable)this.handsetManagment.GetHandsetList();
                subscriptions = (DectDataSet.SubscriptionRow[])(subscriptionDataSet.Select(this.GetFilterString(true)));

                if (subscriptions != null && subscriptions.Length > 0)
                {
                    foreach (DectDataSet.SubscriptionRow item in subscriptions)
                    {
                        // Conversion may remove the handset from the local update list, which is
                        // why it runs inside the Data lock with the table read.
                        inputHandset = this.ConvertSubscriptionRowToHandset(item);
                        if (inputHandset.dnr.Length > 0)
                            handsets.Add(inputHandset);
                        else
                            item.FWUState = (int)CALTETIX.FWU.Common.HandsetState.Failed;
                    }
                }
            }

            if (handsets.Count > 0)
                lock (this.fwuApiSyncRoot)
                {
                    this.fwuApi.AddHandsetList((CALTETIX.FWU.Common.Handset[])handsets.ToArray(typeof(CALTETIX.FWU.Common.Handset)));
                }
        }


        /// <summary>
        /// Runs once on the startup thread. The update timer is started whether or not the first
        /// connection succeeds, so a failed connection is retried on each tick.
        /// </summary>
        private void StartupThreadEntryPoint()
        {
            if (this.fwuApi.Connect(this.fwuLocation))
            {
                this.UpdateFwuData();

                // Any value above 0 in the cached configuration turns the shared flag on. When the
                // refresh above failed, the cache keeps its earlier contents and the flag is read
                // from those.
                automaticFirmwareUpdate =(fwuCache.Configuration.automaticHandsetFirmwareUpdate >0) ? true : false;

                if (automaticFirmwareUpdate)
                {
                    diag.Event("automatic Firmware Update is on");
                    StartAutomaticUpdateTimer();
                }
            }
            this.updateTimer.Start();
        }

        /// <summary>
        /// Refreshes the cache from the service when connected. Queued firmware is pushed first,
        /// then configuration, handsets, periods and associations are pulled; the cache is replaced
        /// and the changes event is set.
        /// </summary>
        private void UpdateFwuData()
        {
            string methodName = string.Format("{0}.{1}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name);
            this.diag.Trace(5, methodName);
            if (IsFwuPresent)
            {
                CALTETIX.FWU.Common.ConfigurationParameters configurationParameters;
                CALTETIX.FWU.Common.Handset[] listHandsets;
                CALTETIX.FWU.Common.UpdatePeriod[] updatePeriods;
                CALTETIX.FWU.Common.FirmwareHandsetAssociation[] association;

                lock (this.fwuApiSyncRoot)
                {
                    try
                    {
                        SendFirmwarePackagesToFWU();
                        this.fwuApi.GetConfigurationParameters(out configurationParameters);
                        this.fwuApi.GetHandsetList(out listHandsets);
                        this.fwuApi.GetUpdatePeriods(out updatePeriods);
                        // The result codes of these four calls are not checked; their out values
                        // are stored whatever they are.
                        this.fwuApi.GetFirmwareHandsetAssociations(out association);

                    }
                    catch (Exception ex)
                    {
                        diag.Exception(ex);
                        // An exception leaves the cache and the handset list untouched, and the
                        // changes event is not set.
                        return;
                    }
                    
                    lock (typeof(FwuTempData))
                    {
                        this.fwuCache.Configuration = configurationParameters;
                        // The service's handset list is merged into the local subscription data
                        // here, which is where FWUState, progress and retry counts come from.
                        this.handsetManagment.UpdateHandsetList(listHandsets);
                        this.fwuCache.UpdatePeriods = updatePeriods;
                        this.fwuCache.firmwareHandsetAssociations = association;
                        this.SetChanged();
                    }

                }
            }

        }


        /// <summary>
        /// For each supported type that has an associated firmware file, queues outdated handsets
        /// of that type. Types without an association are skipped, and the per-type results are
        /// discarded.
        /// </summary>
        private void AutomaticUpdateAllHandsets(UpdateReason reason)
        {
            if (IsFwuPresent)
            {
                CALTETIX.FWU.Common.HandsetType[] types = GetHandsetTypesList();
                CALTETIX.FWU.Common.FirmwareHandsetAssociation[] associations = GetFirmwareHandsetAssociation();

                CALTETIX.FWU.Common.FirmwareHandsetAssociation association;
                
                foreach (CALTETIX.FWU.Common.HandsetType type in types)
                {
                    association = FindAssociation(type.PPModelID, associations);
                    if (!string.IsNullOrEmpty(association.firmwareFile))
                    {
                        AutomaticUpdateHandsetType(association,reason);
                    }
                }
            }
        }

        /// <summary>
        /// Queues every active handset of the association's type that HandsetMustBeUpdated selects.
        /// It returns NoError if at least one was queued, NoSubscriptionsPresent if none were, an
        /// earlier check's code, or PauseFailed when pausing failed partway.
        /// </summary>
        private UpdateErrorCodes AutomaticUpdateHandsetType(CALTETIX.FWU.Common.FirmwareHandsetAssociation association, UpdateReason updateReason)
        {
            string state = GetProcessState();

            string version;
            UpdateErrorCodes success = CheckIfUpdateAllowed(association, out version);
            diag.Event("Update Handsets with firmware package  " + association.firmwareFile);
            if (success == UpdateErrorCodes.NoError)
            {
                success = UpdateErrorCodes.NoSubscriptionsPresent;
                DectDataSet.SubscriptionRow[] subscriptions;
                DectDataSet.SubscriptionDataTable subscriptionDataSet;
                lock (typeof(Data))
                {
                    subscriptionDataSet = (DectDataSet.SubscriptionDataTable)this.handsetManagment.GetHandsetList();
                    // The rows are read under the Data lock but walked outside it, so the loop
                    // works on the row array taken here.
                    subscriptions = (DectDataSet.SubscriptionRow[])(subscriptionDataSet.Select());
                }
                if (subscriptions != null && subscriptions.Length > 0)
                {
                    foreach (DectDataSet.SubscriptionRow item in subscriptions)
                    {
                        if (item.Status == 4 &&
                            item.PPModelID == this.FindHandsetModelIDByType(association.handsetType) )
                        {
                            // For a new file, handsets already on the update list are removed
                            // first, so that the HandsetPresent check in HandsetMustBeUpdated
                            // passes and they are queued again against the new version.
                            if (updateReason == UpdateReason.NewFirmwareFile)
                                RemoveHandsetWhenPresent(item.Number);

                            if (HandsetMustBeUpdated(item,updateReason,version))
                            {
                                // Pausing runs before each add because AddHandsetList accepts
                                // handsets only in Idle or Paused. Handsets queued before a failed
                                // pause stay queued.
                                if (!PauseAutomaticUpdate())
                                {
                                    diag.Event("exit automatic update because pause failed");
                                    return UpdateErrorCodes.PauseFailed;
                                 }
                                this.diag.Event("handset " + item.Number + " added to update process");
                                this.AddHandset(item.Number);
                                success = UpdateErrorCodes.NoError;
                             }
                         }
                    }
                }
            }

            diag.Event("Exit Update Handsets with firmware package with " + success.ToString() );
            return success;
        }

        /// <summary>
        /// Decides whether one subscription row should be queued for a firmware version string.
        /// </summary>
        private bool HandsetMustBeUpdated(DectDataSet.SubscriptionRow sub, UpdateReason updateReason, string newFirmwareVersion)
        {
            bool updateHandset = false;
            // A version of 0 is treated as unknown and never updated. The file version's leading
            // digits are compared as an integer. For example, file version "160" updates a handset
            // at 156. A handset already on the list is skipped.
            int newVersion;
            if (sub.PPSWVersion > 0 &&
                int.TryParse(System.Text.RegularExpressions.Regex.Match(newFirmwareVersion, @"^\d+").Value, out newVersion) &&
                sub.PPSWVersion < newVersion &&
                !this.handsetManagment.HandsetPresent(sub.Number))
            {
                // On a timer expiry a qualifying handset is queued only when its APStatus is 1;
                // the other two reasons queue it regardless.
                if (sub.APStatus == 1 ||
                    updateReason == UpdateReason.NewFirmwareFile ||
                    updateReason == UpdateReason.AutomaticUpdateStart)
                    updateHandset = true;
            }
            return updateHandset;
        }

        /// <summary>
        /// Stopping before starting restarts the full 15-minute interval from now. The call does
        /// nothing when no endpoint is configured.
        /// </summary>
        private void StartAutomaticUpdateTimer()
        {
            if (automaticUpdateTimer != null)
            {
                automaticUpdateTimer.Stop();
                automaticUpdateTimer.Start();
            }
        }

        private void StopAutomaticUpdateTimer()
        {
            if (automaticUpdateTimer != null)
            {
                automaticUpdateTimer.Stop();
            }
        }


        /// <summary>
        /// One automatic pass: queue outdated handsets, remove ready ones, reschedule or remove
        /// failed ones, refresh performance data for active rows, then continue the process from
        /// the state captured at the start.
        /// </summary>
        private void OnAutomaticUpdateTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.automaticUpdateTimer.Stop();

            this.diag.Event("FWU Automatic Update timer elapsed ...");

            if (automaticFirmwareUpdate)
            {
                // A disconnected service or a user pause skips the work for this tick, but the
                // timer is still restarted below while the flag is on.
                if (IsFwuPresent && !UserHasPaused)
                {
                    string state = GetProcessState();
                    AutomaticUpdateAllHandsets(UpdateReason.AutomaticUpdateTimerExpiry);

                    // Both calls act on the handset states that the pass above may have just
                    // changed, so their order after the queueing step matters for which handsets
                    // they see.
                    RemoveReadyHandsets();
                    RescheduleFailedHandsets();
                    
                    DectDataSet.SubscriptionRow[] subscriptions;
                    DectDataSet.SubscriptionDataTable subscriptionDataSet;
                    lock (typeof(Data))
                    {
                        subscriptionDataSet = (DectDataSet.SubscriptionDataTable)this.handsetManagment.GetHandsetList();
                        subscriptions = (DectDataSet.SubscriptionRow[])(subscriptionDataSet.Select());
                    }
                    if (subscriptions != null && subscriptions.Length > 0)
                    {
                        foreach (DectDataSet.SubscriptionRow item in subscriptions)
                        {
                            if (item.Status == 4)
                            {
                                Subscription handset = new Subscription(item);
                                handset.RefreshPerfData();
                            }
                        }
                    }
                    ContinueUpdate(state);
                }

                // Restarted only while the flag is on; after the automatic update is switched off,
                // the timer stays stopped.
                automaticUpdateTimer.Start();
            }
        }

        /// <summary>
        /// Returns false when any active row of the given type, other than one in UpdateFinished,
        /// shows progress, is Updating or ReadyForUpdate, or is Scheduled with no retry attempts
        /// yet. A null or empty array gives true.
        /// </summary>
        private bool newFirmwareUpdateAllowed(DectDataSet.SubscriptionRow[] subscriptions, CALTETIX.FWU.Common.HandsetTypes handsetType)
        {
            if (subscriptions != null && subscriptions.Length > 0)
            {
                foreach (DectDataSet.SubscriptionRow item in subscriptions)
                {
                    if (item.Status == 4 &&
                        item.PPModelID == this.FindHandsetModelIDByType(handsetType) &&
                        item.FWUState != (int)CALTETIX.FWU.Common.HandsetState.UpdateFinished)
                    {
                        if (item.FWUProgress > 0 ||
                            item.FWUState == (int)CALTETIX.FWU.Common.HandsetState.Updating ||
                            item.FWUState == (int)CALTETIX.FWU.Common.HandsetState.ReadyForUpdate ||
                           ((item.FWUState == (int)CALTETIX.FWU.Common.HandsetState.Scheduled) && (item.FWURetryAttempts == 0)))
                                 {
                                this.diag.Event("New firmware Update not allowed for " + handsetType + " handsets");
                                return false;
                            }

                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Resends the cached configuration so that the service picks up the current automatic
        /// flag. It acts only in the Idle or Paused state; any other state, including Unknown after
        /// a lock timeout, gives false.
        /// </summary>
        private bool SetAutomaticUpdateParameter()
        {
            bool success = false;
            this.diag.Trace(5, "Set automatic Update Parameter");
            string state = GetProcessState();
            if (state.EndsWith("Idle") || state.EndsWith("Paused"))
            {
                int[] configurationParameters = GetConfigurationParameters();
                if (configurationParameters != null &&
                    configurationParameters.Length == FwuManager.ConfigParamsArrayLength)
                {
                    // Sends the cached values back, with the cached pari in its slot, which makes the
                    // service receive the current static switch. The send result is ignored.
                    lock (typeof(FwuTempData))
                    {
                        configurationParameters[PariIndex] = Convert.ToInt32(this.fwuCache.Configuration.pari);
                    }
                    SetConfigurationParameters(configurationParameters);
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Returns the first association whose handset type maps to the given model id. When there
        /// is none, the firmwareFile is empty, which AutomaticUpdateAllHandsets checks for.
        /// </summary>
        private CALTETIX.FWU.Common.FirmwareHandsetAssociation FindAssociation(int modelId, CALTETIX.FWU.Common.FirmwareHandsetAssociation[] associations)
        {
            // reset association 
            CALTETIX.FWU.Common.FirmwareHandsetAssociation association;
            association.firmwareFile = String.Empty;
            association.handsetType = CALTETIX.FWU.Common.HandsetTypes.PIXIE;      // any unused handsettype is OK

            if (associations != null)
            {
                foreach (CALTETIX.FWU.Common.FirmwareHandsetAssociation a in associations)
                {
                    if (modelId == Global.FwuManager.FindHandsetModelIDByType(a.handsetType))
                    {
                        association = a;
                        break;
                    }
                }
            }
            return association;
        }

        /// <summary>
        /// Sorts the Failed rows into two lists. A row whose retry attempts equal the configured
        /// maximum and that shows progress is rescheduled; any other Failed row is removed. Both
        /// lists are acted on only while connected, and removal only after a successful pause.
        /// </summary>
        private void RescheduleFailedHandsets()
        {
            System.Collections.ArrayList rescheduleFailedHandsets = new System.Collections.ArrayList(FwuManager.MaximumWorkingHandsets);
            System.Collections.ArrayList removeFailedHandsets = new System.Collections.ArrayList(FwuManager.MaximumWorkingHandsets);
            DectDataSet.SubscriptionDataTable subscriptionDataSet;
            DectDataSet.SubscriptionRow[] subscriptions;
            this.diag.Event("In RescheduleFailedHandsets");
            bool reschedule = false;
            bool remove = false;
            lock (typeof(Data))
            {
                subscriptionDataSet = (DectDataSet.SubscriptionDataTable)this.handsetManagment.GetHandsetList();
                subscriptions = (DectDataSet.SubscriptionRow[])(subscriptionDataSet.Select(GetFilterString(true)));
                if (subscriptions != null && subscriptions.Length > 0)
                {
                    foreach (DectDataSet.SubscriptionRow hset in subscriptions)
                    {
                        if (hset.FWUState == (int)CALTETIX.FWU.Common.HandsetState.Failed)
                        {
                            // The maximum comes from the cached configuration and is re-read for
                            // each row. For example, with a maximum of 3, a row at 3 attempts with
                            // progress 40 is rescheduled, while one at 2 attempts, or at 3 with no
                            // progress, is removed.
                            if (hset.FWURetryAttempts == Global.FwuManager.GetConfigurationParameters()[FwuManager.MaximumRetriesIndex] &&
                                 hset.FWUProgress > 0)
                            {
                                rescheduleFailedHandsets.Add(hset.Number);
                                reschedule = true;
                            }
                            else
                            {
                                removeFailedHandsets.Add(hset.Number);
                                remove = true;
                            }
                        }
                    }
                }
            }

            if (IsFwuPresent)
            {
                if (reschedule)
                {
                    if (RescheduleHandset((string[])rescheduleFailedHandsets.ToArray(typeof(string))))
                       diag.Event("Rescheduling completed !");
                   else
                       diag.Event("Rescheduling failed !");
                }

                // RemoveHandsets refuses while the process is in the Update state, so pausing
                // first lets the removal go through.
                if (remove)
                    if (PauseAutomaticUpdate())
                    {
                        if (RemoveHandsets((string[])removeFailedHandsets.ToArray(typeof(string))))
                            diag.Event("Remove of handsets completed !");
                        else
                            diag.Event("Remove of handsets failed !");
                    }
            }
        }


        /// <summary>
        /// Returns true when the process is already in a non-running state other than Unknown. When
        /// the state ends in "Automatic", it pauses and waits for Paused: one 5-second wait, then
        /// up to six more 5-second polls, so about 35 seconds at most.
        /// </summary>
        private bool PauseAutomaticUpdate()
        {
            bool success = false;

            diag.Event("In PauseAutomaticUpdate");

            string state = GetProcessState();

            if (state.EndsWith("Automatic"))
            {
                if (PauseUpdate())
                {
                    System.Threading.Thread.Sleep(5000);
                    state = GetProcessState();
                    success = state.EndsWith("Paused");

                    // An Unknown state after the first wait means the state cannot be read, so
                    // polling is skipped and false is returned.
                    if (!success && !state.EndsWith("Unknown"))
                    {
                        int slice = 0;
                        while (slice < 6 && !success)
                        {
                            System.Threading.Thread.Sleep(5000);
                            success = GetProcessState().EndsWith("Paused");
                            slice += 1;
                        }
                    }
                }
            }
            else
                if (!state.EndsWith("Unknown"))
                    success = true;
           
            diag.Event("Exit PauseAutomaticUpdate with "+success.ToString());
            return success;
        }

        /// <summary>
        /// Restores the process after an operation. If it was Idle at capture, it is started when
        /// active rows exist; otherwise a currently Paused process is resumed unless the user
        /// paused it. The Paused test uses a fresh state, not the captured one.
        /// </summary>
        private void ContinueUpdate(string fwuState)
        {
            if (fwuState.EndsWith("Idle"))
            {
                DectDataSet.SubscriptionRow[] subscriptions;
                DectDataSet.SubscriptionDataTable subscriptionDataSet;
                lock (typeof(Data))
                {
                    subscriptionDataSet = (DectDataSet.SubscriptionDataTable)this.handsetManagment.GetHandsetList();
                    subscriptions = (DectDataSet.SubscriptionRow[])(subscriptionDataSet.Select(GetFilterString(true)));
                }
                if (subscriptions != null && subscriptions.Length > 0)
                {
                    // StartUpdate checks for Idle again itself, so this does nothing if the
                    // process left Idle in the meantime.
                    StartUpdate();
                }
            }
            else 
                if (GetProcessState().EndsWith("Paused") && !UserHasPaused)
                    ResumeUpdate();
        }

        /// <summary>
        /// Checks, in order, the connection, the automatic flag and a version parsable from the
        /// association's file name, and returns the first failing code. version is set only when
        /// the file name is non-empty, and stays empty otherwise.
        /// </summary>
        public UpdateErrorCodes CheckIfUpdateAllowed(CALTETIX.FWU.Common.FirmwareHandsetAssociation association, out string version)
        {
            UpdateErrorCodes success = UpdateErrorCodes.NoError;
            version = string.Empty;
            if (IsFwuPresent)
            {
                if (automaticFirmwareUpdate)
                {
                    if (!string.IsNullOrEmpty(association.firmwareFile))
                    {
                        version = GetVersionFromFileName(association.firmwareFile);
                        if (string.IsNullOrEmpty(version))
                            success = UpdateErrorCodes.FileNameError;
                    }
                    else
                        success = UpdateErrorCodes.FileNameError;
                }
                else
                    success = UpdateErrorCodes.AutomaticUpdateNotConfigured;
            }
            else
                success = UpdateErrorCodes.FWUnotpresent;

            return success;
        }
        #endregion private_

        #region public_
        /// <summary>
        /// Results of UpdateHandsetsWithFirmwarePackage and AutomaticUpdateHandsetType, with
        /// NoError as 0.
        /// </summary>
        public enum UpdateErrorCodes
        {
            NoError = 0,
            FWUnotpresent = 1,
            AutomaticUpdateNotConfigured = 2,
            FileNameError = 3,
            /// <summary>
            /// Also returned when rows exist but none of them needed an update.
            /// </summary>
            NoSubscriptionsPresent = 4,
            FirmwareUpdateNotAllowed = 5,
            PauseFailed = 6,
            FirmwareAssociationFailed = 7
        }

        /// <summary>
        /// Passed to AutomaticUpdateHandsetType. NewFirmwareFile first removes handsets from the
        /// list before re-queueing them. NewFirmwareFile and AutomaticUpdateStart ignore APStatus,
        /// while AutomaticUpdateTimerExpiry queues only rows whose APStatus is 1.
        /// </summary>
        public enum UpdateReason
        {
            NewFirmwareFile = 0,
            AutomaticUpdateStart = 1,
            AutomaticUpdateTimerExpiry = 2
        }
        #endregion public_
    }
}
