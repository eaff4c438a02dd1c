/*
 * Shows and edits the handset, multi-site, 2-channel-upgrade, G729 and branch-office licence
 * counts and keys held by the session's DectManagement object. Page_Load reads the session objects
 * under a lock on typeof(Data) and sets the request culture. On a first request it also fills the
 * text boxes. It then translates labels and validator messages through the session ResourceManager
 * and shows a status line. The OK command parses the boxes, writes them back through
 * DectManagement, saves Data and redirects to SubscriptionsForm.aspx. On failure it shows a
 * translated error instead. TranslateUI and UpdateStatus need rm and dectManagement, which
 * Page_Load assigns first.
 */
namespace FENVAVEL {

using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;


public class LicencesForm : System.Web.UI.Page {

    protected System.Web.UI.WebControls.RangeValidator rangeValidator;

    /// <summary>
    /// InitializeComponent wires the OK command before base.OnInit, so the handler is attached
    /// before postback events are raised.
    /// </summary>
    protected override void OnInit(EventArgs e) {
        InitializeComponent();
        base.OnInit(e);
    }

    //###############################
    //#####  Member functions  ######
    //###############################

    public void UpdateStatus() {
        // On a first request the stored status text is cleared unless WrongPBXType is set, in
        // which case the existing message survives for this one display.
        if (!IsPostBack && !dectManagement.WrongPBXType) {
            dectManagement.SetStatusText(string.Empty);
        }
        // Resetting the flag here means a wrong-PBX message is kept for only one first-request
        // display.
        dectManagement.WrongPBXType = false;
        m_lblStatus.Text = dectManagement.GetTranslatedStatusText(rm);
        // An empty translated status falls back to a prompt asking for licence information.
        if (m_lblStatus.Text.Length == 0) {
            m_lblStatus.Text = rm.GetString("Before you can enable subscriptions you must enter the licence information.");
        }
    }
    
    //#############################
    //#####  Member fields  #######
    //#############################

    private DectManagement dectManagement;
    /// <summary>
    /// Assigned in Page_Load and used by both catch blocks of m_cmdOK_Command for logging.
    /// </summary>
    private Diag           diag;
    /// <summary>
    /// Session ResourceManager whose keys are the English texts, so GetString takes the
    /// untranslated sentence.
    /// </summary>
    private ResourceManager rm;
    protected System.Web.UI.WebControls.TextBox m_txtNumLics;
    protected System.Web.UI.WebControls.RangeValidator m_RangeNumBranchOffices;
    protected System.Web.UI.WebControls.TextBox m_txtNumBranchOffices;
    protected System.Web.UI.WebControls.Label m_lblNumBranchOffices;
    protected System.Web.UI.WebControls.TextBox m_txtMobLicString;
    protected System.Web.UI.WebControls.Label m_lblNumMobLicString;
    protected System.Web.UI.WebControls.RangeValidator m_RangeNumMobLics;
    protected System.Web.UI.WebControls.TextBox m_txtNumMobLics;
    protected System.Web.UI.WebControls.Label m_lblNumMobLics;
    protected System.Web.UI.WebControls.RangeValidator m_RangeNum2ChnUpdate;
    protected System.Web.UI.WebControls.TextBox m_txtNum2ChnUpdate;
    protected System.Web.UI.WebControls.Label m_lblNum2ChnUpdate;
    protected System.Web.UI.WebControls.RangeValidator m_RangeNumG729;
    protected System.Web.UI.WebControls.TextBox m_txtNumG729;
    protected System.Web.UI.WebControls.Label m_lblNumG729;
    protected System.Web.UI.WebControls.Panel m_MenuPanel;
    protected System.Web.UI.WebControls.Panel m_MainMenuPanel;
    protected System.Web.UI.WebControls.Label m_lblStatus;
    protected System.Web.UI.WebControls.Label m_lblTitle;
    protected System.Web.UI.WebControls.Label m_lblNumLics;
    protected System.Web.UI.WebControls.Label m_lblLicString;
    protected System.Web.UI.WebControls.TextBox m_txtLicString;
    protected System.Web.UI.WebControls.Image m_imgLicences;
    protected System.Web.UI.WebControls.RangeValidator m_RangeNumLics;
    protected System.Web.UI.WebControls.RequiredFieldValidator m_RequiredLicString;
    protected System.Web.UI.WebControls.Label m_lblError;
    protected System.Web.UI.WebControls.LinkButton m_cmdOK;
    protected System.Web.UI.WebControls.RequiredFieldValidator m_RequiredNumLics;
    
