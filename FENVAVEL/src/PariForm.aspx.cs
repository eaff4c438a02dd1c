/*
 * Lets the user enter the PARI of the target system, and for a multi-site subscription also its
 * SARI, before subscriptions are prepared. Page_Load reads the session objects under a lock and
 * calls AddPrepareSystem. On first load it fills the boxes from the stored autonomous values and
 * warns if any subscription is still in SUBSCRIBED status. The multi-site checkbox shows or hides
 * the SARI field and writes its state to session, where the add-range page reads it. OK runs a
 * chain of checks that throws on the first failure, stores the values and redirects, and a caught
 * exception is shown as a translated error label.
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
	public class PariForm : System.Web.UI.Page
	{
    // Global Objects
    protected DectManagement         dectManagement = null;
    protected SubscriptionManagement subscriptionManagement = null;
    protected System.Resources.ResourceManager rm = null;
    protected Diag diag;
    /// <summary>
    /// Exact number of hex characters ValidateAri accepts for a PARI or SARI.
    /// </summary>
    private const int PariLength      = 8;
    /// <summary>
    /// These texts are thrown as exception messages and are also used as resource keys when shown.
    /// </summary>
    private const string PariErrorText = "Please enter 8 digit hexadecimal PARI";
    private const string SariErrorText = "Please enter 8 digit hexadecimal SARI";
    private const string NotFinishedErrorText = "Please finish the current preparation, before entering a new PARI.";
    // Controls
    protected System.Web.UI.WebControls.Panel m_MenuPanel;
    protected System.Web.UI.WebControls.Panel m_MainMenuPanel;
    protected System.Web.UI.WebControls.Label m_lblStatus;
    protected System.Web.UI.WebControls.TextBox m_txtSari;
    protected System.Web.UI.WebControls.Label m_lblSari;
    protected System.Web.UI.WebControls.RegularExpressionValidator m_SariValidation;
    protected System.Web.UI.WebControls.RegularExpressionValidator m_PariValidation;
    protected System.Web.UI.WebControls.Panel Panel1;
    protected System.Web.UI.WebControls.Image m_imgPari;
    protected System.Web.UI.WebControls.Label     m_lblTitle;
    protected System.Web.UI.WebControls.Label     m_lblPari;
    protected System.Web.UI.WebControls.TextBox   m_txtPari;
    protected System.Web.UI.WebControls.Label     m_lblError;
    protected System.Web.UI.WebControls.LinkButton   m_cmdOK;
    /// <summary>
    /// Its state is mirrored in the session key PrepMultiSiteSub, which the add-range page also
    /// reads.
    /// </summary>
    protected System.Web.UI.WebControls.CheckBox m_chkMultiSite;



    protected void Page_Load(object sender, System.EventArgs e)
    {

      string tracetext ="PariForm.Page_Load, IsPostBack:"+IsPostBack.ToString();
      diag = Global.GetDiag();
      diag.Trace(Diag.INFO, tracetext); 
      // Same lock on typeof(Data) as the other pages here, held while reading session objects and
      // setting the culture.
      lock (typeof(Data)) 
      {
        subscriptionManagement = (SubscriptionManagement)Session["SubscriptionManagement"];
        subscriptionManagement.SetPrepareMode(true);
        dectManagement         = (DectManagement)        Session["DectManagement"];
        rm                     = (ResourceManager)       Session["ResourceManager"]; 

        CultureInfo ci = Global.UserCulture(Request);
        Thread.CurrentThread.CurrentCulture = ci;
        Thread.CurrentThread.CurrentUICulture = ci;
      }
      // The prepare system is added before its PARI is read, as the preparation page does.
      dectManagement.AddPrepareSystem();

      if (!IsPostBack)
      {
        // The checkbox starts from the session flag only on first load; on postbacks it keeps the
        // posted state, so the session must hold a bool here.
        m_chkMultiSite.Checked = (bool)Session["PrepMultiSiteSub"];

        SetMultisiteSelection();

        uint pari = dectManagement.GetPari(Subscription.CalcRegion.AUTONOMOUS);
        // A stored zero means no PARI yet, so the box stays empty. Any other value shows as eight
        // hex digits with leading zeros, for example 0x00012AB0 shows as "00012AB0".
        if (pari==0)
          m_txtPari.Text = string.Empty;
        else
          m_txtPari.Text = pari.ToString("X8");
        // Only a warning is shown here; m_cmdOK_Click refuses the change with the same text while
        // any subscription is SUBSCRIBED.
        if(this.subscriptionManagement.CountStatus(Subscription.Status.SUBSCRIBED) > 0)
        {
          m_lblError.Text = rm.GetString(NotFinishedErrorText);
          m_lblError.Visible = true;
        }
      }
      TranslateUI();
      UpdateStatus();
    }

    
    public void UpdateStatus()
    {
      // A first load clears the leftover status text, while a postback keeps what earlier steps
      // set.
      if (!IsPostBack)
      {
        dectManagement.SetStatusText(string.Empty);
      }
      m_lblStatus.Text = dectManagement.GetTranslatedStatusText(rm);
      // Without a status message, the five-step hint list is shown with step one in bold, and its
      // first item mentions the SARI when the checkbox is ticked.
      if (m_lblStatus.Text.Length == 0)
      {
        StringBuilder htmlDisplay = new StringBuilder("<ol>");
        if (m_chkMultiSite.Checked)
        {
          htmlDisplay.AppendFormat("<li><b>{0}</b></li>", rm.GetString("PrepHintPariSari"));
        }
        else
        {
          htmlDisplay.AppendFormat("<li><b>{0}</b></li>", rm.GetString("PrepHintPari"));
        }
        htmlDisplay.AppendFormat("<li>{0}</li>", rm.GetString("PrepHintAddRange"));
        htmlDisplay.AppendFormat("<li>{0}</li>", rm.GetString("PrepHintSub"));
        htmlDisplay.AppendFormat("<li>{0}</li>", rm.GetString("PrepHintExport"));
        htmlDisplay.AppendFormat("<li>{0}</li></ol>", rm.GetString("PrepHintImport"));
        m_lblStatus.Text = htmlDisplay.ToString();
      }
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

    /// <summary>
    /// On a postback this runs after Page_Load, which already used the posted checkbox state; this
    /// handler updates visibility, stores the flag in session and rebuilds the hint list.
    /// </summary>
    protected void m_chkMultiSite_CheckedChanged(object sender, System.EventArgs e)
    {
      SetMultisiteSelection();
      Session["PrepMultiSiteSub"] = m_chkMultiSite.Checked;
      UpdateStatus();
    }
    
    protected void m_cmdOK_Click(object sender, System.EventArgs e)
    {
      string tracetext = "PariForm.OK, Pari:" + m_txtPari.Text;
      diag.Trace( Diag.INFO,tracetext);
      try
      {          
        // The checks run in order and the first failing one throws, so only one error shows at a
        // time.
        if(this.subscriptionManagement.CountStatus(Subscription.Status.SUBSCRIBED) > 0)
        {
          throw new Exception(NotFinishedErrorText);
        }
        // The regex validator and a non-blank check run first, and ValidateAri then enforces
        // length, hex format and a nonzero value.
        if (!m_PariValidation.IsValid || m_txtPari.Text.Trim().Length == 0) 
        {
          throw new Exception(PariErrorText);
        }
        if (!ValidateAri(m_txtPari.Text.Trim()))
        {
          throw new Exception(PariErrorText);
        }
        uint pari = Convert.ToUInt32(m_txtPari.Text, 16);
        // The target PARI is compared with the host values read for the RFPI region, and matching
        // either one is rejected.
        if (pari == dectManagement.GetPari(Subscription.CalcRegion.RFPI))
        {
          throw new Exception("The PARI of the target system must be different from the PARI or SARI of the host system.");
        }
        if (pari == dectManagement.GetSari(Subscription.CalcRegion.RFPI))
        {
          throw new Exception("The PARI of the target system must be different from the PARI or SARI of the host system.");
        }

        if(m_chkMultiSite.Checked)
        {

         // The SARI gets the same checks as the PARI, plus it must differ from the PARI just
         // entered.
         if (!m_SariValidation.IsValid || m_txtSari.Text.Trim().Length == 0) 
         {
           throw new Exception(SariErrorText);
         }
          if (!ValidateAri(m_txtSari.Text.Trim()))
          {
            throw new Exception(SariErrorText);
          }      
          uint sari = Convert.ToUInt32(m_txtSari.Text, 16);
          if (sari == dectManagement.GetPari(Subscription.CalcRegion.RFPI))
          {
            throw new Exception("The SARI of the target system must be different from the PARI or SARI of the host system.");
          }
          if (sari == dectManagement.GetSari(Subscription.CalcRegion.RFPI))
          {
            throw new Exception("The SARI of the target system must be different from the PARI or SARI of the host system.");
          }
          if (sari == pari)
          {
            throw new Exception("The SARI of the target system must be different from the PARI or SARI of the host system.");
          } 
          dectManagement.SetSari(sari, Subscription.CalcRegion.AUTONOMOUS);
        }
        else
        {
          // Without multi-site, 0xFFFFFFFF is stored as the SARI; SetMultisiteSelection and the
          // add-range page both treat it, like 0, as no SARI.
          dectManagement.SetSari(0xffffffff, Subscription.CalcRegion.AUTONOMOUS);
        }
        // The PARI is written only after every check and the SARI write have passed, so a failed
        // check leaves both stored values unchanged.
        dectManagement.SetPari(pari, Subscription.CalcRegion.AUTONOMOUS);
        // Passing false lets the request finish instead of aborting the thread, so the catch below
        // never sees a ThreadAbortException.
        Response.Redirect("PrepareSubscriptionsForm.aspx", false);
      }
      catch (Exception ex)
      {
        diag.Exception(ex);
        // The exception message doubles as a resource key, and when that lookup gives empty text
        // the raw message is shown.
        m_lblError.Text = rm.GetString(ex.Message);
        if(m_lblError.Text.Length == 0)
        {
          m_lblError.Text = ex.Message;
        }
        m_lblError.Visible = true;
      }
    }

    /// <summary>
    /// Accepts only an exactly eight-character string that parses as hex and is nonzero. For
    /// example, "0001A2B3" passes, "1A2B3" fails the length test, "00000000" parses to zero and
    /// fails, "0001A2G3" throws FormatException and returns false, and "FFFFFFFF", which
    /// Convert.ToInt32 reads as -1, is nonzero and passes.
    /// </summary>
    private bool ValidateAri(string pari)
    {
      if (pari.Length == PariLength)
      {
        try
        {
          return Convert.ToInt32(pari, 16) != 0;
        }
        catch (ArgumentNullException)
        {          
        }
        catch (FormatException)
        {          
        }
      }
      return false;
    }


    /// <summary>
    /// Shows or hides the SARI label and box together with the checkbox and sets the title. When
    /// shown, the box is prefilled from the stored autonomous SARI: empty for 0 or 0xFFFFFFFF,
    /// otherwise eight hex digits such as "00A1B2C3".
    /// </summary>
    private void SetMultisiteSelection()
    {
      if(m_chkMultiSite.Checked)
      {
        m_txtSari.Visible = true;
        m_lblSari.Visible = true;
        m_lblTitle.Text = rm.GetString("Enter PARI and SARI");
        uint sari = dectManagement.GetSari(Subscription.CalcRegion.AUTONOMOUS);
        if  ((sari == 0) | (sari == uint.MaxValue))
        {
          m_txtSari.Text = string.Empty;
        }
        else
        {
          m_txtSari.Text = sari.ToString("X8");
        }
      }
      else
      {
        m_lblTitle.Text = rm.GetString("Enter PARI");        
        m_txtSari.Visible = false;
        m_lblSari.Visible = false;
      }
    }

    /// <summary>
    /// Sets the title again on every request, so the heading follows the checkbox and the current
    /// UI culture even on postbacks that skip SetMultisiteSelection.
    /// </summary>
    private void TranslateUI()
    {
      if(m_chkMultiSite.Checked)
      {
        m_lblTitle.Text = rm.GetString("Enter PARI and SARI");
      }
      else
      {
        m_lblTitle.Text = rm.GetString("Enter PARI");
      }
      m_cmdOK.Text = rm.GetString("OK");
      m_lblPari.Text = rm.GetString("PARI :");
      m_lblSari.Text = rm.GetString("SARI :");
      m_chkMultiSite.Text = rm.GetString("Multi-site subscription");
    }

 
  }
}
