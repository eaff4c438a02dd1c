/*
 * Runs a once-a-minute timer that saves EPM and UPM performance data as XML files, deletes old
 * files, and builds and mails a nightly archive. The class is a lazily created singleton whose
 * constructor starts the timer, so the first Instance() call begins the schedule. Each tick takes
 * a lock on the instance and handles three things in order: the nightly window (visibility
 * snapshot, purges, archive, optional mail), the daily retrievals at hours 11 and 23, and the
 * interval retrievals gated by working hours and weekdays. Each EPM retrieval is compared with the
 * one before it through PerformanceAnalysis, so previousEPM carries state from one retrieval to
 * the next.
 */
using System;
using System.IO;
using System.Globalization;
using System.Net;
using System.Configuration;
using System.Timers;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading;
using CALTETIX.FileSplitter;

namespace FENVAVEL
{
    public class PerformanceCounterRetrieval
    {
        /// <summary>
        /// Volatile so that the unlocked check in Instance() sees a fully published instance.
        /// </summary>
        private static volatile PerformanceCounterRetrieval singleton;
        private Diag diag;
        private string pathEPM;
        private string pathUPM;
        private string dataDir;
        private PerformanceAnalysis performanceAnalysis;
        /// <summary>
        /// Last EPM data set, compared with the next one. It stays null until the first EPM
        /// retrieval and is updated by both the timer retrievals and the archive-requested ones.
        /// </summary>
        private PerfEPMDataSet previousEPM;

        /// <summary>
        /// Null until Start runs; IsStarted tests this field.
        /// </summary>
        private System.Timers.Timer timeToRetrieve;
        /// <summary>
        /// Moments at or after which the next interval retrieval runs. Start sets both to now, so
        /// the first tick inside working hours retrieves at once.
        /// </summary>
        private DateTime nextRetrieveTimeEPM;
        private DateTime nextRetrieveTimeUPM;
        private DateTime lastOnTimeToRetrieve;

        private const string PcrIntervalEpm = "PcrIntervalEPM";
        private const string PcrIntervalUpm = "PcrIntervalUPM";
        private const string PcrWeekDays = "PcrWeekDays";
        private const string PcrArchiveWeekDays = "archiveEmailWeekDays";
        private const string PcrStartTime = "PcrStartTime";
        private const string PcrStopTime = "PcrStopTime";
        private const string PcrArchiveStopData = "archiveStopData"; // Format YYYYMMDD
        /// <summary>
        /// Set once the nightly archive succeeds, so later ticks in the same window skip it. The
        /// first tick outside the window clears it. It stays false after a failed archive, so the
        /// next tick in the window tries again.
        /// </summary>
        private bool archiveRetrieved;
        /// <summary>
        /// Records that the daily retrieval already ran during the current hour 11 or 23, so it
        /// runs once in that hour instead of every minute.
        /// </summary>
        private bool retrieveEpmAt11;
        private bool retrieveUpmAt11;

        /// <summary>
        /// A new event is created on each SaveVisibility call, and OnSaveVisibility sets it.
        /// </summary>
        private AutoResetEvent waitForResponse;

        private PerformanceCounterRetrieval()
        {
            this.retrieveEpmAt11 = false;
            this.retrieveUpmAt11 = false;
            this.diag = Global.GetDiag();
            this.dataDir = Data.Instance().GetDataDir();
            this.pathEPM = Path.Combine(this.dataDir, @"epm data");
            this.pathUPM = Path.Combine(this.dataDir, @"upm data");
            this.performanceAnalysis = new PerformanceAnalysis();

            // Starting the timer here means that creating the singleton also starts the schedule.
            Start();
        }

        public void RetrieveEPMFiles()
        {
            // Unlike the timer path, this public entry point does not purge old EPM files
            // afterwards.
            IPEndPoint endPointDDS = DectSystemCollection.Instance().GetDectSystem(1).GetIPEndPoint();
            IPEndPoint endPointDAPs = Data.Instance().GetDAPMulticastEndPoint();

            string trace = "PerformanceCounterRetrieval.RetrieveEPMFiles: Generates EPM file because an archive was requested, DDS:" + endPointDDS + ", DAP multicast:" + endPointDAPs;
            this.diag.Trace(Diag.TRACE_BASIC, trace);
            RetrieveEPM(endPointDDS, endPointDAPs);
        }

