/*
 * Adds subscriber numbers in two ways: as a from/to range through
 * SubscriptionManagement.AllocateRange, or by importing an uploaded CSV of names and numbers
 * through AddNumberNameFromList. Page_Load takes the SubscriptionManagement, the ResourceManager
 * and the culture from the session and the request, and both button handlers rely on it having run
 * first in the same request. After a successful add, the page redirects to SubscriptionsForm.aspx.
 * For more than 50 numbers it stays instead, shows a wait message and sets the session refresh
 * interval to int.MaxValue. Errors are logged through Diag and shown translated in m_txtError or
 * m_lblMessage.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;
using System.Threading;
using System.Resources;
using System.IO;

namespace FENVAVEL {

    /// <summary>
    /// Summary description for AddRange.
    /// </summary>
    public class AddRangeForm : System.Web.UI.Page
    {
        /// <summary>
        /// 4194304 bytes is 4 × 1024 × 1024, compared against the posted ContentLength before
        /// anything is saved.
        /// </summary>
        const long MaxFileSize = 4194304; // We only support 4 MB
        /// <summary>
        /// Shown in the too-large message for typed ranges and enforced as the hard limit on
        /// entries from one imported file.
        /// </summary>
        const int MaxNumberImport = 1000; // we only support 1000 numbers at a time
        private Diag diag;
        private ResourceManager rm;
        private object lockObject = new Object();
        private SubscriptionManagement subscriptionManagement;
        
        protected System.Web.UI.HtmlControls.HtmlInputFile importFile;
        
        
        protected System.Web.UI.WebControls.Panel m_MainMenuPanel;
        protected System.Web.UI.WebControls.Panel m_MenuPanel;
        protected System.Web.UI.WebControls.RegularExpressionValidator m_ValidateFrom;
        protected System.Web.UI.WebControls.RegularExpressionValidator m_ValidateTo;
        protected System.Web.UI.WebControls.LinkButton m_cmdImport;
        protected System.Web.UI.WebControls.LinkButton m_cmdOK;
        protected System.Web.UI.WebControls.Image m_imgAddRange;
        protected System.Web.UI.WebControls.Label m_lblFrom;
        protected System.Web.UI.WebControls.Label m_lblImport;
        protected System.Web.UI.WebControls.Label m_lblMessage;
        protected System.Web.UI.WebControls.Label m_lblStatus;
        protected System.Web.UI.WebControls.Label m_lblTitle;
        protected System.Web.UI.WebControls.Label m_lblTo;
        protected System.Web.UI.WebControls.Label m_txtError;
        protected System.Web.UI.WebControls.TextBox m_txtFrom;
        protected System.Web.UI.WebControls.TextBox m_txtTo;

#region Web Form Designer generated code

        /// <summary>
        /// On Init event handler.
        /// </summary>
        /// <param name="e">Arguments from event.</param>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.m_cmdOK.Command += new System.Web.UI.WebControls.CommandEventHandler(ButtonOK_Clicked);
            this.m_cmdImport.Command += new System.Web.UI.WebControls.CommandEventHandler(ButtonImport_Clicked);
            this.ID = "MainForm";
        }
#endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            Session["PageType"] = "SUB";

            diag = Global.GetDiag();
            diag.Trace(Diag.TraceCategory.Info, "AddRangeForm.Page_Load, IsPostBack: {0}".Format(IsPostBack));

            lock (lockObject)
            {
                subscriptionManagement = (SubscriptionManagement) Session["SubscriptionManagement"];
                subscriptionManagement.SetPrepareMode(false);
                rm = (ResourceManager) Session["ResourceManager"];

                CultureInfo ci = Global.UserCulture(Request);
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;
            }

            m_MainMenuPanel.Style["Height"] = Data.Instance().CalculateMainMenuHeight();

		    // The unbox needs Session["AnyChanges"] to hold a bool. When it is true, the refresh
		    // interval drops to 15000 and the flag is cleared, so this happens once per change.
		    if ((bool) Session["AnyChanges"])
            {
                Session["RefreshInterval"] = (int) 15000;
                Session["AnyChanges"] = (bool) false;
            }

			
			TranslateUI();

			// Runs during Load, which ASP.NET raises before the button Command events, so
			// m_lblStatus shows the state from before any add made in this request.
			this.UpdateStatus();
        }

#region User interface

        private void ButtonImport_Clicked(object sender, CommandEventArgs e)
        {
            diag.Trace(Diag.TraceCategory.Info, "AddRangeForm.ButtonImport_Clicked");

			// If no file was posted or the file has zero bytes, the user gets the "No or empty
			// file" error and nothing is written to disk.
			if ((importFile.PostedFile != null) && (importFile.PostedFile.ContentLength > 0))
			{
				try
				{
				    if (importFile.PostedFile.ContentLength <= MaxFileSize)
					{
						string folderName = Path.GetTempPath();

						if (!Directory.Exists(folderName))
						{
							Directory.CreateDirectory(folderName);
						}

						// The client file name is not used. Every upload gets a random name in the
						// system temp folder and is removed after the import.
						string fullPath = Path.Combine(folderName, Path.GetRandomFileName());

						// The upload is written to disk because ImportCdaFile reads its input by
						// path.
						importFile.PostedFile.SaveAs(fullPath);

						if (File.Exists(fullPath))
						{
							try
							{
								ImportCdaFile(fullPath);
							}
							finally
							{
								// Deleting in finally removes the temp file even when the import
								// throws or redirects.
								File.Delete(fullPath);
							}
						}
					}
					else
					{
						m_lblMessage.Visible = true;
						m_lblMessage.Text = rm.GetString("File size is over the limit of {0}").Format(MaxFileSize);
					}
				}
				catch (Exception ex)
				{
					diag.Exception(ex);
					m_lblMessage.Text = rm.GetString("An error occured. Please try again!");
					m_lblMessage.Visible = true;
				}
			}
			else
			{				
				m_txtError.Text = rm.GetString("No or empty file selected!");
				m_txtError.Visible = true;
			}
		}

		private void ButtonOK_Clicked(object sender, CommandEventArgs e) 
		{
            diag.Trace(Diag.TraceCategory.Info, string.Format("AddRangeForm.ButtonOK_Clicked, From : {0} to : {1}", m_txtFrom.Text, m_txtTo.Text));

			try
			{
                // AllocateRange returns the count of numbers added, or -1, which this page reports
                // as a range above the maximum.
                long numberAdded = subscriptionManagement.AllocateRange(m_txtFrom.Text, m_txtTo.Text);
				if (numberAdded != -1)
				{					
                    diag.Event("Numbers successfully added");

                    subscriptionManagement.Refresh();
                    // Above 50 numbers the page stays put with a wait message and sets
                    // RefreshInterval to int.MaxValue; at 50 or fewer it redirects at once.
                    if (numberAdded > 50)
                    {
                        Session["RefreshInterval"] = int.MaxValue;
                        m_lblMessage.Text = rm.GetString("Numbers successfully added. Start synchronizing data with DDS service. Please wait one minute for action to complete.");
                        m_lblMessage.Visible = true;
                    }
                    else
                    {
					    // The redirect ends the request with ThreadAbortException, which the empty
					    // catch below lets pass without logging or showing an error.
					    Response.Redirect( "SubscriptionsForm.aspx" );
                    }
				}
				else
				{
					m_txtError.Text = rm.GetString("Range is too large, {0} numbers is maximum!").Format(MaxNumberImport);
					m_txtError.Visible = true;
				}
			}
			catch (ThreadAbortException)
			{}
			catch (Exception ex)
			{
				diag.Exception(ex);
				// The exception message is used as a resource key, and an empty translation falls
				// back to the raw message.
				m_txtError.Text = rm.GetString(ex.Message);
				if (m_txtError.Text.Length == 0)
				{
					m_txtError.Text = ex.Message; // If not translation found for the string use the excepction message directly
				}
				m_txtError.Visible = true;
			}
		}

		private void ImportCdaFile(string fullPath)
		{
			try
			{
			    Dictionary<string, string> newSubscribers = new Dictionary<string, string>();

				using (StreamReader sr = new StreamReader(fullPath))
				{
					string line;

					while((line = sr.ReadLine()) != null) 
					{
						// Rows must split into exactly three comma fields; "12,Reception,4711"
						// maps number "4711" to name "Reception". Fields are used as read, without
						// trimming.
						string [] fields = line.Split(',');
						if (fields.GetUpperBound(0) == 2)
						{
							// A row whose first field is "DbId", in any letter case, is taken as
							// the header and skipped.
							if (!fields[0].Equals("DbId", StringComparison.InvariantCultureIgnoreCase))
							{
                                // The number is the key, so a repeated number keeps the name from
                                // its first row, and each later row for it is only logged.
                                if (!newSubscribers.ContainsKey(fields[2]))
								{
                                    newSubscribers.Add(fields[2], fields[1]);
								}
								else
								{
                                    diag.Event(string.Format("Number {0} already present", fields[2]));
								}					
							}
						}
						else
						{
							// A row with any other field count stops reading, but rows collected
							// before it still go through the import below.
							m_txtError.Text = rm.GetString("File format not correct!");
							m_txtError.Visible = true;
							diag.Exception(string.Format("AddRangeForm.Import, {0}", m_txtError.Text));
							break;
						}
					}
				}

                if (newSubscribers.Count > 0)
				{
                    // More than 1000 distinct numbers rejects the whole file, and none of them are
                    // added.
                    if (newSubscribers.Count <= MaxNumberImport)
					{
                        subscriptionManagement.AddNumberNameFromList(newSubscribers);

                        diag.Event("Numbers successfully added");

                        // The same 50-number threshold as ButtonOK_Clicked decides between the
                        // wait message and the redirect.
                        if (newSubscribers.Count > 50)
                        {
                            Session["RefreshInterval"] = int.MaxValue;
                            m_lblMessage.Text = rm.GetString("Numbers successfully added. Start synchronizing data with DDS service. Please wait one minute for action to complete.");
                            m_lblMessage.Visible = true;
                        }
                        else
                        {
                            Response.Redirect("SubscriptionsForm.aspx");
                        }
					}
					else
					{
						m_txtError.Text = rm.GetString("Only {0} names/numbers can be imported at the time!").Format(MaxNumberImport);
						m_txtError.Visible = true;
					}
				}
			}
			catch (ThreadAbortException)
			{}
			catch (Exception ex)
			{
				diag.Exception(ex);
				m_txtError.Text = rm.GetString(ex.Message);
				if (m_txtError.Text.Length == 0)
				{
					m_txtError.Text = ex.Message; // If not translation found for the string use the excepction message directly
				}
				m_txtError.Visible = true;
			}
		}

		private void TranslateUI()
		{
			m_lblTitle.Text = rm.GetString("Add Number Range");
			m_lblFrom.Text = rm.GetString("From :");
			m_lblTo.Text = rm.GetString("To :");
			m_lblImport.Text = rm.GetString("Select csv file to import:");
			m_cmdOK.Text = rm.GetString("OK");
			m_cmdImport.Text = rm.GetString("Import");
			m_ValidateFrom.Text = rm.GetString("Only 0..9, *, # are allowed");
			m_ValidateTo.Text = m_ValidateFrom.Text;
		}

		private void UpdateStatus()
		{
            // Only on the first request is the stored status cleared and the message hidden; on
            // postbacks both keep what they had.
            if (!IsPostBack) {
                subscriptionManagement.SetStatusText(string.Empty);
                m_lblMessage.Visible = false;
            }

            m_lblStatus.Text = subscriptionManagement.GetTranslatedStatusText(rm);
		
		    if (m_lblStatus.Text.Length == 0)
            {   
			    m_lblStatus.Text = rm.GetString("Before you can enable subscriptions you must create a number range. You can always add more ranges afterwards.");
            }
		}
#endregion

	}
}

#pragma warning restore
