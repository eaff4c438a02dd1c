using System;
using System.Globalization;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Timers;


namespace Pcr
{
    /// <summary>
    /// PCR service class - triggers saving of the performance counters every 15 minutes
    /// </summary>
    public class PcrService : ServiceBase
    {
        /// <summary>
        /// Heartbeat timer tick
        /// </summary>
        private System.Timers.Timer heartBeatTimer;

        /// <summary>
        /// Initializes a new instance of the PcrService class
        /// </summary>
        public PcrService()
        {
            InitializeComponent();

            // Diag.Start runs in the constructor, before OnStart, so errors in OnStart can already
            // be traced.
            if (Diag.Start())
            {
                Diag.DbEvent(string.Format(CultureInfo.InvariantCulture, "{0} started", Name));
            }
        }


        /// <summary>
        /// Gets the name of the PCR service
        /// </summary>
        public static string Name
        {
            get
            {
                return "DAP-PCR";
            }
        }


        /// <summary>
        /// Main service process entry point
        /// </summary>
        public static void Main()
        {
            // Registered before the service runs, so unhandled exceptions on any thread are logged
            // and then end the process with exit code 1.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

            ServiceBase[] servicesToRun;
            servicesToRun = new ServiceBase[] { new PcrService() };
            ServiceBase.Run(servicesToRun);
        }


        /// <summary>
        /// Clean up any resources being used
        /// </summary>
        /// <param name="disposing">True if method is called explicitly, false if called by garbage collect</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Stop the timer as soon as we can so that OnHeartBeat won't fire
                    this.heartBeatTimer.Stop();

                    this.heartBeatTimer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }


        /// <summary>
        /// Starts the heartbeat timer with a 15 minute interval and triggers an initial save
        /// </summary>
        /// <param name="args">service start arguments, not used by the DAP Controller</param>
        protected override void OnStart(string[] args)
        {
            // create the heartbeat timer
            this.heartBeatTimer = new System.Timers.Timer();
            this.heartBeatTimer.Elapsed += this.OnHeartBeat;

            // 15 * 60 * 1000 = 900000 ms, which is 15 minutes.
            this.heartBeatTimer.Interval = 15 * 60 * 1000;
            // AutoReset raises Elapsed on thread-pool threads, so a slow request can overlap with
            // the next tick.
            this.heartBeatTimer.AutoReset = true;
            this.heartBeatTimer.Start();

            // kick start a thread for the initial save
            Thread initialStart = new Thread(this.StartPCR);
            // The first save runs on its own thread so OnStart returns without waiting for the web
            // request.
            initialStart.Start();
        }


        /// <summary>
        /// Fires when the windows service is stopped.
        /// </summary>
        protected override void OnStop()
        {
            // Only the timer is stopped. A request that is already in progress still completes.
            this.heartBeatTimer.Enabled = false;
        }


        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Diag.DbExcept((Exception)e.ExceptionObject);
            }
            finally
            {
                /* Terminate process immediately */
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Initialize the services name.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = Name;
        }


        /// <summary>
        /// Heartbeat event handler, periodically call the PCR functionality
        /// </summary>
        /// <param name="sender">timer object sending the tick</param>
        /// <param name="e">empty timer argument</param>
        private void OnHeartBeat(object sender, ElapsedEventArgs e)
        {
            this.StartPCR();
        }


        /// <summary>
        /// Makes an HTTP GET request to the local performance page, which saves the performance counters.
        /// </summary>
        private void StartPCR()
        {
            try
            {
                string url = "http://localhost/FENVAVEL/PerfFormManager.aspx?FlushData=1";
                HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(url);

                Diag.DbEvent("Save performance counters");
                httpReq.KeepAlive = true;
                httpReq.Credentials = CredentialCache.DefaultCredentials;

                // Any non-success HTTP status throws a WebException, which is logged by the catch
                // below. The response is closed to release the connection.
                HttpWebResponse httpResp = (HttpWebResponse)httpReq.GetResponse();
                httpResp.Close();
            }
            catch (Exception ex)
            {
                Diag.DbExcept(ex);
            }
        }
    }
}
