/*
 * Serves a web page for the diagnostic and performance features: it exports diagnostic archives,
 * downloads EPM and UPM counter files and visibility data, switches debug trace logging, and
 * rebuilds subscription data from two XML files in the data directory. Page_Load runs on every
 * request: it reads the PerformanceManagement object from session state, handles a FlushData
 * request parameter and refreshes the visibility fields. Each button handler then works on that
 * session object or on the shared Data singleton. Archive export runs the Archivator over the data
 * and diagnostic folders and then either streams the zip to the browser or encrypts and splits it
 * into parts listed on a generated download page.
 */
namespace FENVAVEL {
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Globalization;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Threading;
    using System.Configuration;


    using ICSharpCode.SharpZipLib.Checksum;
    using ICSharpCode.SharpZipLib.Zip;

    using CALTETIX.FileSplitter;

    public class PerfFormManager : Page
    {
        /// <summary>
        /// Script key for the alert that btnSyncOnClick registers; success and both failure
        /// branches check it first, so at most one alert block is added per response.
        /// </summary>
        public const string scriptKey = "SynchronizeSuccess";
    
        #region Columns of the subscription file

        /// <summary>
        /// Zero-based field positions in each comma separated line of sm.xml, used by
        /// btnSyncOnClick; for a line "a,b,c,d,e,5,1" the IPUI is "a", PARK "b", number "c", UAK
        /// "d", IPEI "e", PP type 5 and status 1.
        /// </summary>
        private const int columnDNR         = 2;
        private const int columnIPEI        = 4;
        private const int columnIPUI        = 0;
        private const int columnPARK        = 1;
        private const int columnPPtype      = 5;
        private const int columnStatus      = 6;
        private const int columnUAK         = 3;
               
        /// <summary>
        /// Numbers starting with this prefix are placed in DECT system 2 during synchronisation;
        /// all others go to system 1.
        /// </summary>
        private const string presubscribePrefix = "#*#";
        #endregion

        /// <summary>
        /// Set in Page_Load on every request, so the event handlers, which run after load, can use
        /// it.
        /// </summary>
        private Diag diag;
        /// <summary>
        /// Taken from session state in Page_Load; the handlers and the FlushData branch dereference
        /// it without a null check, so the session must already hold a PerformanceManagement.
        /// </summary>
        private PerformanceManagement performanceManagement;

        /// <summary>
        /// ASP.NET binds these protected fields to the server controls with the same IDs in the
        /// page markup.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlForm    PerfForm;
        protected System.Web.UI.HtmlControls.HtmlGenericControl m_MainPanel;
        protected LinkButton m_ArchiveFiles;
        protected LinkButton m_SplittedArchive;
        protected HyperLink backToMain;
        protected Literal m_txtBackToMain;
        protected Table Table3;
        protected System.Web.UI.HtmlControls.HtmlGenericControl m_CountersPanel;
        protected LinkButton m_EPM;
        protected LinkButton m_UPM;
        protected Table Table2;
        protected System.Web.UI.HtmlControls.HtmlGenericControl m_VisibilityPanel;
        protected HyperLink m_cmdNbrOfClusters;
        protected Literal m_lblNbrOfClusters;
        protected TextBox m_txtNbrOfClusters;
        protected Label m_lblTimestamp;
        protected TextBox m_txtTimestamp;
        protected LinkButton m_GetVisibility;
        protected LinkButton m_UpdateVisibility;
        protected Table Table1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl m_SubscriptionPanel;
        protected LinkButton btnSync;
        protected Table Table4;
        protected System.Web.UI.HtmlControls.HtmlGenericControl m_DebugPanel;
        protected CheckBox checkEnableLogging;
        protected Label m_StatusText;
        protected Table Table5;
        protected Label m_StatusArchive;
        protected Label m_lblTitle;

