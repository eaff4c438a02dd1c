using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using CALTETIX.FWU.Common;

namespace FENVAVEL
{
    // The ConfigureFWUForm class is used for the configuration of the used handset packages, update periods and max
    // number of updates (at the same time)
    public class ConfigureFWUForm : System.Web.UI.Page
    {
        //Constants
        private const int ColumnDayHeader = 1;
        private const int ColumnEndDay = 2;

        private const int ColumnEndTime = 4;
        private const int ColumnMaxUpdatesHeader = 3;
        private const int ColumnMaximumUpdates = 5;
        private const int ColumnRowNumber = 0;
        private const int ColumnStartDay = 1;

        private const int ColumnStartTime = 3;
        private const int ColumnTimeHeader = 2;
        private const string CssDataGrid = "DataGrid";
        private const string CssDataGridHeader = "DataGridHeader";
        private const string DesiredUpdateProcessState = "Desired FWU State";
        private const int InvalidHour = 25;
        private const int RowFirstPeriod = 2;
        private const int RowLastPeriod = 8;
        private const string SessionUpdatePeriods = "Update Periods";
        private const string UndefinedItem = "---";

        private Diag diag;
        private enum WeekDays
        {
            Monday=0, Tuesday=1, Wednesday=2, Thursday=3, Friday=4, Saturday=5, Sunday=6, Undefined=7
        }

        private System.Resources.ResourceManager rm;
        private UpdatePeriod[] updatePeriods;
        protected System.Web.UI.HtmlControls.HtmlForm ConfigurationForm;
        protected System.Web.UI.WebControls.Panel HandsetFWUMenu;

        protected System.Web.UI.WebControls.Label FWUServiceStatusLabel;
        protected System.Web.UI.WebControls.CheckBox chkPauseProcess;

        protected System.Web.UI.HtmlControls.HtmlGenericControl Div1;
        protected System.Web.UI.WebControls.Label lblAutoFirmwareUpdate;
        protected System.Web.UI.WebControls.Label lblAutoFirmwareUpdateWarning;
        protected System.Web.UI.WebControls.CheckBox chkAutoUpdate;

        protected System.Web.UI.HtmlControls.HtmlGenericControl ConfigPanel;
        protected System.Web.UI.WebControls.Label lblConfiguration;
        protected System.Web.UI.WebControls.Label lblMaxSimUpdates;
        protected System.Web.UI.WebControls.TextBox txtNoUpdates;
        protected System.Web.UI.WebControls.Label lblNoUpdates;
        protected System.Web.UI.WebControls.RegularExpressionValidator validateNoUpdates;
        protected System.Web.UI.WebControls.RequiredFieldValidator defaultMaxUpdatesValidator;

        protected System.Web.UI.WebControls.Label lblMaxRetries;

        protected System.Web.UI.WebControls.TextBox txtMaxRetries;

        protected System.Web.UI.WebControls.Label lblMaxNoRetries;
        protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
        protected System.Web.UI.WebControls.Label lblRetryInterval;

        protected System.Web.UI.WebControls.TextBox txtRetryInterval;

        protected System.Web.UI.WebControls.Label lblRetryIntervalDisplay;
        protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator2;

        protected System.Web.UI.WebControls.Table activePeriods;
        protected System.Web.UI.WebControls.LinkButton OK;
        protected System.Web.UI.WebControls.Label lblActivePeriods;
        protected System.Web.UI.WebControls.Label txtErrorActivePeriods;
        protected System.Web.UI.WebControls.Label txtErrorOverlap;
        protected System.Web.UI.WebControls.Label txtErrorConf;

        // The OnAutoUpdate method is used to enable or disable the automatic update feature.
        protected void OnAutoUpdate(object sender, EventArgs e)
        {
            if (sender is CheckBox)
            {
                var checkBox = (CheckBox)sender;
                if (!Global.FwuManager.SwitchAutomaticFirmwareUpdate(checkBox.Checked))
                {
                    txtErrorConf.Text = rm.GetString("Pausing the update process failed");
                    txtErrorConf.Visible = true;
                }
            }

            lblAutoFirmwareUpdateWarning.Visible = !Global.FwuManager.AutomaticFirmwareUpdate;
            // An empty Refresh header is sent so the browser has no reload interval.
            Response.AppendHeader("Refresh", string.Empty);
        }

