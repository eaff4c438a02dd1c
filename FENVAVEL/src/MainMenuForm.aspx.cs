/*
 * Builds the main menu page with links to the site's areas, counts for access points,
 * subscriptions and licences, and archive and backup downloads. Page_Load takes the management
 * objects from session under the typeof(Data) lock, turns subscription prepare mode off and sets
 * the culture. On a first request it translates texts, hides the licence block when licences are
 * not required and registers client script. On every request it shows or hides the multicast-error
 * and performance links. The Get Archive link's client onclick opens GetArchive.aspx in a modal
 * dialog and copies its two return values into hidden fields. m_cmdGetArchive_Click reads those
 * fields on the postback. The Backup command builds a zip with Backup.Create and streams it.
 */
namespace FENVAVEL {

using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Resources;
using System.IO;


public class MainMenuForm : System.Web.UI.Page {
    protected override void OnInit(EventArgs e) {
        InitializeComponent();
        base.OnInit(e);
    }

    //#############################
    //#####  Member fields  #######
    //#############################

    private DectManagement         dectManagement;
    private RadioManagement        radioManagement;
    private ResourceManager        rm;
    private SubscriptionManagement subscriptionManagement;
    protected System.Web.UI.WebControls.Table m_MainMenuHeader;
    protected System.Web.UI.WebControls.HyperLink m_cmdSubscriptions;
    protected System.Web.UI.WebControls.Image m_imgSubscriptions;
    protected System.Web.UI.WebControls.Literal m_txtSubscriptions;
    protected System.Web.UI.WebControls.HyperLink m_cmdLicences;
    protected System.Web.UI.WebControls.HyperLink m_cmdRadios;
    protected System.Web.UI.WebControls.Image m_imgRadios;
    protected System.Web.UI.WebControls.Literal m_txtRadios;
    protected System.Web.UI.WebControls.HyperLink m_cmdAddRange;
    protected System.Web.UI.WebControls.Image m_imgAddRange;
    protected System.Web.UI.WebControls.Literal m_txtAddRange;
    protected System.Web.UI.WebControls.LinkButton m_cmdBackup;
    protected System.Web.UI.WebControls.Image m_imgBackup;
    protected System.Web.UI.WebControls.Literal m_txtBackup;
    protected System.Web.UI.WebControls.Image m_imgLicences;
    protected System.Web.UI.WebControls.HyperLink m_cmdHistory;
    protected System.Web.UI.WebControls.Image m_imgHistory;
    protected System.Web.UI.WebControls.Literal m_txtHistory;
    protected System.Web.UI.WebControls.HyperLink m_cmdPackUpAndGo;
    protected System.Web.UI.WebControls.Image m_imgPackUpAndGo;
    protected System.Web.UI.WebControls.Label m_lbl2ChannelUpgrade;
    protected System.Web.UI.WebControls.Label m_lblHandsets;
    protected System.Web.UI.WebControls.Label m_lblMultisiteHandsets;
    protected System.Web.UI.WebControls.Label m_lblNrOf2ChanUpgrades;
    protected System.Web.UI.WebControls.Label m_lblNrOfMobPPs;
    protected System.Web.UI.WebControls.Label m_lblNrOfPPs;
    protected System.Web.UI.WebControls.Literal m_txtPackUpAndGo;
    protected System.Web.UI.WebControls.LinkButton m_cmdGetArchive;
    protected System.Web.UI.WebControls.Image m_imgArchive;
    protected System.Web.UI.WebControls.Literal m_txtArchive;
    protected System.Web.UI.HtmlControls.HtmlInputHidden m_txtHiddenGetArchive;
    protected System.Web.UI.HtmlControls.HtmlInputHidden m_txtHiddenEmailTo;
    protected System.Web.UI.WebControls.HyperLink m_cmdHandsetFirmwareUpdate;
	protected System.Web.UI.WebControls.Image m_imgHandsetFirmwareUpdate;
	protected System.Web.UI.WebControls.Literal m_txtHandsetFirmwareUpdateString;
    protected System.Web.UI.WebControls.HyperLink m_cmdPingError;
    protected System.Web.UI.WebControls.Literal m_txtLicences;
    protected System.Web.UI.WebControls.Image m_imgPingError;
    protected System.Web.UI.WebControls.Literal m_txtPingError;
    protected System.Web.UI.WebControls.HyperLink m_cmdPerformance;
    protected System.Web.UI.WebControls.Image m_imgPerformance;
    protected System.Web.UI.WebControls.Literal m_txtPerformance;
    
