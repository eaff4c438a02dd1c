/*
 * Shows an error page chosen by the static Global.ErrorCode and lets the user get a diagnostic
 * archive or restart. On the first request Page_Load sets the labels and button states for the
 * current code, copies it into Global.PrevErrorCode and resets Global.ErrorCode to NoError. The
 * postback handlers read PrevErrorCode, because ErrorCode is already cleared by then. For
 * PageNotExists both buttons just redirect to other pages. Otherwise the archive button relies on
 * client script that fills two hidden inputs from a modal dialog before the postback, and the
 * restart button calls Global.RestartFenvavel.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace FENVAVEL
{
	/// <summary>
	/// Summary description for ErrorForm.
	/// </summary>
	public class ErrorForm : Page
	{
		/// <summary>
		/// Hidden for the two exception codes, so only the error text and details show.
		/// </summary>
		protected HtmlGenericControl HeaderTitle;
		protected Label TitleLabel;
		protected Image Image1;
		protected Label ErrorLabel;
		protected Label HintLabel;

		protected LinkButton GetArchiveButton;
		protected Literal m_txtArchive;
		protected LinkButton RestartButton;
		protected Literal m_txtBackToMain;
		protected Label ExceptionLabel;
		/// <summary>
		/// Set by the onclick script to the first value the dialog returns; the click handler
		/// builds an archive only when it is "1".
		/// </summary>
		protected HtmlInputHidden HiddenGetArchiveTextBox;
        /// <summary>
        /// Set to the second value the dialog returns; non-empty means the archive is reported to
        /// that address instead of being downloaded.
        /// </summary>
        protected HtmlInputHidden HiddenEmailToTextBox;

		/// <summary>
		/// Branches on PrevErrorCode, because Page_Load has already reset ErrorCode to NoError
		/// before any postback.
		/// </summary>
		protected void GetArchiveButton_Click(object sender, EventArgs e)
		{
			if (Global.PrevErrorCode != Global.FenvavelErrorCodes.PageNotExists)
			{
				try
				{
					string archiveFolder = string.Empty;
					string archiveFilename = string.Empty;
					string fileName = string.Empty;
					string result = HiddenGetArchiveTextBox.Value;
					// A cancelled dialog leaves the hidden field unset, so the postback does
					// nothing.
					if (result != null && result == "1")
					{
						archiveFolder = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Temp");
						// Two-digit year, month, day, then hours and minutes, so two archives made
						// in the same minute get the same file name.
						string timeString = DateTime.Now.ToString("yy_MM_dd_HHmm");
						fileName = string.Format(CultureInfo.InvariantCulture, "Archive_{0}_{1}.zip", Data.Instance().GetSystemName(), timeString);
						archiveFilename = Path.Combine(archiveFolder, fileName);
						PerformanceCounterRetrieval.Instance().RetrieveEPMFiles();
						PerformanceCounterRetrieval.Instance().RetrieveUPMFiles();
						// The retrieval calls above run first, and Archivator writes the zip to
						// the path built under the Temp folder.
						Archivator ap = new Archivator();
						ap.ArchiveFiles(archiveFilename);
                        if (HiddenEmailToTextBox.Value.Length > 0)
                        {
                            Global.ReportArchive(archiveFilename, HiddenEmailToTextBox.Value);
                        }
                        else
                        {
                            // Streams the zip as an attachment named after fileName.
                            Response.ContentType = "binary/octet-stream";
                            Response.AddHeader("Content-Disposition", "attachment; filename=" + fileName);
                            Response.TransmitFile(archiveFilename);
                            // Flush sends the file, SuppressContent keeps the page markup from
                            // being appended to it, and CompleteRequest skips the rest of the
                            // pipeline.
                            Response.Flush();
                            Response.SuppressContent = true;
                            Context.ApplicationInstance.CompleteRequest();
                        }
					}
				}
				catch (Exception ex)
				{
					// Any failure is logged, and the button is disabled in the page that is
					// rendered back.
					Global.GetDiag().Exception(ex);
					GetArchiveButton.Enabled = false;
				}
			}
			else
			{
				// For a missing page this button is a link to the performance page; passing true
				// ends the request at once.
				Response.Redirect( "PerfForm.aspx", true );
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// Labels and button states are set only on the first load; postbacks keep them through
			// view state.
			if ( !IsPostBack )
			{
				TitleLabel.Text = "FENVAVEL Error";
                // With NoError, or with a code the switch does not list, the labels keep only the
                // title text set above.
                if (Global.ErrorCode != Global.FenvavelErrorCodes.NoError)
                {
                    GetArchiveButton.Text = "Get Archive";
                    RestartButton.Text = "Restart DAP Manager";
                    switch (Global.ErrorCode)
                    {
                        case Global.FenvavelErrorCodes.NotConfigured:
                            {
                                ErrorLabel.Text = "No configuration present yet!";
                                HintLabel.Text = "Please use the Dap Configurator to create a system.";
                                GetArchiveButton.Enabled = false;
                                RestartButton.Enabled = false;
                                break;
                            }
                        case Global.FenvavelErrorCodes.DataDirMissing:
                        case Global.FenvavelErrorCodes.DapcfgMissing:
                            {
                                ErrorLabel.Text = "No system defined yet!";
                                HintLabel.Text = "Please use the Dap Configurator to create a system.";
                                GetArchiveButton.Enabled = false;
                                RestartButton.Enabled = false;
                                break;
                            }
                        // Neither button is disabled here, so the user can create an archive;
                        // HandleExcepetion fills ExceptionLabel.
                        case Global.FenvavelErrorCodes.UnhandledException:
                            {
                                HeaderTitle.Style["Display"] = "none";
                                HeaderTitle.Style["Visibility"] = "hidden";
                                ErrorLabel.Text = "A fatal error occurred!";
                                HintLabel.Text = "Please create an archive.";
                                HandleExcepetion();
                                break;
                            }
                        case Global.FenvavelErrorCodes.RepeatedException:
                            {
                                HeaderTitle.Style["Display"] = "none";
                                HeaderTitle.Style["Visibility"] = "hidden";
                                ErrorLabel.Text = "A fatal error occurred!";
                                HintLabel.Text = "Please restart the Dap Manager.";
                                GetArchiveButton.Enabled = false;
                                break;
                            }
                        case Global.FenvavelErrorCodes.SocketException:
                            {
                                ErrorLabel.Text = "Can not start the Dap Manager";
                                HintLabel.Text = "Please restart the IIS service (Start -> run -> cmd -> iisreset)";
                                GetArchiveButton.Enabled = false;
                                RestartButton.Enabled = false;
                                break;
                            }
                        case Global.FenvavelErrorCodes.FenvavelDataFileCorrupted:
                            {
                                ErrorLabel.Text = "The CDSdata.xml file is corrupted!";
                                HintLabel.Text = "Please check if the CDSdata.backup file is present, rename it to CDSdata.xml and restart DAP Manager.";
                                GetArchiveButton.Enabled = false;
                                RestartButton.Enabled = false;
                                break;
                            }
                        case Global.FenvavelErrorCodes.SecurityException:
                            {
                                ErrorLabel.Text = "There is a problem with the permission rights!";
                                HintLabel.Text = "Please re-install the Dap Controller software.";
                                GetArchiveButton.Enabled = false;
                                RestartButton.Enabled = false;
                                break;
                            }
                        // Turns the two buttons into navigation links; their click handlers check
                        // PrevErrorCode for this same code.
                        case Global.FenvavelErrorCodes.PageNotExists:
                            {
                                TitleLabel.Text = "FENVAVEL Warning";
                                ErrorLabel.Text = "The requested page does not exists!";
                                HintLabel.Text = "Please select one of the following pages:";
                                GetArchiveButton.Text = "Performance Manager page";
                                RestartButton.Text = "DAP Manager page";
                                GetArchiveButton.Enabled = true;
                                RestartButton.Enabled = true;
                                break;
                            }
                    }
                }
                // Reset after display, so the next error page does not show a stale error, while
                // PrevErrorCode keeps the code for the postback handlers.
                Global.PrevErrorCode = Global.ErrorCode;
                Global.ErrorCode = Global.FenvavelErrorCodes.NoError;
				// Must run after PrevErrorCode is set, because the script is attached only when
				// that code is not PageNotExists.
				AddClientScriptBlocks();
			}
		}

		protected void RestartButton_Click(object sender, EventArgs e)
		{
			if (Global.PrevErrorCode != Global.FenvavelErrorCodes.PageNotExists)
			{
				// For every code other than PageNotExists, including ones whose Restart button
				// Page_Load disabled.
				Global.RestartFenvavel();
			}
			else
			{
				Response.Redirect( "Default.aspx", true );
			}
		}

		private void AddClientScriptBlocks()
		{
			// In the PageNotExists case no script is added, so the button posts back straight away
			// and redirects.
			if(Global.PrevErrorCode != Global.FenvavelErrorCodes.PageNotExists)
			{
				// The dialog opens at the mouse position and blocks until closed. If result[0] is
				// not null, both returned values go into the hidden inputs. The LinkButton's own
				// postback then follows, so the handler sees the values.
				GetArchiveButton.Attributes.Add("onclick",
					"var result=new Array(0,0); " + "var xPos=event.screenX; " + "var yPos=event.screenY; " + "result=window.showModalDialog('GetArchive.aspx?N'," +
						"null," + "'dialogLeft:' + xPos + ';" + "dialogTop:' + yPos + ';" + "center:no;" + "resizable:no;" +
						"dialogWidth:375px;" + "dialogHeight:185px," + "dialogHide:true;" + "help:no;" + "scroll:no;" + "status:no;');" +
						"if (result[0] != null) { " + "document.getElementById('HiddenGetArchiveTextBox').value=result[0];" +
                        "document.getElementById('HiddenEmailToTextBox').value=result[1];}");
			}
		}

		/// <summary>
		/// Logs the last server error and shows it in ExceptionLabel. Only the request URL and the
		/// inner exception's message, source and stack trace are shown, each HTML-encoded. If there
		/// is no inner exception, only the URL is shown. If there is no last error, the label is
		/// left unchanged.
		/// </summary>
		private void HandleExcepetion()
		{
			Exception ex = Server.GetLastError();
			StringBuilder sb = new StringBuilder();

			if(ex != null)
			{
				Global.GetDiag().Exception(ex);

				sb.AppendFormat("<b>Error in</b> : {0}", Server.HtmlEncode(Request.Url.ToString()));
				if(ex.InnerException != null)
				{
					// Splits on CRLF so each stack frame gets its own indented line.
					string[] stackTrace = ((String)ex.InnerException.StackTrace).Split(new string[] {"\r\n"}, StringSplitOptions.None);
					sb.AppendFormat("<br /><br /><b>Error message</b> : {0}", Server.HtmlEncode(ex.InnerException.Message));
					sb.AppendFormat("<br /><b>Source</b> : {0}", Server.HtmlEncode(ex.InnerException.Source));
					sb.Append("<br /><b>Stack trace</b> :");
					for(int i = 0; i < stackTrace.GetLength(0); i++)
					{
						sb.AppendFormat("<br />&nbsp;&nbsp;&nbsp;&nbsp;{0}", Server.HtmlEncode(stackTrace[i]));
					}
				}
				ExceptionLabel.Text = sb.ToString();
				// Clears the error so ASP.NET does not handle it again after this page has shown
				// it.
				Server.ClearError();
			}
		}
	}
}
