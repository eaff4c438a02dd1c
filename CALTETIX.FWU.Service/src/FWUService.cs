/*
 * Windows service host. Main runs one FWUService, writes startup exceptions to the Application
 * event log under its own source, and sends unhandled exceptions to the diagnostics logger before
 * exiting with code 1. OnStart names the current thread, obtains the Diag singleton and
 * initializes the request handler; OnStop stops it.
 */
namespace CALTETIX.FWU.Service {

    #region Using directives.

    using System;
    using System.Diagnostics;
    using System.ServiceProcess;
    using System.Threading;

    #endregion

    public class FWUService : System.ServiceProcess.ServiceBase {

        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Static so the static unhandled-exception handler can reach it; it stays null until
        /// Initialize runs in OnStart.
        /// </summary>
        private static Diag diag;

        public FWUService() {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing ) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private static void Main() {
            ServiceBase[] servicesToRun = new ServiceBase[] {
                                                                new FWUService()
                                                            };
            try {
                // Attached before Run so exceptions on any thread during the service's life reach
                // the handler.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomainUnhandledException);
                ServiceBase.Run(servicesToRun);
            }
            catch(System.Exception ex) {
                string eventSource = "FWU Service";
                if (!EventLog.SourceExists(eventSource))
                    EventLog.CreateEventSource(eventSource, "Application");
      
                EventLog errLog = new EventLog();
                errLog.Source = eventSource;
                errLog.WriteEntry(ex.Message, EventLogEntryType.Error);
            }
        }

        static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e) {
            try {
                diag.Exception((Exception)e.ExceptionObject);
            }
            finally {
                // In finally so the process exits even when logging itself throws, for example
                // while diag is still null.
                Environment.Exit(1);
            }
        }

        private void InitializeComponent() {
            this.ServiceName = "FWUService";
        }

        private void Initialize() {
            // The name is set before Diag.Instance, because GetDiag picks its client by thread
            // name.
            Thread.CurrentThread.Name = "Main thread";
            // The thread is named first, because GetDiag picks its client by thread name.
            diag = Diag.Instance();

            RequestHandler.Initialize();
        }

        protected override void OnStart(string[] args) {
            Initialize();
            base.OnStart(args);
        }

        protected override void OnStop() {
            RequestHandler.Stop();
            base.OnStop();
        }
    }
}
