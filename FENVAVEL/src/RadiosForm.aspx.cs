/*
 * Shows the DECT access points from the shared data set in a paged, sortable grid, filtered by
 * branch office. Users select rows, including shift-click ranges, and reboot, delete, import RPNs,
 * open a row's address or set channel counts. A row can also be edited in place, with a check of
 * channel counts against the two-channel upgrade licences. Page_Load must run before any handler:
 * it loads the session's management objects, resource manager, data view, sort and filter. Sort,
 * branch office, page, first selected row, edited RPN and refresh interval are kept in Session
 * between postbacks. GPS data is shown in dual band mode.
 */
using System;
using System.Text;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Data;
using System.Drawing;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Configuration;

namespace FENVAVEL
{
	public class RadiosForm : System.Web.UI.Page
  {
    /// <summary>
    /// Chooses the compass letters FormatCoordinate appends: N/S for latitude, E/W for longitude.
    /// </summary>
    private enum CoordinateType { Longitude, Latitude };
    /// <summary>
    /// Session key that holds the RPN of the row being edited; Update passes it as the radio's
    /// current RPN.
    /// </summary>
    private const string CURRENT_RADIO = "CurrentRadio";
    /// <summary>
    /// Cell indices into the grid's columns; they must match the column order of the grid markup.
    /// </summary>
    private const int COLUMN_RPN = 0;
    private const int COLUMN_STATUS = 1;
    private const int COLUMN_IP = 2;
    private const int COLUMN_MAC = 3;
    private const int COLUMN_PACKAGE = 4;
    private const int COLUMN_NOFCHANNELS = 5;
    private const int COLUMN_NOFHANDSETS = 6;
    private const int COLUMN_COMMENT = 7;
    private const int COLUMN_SELECT = 8;
    private const int COLUMN_EDIT = 9;
    private const int COLUMN_OLDRPN = 10;
    private const int COLUMN_NOFRADIOCHANNELS = 11;
    /// <summary>
    /// RPNs are shown and entered in hexadecimal, so text is parsed with base 16, e.g. "01A" gives
    /// 26.
    /// </summary>
    private const int RPN_BASE = 0x10;
    /// <summary>
    /// Formats an RPN as three uppercase hex digits, e.g. 26 becomes "01A"; this matches the edit
    /// box's MaxLength of 3.
    /// </summary>
    private const string RPNSPECIFIER = "{0:X3}";

    /// <summary>
    /// Static GPS values set by DisplayGpsData and read by m_cmdGpsPosition_Click; DisplayGpsData
    /// resets them to sentinels on each call.
    /// </summary>
    private static string gpsID;
    private static double m_latitude;
    private static double m_longitude;
    private static DateTime m_timeStamp;

		protected System.Data.DataView m_RadioView;
    protected DectDataSet m_DectDataSet;
    protected RadioManagement m_RadioManagement;
    protected DectManagement m_DectManagement;
    protected Diag m_Diag;
    protected ResourceManager m_rm;

    protected DataGrid m_DataGrid;
    protected Label m_lblTitle;
    protected Panel m_MenuPanel;
    protected Panel m_MainMenuPanel;
    protected HtmlGenericControl m_RadioMenuPanel;
    protected LinkButton m_cmdReboot;
    protected System.Web.UI.WebControls.Image m_imgReboot;
    protected Literal m_txtReboot;
    protected LinkButton m_cmdRebootAll;
    protected System.Web.UI.WebControls.Image m_imgRebootAll;
    protected Literal m_txtRebootAll;
    protected LinkButton m_cmdRemove;
    protected System.Web.UI.WebControls.Image m_imgRemove;
    protected LinkButton m_cmdSetNrChannels;
    protected Literal m_txtRemove;
    protected LinkButton m_cmdImportRPNs;
    protected System.Web.UI.WebControls.Image m_imgImportRPNs;
    protected Literal m_txtImportRPNs;
    protected LinkButton m_cmdConnect;
    protected System.Web.UI.WebControls.Image m_imgSetNrChannels;
    protected System.Web.UI.WebControls.Image Image1;
    protected Literal m_txtConnect;
    protected Table m_RadioMenuHeader;
    protected HtmlGenericControl m_GpsPanel;
    protected Label m_lblGpsFrequency;
    protected TextBox m_txtGpsFrequency;
    protected Label m_lblGpsId;
    protected TextBox m_txtGpsId;
    protected Label m_lblLatitude;
    protected TextBox m_txtLatitude;
    protected Label m_lblLongitude;
    protected TextBox m_txtLongitude;
    protected Label m_lblTimeStamp;
    protected TextBox m_txtTimeStamp;
    protected LinkButton m_cmdGpsPosition;
    protected Literal m_txtGpsPosition;
    protected Table m_GpsMenuHeader;
    protected Label m_lblStatus;
    protected HtmlInputHidden m_txtHiddenScrollPos;
    protected System.Web.UI.WebControls.Image m_imgTitle;
    protected Literal m_txtSetNrChannels;
    protected HtmlInputHidden m_hiddenKey;
    protected DropDownList m_DropDownListBO;
    protected HtmlInputHidden txtSelectNofChannels;
    protected Label m_lblBO;

