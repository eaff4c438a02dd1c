/*
 * Handles the page where a user enters a from/to number range for the prepared subscriptions. On
 * each request, Page_Load reads the shared management objects from session under a lock, sets the
 * thread culture and calls AddPrepareSystem. It then works out from session whether the
 * preparation is multi-site and fills in the translated texts and a status hint list. Clicking OK
 * passes the text of both boxes to AllocateRange, refreshes and redirects to the preparation page,
 * or shows a translated error on this page if anything throws. The multi-site flag lives in
 * session and is shared with the PARI entry page.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Globalization;


namespace FENVAVEL
{
	public class PackAndGoAddRangeForm : System.Web.UI.Page
	{
    /// <summary>
    /// Session-held objects, fetched again on every request in Page_Load; this page never creates
    /// them.
    /// </summary>
    protected DectManagement m_DectManagement = null;
    protected SubscriptionManagement m_SubscriptionManagement = null;
    protected System.Resources.ResourceManager m_rm = null;
    protected Diag m_Diag;
    /// <summary>
    /// True when the preparation is multi-site; UpdateStatus uses it to pick which first hint line
    /// to show.
    /// </summary>
    protected bool m_IsMultiSite;
    // Controls:
    protected System.Web.UI.WebControls.RegularExpressionValidator m_ValidateFrom;
    protected System.Web.UI.WebControls.RegularExpressionValidator m_ValidateTo;
    protected System.Web.UI.WebControls.Label m_lblFrom;
    protected System.Web.UI.WebControls.Label m_lblTitle;
    protected System.Web.UI.WebControls.Panel m_MenuPanel;
    protected System.Web.UI.WebControls.Panel m_MainMenuPanel;
    protected System.Web.UI.WebControls.Label m_lblStatus;
    protected System.Web.UI.WebControls.Label m_lblTo;
    protected System.Web.UI.WebControls.TextBox m_txtFrom;
    protected System.Web.UI.WebControls.TextBox m_txtTo;
    protected System.Web.UI.WebControls.Label m_txtError;
    protected System.Web.UI.WebControls.Image m_imgAddRange;
    protected System.Web.UI.WebControls.Panel Panel1;
    protected System.Web.UI.WebControls.LinkButton m_cmdOK;

    protected void Page_Load(object sender, System.EventArgs e)
    {
      string tracetext = "PackAndGoAddRangeForm.Page_Load, IsPostBack:" + IsPostBack.ToString();
      m_Diag = Global.GetDiag();
      m_Diag.Trace(Diag.INFO, tracetext);

      // Session objects are read and the culture is set while holding the lock on typeof(Data),
      // the same lock the other pages here take around this work.
      lock (typeof(Data))
      {
        m_SubscriptionManagement = (SubscriptionManagement)Session["SubscriptionManagement"];
        // Prepare mode is switched on every request, before any other call on the subscription
        // object.
        m_SubscriptionManagement.SetPrepareMode(true);
        m_DectManagement = (DectManagement)Session["DectManagement"];
        m_rm = (ResourceManager)Session["ResourceManager"];

        // Culture comes from the first browser language.
        CultureInfo ci = Global.UserCulture(Request);
        // Both cultures are set before TranslateUI, because ResourceManager.GetString looks up
        // strings by the current UI culture.
        Thread.CurrentThread.CurrentCulture = ci;
        Thread.CurrentThread.CurrentUICulture = ci;
      }
      // The prepare system is added before its SARI is read and its numbers are added, as the
      // preparation page does.
      m_DectManagement.AddPrepareSystem();

      if (!IsPostBack)
      {
        // On first load only, an autonomous SARI other than 0 or 0xFFFFFFFF marks the session as
        // multi-site; this page never sets the flag back to false.
        uint pari = m_DectManagement.GetSari(Subscription.CalcRegion.AUTONOMOUS);
        if ((pari != 0) && (pari != 0xffffffff))
        {
          Session["PrepMultiSiteSub"] = true;
        }
      }
      // The cast needs the session key to hold a bool, which is read on every request, postbacks
      // included.
      m_IsMultiSite = (bool)Session["PrepMultiSiteSub"];

      TranslateUI();
      UpdateStatus();
    }

    public void UpdateStatus()
    {
      // A first load clears any leftover status text, while a postback keeps the text set by
      // earlier steps.
      if (!IsPostBack)
      {
        m_SubscriptionManagement.SetStatusText(string.Empty);
      }
      m_lblStatus.Text = m_SubscriptionManagement.GetTranslatedStatusText(m_rm);
      // With no status message, an ordered list of the five preparation steps is shown instead,
      // with this page's step, adding a range, in bold; the first item mentions the SARI only when
      // multi-site.
      if (m_lblStatus.Text.Length == 0)
      {
        StringBuilder htmlDisplay = new StringBuilder("<ol>");
        if (m_IsMultiSite)
        {
          htmlDisplay.AppendFormat("<li>{0}</li>", m_rm.GetString("PrepHintPariSari"));
        }
        else
        {
          htmlDisplay.AppendFormat("<li>{0}</li>", m_rm.GetString("PrepHintPari"));
        }
        htmlDisplay.AppendFormat("<li><b>{0}</b></li>", m_rm.GetString("PrepHintAddRange"));
        htmlDisplay.AppendFormat("<li>{0}</li>", m_rm.GetString("PrepHintSub"));
        htmlDisplay.AppendFormat("<li>{0}</li>", m_rm.GetString("PrepHintExport"));
        htmlDisplay.AppendFormat("<li>{0}</li></ol>", m_rm.GetString("PrepHintImport"));
        m_lblStatus.Text = htmlDisplay.ToString();
      }
    }

     private void TranslateUI()
    {
      m_lblTitle.Text = m_rm.GetString("Add Number Range");
      m_cmdOK.Text = m_rm.GetString("OK");
      m_ValidateFrom.Text = m_rm.GetString("Only 0..9, *, # are allowed");
      m_ValidateTo.Text = m_ValidateFrom.Text;
    }



    protected override void OnInit(EventArgs e)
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

    protected void m_cmdOK_Click(object sender, System.EventArgs e)
    {

      m_Diag.Trace(Diag.INFO, "PackAndGoAddRangeForm.OK, From : " + m_txtFrom.Text + " To : " + m_txtTo.Text);
      try
      {
        //add a range of subscription for this pari:
        m_SubscriptionManagement.AllocateRange(m_txtFrom.Text, m_txtTo.Text);
        m_SubscriptionManagement.Refresh();
        // Passing false lets the request finish instead of aborting the thread, so the catch below
        // never sees a ThreadAbortException from the redirect.
        Response.Redirect("PrepareSubscriptionsForm.aspx", false);
      }
      catch (Exception ex)
      {
        m_Diag.Exception(ex);
        // The exception message is used as a resource key, and when that lookup gives empty text
        // the raw message is shown.
        m_txtError.Text = m_rm.GetString(ex.Message);
        if(m_txtError.Text.Length == 0)
        {
          m_txtError.Text = ex.Message;
        }
        m_txtError.Visible = true;
      }
    }

  }
}