    //#######################################
    //#####  Implementation functions  ######
    //#######################################
    
    protected void Page_Load(object sender, System.EventArgs e) {
        Monitor.Enter(typeof(Data));
        try {
            subscriptionManagement = (SubscriptionManagement) Session["SubscriptionManagement"];
            // Prepare mode is switched off on every load of the main menu, postbacks included.
            subscriptionManagement.SetPrepareMode(false);
            radioManagement        = (RadioManagement) Session["RadioManagement"];
            dectManagement         = (DectManagement) Session["DectManagement"];
            rm                     = (ResourceManager) Session["ResourceManager"];
            CultureInfo culture = Global.UserCulture(Request);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
        finally {
            Monitor.Exit(typeof(Data));
        }
        // Texts, images and tooltips are set only on a first request and are carried across
        // postbacks by view state.
        if (!IsPostBack) {
            TranslateUI();
            if (!Data.Instance().LicenseRequired) {
                HideLicenseInfo();
            }
            AddClientScriptBlocks();
        }
        if (Data.Instance().PingError) {
            // Display and Visibility are both set, so a hidden link and image take no space and
            // are not shown.
            this.m_cmdPingError.Style["Display"] = "inline";
            this.m_imgPingError.Style["Display"] = "inline";
            this.m_cmdPingError.Style["Visibility"] = "visible";
            this.m_imgPingError.Style["Visibility"] = "visible";
        }
        else {
            this.m_cmdPingError.Style["Display"] = "none";
            this.m_imgPingError.Style["Display"] = "none";
            this.m_cmdPingError.Style["Visibility"] = "hidden";
            this.m_imgPingError.Style["Visibility"] = "hidden";
        }
        // The performance link and icon appear only when Data reports lab mode.
        if (Data.RunningInLabMode()) {
            this.m_cmdPerformance.Style["Display"] = "inline";
            this.m_imgPerformance.Style["Display"] = "inline";
            this.m_cmdPerformance.Style["Visibility"] = "visible";
            this.m_imgPerformance.Style["Visibility"] = "visible";
        }
        else {
            this.m_cmdPerformance.Style["Display"] = "none";
            this.m_imgPerformance.Style["Display"] = "none";
            this.m_cmdPerformance.Style["Visibility"] = "hidden";
            this.m_imgPerformance.Style["Visibility"] = "hidden";
        }
    }
    protected void m_cmdGetArchive_Click(object sender, EventArgs e)
    {
        string tmpfile = string.Empty;
        string archname = string.Empty;
        // Set on the client from the first value the GetArchive.aspx dialog returns: "0" does
        // nothing, "1" builds a fresh archive, "2" uses the nightly one, and any other value falls
        // to default.
        string pathToArchive = m_txtHiddenGetArchive.Value;
        switch (pathToArchive)
        {
            case "0":
                return;
            case "1":
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");
                // Two-digit year, month, day, then 24-hour hours and minutes joined by
                // underscores, giving names of the form Archive_<system>_<stamp>.zip that differ
                // once per minute.
                string tindex = DateTime.Now.ToString("yy_MM_dd_HHmm", CultureInfo.InvariantCulture);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                // Checked again after creation; if the folder still does not exist, a generic
                // failure alert is registered instead.
                if (Directory.Exists(folder))
                {
                    archname = General.Format("Archive_{0}_{1}.zip", Data.Instance().GetSystemName(), tindex);
                    tmpfile = Path.Combine(folder, archname);
                    try
                    {
                        // Performance counter files are retrieved and visibility saved before
                        // ArchiveFiles writes tmpfile.
                        PerformanceCounterRetrieval.Instance().RetrieveEPMFiles();
                        PerformanceCounterRetrieval.Instance().RetrieveUPMFiles();
                        PerformanceCounterRetrieval.Instance().SaveVisibility();
                        Archivator archivator = new Archivator();
                        archivator.ArchiveFiles(tmpfile);
                        // With an e-mail address the archive is passed to Global.ReportArchive and
                        // nothing is downloaded; without one it is streamed as an attachment.
                        if(m_txtHiddenEmailTo.Value.Length > 0)
                        {
                            Global.ReportArchive(tmpfile,m_txtHiddenEmailTo.Value);
                        }
                        else
                        {
                            Response.ContentType = "binary/octet-stream";
                            Response.AddHeader("Content-Disposition", "attachment; filename=" + archname);
                            Response.TransmitFile(tmpfile);
                            // Response.End aborts the thread with a ThreadAbortException, which
                            // the next catch rethrows so a completed download is not reported as a
                            // failure.
                            Response.End();
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // The exception message is placed inside a JavaScript alert, and the
                        // script is registered at most once per key.
                        string message = General.Format("<script language=JavaScript>alert('Creation archive failed!\\nError message {0}')</script>", ex.Message);
                        Global.GetDiag().Exception(ex);
                        if (!ClientScript.IsClientScriptBlockRegistered("CreationArchiveFailed1"))
                        {
                            ClientScript.RegisterClientScriptBlock(typeof(System.Web.UI.Page), "CreationArchiveFailed1", message);
                        }
                    }
                }
                else
                {
                    string message = "<script language=JavaScript>alert('Creation archive failed!')</script>";
                    if (!ClientScript.IsClientScriptBlockRegistered("CreationArchiveFailed2"))
                    {
                        ClientScript.RegisterClientScriptBlock(typeof(System.Web.UI.Page), "CreationArchiveFailed2", message);
                    }
                }
                break;
            case "2":
                // Looks up the nightly archive for the current time; null means none was found,
                // and an alert is shown instead.
                string nightlyGeneratedArchivePath = Data.Instance().GetNightlyArchiveFileName(DateTime.Now);
                if (nightlyGeneratedArchivePath != null)
                {
                    tmpfile = nightlyGeneratedArchivePath;
                    archname = Path.GetFileName(tmpfile);
                    Response.ContentType = "binary/octet-stream";
                    Response.AddHeader("Content-Disposition", "attachment; filename=" + archname);
                    Response.TransmitFile(tmpfile);
                    // Unlike case "1", this branch always streams the file and also reports it by
                    // e-mail when an address was given.
                    if (m_txtHiddenEmailTo.Value.Length > 0)
                    {
                        Global.ReportArchive(tmpfile, m_txtHiddenEmailTo.Value);
                    }
                    Response.End();
                }
                else
                {
                    string message = General.Format("<script language=JavaScript>alert('{0}')</script>", rm.GetString("The nightly generated archive file does not exist!"));
                    if (!ClientScript.IsClientScriptBlockRegistered("NonExistentArchive"))
                    {
                        ClientScript.RegisterClientScriptBlock(typeof(System.Web.UI.Page), "NonExistentArchive", message);
                    }
                }
                break;
            default:
                break;
        }
    }
    private void AddClientScriptBlocks() {

	    // Defines a client OnLoad function whose body removes the Table1 element when licences are
	    // not required and is empty otherwise.
	    StringBuilder sb = new StringBuilder("<script language=javascript>function OnLoad(){");
	    if (!Data.Instance().LicenseRequired) {
	        sb.Append("Table1.removeNode(true);");
	    }
	    sb.Append("}</script>");
	    if (!ClientScript.IsClientScriptBlockRegistered("ClientScript")) {
	        ClientScript.RegisterClientScriptBlock(typeof(System.Web.UI.Page), "ClientScript", sb.ToString());
	    }

        // The dialog is placed at the mouse position. When its first return value is not null,
        // element 0 goes into the hidden archive field and element 1 into the hidden e-mail field
        // before the link posts back.
        this.m_cmdGetArchive.Attributes.Add("onclick", "var strReturn=new Array(0,0); var xPos=event.screenX; var yPos=event.screenY; strReturn=window.showModalDialog('GetArchive.aspx',null,'dialogLeft:' + xPos + ';dialogTop:' + yPos + ';center:no;resizable:no;dialogWidth:375px;dialogHeight:185px,dialogHide:true;help:no;scroll:no;status:no;');if (strReturn[0] != null) { document.getElementById('m_txtHiddenGetArchive').value=strReturn[0];document.getElementById('m_txtHiddenEmailTo').value=strReturn[1];}");
    }

    private void HideLicenseInfo() {
        // The licences link's top must be in "Npx" form, since int.Parse fails on anything left
        // after "px" is removed.
        int top = int.Parse(this.m_cmdLicences.Style["top"].Replace("px", string.Empty), CultureInfo.InvariantCulture);
        this.m_cmdLicences.Visible = false;
        this.m_lblHandsets.Visible = false;
        this.m_lblMultisiteHandsets.Visible = false;
        this.m_lbl2ChannelUpgrade.Visible = false;
        this.m_lblNrOfPPs.Visible = false;
        this.m_lblNrOfMobPPs.Visible = false;
        this.m_lblNrOf2ChanUpgrades.Visible = false;
        // Later links move up in 20px steps starting from the licences link's slot. For example,
        // top "100px" puts Add Range at 100px, Backup at 120px and so on, ending with the
        // ping-error link at 220px.
        this.m_cmdAddRange.Style["top"] = General.Format("{0}px", top);
        top += 20;
        this.m_cmdBackup.Style["top"] = General.Format("{0}px", top);
        top += 20;
        this.m_cmdHistory.Style["top"] = General.Format("{0}px", top);
        top += 20;
        this.m_cmdPackUpAndGo.Style["top"] = General.Format("{0}px", top);
        top += 20;
        this.m_cmdGetArchive.Style["top"] = General.Format("{0}px", top);
        top += 20;
        this.m_cmdHandsetFirmwareUpdate.Style["top"] = General.Format("{0}px", top);
        top += 20;
        this.m_cmdPingError.Style["top"] = General.Format("{0}px", top);
    }
    
    private void InitializeComponent() {
        this.m_cmdBackup.Command += new CommandEventHandler(this.m_cmdBackup_Command);
    }
    
    private void TranslateUI() {
        // Both radio counts are taken for the branch office selected in session.
        int radiosOperational = radioManagement.CountOperational(Session["SelectedBranchOffice"].ToString());
        int radiosMax         = radioManagement.CountTotal(Session["SelectedBranchOffice"].ToString());
        int subscrUsed        = subscriptionManagement.CountStatus(Subscription.Status.SUBSCRIBED);
        int subscrMax         = subscriptionManagement.CountMaxLicences();
        int subscrMaxWorking  = subscriptionManagement.CountMaxMultiSite();
        int subscrUsedWorking = subscriptionManagement.CountUsedMultiSiteLicences();
        int numBaseUpgLics    = dectManagement.GetNum2ChanUpLicences();
        int used2ChanUpgs     = radioManagement.CountUsed2ChannelUpgrades();
        
        // The radios icon switches to the error image when fewer access points are operational
        // than the total.
        if (radiosOperational < radiosMax) {
            m_imgRadios.ImageUrl = "images\\16t-DAP-Status-Error.gif";
        }
        else {
            m_imgRadios.ImageUrl = "images\\16t-Dect-Access-Points.gif";
        }
            
        // The history state is also stored in Session["HistoryAttention"] for use by other pages.
        if (Data.Instance().IsHistoryChanged()) {
            m_imgHistory.ImageUrl = "images\\16t-History-Attention.gif";
            Session["HistoryAttention"] = true;
        }
        else {
            m_imgHistory.ImageUrl = "images\\16t-History.gif";
            Session["HistoryAttention"] = false;
        }            
        
        string format = rm.GetString("Access Points ({0}/{1})");
        m_txtRadios.Text  = General.Format(format, radiosOperational, radiosMax);
        if (Data.Instance().LicenseRequired) {
            format = "{0}/{1}";
            // When licences are required, subscrUsed is replaced by the used-licence count, which
            // also feeds the licences tooltip below.
            subscrUsed        = subscriptionManagement.CountUsedLicences();
            m_txtSubscriptions.Text	= rm.GetString("Subscriptions");
            m_txtLicences.Text	    = rm.GetString("Licences");		
            // Each pair is used/maximum, e.g. 3 used of 10 gives "3/10".
            m_lblNrOfPPs.Text				= General.Format(format, subscrUsed, subscrMax);
            m_lblNrOfMobPPs.Text			= General.Format(format, subscrUsedWorking, subscrMaxWorking);
            m_lblNrOf2ChanUpgrades.Text		= General.Format(format, used2ChanUpgs, numBaseUpgLics);
            m_lblHandsets.Text				= rm.GetString("Handsets");
            m_lblMultisiteHandsets.Text		= rm.GetString("Multi-site handsets");
            m_lbl2ChannelUpgrade.Text		= rm.GetString("2 channel upgrade");
        }
        else {
            // Without licensing, only the SUBSCRIBED count is shown, e.g. 5 gives "Subscriptions
            // (5)".
            m_txtSubscriptions.Text = General.Format("{0} ({1})", rm.GetString("Subscriptions"), subscrUsed);
        }
        m_txtAddRange.Text          = rm.GetString("Add Number Range");
        m_txtBackup.Text            = rm.GetString("Backup");
        m_txtHistory.Text           = rm.GetString("History");
        m_txtPackUpAndGo.Text       = rm.GetString("Pack Up & Go");

        m_cmdSubscriptions.ToolTip = rm.GetString("Manage Subscriptions");
        format = rm.GetString("Working: {0}/{1}");
        // The tooltip joins the translated title and the working count with a newline.
        m_cmdRadios.ToolTip = rm.GetString("Manage DECT Access Points") + "\n" + General.Format(format, radiosOperational, radiosMax);
        format = rm.GetString("Occupied: {0}/{1}");
        // subscrUsed here is the used-licence count or the SUBSCRIBED count, depending on which
        // branch ran above.
        m_cmdLicences.ToolTip = rm.GetString("Enter New License Information") + "\n" + General.Format(format, subscrUsed, subscrMax);
        m_cmdAddRange.ToolTip = rm.GetString("Create Subscription Number Range");
        m_cmdBackup.ToolTip = rm.GetString("Create Backup");
        m_cmdPackUpAndGo.ToolTip = rm.GetString("Prepare Subscriptions for use in another System. Export them on a host system and Import them on the target system.");
        format = rm.GetString("Modified: {0}");
        m_cmdHistory.ToolTip = rm.GetString("View History of DECT Access Points Status") + "\n" + General.Format(format, Data.Instance().GetHistoryChangedTime());
        
        // Each icon copies its link's tooltip, so hovering either one shows the same text.
        m_imgSubscriptions.ToolTip = m_cmdSubscriptions.ToolTip;
        m_imgRadios.ToolTip = m_cmdRadios.ToolTip;
        m_imgLicences.ToolTip = m_cmdLicences.ToolTip;
        m_imgAddRange.ToolTip = m_cmdAddRange.ToolTip;
        m_imgBackup.ToolTip = m_cmdBackup.ToolTip;
        m_imgHistory.ToolTip = m_cmdHistory.ToolTip;
        m_imgPackUpAndGo.ToolTip = m_cmdPackUpAndGo.ToolTip;
        
        m_txtArchive.Text = rm.GetString("Get Archive");
        m_cmdGetArchive.ToolTip = rm.GetString("Get archive file");
        m_imgArchive.ToolTip = m_cmdGetArchive.ToolTip;

        m_cmdHandsetFirmwareUpdate.ToolTip = rm.GetString("Manage handset firmware");
        m_txtHandsetFirmwareUpdateString.Text = rm.GetString("Handset Firmware Update");
        m_imgHandsetFirmwareUpdate.ImageUrl = "images\\16t-Subscriptions.gif";
        m_imgHandsetFirmwareUpdate.ToolTip = m_cmdHandsetFirmwareUpdate.ToolTip;

        // These texts are fixed English strings and are not passed through rm.
        this.m_cmdPingError.ToolTip = "View multicast problem(s)";
        this.m_txtPingError.Text = "View multicast problem(s)";
        this.m_imgPingError.ImageUrl = "images\\16t-DAP-Status-Error.gif";
        this.m_imgPingError.ToolTip = this.m_cmdPingError.ToolTip;

        this.m_cmdPerformance.ToolTip = "Go to Performance Manager";
        this.m_txtPerformance.Text = "Performance Manager";
        this.m_imgPerformance.ImageUrl = "images\\16t-Dect-Access-Points.gif";
        this.m_imgPerformance.ToolTip = this.m_cmdPerformance.ToolTip;
        
        m_MainMenuHeader.Rows[0].Cells[0].Text = rm.GetString("Main");
    }
    
    private void m_cmdBackup_Command(object sender, CommandEventArgs e) {
        // "hh" gives 12-hour hours, unlike the 24-hour "HH" used for Get Archive names.
        string archname = Data.Instance().GetSystemName() + "_" + System.DateTime.Now.ToString("yyMMdd_hhmm", CultureInfo.InvariantCulture) + ".zip";
        string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");
        string tmpfile = Path.Combine(folder, archname);
        // CreateDirectory does nothing when the folder already exists, so no existence check is
        // needed.
        Directory.CreateDirectory(folder);
        Backup.Create(tmpfile);
        Response.ContentType = "binary/octet-stream";
        Response.AddHeader("Content-Disposition", "attachment; filename=" + archname);
        Response.WriteFile(tmpfile);
        // Response.End stops page processing after the file has been written to the response.
        Response.End();
    }
}
}