        public void RetrieveUPMFiles()
        {
            // Unlike the timer path, this public entry point does not purge old UPM files
            // afterwards.
            IPEndPoint endPointDDS = DectSystemCollection.Instance().GetDectSystem(1).GetIPEndPoint();

            string trace = "PerformanceCounterRetrieval.RetrieveUPMFiles, Generates UPM file because an archive was requested, DDS:" + endPointDDS;
            this.diag.Trace(Diag.TRACE_BASIC, trace);
            RetrieveUPM(endPointDDS);
        }

        /// <summary>
        /// Each Elapsed event runs on a thread-pool thread, so a tick that lasts longer than a
        /// minute makes the next tick wait on lock(this). Any exception is logged, and the timer
        /// keeps firing.
        /// </summary>
        protected virtual void OnTimeToRetrieve(object sender, ElapsedEventArgs eventArgs)
        {
            try
            {
                DateTime now = DateTime.Now;
                // Recorded before the lock is taken, so it shows that a tick started even while it
                // waits for an earlier tick.
                this.lastOnTimeToRetrieve = now;
                // Logging only at minute 0 limits these events to one per hour.
                if (now.Minute == 0)
                {
                    this.diag.Event("PerformanceCounterRetrieval_OnTimeToRetrieve: Run Timer " + now.ToString());
                }

                lock (this)
                {
                    if (now.Minute == 0)
                    {
                        this.diag.Event("PerformanceCounterRetrieval_OnTimeToRetrieve: Begin Lock " + now.ToString());
                    }
                    // The window runs from 23:55 through 00:15 inclusive, about 21 one-minute
                    // ticks; archiveRetrieved limits the work to the first successful tick.
                    if ((now.Hour == 23 && (now.Minute >= 55 && now.Minute <= 59)) || (now.Hour == 0 && (now.Minute >= 0 && now.Minute <= 15)))
                    {
                        if (!archiveRetrieved)
                        {
                            this.diag.Event("PerformanceCounterRetrieval_OnTimeToRetrieve: Create Visadm File");
                            CreateVisadmFile();
                            PurgeVisadm(this.dataDir);

                            PerformanceDebugTrace.PurgePMFiles();
                            PurgeTempFiles();

                            this.diag.Event("PerformanceCounterRetrieval_OnTimeToRetrieve: The nightly archive will be generated.");
                            // ReportArchive runs whether or not RetrieveArchive succeeded, because
                            // it looks up the archive file by date itself. The mail is sent only
                            // on configured archive weekdays and before the stop date.
                            RetrieveArchive();
                            this.diag.Event("PerformanceCounterRetrieval_OnTimeToRetrieve: The nightly archive was generated.");
                            if(IsInArchiveWeekDays == true && IsArchiveStopData == false)
                                ReportArchive();
                        }
                        else
                            this.diag.Event("PerformanceCounterRetrieval_OnTimeToRetrieve: archiveRetrieved = true");
                    }
                    else
                    {
                        archiveRetrieved = false;
                    }

                    // Convert.ToInt32 turns a missing setting into 0, which falls back to 60
                    // minutes. A non-numeric value throws, and the tick ends in the catch.
                    int epmInterval = Convert.ToInt32(ConfigurationManager.AppSettings.Get(PerformanceCounterRetrieval.PcrIntervalEpm));
                    epmInterval = (epmInterval != 0) ? epmInterval : 60; // one hour

                    int upmInterval = Convert.ToInt32(ConfigurationManager.AppSettings.Get(PerformanceCounterRetrieval.PcrIntervalUpm));
                    upmInterval = (upmInterval != 0) ? upmInterval : 60; // one hour

                    // 1440 minutes is one day. At that interval, a retrieval runs once during hour
                    // 11 and once during hour 23, whatever the working-hours and weekday settings,
                    // and the flag resets in any other hour. The interval schedule further down
                    // still applies as well.
                    if (epmInterval == 1440)
                    {
                        if (now.Hour == 11 || now.Hour == 23)
                        {
                            if (this.retrieveEpmAt11 == false)
                            {
                                RetrieveEPMFiles(epmInterval);
                                this.retrieveEpmAt11 = true;
                            }
                        }
                        else
                        {
                            this.retrieveEpmAt11 = false;
                        }
                    }
                    else
                    {
                        this.retrieveEpmAt11 = false;
                    }

                    if (upmInterval == 1440)
                    {
                        if (now.Hour == 11 || now.Hour == 23)
                        {
                            if (this.retrieveUpmAt11 == false)
                            {
                                RetrieveUPMFiles(upmInterval);
                                this.retrieveUpmAt11 = true;
                            }
                        }
                        else
                        {
                            this.retrieveUpmAt11 = false;
                        }
                    }
                    else
                    {
                        this.retrieveUpmAt11 = false;
                    }

                    // The working-hours and weekday gates apply only to the interval retrievals
                    // below; the nightly work and the daily retrievals above have already run.
                    if (IsInWorkingHours == false)
                    {
                        if (now.Minute == 0)
                        {
                            this.diag.Event("PerformanceCounterRetrieval_OnTimeToRetrieve: !IsInWorkingHours - End Lock " + now.ToString());
                        }
                        return;
                    }

                    if (IsInWeekDays == false)
                    {
                        if (now.Minute == 0)
                        {
                            this.diag.Event("PerformanceCounterRetrieval_OnTimeToRetrieve: !IsInWeekDays - End Lock " + now.ToString());
                        }
                        return;
                    }

                    // The next time is set from now before retrieving, so a tick at 10:00 with a
                    // 15-minute interval schedules 10:15. Because the timer ticks each minute, the
                    // retrieval happens on the first tick at or after that time. A retrieval that
                    // throws has already advanced the schedule, so it is not retried before the
                    // next interval.
                    if (now >= this.nextRetrieveTimeEPM)
                    {
                        this.nextRetrieveTimeEPM = now + new TimeSpan(0, epmInterval, 0);

                        RetrieveEPMFiles(epmInterval);
                    }

                    if (now >= this.nextRetrieveTimeUPM)
                    {
                        this.nextRetrieveTimeUPM = now + new TimeSpan(0, upmInterval, 0);

                        RetrieveUPMFiles(upmInterval);
                    }

                    if (now.Minute == 0)
                    {
                        this.diag.Event("PerformanceCounterRetrieval_OnTimeToRetrieve: End Lock " + now.ToString());
                    }

                }
            }
            catch (Exception exception)
            {
                this.diag.Exception(exception);
            }
        }

