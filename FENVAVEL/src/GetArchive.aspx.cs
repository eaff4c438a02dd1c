/*
 * Builds the dialog page where the user chooses between generating a new archive file and saving
 * the nightly one, and can send the file by e-mail. Page_Load hides the e-mail option when SMTP
 * settings are missing. On the first request only, it sets the culture, the default choice, the
 * suggested address and whether the nightly choice is enabled. TranslateUI then fills every text
 * from the session's resource manager on each request.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Globalization;
using System.Configuration;

namespace FENVAVEL
{
	public class GetArchive : System.Web.UI.Page
	{
		protected System.Resources.ResourceManager m_rm;
		protected System.Web.UI.HtmlControls.HtmlGenericControl htmlTitle;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnOK;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnCancel;
		protected System.Web.UI.WebControls.RadioButtonList rblOptions;
        protected System.Web.UI.WebControls.CheckBox chkSendEmail;
        protected System.Web.UI.WebControls.TextBox txtAddressEmailTo;

		protected void Page_Load(object sender, System.EventArgs e)
		{
            String sSMTPServer = ConfigurationManager.AppSettings["alarmSMTPServer"];
            String sEmailFrom = ConfigurationManager.AppSettings["alarmEmailFrom"];

            // Both the SMTP server and the sender address must be set. If either is null or empty,
            // the checkbox is hidden, and this check runs on postbacks too.
            if (String.IsNullOrEmpty(sSMTPServer) || String.IsNullOrEmpty(sEmailFrom))
            {
                chkSendEmail.Visible = false;
            }
			if (!IsPostBack)
			{
                // The configured address is the first suggestion; a postback keeps what the user typed.
                txtAddressEmailTo.Text = ConfigurationManager.AppSettings["archiveEmailTo"];
                // The culture is set while holding a lock on the FENVAVEL.Data type, so this runs
                // one at a time with any other code that locks that type.
                lock (typeof(FENVAVEL.Data))
                {
                    CultureInfo info = Global.UserCulture(Request);
                    System.Threading.Thread.CurrentThread.CurrentCulture = info;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = info;
                }

                // Index 0, generating a new archive, is preselected.
                rblOptions.SelectedIndex = 0;

                // Only the first query string value is read, whatever its key. A value of "N" or
                // "n" (for example ?nightly=N) disables the nightly choice, and any other value
                // enables it. Without a query string, its enabled state is left as declared.
                if (Request.QueryString != null && Request.QueryString.Count > 0 )
                {
                    rblOptions.Items[1].Enabled = !Request.QueryString[0].Equals("N", StringComparison.InvariantCultureIgnoreCase);
                }
			}
			// Find the resource manager and use it, on postbacks too
			m_rm = (ResourceManager)Session["ResourceManager"];
			// TranslateUI reads m_rm, so it must run after the session lookup. If the session
			// holds no resource manager, GetString throws a NullReferenceException.
			TranslateUI();
		}

		private void TranslateUI()
		{
			// The list must have at least two items, in the same order as the indices used in
			// Page_Load.
			rblOptions.Items[0].Text = m_rm.GetString("Generate and save a new archive file");
			rblOptions.Items[1].Text = m_rm.GetString("Save the nightly generated archive file");
			btnOK.Value = m_rm.GetString("OK");
			btnCancel.Value = m_rm.GetString("Cancel");
			htmlTitle.InnerText = m_rm.GetString("Select archive file");
			chkSendEmail.Text = m_rm.GetString("Send by e-mail to");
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

		}
		#endregion
	}
}
