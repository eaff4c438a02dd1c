/*
 * Shows the subscription rows of DectSystemID 1 in a paged, sortable DataGrid and lets the user
 * filter them by number range, RPN, status, presence, registration status or handset type. From
 * the selected row or shift-clicked range it runs enable, multi-site enable, disable, terminate
 * and delete on at most ten numbers at a time. Page_Load fetches the shared management objects and
 * ResourceManager from Session and binds subscriptionView to the shared data set under a lock. On
 * first load it also handles referrer query actions; on a postback it restores the filter chosen
 * earlier. Filter, sort, page, selection anchor and edit values travel between requests in Session
 * keys. Handlers rebuild subscriptionView.RowFilter, store it in Session["SubscriptionRowFilter"]
 * and rebind through UpdateDataGrid.
 */
namespace FENVAVEL
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Fields below are rebuilt on each request. Whatever must survive a postback (filter, sort,
    /// page, selection anchor, edit values) is kept in Session under string keys that other methods
    /// of this class read back.
    /// </summary>
    public class SubscriptionsForm : Page
    {
        /// <summary>
        /// Key of the Shift+E keyboard script block, so AddClientScriptBlocks registers that block
        /// at most once per page.
        /// </summary>
        public const string EnableSub = "EnableSubscription";
        /// <summary>
        /// Positions in dataGrid.Columns and in each item's Cells, so they must follow the column
        /// order declared for the grid. Edit also uses ColumnPin as a column index into
        /// subscriptionView, so the view's third column must hold the PIN.
        /// </summary>
        private const int ColumnApstatus = 5;
        private const int ColumnComment = 9;
        private const int ColumnEdit = 11;
        private const int ColumnMultisite = 4;
        private const int ColumnNumber = 0;
        private const int ColumnPin = 2;
        private const int ColumnPpModelID = 7;
        private const int ColumnPpSwVersion = 8;
        private const int ColumnRegStatus = 6;
        private const int ColumnRpn = 3;
        private const int ColumnSelect = 10;
        private const int ColumnStatus = 1;
        /// <summary>
        /// Session keys for the number, RPN and PIN of the row being edited. Edit stores them and
        /// Update passes them to SubscriptionManagement.Update as the old values.
        /// </summary>
        private const string CurrentPin = "CurrentPIN";
        private const string CurrentRadio = "CurrentRadio";
        private const string CurrentSub = "CurrentSub";
        /// <summary>
        /// Rows dropped from the page size while the DNR filter is active. For example, a session
        /// page size of 20 shows 15 rows, while a page size of 100 is left as is.
        /// </summary>
        private const int DatagridDropNrRows = 5;
        /// <summary>
        /// Index into m_DnrFromOptionsList: 0 is "Exact match" and 1 is "Starting with", following
        /// the order the items are added in Page_Load.
        /// </summary>
        private const int DnrDefaultFilterOption = 0;
        /// <summary>
        /// DataGrid uses -1 for "no item" in SelectedIndex and EditItemIndex. The same value in
        /// Session["SelectedFirstSub"] means no shift-range anchor.
        /// </summary>
        private const int IndexNotFound = -1;
        /// <summary>
        /// Used only as the initial capacity of the list in GetSelectedNumbers; the list still
        /// grows past it.
        /// </summary>
        private const int MaxToDelete = 10;
        /// <summary>
        /// CSS visibility values; a hidden control keeps its layout space, unlike a control with
        /// Visible = false.
        /// </summary>
        private const string StyleHidden = "hidden";
        private const string StyleVisible = "visible";
        /// <summary>
        /// Cap on numbers processed by each bulk command, also passed to the client OnClickEvent
        /// check. With 14 rows selected, only the first 10 in grid order are handled, and the user
        /// is asked to confirm first.
        /// </summary>
        private const int MaxWorkingSubscriptions = 10;
        /// <summary>
        /// RPN text typed by the user is parsed in base 16 and rewritten as three uppercase hex
        /// digits, so "a" becomes "00A".
        /// </summary>
        private const int RpnBase = 16;
        private const string RpnSpecifier = "{0:X3}";
        /// <summary>
        /// Key of the OnClickEvent / OnRemoveClickEvent script block.
        /// </summary>
        private const string SubOperations = "SubscriptionOperations";

        /// <summary>
        /// Created in InitializeComponent. Page_Load points it at dectDataSet.Subscription, takes
        /// its Sort from Session["SortSubs"], and resets its RowFilter to defaultRowFilter before
        /// any handler narrows it.
        /// </summary>
        protected System.Data.DataView subscriptionView;
        /// <summary>
        /// Base row filter for DectSystemID 1. Every filter handler ANDs its own condition onto
        /// this string.
        /// </summary>
        private string defaultRowFilter = string.Format(CultureInfo.InvariantCulture, "DectSystemID = '{0}'", 1);
        private DectDataSet dectDataSet;
        private DectManagement dectManagement;
        private Diag diag;
        /// <summary>
        /// When false, IsEditing stops overwriting m_lblStatus, so the RPN error set in Update
        /// survives later IsEditing checks in the same request.
        /// </summary>
        private bool refreshLblStatus = true;
        private ResourceManager rm;
        /// <summary>
        /// Subscription numbers, as strings, of the highlighted rows. Each bulk command recomputes
        /// it from the grid, and it is mirrored in Session["SelectedSubscriptions"].
        /// </summary>
        private ArrayList selectedNumbers = new ArrayList();
        private SubscriptionManagement subscriptionManagement;
        /// <summary>
        /// Active filter panel. OnPreRender saves it to Session and Page_Load reads it back on
        /// postbacks, so it spans requests even though the field itself does not.
        /// </summary>
        private Filter usedFilter = Filter.NoFilter;

        /// <summary>
        /// Container that DisplayFilterControls moves down when the DNR filter panel is shown.
        /// </summary>
        protected HtmlTable Resize;
        protected DataGrid dataGrid;
        protected RegularExpressionValidator m_ValidateDnrFrom;
        protected RegularExpressionValidator m_ValidateDnrTo;
        protected Label m_txtDnrError;
        protected Label m_lblTitle;
        protected Panel m_MenuPanel;
        protected Panel m_MainMenuPanel;
        protected HtmlGenericControl m_SubscriptionsMenuPanel;
        protected Table m_SubsMenuHeader;
        protected LinkButton m_cmdEnable;
        protected System.Web.UI.WebControls.Image m_imgEnable;
        protected Literal m_txtEnable;
        protected LinkButton m_cmdEnableMultiSite;
        protected System.Web.UI.WebControls.Image m_imgEnableMultiSite;
        protected Literal m_txtEnableMultiSite;
        protected LinkButton m_cmdDisable;
        protected System.Web.UI.WebControls.Image m_imgDisable;
        protected Literal m_txtDisable;
        protected LinkButton m_cmdRemove;
        protected System.Web.UI.WebControls.Image m_imgRemove;
        protected Literal m_txtRemove;
        protected LinkButton m_cmdDeleteNumber;
        protected System.Web.UI.WebControls.Image m_imgDeleteNumber;
        protected Literal m_txtDeleteNumber;
        protected Label m_lblStatus;
        protected Label m_lblPark;
        protected HtmlInputHidden m_txtHiddenScrollPos;
        protected System.Web.UI.WebControls.Image m_imgSubscriptions;
        /// <summary>
        /// Set by each row's client onclick to "S" when Shift is held.
        /// DataGrid_SelectedIndexChanged then extends the selection from the stored anchor instead
        /// of starting a new one.
        /// </summary>
        protected HtmlInputHidden m_hiddenKey;
        protected Label m_lblDnrFrom;
        protected HtmlInputText m_txtDnrFrom;
        protected HtmlInputText m_txtDnrTo;
        protected Label m_lblDnrTo;
        protected LinkButton m_cmdOK;
        protected RadioButtonList m_DnrFromOptionsList;
        protected DropDownList m_DropDownListRPN;
        protected Label m_lblRPN;
        protected DropDownList m_DropDownListHandsetType;
        protected Label m_lblHandsetType;
        protected DropDownList m_DropDownListStatus;
        protected Label m_lblSubscriptionStatus;
        protected DropDownList m_DropDownListRegistrationStatus;
        protected Label m_lblRegistrationStatus;
        protected DropDownList m_DropDownListAP;
        protected Label m_lblAP;
        /// <summary>
        /// Its item order, fixed in Page_Load (None, DNR, RPN, status, presence, registration,
        /// handset type), is what the index switch in m_DropDownListFilter_SelectedIndexChanged
        /// relies on.
        /// </summary>
        protected DropDownList m_DropDownListFilter;
        protected Label m_lblFilter;

        #region enum Filter

        /// <summary>
        /// Kept in Session as the enum value. Its numeric order differs from the filter dropdown
        /// order. (int)DnrFilter is 1, which equals the dropdown index of "DNR filter", and
        /// Page_Load uses Session["SelectedFilter"] as that dropdown index.
        /// </summary>
        private enum Filter
        {
            RpnFilter,
            DnrFilter,
            PPTypeFilter,
            StatusFilter,
            APFilter,
            RegistrationStatusFilter,
            NoFilter
        }

        #endregion

        #region Properties

        /// <summary>
        /// Guard used by the bulk commands, Edit and AddClientScriptBlocks. It is true while a grid
        /// row is in edit mode, and in that case it also writes the "finish editing" message to
        /// m_lblStatus unless refreshLblStatus is false.
        /// </summary>
        private bool IsEditing
        {
            get
            {
                if (dataGrid.EditItemIndex != IndexNotFound)
                {
                    if (refreshLblStatus)
                    {
                        m_lblStatus.Text = rm.GetString("Please finish editing first");
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion

        /// <summary>
        /// Puts a confirm dialog on the terminate button. Page_Load calls this last;
        /// AddWarningMessageBoxes sets the same onclick attribute to the count-aware version when
        /// it runs later in the request.
        /// </summary>
        public void AddConfirmMessageBoxes()
        {
            // Backslashes are doubled before quotes are escaped. Reversing the order would double
            // the backslashes just added in front of the quotes and break the single-quoted
            // JavaScript string.
            m_cmdRemove.Attributes.Add("onclick", "return window.confirm('" 
                + rm.GetString("Do you really want to terminate the selected subscription(s) ? " + 
                    "This is only allowed if the handset is unreachable or defect ! " + 
                    "Normally, you should Disable a Subscription").Replace("\\", "\\\\").Replace("'", "\\'") + "')");
        }

        /// <summary>
        /// Recomputes the selection, stores it in Session and gives each bulk button an onclick
        /// that calls the client OnClickEvent with the selected count and the cap. With 12 selected
        /// and a cap of 10, the user must confirm "Only 10 subscriptions will be enabled!" or the
        /// postback is cancelled.
        /// </summary>
        public void AddWarningMessageBoxes() 
        {
            selectedNumbers = GetSelectedNumbers();
            Session["SelectedSubscriptions"] = selectedNumbers;

            string text = Translation.Translate(rm, "Only {0} subscriptions will be enabled!", new object[] { MaxWorkingSubscriptions } );
            string enableWarning = string.Format("return OnClickEvent({0},{1},\"{2}\")", selectedNumbers.Count, MaxWorkingSubscriptions, text);

            m_cmdEnable.Attributes.Add("onclick", enableWarning);
            m_cmdEnableMultiSite.Attributes.Add("onclick", enableWarning);
            
            text = Translation.Translate(rm, "Only {0} subscriptions will be disabled!", new object[] { MaxWorkingSubscriptions } );
            m_cmdDisable.Attributes.Add("onclick", string.Format("return OnClickEvent({0},{1},\"{2}\")", selectedNumbers.Count, MaxWorkingSubscriptions, text));

            string alertMess = Translation.Translate(rm, "Do you really want to terminate the selected subscription(s) ? This is only allowed if the handset is unreachable or defect ! Normally, you should Disable a Subscription");
            text = Translation.Translate(rm, "Only {0} subscriptions will be terminated!", new object[] { MaxWorkingSubscriptions }); 
            // Terminate asks two questions: OnRemoveClickEvent first confirms alertMess, then
            // applies the same count check as the other buttons.
            string remove = string.Format("return OnRemoveClickEvent({0},{1},\"{2}\", \"{3}\")", selectedNumbers.Count, MaxWorkingSubscriptions, text, alertMess);
            m_cmdRemove.Attributes.Add("onclick", remove);
            

            text = Translation.Translate(rm, "Only {0} subscriptions will be deleted!", new object[] { MaxWorkingSubscriptions } );
            m_cmdDeleteNumber.Attributes.Add("onclick", string.Format("return OnClickEvent({0},{1},\"{2}\")", selectedNumbers.Count, MaxWorkingSubscriptions, text));
        }

        /// <summary>
        /// Runs on every request, not only the first, so labels, tooltips, grid headers and
        /// edit-column texts follow the culture Page_Load set on the thread.
        /// </summary>
        public void TranslateUI() 
        {
            m_lblTitle.Text = rm.GetString("Subscriptions");
            // The menu header's first cell reuses the translated title, so it needs
            // m_SubsMenuHeader to have at least one row and cell.
            m_SubsMenuHeader.Rows[0].Cells[0].Text = m_lblTitle.Text;

            // Menu
            m_txtEnable.Text = rm.GetString("Enable");
            m_txtEnableMultiSite.Text = rm.GetString("Enable for Multi-Site");
            m_txtDisable.Text = rm.GetString("Disable");
            m_txtRemove.Text = rm.GetString("Terminate");
            m_txtDeleteNumber.Text = rm.GetString("Delete Number");
            m_cmdEnable.ToolTip = rm.GetString("Enable Free Numbers for Subscription (Shift+E)");
            m_cmdEnableMultiSite.ToolTip = rm.GetString("Enable Free Numbers for Multi-Site Subscription (Shift+M)");
            m_cmdDisable.ToolTip = rm.GetString("Disable Subscriptions and Clear Handset to Free Number");
            m_cmdRemove.ToolTip = rm.GetString("Terminate Subscriptions directly to Free Number. Handset will not be Cleared. Strictly for Unreachable or Defect Handsets");
            m_cmdDeleteNumber.ToolTip = rm.GetString("Delete Free Numbers from Range");
            m_imgEnable.ToolTip = m_cmdEnable.ToolTip;
            m_imgEnableMultiSite.ToolTip = m_cmdEnableMultiSite.ToolTip;
            m_imgDisable.ToolTip = m_cmdDisable.ToolTip;
            m_imgRemove.ToolTip = m_cmdRemove.ToolTip;
            m_imgDeleteNumber.ToolTip = m_cmdDeleteNumber.ToolTip;
            
            // SubscriptionsForm
            dataGrid.ToolTip = rm.GetString("Select Subscription");
            m_lblPark.Text = string.Format(rm.GetString("Park : {0}"), subscriptionManagement.GetPark);
            dataGrid.Columns[ColumnNumber].HeaderText = rm.GetString("Number");
            dataGrid.Columns[ColumnStatus].HeaderText = rm.GetString("Status");
            dataGrid.Columns[ColumnPin].HeaderText = rm.GetString("PIN");
            dataGrid.Columns[ColumnApstatus].HeaderText = rm.GetString("Presence");
            dataGrid.Columns[ColumnRegStatus].HeaderText = rm.GetString("Registration status");
            dataGrid.Columns[ColumnPpModelID].HeaderText = rm.GetString("Handset type");
            dataGrid.Columns[ColumnPpSwVersion].HeaderText = rm.GetString("SW version");
            dataGrid.Columns[ColumnComment].HeaderText = rm.GetString("Comment");
            dataGrid.Columns[ColumnMultisite].HeaderText = rm.GetString("Multi-Site");

            // ColumnEdit must point at an EditCommandColumn, or this cast throws.
            EditCommandColumn edit = (EditCommandColumn)dataGrid.Columns[ColumnEdit];
            edit.EditText = rm.GetString("Edit");
            edit.UpdateText = rm.GetString("OK");
            edit.CancelText = rm.GetString("Cancel");

            // DNR Filter
            m_lblDnrFrom.Text = rm.GetString("From :");
            m_lblDnrTo.Text = rm.GetString("To :");
            m_cmdOK.Text = rm.GetString("OK");
            m_ValidateDnrFrom.Text = rm.GetString("Only 0..9, *, # are allowed");
            m_ValidateDnrTo.Text = m_ValidateDnrFrom.Text;

            // Each filter label gets a colon appended. Both the presence and the
            // subscription-status labels use the "Status" resource.
            m_lblFilter.Text = string.Format(CultureInfo.InvariantCulture, "{0}:", rm.GetString("Filter"));
            m_lblHandsetType.Text = string.Format(CultureInfo.InvariantCulture, "{0}:", rm.GetString("Handset type"));
            m_lblRegistrationStatus.Text = string.Format(CultureInfo.InvariantCulture, "{0}:", rm.GetString("Registration status"));
            m_lblRPN.Text = string.Format(CultureInfo.InvariantCulture, "{0}:", rm.GetString("RPN"));
            m_lblAP.Text = string.Format(CultureInfo.InvariantCulture, "{0}:", rm.GetString("Status"));
            m_lblSubscriptionStatus.Text = string.Format(CultureInfo.InvariantCulture, "{0}:", rm.GetString("Status"));
        }

        /// <summary>
        /// On a first load, any status text left in subscriptionManagement by earlier pages is
        /// cleared before display. An empty translated text falls back to the usage hint.
        /// </summary>
        public void UpdateStatus()
        {
            if (IsPostBack == false)
            {
                subscriptionManagement.SetStatusText(string.Empty);
            }
            m_lblStatus.Text = subscriptionManagement.GetTranslatedStatusText(rm);
            if (m_lblStatus.Text.Length == 0)
            {
                m_lblStatus.Text = rm.GetString("Select a Subscription and click on a task. Shift+Click to select a range.");
            }
        }

        /// <summary>
        /// A click on the row that is already selected opens it for editing and stops here if that
        /// fails. If another row is being edited, that row is committed first; if the commit fails,
        /// the selection is put back on the edit row. The highlighted range then runs from the
        /// anchor to the clicked row. For example, with the anchor at 2 and a shift-click on 5,
        /// rows 2 to 5 are highlighted and the status reads "4 Subscriptions Selected". Clicking 2
        /// with the anchor at 5 gives the same range after the swap.
        /// </summary>
        protected void DataGrid_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ((int)Session["SelectedSub"] == dataGrid.SelectedIndex)
            {
                if (!Edit(dataGrid.Items[dataGrid.SelectedIndex]))
                {
                    return;
                }
            }
            if (dataGrid.EditItemIndex != IndexNotFound
                && dataGrid.SelectedIndex != dataGrid.EditItemIndex)
            {
                // Force edit for the selected item. Updates and cancel is only allowed on
                // the edit item - not on the selected item.
                if (!Update(dataGrid.Items[dataGrid.EditItemIndex]))
                {
                    dataGrid.SelectedIndex = dataGrid.EditItemIndex;
                    UpdateDataGrid();
                }
            }
            Session["SelectedSub"] = dataGrid.SelectedIndex;
            int first;
            // A plain click makes the clicked row the new anchor. A shift-click keeps the anchor
            // stored by an earlier click.
            if (m_hiddenKey.Value == "S")
            {
                first = (int)Session["SelectedFirstSub"];
            }
            else
            {
                first = dataGrid.SelectedIndex;
                Session["SelectedFirstSub"] = first;
            }
            int last = dataGrid.SelectedIndex;
            if (first > last)
            {
                int temp = first;
                first = last;
                last = temp;
            }
            diag.Trace(1, "SubscriptionsForm.Select, item:" + dataGrid.SelectedIndex + ", First:" + first + ", Last:" + last);

            // HighlightSelectedItem returns true for rows inside the range, so count is the number
            // of highlighted rows on the current page.
            int count = 0;
            foreach (DataGridItem item in dataGrid.Items)
            {
                if (HighlightSelectedItem(item, first, last))
                {
                    // Item changed
                    count++;
                }
            }
            string text = (count == 1) ? "{0} Subscription Selected" : "{0} Subscriptions Selected";
            m_lblStatus.Text = Translation.Translate(rm, text, new object[] { count });
            // The button scripts must carry the new count, or the client over-cap warning would
            // use a stale number.
            AddWarningMessageBoxes();
        }

        /// <summary>
        /// InitializeComponent attaches the grid and button handlers before base.OnInit, so they
        /// exist when postback events are raised later in the page cycle.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Runs after all event handlers, so the filter chosen by this request's handlers is what
        /// the next postback's Page_Load restores.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            Session["UsedFilter"] = usedFilter;
            AddClientScriptBlocks();
        }

        /// <summary>
        /// Order of work: redirect checks; restore or reset the filter state; read session objects
        /// and bind the view under the shared lock; apply the culture; run licence and empty-range
        /// redirects; then, on a first load only, handle referrer query actions, set up the
        /// multi-site layout and fill the filter lists. After that, translation, page size, filter
        /// replay and status are applied on every request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                diag = Global.GetDiag();
                Session["PageType"] = "SUB";
                diag.Trace(1, "SubscriptionsForm.Page_Load, ThreadID:" + Thread.CurrentThread.ManagedThreadId + ", IsPostBack:" + IsPostBack + ", ScrollPos:" + m_txtHiddenScrollPos.Value);

                // A "Perf" parameter sends the whole query to the performance page. Redirect with
                // true ends the request through a ThreadAbortException, which the catch below
                // logs.
                if (Request.Params.Get("Perf") != null)
                {
                    Response.Redirect("PerfForm.aspx?" + Request.QueryString.ToString(), true);
                }

                // Retrieve current values 
                if (!IsPostBack)
                {
                    usedFilter = Filter.NoFilter;
                    defaultRowFilter = string.Format(CultureInfo.InvariantCulture, "DectSystemID = '{0}'", 1);

                    Session["SelectedPage"] = 1;
                }
                else if (Session["UsedFilter"] != null)
                {
                    usedFilter = (Filter)Session["UsedFilter"];
                }
                // Mutual read locks until data is updated
                lock (typeof(Data))
                {
                    diag.Trace(1, " SubscriptionsForm.Page_Load(): Locked... ThreadID:"
                        + Thread.CurrentThread.ManagedThreadId);
                    subscriptionManagement = (SubscriptionManagement)Session["SubscriptionManagement"];
                    subscriptionManagement.SetPrepareMode(false);
                    dectManagement = (DectManagement)Session["DectManagement"];
                    selectedNumbers = (ArrayList)Session["SelectedSubscriptions"];
                    rm = (ResourceManager)Session["ResourceManager"];

                    // The request's culture is applied to the thread so that ResourceManager
                    // lookups and formatting in this request use it.
                    CultureInfo culture = Global.UserCulture(Request);
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;

                    // This call to GetDataset() MUST be within the Singleton Lock
                    // to secure any changes performed by other pages
                    dectDataSet = Data.Instance().GetDataSet();
                    subscriptionView.Table = dectDataSet.Subscription;
                    subscriptionView.Sort = Session["SortSubs"].ToString();
                    subscriptionView.RowFilter = defaultRowFilter;
                } // lock Singleton Object
                diag.Trace(1, " SubscriptionsForm.Page_Load(): End Locked... ThreadID:"
                    + Thread.CurrentThread.ManagedThreadId);

                // Retrieve Pbx type
                DectSystem currentSystem = DectSystemCollection.Instance().GetDectSystem(1);
                if (Data.Instance().LicenseRequired)
                {
                    // Check if a valid licence key must be supplied
                    if (dectManagement.GetPBXType() == 2
                        && dectManagement.GetLicenceString().Length == 0)
                    {
                        // pbx type is no longer DEMO and no valid license key has been specified
                        Response.Redirect("LicencesForm.aspx", true);
                    }
                    if (!currentSystem.IsConfigurationOK())
                    {
                        // wrong pbx type selected
                        dectManagement.WrongPBXType = true;
                        dectManagement.SetStatusText("The license key is wrong for the current PBX Type");
                        Response.Redirect("LicencesForm.aspx", true);
                    }
                }

                // Check whether any subscriptions have been defined
                if (subscriptionManagement.CountTotal() == 0)
                {
                    Response.Redirect("AddRangeForm.aspx", true);
                }
                m_MainMenuPanel.Style["Height"] = Data.Instance().CalculateMainMenuHeight();

                if (!IsPostBack)
                {
                    // Check query strings
                    if (Request.UrlReferrer != null && Request.UrlReferrer.Query.Length > 0)
                    {
                        string[] actionList = Request.UrlReferrer.Query.Substring(1).Split('=');
                        // A query without "=" is only logged.
                        if (actionList.GetUpperBound(0) > 0)
                        {
                            string[] parameters = actionList[1].Split('-');
                            // ToLower makes action names case-insensitive; unknown actions fall
                            // through with no effect.
                            switch (actionList[0].ToLower())
                            {
                                case "add":
                                    // Check if number already exists
                                    if (subscriptionManagement.GetSubscription(parameters[0]) == null)
                                    {
                                        if (parameters.GetUpperBound(0) > 0)
                                        {
                                            AddNumber(parameters[0], parameters[1]);
                                        }
                                        else
                                        {
                                            AddNumber(parameters[0], parameters[0]);

                                            // Apply the comment when specified
                                            if (actionList.GetUpperBound(0) > 1)
                                            {
                                                // The comment from the third query part is
                                                // URL-decoded and applied through Update with the
                                                // number passed as both old and new value and empty
                                                // RPN and PIN strings. On failure, UpdateStatus
                                                // shows the reason.
                                                if (!subscriptionManagement.Update(parameters[0], parameters[0], Server.UrlDecode(actionList[2]), string.Empty, string.Empty, string.Empty, string.Empty))
                                                {
                                                    UpdateStatus();
                                                }
                                            }
                                        }
                                        // After an add, the DNR filter is preset to the added
                                        // range so the new rows are shown once the filter is
                                        // replayed below.
                                        Session["SelectedDnrFrom"] = parameters[0];
                                        Session["SelectedDnrTo"] = parameters.GetUpperBound(0) > 0 ? parameters[1] : string.Empty;
                                        Session["SelectedFilter"] = (int)Filter.DnrFilter;
                                        usedFilter = Filter.DnrFilter;
                                    }
                                    else
                                    {
                                        diag.Event("Add number (" + actionList[1] + ") ignored, number already exists");
                                    }
                                    break;

                                // Goto presets the same DNR filter as add, without allocating
                                // anything.
                                case "goto":
                                    Session["SelectedDnrFrom"] = parameters[0];
                                    Session["SelectedDnrTo"] = parameters.GetUpperBound(0) > 0 ? parameters[1] : string.Empty;
                                    Session["SelectedFilter"] = (int)Filter.DnrFilter;
                                    usedFilter = Filter.DnrFilter;
                                    break;

                                case "get_file":
                                    string fileName = actionList[1];
                                    if (fileName.Length > 0)
                                    {
                                        // Only a name that passes IsPlainFileName reaches
                                        // DownLoadRequestedFile; any other name is logged.
                                        if (IsPlainFileName(fileName))
                                        {
                                            // Download the "management report" file
                                            Data data = Data.Instance();
                                            data.DownLoadRequestedFile(fileName, this.Response);
                                        }
                                        else
                                        {
                                            diag.Event("Invalid file name (" + fileName + ") specified");
                                        }
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            diag.Event("Invalid query (" + Request.UrlReferrer.Query + ") specified");
                        }
                    }

                    // Edit rows use the selected-row colours.
                    dataGrid.SelectedItemStyle.BackColor = Global.m_SelectedItemStyleBackColor;
                    dataGrid.SelectedItemStyle.ForeColor = Global.m_SelectedItemStyleForeColor;
                    dataGrid.EditItemStyle.BackColor = dataGrid.SelectedItemStyle.BackColor;
                    dataGrid.EditItemStyle.ForeColor = dataGrid.SelectedItemStyle.ForeColor;

                    if (Session["SelectedSub"] != null)
                    {
                        dataGrid.SelectedIndex = (int)Session["SelectedSub"];
                    }

                    // When SARI is null or UInt32.MaxValue, the multi-site button and column are
                    // hidden and each button below moves up one slot. Delete takes remove's
                    // position, remove takes disable's, and disable takes the multi-site button's.
                    // Each assignment reads its neighbour before that neighbour is overwritten, so
                    // the order matters. The menu panel shrinks to 120px.
                    if (dectDataSet.DectSystem.FindByDectSystemID(1).IsSARINull() || dectDataSet.DectSystem.FindByDectSystemID(1).SARI == UInt32.MaxValue)
                    {
                        m_cmdEnableMultiSite.Visible = false;
                        dataGrid.Columns[ColumnMultisite].Visible = false;
                        m_cmdDeleteNumber.Style["TOP"] = m_cmdRemove.Style["TOP"];
                        m_cmdRemove.Style["TOP"] = m_cmdDisable.Style["TOP"];
                        m_cmdDisable.Style["TOP"] = m_cmdEnableMultiSite.Style["TOP"];
                        m_SubscriptionsMenuPanel.Style["HEIGHT"] = "120px";
                        
                    }
                    // Under the same condition the multi-site licence string and maximum count in
                    // the shared DectSystem row are reset.
                    if (dectDataSet.DectSystem.FindByDectSystemID(1).IsSARINull() || dectDataSet.DectSystem.FindByDectSystemID(1).SARI == UInt32.MaxValue)
                    {
                        dectDataSet.DectSystem.FindByDectSystemID(1).MultiSiteLicenceString = string.Empty;
                        dectDataSet.DectSystem.FindByDectSystemID(1).MaxNrOfMultiSiteSubscriptions = 0;
                    }
                    
                    // Subscription count may be modified after Add Page
                    if (Request.UrlReferrer == null || !Request.UrlReferrer.AbsolutePath.Equals("/FENVAVEL/AddRangeForm.aspx"))
                    {
                        subscriptionManagement.RefreshSubscribed();
                        SubscriptionManagement.RetrieveSubscriptionsPerfData();
                    }

                    // A first load always starts with no selection, no edit row and no range
                    // anchor, whatever SelectedSub held.
                    dataGrid.SelectedIndex = IndexNotFound;

                    dataGrid.EditItemIndex = IndexNotFound;
                    Session["SelectedFirstSub"] = IndexNotFound;

                    // Fill Filter Dn items
                    m_DnrFromOptionsList.Items.Add(new ListItem(rm.GetString("Exact match"), "Exact match"));
                    m_DnrFromOptionsList.Items.Add(new ListItem(rm.GetString("Starting with"), "Starting with"));
                    m_DnrFromOptionsList.SelectedIndex = DnrDefaultFilterOption;            // Exact Match

                    // Item positions here are the indexes switched on in
                    // m_DropDownListFilter_SelectedIndexChanged.
                    m_DropDownListFilter.Items.Add(new ListItem(rm.GetString("None"), "None"));
                    m_DropDownListFilter.Items.Add(new ListItem(rm.GetString("DNR filter"), "DNR filter"));
                    m_DropDownListFilter.Items.Add(new ListItem(rm.GetString("RPN filter"), "RPN filter"));
                    m_DropDownListFilter.Items.Add(new ListItem(rm.GetString("Subscription status filter"), "Subscription status filter"));
                    m_DropDownListFilter.Items.Add(new ListItem(rm.GetString("Presence status filter"), "Presence status filter"));
                    m_DropDownListFilter.Items.Add(new ListItem(rm.GetString("Registration status filter"), "Registration status filter"));
                    m_DropDownListFilter.Items.Add(new ListItem(rm.GetString("Handset type filter"), "Handset type filter"));
                }
                
                // Translate web page and error handling
                TranslateUI();

                //If the free numbers are used, each DnrRange is blocked. If the limit is set accordingly -> increment the list drop down limit.
                if (usedFilter == Filter.DnrFilter && Convert.ToInt32(Session["DataGrid_PageSize"]) != 100)
                {
                    dataGrid.PageSize = Convert.ToInt32(Session["DataGrid_PageSize"]) - DatagridDropNrRows;
                }
                else
                {
                    dataGrid.PageSize = Convert.ToInt32(Session["DataGrid_PageSize"]);
                }
                // Modify subscription filter
                if (!IsPostBack || (bool)Session["AnyChanges"])
                {
                    // The stored DNR range is appended whenever it yields a non-empty condition;
                    // m_chkUseFilter_CheckedChanged empties those values when another filter is
                    // active.
                    string filter = SubscriptionManagement.GetSubscriptionViewFilter(Session["SelectedDnrFrom"].ToString(), Session["SelectedDnrTo"].ToString(), Convert.ToInt32(Session["SelectedDnrFilterOption"]));
                    if (filter.Length > 0)
                    {
                        subscriptionView.RowFilter += " AND " + filter;
                    }

                    // Select appropiate tab
                    if (m_DropDownListFilter.SelectedIndex != (int)Session["SelectedFilter"])
                    {
                        m_DropDownListFilter.SelectedIndex = (int)Session["SelectedFilter"];
                    }
                    else
                    {
                        m_DropDownListFilter_SelectedIndexChanged(this, null);
                    }
                    // Replays the stored sub-filter by selecting its saved index and calling that
                    // handler, which rebuilds RowFilter and rebinds.
                    switch (usedFilter)
                    {
                        case Filter.APFilter:
                            m_DropDownListAP.SelectedIndex = (int)Session["SelectedSubFilter"];
                            m_DropDownListAP_SelectedIndexChanged(this, null);
                            break;
                        case Filter.DnrFilter:
                            m_txtDnrFrom.Value = Session["SelectedDnrFrom"].ToString();
                            m_txtDnrTo.Value = Session["SelectedDnrTo"].ToString();
                            m_DnrFromOptionsList.SelectedIndex = Convert.ToInt32(Session["SelectedDnrFilterOption"]);
                            // The DNR case copies the stored range back into the inputs and
                            // reapplies it through m_cmdOK_Command.
                            m_cmdOK_Command(this, null);
                            break;
                        case Filter.PPTypeFilter:
                            m_DropDownListHandsetType.SelectedIndex = (int)Session["SelectedSubFilter"];
                            m_DropDownListHandsetTypes_SelectedIndexChanged(this, null);
                            break;
                        case Filter.RegistrationStatusFilter:
                            m_DropDownListRegistrationStatus.SelectedIndex = (int)Session["SelectedSubFilter"];
                            m_DropDownListRegistrationStatus_SelectedIndexChanged(this, null);
                            break;
                        case Filter.RpnFilter:
                            m_DropDownListRPN.SelectedIndex = (int)Session["SelectedSubFilter"];
                            m_DropDownListRPN_SelectedIndexChanged(this, null);
                            break;
                        case Filter.StatusFilter:
                            m_DropDownListStatus.SelectedIndex = (int)Session["SelectedSubFilter"];
                            m_DropDownListStatus_SelectedIndexChanged(this, null);
                            break;
                    }

                    UpdateDataGrid();
                    // Normal refresh interval in milliseconds. Edit raises it to int.MaxValue and
                    // a lost session sets int.MinValue.
                    Session["RefreshInterval"] = 15000; // 15 seconds
                    Session["AnyChanges"] = false;
                }
                UpdateStatus();
                AddConfirmMessageBoxes();
            }
            catch (ThreadAbortException ex)
            {
                diag.Trace(1, string.Format(CultureInfo.InvariantCulture, "{0}.{1}: {2}", this.GetType(), System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.ToString()));
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and not rethrown, so the page still renders in
                // whatever state it had reached.
                diag.Exception(ex);
            }
        }

        /// <summary>
        /// On a first load, posted values are registered for event validation: the grid, one
        /// "&lt;item&gt;:_ctl0" argument per row for the row-click postbacks, and the filter
        /// controls. Otherwise postbacks from them could fail validation. ASP.NET allows
        /// RegisterForEventValidation only during Render, which is why this happens here and before
        /// base.Render.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (!IsPostBack)
            {
                this.Page.ClientScript.RegisterForEventValidation(dataGrid.UniqueID.ToString());


                //http://support.microsoft.com/kb/944686/en-us
                foreach (DataGridItem item in this.dataGrid.Items)
                {
                    this.Page.ClientScript.RegisterForEventValidation(dataGrid.UniqueID.ToString(), string.Format(CultureInfo.InvariantCulture, "{0}:_ctl0", item.UniqueID.ToString()));
                }


                this.Page.ClientScript.RegisterForEventValidation(m_DropDownListFilter.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_DropDownListRegistrationStatus.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_DropDownListRPN.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_DropDownListStatus.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_lblPark.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_lblDnrFrom.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_lblDnrTo.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_txtDnrFrom.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_txtDnrTo.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_ValidateDnrFrom.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_ValidateDnrTo.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_cmdOK.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_DnrFromOptionsList.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_txtDnrError.UniqueID.ToString());


                this.Page.ClientScript.RegisterForEventValidation(m_lblRPN.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_DropDownListHandsetType.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_lblHandsetType.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_lblSubscriptionStatus.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_DropDownListAP.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_lblAP.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(m_lblRegistrationStatus.UniqueID.ToString());
                this.Page.ClientScript.RegisterForEventValidation(Resize.UniqueID.ToString());
            }
            base.Render(writer);
        }

        /// <summary>
        /// Index 0 is the "- Select an option -" placeholder and restores the base filter. For
        /// other items, the enum is walked upward from UNKNOWN until GetAPStatusText matches the
        /// item's untranslated value, and rows are filtered on that integer. The index and
        /// resulting filter are stored for Page_Load replay and for Edit, Cancel, Update and
        /// paging.
        /// </summary>
        protected void m_DropDownListAP_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_DropDownListAP.SelectedIndex == 0)
            {
                subscriptionView.RowFilter = defaultRowFilter;
            }
            else
            {
                Subscription.APStatus apStatus = Subscription.APStatus.UNKNOWN;

                while (Subscription.GetAPStatusText(apStatus) != m_DropDownListAP.SelectedItem.Value)
                {
                    apStatus++;
                }
                subscriptionView.RowFilter = string.Format(CultureInfo.InvariantCulture, "{0} AND APStatus = '{1}'", defaultRowFilter, (int)apStatus);
                dataGrid.CurrentPageIndex = 0;
            }
            Session["SelectedSubFilter"] = m_DropDownListAP.SelectedIndex;
            Session["SubscriptionRowFilter"] = subscriptionView.RowFilter;
            UpdateDataGrid();
        }

        /// <summary>
        /// The panel is first hidden with NoFilter. The chosen filter's list is then refilled, and
        /// m_chkUseFilter_CheckedChanged calls DisplayFilterControls again with the new usedFilter,
        /// so only the matching panel shows. Every sub-list starts with the "- Select an option -"
        /// placeholder at index 0, which the sub-filter handlers treat as "no condition".
        /// </summary>
        protected void m_DropDownListFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            usedFilter = Filter.NoFilter;
            DisplayFilterControls();
            
            switch (m_DropDownListFilter.SelectedIndex)
            {
                case 1:
                    usedFilter = Filter.DnrFilter;
                    break;

                case 2:
                    m_DropDownListRPN.Items.Clear();
                    m_DropDownListRPN.Items.Add(new ListItem(rm.GetString("- Select an option -"), "- Select an option -"));
                    foreach (DectDataSet.RadioRow row in dectDataSet.Radio.Rows)
                    {
                        // Each radio's RPN is listed as three uppercase hex digits (10 becomes
                        // "00A"). Text and value are equal, and the RPN handler filters on that
                        // text.
                        m_DropDownListRPN.Items.Add(new ListItem(row.RPN.ToString("X3"), row.RPN.ToString("X3")));
                    }
                    usedFilter = Filter.RpnFilter;
                    break;

                case 3:
                    Array statusTypes = Enum.GetValues(typeof(Subscription.Status));
                    m_DropDownListStatus.Items.Clear();
                    m_DropDownListStatus.Items.Add(new ListItem(rm.GetString("- Select an option -"), "- Select an option -"));
                    foreach (Subscription.Status status in statusTypes)
                    {
                        // SUBSCRIBED_BY_IMPORT is left out of the status list, so it cannot be
                        // chosen as a filter.
                        if (status != Subscription.Status.SUBSCRIBED_BY_IMPORT)
                        {
                            m_DropDownListStatus.Items.Add(new ListItem(rm.GetString(Subscription.GetStatusText(status)), Subscription.GetStatusText(status)));
                        }
                    }
                    usedFilter = Filter.StatusFilter; 
                    break;

                case 4:
                    Array APStatusTypes = Enum.GetValues(typeof(Subscription.APStatus));
                    m_DropDownListAP.Items.Clear();
                    m_DropDownListAP.Items.Add(new ListItem(rm.GetString("- Select an option -"), "- Select an option -"));
                    foreach (Subscription.APStatus status in APStatusTypes)
                    {
                        // Item text is translated and item value is not. The presence handler
                        // matches the value against GetAPStatusText.
                        m_DropDownListAP.Items.Add(new ListItem(rm.GetString(Subscription.GetAPStatusText(status)), Subscription.GetAPStatusText(status)));
                    }
                    usedFilter = Filter.APFilter;
                    break;

                case 5:
                    Array REGStatusTypes = Enum.GetValues(typeof(Subscription.REGStatus));
                    m_DropDownListRegistrationStatus.Items.Clear();
                    m_DropDownListRegistrationStatus.Items.Add(new ListItem(rm.GetString("- Select an option -"), "- Select an option -"));
                    foreach (Subscription.REGStatus status in REGStatusTypes)
                    {
                        m_DropDownListRegistrationStatus.Items.Add(new ListItem(rm.GetString(Subscription.GetREGStatusText(status)), Subscription.GetREGStatusText(status)));
                    }
                    usedFilter = Filter.RegistrationStatusFilter;
                    break;

                case 6:
                    PpData ppData = PpData.Instance();
                    ArrayList PpNameList = new ArrayList();
                    PpNameList = ppData.GetPpPortableList();
                    m_DropDownListHandsetType.Items.Clear();
                    m_DropDownListHandsetType.Items.Add(new ListItem(rm.GetString("- Select an option -"), "- Select an option -"));
                    foreach(PpElement pp in PpNameList)
                    {
                        m_DropDownListHandsetType.Items.Add(new ListItem(pp.Type, pp.Type));
                    }
                    // "Unknown" is appended after the known handset types. Its translated text is
                    // what the handset handler passes to GetPpModelID.
                    m_DropDownListHandsetType.Items.Add(new ListItem(rm.GetString("Unknown"), "Unknown"));
                    usedFilter = Filter.PPTypeFilter;
                    break;

                default:
                    // With "None" selected, the base filter becomes the stored row filter used by
                    // Edit, Cancel, Update and paging.
                    Session["SubscriptionRowFilter"] = defaultRowFilter;
                    break;
            }
            Session["SelectedFilter"] = m_DropDownListFilter.SelectedIndex;
            // Hides or shows the panels, clears the DNR inputs unless the DNR filter was chosen,
            // and resets the view to the base filter.
            m_chkUseFilter_CheckedChanged(sender, e);
        }

        /// <summary>
        /// Looks up the model ID from the selected item's text and filters on it; index 0 restores
        /// the base filter. Results restart at page 0.
        /// </summary>
        protected void m_DropDownListHandsetTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            PpData ppData = PpData.Instance();
            
            if (m_DropDownListHandsetType.SelectedIndex == 0)
            {
                subscriptionView.RowFilter = defaultRowFilter;
            }
            else
            {
                int ppModelId = ppData.GetPpModelID(m_DropDownListHandsetType.SelectedItem.Text);
                subscriptionView.RowFilter = string.Format(CultureInfo.InvariantCulture, "{0} AND PPModelID = '{1}'", defaultRowFilter, ppModelId);
                dataGrid.CurrentPageIndex = 0;
            }
            Session["SelectedSubFilter"] = m_DropDownListHandsetType.SelectedIndex;
            Session["SubscriptionRowFilter"] = subscriptionView.RowFilter;
            UpdateDataGrid();
        }

        /// <summary>
        /// Filters on the RPN text exactly as listed, such as "00A"; index 0 restores the base
        /// filter.
        /// </summary>
        protected void m_DropDownListRPN_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_DropDownListRPN.SelectedIndex == 0)
            {
                subscriptionView.RowFilter = defaultRowFilter;
            }
            else
            {
                subscriptionView.RowFilter = string.Format(CultureInfo.InvariantCulture, "{0} AND RPN = '{1}'", defaultRowFilter, m_DropDownListRPN.SelectedItem.Text);
                dataGrid.CurrentPageIndex = 0;
            }
            Session["SelectedSubFilter"] = m_DropDownListRPN.SelectedIndex;
            Session["SubscriptionRowFilter"] = subscriptionView.RowFilter;
            UpdateDataGrid();            
        }

        /// <summary>
        /// Maps the selected value to a REGStatus by walking upward from REGISTERED until the text
        /// matches. Choosing ERROR excludes every other enum value rather than matching one. If the
        /// other values were 0 and 1, the filter becomes "DectSystemID = '1' AND REGStatus &lt;&gt;
        /// '0'AND REGStatus &lt;&gt; '1'", so any code outside the named values is shown.
        /// </summary>
        protected void m_DropDownListRegistrationStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_DropDownListRegistrationStatus.SelectedIndex == 0)
            {
                subscriptionView.RowFilter = defaultRowFilter;
            }
            else
            {
                Subscription.REGStatus regStatus = Subscription.REGStatus.REGISTERED;
                while (Subscription.GetREGStatusText(regStatus) != m_DropDownListRegistrationStatus.SelectedItem.Value)
                {
                    regStatus++;
                }
                if (regStatus == Subscription.REGStatus.ERROR)
                {
                    StringBuilder errorStr = new StringBuilder();
                    Array statusTypes = Enum.GetValues(typeof(Subscription.REGStatus));
                    foreach (Subscription.REGStatus status in statusTypes)
                    {
                        if (status != Subscription.REGStatus.ERROR)
                        {
                            errorStr.AppendFormat("AND REGStatus <> '{0}'", (int)status);
                        }
                    }
                    subscriptionView.RowFilter = string.Format(CultureInfo.InvariantCulture, "{0} {1}", defaultRowFilter, errorStr.ToString());
                }
                else
                {
                    subscriptionView.RowFilter = string.Format(CultureInfo.InvariantCulture, "{0} AND REGStatus = '{1}'", defaultRowFilter, (int)regStatus);
                }
                dataGrid.CurrentPageIndex = 0;
            }
            Session["SelectedSubFilter"] = m_DropDownListRegistrationStatus.SelectedIndex;
            Session["SubscriptionRowFilter"] = subscriptionView.RowFilter;
            UpdateDataGrid();
        }

        /// <summary>
        /// Same pattern as the presence handler, walking Subscription.Status upward from UNKNOWN
        /// until the untranslated text matches.
        /// </summary>
        protected void m_DropDownListStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_DropDownListStatus.SelectedIndex == 0)
            {
                subscriptionView.RowFilter = defaultRowFilter;
            }
            else
            {
                Subscription.Status status = Subscription.Status.UNKNOWN;
                while (Subscription.GetStatusText(status).Equals(m_DropDownListStatus.SelectedItem.Value) == false)
                {
                    status++;
                }
                subscriptionView.RowFilter = string.Format(CultureInfo.InvariantCulture, "{0} AND Status = '{1}'", defaultRowFilter, (int)status);
                dataGrid.CurrentPageIndex = 0;
            }
            Session["SelectedSubFilter"] = m_DropDownListStatus.SelectedIndex;
            Session["SubscriptionRowFilter"] = subscriptionView.RowFilter;
            UpdateDataGrid();
        }

        /// <summary>
        /// Shows the panel for usedFilter. Unless the DNR filter is active, it empties the stored
        /// and displayed DNR range, so Page_Load stops appending it. It then resets the view to the
        /// base filter and rebinds.
        /// </summary>
        protected void m_chkUseFilter_CheckedChanged(object sender, EventArgs e)
        {
            DisplayFilterControls();
            if (usedFilter != Filter.DnrFilter)
            {
                Session["SelectedDnrFrom"] = string.Empty;
                Session["SelectedDnrTo"] = string.Empty;
                Session["SelectedDnrFilterOption"] = 0;
                m_txtDnrFrom.Value = string.Empty;
                m_txtDnrTo.Value = string.Empty;
                m_DnrFromOptionsList.SelectedIndex = 0;
            }
            subscriptionView.RowFilter = defaultRowFilter;
            UpdateDataGrid();
        }

        /// <summary>
        /// The selection is taken from the grid before validation, and nothing runs while a row is
        /// being edited. At most MaxWorkingSubscriptions numbers are passed to EnableMultiSite, in
        /// grid order.
        /// </summary>
        protected void m_cmdEnableMultiSite_Click(object sender, EventArgs e)
        {
            diag.Trace(1, "SubscriptionsForm.EnableMultiSite");

            selectedNumbers = GetSelectedNumbers();
            if (!IsSelectionValid())
            {
                return;
            }
            if (IsEditing)
            {
                return;
            }
            int count = selectedNumbers.Count < MaxWorkingSubscriptions ? selectedNumbers.Count : MaxWorkingSubscriptions;
            for (int index = 0; index < count; index++)
            {
                subscriptionManagement.EnableMultiSite(Convert.ToString(selectedNumbers[index]));
            }

            UpdateDataGrid();
            UpdateStatus();
        }

        /// <summary>
        /// Rejects any character from Path.GetInvalidFileNameChars, which on Windows includes both
        /// path separators, as well as "." and "..". So "reports\a.txt" fails and "a.txt" passes.
        /// An empty name passes here, but the caller checks the length first.
        /// </summary>
        private static bool IsPlainFileName(string fileName)
        {
            return fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && fileName != "."
                && fileName != "..";
        }

        /// <summary>
        /// "0" gives an empty string. Other values are left-padded to three digits, then a dot is
        /// inserted before every two digits from the right. "123" becomes "1.23", "5" becomes "005"
        /// and then "0.05", and "12345" becomes "123.45" and then "1.23.45".
        /// </summary>
        private static string GetSWVersionToDisplay(string swVersion)
        {
            string version = string.Empty;
            if (!swVersion.Equals("0", StringComparison.InvariantCultureIgnoreCase))
            {
                if (swVersion.Length < 3)
                {
                    swVersion = swVersion.PadLeft(3, '0');
                }
                int i = swVersion.Length - 2;
                version = swVersion;
                while (i > 0)
                {
                    version = version.Insert(i, ".");
                    i -= 2;
                }
            }
            return version;
        }

        /// <summary>
        /// While a row is being edited, OnKeyPress is an empty function, so Shift+E cannot trigger
        /// Enable. Otherwise Shift with keyCode 69 cancels the key event and posts back as
        /// m_cmdEnable. Because this runs from OnPreRender, IsEditing reflects the edit state left
        /// by this request's handlers.
        /// </summary>
        private void AddClientScriptBlocks()
        {
            string enableSubScript;
            if (IsEditing)
            {
                enableSubScript =
                    @"<script language=javascript>
                    function OnKeyPress()
                    {
                    }
                    </script>";
            }
            else
            {
                enableSubScript =
                    @"<script language=javascript>
                    function OnKeyPress()
                    {
                        if (event.shiftKey == true)
                        {
                            // Shift-E = Enable
                            if (event.keyCode == 69)
                            {
                            event.cancelBubble = true;
                            event.returnValue = false;
                            __doPostBack('m_cmdEnable','');
                            }
                        }
                    }
                    </script>";
            }
            if (!ClientScript.IsClientScriptBlockRegistered(EnableSub))
            {
                ClientScript.RegisterClientScriptBlock(typeof(Page), EnableSub, enableSubScript);
            }


            // OnClickEvent lets the postback go ahead when the selected count is at or below the
            // cap, and otherwise returns the user's answer to confirm. OnRemoveClickEvent asks
            // alertMess first and returns false if that is declined.
            string subscriptionOperationsScript =
                @"<script language=javascript>
                function OnClickEvent(dnrs, maxDnrs, message)
                    {
                        if (parseInt(dnrs) > parseInt(maxDnrs))
                        {
                            return confirm(message);
                        }
                        else
                        {
                            return true;
                        }
                    }

                function OnRemoveClickEvent(dnrs, maxDnrs, message, alertMess)
                    {
                        if (confirm(alertMess))
                        {
                            return OnClickEvent(dnrs, maxDnrs, message);
                        }
                        else
                        {
                            return false;
                        }
                    }
                </script>";
            if (!ClientScript.IsClientScriptBlockRegistered(SubOperations))
            {
                ClientScript.RegisterClientScriptBlock(typeof(Page), SubOperations, subscriptionOperationsScript);
            }
        }

        /// <summary>
        /// Allocates the range and refreshes. On failure, the exception message is looked up as a
        /// resource key. A missing resource leaves the label empty, and then the raw message is
        /// shown instead.
        /// </summary>
        private void AddNumber(string from, string to)
        {
            try
            {
                subscriptionManagement.AllocateRange(from, to);
                subscriptionManagement.Refresh();
            }
            catch (Exception ex)
            {
                diag.Exception(ex);
                m_lblStatus.Text = rm.GetString(ex.Message);
                if (m_lblStatus.Text.Length == 0)
                {
                    m_lblStatus.Text = ex.Message;            
                }
            }
        }

        /// <summary>
        /// Leaves edit mode without saving, restores the stored row filter, rebinds and returns to
        /// the normal refresh interval.
        /// </summary>
        private void DataGrid_CancelCommand(object source, DataGridCommandEventArgs e)
        {
            diag.Trace(1, "SubscriptionsForm.Cancel");
            dataGrid.EditItemIndex = IndexNotFound;
            subscriptionView.RowFilter = Session["SubscriptionRowFilter"].ToString();
            UpdateDataGrid();

            Session["RefreshInterval"] = 15000; // 15 seconds
        }
        private void DataGrid_EditCommand(object source, DataGridCommandEventArgs e)
        {
            Edit(e.Item);
        }

        /// <summary>
        /// Fills computed cells for each data row after binding; header rows only get a sort
        /// tooltip, and pager and footer rows are skipped. Rows with an RPN show presence,
        /// registration status, handset type and software version. Rows without one show handset
        /// data only when SUBSCRIBED.
        /// </summary>
        private void DataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
        {
            string str;
            switch (e.Item.ItemType)
            {
                case ListItemType.Header:
                    // Set sort text
                    e.Item.ToolTip = rm.GetString("Sort");
                    return;

                case ListItemType.Pager:
                case ListItemType.Footer:
                    return;
            }

            Subscription subscription = new Subscription((DectDataSet.SubscriptionRow)((DataRowView)e.Item.DataItem).Row);
            if (subscription != null)
            {
                // This runs for every bound row, so after any rebind the range anchor equals the
                // selected row and the call at the end highlights only that row.
                Session["SelectedFirstSub"] = dataGrid.SelectedIndex;

                e.Item.Cells[ColumnStatus].Text = rm.GetString(Subscription.GetStatusText(subscription.GetStatus()));

                if (subscription.GetSubsRPN().Length > 0)
                {
                    e.Item.Cells[ColumnApstatus].Text = rm.GetString(Subscription.GetAPStatusText(subscription.GetAPStatus()));

                    // Set REG status - do not translate errors
                    str = Subscription.GetREGStatusText(subscription.GetREGStatus());
                    // Registration texts starting with "E:" are shown untranslated; all others are
                    // looked up in the resources.
                    if (str.StartsWith("E:"))
                    {
                        e.Item.Cells[ColumnRegStatus].Text = str;
                    }
                    else
                    {
                        e.Item.Cells[ColumnRegStatus].Text = rm.GetString(str);
                    }
                    e.Item.Cells[ColumnPpModelID].Text = PpData.Instance().GetPpType(subscription.GetPpModelID());
                    e.Item.Cells[ColumnPpSwVersion].Text = GetSWVersionToDisplay(subscription.GetPpSwVersion());
                }
                else
                {
                    e.Item.Cells[ColumnApstatus].Text = string.Empty;
                    e.Item.Cells[ColumnRegStatus].Text = string.Empty;
                    if (subscription.GetStatus() == Subscription.Status.SUBSCRIBED)
                    {
                        e.Item.Cells[ColumnPpModelID].Text = PpData.Instance().GetPpType(subscription.GetPpModelID());
                        e.Item.Cells[ColumnPpSwVersion].Text = GetSWVersionToDisplay(subscription.GetPpSwVersion());
                    }
                    else
                    {
                        e.Item.Cells[ColumnPpModelID].Text = string.Empty;
                        e.Item.Cells[ColumnPpSwVersion].Text = string.Empty;
                    }
                }

                // Outside edit mode, a click anywhere on the row records whether Shift was held in
                // m_hiddenKey. It then fires the postback of the row's select LinkButton, which
                // raises DataGrid_SelectedIndexChanged.
                if (e.Item.ItemIndex != dataGrid.EditItemIndex)
                {
                    LinkButton txtNumber = (LinkButton)e.Item.Cells[ColumnSelect].Controls[0];
                    e.Item.Attributes["onclick"] = "m_hiddenKey.value=(window.event.shiftKey)? 'S':''; " +
                       ClientScript.GetPostBackClientHyperlink(txtNumber, string.Empty);
                }
                else
                {
                    // Only allow edit of number for FREE subscriptions
                    ((TextBox)e.Item.FindControl("editNumber")).Enabled = (subscription.GetStatus() == Subscription.Status.FREE);
                    if (subscription.GetSubsRPN() == null || subscription.GetSubsRPN().Length == 0)
                    {
                        // Only allow edit of RPN for non-registered subscriptions
                        ((TextBox)e.Item.FindControl("editRPN")).Enabled = false;
                    }
                    if (subscription.GetStatus() != Subscription.Status.ENABLED)
                    {
                        // Ony allow code edit during enable
                        ((TextBox)e.Item.FindControl("editPIN")).Enabled = false;
                    }
                }

                if (e.Item.ItemType == ListItemType.AlternatingItem
                    || e.Item.ItemType == ListItemType.Item
                    || e.Item.ItemType == ListItemType.SelectedItem)
                {
                    // Translate SelectedFlag
                    Label txtSelected = (Label)e.Item.FindControl("lblItemMultiSite");
                    Label txtnumber = (Label)e.Item.FindControl("lblNumber");
                    txtSelected.Text = string.Empty;

                    // The multi-site cell shows Yes or No only for SUBSCRIBED rows, found by
                    // comparing translated status text. It is Yes when the subscription's park
                    // number is non-zero and differs from the PARI of system 1.
                    if (e.Item.Cells[ColumnStatus].Text == rm.GetString(Subscription.GetStatusText(Subscription.Status.SUBSCRIBED)))
                    {
                        uint currParkParNumber = subscriptionManagement.GetParkFromSubscription(txtnumber.Text);
                        uint currPbxParNumber = dectManagement.GetPari(1);
                        if (currParkParNumber != 0 && currParkParNumber != currPbxParNumber)
                        {
                            txtSelected.Text = rm.GetString("Yes");
                        }
                        else
                        {
                            txtSelected.Text = rm.GetString("No");
                        }
                    }
                }
                else
                {
                    // The edit row's RPN box is filled as three hex digits, such as "00A", and
                    // limited to three characters, matching what Update parses.
                    TextBox txtRpn = (TextBox)e.Item.FindControl("editRPN");
                    txtRpn.MaxLength = 3;
                    txtRpn.Text = DataBinder.Eval(e.Item.DataItem, "RPN", RpnSpecifier);
                }
                
                HighlightSelectedItem(e.Item, (int)Session["SelectedFirstSub"], dataGrid.SelectedIndex);
            }
        }

        /// <summary>
        /// A page change drops the selection, edit row and anchor, restores the stored filter, and
        /// records the new page both on the grid and in Session for UpdateDataGrid.
        /// </summary>
        private void DataGrid_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
        {
            selectedNumbers.Clear();

            dataGrid.SelectedIndex = IndexNotFound;
            dataGrid.EditItemIndex = IndexNotFound;
            Session["SelectedFirstSub"] = IndexNotFound;

            subscriptionView.RowFilter = (string)Session["SubscriptionRowFilter"];
            // Update current page - both local and session-stored
            Session["SelectedPage"] = dataGrid.CurrentPageIndex = e.NewPageIndex;

            UpdateDataGrid();
        }

        /// <summary>
        /// Ignored while editing. Clicking the column already sorted ascending switches it to
        /// descending; any other click sorts that column ascending. So "Number ASC" becomes "Number
        /// DESC", and a click on Comment gives "Comment ASC". The order is kept in Session for
        /// Page_Load.
        /// </summary>
        private void DataGrid_SortCommand(object source, DataGridSortCommandEventArgs e)
        {
            diag.Trace(1, "SubscriptionsForm.Sort" + e.SortExpression);
            if (subscriptionView == null
                || subscriptionView.Table == null
                || dataGrid.EditItemIndex != IndexNotFound)
            {
                return;
            }

            if (subscriptionView.Sort == (e.SortExpression + " ASC"))
            {
                subscriptionView.Sort = e.SortExpression + " DESC";
            }
            else
            {
                subscriptionView.Sort = e.SortExpression + " ASC";
            }
            Session["SortSubs"] = subscriptionView.Sort;
            UpdateDataGrid();
        }

        private void DataGrid_UpdateCommand(object source, DataGridCommandEventArgs e)
        {
            Update(e.Item);
        }

        /// <summary>
        /// Hides every filter control, then shows only the set that belongs to usedFilter. Resize
        /// is placed at 120px from the top when the DNR panel shows, and at 85px otherwise.
        /// </summary>
        private void DisplayFilterControls()
        {
            m_lblDnrFrom.Style["Visibility"] = StyleHidden;
            m_lblDnrTo.Style["Visibility"] = StyleHidden;
            m_txtDnrFrom.Style["Visibility"] = StyleHidden;
            m_txtDnrTo.Style["Visibility"] = StyleHidden;
            m_ValidateDnrFrom.Style["Visibility"] = StyleHidden;
            m_ValidateDnrTo.Style["Visibility"] = StyleHidden;
            m_cmdOK.Style["Visibility"] = StyleHidden;
            m_DnrFromOptionsList.Style["Visibility"] = StyleHidden;
            m_txtDnrError.Style["Visibility"] = StyleHidden;

            m_lblRPN.Style["Visibility"] = StyleHidden;
            m_DropDownListRPN.Style["Visibility"] = StyleHidden;
            m_DropDownListHandsetType.Style["Visibility"] = StyleHidden;
            m_lblHandsetType.Style["Visibility"] = StyleHidden;
            m_DropDownListStatus.Style["Visibility"] = StyleHidden;
            m_lblSubscriptionStatus.Style["Visibility"] = StyleHidden;
            m_DropDownListAP.Style["Visibility"] = StyleHidden;
            m_lblAP.Style["Visibility"] = StyleHidden;
            m_DropDownListRegistrationStatus.Style["Visibility"] = StyleHidden;
            m_lblRegistrationStatus.Style["Visibility"] = StyleHidden;

            switch (usedFilter)
            {
                case Filter.DnrFilter:
                    m_lblDnrFrom.Style["Visibility"] = StyleVisible;
                    m_lblDnrTo.Style["Visibility"] = StyleVisible;
                    m_txtDnrFrom.Style["Visibility"] = StyleVisible;
                    m_txtDnrTo.Style["Visibility"] = StyleVisible;
                    m_ValidateDnrFrom.Style["Visibility"] = StyleVisible;
                    m_ValidateDnrTo.Style["Visibility"] = StyleVisible;
                    m_cmdOK.Style["Visibility"] = StyleVisible;
                    m_DnrFromOptionsList.Style["Visibility"] = StyleVisible;
                    m_txtDnrError.Style["Visibility"] = StyleVisible;
                    break;
                case Filter.RpnFilter:
                    m_lblRPN.Style["Visibility"] = StyleVisible;
                    m_DropDownListRPN.Style["Visibility"] = StyleVisible;
                    break;
                case Filter.PPTypeFilter:
                    m_DropDownListHandsetType.Style["Visibility"] = StyleVisible;
                    m_lblHandsetType.Style["Visibility"] = StyleVisible;
                    break;
                case Filter.StatusFilter:
                    m_DropDownListStatus.Style["Visibility"] = StyleVisible;
                    m_lblSubscriptionStatus.Style["Visibility"] = StyleVisible;
                    break;
                case Filter.APFilter:
                    m_DropDownListAP.Style["Visibility"] = StyleVisible;
                    m_lblAP.Style["Visibility"] = StyleVisible;
                    break;
                case Filter.RegistrationStatusFilter:
                    m_DropDownListRegistrationStatus.Style["Visibility"] = StyleVisible;
                    m_lblRegistrationStatus.Style["Visibility"] = StyleVisible;
                    break;
                default:
                    break;

            }
            if (usedFilter == Filter.NoFilter)
            {
                Resize.Attributes.Remove("style");
                Resize.Attributes.Add("style", "Z-INDEX: 105; LEFT: 0px; POSITION: absolute; TOP: 85px");
            }
            else if (usedFilter == Filter.DnrFilter)
            {
                Resize.Attributes.Remove("style");
                Resize.Attributes.Add("style", "Z-INDEX: 105; LEFT: 0px; POSITION: absolute; TOP: 120px");
            }
            else
            {
                Resize.Attributes.Remove("style");
                Resize.Attributes.Add("style", "Z-INDEX: 105; LEFT: 0px; POSITION: absolute; TOP: 85px");
            }
        }

        /// <summary>
        /// Returns false while another row is in edit mode, or when the session lost its row
        /// filter; in that case the refresh interval is set to int.MinValue. Otherwise it captures
        /// the row's old values and puts the row into edit mode.
        /// </summary>
        private bool Edit(DataGridItem item)
        {
            diag.Trace(1, "SubscriptionsForm.Edit, item:" + item.ItemIndex);
            if (IsEditing)
            {
                return false;
            }

            if (Session["SubscriptionRowFilter"] == null)
            {
                // Session has terminated
                diag.Event("Session has timed out, refresh browser window");
                Session["RefreshInterval"] = int.MinValue;
                return false;
            }
            // The stored filter must be restored before indexing, so the view lists the same rows
            // the grid shows.
            subscriptionView.RowFilter = Session["SubscriptionRowFilter"].ToString();

            // Absolute position in the filtered view. With a page size of 20, page index 2 and
            // item 3, it reads view row 43.
            int currentIndex = dataGrid.PageSize * dataGrid.CurrentPageIndex + item.ItemIndex;
            Session[CurrentSub] = subscriptionView[currentIndex][0].ToString();
            Session[CurrentRadio] = subscriptionView[currentIndex]["RPN"].ToString();
            Session[CurrentPin] = subscriptionView[currentIndex][ColumnPin].ToString();

            dataGrid.SelectedIndex = item.ItemIndex;
            dataGrid.EditItemIndex = item.ItemIndex;
            UpdateDataGrid();

            // txtSelected belongs to the item passed in, which was created before the rebind, so
            // its multi-site text can be copied onto the new edit row's label.
            Label txtSelected = (Label)item.FindControl("lblItemMultiSite");
            Label txtEditMultiSite = (Label)dataGrid.Items[item.ItemIndex].FindControl("lblEditItemMultiSite");
            txtEditMultiSite.Text = txtSelected.Text;

            Session["RefreshInterval"] = int.MaxValue;  // Refresh upon reception of Update Event
            return true;
        }

        /// <summary>
        /// A row counts as selected when its hidden lblSelected label is "Y" or it is the grid's
        /// SelectedIndex. The edit row has no lblNumber label, so its number is read from
        /// subscriptionView at the item's index.
        /// </summary>
        private ArrayList GetSelectedNumbers()
        {
            ArrayList selectedNumbers = new ArrayList(MaxToDelete);
            foreach (DataGridItem item in dataGrid.Items)
            {
                if(((Label)item.FindControl("lblSelected")).Text == "Y" || item.ItemIndex == dataGrid.SelectedIndex)
	            {
                    string strNumber;
                    if (item.ItemType != ListItemType.EditItem)
                    {
                        strNumber = ((Label)item.FindControl("lblNumber")).Text;
                    }
                    else
                    {
                        strNumber = subscriptionView[item.ItemIndex][0].ToString();
                    }
                    selectedNumbers.Add(strNumber);
	            }                
            }
            return selectedNumbers;
        }

        /// <summary>
        /// Highlights rows between first and last inclusive and records the choice in lblSelected,
        /// which GetSelectedNumbers reads. A first of -1 means a single-row range at last, and a
        /// reversed pair is swapped. It returns true when the item is inside the range.
        /// </summary>
        private bool HighlightSelectedItem(DataGridItem item, int first, int last)
        {
            if (first == IndexNotFound)
            {
                first = last;
            }
            else if (first > last)
            {
                int temp = first;
                first = last;
                last = temp;
            }

             
            if (item.ItemIndex >= first && item.ItemIndex <= last) 
            {
                ((Label)item.FindControl("lblSelected")).Text = "Y";
                item.BackColor = dataGrid.SelectedItemStyle.BackColor;
                item.ForeColor = dataGrid.SelectedItemStyle.ForeColor;
                return true;
            }
            else
            {
                ((Label)item.FindControl("lblSelected")).Text = string.Empty;
                item.BackColor = dataGrid.ItemStyle.BackColor;
                item.ForeColor = dataGrid.ItemStyle.ForeColor;
                return false;
            }
        }

        /// <summary>
        /// Creates the view and attaches the grid and command-button handlers that OnInit needs
        /// before postback events are raised.
        /// </summary>
        private void InitializeComponent()
        {    
            this.subscriptionView = new System.Data.DataView();
            ((System.ComponentModel.ISupportInitialize)(this.subscriptionView)).BeginInit();
            this.dataGrid.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.DataGrid_PageIndexChanged);
            this.dataGrid.CancelCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.DataGrid_CancelCommand);
            this.dataGrid.EditCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.DataGrid_EditCommand);
            this.dataGrid.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.DataGrid_SortCommand);
            this.dataGrid.UpdateCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.DataGrid_UpdateCommand);
            this.dataGrid.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(DataGrid_ItemDataBound);
            this.m_cmdEnable.Command += new System.Web.UI.WebControls.CommandEventHandler(this.m_cmdEnable_Command);
            this.m_cmdDisable.Command += new System.Web.UI.WebControls.CommandEventHandler(this.m_cmdDisable_Command);
            this.m_cmdRemove.Command += new System.Web.UI.WebControls.CommandEventHandler(this.m_cmdRemove_Command);
            this.m_cmdDeleteNumber.Command += new System.Web.UI.WebControls.CommandEventHandler(this.m_cmdDeleteNumber_Command);
            this.m_cmdOK.Command += new System.Web.UI.WebControls.CommandEventHandler(this.m_cmdOK_Command);

            // 
            // MainForm
            // It is necessary to explicitley name the ID to MainForm, since WebForm1 is the name of the AppMainForm
            this.ID = "MainForm";            // This must alwasy be here - sometimes the MainForm appears WebForm1
            ((System.ComponentModel.ISupportInitialize)(this.subscriptionView)).EndInit();
        }

        /// <summary>
        /// A selection is valid only when the view has rows and SelectedIndex points at an item on
        /// the current page; otherwise the status asks the user to select a row.
        /// </summary>
        private bool IsSelectionValid()
        {
            if ((subscriptionView.Count > 0)
                && dataGrid.SelectedIndex >= 0
                && dataGrid.SelectedIndex < dataGrid.Items.Count)
            {
                return true;
            }
            m_lblStatus.Text = rm.GetString("Please select a Subscription");
            return false;
        }

        /// <summary>
        /// The old number comes from Session because Edit stored it. Empty RPN or PIN boxes fall
        /// back to the old values. A non-hex RPN makes Convert throw, and the catch shows that
        /// message. On success it leaves edit mode, restores the filter, rebinds and resets the
        /// refresh interval. It returns false when validation, the update or an exception stops it.
        /// </summary>
        private bool Update(DataGridItem item)
        {
            diag.Trace(1, "SubscriptionsForm.Update");
            refreshLblStatus = true;
            try
            {
                // Get values for current subscription - delete does only supply session value.
                string strCurrentSub = Session[CurrentSub].ToString();
                string strNumber = ((TextBox)item.FindControl("editNumber")).Text;
                string strComment = ((TextBox)item.FindControl("editComment")).Text;
                string strRadio = ((TextBox)item.FindControl("editRPN")).Text;
                if (strRadio == null || strRadio.Length == 0)
                {
                    // Not allowed or not specified - reuse the current
                    strRadio = Session[CurrentRadio].ToString();
                }
                else
                {
                    // "1f" parses as 31 and is stored as "01F".
                    strRadio = string.Format(RpnSpecifier, Convert.ToInt32(strRadio, RpnBase));
                }

                // The RPN existence check runs only when the box was enabled, meaning the
                // subscription already had an RPN.
                if (((TextBox)item.FindControl("editRPN")).Enabled == true)
                {
                    // Check whether specified RPN exists
                    DectDataSet.RadioDataTable radioDataTable = Data.Instance().GetRadios();
                    DectDataSet.RadioRow radio = radioDataTable.FindByRPN(Convert.ToInt32(strRadio, RpnBase));
                    if (radio == null)
                    {
                        diag.Trace(1, "The specified subscription's RPN = " + strRadio + " does not exist.");
                        m_lblStatus.Text = rm.GetString("The specified subscription's RPN does not exist");
                        // Keeps this message from being overwritten when IsEditing is evaluated
                        // later in the request.
                        refreshLblStatus = false;
                        return false;
                    }
                }

                string strNewPin = ((TextBox)item.FindControl("editPIN")).Text;
                if (strNewPin == null || strNewPin.Length == 0)
                {
                    strNewPin = Session[CurrentPin].ToString();
                }
                if (subscriptionManagement.Update(strCurrentSub, strNumber, strComment, Session[CurrentRadio].ToString(), strRadio, Session[CurrentPin].ToString(), strNewPin) == false)
                {
                    UpdateStatus();
                    return false;
                }

                dataGrid.EditItemIndex = IndexNotFound;
                subscriptionView.RowFilter = Session["SubscriptionRowFilter"].ToString();

                // Always Update Datagrid - e.g. terminate will affect other subscriptions !
                UpdateDataGrid();
                Session["RefreshInterval"] = 15000;  // 15 seconds
            }
            catch (Exception ex)
            {
                diag.Exception(ex);
                m_lblStatus.Text = ex.Message;
                return false;
            }
            UpdateStatus();
            return true;
        }

        /// <summary>
        /// Rebinds the grid and shows the park label bold at size 12 when any subscription is
        /// ENABLED, or at the status label's size otherwise. When the stored page is above 1 and no
        /// more than PageCount, it is written back to CurrentPageIndex. Exceptions are only logged.
        /// </summary>
        private void UpdateDataGrid()
        {
            try
            {
                dataGrid.DataBind();

                if (subscriptionManagement.CountStatus(Subscription.Status.ENABLED) > 0)
                {
                    m_lblPark.ControlStyle.Font.Bold = true;
                    m_lblPark.ControlStyle.Font.Size = 12;
                }
                else
                {
                    m_lblPark.ControlStyle.Font.Bold = false;
                    m_lblPark.ControlStyle.Font.Size = m_lblStatus.ControlStyle.Font.Size;
                }
                if (dataGrid.PageCount > 1 && (int)Session["SelectedPage"] > 1 
                    && (int)Session["SelectedPage"] <= dataGrid.PageCount)
                {
                    // Select appropiate page
                    dataGrid.CurrentPageIndex = (int)Session["SelectedPage"];
                }
            }
            catch (Exception ex)
            {
                diag.Exception(ex);
            }
        }

        /// <summary>
        /// Deletes up to MaxWorkingSubscriptions numbers and saves the data. It then recomputes the
        /// page count from the view's rows. With 40 rows left at a page size of 20 there are 2
        /// pages, so a grid on page index 2 moves to index 1 and its selection is cleared. Later
        /// steps trim a selection beyond the page, refresh the button scripts, and reset
        /// SelectedSub when no rows remain.
        /// </summary>
        private void m_cmdDeleteNumber_Command(object sender, CommandEventArgs e)
        {
            diag.Trace(1, "SubscriptionsForm.Delete");
            selectedNumbers = GetSelectedNumbers();
            if (!IsSelectionValid())
            {
                return;
            }
            if (IsEditing)
            {
                return;
            }
            int count = selectedNumbers.Count < MaxWorkingSubscriptions ? selectedNumbers.Count : MaxWorkingSubscriptions;
            for (int index = 0; index < count; index++)
            {
                subscriptionManagement.DeleteNumber(selectedNumbers[index].ToString(), false);
            }
            Data.Instance().Save();
            // Ceiling division: 41 rows at 20 per page gives 3 pages, and 0 rows gives 0, which is
            // why the page index is only moved when noPages is positive.
            int noPages = (int)Math.Ceiling((subscriptionView.Count) / (double)dataGrid.PageSize);
            if (dataGrid.CurrentPageIndex >= noPages)
            {
                if (noPages > 0)
                {
                    dataGrid.CurrentPageIndex = noPages - 1;
                }
                selectedNumbers.Clear();
                dataGrid.SelectedIndex = IndexNotFound;
                Session["SelectedFirstSub"] = IndexNotFound;

                foreach (DataGridItem item in dataGrid.Items)
                {
                    HighlightSelectedItem(item, (int)Session["SelectedFirstSub"], dataGrid.SelectedIndex);
                }
                Session["SelectedSubscriptions"] = GetSelectedNumbers();
            }
            UpdateDataGrid();
            UpdateStatus();

            // If the selected index now lies past the rebound page's items, the selection moves to
            // the last item when the anchor is still on the page. Otherwise all selection is
            // cleared and the button scripts are refreshed with the new count.
            if (dataGrid.SelectedIndex > dataGrid.Items.Count)
            {
                if ((int)Session["SelectedFirstSub"] < dataGrid.Items.Count)
                {
                    dataGrid.SelectedIndex = dataGrid.Items.Count - 1;
                }
                else
                {
                    Session["SelectedFirstSub"] = IndexNotFound;
                    dataGrid.SelectedIndex = IndexNotFound;
                    selectedNumbers.Clear();
                }
                foreach (DataGridItem item in dataGrid.Items)
                {
                    HighlightSelectedItem(item, (int)Session["SelectedFirstSub"], dataGrid.SelectedIndex);
                }
                Session["SelectedSubscriptions"] = GetSelectedNumbers();
                AddWarningMessageBoxes();
            }
            if(subscriptionView.Count==0)
            {
                Session["SelectedSub"] = IndexNotFound;
            }
        }

        /// <summary>
        /// For each of up to MaxWorkingSubscriptions numbers, FwuManager.RemoveHandsetWhenPresent
        /// is called before the subscription is disabled.
        /// </summary>
        private void m_cmdDisable_Command(object sender, CommandEventArgs e)
        {
            diag.Trace(1, "SubscriptionsForm.Disable");
            selectedNumbers = GetSelectedNumbers();
            if (!IsSelectionValid())
            {
                return;
            }
            if (IsEditing)
            {
                return;
            }
            int count = selectedNumbers.Count < MaxWorkingSubscriptions ? selectedNumbers.Count : MaxWorkingSubscriptions;
            for (int index = 0; index < count; index++)
            {
                Global.FwuManager.RemoveHandsetWhenPresent(Convert.ToString(selectedNumbers[index]));
                subscriptionManagement.Disable(Convert.ToString(selectedNumbers[index]));
            }

            UpdateDataGrid();
            UpdateStatus();
        }

        /// <summary>
        /// Enables up to MaxWorkingSubscriptions selected numbers in grid order, then rebinds and
        /// shows the status text left by subscriptionManagement.
        /// </summary>
        private void m_cmdEnable_Command(object sender, CommandEventArgs e)
        {
            diag.Trace(1, "SubscriptionsForm.Enable");
            selectedNumbers = GetSelectedNumbers();
            if (!IsSelectionValid())
            {
                return;
            }
            if (IsEditing)
            {
                return;
            }

            int count = selectedNumbers.Count < MaxWorkingSubscriptions ? selectedNumbers.Count : MaxWorkingSubscriptions;
            for (int index = 0; index < count; index++)
            {
                subscriptionManagement.Enable(Convert.ToString(selectedNumbers[index]));
            }

            UpdateDataGrid();
            UpdateStatus();
        }

        /// <summary>
        /// Stores the typed range and option in Session so Page_Load can replay them, builds the
        /// range condition, and restarts at page 0. If building the filter throws, the translated
        /// message, or the raw one when no resource exists, is shown in m_txtDnrError and the
        /// previous grid stays.
        /// </summary>
        private void m_cmdOK_Command(object sender, CommandEventArgs e)
        {
            diag.Trace(1, "SubscriptionsForm.m_cmdOK_Command, From : " + m_txtDnrFrom.Value + " To : " + m_txtDnrTo.Value + " Filter option: " + m_DnrFromOptionsList.SelectedIndex);
            try
            {
                Session["SelectedDnrFrom"] = m_txtDnrFrom.Value;
                Session["SelectedDnrTo"] = m_txtDnrTo.Value;
                Session["SelectedDnrFilterOption"] = m_DnrFromOptionsList.SelectedIndex;
                subscriptionView.RowFilter = defaultRowFilter;

                string filter = SubscriptionManagement.GetSubscriptionViewFilter(m_txtDnrFrom.Value, m_txtDnrTo.Value, m_DnrFromOptionsList.SelectedIndex);
                if(filter.Length>0)
                {
                    subscriptionView.RowFilter = string.Format(CultureInfo.InvariantCulture, "{0} AND {1}", defaultRowFilter, filter);
                }

                dataGrid.CurrentPageIndex = 0;
                Session["SubscriptionRowFilter"] = subscriptionView.RowFilter;
                UpdateDataGrid();
            }
            catch (Exception ex)
            {
                diag.Exception(ex);

                // Translate filter error messages
                m_txtDnrError.Text = rm.GetString(ex.Message);
                if (m_txtDnrError.Text.Length == 0)
                {
                    m_txtDnrError.Text = ex.Message;
                }
                m_txtDnrError.Visible = true;
            }
        }

        /// <summary>
        /// Same flow as disable, but calls Remove for each of up to MaxWorkingSubscriptions numbers
        /// after FwuManager.RemoveHandsetWhenPresent.
        /// </summary>
        private void m_cmdRemove_Command(object sender, CommandEventArgs e)
        {
            diag.Trace(1, "SubscriptionsForm.Remove");
            selectedNumbers = GetSelectedNumbers();
            if (!IsSelectionValid())
            {
                return;
            }
            if (IsEditing)
            {
                return;
            }

            int count = selectedNumbers.Count < MaxWorkingSubscriptions ? selectedNumbers.Count : MaxWorkingSubscriptions;
            for (int index = 0; index < count; index++)
            {
                Global.FwuManager.RemoveHandsetWhenPresent(Convert.ToString(selectedNumbers[index]));
                subscriptionManagement.Remove(Convert.ToString(selectedNumbers[index]));
            }
            UpdateDataGrid();
            UpdateStatus();
        }
    }
}