        protected override void OnInit(EventArgs e)
        {
            // Runs before base.OnInit so the page ID is set before the Init event is raised.
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        /// Initializes the page, handles a flush data request and shows the logging and visibility state
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">Arguments for event</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Marks the session as being on this page, for code elsewhere that reads "PageType".
            Session["PageType"] = "PERF";
        
            this.diag = Global.GetDiag();
            this.diag.Trace(4, "PerfForm.Page_Load, ThreadID:" + Thread.CurrentThread.ManagedThreadId +
                ", IsPostBack:" + this.IsPostBack); 
                
            // Get PerformanceManagement from session
            this.performanceManagement = (PerformanceManagement)Session["PerformanceManager"];

            // A FlushData parameter in the query or form makes the page flush and close the trace
            // files and write out visibility data before any other handling.
            if (Request.Params.Get("FlushData") != null)
            {
                diag.Event("PCR flush data request");
                PerformanceDebugTrace.Instance().FlushAndCloseTraceFiles(false);
                
                // we need to save the changed visibility values otherwise we have an inconsistent situation
                performanceManagement.SaveVisibility();
            }
            
            // The logging checkbox and refresh interval are set only on the first load; on
            // postbacks the control state and the handlers decide.
            if (!this.IsPostBack)
            {
                if (this.performanceManagement.IsDebugTraceRunning())
                {
                    m_StatusText.Text = "Logging was already started";
                    this.checkEnableLogging.Checked = true;
                }
                
                // The cast requires "AnyChanges" to be set in the session as a bool; when it is
                // true the refresh interval becomes 15000 and the flag is cleared, so this happens
                // once per set of changes.
                if ((bool)Session["AnyChanges"])
                {
                    Session["RefreshInterval"] = 15000;
                    Session["AnyChanges"] = false;
                }
            }
            
            // Runs on every request, postbacks included, so the cluster count and timestamp always
            // reflect the current data.
            DisplayVisibilityInfo();
        }

