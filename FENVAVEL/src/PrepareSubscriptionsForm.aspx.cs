/*
 * Serves a page that lists subscriptions from a shared data set, filtered to DectSystemID 2, where
 * the user selects a range of rows, edits one row inline, and enables, disables, terminates,
 * deletes, exports or clears them. Page_Load takes the managers and resource manager from session,
 * binds the DataView, and redirects away when GetPari(2) is 0 or no subscriptions exist; it then
 * translates the labels and rebinds the grid. The selected range is kept in session as an anchor
 * row and a current row, and each row in it is marked in a hidden lblSelected label; the command
 * handlers read that label to choose the numbers they act on. Edit state is the grid's
 * EditItemIndex plus the original number and PIN in session, and while it is set the bulk
 * commands, sorting and the Shift+E shortcut are refused.
 */
namespace FENVAVEL
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Data;
    using System.Globalization;
    using System.Threading;
    using System.Text;

    /// <summary>
    /// Each handler runs against the session-held SubscriptionManagement and DectManagement and
    /// rebinds the grid afterwards, so the shown rows match the data set after every change.
    /// </summary>
    public class PrepareSubscriptionsForm : Page
    {
        #region Private Constants
        /// <summary>
        /// Session key for the number the edited row had before editing; Update passes it as the
        /// key of the row to change.
        /// </summary>
        private const string CURRENT_SUB = "CurrentSub";
        /// <summary>
        /// Indexes the columns of a subscriptionView row, not the grid cells.
        /// </summary>
        private const int COLUMN_NUMBER = 0;
        /// <summary>
        /// Grid cell index; ItemDataBound writes the translated status text into this cell.
        /// </summary>
        private const int COLUMN_STATUS = 1;
        /// <summary>
        /// Indexes the PIN column of a subscriptionView row in Edit, while COLUMN_PIN indexes the
        /// grid column for its header; both are 2.
        /// </summary>
        private const int ColumnPin = 2;
        private const int COLUMN_COMMENT = 3;
        /// <summary>
        /// Grid cell whose first control is the row's select LinkButton; the row's onclick posts
        /// back as that button.
        /// </summary>
        private const int COLUMN_SELECT = 4;
        /// <summary>
        /// Must be the index of an EditCommandColumn in the markup, because TranslateUI casts this
        /// column to that type.
        /// </summary>
        private const int COLUMN_EDIT = 5;
        private const int COLUMN_PIN = 2;
        private const int COLUMN_PREPARE_NUMBER = 6;
        /// <summary>
        /// Session key for the PIN the edited row had before editing; Update sends it as the old
        /// PIN and falls back to it when the PIN box is empty.
        /// </summary>
        private const string CurrentPin = "CurrentPIN";
        #endregion
        #region Protected Members
        protected DectDataSet      dectDataSet;
        protected DectManagement   dectManagement;
        protected Diag             diag;
        protected bool             isMultiSite;
        protected System.Resources.ResourceManager rm;
        /// <summary>
        /// Taken from session on every load and put into prepare mode before any other use.
        /// </summary>
        protected SubscriptionManagement subscriptionManagement;
        /// <summary>
        /// Created in InitializeComponent and pointed at the shared Subscription table on each
        /// load; grid row indexes are used as indexes into this view, so the grid must show its
        /// rows in the view's order.
        /// </summary>
        protected System.Data.DataView subscriptionView;
        #endregion
        #region Protected Controls
        // Controls On Form
        protected System.Web.UI.WebControls.Label m_lblTitle;
        protected System.Web.UI.WebControls.Panel m_MenuPanel;
        protected System.Web.UI.WebControls.Panel m_MainMenuPanel;
        protected System.Web.UI.WebControls.Table m_SubsMenuHeader;

        protected System.Web.UI.WebControls.LinkButton  m_cmdEnable;
        protected System.Web.UI.WebControls.Image       m_imgEnable;
        protected System.Web.UI.WebControls.Literal      m_txtEnable;

        protected System.Web.UI.WebControls.LinkButton  m_cmdDisable;
        protected System.Web.UI.WebControls.Image       m_imgDisable;
        protected System.Web.UI.WebControls.Literal     m_txtDisable;

        protected System.Web.UI.WebControls.LinkButton  m_cmdRemove;
        protected System.Web.UI.WebControls.Image       m_imgRemove;
        protected System.Web.UI.WebControls.Literal     m_txtRemove;

        protected System.Web.UI.WebControls.LinkButton  m_cmdDeleteNumber;
        protected System.Web.UI.WebControls.Image       m_imgDeleteNumber;
        protected System.Web.UI.WebControls.Literal      m_txtDeleteNumber;

        protected System.Web.UI.WebControls.LinkButton  m_cmdExport;
        protected System.Web.UI.WebControls.Image       m_imgExport;
        protected System.Web.UI.WebControls.Literal      m_txtExport;

		protected System.Web.UI.WebControls.LinkButton m_cmdClearHost;
		protected System.Web.UI.WebControls.Image m_imgClearHost;
        protected System.Web.UI.WebControls.Literal      m_txtClearHost;
		
		protected System.Web.UI.WebControls.Label m_lblStatus;
        protected System.Web.UI.WebControls.Label m_lblPark;
		
        /// <summary>
        /// Only written to the trace in Page_Load.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden m_txtHiddenScrollPos;
        
		protected System.Web.UI.WebControls.DataGrid m_DataGrid;

        protected System.Web.UI.WebControls.Image m_imgSubscriptions;
        /// <summary>
        /// Holds "S" when the row click was made with Shift held; set by the onclick script built
        /// in ItemDataBound.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden  m_hiddenKey;
        #endregion

        /// <summary>
        /// True while a row is in edit mode, and in that case it also writes the "finish editing"
        /// message into the status label, so callers can just return.
        /// </summary>
        private bool IsEditing
        {
            get
            {
                if (m_DataGrid.EditItemIndex == -1)
                {
                    return false;
                }
                m_lblStatus.Text = rm.GetString("Please finish editing first");
                return true;
            }
        }

        /// <summary>
        /// Adds a browser confirm to Terminate and Disable; if the user cancels, the onclick
        /// returns false and no postback happens.
        /// </summary>
        public void AddConfirmMessageBoxes()
        {
            // Backslashes are escaped before quotes so the JavaScript string literal stays well
            // formed: "it's" becomes it\'s. Escaping quotes first would double the backslash that
            // was just added.
            m_cmdRemove.Attributes.Add("onclick", "return window.confirm('" +
                rm.GetString("Do you really want to terminate the selected subscription(s) ? This is only allowed if the handset is unreachable or defect ! Normally, you should Disable a Subscription").Replace("\\", "\\\\").Replace("'", "\\'") + "')");
            m_cmdDisable.Attributes.Add("onclick", "return window.confirm('" +
                rm.GetString("Do you really want to disable the selected subscription(s) ?").Replace("\\", "\\\\").Replace("'", "\\'") + "')");
        }
        
        /// <summary>
        /// Sets every visible text from the resource manager on each request, so rm must already be
        /// loaded; Page_Load calls this before binding the grid.
        /// </summary>
        public void TranslateUI()
        {
        	#region "TranslateUI"
        	// Title
            m_lblTitle.Text = rm.GetString("Prepare Subscriptions");
            // The header table's first cell repeats the title.
            m_SubsMenuHeader.Rows[0].Cells[0].Text = m_lblTitle.Text;

            // Buttons
            if (isMultiSite)
            {
                m_txtEnable.Text = rm.GetString("Enable for Multi-Site");
            }
            else
            {
                m_txtEnable.Text = rm.GetString("Enable");
            }
            m_txtDisable.Text = rm.GetString("Disable");
            m_txtRemove.Text = rm.GetString("Terminate");
            m_txtDeleteNumber.Text = rm.GetString("Delete Number");
            m_txtExport.Text = rm.GetString("Export (Prepared)");
            m_txtClearHost.Text = rm.GetString("Clear Host");
            
            m_cmdEnable.ToolTip = rm.GetString("Enable Free Numbers for Subscription (Shift+E)");
            m_cmdDisable.ToolTip = rm.GetString("Disable Subscriptions and Clear Handset to Free Number");
            m_cmdRemove.ToolTip = rm.GetString("Terminate Subscriptions directly to Free Number. Handset will not be Cleared. Strictly for Unreachable or Defect Handsets");
            m_cmdDeleteNumber.ToolTip = rm.GetString("Delete Free Numbers from Range");
            m_cmdExport.ToolTip = rm.GetString("Export All Prepared Subscriptions");
            m_cmdClearHost.ToolTip = rm.GetString("Clear All Prepared Subscriptions From Host");

            // Image tooltips copy the link tooltips so hovering either the icon or the text gives
            // the same hint.
            m_imgEnable.ToolTip = m_cmdEnable.ToolTip;
            m_imgDisable.ToolTip = m_cmdDisable.ToolTip;
            m_imgRemove.ToolTip = m_cmdRemove.ToolTip;
            m_imgDeleteNumber.ToolTip = m_cmdDeleteNumber.ToolTip;
            m_imgExport.ToolTip = m_cmdExport.ToolTip;
            m_imgClearHost.ToolTip = m_cmdClearHost.ToolTip;

            // Data grid tooltip and area around it
            m_DataGrid.ToolTip = rm.GetString("Select Subscription");
            string parkFormat = rm.GetString("Park : {0}");
            // Uses system 2, the same system the view's row filter selects.
            m_lblPark.Text = String.Format(parkFormat, dectManagement.GetPark(2));
            // Columns 0, 1 and 3 are set by literal index and match COLUMN_NUMBER, COLUMN_STATUS
            // and COLUMN_COMMENT.
            m_DataGrid.Columns[0].HeaderText = rm.GetString("Number");
            m_DataGrid.Columns[1].HeaderText = rm.GetString("Status");
            m_DataGrid.Columns[COLUMN_PIN].HeaderText = rm.GetString("PIN");
            m_DataGrid.Columns[3].HeaderText = rm.GetString("Comment");
            EditCommandColumn editCommandColumn = (EditCommandColumn)m_DataGrid.Columns[COLUMN_EDIT];
            editCommandColumn.EditText = rm.GetString("Edit");	
            editCommandColumn.UpdateText = rm.GetString("OK");	
            editCommandColumn.CancelText = rm.GetString("Cancel");
        	#endregion
        }

        
        /// <summary>
        /// Shows the stored status message, or a numbered list of hints when there is none.
        /// </summary>
        public void UpdateStatus()
        {
            // On the first request any status left from an earlier page is cleared, so the hint
            // list shows instead.
            if (!IsPostBack)
            {
                subscriptionManagement.SetStatusText(string.Empty);
            }
            
            m_lblStatus.Text = subscriptionManagement.GetTranslatedStatusText(rm);
            
            // The label text is HTML; the hints form an ordered list, and the first hint depends
            // on multi-site mode.
            if (m_lblStatus.Text.Length == 0)
            {
                    StringBuilder editStatus = new StringBuilder("<ol>");
                    if (isMultiSite)
                    {
                        editStatus.AppendFormat("<li>{0}</li>", rm.GetString("PrepHintPariSari"));
                    }
                    else
                    {
                        editStatus.AppendFormat("<li>{0}</li>", rm.GetString("PrepHintPari"));
                    }
        
                    editStatus.AppendFormat("<li>{0}</li>", rm.GetString("PrepHintAddRange"));
                    editStatus.AppendFormat("<li><b>{0}</b></li>", rm.GetString("PrepHintSub"));
                    editStatus.AppendFormat("<li><b>{0}</b></li>", rm.GetString("PrepHintExport"));
                    editStatus.AppendFormat("<li>{0}</li></ol>", rm.GetString("PrepHintImport"));

                m_lblStatus.Text = editStatus.ToString();
            }
        }

        /// <summary>
        /// InitializeComponent must run before base.OnInit so that subscriptionView exists and the
        /// grid and button events are wired before any load or postback event is raised.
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
        /// The script is chosen here, after the postback events, so an Edit or Update made in this
        /// request decides whether Shift+E is active.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            AddClientScriptBlocks();
        }

        /// <summary>
        /// Loads state, applies the redirects, then binds and labels the grid; the order matters
        /// because TranslateUI and the grid binding both need rm, the view and isMultiSite to be
        /// set first.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            Session["PageType"] = "MULTI";
            string traceText = "PrepareSubscriptionsForm.Page_Load, ThreadID:" + Thread.CurrentThread.ManagedThreadId +
                ", IsPostBack:" + IsPostBack + ", ScrollPos:" + m_txtHiddenScrollPos.Value;
            diag = Global.GetDiag();
            diag.Trace(1, traceText);

            // The session objects and the shared data set are read inside a lock on typeof(Data),
            // so this setup does not overlap other code that takes the same lock.
            lock (typeof(Data))
            {
                subscriptionManagement = (SubscriptionManagement)Session["SubscriptionManagement"];
                subscriptionManagement.SetPrepareMode(true);
                dectManagement = (DectManagement)Session["DectManagement"];
                rm = (System.Resources.ResourceManager)Session["ResourceManager"];
                CultureInfo culture = Global.UserCulture(Request);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
                dectDataSet = Data.Instance().GetDataSet();
                // The view is rebuilt from session on each request: the table, the sort saved by
                // the sort handler, and the filter to DectSystemID 2.
                subscriptionView.Table = dectDataSet.Subscription;
                subscriptionView.Sort = (string)Session["SortPrepSubs"];
                subscriptionView.RowFilter = "DectSystemID = '2'";
            }

            // Called on every load before GetPari(2) is checked.
            dectManagement.AddPrepareSystem();
            try
            {
                if (dectManagement.GetPari(2) == 0)
                {
                    // Response.Redirect with true ends the response by raising
                    // ThreadAbortException; the catch only traces it, and the abort is raised
                    // again after the catch, so the rest of the load does not run.
                    Response.Redirect("PariForm.aspx", true);
                }
            }
            catch (ThreadAbortException ex)
            {
                diag.Trace(1, String.Format(CultureInfo.InvariantCulture, "{0}.{1}: {2}", this.GetType(),
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString()));
            }

            if (!IsPostBack)
            {
                // On the first request a SARI other than 0 or uint.MaxValue turns on multi-site
                // mode; clearing the host sets it to uint.MaxValue, so it then counts as unset.
                uint sari = dectManagement.GetSari(2);
                if (sari != 0 && sari != uint.MaxValue)
                {
                    Session["PrepMultiSiteSub"] = true;
                }
            }

            try
            {
                if (subscriptionManagement.CountTotal() == 0)
                {
                    // With no subscriptions at all the user is sent to add a range first.
                    Response.Redirect("PackAndGoAddRangeForm.aspx", true);
                }
            }
            catch (ThreadAbortException ex)
            {
                diag.Trace(1, String.Format(CultureInfo.InvariantCulture, "{0}.{1}: {2}", this.GetType(),
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString()));
            }

            // Expects the session to hold a bool under this key on every request, postbacks
            // included.
            isMultiSite = (bool)Session["PrepMultiSiteSub"];

            if (!IsPostBack)
            {
                m_DataGrid.SelectedItemStyle.BackColor = Global.m_SelectedItemStyleBackColor;
                m_DataGrid.SelectedItemStyle.ForeColor = Global.m_SelectedItemStyleForeColor;
                // Edit rows use the same colours as selected rows.
                m_DataGrid.EditItemStyle.BackColor = m_DataGrid.SelectedItemStyle.BackColor;
                m_DataGrid.EditItemStyle.ForeColor = m_DataGrid.SelectedItemStyle.ForeColor;
                // Restores the selection saved by the selection handler, or -1 after the last
                // number was deleted.
                m_DataGrid.SelectedIndex = (int)Session["SelectedPrepSub"];
            }

            bool anyChanges = false;
            // AnyChanges is set elsewhere, for example by ClearHost, to force a rebind on a
            // postback that would otherwise keep the grid from view state.
            if (Session["AnyChanges"] != null)
            {
                anyChanges = (bool)Session["AnyChanges"];
            }

            TranslateUI();

            if (!IsPostBack || anyChanges)
            {
                try
                {
                    UpdateDataGrid();
                }
                catch (Exception ex)
                {
                    diag.Exception(ex);
                }
                // The refresh interval is set back to 15000 here and in Cancel and Update; Edit
                // raises it to int.MaxValue.
                Session["RefreshInterval"] = 15000;
                Session["AnyChanges"] = false;
            }

            UpdateStatus();
            // The confirm boxes are added on every load because the attributes are set again each
            // request.
            AddConfirmMessageBoxes();
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.subscriptionView = new System.Data.DataView();
            ((System.ComponentModel.ISupportInitialize)(this.subscriptionView)).BeginInit();
            this.m_cmdEnable.Command += new CommandEventHandler(this.m_cmdEnable_Command);
            this.m_cmdDisable.Command += new CommandEventHandler(this.m_cmdDisable_Command);
            this.m_cmdRemove.Command += new CommandEventHandler(this.m_cmdRemove_Command);
            this.m_cmdDeleteNumber.Command += new CommandEventHandler(this.m_cmdDeleteNumber_Command);
            this.m_cmdExport.Command += new CommandEventHandler(this.m_cmdExport_Command);
            this.m_cmdClearHost.Command += new CommandEventHandler(this.m_cmdClearHost_Command);
            this.m_DataGrid.CancelCommand += new DataGridCommandEventHandler(this.m_DataGrid_CancelCommand);
            this.m_DataGrid.EditCommand += new DataGridCommandEventHandler(this.m_DataGrid_EditCommand);
            this.m_DataGrid.SortCommand += new DataGridSortCommandEventHandler(this.m_DataGrid_SortCommand);
            this.m_DataGrid.UpdateCommand += new DataGridCommandEventHandler(this.m_DataGrid_UpdateCommand);
            this.m_DataGrid.ItemDataBound += new DataGridItemEventHandler(this.m_DataGrid_ItemDataBound);
            ((System.ComponentModel.ISupportInitialize)(this.subscriptionView)).EndInit();
        }

        #region Render
        /// <summary>
        /// Each row's "$ctl00" child id is registered for event validation, so the postback the
        /// row's onclick script sends in that id's name is accepted. ASP.NET only allows this
        /// registration during rendering, which is why it is done here.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            foreach (DataGridItem item in m_DataGrid.Items)
            {
                this.ClientScript.RegisterForEventValidation(String.Format("{0}$ctl00", item.UniqueID));                                
            }
            base.Render(writer);
        }
        #endregion 

        /// <summary>
        /// A click on the row that is already selected opens it for editing. A click elsewhere
        /// first tries to save any open edit. The handler then works out the selected range from
        /// the Shift state and marks it.
        /// </summary>
        protected void m_DataGrid_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Second click on the same row: Session still holds the previous selection, so
            // equality means a repeated click.
            if ((int)Session["SelectedPrepSub"] == m_DataGrid.SelectedIndex)
            {
                Edit(m_DataGrid.Items[m_DataGrid.SelectedIndex]);
            }

            // If the edit cannot be saved, the selection goes back to the edited row so the user
            // stays on it; after Edit this test is false because Edit makes the edited row the
            // selected one.
            if (m_DataGrid.EditItemIndex != -1 &&
                m_DataGrid.SelectedIndex != m_DataGrid.EditItemIndex &&
                !Update(m_DataGrid.Items[m_DataGrid.EditItemIndex]))
            {
                m_DataGrid.SelectedIndex = m_DataGrid.EditItemIndex;
                try
                {
                    UpdateDataGrid();
                }
                catch (Exception ex)
                {
                    diag.Exception(ex);
                }
            }

            Session["SelectedPrepSub"] = m_DataGrid.SelectedIndex;

            int first;
            int last = m_DataGrid.SelectedIndex;
            // With Shift held the saved anchor is kept and the range runs from it to the clicked
            // row; otherwise the clicked row becomes the new anchor. Example: anchor 2,
            // Shift-click row 5 gives rows 2 to 5.
            if (m_hiddenKey.Value == "S")
            {
                first = (int)Session["SelectedFirstPrepSub"];
            }
            else
            {
                first = m_DataGrid.SelectedIndex;
                Session["SelectedFirstPrepSub"] = first;
            }

            // Shift-clicking above the anchor is allowed: anchor 2 and click 0 swap to first 0,
            // last 2.
            if (first > last)
            {
                int swap = first;
                first = last;
                last = swap;
            }

            diag.Trace(1, "PrepareSubscriptionsForm.Select, item:" + m_DataGrid.SelectedIndex +
                ", First:" + first + ", Last:" + last);

            int selectedCount = 0;
            foreach (DataGridItem item in m_DataGrid.Items)
            {
                if (HighlightSelectedItem(item, first, last))
                {
                    selectedCount++;
                }
            }

            // Example: anchor 2, Shift-click row 5 marks four rows and shows "4 Subscriptions
            // Selected".
            string selectedFormat = selectedCount == 1 ? "{0} Subscription Selected" : "{0} Subscriptions Selected";
            m_lblStatus.Text = Translation.Translate(rm, selectedFormat, new object[] { selectedCount });
        }

        private void AddClientScriptBlocks()
        {
            string script;
            // While a row is being edited the Shift+E shortcut is replaced by an empty handler.
            // This stops a stray keypress from posting an Enable in the middle of an edit. The
            // grid is asked directly, so the status of a refused update stays shown.
            if (m_DataGrid.EditItemIndex != -1)
            {
                script = @"<script language=javascript>
                    function OnKeyPress()
                    {
                    }
                    </script>";
            }
            else
            {
                script = @"<script language=javascript>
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

            if (!ClientScript.IsClientScriptBlockRegistered("EnableSubscription"))
            {
                ClientScript.RegisterClientScriptBlock(typeof(Page), "EnableSubscription", script);
            }
        }

        /// <summary>
        /// Puts one row into edit mode unless another is already open, and returns false in that
        /// case.
        /// </summary>
        private bool Edit(DataGridItem item)
        {
            diag.Trace(1, "PrepareSubscriptionsForm.Edit, item:" + item.ItemIndex);
            if (IsEditing)
            {
                return false;
            }

            // Stores the row's current number and PIN before editing starts, because the edit
            // boxes replace them and Update needs the old values as the key and the old PIN.
            Session[CURRENT_SUB] = subscriptionView[item.ItemIndex][COLUMN_NUMBER].ToString();
            Session[CurrentPin] = subscriptionView[item.ItemIndex][ColumnPin].ToString();
            m_DataGrid.SelectedIndex = item.ItemIndex;
            m_DataGrid.EditItemIndex = item.ItemIndex;
            try
            {
                UpdateDataGrid();
            }
            catch (Exception ex)
            {
                diag.Exception(ex);
            }
            // Set to int.MaxValue while the row is being edited; Cancel and Update set it back to
            // 15000.
            Session["RefreshInterval"] = int.MaxValue;
            return true;
        }

        /// <summary>
        /// Marks or unmarks one row for the given range and returns whether it lies inside it; the
        /// ends may come in either order. The "Y" in lblSelected is what the command handlers read
        /// on a later postback.
        /// </summary>
        private bool HighlightSelectedItem(DataGridItem item, int first, int last)
        {
            if (first > last)
            {
                int swap = first;
                first = last;
                last = swap;
            }

            if (item.ItemIndex >= first && item.ItemIndex <= last)
            {
                ((Label)item.FindControl("lblSelected")).Text = "Y";
                item.BackColor = m_DataGrid.SelectedItemStyle.BackColor;
                item.ForeColor = m_DataGrid.SelectedItemStyle.ForeColor;
                return true;
            }

            ((Label)item.FindControl("lblSelected")).Text = string.Empty;
            item.BackColor = m_DataGrid.ItemStyle.BackColor;
            item.ForeColor = m_DataGrid.ItemStyle.ForeColor;
            return false;
        }

        /// <summary>
        /// A selection is valid only when the view has rows and SelectedIndex points at a rendered
        /// grid item, which also rules out -1; otherwise it asks the user to select one.
        /// </summary>
        private bool IsSelectionValid()
        {
            diag.ExceptionIf(subscriptionView != null, "No Subscription view");
            if (subscriptionView.Count > 0 &&
                m_DataGrid.SelectedIndex >= 0 &&
                m_DataGrid.SelectedIndex < m_DataGrid.Items.Count)
            {
                return true;
            }
            m_lblStatus.Text = rm.GetString("Please select a Subscription");
            return false;
        }

        /// <summary>
        /// Saves the edit row through SubscriptionManagement.Update and closes the editor on
        /// success. On failure it shows the status text and leaves the row open, so the caller can
        /// keep the user on it.
        /// </summary>
        private bool Update(DataGridItem item)
        {
            diag.Trace(1, "PrepareSubscriptionsForm.Update");
            string currentNumber = (string)Session[CURRENT_SUB];
            string newNumber = ((TextBox)item.FindControl("editNumber")).Text;
            string comment = ((TextBox)item.FindControl("editComment")).Text;
            string pin = ((TextBox)item.FindControl("editPIN")).Text;
            // An empty PIN box means "keep the PIN": with the stored PIN "1234" both the old and
            // the new PIN sent become "1234".
            if (pin == null || pin.Length == 0)
            {
                pin = Session[CurrentPin].ToString();
            }

            if (!subscriptionManagement.Update(currentNumber, newNumber, comment, string.Empty, string.Empty,
                Session[CurrentPin].ToString(), pin))
            {
                UpdateStatus();
                return false;
            }

            m_DataGrid.EditItemIndex = -1;
            try
            {
                UpdateDataGrid();
            }
            catch (Exception ex)
            {
                diag.Exception(ex);
            }
            Session["RefreshInterval"] = 15000;
            UpdateStatus();
            return true;
        }

        /// <summary>
        /// DataBind raises ItemDataBound for every row, which sets status text, click scripts, edit
        /// boxes and highlighting. The park label is then shown bold at size 12 while any
        /// subscription is enabled, and at the status label's size otherwise.
        /// </summary>
        private void UpdateDataGrid()
        {
            try
            {
                m_DataGrid.DataBind();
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
            }
            catch (Exception ex)
            {
                diag.Exception(ex);
            }
        }

        /// <summary>
        /// Leaves edit mode without saving; the original number and PIN stay in session and are
        /// replaced by the next Edit.
        /// </summary>
        private void m_DataGrid_CancelCommand(object source, DataGridCommandEventArgs e)
        {
            const string methodName = "PrepareSubscriptionsForm.Cancel";
            diag.Trace(1, methodName);
            m_DataGrid.EditItemIndex = -1;
            try
            {
                UpdateDataGrid();
            }
            catch (Exception ex)
            {
                diag.Exception(ex);
            }
            Session["RefreshInterval"] = 15000;
        }

        private void m_DataGrid_EditCommand(object source, DataGridCommandEventArgs e)
        {
            Edit(e.Item);
        }

        /// <summary>
        /// Runs once per bound row and gives it its translated status, its click script or its edit
        /// rules, and its highlight.
        /// </summary>
        private void m_DataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
        {
            ListItemType itemType = e.Item.ItemType;
            if (itemType == ListItemType.Header)
            {
                e.Item.ToolTip = rm.GetString("Sort");
                return;
            }

            if (itemType == ListItemType.Pager || itemType == ListItemType.Footer)
            {
                return;
            }

            // Wraps the bound DataRowView's row so the status is read through Subscription and not
            // from a raw column.
            Subscription subscription = new Subscription((DectDataSet.SubscriptionRow)((DataRowView)e.Item.DataItem).Row);
            e.Item.Cells[COLUMN_STATUS].Text = rm.GetString(Subscription.GetStatusText(subscription.GetStatus()));

            if (e.Item.ItemIndex != m_DataGrid.EditItemIndex)
            {
                LinkButton selectButton = (LinkButton)e.Item.Cells[COLUMN_SELECT].Controls[0];
                // Clicking anywhere on a row records whether Shift was held in m_hiddenKey, then
                // posts back as that row's select button, which leads to the selection handler.
                e.Item.Attributes["onclick"] = "m_hiddenKey.value=(window.event.shiftKey)? 'S':''; " +
                    ClientScript.GetPostBackClientHyperlink(selectButton, string.Empty);
            }
            else
            {
                ((TextBox)e.Item.FindControl("editNumber")).Enabled = subscription.GetStatus() == Subscription.Status.FREE;
                ((TextBox)e.Item.FindControl("editPIN")).Enabled = subscription.GetStatus() == Subscription.Status.ENABLED;
            }

            // Uses the anchor saved in session and the current selection, so the marked range is
            // rebuilt each time the grid is bound.
            HighlightSelectedItem(e.Item, (int)Session["SelectedFirstPrepSub"], m_DataGrid.SelectedIndex);
        }

        /// <summary>
        /// Any column header flips the sort on PrepNumber only; e.SortExpression is written to the
        /// trace and not used for the sort.
        /// </summary>
        private void m_DataGrid_SortCommand(object source, DataGridSortCommandEventArgs e)
        {
            diag.Trace(1, "PrepareSubscriptionsForm.Sort, column: " + e.SortExpression);
            if (subscriptionView == null || subscriptionView.Table == null || m_DataGrid.EditItemIndex != -1)
            {
                return;
            }

            // "PrepNumber DESC" becomes ASC, and any other value, including no sort yet, becomes
            // DESC. The result is stored in session so Page_Load applies it on the next request.
            if (subscriptionView.Sort == "PrepNumber DESC")
            {
                subscriptionView.Sort = "PrepNumber ASC";
            }
            else
            {
                subscriptionView.Sort = "PrepNumber DESC";
            }
            Session["SortPrepSubs"] = subscriptionView.Sort;

            try
            {
                UpdateDataGrid();
            }
            catch (Exception ex)
            {
                diag.Exception(ex);
            }
        }

        private void m_DataGrid_UpdateCommand(object source, DataGridCommandEventArgs e)
        {
            Update(e.Item);
        }

        /// <summary>
        /// Clears all prepared subscriptions, resets PARI and SARI for system 2, and always sends
        /// the user to the PARI page, even when the clear reports failure.
        /// </summary>
        private void m_cmdClearHost_Command(object sender, CommandEventArgs e)
        {
            const string methodName = "PrepareSubscriptionsForm.ClearHost";
            diag.Trace(1, methodName);

            if (subscriptionManagement.ClearAllPreparedSubscriptions())
            { 
                // Changes are flagged only when the clear succeeds, so the next load rebinds.
                Session["AnyChanges"] = true;
                Session["RefreshInterval"] = 15000;
            }
            dectManagement.ResetPari(2);
            dectManagement.SetSari(uint.MaxValue, 2);
            try
            {
                Response.Redirect("PariForm.aspx", true);
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                diag.Trace(1, String.Format(CultureInfo.InvariantCulture, "{0}.{1}: {2}", this.GetType(),
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex.ToString()));
            }
        }

        /// <summary>
        /// Deletes every marked row plus the selected row, skipping the work when no valid row is
        /// selected or when a row is open for editing. The same check and loop pattern is used by
        /// Disable, Enable and Terminate.
        /// </summary>
        private void m_cmdDeleteNumber_Command(object sender, CommandEventArgs e)
        {
            diag.Trace(1, "PrepareSubscriptionsForm.Delete");
            if (!IsSelectionValid())
            {
                return;
            }
            if (IsEditing)
            {
                return;
            }

            foreach (DataGridItem item in m_DataGrid.Items)
            {
                // The selected row is acted on even if its marker was cleared, so a single click
                // always counts.
                if (((Label)item.FindControl("lblSelected")).Text == "Y" || item.ItemIndex == m_DataGrid.SelectedIndex)
                {
                    string prepNumber = ((Label)item.FindControl("lblPrepNumber")).Text;
                    subscriptionManagement.DeleteNumber(prepNumber, true);
                }
            }

            try
            {
                UpdateDataGrid();
            }
            catch (Exception ex)
            {
                diag.Exception(ex);
            }
            UpdateStatus();

            // Once the view is empty the saved selection is reset, so the next first load does not
            // restore an index with no row.
            if (subscriptionView.Count == 0)
            {
                Session["SelectedPrepSub"] = -1;
            }
        }

        private void m_cmdDisable_Command(object sender, CommandEventArgs e)
        {
            diag.Trace(1, "PrepareSubscriptionsForm.Disable");
            if (!IsSelectionValid())
            {
                return;
            }
            if (IsEditing)
            {
                return;
            }

            foreach (DataGridItem item in m_DataGrid.Items)
            {
                if (((Label)item.FindControl("lblSelected")).Text == "Y" || item.ItemIndex == m_DataGrid.SelectedIndex)
                {
                    string prepNumber = ((Label)item.FindControl("lblPrepNumber")).Text;
                    subscriptionManagement.Disable(prepNumber);
                }
            }

            try
            {
                UpdateDataGrid();
            }
            catch (Exception ex)
            {
                diag.Exception(ex);
            }
            UpdateStatus();
        }

        /// <summary>
        /// Enable uses the multi-site variant whenever Page_Load found multi-site mode in session;
        /// the Shift+E script posts back to this same handler.
        /// </summary>
        private void m_cmdEnable_Command(object sender, CommandEventArgs e)
        {
            diag.Trace(1, "PrepareSubscriptionsForm.Enable");
            if (!IsSelectionValid())
            {
                return;
            }
            if (IsEditing)
            {
                return;
            }

            foreach (DataGridItem item in m_DataGrid.Items)
            {
                if (((Label)item.FindControl("lblSelected")).Text == "Y" || item.ItemIndex == m_DataGrid.SelectedIndex)
                {
                    string prepNumber = ((Label)item.FindControl("lblPrepNumber")).Text;
                    if (isMultiSite)
                    {
                        subscriptionManagement.EnableMultiSite(prepNumber);
                    }
                    else
                    {
                        subscriptionManagement.Enable(prepNumber);
                    }
                }
            }

            try
            {
                UpdateDataGrid();
            }
            catch (Exception ex)
            {
                diag.Exception(ex);
            }
            UpdateStatus();
        }

        /// <summary>
        /// The export is written straight into this response by the data layer; the session value
        /// names what DownLoadExport should produce.
        /// </summary>
        private void m_cmdExport_Command(object sender, CommandEventArgs e)
        {
            Session["FileToDownload"] = "Export";
            Data.Instance().DownLoadExport((string)Session["FileToDownload"], subscriptionManagement, Response);
        }

        /// <summary>
        /// Terminate acts on the same rows as Disable but calls Remove, and the confirm box added
        /// in AddConfirmMessageBoxes stands between the click and this handler.
        /// </summary>
        private void m_cmdRemove_Command(object sender, CommandEventArgs e)
        {
            diag.Trace(1, "PrepareSubscriptionsForm.Remove");
            if (!IsSelectionValid())
            {
                return;
            }
            if (IsEditing)
            {
                return;
            }

            foreach (DataGridItem item in m_DataGrid.Items)
            {
                if (((Label)item.FindControl("lblSelected")).Text == "Y" || item.ItemIndex == m_DataGrid.SelectedIndex)
                {
                    string prepNumber = ((Label)item.FindControl("lblPrepNumber")).Text;
                    subscriptionManagement.Remove(prepNumber);
                }
            }

            try
            {
                UpdateDataGrid();
            }
            catch (Exception ex)
            {
                diag.Exception(ex);
            }
            UpdateStatus();
        }
    }
}