        /// <summary>
        /// Same retrieval as RetrieveEPMFiles(), but the trace shows the schedule, and old EPM XML
        /// files are purged afterwards.
        /// </summary>
        private void RetrieveEPMFiles(int interval)
        {
            IPEndPoint endPointDDS = DectSystemCollection.Instance().GetDectSystem(1).GetIPEndPoint();
            IPEndPoint endPointDAPs = Data.Instance().GetDAPMulticastEndPoint();

            string trace =
                "PerformanceCounterRetrieval.OnTimeToRetrieve, EPM, NextTime:" + this.nextRetrieveTimeEPM.ToLongTimeString() +
                ", Interval:" + interval + " minutes, DDS:" + endPointDDS + ", DAP multicast:" + endPointDAPs;
            this.diag.Trace(Diag.TRACE_BASIC, trace);
            RetrieveEPM(endPointDDS, endPointDAPs);
            Purge(this.pathEPM);
        }

        /// <summary>
        /// Same retrieval as RetrieveUPMFiles(), but the trace shows the schedule, and old UPM XML
        /// files are purged afterwards.
        /// </summary>
        private void RetrieveUPMFiles(int interval)
        {
            IPEndPoint endPointDDS = DectSystemCollection.Instance().GetDectSystem(1).GetIPEndPoint();

            string trace = "PerformanceCounterRetrieval.OnTimeToRetrieve, UPM, NextTime:" + this.nextRetrieveTimeUPM.ToLongTimeString() + ", Interval:" + interval + " minutes, DDS:" + endPointDDS;
            this.diag.Trace(Diag.TRACE_BASIC, trace);
            RetrieveUPM(endPointDDS);
            Purge(this.pathUPM);
        }

