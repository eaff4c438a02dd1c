/*
 * Wraps a COM diagnostics client behind a process-wide singleton that logs events, exceptions and
 * traces tagged with the caller's source file and line. The private constructor registers each
 * TraceLevels value on a client, starts it, and enables all levels except FWUAPI and FWUProtocol.
 * Each logging call then gets a client from a synchronized table keyed by thread name, creating,
 * registering and starting one on first use for that key. Instance() swallows construction
 * failures, so it can return null.
 */
namespace CALTETIX.FWU.Service
{

    #region Using directives.
    using System;
    using System.Diagnostics;
    using System.Collections;
    using System.Threading;
    using System.Text.RegularExpressions;

    using SOPHO.Library.DIAGCLIENTCOMLib;

    #endregion


    public class Diag
    {
        #region Public enumerated types

        /// <summary>
        /// These numeric values are the codes registered with the client and passed to
        /// HandleDiagTrace.
        /// </summary>
        public enum TraceLevels
        {
            BusinessLogic       = 0,
            DataHandling        = 1,
            Transport           = 2,
            FWUAPI              = 3,
            FWUProtocol         = 4
        }

        #endregion

        #region Private Data Members

        /// <summary>
        /// Created lazily under a lock on the Diag type in Instance(); it stays null if
        /// construction fails.
        /// </summary>
        static private Diag singleton = null;
        /// <summary>
        /// Maps a thread name, or "Main thread", to that thread's diagnostics client.
        /// </summary>
        private Hashtable     diagClients;

        #endregion


        #region Private construction

        /// <summary>
        /// Levels must be added before Start and enabled after it; this constructor follows that
        /// order.
        /// </summary>
        private Diag()
        {
            diagClients = Hashtable.Synchronized(new Hashtable());

            DiagClientXClass diag = new DiagClientXClass();

            string[] traceLevels = System.Enum.GetNames(typeof(TraceLevels));
            foreach (string traceLevel in traceLevels)
            {
                int traceLevelCode = (int)System.Enum.Parse(typeof(TraceLevels), traceLevel);
                AddTraceLevel(diag, traceLevelCode, traceLevel);
            }

            Start(diag, "FWU.Service.exe", "FWU Manager", "FWU Service", "DECT Manager");

            foreach (string traceLevel in traceLevels)
            {
                int traceLevelCode = (int)System.Enum.Parse(typeof(TraceLevels), traceLevel);
                // FWUAPI and FWUProtocol tracing starts switched off; every other level starts on.
                if (traceLevelCode == (int)TraceLevels.FWUAPI || traceLevelCode == (int)TraceLevels.FWUProtocol) {
                    DisableTraceLevel(diag, traceLevelCode);
                }
                else {
                    EnableTraceLevel(diag, traceLevelCode);
                }
            }
        }

        #endregion

        #region Public construction methods

        /// <summary>
        /// A failed construction is not cached, so the next call tries again.
        /// </summary>
        static public Diag Instance()
        {
            try {
                lock(typeof(Diag))
                {
                    if (singleton == null)
                        singleton = new Diag();
                }
            }
            catch {
                /* 
                * Ignore errors! This function has to
                * be used from within very low level
                * constructors and it is possible that
                * we are not able to get the
                * DIAGCLIENTCOMLib to work.
                */
            }

            return singleton;
        }

        #endregion

        #region Public diagmethods

        public void Event(string message)
        {
            String sourceFile;
            int sourceLine;
            GetFileAndLineNumber(out sourceFile, out sourceLine);
            GetDiag().HandleDiagEvent(sourceFile, sourceLine, message);
        }

        public void Exception(string message)
        {
            String sourceFile;
            int sourceLine;
            GetFileAndLineNumber(out sourceFile, out sourceLine);
            GetDiag().HandleDiagException(sourceFile, sourceLine, message);
        }

