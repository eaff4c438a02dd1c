/*
 * The page lists the firmware update manager's handsets in a DataGrid through a DataView and
 * passes the run's commands to Global.FwuManager. Page_Load sets the session page type and thread
 * culture and decides once per session whether to redirect to the configuration page. It then
 * fills the view with the list, filter and sort under a lock, and rebinds on first load or after
 * changes. The selection is a row range between an anchor index kept in the session and the grid's
 * SelectedIndex. IsSelected tests that range for colouring, counting and GetSelectedNumbers, and
 * each command ends in ShowResult, which clears the selection and rebinds.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using CALTETIX.FWU.Common;

namespace FENVAVEL
{
    /// <summary>
    /// The handsets in the firmware update list with their update state and progress, and the
    /// update run: start and cancel it, reschedule or remove the selected handsets, remove the
    /// ready ones. The first visit of a session, while no firmware is assigned to any handset
    /// type, goes to the configuration first, which leads on to the firmware images.
    /// </summary>
    public class HandsetFirmwareUpdateForm : System.Web.UI.Page
    {
        /// <summary>
        /// Indexes into m_DataGrid.Columns and into each item's Cells, so they must follow the
        /// grid's column order; the COLUMN_SELECT cell must hold the LinkButton as its first
        /// control, since DataGrid_ItemDataBound casts Controls[0].
        /// </summary>
        private const int COLUMN_NUMBER = 0;
        private const int COLUMN_NAME = 1;
        private const int COLUMN_TYPE = 2;
        private const int COLUMN_VERSION = 3;
        private const int COLUMN_STATE = 4;
        private const int COLUMN_PROGRESS = 5;
        private const int COLUMN_RETRIES = 6;
        private const int COLUMN_SELECT = 7;

        /// <summary>
        /// Created in InitializeComponent and given its table, filter and sort anew on every
        /// request in Page_Load, so a chosen sort outlives the request only through the
        /// FWU_SORT_HANDSETS session key.
        /// </summary>
        protected DataView m_HandsetView;
        protected Diag m_Diag;
        protected ResourceManager m_rm;

        protected Label FWUServiceStatusLabel;
        protected Panel HandsetFWUMenu;
        protected Label lblTitle;
        protected Label lblProcessState;
        protected Label m_lblStatus;
        protected DataGrid m_DataGrid;
        protected LinkButton cmdStartUpdate;
        protected LinkButton cmdCancelUpdate;
        protected LinkButton cmdReschedule;
        protected LinkButton cmdRemove;
        protected LinkButton cmdRemoveReady;
        /// <summary>
        /// Set by each row's onclick script to 'S' when Shift is held and to empty otherwise, just
        /// before the postback; DataGrid_SelectedIndexChanged reads it to choose between a new
        /// anchor and a range.
        /// </summary>
        protected HtmlInputHidden m_hiddenKey;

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
            this.m_HandsetView = new DataView();
            this.m_DataGrid.ItemDataBound += new DataGridItemEventHandler(this.DataGrid_ItemDataBound);
            this.m_DataGrid.SelectedIndexChanged += new EventHandler(this.DataGrid_SelectedIndexChanged);
            this.m_DataGrid.SortCommand += new DataGridSortCommandEventHandler(this.DataGrid_SortCommand);
            this.cmdStartUpdate.Command += new CommandEventHandler(this.cmdStartUpdate_Command);
            this.cmdCancelUpdate.Command += new CommandEventHandler(this.cmdCancelUpdate_Command);
            this.cmdReschedule.Command += new CommandEventHandler(this.cmdReschedule_Command);
            this.cmdRemove.Command += new CommandEventHandler(this.cmdRemove_Command);
            this.cmdRemoveReady.Command += new CommandEventHandler(this.cmdRemoveReady_Command);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Session["PageType"] = "FWU";
            m_Diag = Global.GetDiag();
            // With no ResourceManager in the session m_rm is null, and TranslateUI throws on its
            // first GetString.
            m_rm = (ResourceManager)Session["ResourceManager"];
            CultureInfo culture = Global.UserCulture(Request);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // The first visit decides once per session whether the firmware update is set up yet.
            if (Session[Global.FWU_FIRST_RUN] == null)
            {
                // True only when the FWU service is present and no association names a firmware
                // file. The answer is stored even when false, so later visits in the session skip
                // the check. Storing it before the redirect keeps the next visit from being sent
                // to the configuration page again, and Redirect with endResponse true ends this
                // request, so none of the code below runs.
                bool firstRun = Global.FwuManager.IsFwuPresent && !IsAnyFirmwareAssigned();
                Session[Global.FWU_FIRST_RUN] = firstRun;
                if (firstRun)
                {
                    Response.Redirect("ConfigureFWUForm.aspx", true);
                }
            }

            // Reading the list and its filter holds the same lock on typeof(Data) that any other
            // code taking it holds, so they do not run at the same time.
            lock (typeof(Data))
            {
                m_HandsetView.Table = Global.FwuManager.GetHandsetList();
                m_HandsetView.RowFilter = Global.FwuManager.GetFilterString(true);
                // A session without a saved sort falls back to ascending by number.
                m_HandsetView.Sort = (string)Session[Global.FWU_SORT_HANDSETS] ?? "Number ASC";
            }

            TranslateUI();
            // On a first load the AnyChanges entry is never read. On a postback it must hold a
            // bool, because a missing entry cannot be unboxed. Postbacks without changes keep the
            // grid as posted, and the event handlers rebind when they need to.
            if (!IsPostBack || (bool)Session["AnyChanges"])
            {
                m_DataGrid.SelectedIndex = -1;
                Session[Global.FirstSelectedHandsetIndex] = -1;
                UpdateDataGrid();
                Session["RefreshInterval"] = Global.FWU_REFRESH_INTERVAL_TIME;
                Session["AnyChanges"] = false;
            }
        }

        /// <summary>
        /// Stops at the first association with a non-empty firmware file; a null array, or one
        /// whose entries all lack a file, gives false.
        /// </summary>
        private bool IsAnyFirmwareAssigned()
        {
            FirmwareHandsetAssociation[] associations = Global.FwuManager.GetFirmwareHandsetAssociation();
            if (associations != null)
            {
                foreach (FirmwareHandsetAssociation association in associations)
                {
                    if (!string.IsNullOrEmpty(association.firmwareFile))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs on every load and again from ShowResult, so the process state shown reflects the
        /// command just sent.
        /// </summary>
        private void TranslateUI()
        {
            // The process state is Idle, Automatic (running), Paused or Unknown; asking for it also
            // finds a lost connection to the FWU service.
            string processState = Global.FwuManager.GetProcessState();
            lblTitle.Text = m_rm.GetString("Handset Firmware Update");
            FWUServiceStatusLabel.Text = m_rm.GetString("FWU Service status :") + " " + (Global.FwuManager.IsFwuPresent ? m_rm.GetString("Running ...") : m_rm.GetString("Not Running ..."));
            // The resource key is built from the state, for example "Update process : Paused"; it
            // is read before the IsFwuPresent checks so that they see a connection loss it found.
            lblProcessState.Text = Global.FwuManager.IsFwuPresent ? m_rm.GetString("Update process : " + processState) : string.Empty;
            cmdStartUpdate.Text = m_rm.GetString("Start update");
            cmdCancelUpdate.Text = m_rm.GetString("Cancel update");
            cmdReschedule.Text = m_rm.GetString("Reschedule");
            cmdRemove.Text = m_rm.GetString("Remove");
            cmdRemoveReady.Text = m_rm.GetString("Remove ready handsets");
            m_DataGrid.Columns[COLUMN_NUMBER].HeaderText = m_rm.GetString("Number");
            m_DataGrid.Columns[COLUMN_NAME].HeaderText = m_rm.GetString("Name");
            m_DataGrid.Columns[COLUMN_TYPE].HeaderText = m_rm.GetString("Handset type");
            m_DataGrid.Columns[COLUMN_VERSION].HeaderText = m_rm.GetString("Software version");
            m_DataGrid.Columns[COLUMN_STATE].HeaderText = m_rm.GetString("State");
            m_DataGrid.Columns[COLUMN_PROGRESS].HeaderText = m_rm.GetString("Progress");
            m_DataGrid.Columns[COLUMN_RETRIES].HeaderText = m_rm.GetString("Retries");
        }

        /// <summary>
        /// Fills the computed cells of each data row; header, footer and pager items are left
        /// alone. A progress of 4567 shows as "45.67 %" and 10000 as "100 %".
        /// </summary>
        private void DataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
        {
            if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem &&
                e.Item.ItemType != ListItemType.SelectedItem)
                return;

            // The view's table must hold subscription rows, or this cast throws.
            DectDataSet.SubscriptionRow row = (DectDataSet.SubscriptionRow)((DataRowView)e.Item.DataItem).Row;
            Subscription handset = new Subscription(row);
            e.Item.Cells[COLUMN_TYPE].Text = PpData.Instance().GetPpType(handset.GetPpModelID());
            e.Item.Cells[COLUMN_VERSION].Text = Global.FwuManager.GetSWVersionToDisplay(handset.GetPpSwVersion());
            // The state's name is its key in the string table, as on the statistics page.
            e.Item.Cells[COLUMN_STATE].Text = m_rm.GetString(Enum.GetName(typeof(HandsetState), Enum.ToObject(typeof(HandsetState), row.FWUState)));
            // The service reports the progress from 0 to 10000; -1 is no progress known.
            e.Item.Cells[COLUMN_PROGRESS].Text = handset.FWUProgress < 0 ? string.Empty : string.Format(CultureInfo.CurrentCulture, "{0:0.##} %", handset.FWUProgress / 100d);
            e.Item.Cells[COLUMN_RETRIES].Text = handset.FWUNumberOfRetries.ToString(CultureInfo.CurrentCulture);

            // The whole row selects; Shift+Click selects the range from the first selected row.
            LinkButton select = (LinkButton)e.Item.Cells[COLUMN_SELECT].Controls[0];
            // Clicking anywhere on the row records Shift in the hidden field, then posts back as
            // the row's select button would, with an empty argument.
            e.Item.Attributes["onclick"] = "m_hiddenKey.value=(window.event.shiftKey)? 'S':''; " + ClientScript.GetPostBackClientHyperlink(select, string.Empty);
        }

        private void DataGrid_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A plain click, or a Shift-click with no anchor yet, makes the clicked row the
            // anchor. With anchor 2, a Shift-click on row 5 selects rows 2 to 5 and reports 4
            // handsets; a later plain click on row 3 selects only row 3.
            if (m_hiddenKey.Value != "S" || (int)Session[Global.FirstSelectedHandsetIndex] < 0)
                Session[Global.FirstSelectedHandsetIndex] = m_DataGrid.SelectedIndex;

            int n = 0;
            foreach (DataGridItem item in m_DataGrid.Items)
            {
                bool selected = IsSelected(item);
                item.BackColor = selected ? Global.m_SelectedItemStyleBackColor : m_DataGrid.ItemStyle.BackColor;
                item.ForeColor = selected ? Global.m_SelectedItemStyleForeColor : m_DataGrid.ItemStyle.ForeColor;
                if (selected)
                    n++;
            }
            // Only exactly one row takes the singular text; zero uses the plural.
            m_lblStatus.Text = Translation.Translate(m_rm, n == 1 ? "{0} Handset Selected" : "{0} Handsets Selected", n);
        }

        private void DataGrid_SortCommand(object source, DataGridSortCommandEventArgs e)
        {
            // The same column again sorts it the other way round.
            m_HandsetView.Sort = e.SortExpression + (m_HandsetView.Sort == e.SortExpression + " ASC" ? " DESC" : " ASC");
            Session[Global.FWU_SORT_HANDSETS] = m_HandsetView.Sort;
            // Selected indexes are positions in the old order, so the selection is cleared before
            // rebinding in the new one.
            m_DataGrid.SelectedIndex = -1;
            Session[Global.FirstSelectedHandsetIndex] = -1;
            UpdateDataGrid();
        }

        private void cmdStartUpdate_Command(object sender, CommandEventArgs e)
        {
            ShowResult(Global.FwuManager.StartUpdate(), "Starting the update process failed");
        }

        private void cmdCancelUpdate_Command(object sender, CommandEventArgs e)
        {
            ShowResult(Global.FwuManager.CancelUpdate(), "Cancelling the update process failed");
        }

        private void cmdReschedule_Command(object sender, CommandEventArgs e)
        {
            string[] numbers = GetSelectedNumbers();
            // Null means nothing is selected; the prompt GetSelectedNumbers put in the status
            // label stays, and the manager is not called.
            if (numbers != null)
                ShowResult(Global.FwuManager.RescheduleHandset(numbers), "Rescheduling the handsets failed");
        }

        private void cmdRemove_Command(object sender, CommandEventArgs e)
        {
            string[] numbers = GetSelectedNumbers();
            if (numbers != null)
                ShowResult(Global.FwuManager.RemoveHandsets(numbers), "Removing the handsets failed");
        }

        private void cmdRemoveReady_Command(object sender, CommandEventArgs e)
        {
            ShowResult(Global.FwuManager.RemoveReadyHandsets(), "Removing the ready handsets failed");
        }

        private void ShowResult(bool success, string failure)
        {
            // failure is a resource key that is shown only when the call returns false; a success
            // clears any earlier message.
            m_lblStatus.Text = success ? string.Empty : m_rm.GetString(failure);
            // Reschedule and remove change the rows, so the selection range is dropped before
            // rebinding.
            m_DataGrid.SelectedIndex = -1;
            Session[Global.FirstSelectedHandsetIndex] = -1;
            TranslateUI();
            UpdateDataGrid();
        }

        /// <summary>The numbers of the selected rows, or null with a message when none is selected.</summary>
        private string[] GetSelectedNumbers()
        {
            ArrayList numbers = new ArrayList();
            foreach (DataGridItem item in m_DataGrid.Items)
            {
                if (IsSelected(item))
                    numbers.Add(item.Cells[COLUMN_NUMBER].Text);
            }
            if (numbers.Count == 0)
            {
                m_lblStatus.Text = m_rm.GetString("Please select one or more handsets");
                return null;
            }
            return (string[])numbers.ToArray(typeof(string));
        }

        /// <summary>A row between the first selected row and the selected row, either way round.</summary>
        private bool IsSelected(DataGridItem item)
        {
            // Without an anchor the range is the selected row alone; with no selected row nothing
            // is selected. Anchor 5 and selected row 2 select rows 2 to 5.
            int first = (int)Session[Global.FirstSelectedHandsetIndex], last = m_DataGrid.SelectedIndex;
            if (first < 0)
                first = last;
            return last >= 0 && item.ItemIndex >= Math.Min(first, last) && item.ItemIndex <= Math.Max(first, last);
        }

        private void UpdateDataGrid()
        {
            try
            {
                // An exception while binding is logged through m_Diag and not rethrown, so the
                // request still completes.
                m_DataGrid.DataBind();
            }
            catch (Exception exp)
            {
                m_Diag.Exception(exp);
            }
        }
    }
}
