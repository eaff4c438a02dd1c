/*
 * Shows the pack-and-go menu, a set of hyperlinks each paired with an image and a text literal.
 * Page_Load reads the resource manager from session and sets the thread culture from the browser.
 * TranslateUI then fills in every text, tooltip and the header from resources. The page handles no
 * events of its own.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Resources;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Globalization;

namespace FENVAVEL
{
	public class PackAndGoMainMenuForm : System.Web.UI.Page
	{
    /// <summary>
    /// Taken from session on each request; TranslateUI depends on it being set first.
    /// </summary>
    protected System.Resources.ResourceManager m_rm = null;
    // Controls
    protected System.Web.UI.WebControls.Table m_MainMenuHeader;
    protected System.Web.UI.WebControls.HyperLink m_cmdExportAnySubscription;
    protected System.Web.UI.WebControls.Image m_imgExportAnySubscription;
    protected System.Web.UI.WebControls.Literal m_txtExportAnySubscription;
    protected System.Web.UI.WebControls.HyperLink m_cmdExport;
    protected System.Web.UI.WebControls.Image m_imgExport;
    protected System.Web.UI.WebControls.Literal m_txtExport;
    protected System.Web.UI.WebControls.HyperLink m_cmdPrepareSubscriptions;
    protected System.Web.UI.WebControls.Image m_imgPrepareSubscriptions;
    protected System.Web.UI.WebControls.Literal m_txtPrepareSubscriptions;
    protected System.Web.UI.WebControls.HyperLink m_cmdPari;
    protected System.Web.UI.WebControls.Image m_imgPari;
    protected System.Web.UI.WebControls.Literal m_txtPari;
    protected System.Web.UI.WebControls.HyperLink m_cmdAddRange;
    protected System.Web.UI.WebControls.Image m_imgAddRange;
    protected System.Web.UI.WebControls.Literal m_txtAddRange;
    protected System.Web.UI.WebControls.HyperLink m_cmdImport;
    protected System.Web.UI.WebControls.Image m_imgImport;
    protected System.Web.UI.WebControls.Literal m_txtImport;
    protected System.Web.UI.WebControls.HyperLink m_cmdBackToMain;
    protected System.Web.UI.WebControls.Image m_imgBackToMain;
    protected System.Web.UI.WebControls.Literal m_txtBackToMain;

    protected void Page_Load(object sender, System.EventArgs e)
    {
      // The lock on typeof(Data) matches the one the other pages here take while reading session
      // objects and setting the culture.
      lock (typeof(Data))
      {
        m_rm = (ResourceManager)Session["ResourceManager"];

        // The thread culture follows the browser's first language.
        CultureInfo ci = Global.UserCulture(Request);
        Thread.CurrentThread.CurrentCulture = ci;
        // The UI culture must be set before TranslateUI, because GetString picks the language from
        // the current UI culture.
        Thread.CurrentThread.CurrentUICulture = ci;
      }
      TranslateUI();
    }

    private void TranslateUI()
    {
      // The resource keys are the English texts themselves, and each literal gets the string for
      // the current UI culture.
      m_txtPrepareSubscriptions.Text = m_rm.GetString("Prepare Subscriptions");
      m_txtAddRange.Text = m_rm.GetString("Add Number Range");
      m_txtPari.Text = m_rm.GetString("Enter PARI");
      m_txtImport.Text = m_rm.GetString("Import");
      m_txtExport.Text = m_rm.GetString("Export (multi-site)");
      m_txtExportAnySubscription.Text = m_rm.GetString("Export Subscriptions");
      m_txtBackToMain.Text = m_rm.GetString("Back To Main");

      // Link tooltips use longer descriptive keys than the short link texts above.
      m_cmdPrepareSubscriptions.ToolTip = m_rm.GetString("Prepare Subscriptions For Use in Another System");
      m_cmdPari.ToolTip = m_rm.GetString("Enter the PARI of the Target System");
      m_cmdImport.ToolTip = m_rm.GetString("Import Prepared Subscriptions On Target System");
      m_cmdExport.ToolTip = m_rm.GetString("Export Multi-Site Subscription");
      m_cmdExportAnySubscription.ToolTip = m_rm.GetString("Export Subscriptions");
      m_cmdAddRange.ToolTip = m_rm.GetString("Add Subscription Number Range For Target System");
      m_cmdBackToMain.ToolTip = m_rm.GetString("Back To Main");

      // Each image reuses its link's tooltip, so the icon and its link show the same text without
      // a second lookup.
      m_imgPrepareSubscriptions.ToolTip = m_cmdPrepareSubscriptions.ToolTip;
      m_imgPari.ToolTip = m_cmdPari.ToolTip;
      m_imgImport.ToolTip = m_cmdImport.ToolTip;
      m_imgExport.ToolTip = m_cmdExport.ToolTip;
      m_imgExportAnySubscription.ToolTip = m_cmdExportAnySubscription.ToolTip;
      m_imgAddRange.ToolTip = m_cmdAddRange.ToolTip;
      m_imgBackToMain.ToolTip = m_cmdBackToMain.ToolTip;

      // Rows[0].Cells[0] needs the header table to already hold at least one row and cell when
      // this runs.
      m_MainMenuHeader.Rows[0].Cells[0].Text = m_rm.GetString("Pack Up & Go");

    }


    protected override void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
			// InitializeComponent runs before base.OnInit, which raises the Init event to any
			// handlers.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
    }
	}
}