        /// <summary>
        /// Synchronize button click event; Updates the subscription data with changes from authentication centre
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">Arguments for event</param>
        protected void btnSyncOnClick(object sender, EventArgs e)
        {
            // Holds the name of the XML file last set before a read, so the XmlException branch
            // can say which file failed.
            string XMLFile = string.Empty;
            
            diag.Event("Starting the synchronization process...");
            try
            {
                DectDataSet dectDS = new DectDataSet();
                SmDataSet sm_DS = new SmDataSet();
                SubscriptionManagement subscriptionManagement = (SubscriptionManagement)Session["SubscriptionManagement"];

                XMLFile = "FENVAVELData.xml";
                // FENVAVELData.xml supplies the existing subscriptions; sm.xml below supplies the
                // rows from which the subscription table is rebuilt.
                dectDS.ReadXml(Path.Combine(Data.Instance().GetDataDir(), XMLFile));

                XMLFile = "sm.xml";
                sm_DS.ReadXml(Path.Combine(Data.Instance().GetDataDir(), XMLFile));

                // Every loaded subscription is first reset to status 1, PP type 0, a PARK of 8
                // zeros, a UAK of 32 zeros and IPUI "0", so fields of rows that the sm.xml data
                // does not cover keep only these values.
                foreach (DectDataSet.SubscriptionRow row in dectDS.Subscription.Rows)
                {
                    row.Status = 1;
                    row.PPType = 0;
                    row.Park = new string( '0' , 8 );
                    row.UAK = new string('0', 32);
                    row.IPUI = "0";
                }

                // create data table for subscriptions and delete unneccessary columns
                DectDataSet.SubscriptionDataTable distinctSubscription = new DectDataSet.SubscriptionDataTable();
                // The new table drops these columns, so merged rows carry only the columns filled
                // below.
                distinctSubscription.Columns.Remove("PIN");
                distinctSubscription.Columns.Remove("Comment");
                distinctSubscription.Columns.Remove("RequiredStatus");
                distinctSubscription.Columns.Remove("PrepNumber");
                distinctSubscription.Columns.Remove("RPN");

                string[] temporaryArray;
                DectDataSet.SubscriptionRow row_new;

                foreach (SmDataSet.setRow row in sm_DS.set.Rows)
                {
                    // Each set entry is one comma separated record; a line with fewer than seven
                    // fields, or with a non-numeric PP type or status, throws an exception that
                    // neither catch block below handles.
                    temporaryArray = row.set_Text.Split(',');

                    row_new = distinctSubscription.NewSubscriptionRow();

                    {
                        row_new.Number = temporaryArray[columnDNR];
                        row_new.UAK    = temporaryArray[columnUAK];
                        row_new.IPEI   = temporaryArray[columnIPEI];
                        row_new.IPUI   = temporaryArray[columnIPUI];
                        row_new.Park   = temporaryArray[columnPARK];
                        row_new.PPType = int.Parse(temporaryArray[columnPPtype]);
                        row_new.Status = int.Parse(temporaryArray[columnStatus]);

                        if (row_new.Number.StartsWith(presubscribePrefix) == true)
                        {
                            // Example: a number "#*#123" goes to DECT system 2, while "123" goes
                            // to system 1.
                            row_new.DectSystemID = 2;
                        }
                        else
                        {
                            // all normally subscribed devices are attached to first cluster
                            row_new.DectSystemID = 1;
                        }
                        distinctSubscription.AddSubscriptionRow(row_new);
                    }
                }

                // Merge folds the parsed rows into the loaded subscription table and AcceptChanges
                // marks the result as unchanged before it is written back.
                dectDS.Merge(distinctSubscription);
                dectDS.AcceptChanges();

                // The file is rewritten and then reloaded through Data so the singleton sees the
                // merged subscriptions before each one is synchronised.
                dectDS.WriteXml(Path.Combine(Data.Instance().GetDataDir(), "FENVAVELData.xml"));

                // reload fenvavel data file
                Data.Instance().Load();

                // synchronize
                foreach (DectDataSet.SubscriptionRow row in dectDS.Subscription.Rows)
                {
                    // Called once per subscription row, reset and merged rows alike, after the
                    // reload.
                    subscriptionManagement.SetSubscriptionAfterSynchronize(row.Number);
                }

                // Saves the Data singleton after every row has been synchronised.
                Data.Instance().Save();

                RadioManagement radioManagement = (RadioManagement)Session["RadioManagement"];
                DectManagement dectManagement = (DectManagement)Session["DectManagement"];

                // reset all changes
                subscriptionManagement.ResetChanged();
                // These objects come from session state; clearing their change flags after a
                // successful run means the merged data counts as the new baseline.
                radioManagement.ResetChanged();
                dectManagement.ResetChanged();

                diag.Event("Subscription files were succesfully synchronized");

                // The alert is emitted as a client script block in the response, so the user sees
                // it when the page reloads.
                string writeString = "<script language=JavaScript>\r\n" +
                                     "                            alert(\"Subscription files were succesfully synchronized!\")\r\n" +
                                     "                            </script>";

                if (!this.ClientScript.IsClientScriptBlockRegistered(scriptKey))
                {
                    ClientScript.RegisterClientScriptBlock(typeof(Page), scriptKey, writeString);
                }
            }
            catch (XmlException oe)
            {
                diag.Exception(oe);
                // The XML parser message is embedded in the alert together with the file name held
                // in XMLFile.
                string writeString =
                    General.Format("<script language=JavaScript>alert(\"Synchronization failed!\\n\\n" +
                        "Error in file {0}: {1}\")</script>",
                        XMLFile, oe.Message);

                if (!ClientScript.IsClientScriptBlockRegistered(scriptKey))
                {
                    ClientScript.RegisterClientScriptBlock(typeof(Page), scriptKey, writeString);
                }
            }
            catch (IOException ioe)
            {
                diag.Exception(ioe);

                // File access errors, such as a missing data file, are reported with the exception
                // message only.
                string writeString =
                    General.Format("<script language=JavaScript>alert(\"Synchronization failed!\\n\\n" +
                        "Error: {0}\")</script>", ioe.Message);

                if (!ClientScript.IsClientScriptBlockRegistered(scriptKey))
                {
                    ClientScript.RegisterClientScriptBlock(typeof(Page), scriptKey, writeString);
                }
            }
        }
        