    /**************************************************************************
	   * Initialize Component
	   **************************************************************************/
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
      this.m_RadioView = new System.Data.DataView();
      this.m_DectDataSet = new FENVAVEL.DectDataSet();
      ((System.ComponentModel.ISupportInitialize)(this.m_RadioView)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_DectDataSet)).BeginInit();
      this.m_DataGrid.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.m_DataGrid_PageIndexChanged);
      this.m_DataGrid.CancelCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.m_DataGrid_CancelCommand);
      this.m_DataGrid.EditCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.DataGrid_EditCommand);
      this.m_DataGrid.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.DataGrid_SortCommand);
      this.m_DataGrid.UpdateCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.m_DataGrid_UpdateCommand);
      this.m_DataGrid.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.DataGrid_ItemDataBound);
      this.m_cmdReboot.Command += new System.Web.UI.WebControls.CommandEventHandler(this.m_cmdReboot_Command);
      this.m_cmdRebootAll.Command += new System.Web.UI.WebControls.CommandEventHandler(this.m_cmdRebootAll_Command);
      this.m_cmdRemove.Command += new System.Web.UI.WebControls.CommandEventHandler(this.m_cmdRemove_Command);
      this.m_cmdSetNrChannels.Command += new System.Web.UI.WebControls.CommandEventHandler(this.m_cmdSetNofChannels_Command);
      this.m_cmdImportRPNs.Command += new System.Web.UI.WebControls.CommandEventHandler(this.m_cmdImportRPNs_Command);
      this.m_cmdConnect.Command += new System.Web.UI.WebControls.CommandEventHandler(this.m_cmdConnect_Command);
      // 
      // m_DectDataSet
      // 
      this.m_DectDataSet.DataSetName = "DectDataSet";
      this.m_DectDataSet.Locale = new System.Globalization.CultureInfo("en-US");
      this.ID = "MainForm";
      ((System.ComponentModel.ISupportInitialize)(this.m_RadioView)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_DectDataSet)).EndInit();

    }
		#endregion

    /// <summary>
    /// Adds client-side confirmations: returning false from window.confirm cancels the postback, so
    /// the server handler never runs when the user declines.
    /// </summary>
    public void AddConfirmMessageBoxes()
    {
      this.m_cmdReboot.Attributes.Add("onclick", "return window.confirm(\"" + m_rm.GetString("Do you really want to reboot the selected DECT Access Point(s) ?") +"\")");
      this.m_cmdRemove.Attributes.Add("onclick", "return window.confirm(\"" + m_rm.GetString("Do you really want to delete the selected DECT Access Point(s) ?") +"\")");
      this.m_cmdRebootAll.Attributes.Add("onclick", "return window.confirm(\"" + m_rm.GetString("Do you really want to reboot all DECT Access Points ?") +"\")");
      // showModalDialog returns the chosen channel count, which is copied into the hidden field
      // before the postback. A cancelled dialog returns null and sets the field to -1.
      this.m_cmdSetNrChannels.Attributes.Add("onclick",
      "var strReturn; " +
       "var xPos=event.screenX; var yPos=event.screenY; " +
      "strReturn=window.showModalDialog(" + 
      "'SelectNofChannels.aspx'," +
      "null," +
      "'dialogLeft:' + xPos + ';dialogTop:' + yPos + " +
      "';center:no;resizable:no;dialogWidth:280px;dialogHeight:160px" +
      ",dialogHide:true;help:no;scroll:no;status:no;');" +
      "document.getElementById('txtSelectNofChannels').value=(strReturn != null) ? strReturn : '-1';");
      // Import only needs a yes/no confirmation; the import itself runs on the server in
      // m_cmdImportRPNs_Command.
      m_cmdImportRPNs.Attributes.Add("onclick", "return window.confirm(\"" + m_rm.GetString("Do you really want to import the file with RPNs?") + "\")");
    }

    /// <summary>
    /// Sets every visible caption from the resource manager, so Page_Load calls it on each request,
    /// after m_rm has been read from the session.
    /// </summary>
    public void TranslateUI()
    {
      // Translate header
      m_lblTitle.Text = m_rm.GetString("DECT Access Points");
      // The menu header repeats the translated page title, so the title must be set first.
      m_RadioMenuHeader.Rows[0].Cells[0].Text = m_lblTitle.Text;

      // Translate caption of buttons
      this.m_txtRebootAll.Text = m_rm.GetString("Reboot All");
      this.m_txtReboot.Text = m_rm.GetString("Reboot");
      this.m_txtRemove.Text = m_rm.GetString("Delete");
      m_txtSetNrChannels.Text = m_rm.GetString("Set number of channels");
      // Translate tool tips
      this.m_DataGrid.ToolTip = m_rm.GetString("Select DECT Access Point");
      this.m_cmdReboot.ToolTip = m_rm.GetString("Reboot Selected DECT Access Points");
      this.m_cmdRebootAll.ToolTip = m_rm.GetString("Reboot All DECT Access Points");
      this.m_cmdRemove.ToolTip = m_rm.GetString("Delete Selected DECT Access Points");
      this.m_cmdSetNrChannels.ToolTip = m_rm.GetString("Set number of channels for selected DECT Access Points");
      // Translate tool tips on images
      this.m_imgReboot.ToolTip = m_cmdReboot.ToolTip;
      this.m_imgRebootAll.ToolTip = m_cmdRebootAll.ToolTip;
      this.m_imgRemove.ToolTip = m_cmdRemove.ToolTip;
      this.m_imgSetNrChannels.ToolTip = m_cmdSetNrChannels.ToolTip;
      // Translate headers in data grid
      this.m_DataGrid.Columns[COLUMN_RPN].HeaderText = m_rm.GetString("RPN");
      this.m_DataGrid.Columns[COLUMN_STATUS].HeaderText = m_rm.GetString("Working");
      this.m_DataGrid.Columns[COLUMN_IP].HeaderText = m_rm.GetString("IP Address");
      this.m_DataGrid.Columns[COLUMN_MAC].HeaderText = m_rm.GetString("MAC Address");
      this.m_DataGrid.Columns[COLUMN_PACKAGE].HeaderText = m_rm.GetString("Package ID");
      this.m_DataGrid.Columns[COLUMN_COMMENT].HeaderText = m_rm.GetString("Comment");
      this.m_DataGrid.Columns[COLUMN_NOFCHANNELS].HeaderText = m_rm.GetString("Number of channels");
      this.m_DataGrid.Columns[COLUMN_NOFHANDSETS].HeaderText = m_rm.GetString("Number of handsets");
      EditCommandColumn editCommandColumn;
      // The edit column is an EditCommandColumn, so its Edit, OK and Cancel link texts are
      // translated separately from the header texts.
      editCommandColumn = (EditCommandColumn)this.m_DataGrid.Columns[COLUMN_EDIT];
      editCommandColumn.EditText = m_rm.GetString("Edit");
      editCommandColumn.UpdateText = m_rm.GetString("OK");
      editCommandColumn.CancelText = m_rm.GetString("Cancel");
      this.m_cmdImportRPNs.ToolTip = m_rm.GetString("Import the RPNs from an exported Location Builder file");
      this.m_txtImportRPNs.Text = m_rm.GetString("Import RPNs");
      this.m_imgImportRPNs.ToolTip = m_cmdImportRPNs.ToolTip;
      this.m_txtConnect.Text = "Connect to DAP";

      m_lblBO.Text = m_rm.GetString("Branch Office:");

      m_GpsMenuHeader.Rows[0].Cells[0].Text = m_rm.GetString("GPS Information");
      m_lblGpsFrequency.Text = m_rm.GetString("Frequency:");
      m_lblGpsId.Text = m_rm.GetString("GPS ID:");
      m_lblLatitude.Text = m_rm.GetString("Latitude:");
      m_lblLongitude.Text = m_rm.GetString("Longitude:");
      m_lblTimeStamp.Text = m_rm.GetString("Timestamp:");
      m_cmdGpsPosition.Text = m_rm.GetString("Show current position");
      m_cmdGpsPosition.ToolTip = m_rm.GetString("Open a new browser window and show current position in Google Maps");
    }

    /// <summary>
    /// Shows the status text kept by RadioManagement, or a usage hint when that text is empty.
    /// </summary>
    public void UpdateStatus()
    {
      if (!IsPostBack)
      {
        // On a first load the stored status is cleared, so a message from an earlier visit is not
        // shown again.
        m_RadioManagement.SetStatusText(string.Empty);
      }

      this.m_lblStatus.Text = m_RadioManagement.GetTranslatedStatusText(m_rm);

      if (this.m_lblStatus.Text.Length == 0)
        this.m_lblStatus.Text = m_rm.GetString("Select a DECT Access Point and click on a task. Shift+Click to select a range.");
    }

    /**************************************************************************
     * Initiate frame
     **************************************************************************/
    protected void Page_Load(object sender, System.EventArgs e)
    {
      // Marks the session's current page type as the access point page.
      Session["PageType"] = "DAP";

      m_Diag = Global.GetDiag();
      m_Diag.Trace(0,
        String.Format(CultureInfo.InvariantCulture, "RadiosForm.Page_Load, ThreadID:{0}, IsPostBack:{1}, ScrollPos:{2}",
        System.Threading.Thread.CurrentThread.ManagedThreadId, 
        this.IsPostBack, m_txtHiddenScrollPos.Value));

      // Session objects and the shared data set are read under a lock on the Data type, so this
      // setup does not interleave with other code that locks the same type.
      lock (typeof(Data))
      {
        m_RadioManagement = (RadioManagement)Session["RadioManagement"];
        m_DectManagement = (DectManagement)Session["DectManagement"];
        m_rm = (ResourceManager)Session["ResourceManager"];
        // The thread culture follows the browser's first preferred language. If the browser sends
        // no languages or an unknown one, the current culture is kept.
        CultureInfo culture = Global.UserCulture(Request);
        Thread.CurrentThread.CurrentCulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;
        m_DectDataSet = Data.Instance().GetDataSet();
        // The view is rebuilt on each request; sort and filter come from the session so they
        // survive postbacks.
        m_RadioView.Table = m_DectDataSet.Radio;
        m_RadioView.Sort = (string)Session["SortRadios"];
        m_RadioView.RowFilter = RadioCollection.GetRadioViewFilter(Session["SelectedBranchOffice"].ToString());

      }

      m_MainMenuPanel.Style["Height"] = Data.Instance().CalculateMainMenuHeight();

      // This is the first time this page is loaded
      if (!IsPostBack)
      {
        // Set Backcolor to selected items in data grid
        m_DataGrid.SelectedItemStyle.BackColor = Global.m_SelectedItemStyleBackColor;
        m_DataGrid.SelectedItemStyle.ForeColor = Global.m_SelectedItemStyleForeColor;
        m_DataGrid.EditItemStyle.BackColor = m_DataGrid.SelectedItemStyle.BackColor;
        m_DataGrid.EditItemStyle.ForeColor = m_DataGrid.SelectedItemStyle.ForeColor;
        // Initiate selected index and edit index to none
        m_DataGrid.SelectedIndex = -1;
        m_DataGrid.EditItemIndex = -1;
        Session["SelectedFirstRadio"] = -1;
        Session["SelectedPage"] = 0;

        // The list holds "All" and then one "name  (IP)" entry per subnet; the stored branch
        // office value is then selected.
        m_DropDownListBO.Items.Add(new ListItem(m_rm.GetString("All"), "All"));
        ArrayList subnets = BOAdm.Instance().GetSubnets;
        foreach (Subnet subnet in subnets)
        {
          string tmp =String.Format(CultureInfo.InvariantCulture, "{0}  ({1})", subnet.SubnetName, subnet.SubnetIP);
          m_DropDownListBO.Items.Add(new ListItem(tmp, tmp));
        }
        m_DropDownListBO.ClearSelection();
        m_DropDownListBO.Items.FindByValue(Session["SelectedBranchOffice"].ToString()).Selected = true;
      }
      // Translate the user interface
      TranslateUI();

      // Page size comes from the session, so it must be set before UpdateDataGrid binds.
      this.m_DataGrid.PageSize = Convert.ToInt32(Session["DataGrid_PageSize"]);

      // On postbacks the grid is rebound only when Session["AnyChanges"] is set; otherwise the
      // rows kept from the previous request are used.
      if (!IsPostBack || (bool)Session["AnyChanges"])
      {
        UpdateDataGrid();
        Session["RefreshInterval"] = 15000 ;// max refresh interval is 15 seconds
        Session["AnyChanges"] = false;
      }
      UpdateStatus();
      AddConfirmMessageBoxes();
      // Without a licence requirement the bulk channel command is hidden; ShowOrHideMenuOptions
      // then sets its visibility again from the same flag.
      if (!Data.Instance().LicenseRequired)
        DenyChangeNoOfChannels();
      ShowOrHideMenuOptions();

      // The GPS panel is shown and filled only in dual band mode; otherwise both display and
      // visibility hide it.
      if (m_DectManagement.GetDualBandMode())
      {
        m_GpsPanel.Style["Display"] = "inline";
        m_GpsPanel.Style["Visibility"] = "visible";
        DisplayGpsData();
      }
      else
      {
        m_GpsPanel.Style["Display"] = "none";
        m_GpsPanel.Style["Visibility"] = "hidden";
      }
    }

    /// <summary>
    /// Registers each row's "UniqueID:_ctl0" control and the GPS panel for event validation.
    /// Postbacks started by the row onclick script set in DataGrid_ItemDataBound then pass
    /// validation.
    /// </summary>
    protected override void Render(HtmlTextWriter writer)
    {
      foreach (DataGridItem dgi in this.m_DataGrid.Items)
      {
        this.ClientScript.RegisterForEventValidation( String.Format(CultureInfo.InvariantCulture,"{0}:_ctl0",dgi.UniqueID) );
      }
      this.ClientScript.RegisterForEventValidation(this.m_GpsPanel.UniqueID.ToString());
      base.Render(writer);
    }

    /// <summary>
    /// Edit buttons and a second click on an already selected row both go through Edit.
    /// </summary>
    private void DataGrid_EditCommand(Object source, DataGridCommandEventArgs e)
    {
      Edit(e.Item);
    }

    /// <summary>
    /// Handles a row click. Clicking the selected row again starts editing. If another row is being
    /// edited, that edit is saved first; if the save fails, the selection goes back to the edited
    /// row.
    /// </summary>
    protected void m_DataGrid_SelectedIndexChanged(Object sender, EventArgs e)
    {
      if ((int)Session["SelectedRadio"] == m_DataGrid.SelectedIndex)
      {
        Edit(m_DataGrid.Items[m_DataGrid.SelectedIndex]);
      }
      if (m_DataGrid.EditItemIndex != -1 && m_DataGrid.SelectedIndex != m_DataGrid.EditItemIndex)
        if (!Update(m_DataGrid.Items[m_DataGrid.EditItemIndex]))
          m_DataGrid.SelectedIndex = m_DataGrid.EditItemIndex;

      Session["SelectedRadio"] = m_DataGrid.SelectedIndex;
      int first, last;
      last = m_DataGrid.SelectedIndex;
      // The row onclick script sets m_hiddenKey to "S" when Shift is held. Example: row 2 was
      // clicked before and row 5 is shift-clicked, so rows 2 to 5 are selected and n is 4.
      if (m_hiddenKey.Value == "S")
      {
        first = (int)Session["SelectedFirstRadio"];
      }
      else
      {
        first = m_DataGrid.SelectedIndex;
        // A plain click starts a new range, so its row is stored as the anchor for a later
        // shift-click.
        Session["SelectedFirstRadio"] = first;
      }
      if (first > last) { int tmp = first; first = last; last = tmp; }
      m_Diag.Trace(0, "RadiosForm.Select, item:" + m_DataGrid.SelectedIndex + ", First:" + first + ", Last:" + last);

      // Counts the highlighted rows while marking them, for the singular or plural status text.
      int n = 0;
      // Get all items in data grid and search for those 
      // which shall be hightlighted
      foreach (DataGridItem item in m_DataGrid.Items)
      {
        if (HighlightSelectedItem(item, first, last))
          n++;
      }

      string s;
      if (n == 1)
      {
        s = "{0} DECT Access Point Selected";
      }
      else
      {
        s = "{0} DECT Access Points Selected";
      }

      this.m_lblStatus.Text = Translation.Translate( m_rm, s, n);
    }


    /// <summary>
    /// A new branch office changes the row filter and resets to page 0, since the old page index
    /// may not exist in the smaller set.
    /// </summary>
    protected void m_DropDownListBO_SelectedIndexChanged(object sender, EventArgs e)
    {
      Session["SelectedBranchOffice"] = this.m_DropDownListBO.SelectedValue;
      m_RadioView.RowFilter = RadioCollection.GetRadioViewFilter(Session["SelectedBranchOffice"].ToString());
      m_DataGrid.CurrentPageIndex = 0;
      Session["SelectedPage"] = 0;
      UpdateDataGrid();
    }

    /// <summary>
    /// Will be called called for each row written in DataGrid
    /// </summary>
    private void DataGrid_ItemDataBound(Object sender, DataGridItemEventArgs e)
    {
      // Translate header in data grid
      if (e.Item.ItemType == ListItemType.Header)
      {
        e.Item.ToolTip = m_rm.GetString("Sort");
        return;
      }
      // Check that eventarg contains a row for a radio
      // Argument can also be a row for paging or header
      if (e.Item.ItemType == ListItemType.Pager ||
        e.Item.ItemType == ListItemType.Header ||
        e.Item.ItemType == ListItemType.Footer)
        return;

      // Get a reference for the radio received
      Radio sel = new Radio(((DectDataSet.RadioRow)((DataRowView)e.Item.DataItem).Row));

      // Check if radio not found at last required status request
      bool required = sel.GetRequiredStatus();

      // Check if radio not found on Description Discovery
      bool status = sel.GetStatus();

      // Check if radio found on Descr Discovery
      e.Item.Cells[COLUMN_STATUS].Text = (status ? m_rm.GetString("Yes") : m_rm.GetString("No"));

      // An access point whose status is false shows "No" in orange.
      if (!status)
      {
        e.Item.Cells[COLUMN_STATUS].ForeColor = Color.White;
        e.Item.Cells[COLUMN_STATUS].BackColor = Color.FromArgb(0xff, 0x99, 0x66);
      }

      // If row marked for deletion
      if (!required)
      {
        e.Item.Cells[COLUMN_STATUS].ForeColor = Color.White;
        e.Item.Cells[COLUMN_STATUS].BackColor = Color.Navy;
        e.Item.Cells[COLUMN_STATUS].Text = m_rm.GetString("Deleting...");
      }

      int nofChannels = sel.GetNofChannels();
      // A channel count of 0 is highlighted in orange.
      if (nofChannels == 0)
      {
        e.Item.Cells[COLUMN_NOFCHANNELS].ForeColor = Color.White;
        e.Item.Cells[COLUMN_NOFCHANNELS].BackColor = Color.FromArgb(0xff, 0x99, 0x66);
      }

      // If row is not used for editing, add eventhandler to pic link button *******************
      if (e.Item.ItemIndex != m_DataGrid.EditItemIndex)
      {
        // Add event hendler which will call Select when pic link button pushed
        LinkButton cl = (LinkButton)e.Item.Cells[COLUMN_SELECT].Controls[0];
        // Clicking anywhere in the row posts back through the row's select link button. First
        // m_hiddenKey is set to "S" if Shift is held, so the server can extend the selection to a
        // range.
        e.Item.Attributes["onclick"] = "m_hiddenKey.value=(window.event.shiftKey)? 'S':''; " + ClientScript.GetPostBackClientHyperlink(cl, "" );
      }

      // Read-only rows show labels; the remaining row type, the edit row, gets an RPN text box
      // instead.
      if (e.Item.ItemType == ListItemType.AlternatingItem |
        e.Item.ItemType == ListItemType.Item |
        e.Item.ItemType == ListItemType.SelectedItem)
      {
        string s = e.Item.Cells[COLUMN_PACKAGE].Text;

        Label lblx = ((Label)e.Item.FindControl("lblNofChannels"));
        // Package IDs beginning with "4900" always show 4 channels; other packages show the count
        // from the hidden radio channel column.
        lblx.Text = "4";
        if (!s.StartsWith("4900", StringComparison.InvariantCultureIgnoreCase))
        {
          lblx.Text = e.Item.Cells[(int)COLUMN_NOFRADIOCHANNELS].Text;
        }

        Label lbly = ((Label)e.Item.FindControl("lblRPN"));
        lbly.Text = DataBinder.Eval(e.Item.DataItem, "RPN", RPNSPECIFIER);
      }
      else
      {
        TextBox tb = ((TextBox)e.Item.FindControl("editRPN"));
        tb.MaxLength = 3;
        tb.Text = DataBinder.Eval(e.Item.DataItem, "RPN", RPNSPECIFIER);
      }
      // The range runs from the stored anchor row to the selected row, the same range that
      // m_DataGrid_SelectedIndexChanged highlights.
      HighlightSelectedItem(e.Item, (int)Session["SelectedFirstRadio"], this.m_DataGrid.SelectedIndex);

    }

    /// <summary>
    /// Cancelling ends edit mode without saving and restores the normal refresh interval.
    /// </summary>
    private void m_DataGrid_CancelCommand(Object source, DataGridCommandEventArgs e)
    {
      m_Diag.Trace(0, "RadiosForm.Cancel");
      m_DataGrid.EditItemIndex = -1;
      UpdateDataGrid();
      Session["RefreshInterval"] = 15000 ;// max refresh interval is 15 seconds
    }


    /// <summary>
    /// Changing page drops the selection and any edit, because row indices refer to the old page.
    /// The new page index is stored in the session so UpdateDataGrid can restore it.
    /// </summary>
    private void m_DataGrid_PageIndexChanged(Object source, DataGridPageChangedEventArgs e)
    {
      m_DataGrid.SelectedIndex = -1;
      m_DataGrid.EditItemIndex = -1;
      Session["SelectedFirstRadio"] = -1;
      Session["SelectedPage"] = m_DataGrid.CurrentPageIndex = e.NewPageIndex;
      UpdateDataGrid();
    }

    private void m_DataGrid_UpdateCommand(Object source, DataGridCommandEventArgs e)
    {
      Update(e.Item);
    }


    /// <summary>
    /// Clicking a column header sorts by it ascending; clicking it again while sorted ascending
    /// switches to descending. Sorting is ignored while a row is being edited.
    /// </summary>
    private void DataGrid_SortCommand(Object source, DataGridSortCommandEventArgs e)
    {
      m_Diag.Trace(0, "RadiosForm.Sort:" + e.SortExpression);
      if ( m_RadioView == null || m_RadioView.Table == null || m_DataGrid.EditItemIndex != -1)
      {
        return;
      }
      if (m_RadioView.Sort == e.SortExpression + " ASC")
      {
        m_RadioView.Sort = e.SortExpression + " DESC";
      }
      else
      {
        m_RadioView.Sort = e.SortExpression + " ASC";
      }
      // Stored so Page_Load can apply the same sort on later requests.
      Session["SortRadios"] = m_RadioView.Sort;
      UpdateDataGrid();
    }
    //Bulk edit
    private void m_cmdSetNofChannels_Command(Object sender, CommandEventArgs e)
    {
      // The dialog script puts -1 in the hidden field when cancelled, so -1 means do nothing.
      if (int.Parse(this.txtSelectNofChannels.Value) !=-1)
      {
        m_Diag.Trace(0, "RadiosForm.SetNofChannels");
        // Get number of channels selected
        int nNofChannels = int.Parse(txtSelectNofChannels.Value);
        // Abort if at least one radio is not selected
        if (!IsSelectionValid())
          return;

        // Abort if in edit state 
        if (IsEditing())
          return;

        // The licence check covers the whole page with the new count applied to the selected rows;
        // it is done before any radio is changed.
        if (!IsLicencingOK(nNofChannels))
          return;

        // Loop through all rows and check which are marked as selected
        foreach (DataGridItem item in this.m_DataGrid.Items)
        {
          // If item is marked as selected
          if ((((Label)item.FindControl("lblSelected")).Text == "Y") || (item.ItemIndex == this.m_DataGrid.SelectedIndex))
          {
            // Get value of item for RPN, comment and package prefix
            // New values will bescanned from item if user changed this value
            // during the session
            int rpn = Convert.ToInt32(((Label)item.FindControl("lblRPN")).Text,RPN_BASE);
            string comment = ((Label)item.FindControl("lblComment")).Text;
            string sPackageID = item.Cells[COLUMN_PACKAGE].Text;
           
            // Packages beginning with "4900" are skipped; the RPN is passed as both old and new
            // value, so only the channel count changes.
            if (!sPackageID.StartsWith("4900", StringComparison.InvariantCultureIgnoreCase))
            {
              m_RadioManagement.Update(rpn, rpn, comment, nNofChannels);
            }

          }
        }


        UpdateDataGrid();
        UpdateStatus();
      }
    }

    /// <summary>
    /// Runs the RPN import and shows its result as status text; the grid is not rebound here.
    /// </summary>
    private void m_cmdImportRPNs_Command(Object sender, CommandEventArgs e)
    {
      m_Diag.Trace(0, "RadiosForm.ImportRPNs");
      this.m_RadioManagement.ImportRPNs();
      UpdateStatus();
    }

    private void m_cmdRebootAll_Command(Object sender, CommandEventArgs e)
    {
      m_Diag.Trace(0, "RadiosForm.RebootAll");
      // Sets the flag to true before rebooting all; m_cmdReboot_Command sets it to false.
      this.m_RadioManagement.RebootAllBranchOfficeDAPs = true;
      // With a branch office filter, all radios in the filtered view are rebooted one by one.
      // With "All", RebootAll is used instead.
      if (Session["SelectedBranchOffice"].ToString().Equals("All", StringComparison.InvariantCultureIgnoreCase))
      {
        this.m_RadioManagement.RebootAll();
      }
      else
      {
        int rpn;
        // Iterates the filtered view rather than the grid, so rows on other pages of the selected
        // branch office are rebooted too.
        foreach (DataRowView row in this.m_RadioView)
        {
          rpn = Convert.ToInt32(row["RPN"]);
          this.m_RadioManagement.Reboot(rpn);
        }
      }
      UpdateStatus();
    }

    private void m_cmdReboot_Command(Object sender, CommandEventArgs e)
    {
      m_Diag.Trace(0, "RadiosForm.Reboot");

      // Abort if at least one radio is not selected
      if (!IsSelectionValid())
        return;

      // Abort if in edit state 
      if (IsEditing())
        return;

      // A selective reboot sets the branch office flag to false.
      this.m_RadioManagement.RebootAllBranchOfficeDAPs = false;
      // Loop through all rows and check which are marked as selected
      int rpn;
      foreach (DataGridItem item in this.m_DataGrid.Items)
      {
        // If item is marked as selected
        if ( ((Label)item.FindControl("lblSelected")).Text == "Y" || item.ItemIndex == this.m_DataGrid.SelectedIndex)
        {
          // The label holds the RPN in hex, so it is parsed with base 16.
          rpn = Convert.ToInt32(((Label)item.FindControl("lblRPN")).Text, RPN_BASE);
          this.m_RadioManagement.Reboot(rpn);
        }

      }
      // Make the data grid be bound up with values from the data base
      UpdateDataGrid();
      UpdateStatus();
    }

    private void m_cmdRemove_Command(Object sender, CommandEventArgs e)
    {
      m_Diag.Trace(0, "RadiosForm.Remove");

      // Abort if at least one radio is not selected
      if (!IsSelectionValid())
        return;

      // Abort if in edit state 
      if (IsEditing())
        return;

      // Loop through all rows and check which are marked as selected
      int rpn;
      foreach (DataGridItem item in this.m_DataGrid.Items)
      {
        // If item is marked as selected
        if ( ((Label)item.FindControl("lblSelected")).Text == "Y" || item.ItemIndex == this.m_DataGrid.SelectedIndex)
        {
          // Each selected row's RPN is removed; the grid is rebound afterwards so removed rows
          // disappear.
          rpn = Convert.ToInt32(((Label)item.FindControl("lblRPN")).Text, RPN_BASE);
          this.m_RadioManagement.Remove(rpn);
        }        
      }
      // Make the data grid be bound up with values from the data base
      UpdateDataGrid();
      UpdateStatus();
    }

    /// <summary>
    /// Opens the IP address of the first selected row in a new browser window. It does this by
    /// writing a window.open script into the response.
    /// </summary>
    private void m_cmdConnect_Command(Object sender, CommandEventArgs e)
    {
      string ip = string.Empty;
      if (!IsSelectionValid())
        return;

      if (IsEditing())
        return;

      foreach (DataGridItem item in this.m_DataGrid.Items)
      {
        // The loop stops at the first match, so only one address is opened even when a range is
        // selected.
        if (((Label)item.FindControl("lblSelected")).Text.Equals("Y", StringComparison.InvariantCultureIgnoreCase) || item.ItemIndex == this.m_DataGrid.SelectedIndex)
        {
          ip = item.Cells[COLUMN_IP].Text;
          break;
        }
      }
      if (ip.Length > 0)
      {
        Response.Write(String.Format(CultureInfo.InvariantCulture,"<script type='text/javascript'>res=window.open('http://{0}');</script>", ip));
      }
    }

    /// <summary>
    /// Counts the upgrade licences the page's access points need and compares them with the
    /// available number. Packages beginning with "4900" are not counted. Each counted row needs
    /// (channels - 2) / 2 with integer division, so 2 channels need 0, 4 need 1 and 8 need 3.
    /// Selected rows use the proposed count, the other rows their current count.
    /// </summary>
    private bool IsLicencingOK(int nofChannels)
    {
      int count = 0;
      string s;
      foreach (DataGridItem item in this.m_DataGrid.Items)
      {
        s = item.Cells[COLUMN_PACKAGE].Text;
        if (!s.StartsWith("4900", StringComparison.InvariantCultureIgnoreCase))
        {
          if (((Label)item.FindControl("lblSelected")).Text == "Y" || item.ItemIndex == this.m_DataGrid.SelectedIndex)
          {
            count += (nofChannels - 2) / 2;
          }
          else
          {
            count += (Int32.Parse(item.Cells[(int)COLUMN_NOFRADIOCHANNELS].Text) - 2) / 2;
          }
        }
      }
      // Example: needs of 3 and 1 give a count of 4; with 3 licences available, overdraw is 1, a
      // message is shown and false is returned.
      int overdraw = count - m_DectManagement.GetNum2ChanUpLicences();
      if (overdraw > 0)
      {
        m_lblStatus.Text = Translation.Translate(m_rm, "Number of 2 channel upgrade licences exceeded by {0}", overdraw);
        return false;
      }
      return true;
    }


    /// <summary>
    /// Puts a row into edit mode. It returns false without changes if another row is already being
    /// edited.
    /// </summary>
    private bool Edit(DataGridItem item)
    {
      m_Diag.Trace(0, "RadiosForm.Edit, item:" + m_DataGrid.EditItemIndex);
      // Abort if already in edit state 
      if (IsEditing())
        return false;

      // Converts the row's position on the page to a position in the whole view. Example: page
      // size 20, page index 2 and item 3 give view row 43, whose first column is read as the RPN.
      int index = m_DataGrid.PageSize * m_DataGrid.CurrentPageIndex + item.ItemIndex;

      int rpn = Convert.ToInt32(m_RadioView[index][0]);
      // Keeps the RPN from before the edit, so Update can tell RadioManagement which radio to
      // change even when the RPN is edited.
      Session[CURRENT_RADIO] = rpn;
      m_DataGrid.SelectedIndex = item.ItemIndex;
      m_DataGrid.EditItemIndex = item.ItemIndex;
      Session["SelectedFirstRadio"] = item.ItemIndex;
      // Binding must come before the edit controls below are looked up, because the edit templates
      // exist only after the grid is bound with EditItemIndex set.
      UpdateDataGrid();

      string s = item.Cells[COLUMN_PACKAGE].Text;
      // For non G12 displayed
      DropDownList lsty = (DropDownList)m_DataGrid.Items[item.ItemIndex].FindControl("lstNofChannels");
      Label lblx = (Label)m_DataGrid.Items[item.ItemIndex].FindControl("lblNofChannelsEdit");
      // For packages not beginning with "4900", the count can be chosen from a list only when
      // licences are required; otherwise it is shown read-only. Packages beginning with "4900"
      // always show 4.
      if (!s.StartsWith("4900", StringComparison.InvariantCultureIgnoreCase))
      {
        if (Data.Instance().LicenseRequired)
        {
          lblx.Visible = false;
          lsty.Visible = true;
          string tmp = item.Cells[(int)COLUMN_NOFRADIOCHANNELS].Text;
          lsty.SelectedIndex = lsty.Items.IndexOf(lsty.Items.FindByText(tmp));
        }
        else
        {
          lblx.Visible = true;
          lsty.Visible = false;
          lblx.Text = item.Cells[(int)COLUMN_NOFRADIOCHANNELS].Text;
        }
      }
      else
      {
        lsty.Visible = false;
        lblx.Visible = true;
        lblx.Text = "4" ;
      }

      // Sets the refresh interval to its maximum during editing; Update and Cancel set it back to
      // 15 seconds.
      Session["RefreshInterval"] = int.MaxValue;
      return true;
    }

    /// <summary>
    /// Saves the edit row. It returns false and leaves the row in edit mode when the RPN text is
    /// not valid hex, the licence check fails or RadioManagement rejects the change.
    /// </summary>
    private bool Update(DataGridItem item)
    {
      m_Diag.Trace(0, "RadiosForm.Update " + item.ItemIndex);

      // Update all but rpn
      // Update radio RPN
      try
      {
        // A non-hex value throws here and is reported through the catch block below.
        int rpn = Convert.ToInt32(((TextBox)item.FindControl("editRPN")).Text, RPN_BASE);

        string comment = ((TextBox)item.FindControl("editComment")).Text;
        string sPackageID = item.Cells[COLUMN_PACKAGE].Text;
 
        // Defaults to 4 channels, and 4 is kept when licences are not required or the package
        // begins with "4900".
        int nofChannels = 4;
        if (Data.Instance().LicenseRequired && !sPackageID.StartsWith("4900", StringComparison.InvariantCultureIgnoreCase)) // Not G12
        {
          nofChannels = Int32.Parse(((DropDownList)item.FindControl("lstNofChannels")).SelectedItem.Text);
          if (!IsLicencingOK(nofChannels))
            return false;
        }

        // Passes the RPN stored by Edit as the radio's current RPN and the edited RPN as its new
        // value; on rejection RadioManagement's status text is shown.
        if (!this.m_RadioManagement.Update((int)Session[CURRENT_RADIO], rpn, comment, nofChannels))
        {
          UpdateStatus();
          return false;
        }
        // Edit mode ends only after a successful update.
        this.m_DataGrid.EditItemIndex = -1;
        UpdateDataGrid();
        Session["RefreshInterval"] = 15000 ;// max refresh interval is 15 seconds

      }
      catch (Exception exp)
      {
        m_Diag.Exception(exp);
        m_lblStatus.Text = exp.Message;
        return false;
      }
      UpdateStatus();
      return true;
    }
  
    /// <summary>
    /// Reports whether a row is being edited and, if so, shows a prompt; bulk commands and a second
    /// Edit check this first.
    /// </summary>
    private bool IsEditing()
    {
      if (m_DataGrid.EditItemIndex != -1)
      {
        m_lblStatus.Text = m_rm.GetString("Please finish editing first");
        return true;
      }
      return false;
    }
    /// <summary>
    /// A selection is valid only when the view has rows and the selected index lies within the rows
    /// on the current page.
    /// </summary>
    private bool IsSelectionValid()
    {
      if (
        (this.m_RadioView.Count > 0) && 
        (this.m_DataGrid.SelectedIndex >= 0) &&
        (this.m_DataGrid.SelectedIndex < this.m_DataGrid.Items.Count)
        )
      {
        return true;
      }
      this.m_lblStatus.Text = m_rm.GetString("Please select a DECT Access Point");
      return false;
    }
    /// <summary>
    /// Marks a row as selected or not, both with colours and with the hidden lblSelected label that
    /// the commands read. The bounds may come in either order. Returns whether the row is inside
    /// the range.
    /// </summary>
    private bool HighlightSelectedItem(DataGridItem item, int first, int last)
    {
      if (first > last) { int tmp = first; first = last; last = tmp; }
      //Highlight selected item
      if (item.ItemIndex >= first && item.ItemIndex <= last)
      {
        ((Label)item.FindControl("lblSelected")).Text = "Y";
        item.BackColor = m_DataGrid.SelectedItemStyle.BackColor;
        item.ForeColor = m_DataGrid.SelectedItemStyle.ForeColor;
        return true;
      }
      // Unlight un selected item
      ((Label)item.FindControl("lblSelected")).Text = string.Empty;
      item.BackColor = m_DataGrid.ItemStyle.BackColor;
      item.ForeColor = m_DataGrid.ItemStyle.ForeColor;
      return false;
    }

    /// <summary>
    /// Rebinds the grid, then sets the current page back to the page stored in the session. Errors
    /// from binding are logged and not passed on.
    /// </summary>
    private void UpdateDataGrid()
    {
      // Update data grid
      // RPN that still are marked to display is added
      try
      {
        this.m_DataGrid.DataBind();

        // The grid's page index is set back to the page stored in the session after binding. This
        // happens only when that page exists.
        if (m_DataGrid.PageCount > 1 && (int)Session["SelectedPage"] >= 0 && (int)Session["SelectedPage"] < m_DataGrid.PageCount)
        {
          m_DataGrid.CurrentPageIndex = (int)Session["SelectedPage"];
        }
      }
      catch (Exception exp)
      {
        m_Diag.Exception(exp);
      }
    }
    /// <summary>
    /// Hides the bulk channel count command.
    /// </summary>
    private void DenyChangeNoOfChannels()
    {
      this.m_cmdSetNrChannels.Visible = false;
    }

    /// <summary>
    /// Shows the connect command only when the RunningInLabMode setting exactly equals the expected
    /// value. Import and channel commands follow the Data flags. The menu buttons are then stacked
    /// 20 px apart below the channel button, skipping hidden ones.
    /// </summary>
    private void ShowOrHideMenuOptions()
    {
      string labMode = ConfigurationManager.AppSettings["RunningInLabMode"];
      if (string.IsNullOrEmpty(labMode))
      {
        m_cmdConnect.Visible = false;

      }
      else
      {
        m_cmdConnect.Visible = labMode.Equals("IpDectRuleZ", StringComparison.InvariantCulture);
      }
      m_cmdImportRPNs.Visible = Data.Instance().AllowImportRPNs;
      m_cmdSetNrChannels.Visible = Data.Instance().LicenseRequired;

      // Example: a top of "100px" with all three buttons visible puts connect at 120px and import
      // at 140px. The panel height is then 160 + 5 = 165px.
      int pos = int.Parse(m_cmdSetNrChannels.Style["top"].Replace("px", string.Empty));
      if (m_cmdSetNrChannels.Visible) pos += 20;
      m_cmdConnect.Style["Top"] = String.Format(CultureInfo.InvariantCulture, "{0}px", pos);
      if (m_cmdConnect.Visible) pos += 20;
      m_cmdImportRPNs.Style["Top"] = String.Format(CultureInfo.InvariantCulture, "{0}px", pos);
      if (m_cmdImportRPNs.Visible) pos += 20;
      pos += 5;
      m_RadioMenuPanel.Style["Height"] = String.Format(CultureInfo.InvariantCulture, "{0}px", pos);
    }

    /// <summary>
    /// Converts decimal degrees to degrees, minutes and seconds. Example: 59.5125 gives 59 degrees,
    /// 0.5125 * 60 = 30.75, so 30 minutes, and 0.75 * 60 = 45 seconds, shown as 59° 30' 45" N for a
    /// latitude. The flag is true for negative values, which selects S or W.
    /// </summary>
    private static string FormatCoordinate(Double coordinate, CoordinateType type)
    {
      bool isNorth = coordinate < 0;
      coordinate = Math.Abs(coordinate);
      double degrees = Math.Floor(coordinate);
      coordinate -= degrees;
      coordinate *= 60;
      double minutes = Math.Floor(coordinate);
      coordinate -= minutes;
      coordinate *= 60;
      return string.Format(CultureInfo.InvariantCulture, "{0:00}° {1:00}' {2:00}\" {3}", degrees, minutes, coordinate, type == CoordinateType.Latitude ? isNorth?"S":"N" : isNorth?"W":"E");
    }

    /// <summary>
    /// Reads the GPS lines and shows the first usable fix, plus the configured frequency band. A
    /// line is used only if it splits into exactly 5 parts on '=', its timestamp parses, and it is
    /// less than 125 seconds old.
    /// </summary>
    private void DisplayGpsData()
    {
      m_Diag.Trace(0, "DisplayGpsData");
      gpsID = "-";
      // Latitude 90, longitude 0 and DateTime.MinValue mean no fix; the display below shows "-"
      // when any of them is still at its sentinel value.
      m_latitude = 90d;
      m_longitude = 0d;
      m_timeStamp = DateTime.MinValue;
      for (int i = 0; i < Data.Instance().GetGpsData.Count; i++)
      {
        string line = Data.Instance().GetGpsData[i].Trim();
        string[] pos = line.Split('=');
        if (pos.GetLength(0) == 5)
        {
          // The longitude is the second part and the latitude the third, each taken up to the
          // first comma and parsed with the invariant culture.
          double longitude = double.Parse(pos[1].Trim().Split(',')[0], CultureInfo.InvariantCulture);
          double latitude = double.Parse(pos[2].Trim().Split(',')[0], CultureInfo.InvariantCulture);
          string[] time = pos[3].Trim().Split(' ');
          DateTime timeStamp;
          // The timestamp part holds two space-separated tokens in reverse order, so they are
          // swapped before parsing.
          if (DateTime.TryParse(String.Format(CultureInfo.InvariantCulture,"{0} {1}",time[1],time[0]), CultureInfo.InvariantCulture, DateTimeStyles.None, out timeStamp))
          {
            TimeSpan diff = DateTime.Now.Subtract(timeStamp);
            if (latitude != 90d && longitude != 0d && diff.TotalSeconds < 125)
            {
              // The fourth character of the first part names the receiver: "0" is Primary, "1" is
              // Secondary, and any other character is shown as it is.
              switch (pos[0].Substring(3, 1))
              {
                case "0":
                  gpsID = "Primary";
                  break;
                case "1":
                  gpsID = "Secondary";
                  break;
                default:
                  gpsID = pos[0].Substring(3, 1);
                  break;
              }
              m_latitude = latitude;
              m_longitude = longitude;
              m_timeStamp = timeStamp;
              // Stops at the first usable line, so later lines cannot replace it.
              break;
            }
            m_Diag.Exception(String.Format(CultureInfo.InvariantCulture, "Timestamp {0} {1} parse error", time[1], time[0]));
          }
        }
      }

      // Resets the frequency box to the normal colours first, because only the error case changes
      // them.
      m_txtGpsFrequency.BackColor = m_txtGpsId.BackColor;
      m_txtGpsFrequency.ForeColor = m_txtGpsId.ForeColor;
      switch ((Global.Frequencies)Data.Instance().GpsFrequency)
      {
        case Global.Frequencies.NotDefined:
          m_txtGpsFrequency.Text = "-";
          break;
        case Global.Frequencies.Europe:
          m_txtGpsFrequency.Text = m_rm.GetString("International");
          break;
        case Global.Frequencies.Usa:
          m_txtGpsFrequency.Text = m_rm.GetString("American");
          break;
        default:
          m_txtGpsFrequency.BackColor = ColorTranslator.FromHtml("#FF9966");
          m_txtGpsFrequency.ForeColor = Color.White;
          m_txtGpsFrequency.Text = m_rm.GetString("Error");
          break;
      }
      m_txtGpsId.Text = gpsID;
      // Coordinates and time are shown only when none of the three values is still at its no-fix
      // sentinel.
      if (m_latitude != 90d && m_longitude != 0d && m_timeStamp != DateTime.MinValue)
      {
        m_txtLatitude.Text = FormatCoordinate(m_latitude, CoordinateType.Latitude);
        m_txtLongitude.Text = FormatCoordinate(m_longitude, CoordinateType.Longitude);
        m_txtTimeStamp.Text = m_timeStamp.ToString();
      }
      else
      {
        m_txtLatitude.Text = "-";
        m_txtLongitude.Text = "-";
        m_txtTimeStamp.Text = "-";
      }
    }

    /// <summary>
    /// Opens a map window at the current position only when both coordinates are shown. The static
    /// values are formatted with the invariant culture, so the URL uses a decimal point.
    /// </summary>
    protected void m_cmdGpsPosition_Click(object sender, EventArgs e)
    {
      if (!m_txtLatitude.Text.Equals("-", StringComparison.InvariantCultureIgnoreCase) && !m_txtLongitude.Text.Equals("-", StringComparison.InvariantCultureIgnoreCase))
      {
        Response.Write(String.Format(CultureInfo.InvariantCulture, "<script type='text/javascript'>res=window.open('http://maps.google.com/maps?f=q&geocode=&q={0},{1}&ie=UTF8&z=5');</script>", m_latitude, m_longitude));
      }
    }
  }
}