        /// <summary>
        /// Asks the DECT system to refresh visadm.txt and waits up to 5 s. It then copies the file
        /// to a name stamped yyMMdd-HHmmss in the data directory. A timeout is logged and no copy
        /// is made.
        /// </summary>
        private void CreateVisadmFile()
        {
            string newfilename = Path.Combine(this.dataDir, string.Format("visadm-{0}.txt", DateTime.Now.ToString("yyMMdd-HHmmss")));
            string visadmfilename = Path.Combine(this.dataDir, @"visadm.txt");

            if (SaveVisibility() == true)
            {
                if (File.Exists(visadmfilename))
                {
                    File.Copy(visadmfilename, newfilename, true);
                }
                else
                {
                    this.diag.Trace(Diag.TRACE_BASIC, "CreateVisadmFile: visadm.txt not found");
                }
            }
            else
            {
                this.diag.Exception("CreateVisadmFile: creating visadm.txt file failed (timeout)");
            }
        }

        private void RetrieveEPM(IPEndPoint endpointDDS, IPEndPoint endpointDAPs)
        {
            PerformanceDataEPM performanceData = new PerformanceDataEPM();
            // The file name uses the time taken before the retrieval, not the time it finished.
            DateTime now = DateTime.Now;

            performanceData.Retrieve(endpointDDS, endpointDAPs);

            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(this.pathEPM);
            string filename = "epm_" + FormatDateTime(now) + ".xml";
            this.diag.Trace(Diag.TRACE_BASIC, "PerformanceCounterRetrieval.RetrieveEPM, Saving:" + filename);
            performanceData.SaveAs(Path.Combine(this.pathEPM, filename));

            // The first EPM retrieval passes a null previous set, so the analysis only logs. After
            // that, each pair of consecutive retrievals is compared, however much time lies
            // between them.
            this.performanceAnalysis.ReportOccupation(this.previousEPM, performanceData.DataSet);
            this.previousEPM = performanceData.DataSet;
        }

        private void RetrieveUPM(IPEndPoint endPointDDS)
        {
            PerformanceDataUPM performanceData = new PerformanceDataUPM();
            DateTime now = DateTime.Now;

            performanceData.Retrieve(endPointDDS);

            Directory.CreateDirectory(this.pathUPM);
            string filename = "upm_" + FormatDateTime(now) + ".xml";
            this.diag.Trace(Diag.TRACE_BASIC, "PerformanceCounterRetrieval.RetrieveUPM, Saving:" + filename);
            performanceData.SaveAs(Path.Combine(this.pathUPM, filename));
        }