    //#######################################
    //#####  Implementation functions  ######
    //#######################################
    
    protected void Page_Load(object sender, System.EventArgs e) {
        try {
        Session["PageType"] = "SUB";
        diag = Global.GetDiag();
        diag.Trace(1, "LicencesForm.Page_Load, IsPostBack:" + IsPostBack);
        
        // The same typeof(Data) lock is taken by MainMenuForm while it reads these session objects
        // and sets the culture.
        Monitor.Enter(typeof(Data));
        try {
            dectManagement = (DectManagement) Session["DectManagement"];
            rm             = (ResourceManager) Session["ResourceManager"];
            // The culture comes from the browser's first preferred language.
            CultureInfo culture = Global.UserCulture(Request);
            System.Threading.Thread.CurrentThread.CurrentCulture   = culture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
        }
        finally {
            Monitor.Exit(typeof(Data));
        }

        // Boxes are filled only on the first request; on postbacks they keep what the user typed.
        if (!IsPostBack) {
            // A non-empty licence key is taken to mean licence data exists; otherwise every count
            // shows "0" and both keys are blank.
            if (dectManagement.GetLicenceString().Length > 0) {
                m_txtNumLics.Text            = dectManagement.GetNumLicences().ToString();
                m_txtLicString.Text          = dectManagement.GetLicenceString();
                m_txtNumMobLics.Text         = dectManagement.GetNumMultiSiteLicences().ToString();
                m_txtNum2ChnUpdate.Text      = dectManagement.GetNum2ChanUpLicences().ToString();
                m_txtNumG729.Text            = dectManagement.GetNumG729Licences().ToString();
                m_txtMobLicString.Text       = dectManagement.GetMultiSiteLicenceString();
                m_txtNumBranchOffices.Text   = dectManagement.GetNumBranchOfficeDAPs().ToString();
            }
            else {
                m_txtNumLics.Text = m_txtNum2ChnUpdate.Text = m_txtNumG729.Text = m_txtNumMobLics.Text = m_txtNumBranchOffices.Text = "0";
                m_txtLicString.Text = m_txtMobLicString.Text   = string.Empty;
            }
        }

        // RefreshPari runs on a first request, and on a postback only when GetPari(1) returns 0.
        if (!IsPostBack || dectManagement.GetPari(1) == 0) {
            dectManagement.RefreshPari();
        }

       	// The change flag is cleared once handled, so the 15000 interval is set only once per
       	// change.
       	if ((bool)Session["AnyChanges"]) {
       	    Session["RefreshInterval"] = 15000;
       	    Session["AnyChanges"] = false;
       	}

        m_MainMenuPanel.Style["Height"] = Data.Instance().CalculateMainMenuHeight();
		// TranslateUI must run after the boxes are filled because it tests m_txtLicString to
		// decide which validator messages to show.
		TranslateUI();
		UpdateStatus();

        }
        catch (Exception ex) {
            // The exception is logged and rethrown, so normal ASP.NET error handling still sees
            // it.
            diag.Exception(ex);
            throw;
        }
    }
    
    private void InitializeComponent() {
        this.m_cmdOK.Command += new CommandEventHandler(this.m_cmdOK_Command);
    }
    