        // The OnCheckedChanged method is used when the user checks the 'Pause update process' checkbox.
        protected void OnCheckedChanged(object sender, EventArgs e)
        {
            if (sender is CheckBox)
            {
                var checkBox = (CheckBox)sender;
                if (checkBox.Checked)
                {
                    if (Global.FwuManager.IsFwuPresent)
                    {
                        if (Global.FwuManager.PauseUpdate())
                        {
                            // The box stays disabled until Page_Load sees the service report the
                            // desired state saved in session. The 5-second refresh below brings
                            // that check about.
                            checkBox.Enabled = false;    // do not let the user check again until the process has been paused
                            Session[DesiredUpdateProcessState] = "Paused";
                            Global.FwuManager.UserHasPaused = true;    // this forces the manager to pause the update process in case of any error
                            SetCorrectControlState();
                        }
                        else
                        {
                            checkBox.Checked = false;    // if we can't set the paused state, turn the checkbox off
                            txtErrorConf.Text = rm.GetString("Pausing the update process failed");
                            txtErrorConf.Visible = true;
                        }
                    }
                }
                else
                {
                    if (Global.FwuManager.ResumeUpdate())
                    {
                        checkBox.Enabled = false;    // do not let the user check again until the process has been resumed
                        Session[DesiredUpdateProcessState] = "Automatic";
                        Global.FwuManager.UserHasPaused = false;    // this forces the manager to never pause the update process, just pausing the updates
                        SetCorrectControlState();
                    }
                    else
                    {
                        checkBox.Checked = true;    // if we can't resume the process, turn the checkbox back on
                        txtErrorConf.Text = rm.GetString("Resuming the update process failed");
                        txtErrorConf.Visible = true;
                    }
                }

                Response.AppendHeader("Refresh", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", 5));
                SaveTableState();
            }
        }

        // This method initializes the page components.
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        // This method is used when the page is loaded, first time or from a postback.
        protected void Page_Load(object sender, EventArgs e)
        {
            diag = Global.GetDiag();

            // Get resource manager and set correct language
            rm = (System.Resources.ResourceManager)Session["ResourceManager"];
            // The culture comes from the first Accept-Language entry.
            var ci = Global.UserCulture(Request);
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

            // If this is the first time we're loading the page, initialize variables
            if (!IsPostBack)
            {
                // On first load the session copy of the periods is filled from the manager.
                // Postbacks then work on that copy, so unsaved edits survive the partial
                // refreshes.
                Session[SessionUpdatePeriods] = Global.FwuManager.GetUpdatePeriods();
                Global.FwuManager.UpdateFwuManagerTimer(30000);
                Session["RefreshInterval"] = 30000;
                Session["AnyChanges"] = false;
            }

            if (Session[SessionUpdatePeriods] != null)
            {
                updatePeriods = (UpdatePeriod[])Session[SessionUpdatePeriods];
            }

            // Add all handset types that can be updatedd to the form
            AddHandsets();

            // Set the form state according to the info retrieved from the FWU either by the FWU Service
            // when any change occurred or by the manager after a periodic refresh.
            string processState = Global.FwuManager.GetProcessState();
            // The desired-state handshake runs only while the process is not Idle. The session
            // value is cleared once the reported state matches, which restores the 30-second timer
            // and stops the auto-refresh.
            if (!processState.Equals("Idle", StringComparison.InvariantCultureIgnoreCase))
            {
                if (Session[DesiredUpdateProcessState] != null)
                {
                    string desiredState = (string)Session[DesiredUpdateProcessState];
                    if (!processState.Equals(desiredState, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Session["AnyChanges"] = true;
                        // While a change is pending, the manager polls every 5 s and the page
                        // refreshes every 5 s, so the checkbox is unlocked soon after the service
                        // catches up.
                        Global.FwuManager.UpdateFwuManagerTimer(5000);    // decrease the timer to see if the desired state is achieved
                        if (desiredState.Equals("Paused", StringComparison.InvariantCultureIgnoreCase))
                        {
                            chkPauseProcess.Checked = true;
                        }

                        chkPauseProcess.Enabled = false;    // do not let the user modify the checkbox state until the desired state is achieved
                        Response.AppendHeader("Refresh", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", 5));
                    }
                    else
                    {
                        Session["AnyChanges"] = false;
                        Global.FwuManager.UpdateFwuManagerTimer(30000);    // update succeeded, restore timer to normal
                        Session["RefreshInterval"] = 30000;
                        if (processState.Equals("Paused", StringComparison.InvariantCultureIgnoreCase))
                        {
                            chkPauseProcess.Checked = true;
                        }

                        Session[DesiredUpdateProcessState] = null;
                        chkPauseProcess.Enabled = true;
                        Response.AppendHeader("Refresh", string.Empty);    // no need to refresh the state of the form anymore
                    }
                }
                else if (!IsPostBack)
                {
                    if (processState.Equals("Paused", StringComparison.InvariantCultureIgnoreCase))
                    {
                        chkPauseProcess.Checked = true;
                    }
                }
            }
            else
            {
                // since the FWU is Idle, don't let the user modify the checkbox state
                // the FWU has to wait for the updates to finish (time dependent)
                chkPauseProcess.Enabled = false;
            }

            if (!IsPostBack)
            {
                chkAutoUpdate.Checked = Global.FwuManager.AutomaticFirmwareUpdate;
            }

            chkAutoUpdate.Enabled = true;

            SetCorrectControlState();
            TranslateUI();

            lblAutoFirmwareUpdateWarning.Visible = !Global.FwuManager.AutomaticFirmwareUpdate;
        }

        // This method builds the controls for the handset types
        private void AddHandsets()
        {
            // The handset and firmware lists are read under a lock on the FENVAVEL.Data type, so they
            // are not read while other code holding the same lock changes them.
            lock (typeof(FENVAVEL.Data))
            {
                HandsetType[] handsetTypes = Global.FwuManager.GetHandsetTypesList();
                FirmwareHandsetAssociation[] associations = Global.FwuManager.GetFirmwareHandsetAssociation();
                foreach (HandsetType htype in handsetTypes)
                {
                    string[] firmwareFileList = Global.FwuManager.GetFirmwareFileList(htype.PPModelID);
                    FindAssociation(htype, associations);
                    var cbox = new CheckBox();
                    var DDlist = new DropDownList();
                    int index = -1;
                    if (firmwareFileList != null)
                    {
                        foreach (string file in firmwareFileList)
                        {
                            ++index;
                            DDlist.Items.Add(string.Format("{0} v{1}", htype.PPModelName,
                                             Regex.Replace(file, @"^\w+_v(?<first>\d{2})(?<second>\d{2}).*$", "${first}.${second}", RegexOptions.IgnoreCase)));

                        }
                    }

                    cbox.Text = string.Format(" {0}", htype.PPModelName);
                    // Handset types that share a PPModelID also share this ID, so their controls
                    // would collide if they were added to the page.
                    cbox.ID = htype.PPModelID.ToString(); // note that handsettypes with same PPModelIDs share the same cbox ID for Firmware update/association functionality
                    cbox.Style["Width"] = "60px";
                    // Without any firmware file the handset cannot be chosen, so both controls are
                    // disabled.
                    cbox.Enabled = DDlist.Enabled = (DDlist.Items.Count > 0);
                    DDlist.ID = string.Format(System.Globalization.CultureInfo.InvariantCulture, @"Dd{0}", cbox.ID);
                    DDlist.Style["Width"] = "180px";
                    DDlist.Style["Height"] = "14px";
                    DDlist.Style["margin-top"] = "1px";
                    DDlist.Style["margin-bottom"] = "1px";
                    DDlist.CssClass = "DropDownList";
                }
            }
        }

        // This method is used to verify if the update period is empty or not.
        private bool EmptyPeriod(UpdatePeriod updatePeriod)
        {
            // An empty period is a row left entirely on the "---" entries with the max-updates box
            // blank: day 7 (WeekDays.Undefined), hour 25 (the hour list's "---" value) and
            // nrOfUpdates -1 (set by SaveTableState for a blank box). Such rows are skipped
            // silently instead of being flagged as invalid.
            bool retVal = false;
            if (updatePeriod.nrOfUpdates == -1 && updatePeriod.startDay == 7 && updatePeriod.endDay == 7 && updatePeriod.startHour == 25 &&
                updatePeriod.endHour == 25)
            {
                retVal = true;
            }

            return retVal;
        }

        // This method finds the corresponding link between the handset types and the firmware packages.
        private FirmwareHandsetAssociation FindAssociation(HandsetType htype, FirmwareHandsetAssociation[] associations)
        {
            FirmwareHandsetAssociation retVal;
            // A struct with no match is returned with an empty file name and the default handset
            // type, never null.
            retVal.firmwareFile = string.Empty;
            retVal.handsetType = default(HandsetTypes);
            if (associations != null)
            {
                foreach (FirmwareHandsetAssociation assoc in associations)
                {
                    if ((htype.PPModelID == Global.FwuManager.FindHandsetModelIDByType(assoc.handsetType)))
                    {
                        retVal = assoc;
                        break;
                    }
                }
            }

            return retVal;
        }

        // This method is used to create the Active Periods Table
        private void GenerateActivePeriodsTable(bool allowConfiguration)
        {
            // Header row one spans "Day" and "Time" over two columns each, while "Active Period"
            // and the max-updates cell span two rows. Row two then supplies the Start/Stop pairs
            // for the four sub-columns.
            TableRow newRow = GenerateTableHeaderRow(4);
            newRow.Cells[0].RowSpan = 2;
            newRow.Cells[0].Text = rm.GetString("Active<br>Period");
            newRow.Cells[3].RowSpan = 2;
            newRow.Cells[3].Text = rm.GetString("Max.<br>No. of<br>Updates");
            newRow.Cells[1].ColumnSpan = 2;
            newRow.Cells[1].Text = rm.GetString("Day");
            newRow.Cells[2].ColumnSpan = 2;
            newRow.Cells[2].Text = rm.GetString("Time");
            activePeriods.Rows.Clear();
            activePeriods.Rows.Add(newRow);
            newRow = GenerateTableHeaderRow(4);
            for (int i = 0; i < newRow.Cells.Count; i++)
            {
                newRow.Cells[i].Text = (i % 2 == 0) ? rm.GetString("Start") : rm.GetString("Stop");
            }

            activePeriods.Rows.Add(newRow);
            for (int i = 1; i <= 7; i++)
            {
                activePeriods.Rows.Add(GenerateTableRow(i, allowConfiguration));
            }
        }

        // This method is used to generate the headers of the Active Periods Table
        private TableRow GenerateTableHeaderRow(uint noRows)
        {
            TableCell newCell;
            var newRow = new TableRow();
            newRow.CssClass = CssDataGridHeader;
            for (int i = 0; i < noRows; i++)
            {
                newCell = new TableCell();
                newCell.CssClass = CssDataGridHeader;
                newCell.Wrap = true;
                newCell.HorizontalAlign = HorizontalAlign.Center;
                newCell.VerticalAlign = VerticalAlign.Middle;
                newRow.Cells.Add(newCell);
            }

            return newRow;
        }

        // This method is used to generate the rows of the Active Periods Table
        private TableRow GenerateTableRow(int rowNumber, bool state)
        {
            const int ColNo = 6;
            var newRow = new TableRow();
            newRow.CssClass = CssDataGrid;
            TableCell newCell;
            for (int i = 0; i < ColNo; i++)
            {
                newCell = new TableCell();
                newCell.CssClass = CssDataGrid;
                newCell.HorizontalAlign = HorizontalAlign.Center;
                newCell.VerticalAlign = VerticalAlign.Middle;
                switch (i)
                {
                    case ColumnRowNumber: // Active Period column
                        newCell.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.", rowNumber);
                        break;
                    case ColumnStartDay: // Start Day column
                        if (!state)
                        {
                            if (updatePeriods != null && updatePeriods.Length >= rowNumber)
                            {
                                // Day numbers are stored 0..7 and mapped back through WeekDays, so
                                // 7 shows the translated "Undefined" text. The name is also used
                                // as the resource key for rm.GetString.
                                string enumDay = Enum.GetName(typeof(WeekDays), Enum.ToObject(typeof(WeekDays), updatePeriods[rowNumber - 1].startDay));
                                newCell.Text = rm.GetString(enumDay);
                            }
                            else
                            {
                                newCell.Text = UndefinedItem;
                            }
                        }
                        else
                        {
                            newCell.Controls.Add(GetDayDropDownList());
                            // The day list has "---" inserted at index 0, so the index is the
                            // stored day plus one: Monday(0) selects index 1. Undefined (7) is
                            // left on the default "---" entry.
                            if (updatePeriods != null && updatePeriods.Length >= rowNumber && updatePeriods[rowNumber - 1].startDay < (Int32)WeekDays.Undefined)
                            {
                                ((DropDownList)newCell.Controls[0]).SelectedIndex = updatePeriods[rowNumber - 1].startDay + 1;
                            }
                        }

                        break;
                    case ColumnEndDay: // End Day column
                        if (!state)
                        {
                            if (updatePeriods != null && updatePeriods.Length >= rowNumber)
                            {
                                string enumDay = Enum.GetName(typeof(WeekDays), Enum.ToObject(typeof(WeekDays), updatePeriods[rowNumber - 1].endDay));
                                newCell.Text = rm.GetString(enumDay);
                            }
                            else
                            {
                                newCell.Text = UndefinedItem;
                            }
                        }
                        else
                        {
                            newCell.Controls.Add(GetDayDropDownList());
                            if (updatePeriods != null && updatePeriods.Length >= rowNumber && updatePeriods[rowNumber - 1].endDay < (Int32)WeekDays.Undefined)
                            {
                                ((DropDownList)newCell.Controls[0]).SelectedIndex = updatePeriods[rowNumber - 1].endDay + 1;
                            }
                        }

                        break;
                    case ColumnStartTime: // Start Time column
                        if (!state)
                        {
                            if (updatePeriods != null && updatePeriods.Length >= rowNumber)
                            {
                                newCell.Text = string.Format("{0:00}:00", updatePeriods[rowNumber - 1].startHour);
                            }
                            else
                            {
                                newCell.Text = UndefinedItem;
                            }
                        }
                        else
                        {
                            newCell.Controls.Add(GetHourDropDownList());
                            // The hour list is "---" followed by 00:00..24:00, so the index is the
                            // hour plus one: hour 8 selects index 9. Hour 25 keeps the "---"
                            // entry.
                            if (updatePeriods != null && updatePeriods.Length >= rowNumber && updatePeriods[rowNumber - 1].startHour < 25)
                            {
                                ((DropDownList)newCell.Controls[0]).SelectedIndex = updatePeriods[rowNumber - 1].startHour + 1;
                            }
                        }

                        break;
                    case ColumnEndTime: // End Time column
                        if (!state)
                        {
                            if (updatePeriods != null && updatePeriods.Length >= rowNumber)
                            {
                                newCell.Text = string.Format("{0:00}:00", updatePeriods[rowNumber - 1].endHour);
                            }
                            else
                            {
                                newCell.Text = UndefinedItem;
                            }
                        }
                        else
                        {
                            newCell.Controls.Add(GetHourDropDownList());
                            if (updatePeriods != null && updatePeriods.Length >= rowNumber && updatePeriods[rowNumber - 1].endHour < 25)
                            {
                                ((DropDownList)newCell.Controls[0]).SelectedIndex = updatePeriods[rowNumber - 1].endHour + 1;
                            }
                        }

                        break;
                    case ColumnMaximumUpdates: // Max. No. of Updates column
                        if (!state)
                        {
                            if (updatePeriods != null && updatePeriods.Length >= rowNumber)
                            {
                                newCell.Text = updatePeriods[rowNumber - 1].nrOfUpdates.ToString("d");
                            }
                            else
                            {
                                newCell.Text = UndefinedItem;
                            }
                        }
                        else
                        {
                            var textBox = new TextBox();
                            textBox.TextMode = TextBoxMode.SingleLine;
                            textBox.Width = new Unit(40, UnitType.Pixel);
                            if (updatePeriods != null && updatePeriods.Length >= rowNumber)
                            {
                                textBox.Text = updatePeriods[rowNumber - 1].nrOfUpdates.ToString("d");
                            }

                            newCell.Controls.Add(textBox);
                        }

                        break;
                }

                newRow.Cells.Add(newCell);
            }

            return newRow;
        }

        //Method used to return a Day DropDownList
        private DropDownList GetDayDropDownList()
        {
            var ddlDays = new DropDownList();
            ddlDays.AutoPostBack = false;
            foreach (WeekDays day in Enum.GetValues(typeof(WeekDays)))
            {
                if (day == WeekDays.Undefined)
                {
                    // Undefined is inserted at the top so that a new drop-down starts on "---".
                    // Its value stays "7" so SaveTableState reads it back as day 7.
                    ddlDays.Items.Insert(0, new ListItem(UndefinedItem, Enum.Format(typeof(WeekDays), day, "d")));
                }
                else
                {
                    string enumDay = Enum.GetName(typeof(WeekDays), day);
                    ddlDays.Items.Add(new ListItem(rm.GetString(enumDay), Enum.Format(typeof(WeekDays), day, "d")));
                }
            }

            return ddlDays;
        }

        // Method used to return the equivalent Rectangle of an Update Period
        private Rectangle GetEquivalentRect(UpdatePeriod updatePeriod)
        {
            // The period maps to a rectangle with hours on X and days on Y, so overlap testing is
            // Rectangle.IntersectsWith. Height is inclusive of the end day: Monday(0) to
            // Wednesday(2) gives height 3. Width is exclusive of the end hour, so 08:00-12:00 and
            // 12:00-16:00 give X ranges [8,12) and [12,16) and do not overlap.
            return new Rectangle(updatePeriod.startHour, updatePeriod.startDay, updatePeriod.endHour - updatePeriod.startHour, updatePeriod.endDay - updatePeriod.startDay + 1);
        }

        //Method used to return an Hour DropDownList
        private DropDownList GetHourDropDownList()
        {
            var ddlHours = new DropDownList();
            ddlHours.AutoPostBack = false;
            // Value 25 is InvalidHour and marks a row hour as unset. The entries that follow run
            // 0..24, and 24 is allowed so that a period can end at midnight.
            ddlHours.Items.Add(new ListItem(UndefinedItem, ((Int32)25).ToString()));
            string hourLabel;
            for (int i = 0; i <= 24; i++)
            {
                hourLabel = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}:00", i.ToString("00"));
                ddlHours.Items.Add(new ListItem(hourLabel, i.ToString()));
            }

            return ddlHours;
        }

        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        private void InitializeComponent()
        {
            OK.Command += new System.Web.UI.WebControls.CommandEventHandler(this.OK_Command);
        }

        // This method is used when OK button is pressed. Checks if the Page is valid and Apply the configuration.
        private void OK_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e)
        {
            // The table is read before validation so that updatePeriods and the error labels
            // reflect this postback's input. The error labels are then checked below before
            // redirecting.
            SaveTableState();
            if (Page.IsValid)
            {
                var configParams = new int[5];
                configParams[0] = txtNoUpdates.Text.Length > 0 ? Convert.ToInt32(txtNoUpdates.Text, 10) : 0;
                configParams[1] = txtMaxRetries.Text.Length > 0 ? Convert.ToInt32(txtMaxRetries.Text, 10) : 0;
                configParams[2] = txtRetryInterval.Text.Length > 0 ? Convert.ToInt32(txtRetryInterval.Text, 10) : 0;
                DectManagement dm = (DectManagement)Session["DectManagement"];
                // The fourth parameter comes from the DectManagement kept in session, so the
                // session must hold one before OK is pressed. The fifth slot stays 0.
                configParams[3] = (int)dm.GetPari(1);
                bool configurationStatus = Global.FwuManager.SetConfigurationParameters(configParams);
                if (!configurationStatus)
                {
                    txtErrorConf.Text = rm.GetString("Failed to set configuration parameters");
                    txtErrorConf.Visible = true;
                }

                if (updatePeriods != null && updatePeriods.Length >= 0)
                {
                    Global.FwuManager.SetUpdatePeriods(updatePeriods);
                }

                // On the first run, a submit with no error label showing moves straight on to
                // defining firmware images.
                bool isFirstRun = (Session["FWU First run"] != null) ? (bool)Session["FWU First run"] : false;
                if (isFirstRun && !txtErrorOverlap.Visible && !txtErrorActivePeriods.Visible && !txtErrorConf.Visible)
                {
                    try
                    {
                        // Passing true ends the response by throwing ThreadAbortException. It is
                        // caught here only to trace it, and the runtime re-raises it after the
                        // catch.
                        Response.Redirect("DefineFirmwareImagesForm.aspx", true);
                    }
                    catch (ThreadAbortException ex)
                    {
                        diag.Trace(5, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}: {2}", this.GetType(), MethodInfo.GetCurrentMethod().Name, ex.ToString()));
                    }
                }
            }
        }

        // This Method verifies if there is a overlap between the current update period and the ones that are in the list
        private bool PeriodsOverlapCheck(ArrayList updatePeriods, UpdatePeriod updatePeriod)
        {
            // Every period in the list is compared with the candidate, and the first intersection
            // ends the scan. Because the rectangle covers each day in the day range for the same
            // hours, Mon-Tue 22-23 and Tue-Wed 22-23 overlap on Tuesday.
            bool retVal = false;
            Rectangle rectCurPeriod = GetEquivalentRect(updatePeriod);
            foreach (UpdatePeriod period in updatePeriods)
            {
                if (GetEquivalentRect(period).IntersectsWith(rectCurPeriod))
                {
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }

        // Method used to save the content of the Update Periods Table into an UpdatePeriod structure contained in an ArrayList
        // for validation and saving it in session
        private void SaveTableState()
        {
            //If the state is set on paused the updatePeriod is saved
            if (chkPauseProcess.Checked || !(chkPauseProcess.Enabled))
            {
                // Rows RowFirstPeriod..RowLastPeriod (2..8) are the seven period rows that sit
                // below the two header rows built by GenerateActivePeriodsTable.
                var newUpdatePeriods = new ArrayList();
                for (int i = RowFirstPeriod; i <= RowLastPeriod; i++)
                {
                    // In read-only mode the cells hold only text with no controls, and the loop
                    // stops there, so only an editable table is read back.
                    if (activePeriods.Rows[i].Cells[ColumnMaximumUpdates].Controls.Count <= 0)
                    {
                        break;
                    }

                    UpdatePeriod updatePeriod;
                    updatePeriod = new UpdatePeriod();
                    var nrOfUpdates = (TextBox)activePeriods.Rows[i].Cells[ColumnMaximumUpdates].Controls[0];
                    var startDay = (DropDownList)activePeriods.Rows[i].Cells[ColumnStartDay].Controls[0];
                    updatePeriod.startDay = Convert.ToByte(startDay.SelectedItem.Value, 10);
                    var endDay = (DropDownList)activePeriods.Rows[i].Cells[ColumnEndDay].Controls[0];
                    updatePeriod.endDay = Convert.ToByte(endDay.SelectedItem.Value, 10);
                    var startHour = (DropDownList)activePeriods.Rows[i].Cells[ColumnStartTime].Controls[0];
                    updatePeriod.startHour = Convert.ToByte(startHour.SelectedItem.Value, 10);
                    var endHour = (DropDownList)activePeriods.Rows[i].Cells[ColumnEndTime].Controls[0];
                    updatePeriod.endHour = Convert.ToByte(endHour.SelectedItem.Value, 10);
                    if (nrOfUpdates.Text.Length > 0)
                    {
                        // Convert.ToByte throws on text that is not a number in the range 0..255,
                        // and no validator is shown on these boxes.
                        updatePeriod.nrOfUpdates = Convert.ToByte(nrOfUpdates.Text, 10);
                    }
                    else
                    {
                        updatePeriod.nrOfUpdates = -1;
                    }

                    //It is verified if the updatePeriod has any errors
                    if (VerifyUpdatePeriod(updatePeriod))
                    {
                        //If we already have one or more periods verified the current one it is verified if there is overlap
                        bool isOverlap = false;
                        // Later rows are checked against the rows already accepted. An overlapping
                        // row is dropped and the overlap label is raised, which also blocks the
                        // session update below.
                        if (newUpdatePeriods.Count > 0)
                        {
                            isOverlap = PeriodsOverlapCheck(newUpdatePeriods, updatePeriod);
                            if (isOverlap)
                            {
                                txtErrorOverlap.Visible = isOverlap;
                            }
                        }

                        //If there is no overlap the updatePeriotd is added to the list
                        if (!isOverlap)
                        {
                            newUpdatePeriods.Add(updatePeriod);
                        }
                    }
                    else if (!EmptyPeriod(updatePeriod))
                    {
                        txtErrorActivePeriods.Visible = true;
                    }
                }

                //If the table is editable and there are no overlap warnings the periods are saved in the session
                if (newUpdatePeriods.Count >= 0 && !txtErrorOverlap.Visible && activePeriods.Rows[RowFirstPeriod].Cells[ColumnMaximumUpdates].Controls.Count > 0)
                {
                    updatePeriods = (UpdatePeriod[])newUpdatePeriods.ToArray(typeof(UpdatePeriod));
                    Session[SessionUpdatePeriods] = updatePeriods;
                }
            }
        }

        // Method used to set the correct state for all the controls in the Configuration Form
        private void SetCorrectControlState()
        {
            if (Global.FwuManager.IsFwuPresent)
            {
                string state = Global.FwuManager.GetProcessState();

                int[] configParams;

                //Configuration Parameters
                if (Global.FwuManager.IsFwuConfigured && !IsPostBack)
                {
                    configParams = Global.FwuManager.GetConfigurationParameters();
                    // At least five values are required, because indexes 0..2 are shown and the OK
                    // handler sends five.
                    if (configParams == null || configParams.Length == 0 || configParams.Length < 5)
                    {
                        txtErrorConf.Text = rm.GetString("Failed to retrieve configuration from FWU");
                        txtErrorConf.Visible = true;
                    }
                    else
                    {
                        // Initial -1 used to represent infinite updates, must be hidden
                        txtNoUpdates.Text = configParams[0] < 0 ? string.Empty : configParams[0].ToString("d");
                        txtMaxRetries.Text = configParams[1].ToString("d");
                        txtRetryInterval.Text = configParams[2].ToString("d");
                        lblNoUpdates.Text = txtNoUpdates.Text;
                        lblMaxNoRetries.Text = txtMaxRetries.Text;
                        lblRetryIntervalDisplay.Text = txtRetryInterval.Text;
                    }
                }

                // Active Periods table
                bool allowConfiguration = state.EndsWith("Idle") || state.EndsWith("Paused");
                ToggleConfigurationControls(allowConfiguration);
                GenerateActivePeriodsTable(allowConfiguration);
            }
            else
            {
                txtErrorConf.Text = rm.GetString("FWU IS NOT CONNECTED ! CHANGE OF PARAMETERS IS NOT ALLOWED !");
                ToggleConfigurationControls(false);
                GenerateActivePeriodsTable(false);
                txtErrorConf.Visible = true;
            }
        }

        // Method used to toggle the state of the configuration parameters textboxs and label
        // The textboxs, save button and manual enabled condition have the same state
        // The labels, that show the latest fwu configuration values, always have the opposite state
        private void ToggleConfigurationControls(bool allowConfiguration)
        {
            txtMaxRetries.Enabled = allowConfiguration;
            txtNoUpdates.Enabled = allowConfiguration;
            txtRetryInterval.Enabled = allowConfiguration;
            OK.Enabled = allowConfiguration;
            OK.Visible = allowConfiguration;
            lblNoUpdates.Enabled = !allowConfiguration;
            lblMaxNoRetries.Enabled = !allowConfiguration;
            lblRetryIntervalDisplay.Enabled = !allowConfiguration;
        }

        // Method used to translate the UI controls to the currently chosen language
        private void TranslateUI()
        {
            lblRetryInterval.Text = rm.GetString("Retry interval (minutes) :");
            lblRetryInterval.ToolTip = rm.GetString("Define the time interval between retry attempts.");
            lblMaxSimUpdates.Text = rm.GetString("Maximum number of simultaneous updates (default) :");
            lblMaxSimUpdates.ToolTip = rm.GetString("Maximum number of handsets that can be updated at any moment by the FWU Service.");
            lblMaxRetries.Text = rm.GetString("Maximum number of retries for non-fatal errors :");
            lblMaxRetries.ToolTip = rm.GetString("Define the maximum number of firmware upgrade retries.");
            FWUServiceStatusLabel.Text = rm.GetString("FWU Service status :") + ' ' + ((!Global.FwuManager.IsFwuPresent) ? rm.GetString("Not Running ...") : rm.GetString("Running ..."));
            lblActivePeriods.Text = rm.GetString("Define Update Periods");
            lblConfiguration.Text = " " + rm.GetString("Configuration");
            chkPauseProcess.Text = rm.GetString("Pause update process");

            //Requireid Field Validator for hard update (number of simultaneous updates in manual mode)
            defaultMaxUpdatesValidator.ErrorMessage = rm.GetString("This is a required field");
            //Labels for error messages
            txtErrorActivePeriods.Text = rm.GetString("Invalid periods detected !");
            txtErrorOverlap.Text = " " + rm.GetString("Period overlap detected !");
            OK.Text = rm.GetString("OK");

            lblAutoFirmwareUpdate.Text = rm.GetString("Automatic Handset Firmware Update");
            chkAutoUpdate.Text = rm.GetString("Automatic Firmware Update");
            chkAutoUpdate.ToolTip = rm.GetString("It is advised to first define all latest handset packages, because automatic update will start immediately");
            lblAutoFirmwareUpdateWarning.Text = rm.GetString("It is advised to first define all latest handset packages, because automatic update will start immediately");
        }

        // This methods checks if the Update Period is valid or not
        private bool VerifyUpdatePeriod(UpdatePeriod updatePeriod)
        {
            bool retVal = false;
            // A valid period needs a start day no later than its end day and a start hour strictly
            // before its end hour, so 10:00-10:00 is rejected and so is a range that wraps past
            // midnight or past Sunday. It also needs a filled max-updates box and no "---"
            // selection in any drop-down.
            if (updatePeriod.startDay <= updatePeriod.endDay && updatePeriod.startHour < updatePeriod.endHour && updatePeriod.nrOfUpdates != -1 &&
                updatePeriod.startDay != 7 && updatePeriod.endDay != 7 && updatePeriod.startHour != InvalidHour &&
                updatePeriod.endHour != InvalidHour && !EmptyPeriod(updatePeriod))
            {
                retVal = true;
            }

            return retVal;
        }
    }
}