        /// <summary>
        /// With PcrDaysToKeep 7, *.xml files in the folder whose creation time is more than 7 days
        /// before now are deleted. An exception from File.Delete propagates to the tick's catch and
        /// stops the remaining deletions.
        /// </summary>
        private void Purge(string path)
        {
            string[] files = Directory.GetFiles(path, "*.xml");

            int daysToKeep = Convert.ToInt32(ConfigurationManager.AppSettings.Get("PcrDaysToKeep"));
            TimeSpan timeToKeep = new TimeSpan(daysToKeep, 0, 0, 0);

            foreach (string filename in files)
            {
                if (File.GetCreationTime(filename) < DateTime.Now - timeToKeep)
                {
                    this.diag.Trace(Diag.TRACE_BASIC, "PerformanceCounterRetrieval.Purge, Deleting:" + Path.GetFileName(filename));
                    File.Delete(filename);
                }
            }
        }
        /// <summary>
        /// Deletes files older than PcrDaysToKeep days from the Temp folder under the application
        /// base directory. Each failed delete is logged on its own, so the remaining files are
        /// still processed.
        /// </summary>
        private void PurgeTempFiles()
        {
            string WorkingTemp = "Temp";
            string LocalRoot = System.AppDomain.CurrentDomain.BaseDirectory;
            string sTempPath = Path.Combine(LocalRoot, WorkingTemp);
            if (Directory.Exists(sTempPath))
            {
                string[] files = Directory.GetFiles(sTempPath, "*.*");
                int daysToKeep = Convert.ToInt32(ConfigurationManager.AppSettings.Get("PcrDaysToKeep"));
                TimeSpan timeToKeep = new TimeSpan(daysToKeep, 0, 0, 0);
                foreach (string filename in files)
                {
                    if (File.GetCreationTime(filename) < DateTime.Now - timeToKeep)
                    {
                        try
                        {
                            File.Delete(filename);
                        }
                        catch (Exception ex1)
                        {
                            this.diag.Exception(ex1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The visadm*.txt pattern matches the timestamped copies and also visadm.txt itself.
        /// </summary>
        private void PurgeVisadm(string path)
        {
            string[] files = Directory.GetFiles(path, "visadm*.txt");

            int daysToKeep = Convert.ToInt32(ConfigurationManager.AppSettings.Get("PcrDaysToKeep"));
            TimeSpan timeToKeep = new TimeSpan(daysToKeep, 0, 0, 0);

            foreach (string filename in files)
            {
                if (File.GetCreationTime(filename) < DateTime.Now - timeToKeep)
                {
                    this.diag.Trace(Diag.TRACE_BASIC, "PerformanceCounterRetrieval.PurgeVisadm, Deleting:" + Path.GetFileName(filename));
                    File.Delete(filename);
                }
            }
        }

        /// <summary>
        /// Checks three things in order: archiveEmail is "Yes", the recipient list is not empty,
        /// and the SMTP server and sender are set. If any check fails, it returns with at most a
        /// trace and sends nothing.
        /// </summary>
        private void ReportArchive()
        {
            string filename = string.Empty;
            string systemName = string.Empty;
            string bodyMessage = string.Empty;
            string FileToReportPath = string.Empty;

            systemName = Data.Instance().GetSystemName();

            if (!ConfigurationManager.AppSettings["archiveEmail"].Equals("Yes", StringComparison.InvariantCultureIgnoreCase))
            {
                this.diag.Trace(Diag.TRACE_BASIC, "PerformanceCounterRetrieval.ReportArchive, archiveEmail != yes/Yes");
                return;
            }

            List<string> emailTo = Global.CheckEmailToList(ConfigurationManager.AppSettings["archiveEmailTo"]);
            if (emailTo.Count == 0)
            {
                return;
            }
            string smtpServer = ConfigurationManager.AppSettings["alarmSmtpServer"];
            string emailFrom = ConfigurationManager.AppSettings["alarmEmailFrom"];

            if (string.IsNullOrEmpty(smtpServer) || string.IsNullOrEmpty(emailFrom))
            {
                this.diag.Trace(Diag.TRACE_BASIC, "PerformanceCounterRetrieval.ReportArchive: alarmSmtpServer or(and) alarmEmailFrom attributes are null or empties.");
                return;
            }
            this.diag.Event("Send nightly generated archive file");

            // Split parts are written to the parent of the data directory.
            filename = Directory.GetParent(this.dataDir).ToString();
            int MaxSize = 0;
            // An empty or missing setting leaves MaxSize at 0, which disables encryption and
            // splitting.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["archiveEmailMaxSize"]))
            {
                MaxSize = Convert.ToInt32(ConfigurationManager.AppSettings["archiveEmailMaxSize"]);
            }
            string archivePath = Data.Instance().GetNightlyArchiveFileName(DateTime.Now);
            if (archivePath != null)
            {
                FileToReportPath = archivePath;
                string fileArchiveName = Path.GetFileName(FileToReportPath);
                FileInfo fInfo = new FileInfo(FileToReportPath);
                // Only archives larger than MaxSize megabytes are encrypted and split; a MaxSize
                // of 0 or an empty or missing setting always sends the plain archive in one mail.
                if ((fInfo.Length / (1024.0 * 1024.0)) > MaxSize && MaxSize > 0)
                {
                    // Encrypt File
                    EncryptArchiveFile(FileToReportPath, FileToReportPath + CryptFile.EncryptFileExtension);

                    // For example, a 12.5 MB archive with archiveEmailMaxSize 5 takes this path
                    // and is split into parts.
                    SplitterCombiner splitter = new SplitterCombiner();
                    try
                    {
                        string[] splitFiles = splitter.Split(FileToReportPath + CryptFile.EncryptFileExtension, MaxSize, filename);
                        int currFile = 0;
                        int totalFiles = splitFiles.Length;

                        // Parts are numbered from 1, as in "Part 2 of 3". An exception stops all
                        // later parts and is logged by the catch.
                        foreach (string fileName in splitFiles)
                        {
                            currFile++;
                            Global.SendArchiveMail(emailTo, "Nightly Archive " + systemName + " - Part " + currFile + " of " + totalFiles, string.Empty, fileName);
                        }
                    }
                    catch (System.Exception xc)
                    {
                        this.diag.Exception(xc);
                    }
                }
                else
                {
                    Global.SendArchiveMail(emailTo, "Nightly Archive " + systemName, string.Empty, FileToReportPath);
                }
            }
            else
            {
                this.diag.Trace(Diag.TRACE_BASIC, "The nightly generated archive file does not exist!");
            }
        }
        /// <summary>
        /// Deletes earlier archives, then writes Archive_&lt;system&gt;_yy_MM_dd_HHmm.zip into the
        /// parent of the data directory.
        /// </summary>
        private void RetrieveArchive()
        {
            string zipName = string.Empty;
            string systemName = Data.Instance().GetSystemName();
            string parentDir = Directory.GetParent(this.dataDir).ToString();

            string fileTime = DateTime.Now.ToString("yy_MM_dd_HHmm");
            zipName = string.Format(CultureInfo.InvariantCulture, "Archive_{0}_{1}.zip", systemName, fileTime);

            string filename = Path.Combine(parentDir, zipName);
            try
            {
                this.diag.Trace(Diag.TRACE_BASIC, "PerformanceCounterRetrieval.RetrieveArchive, deleting the old archive");

                string[] filesToDelete;

                // With multiple systems, only this system's archives are deleted. With one system,
                // names without the system are looked for first, and system-named archives only
                // when none are found. The "zip*" pattern also matches names that continue after
                // ".zip".
                if (Data.Instance().MultipleSystems() == true)
                {
                    filesToDelete = Directory.GetFiles(parentDir, "Archive_" + systemName + "_??_??_??_????.zip*");
                }
                else
                {
                    filesToDelete = Directory.GetFiles(parentDir, "Archive_??_??_??_????.zip*");

                    if (filesToDelete.Length == 0)
                    {
                        filesToDelete = Directory.GetFiles(parentDir, "Archive_" + systemName + "_??_??_??_????.zip*");
                    }
                }

                foreach (string fileToDelete in filesToDelete)
                {
                    try
                    {
                        File.Delete(fileToDelete);
                    }
                    catch
                    {
                        this.diag.Event("The " + fileToDelete + " archive file could not be deleted!");
                    }
                }

                this.diag.Trace(Diag.TRACE_BASIC, "PerformanceCounterRetrieval.RetrieveArchive, Saving:" + filename);

                Archivator archivator = new Archivator();
                archivator.ArchiveFiles(filename);

                // Setting this only after a successful ArchiveFiles lets the next tick in the
                // nightly window try again after a failure.
                this.archiveRetrieved = true;
            }
            catch (System.Exception xc)
            {
                this.diag.Trace(Diag.TRACE_BASIC, xc.Message);
                this.archiveRetrieved = false;
            }
        }

        /// <summary>
        /// Gives analyse software a chance to see content of visadm.log file.
        /// </summary>
        /// <returns>Whether visadm.log is refreshed or not</returns>
        public bool SaveVisibility()
        {
            DectSystem dectSystem = DectSystemCollection.Instance().GetDectSystem(1);

            this.diag.Trace(Diag.TRACE_BASIC, "PerformanceManagement.SaveVisibility");
            Result.ResultDelegate callback = new Result.ResultDelegate(this.OnSaveVisibility);
            ProtocolMessage request = new ProtocolMessage(callback, dectSystem.GetIPEndPoint());

            // The event must exist before the request is sent, so that a quick callback can find
            // it. WaitOne returns false if 5000 ms pass without the callback.
            this.waitForResponse = new AutoResetEvent(false);
            request.SaveVisibility();
            return waitForResponse.WaitOne(5000, false);
        }

        /// <summary>
        /// Call back for save visibility
        /// </summary>
        /// <param name="protocolMessage">The respons</param>
        public void OnSaveVisibility(ProtocolMessage protocolMessage)
        {
            string tracemessage = "PerformanceManagement.OnSaveVisibility";

            this.diag.Trace(Diag.TRACE_BASIC, tracemessage);

            // Indicate that save visibility was finished
            waitForResponse.Set();
        }

        /// <summary>
        /// Is the retrieval currently started?
        /// </summary>
        public bool IsStarted
        {
            get { return this.timeToRetrieve != null; }
        }

        private void Start()
        {
            string tracemessage = "PerformanceCounterRetrieval.Start, ";
            tracemessage += IsStarted ? "was already started" : "is started now !";

            this.diag.Event(tracemessage);
            if (IsStarted == false)
            {
                this.timeToRetrieve = new System.Timers.Timer();
                this.timeToRetrieve.Elapsed += new ElapsedEventHandler(OnTimeToRetrieve);
                // With AutoReset set, the timer fires every 60000 ms, that is, once a minute.
                this.timeToRetrieve.Interval = 60000;
                this.timeToRetrieve.AutoReset = true;
                this.timeToRetrieve.Start();

                this.lastOnTimeToRetrieve = DateTime.Now;

                // Next time to retrieve is now (retrieve directly after start)
                this.nextRetrieveTimeEPM = DateTime.Now;
                this.nextRetrieveTimeUPM = DateTime.Now;
            }
        }

        public bool IsInWorkingHours
        {
            get
            {
                DateTime startTime;
                DateTime stopTime;

                try
                {
                    // DateTime.Parse of a time such as "07:00" gives that time today, and only the
                    // time of day is compared. The start is inclusive and the stop exclusive, so
                    // 07:00 to 18:00 includes 07:00 and excludes 18:00.
                    startTime = DateTime.Parse(ConfigurationManager.AppSettings.Get(PcrStartTime));
                    stopTime = DateTime.Parse(ConfigurationManager.AppSettings.Get(PcrStopTime));

                    return ((DateTime.Now.TimeOfDay >= startTime.TimeOfDay) && (DateTime.Now.TimeOfDay < stopTime.TimeOfDay));
                }
                catch (FormatException xc)
                {
                    this.diag.Exception(xc);
                    return true; // even if config is wrong we retrieve data.
                }
            }
        } // bool IsInWorkingHour

        public bool IsInWeekDays
        {
            get
            {
                // DayOfWeek numbers run from Sunday 0 to Saturday 6. The setting is searched for
                // today's digit, so "12345" admits Monday through Friday, and any separators are
                // ignored.
                string weekDays = ConfigurationManager.AppSettings.Get(PcrWeekDays);
                int today = (int)DateTime.Now.DayOfWeek;

                return weekDays.IndexOf(today.ToString()) >= 0;
            }
        }

        public bool IsInArchiveWeekDays
        {
            get
            {
                // Uses the same digit search as IsInWeekDays, but applies to the days on which the
                // nightly archive is mailed.
                string weekDays = ConfigurationManager.AppSettings.Get(PcrArchiveWeekDays);
                int today = (int)DateTime.Now.DayOfWeek;

                return weekDays.IndexOf(today.ToString()) >= 0;
            }
        }
        public bool IsArchiveStopData
        {
            get
            {
                // A yyyyMMdd value parses to midnight at the start of that day, so the result
                // becomes true from that moment on and mailing stops. An empty setting returns
                // false.
                string archiveStopData = ConfigurationManager.AppSettings.Get(PcrArchiveStopData).Trim();
                if (archiveStopData.Length > 0)
                {
                    if ((System.DateTime.Now) > (DateTime.ParseExact(archiveStopData, "yyyyMMdd", null)))
                    {

                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// The unlocked check skips the lock once the instance exists. The locked second check
        /// ensures that the constructor, and therefore the timer, is created only once.
        /// </summary>
        public static PerformanceCounterRetrieval Instance()
        {
            if (singleton == null)
            {
                lock (typeof(PerformanceCounterRetrieval))
                {
                    if (singleton == null)
                    {
                        singleton = new PerformanceCounterRetrieval();
                    }
                }
            }

            return singleton;
        }

        /// <summary>
        /// Failures are logged and swallowed, so the caller continues whether or not the encrypted
        /// file was written.
        /// </summary>
        public void EncryptArchiveFile(string fileToEncrypt, string fileEncrypted)
        {
            try
            {
                CryptFile.EncryptFile(fileToEncrypt, fileEncrypted);
            }
            catch (Exception xc)
            {
                this.diag.Exception(xc);
            }
        }

        public static string FormatDateTime(DateTime dt)
        {
            // Writes day, month, two-digit year, hour and minute, each padded to two digits; a
            // time of 09:05 ends the name with "_0905".
            return string.Format(CultureInfo.InvariantCulture, "{0:D2}{1:D2}{2:D2}_{3:D2}{4:D2}", dt.Day, dt.Month, dt.Year % 100, dt.Hour, dt.Minute);
        }

        /// <summary>
        /// Set at the start of every tick and when the timer starts.
        /// </summary>
        public DateTime LastOnTimeToRetrieve
        {
            get { return this.lastOnTimeToRetrieve; }
            set { this.lastOnTimeToRetrieve = value; }
        }
    }
}
