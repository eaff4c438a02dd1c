/*
 * Lets the user upload an XML file that is imported into the subscriptions through the session's
 * SubscriptionManagement, then sends the browser back to the subscriptions page. Page_Load takes
 * the management objects and the resource manager from the session, so earlier pages must have
 * stored them there. It then turns prepare mode off, sets the thread culture and fills in the
 * title and status. The OK command saves the upload to a fixed temporary file and passes its path
 * to ImportFile, and any failure is shown as a translated error message.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;

namespace FENVAVEL
{
	/// <summary>
	/// Summary description for ImportForm.
	/// </summary>
	public class ImportForm :  System.Web.UI.Page
	{
		protected SubscriptionManagement	m_SubscriptionManagement;
		protected DectManagement				m_DectManagement;
		protected ResourceManager				m_rm;
		protected Diag										m_Diag;
		protected DectDataSet					m_DectDataSet;


		protected System.Web.UI.WebControls.Label m_lblTitle;
		protected System.Web.UI.WebControls.Panel m_MenuPanel;
		protected System.Web.UI.WebControls.Panel m_MainMenuPanel;
		protected System.Web.UI.WebControls.Label m_lblStatus;
		protected System.Web.UI.WebControls.Label m_txtError;
		protected System.Web.UI.WebControls.Image m_imgImport;
		protected System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.WebControls.LinkButton m_cmdOK;
		protected System.Web.UI.HtmlControls.HtmlInputFile m_inputFile;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			string message = "ImportForm.Page_Load, IsPostBack:" + IsPostBack;

			m_Diag = Global.GetDiag();
			m_Diag.Trace(1, message);
			lock (typeof(Data))
			{
				m_SubscriptionManagement	= (SubscriptionManagement)Session["SubscriptionManagement"];
				m_DectManagement			= (DectManagement)Session["DectManagement"];
				// Prepare mode is turned off on every load; this line throws if the session holds
				// no SubscriptionManagement.
				m_SubscriptionManagement.SetPrepareMode(false);
				m_rm						= (ResourceManager)Session["ResourceManager"];
				System.Globalization.CultureInfo culture = Global.UserCulture(Request);
				System.Threading.Thread.CurrentThread.CurrentCulture		= culture;
				System.Threading.Thread.CurrentThread.CurrentUICulture	= culture;
			}
			TranslateUI();
			UpdateStatus();

		}

		public void UpdateStatus()
		{
			// Only the first, non-postback load clears a status left over from earlier pages; a
			// postback keeps any status set by the import step.
			if (!IsPostBack)
				m_SubscriptionManagement.SetStatusText(string.Empty);

			m_lblStatus.Text = m_SubscriptionManagement.GetTranslatedStatusText(m_rm);
			// With no status to show, a numbered list of preparation hints is shown instead, with
			// the import step last and in bold.
			if (m_lblStatus.Text.Length == 0)
			{
				StringBuilder str = new StringBuilder("<ol>");
				str.AppendFormat("<li>{0}</li>", this.m_rm.GetString("PrepHintPari"));
				str.AppendFormat("<li>{0}</li>", this.m_rm.GetString("PrepHintAddRange"));
				str.AppendFormat("<li>{0}</li>", this.m_rm.GetString("PrepHintSub"));
				str.AppendFormat("<li>{0}</li>", this.m_rm.GetString("PrepHintExport"));
				str.AppendFormat("<li><b>{0}</b></li></ol>", this.m_rm.GetString("PrepHintImport"));
				m_lblStatus.Text = str.ToString();
			}

		}

		/// <summary>
		/// Update getus of lbTitle if needed
		/// </summary>
		private void TranslateUI()
		{
			m_lblTitle.Text = m_rm.GetString("Import");
			m_cmdOK.Text = m_rm.GetString("OK");
		}

		#region Web Form Designer generated code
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
			this.m_cmdOK.Command += new CommandEventHandler(m_cmdOK_Command);
		}
		#endregion


		private void m_cmdOK_Command(object sender, CommandEventArgs e)
		{
			try
			{
				if (m_inputFile.PostedFile == null)
				{
					throw new Exception("File does not exist");
				}

				if (m_inputFile.PostedFile.FileName.Trim().Length == 0)
				{
					throw new Exception("Please select a file to restore");
				}

				// Create the directory if it does not already exist.
				string directory = "Temp";
				// Every upload is written to the same Temp\Import.xml path under the application
				// base directory, and that path is what ImportFile reads.
				string filename = "Import.xml";
				string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, directory);

				string filepath = Path.Combine(path, filename);

				Directory.CreateDirectory(path);

				m_inputFile.PostedFile.SaveAs(filepath);

				m_SubscriptionManagement.ImportFile(filepath);
				// Passing false lets the response finish normally instead of aborting the thread,
				// so the redirect does not end up in the catch below.
				Response.Redirect("SubscriptionsForm.aspx", false);

			}
			catch (Exception ex)
			{
				m_Diag.Exception(ex);
				// The exception message is used as a resource key, so messages such as "Please
				// select a file to restore" can be translated; when no resource matches, the label
				// text is empty and the raw message is shown instead.
				m_txtError.Text = this.m_rm.GetString(ex.Message);
				if (m_txtError.Text.Length == 0)
				{
					m_txtError.Text = ex.Message;
				}
				m_txtError.Visible = true;
			}
		}
	}
}