        /// <summary>
        /// handles the archive button click event; after collecting all diagnose files and server files, the archive
        /// will be exported into user's local system.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void m_ArchiveFiles_Click(object sender, EventArgs e)
        {
            // False sends the whole archive as one download regardless of its size.
            this.CreateArchive(false);
        }
        
        /// <summary>
        /// Starts or stops the debug trace logging depending on the check box state
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">Arguments for event</param>
        protected void m_CheckEnableLogging(object sender, EventArgs e)
        {
            // Runs on postback when the checkbox state changes; the checked state decides whether
            // tracing starts or stops.
            if (this.checkEnableLogging.Checked)
            {
                diag.Event("Enable logging on");
                this.StartLogging();
            }
            else
            {
                diag.Event("Enable logging off");
                this.StopLogging();
            }
        }

        /// <summary>
        /// Retrieves all EPM counters and sends them as a single xml file to user's local system
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">Argument for event</param>
        protected void m_EPM_Click(object sender, EventArgs e)
        {
            // Counters are fetched before the response headers are set, and the XML is written
            // straight into the response stream.
            performanceManagement.RetrieveEPMData();
            
            Response.ContentType = "binary/octet-stream";
            Response.AddHeader( "Content-Disposition", "attachment; filename=epm_" + PerformanceCounterRetrieval.FormatDateTime(DateTime.Now) + ".xml" );
            
            performanceManagement.SaveEPM(Response.OutputStream);
            
            // Response.End stops page processing so the attachment is the only content in the
            // response.
            Response.End();
        }

        /// <summary>
        /// Saves current visibility data and stores them to user's local sytem
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">Argument for the event</param>
        protected void m_SaveVisibility_Click(object sender, EventArgs e)
        {
            // An existing visadm.txt is sent as is; SaveVisibility runs only when the file is
            // missing, so a stale file is not refreshed here.
            string fileName = Path.Combine(Data.Instance().GetDataDir() ,"visadm.txt");
            if (!File.Exists(fileName))
            {
                performanceManagement.SaveVisibility();
            }
            
            Response.AddHeader("Content-Disposition", "attachment; filename=visadm.txt");
            Response.WriteFile(fileName);
            Response.End();
        }
        
        /// <summary>
        /// handles the splitted archive button click event; after collecting all diagnose files and server files, the archive
        /// will be exported into user's local system.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void m_SplittedArchive_Click(object sender, EventArgs e)
        {
            // True lets CreateArchive encrypt and split the archive when it exceeds the configured
            // size.
            this.CreateArchive(true);
        }

        /// <summary>
        /// Retrieves all UPM counters and sends them as a single xml file to user's local system
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">Argument for the event</param>
        protected void m_UPM_Click(object sender, EventArgs e)
        {
            // When retrieval fails the handler returns and the page renders normally instead of
            // sending a file.
            if (performanceManagement.RetrieveUPMData() == false)
            {
                return;
            }
            
            Response.ContentType = "binary/octet-stream";
            Response.AddHeader( "Content-Disposition", "attachment; filename=upm_" + PerformanceCounterRetrieval.FormatDateTime(DateTime.Now) + ".xml" );
            
            performanceManagement.SaveUPM(Response.OutputStream);
            
            Response.End();
        }
        
        /// <summary>
        /// Updates visibility information file.
        /// </summary>
        /// <param name="sender">Object sending the event</param>
        /// <param name="e">Argument for the event</param>
        protected void m_UpdateVisibility_Click(object sender, EventArgs e)
        {
            performanceManagement.SaveVisibility();
        }
        