        public void Exception(System.Exception ex)
        {
            // Logs the message as an exception, then the type name and each non-empty stack line
            // as events. Splitting on '\n' leaves '\r' at line ends, which the Replace below turns
            // into spaces.
            String[] stackRows = ex.StackTrace.Split('\n');

            String sourceFile;
            int sourceLine;
            GetFileAndLineNumber(out sourceFile, out sourceLine);
            GetDiag().HandleDiagException(sourceFile, sourceLine, ex.Message);
            GetDiag().HandleDiagEvent(sourceFile, sourceLine, ex.GetType().ToString());
            for(int i = 0; i <= stackRows.GetUpperBound(0); i++)
                if(stackRows[i].Length > 0)
                    GetDiag().HandleDiagEvent(sourceFile, sourceLine, Regex.Replace(stackRows[i],"[\t\f\r]", " "));
        }

        public void Trace(TraceLevels traceLevel, string message)
        {
            String sourceFile;
            int sourceLine;
            GetFileAndLineNumber(out sourceFile, out sourceLine);
            GetDiag().HandleDiagTrace((int)traceLevel, sourceFile, sourceLine, message);
        }

        #endregion

        #region Low level diag methods

        private void Start(DiagClientXClass diag, string moduleName, string groupName, string fileSet, string traceLevelRegLocation)
        {
            diag.Start(moduleName, groupName, fileSet, traceLevelRegLocation);
        }

        private void AddTraceLevel(DiagClientXClass diag, int traceLevel, string traceName)
        {
            diag.AddTraceLevel(traceLevel, traceName);
        }

        private void EnableTraceLevel(DiagClientXClass diag, int traceLevel)
        {
            diag.EnableTraceLevel(traceLevel, true);
        }

        private void DisableTraceLevel(DiagClientXClass diag, int traceLevel)
        {
            diag.EnableTraceLevel(traceLevel, false);
        }

        private bool TraceLevelEnabled(DiagClientXClass diag, int traceLevel)
        {
            return diag.TraceLevelEnabled(traceLevel);
        }

        private void GetFileAndLineNumber(out string sourceFile, out int sourceLine)
        {
            sourceFile = "";
            sourceLine = 0;

            try
            {
                // Frame 2 skips this method and the public Diag method that called it, reaching
                // their caller. File and line are only available when symbols are present;
                // otherwise they are "" and 0.
                StackFrame callerFrame = new StackFrame(2, true);
                String filename = callerFrame.GetFileName();
                if (filename != null)
                {
                    sourceFile = System.IO.Path.GetFileName(filename);
                }
                else
                {
                    sourceFile = "";
                }

                sourceLine = callerFrame.GetFileLineNumber();
            }
            catch {
                /* Ignore errors!*/
            }
        }

        /// <summary>
        /// Thread-pool threads, and threads without a name such as the remoting threads, share
        /// the "Main thread" key with the service thread.
        /// </summary>
        private DiagClientXClass GetDiag()
        {
            DiagClientXClass diag = null;

            string key = "Main thread";
            // Pool threads always use the shared key, even if they have a name.
            if (!Thread.CurrentThread.IsThreadPoolThread && Thread.CurrentThread.Name != null)
                key = Thread.CurrentThread.Name;

            lock (diagClients.SyncRoot)
            {
            diag = (DiagClientXClass)diagClients[key];
            if (diag == null)
            {
                diag = new DiagClientXClass();

                // The lookup and the Add are done under the table's lock, so threads sharing a key
                // get a single client.
                diagClients.Add(key, diag);

                string[] traceLevels = System.Enum.GetNames(typeof(TraceLevels));
                foreach (string traceLevel in traceLevels)
                {
                    int traceLevelCode = (int)System.Enum.Parse(typeof(TraceLevels), traceLevel);
                    AddTraceLevel(diag, traceLevelCode, traceLevel);
                }
                Start(diag, "FWU.Service.exe", "FWU Manager", "FWU Service", "DECT Manager");
            }
            }

            return diag;
        }
        #endregion
    }
}
