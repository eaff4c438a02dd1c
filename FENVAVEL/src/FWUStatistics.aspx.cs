using System;
using System.Collections;
using System.Data;
using System.Resources;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace FENVAVEL
{
    /// <summary>
    /// Page showing how many firmware updates are in each state, plus whether the update service
    /// and automatic updating are running.
    /// </summary>
    public class FWUStatistics : System.Web.UI.Page
    {
        protected ResourceManager resManager;
        protected System.Web.UI.WebControls.Label FWUServiceStatusLabel;
        protected System.Web.UI.WebControls.Label AutomaticUpdateStatusLabel;
        protected System.Web.UI.WebControls.Label lblTitle;
        protected System.Web.UI.WebControls.Table fwuStatisticsTable;

        private const int ColumnState = 0;
        private const int ColumnNumber = 1;
        
        private const string CssDataGrid = "DataGrid";
        private const string CssDataGridHeader = "DataGridHeader";

        protected void Page_Load(object sender, System.EventArgs e)
        {
            resManager = (ResourceManager)Session["ResourceManager"];
            // Uses the browser's first preferred language.
            System.Globalization.CultureInfo info =
                Global.UserCulture(this.Request);
            System.Threading.Thread.CurrentThread.CurrentCulture = info;
            System.Threading.Thread.CurrentThread.CurrentUICulture = info;

            // The table is rebuilt on every load, including postbacks, so it always shows the
            // current statistics.
            GenerateFwuStatisticsTable();

            // Runs after the table is built; resManager must already be taken from the session or
            // both steps fail on null.
            TranslateUI();
        }

        /// <summary>
        /// Generates the table for FWU statistics.
        /// </summary>
        private void GenerateFwuStatisticsTable()
        {
            // Get the FWU database statistics.
            Hashtable stat = Global.FwuManager.GetFwuStatistics();

            // Clear the table.
            this.fwuStatisticsTable.Rows.Clear();

            // Initialize the table header.
            // Mono's TableRowCollection.Add returns the new row count rather than the row's index.
            this.fwuStatisticsTable.Rows.Add(GenerateTableRow());
            int iIndex = this.fwuStatisticsTable.Rows.Count - 1;
            // The header row uses the same two-cell layout as the data rows, so ColumnState and
            // ColumnNumber index both.
            this.fwuStatisticsTable.Rows[iIndex].CssClass = CssDataGridHeader;
            this.fwuStatisticsTable.Rows[iIndex].Cells[ColumnState].Text = resManager.GetString("State");
            this.fwuStatisticsTable.Rows[iIndex].Cells[ColumnState].CssClass = CssDataGridHeader;
            this.fwuStatisticsTable.Rows[iIndex].Cells[ColumnNumber].Text = resManager.GetString("Number");
            this.fwuStatisticsTable.Rows[iIndex].Cells[ColumnNumber].CssClass = CssDataGridHeader;

            // Add a row for each FWU state in stat.
            foreach (string state in stat.Keys)
            {
                TableRow tr = GenerateTableRow();
                tr.CssClass = CssDataGrid;
                // Puts a space before each capital that follows a lowercase letter, e.g.
                // "WaitingForAck" becomes "Waiting For Ack", and that spaced text is the resource
                // key looked up.
                tr.Cells[ColumnState].Text = resManager.GetString(Regex.Replace(state, "(?<=[a-z])([A-Z])", " $1"));
                tr.Cells[ColumnState].CssClass = CssDataGrid;
                // The count is shown exactly as the statistics hashtable stores it; hashtable key
                // order is unspecified, so row order can vary.
                tr.Cells[ColumnNumber].Text = stat[state].ToString();
                tr.Cells[ColumnNumber].CssClass = CssDataGrid;
                tr.Cells[ColumnNumber].HorizontalAlign = HorizontalAlign.Right;
                this.fwuStatisticsTable.Rows.Add(tr);
            }
        }

        /// <summary>
        /// Generates a table row with two cells.
        /// </summary>
        private TableRow GenerateTableRow()
        {
            TableRow tr = new TableRow();
            // Every row gets exactly two cells so the column constants are always valid indexes.
            tr.Cells.AddRange(new TableCell[]{new TableCell(), new TableCell()});
            return tr;
        }

        /// <summary>
        /// Translates the user interface
        /// </summary>
        private void TranslateUI()
        {
            this.lblTitle.Text = resManager.GetString("Firmware Update Statistics");

            // A space separates the translated label from the translated status text.
            this.FWUServiceStatusLabel.Text = resManager.GetString("FWU Service status :") + 
                (Global.FwuManager.IsFwuPresent ? " " + resManager.GetString("Running ...") : " " + resManager.GetString("Not Running ..."));
            this.AutomaticUpdateStatusLabel.Text = resManager.GetString("Automatic Firmware Update :") +
                (Global.FwuManager.AutomaticFirmwareUpdate ? " " + resManager.GetString("On") : " " + resManager.GetString("Off"));
        }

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

        }

    }
}