        /// <summary>
        /// Builds the archive in the Temp folder under the application base directory; split
        /// chooses between a single download and, above the size limit, encrypted parts listed on a
        /// download page.
        /// </summary>
        private void CreateArchive(bool split)
        {
            string tempDirName = "Temp";

            // create folder to store temporary files to be archived
            string tempFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tempDirName);
            // The suffix holds a two-digit year, month, day, hour and minute, so two exports
            // within the same minute use the same file name.
            string fileSuffix = DateTime.Now.ToString("yy_MM_dd_HHmm");
            string archiveFileName = "Archive_" + fileSuffix + ".zip";
            string fileName = Path.Combine(tempFolderPath, archiveFileName);
            
            try
            {           
                // EPM and UPM counters are retrieved first so their files exist before Archivator
                // collects the data folder.
                PerformanceCounterRetrieval.Instance().RetrieveEPMFiles();
                PerformanceCounterRetrieval.Instance().RetrieveUPMFiles();

                Archivator archivator = new Archivator();
                archivator.ArchiveFiles(fileName);

                // In the single-file path the zip is sent without checking that it was created.
                if (!split)
                {
                    // TransmitFile streams the zip, SuppressContent drops the page markup that
                    // would follow it, and CompleteRequest ends the request without Response.End.
                    Response.ContentType = "binary/octet-stream";
                    Response.AddHeader("Content-Disposition", "attachment; filename=" + archiveFileName);
                    Response.TransmitFile(fileName);
                    Response.Flush();
                    Response.SuppressContent = true;
                    HttpContext.Current.ApplicationInstance.CompleteRequest();
                }
                else
                {
                    // When the archive file was not created, the split branch sends nothing yet
                    // still sets the success text below.
                    if (File.Exists(fileName))
                    {
                        FileInfo fi = new FileInfo(fileName);
                        int MaxBytes = 5;
                        // The setting is compared in megabytes. An empty or missing value keeps
                        // the default of 5.
                        if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["archiveEmailMaxSize"]))
                        {
                            // A value that is not a number makes Convert.ToInt32 throw, which the
                            // outer catch reports in the archive status label.
                            MaxBytes = Convert.ToInt32(ConfigurationManager.AppSettings["archiveEmailMaxSize"]);
                        }
                        // Splitting happens only when the size in megabytes exceeds the limit and
                        // the limit is positive; a 12.3 MB archive with a limit of 5 is split,
                        // while a limit of 0 or less sends the file whole.
                        if ((double)fi.Length / 1024.0 / 1024.0 > MaxBytes && MaxBytes > 0)
                        {
                            SplitterCombiner splitterCombiner = new SplitterCombiner(); 
                            System.Collections.Generic.List<string> filesList = new System.Collections.Generic.List<string>();
                            StringBuilder sbFile = new StringBuilder("<html>\r\n<head>\r\n<title>Download archive files</title>\r\n");                            
                            
                            // The page is written into the same temp folder as the parts so its
                            // relative links resolve.
                            string downloadFile = Path.Combine(tempFolderPath, "download.html");

                            // The archive is encrypted to a second file with the encryption
                            // extension appended, and that encrypted file, not the plain zip, is
                            // split into parts of at most MaxBytes each in the temp folder.
                            PerformanceCounterRetrieval.Instance().EncryptArchiveFile(fileName, fileName + CALTETIX.FileSplitter.CryptFile.EncryptFileExtension);
                            filesList.AddRange(splitterCombiner.Split(fileName + CALTETIX.FileSplitter.CryptFile.EncryptFileExtension, MaxBytes, tempFolderPath));

                            // append file splitter stylesheet
                            sbFile.Append("<link href=\"../bodystyle.css\" type=\"text/css\" rel=\"stylesheet\">\r\n<body>\r\n");
                            
                            // The heading reports how many part files Split returned.
                            sbFile.AppendFormat("<h3>Archive is splitted into {0} files:</h3>", filesList.Count);
                            sbFile.Append("<p align=\"justify\">Click on the links below to download the archive files.</p>");
                            
                            for (int i = 0; i < filesList.Count; i++)
                            {
                                // Links point to the parts by their file name relative to
                                // download.html in the temp folder, numbered from 1.
                                sbFile.AppendFormat("<a href=\"{2}\" style=\"line-height=150%\">{1}. {2}</a><br />",
                                    filesList[i], (i + 1), Path.GetFileName(filesList[i]));
                            }

                            // The close link only closes the popup window opened by the script
                            // below.
                            sbFile.Append("<br /><p align=\"center\"><a href=\"#\" onclick=\"javascript:self.close()\">Close window</a></p>");
                            sbFile.Append("</body>\r\n</html>\r\n");

                            // Writing the page replaces any download.html left from an earlier
                            // split.
                            using (StreamWriter sw = new StreamWriter(downloadFile))
                            {
                                sw.WriteLine(sbFile.ToString());
                            }

                            // The popup opens download.html relative to the page as
                            // Temp/download.html. This relies on the temp folder being the Temp
                            // folder under the application base directory.
                            Response.Write(string.Format(CultureInfo.InvariantCulture, 
                                "<script type='text/javascript'>res=window.open('Temp/{0}','Download','resizable=1,scrollbars=1,width=400,height=200');</script>", 
                                Path.GetFileName(downloadFile)));                            
                        }
                        else
                        {
                            Response.ContentType = "binary/octet-stream";
                            Response.AddHeader("Content-Disposition", "attachment; filename=" + archiveFileName);
                            Response.TransmitFile(fileName);
                            Response.Flush();
                            Response.SuppressContent = true;
                            HttpContext.Current.ApplicationInstance.CompleteRequest();
                        }
                    }
                }