    private void TranslateUI() {
        m_lblTitle.Text       = rm.GetString("Licences");
        m_lblNumLics.Text     = rm.GetString("Number of handsets :");
        m_lblLicString.Text   = rm.GetString("Licence key :");
        m_lblNumMobLicString.Text = rm.GetString("Licence key :");
        m_cmdOK.Text          = rm.GetString("OK");
        m_lblNum2ChnUpdate.Text = rm.GetString("Number of 2 channel upgrade :");
        m_lblNumG729.Text     = rm.GetString("Number of G729 calls :");
        m_lblNumMobLics.Text  = rm.GetString("Number of multi-site handsets :");
        m_lblNumBranchOffices.Text = rm.GetString("Number of Branch Office DAPs:");

        // The handset-count and key validators get messages only when a key is present; otherwise
        // their texts are emptied.
        if (m_txtLicString.Text.Length > 0) {
            string format = rm.GetString("Please enter the number of handset licences ({0}..{1})");
            // The range bounds are inserted into the format, e.g. MinimumValue "0" and
            // MaximumValue "500" give "(0..500)"; the range validator reuses the same text.
            m_RequiredNumLics.Text = General.Format(format, m_RangeNumLics.MinimumValue, m_RangeNumLics.MaximumValue);
            m_RangeNumLics.Text = m_RequiredNumLics.Text;
            m_RequiredLicString.Text = rm.GetString("Please enter a licence key");
        }
        else {
            m_RequiredNumLics.Text = m_RangeNumLics.Text = m_RequiredLicString.Text = string.Empty;
        }
        // The G729, 2-channel, multi-site and branch-office range messages are always set, whether
        // or not a key is present.
        string format2 = rm.GetString("Please enter the number of G729 licences ({0}..{1})");
        m_RangeNumG729.Text = General.Format(format2, m_RangeNumG729.MinimumValue, m_RangeNumG729.MaximumValue);

		format2 = rm.GetString("Please enter the number of 2 channel upgrade licences ({0}..{1})");
        m_RangeNum2ChnUpdate.Text = General.Format(format2, m_RangeNum2ChnUpdate.MinimumValue, m_RangeNum2ChnUpdate.MaximumValue);

		format2 = rm.GetString("Please enter the number of multi-site handset licences ({0}..{1})");
        m_RangeNumMobLics.Text = General.Format(format2, m_RangeNumMobLics.MinimumValue, m_RangeNumMobLics.MaximumValue);

		format2 = rm.GetString("Please enter the number of Branch Office DAPs ({0}..{1})");
		m_RangeNumBranchOffices.Text = General.Format(format2, m_RangeNumBranchOffices.MinimumValue, m_RangeNumBranchOffices.MaximumValue);
    }

    private void m_cmdOK_Command(object sender, CommandEventArgs e) {
        // An empty box counts as 0. The first three convert with an explicit base 10, the last two
        // with the current culture.
        int  numLics    = m_txtNumLics.Text.Length > 0      ? Convert.ToInt32(m_txtNumLics.Text, 10)    : 0;
        int  numG729    = m_txtNumG729.Text.Length > 0      ? Convert.ToInt32(m_txtNumG729.Text, 10)    : 0;
        int  num2ChnUpgrade = m_txtNum2ChnUpdate.Text.Length > 0 ? Convert.ToInt32(m_txtNum2ChnUpdate.Text, 10) : 0;
        int  numMobLics = m_txtNumMobLics.Text.Length > 0   ? Convert.ToInt32(m_txtNumMobLics.Text)     : 0;
        int  numBranchOffices = m_txtNumBranchOffices.Text.Length > 0  ? Convert.ToInt32(m_txtNumBranchOffices.Text)  : 0;
        
        try {
            // Handset, G729, 2-channel and branch-office counts go in one call together with the
            // current PBX type and the main key.
            dectManagement.UpdateNumLicences(dectManagement.GetPBXType(), numLics, numG729, num2ChnUpgrade, numBranchOffices, m_txtLicString.Text);
            // Multi-site licences are written only when their key box has text, so an empty key
            // leaves the stored multi-site values as they were.
            if (m_txtMobLicString.Text.Length > 0) {
                dectManagement.UpdateNumMultiSiteLicences(numMobLics, m_txtMobLicString.Text);
            }
            Data.Instance().Save();
            // Passing false to Redirect ends the request without aborting the thread.
            Response.Redirect("SubscriptionsForm.aspx", false);
        }
        catch (ThreadAbortException ex) {
            // A ThreadAbortException is only traced at level 1, not reported as an error to the
            // user.
            diag.Trace(1, General.Format("{0}.{1}: {2}", this.GetType(), MethodBase.GetCurrentMethod().Name, ex.ToString()));
        }
        catch (Exception ex) {
            diag.Exception(ex);

            // The exception message is used as a resource key. A Label returns an empty string
            // when given null, so an untranslated message falls back to the raw text below.
            m_lblError.Text = rm.GetString(ex.Message);
            if (m_lblError.Text.Length == 0) {
                m_lblError.Text = ex.Message;
            }
            m_lblError.Visible = true;
        }
    }
}
}