                // Set after either branch, including when no file was sent.
                m_StatusArchive.Text = "Archive succesfully exported";
            }
            catch (Exception e)
            {
                // Any failure in retrieval, archiving, encryption, splitting or configuration
                // parsing ends here; the message is shown on the page and logged.
                m_StatusArchive.Text = "The archive cannot be exported because: " + e.Message;
                diag.Exception(e);
            }            
        }
        
        /// <summary>
        /// Display visibility information on page.
        /// </summary>
        private void DisplayVisibilityInfo()
        {
            // The timestamp shown is the last write time of visadm-clusters.txt, or "-" when that
            // file is absent.
            string fileName = Path.Combine( Data.Instance().GetDataDir(), "visadm-clusters.txt" );
            m_txtNbrOfClusters.Text = Data.Instance().NbrOfClusters;
            if (File.Exists(fileName))
            {
                m_txtTimestamp.Text = File.GetLastWriteTime(fileName).ToString();
            }
            else
            {
                m_txtTimestamp.Text = "-";
            }
        }

        /// <summary>
        /// Only assigns the page ID; OnInit calls it before raising Init.
        /// </summary>
        private void InitializeComponent() 
        {
            this.ID = "PerfForm";
        }

        /// <summary>
        /// Start the logging procedure, status text on web application will be updated if 
        /// an exception occures during procedure.
        /// </summary>
        private void StartLogging()
        {
            try
            {
                // The status is cleared first, so it stays empty when StartDebugTrace returns
                // false without throwing.
                m_StatusText.Text = string.Empty;
                if (performanceManagement.StartDebugTrace())
                {
                    m_StatusText.Text = "Logging is started";
                }
            }
            catch (Exception e)
            {
                m_StatusText.Text = e.Message;
                diag.Exception(e);
            }        
        }
        
        /// <summary>
        /// Stop the logging procedure and save the trace files, status text on web application will be updated
        /// </summary>
        private void StopLogging()
        {
            // Tracing is stopped before the trace files are saved, so the saved files hold the
            // full run; neither call is guarded, so an exception here propagates out of the
            // checkbox handler.
            performanceManagement.StopDebugTrace();
            performanceManagement.SaveTraceFiles();

            m_StatusText.Text = "Logging is stopped. Files are saved.";
        }
    }
}
