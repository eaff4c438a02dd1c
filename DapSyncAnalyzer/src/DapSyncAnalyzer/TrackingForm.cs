/*
 * Shows handset tracking records from a traffic bearer control (TBC) file in a read-only grid,
 * optionally enriched with a DNR column from a subscription management (SM) file. OpenTBCFile runs
 * the raw table through ProcesData, which builds a fixed-schema table, derives start times and
 * per-PMID call numbers, and records the file's time span; the result is bound to the grid through
 * the shared view dvTBC. OpenSMFile fills dnrToPmidTable, and the SMFileName and TBCFileName
 * setters call ApplyDnrToPmid, which copies DNR values into the rows once both files are loaded.
 * ApplyFilter rebuilds the view's RowFilter from the combo box, the filter text and the two time
 * pickers. Selecting a row publishes its RPN through SelectedDAP, and closing only hides the form
 * so loaded data survives.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Globalization;
using System.IO;

using DapSyncAnalyzer.CustomControls;

using IPDect.CommonLibrary;

namespace DapSyncAnalyzer
{
	/// <summary>
	/// Summary description for TrackingForm.
	/// </summary>
	public class TrackingForm : IPDect.CommonLibrary.MyForm
    {

        #region ------- Variables -------
        /// <summary>
        /// Maps a PMID, computed by CalculatePMID from each SM record number, to its DNR. It is
        /// rebuilt from scratch on every SM load and read only by ApplyDnrToPmid.
        /// </summary>
        private Hashtable dnrToPmidTable;
        /// <summary>
        /// The loaded flags and file names are kept in step by the SMFileName and TBCFileName
        /// setters, and ApplyDnrToPmid acts only when both flags are true.
        /// </summary>
        private bool smFileLoaded;
        private string smFileName;
        private bool tbcFileLoaded;
        private string tbcFileName;
        /// <summary>
        /// Span of the loaded TBC file, written by ProcesData and copied into the two time pickers
        /// after a load. Both stay MinValue until a file has been processed.
        /// </summary>
        private DateTime startTimeStamp = DateTime.MinValue;
        private DateTime stopTimeStamp = DateTime.MinValue;
        /// <summary>
        /// dtTBC is replaced on each TBC load, while dvTBC is created once in TrackingForm_Load and
        /// re-pointed at each new table. The grid and the filters therefore always work through the
        /// same view.
        /// </summary>
        private DataTable dtTBC;
        private DataView dvTBC;
        private int selectedDAP;
		/// <summary>
		/// Set on each TBC load by checking for pmtbc_hdr.txt beside the executable. It makes
		/// ProcesData read columns by name rather than by position, and lets FormatDataGrid format
		/// lock-rpn.
		/// </summary>
		private bool headerFilePresent;
		public event EventHandler SelectedDAPChanged;

        private System.Windows.Forms.Button ButtonClose;
        private System.Windows.Forms.Button ButtonLoadSMFile;
        private System.Windows.Forms.Button ButtonLoadTbcFile;
        private System.Windows.Forms.Button ButtonSetFilter;
        private System.Windows.Forms.ComboBox ComboBoxFilter;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DateTimePicker DateTimePickerEndTime;
        private System.Windows.Forms.DateTimePicker DateTimePickerStartTime;
        private System.Windows.Forms.DataGrid dgTracking;
        private System.Windows.Forms.Label LabelEndTime;
        private System.Windows.Forms.Label LabelFilter;
        private System.Windows.Forms.Label LabelStartTime;
        private System.Windows.Forms.TextBox TextBoxFilter;
        private System.Windows.Forms.Timer TimerOwnerForm;
        private System.Windows.Forms.ToolTip ToolTipTrackingForm;
        private System.Windows.Forms.OpenFileDialog trackOpenFileDialog;
        private DapSyncAnalyzer.CustomControls.UpDownButtons UpDownButtonBrowseCall;
        private DapSyncAnalyzer.CustomControls.UpDownButtons UpDownButtonBrowseRadio;
        #endregion

        #region ------- Properties -------
        /// <summary>
        /// RPN of the grid's current row. The setter raises SelectedDAPChanged, with null event
        /// args, only when the value actually changes.
        /// </summary>
        public int SelectedDAP
		{
			get
			{
				return selectedDAP;
			}
			set
			{
				if (selectedDAP != value)
				{
					selectedDAP = value;
					OnSelectedDAPChanged(null);
				}
			}
		}
		
		/// <summary>
		/// Decimal value of the filter text box: -1 when it is empty, -2 when it does not parse
		/// (the error is traced), otherwise the parsed number. ApplyFilter clears the column filter
		/// on -1 and leaves it unchanged for any other negative value.
		/// </summary>
		private int FilterText
		{
			get
			{
				int filter;
				if (TextBoxFilter.Text.Length > 0)
				{
					try
					{
						filter = int.Parse(TextBoxFilter.Text, CultureInfo.InvariantCulture);
					}
					catch(FormatException fe)
					{
						Diag.Trace(Diag.TraceLevels.ERROR, fe);
						filter = -2;
					}
				}
				else
				{
					return -1;
				}
				return filter;
			}
		}
		
		/// <summary>
		/// Same contract as FilterText, but the text is read as hexadecimal, so 1F00 gives 7936. A
		/// sign or a 0x prefix does not parse and yields -2.
		/// </summary>
		private int FilterTextHex
		{
			get
			{
				int filter;
				if (TextBoxFilter.Text.Length > 0)
				{
					try
					{
						filter = int.Parse(TextBoxFilter.Text,NumberStyles.HexNumber, CultureInfo.InvariantCulture);
					}
					catch(FormatException fe)
					{
						Diag.Trace(Diag.TraceLevels.ERROR, fe);
						filter = -2;
					}
				}
				else
				{
					return -1;
				}
				return filter;
			}
		}
		
		/// <summary>
		/// Keeps the DNR entry of the filter combo in step with the SM load state: it is added on
		/// the change to loaded and removed on the change back. If DNR is selected at that point,
		/// the selection first moves to index 0 so the combo is not left on a removed item.
		/// </summary>
		private bool SMFileLoaded
		{
			get
			{
				return smFileLoaded;
			}
			set
			{
				if (smFileLoaded != value)
				{
					smFileLoaded = value;
					if (smFileLoaded)
					{
						ComboBoxFilter.Items.Add("DNR");
					}
					else
					{
                        if (ComboBoxFilter.SelectedItem.ToString() =="DNR")
                        {
                            ComboBoxFilter.SelectedIndex = 0;
                        }
                        
						if (ComboBoxFilter.Items.Contains("DNR"))
						{
							ComboBoxFilter.Items.Remove("DNR");
						}
					}
				}
			}
		}
		
		/// <summary>
		/// An empty name marks the SM file unloaded and any other name marks it loaded. The flag is
		/// updated before ApplyDnrToPmid runs, because that method checks it. The mapping is
		/// reapplied only when the name differs from the stored one.
		/// </summary>
		private string SMFileName
		{
			get
			{
				return smFileName;
			}
			set
			{
				if (value.Length != 0)
				{
					SMFileLoaded = true;
				}
				else
				{
					SMFileLoaded = false;
				}
		
				if (smFileName != value)
				{
					ApplyDnrToPmid();	
				}
				smFileName = value;
			}
		}

		/// <summary>
		/// Switching to unloaded empties the current table's rows and drops the grid's table
		/// styles. Switching to loaded has no side effect here.
		/// </summary>
		private bool TBCFileLoaded
		{
			get
			{
				return tbcFileLoaded;
			}
			set
			{
				if (tbcFileLoaded != value)
				{
					tbcFileLoaded = value;
					if (!tbcFileLoaded)
					{
						if (dtTBC != null)
						{
							dtTBC.Clear();
						}
						dgTracking.TableStyles.Clear();
					}
				}
			}
		}

		/// <summary>
		/// Unlike SMFileName, this setter runs ApplyDnrToPmid on every assignment, after the loaded
		/// flag is updated. OpenTBCFile therefore has to point dvTBC at the new table before it
		/// sets this.
		/// </summary>
		private string TBCFileName
		{
			get
			{
				return tbcFileName;
			}
			set
			{
				if (value.Length != 0)
				{
					TBCFileLoaded = true;
				}
				else
				{
					TBCFileLoaded = false;
				}
				ApplyDnrToPmid();
				tbcFileName = value;
			}
		}
        #endregion

        #region ------- Events -------
        protected void OnSelectedDAPChanged(EventArgs e)
		{
			Diag.TraceProgramFlow();
		
			if (SelectedDAPChanged != null) 
			{
				SelectedDAPChanged(this, e);
			}
		}
        #endregion

        #region ------- Methods -------
        public TrackingForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The designer container owns the timer and the tooltip, so disposing it releases both.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Decrements the record number, then maps it by range. Record 1 gives 0+7936 = 7936; 200
        /// gives (199-128)+16128 = 16199; 300 gives (299-256)+24320 = 24363; and 600 gives 600,
        /// because a decremented value above 509 is returned re-incremented.
        /// </summary>
        private static int CalculatePMID(int recNum)
        {
            Diag.TraceProgramFlow();
            recNum--;

            if (recNum > 509)
            {
                return recNum + 1;
            }
            if (recNum > 255)
            {
                return (recNum - 256) + 24320;
            }
            if (recNum > 127)
            {
                return ((recNum - 128) + 16128);
            }
            return (recNum + 7936);
        }

        /// <summary>
        /// Merges SM data into the TBC table. The DNR column is hidden first, so it stays hidden
        /// unless both files are loaded. When both are, each row gets the DNR found under its PMID,
        /// or 0 if none; the column is then shown at width 45 and the filter reapplied. While
        /// OpenTBCFile has the styles cleared, the width steps are skipped and FormatDataGrid sets
        /// the width later.
        /// </summary>
        private void ApplyDnrToPmid()
        {
            Diag.TraceProgramFlow();
            if (dgTracking.TableStyles.Count > 0)
            {
                dgTracking.TableStyles[0].GridColumnStyles["DNR"].Width = 0;
            }

            if (smFileLoaded && tbcFileLoaded)
            {
                dgTracking.SuspendLayout();
                // The grid is unbound while rows are rewritten and rebound to dvTBC at the end.
                dgTracking.DataSource = null;
                foreach (DataRow row in dtTBC.Rows)
                {
                    // OpenSMFile stored the keys as boxed ints, so the PMID is unboxed to int to
                    // match them. A missing key makes the Hashtable lookup return null.
                    object dnr = dnrToPmidTable[(int)row["PMID"]];
                    if (dnr == null)
                    {
                        row["DNR"] = 0;
                    }
                    else
                    {
                        row["DNR"] = (int)dnr;
                    }
                }
                if (dgTracking.TableStyles.Count > 0)
                {
                    dgTracking.TableStyles[0].GridColumnStyles["DNR"].Width = 45;
                }
                ApplyFilter();

                dgTracking.DataSource = dvTBC;
                dgTracking.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Rebuilds dvTBC.RowFilter from a column condition chosen in the combo box, which is
        /// always ANDed with a time-overlap condition from the two pickers. Any exception is passed
        /// to Diag.Except rather than rethrown.
        /// </summary>
        private void ApplyFilter()
        {
            Diag.TraceProgramFlow();
            string dateRowFilter;

            try 
            {
                // The combo holds No filter, PMID and Call reference, plus DNR only while an SM
                // file is loaded. A filter value of -2 (unparsable) or any other negative matches
                // no branch, so the previous column filter remains.
                switch (ComboBoxFilter.SelectedItem.ToString())
                {
                    case "PMID":
                        if (FilterTextHex >= 0)
                        {
                            dvTBC.RowFilter = General.Format("PMID = {0}", FilterTextHex);
                        }
                        else if (FilterTextHex == -1)
                        {
                            dvTBC.RowFilter = String.Empty;
                        }
                        break;
                    case "DNR":
                        // A DNR selection has no effect here when no SM file is loaded.
                        if (smFileLoaded)
                        {
                            if (FilterText >= 0)
                            {
                                dvTBC.RowFilter = General.Format("dnr = {0}", FilterText);
                            }
                            else if (FilterText == -1)
                            {
                                dvTBC.RowFilter = String.Empty;
                            }
                        }
                        break;
                    case "Call reference":
                        if (FilterText >= 0)
                        {
                            dvTBC.RowFilter = General.Format("[Call nr.] = {0}", FilterText);
                        }
                        else if (FilterText == -1)
                        {
                            dvTBC.RowFilter = String.Empty;
                        }
                        break;
                    case "No filter":
                        dvTBC.RowFilter = String.Empty;
                        break;
                }

                // Keeps rows whose interval overlaps the picked range, meaning rows that end at or
                // after the start and start at or before the end. A row running 10:00-10:05 passes
                // for the range 10:03-11:00, since 10:05 >= 10:03 and 10:00 <= 11:00.
                dateRowFilter
                    = General.Format("[Time End] >= '{0}' AND [Time Start] <= '{1}'",
                    DateTimePickerStartTime.Value.ToString(), DateTimePickerEndTime.Value.ToString());

                // A column condition, if present, is joined with AND so both must hold.
                if (dvTBC.RowFilter.Length > 0)
                {
                    dvTBC.RowFilter += " AND " + dateRowFilter;
                }
                else
                {
                    dvTBC.RowFilter += dateRowFilter;
                }
            }

            catch (Exception exc)
            {
                Diag.Except(exc);
            }

        }
        #endregion

        #region ------- Events -------
        /// <summary>
        /// Hides rather than closes, matching TrackingForm_Closing.
        /// </summary>
        private void ButtonClose_Click(object sender, EventArgs e)
        {
            Hide();
        }

        private void ButtonLoadSMFile_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            OpenSMFile();
        }

        private void ButtonLoadTbcFile_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            OpenTBCFile();
        }

        private void ButtonSetFilter_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            ApplyFilter();
        }

        /// <summary>
        /// Choosing No filter disables and empties the text box and applies the filter at once. Any
        /// other choice only enables the box; that filter takes effect on Set filter or Enter.
        /// </summary>
        private void ComboBoxFilter_SelectionChangeCommitted(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            if (ComboBoxFilter.SelectedItem.ToString().Equals("No filter",StringComparison.InvariantCultureIgnoreCase))
            {
                TextBoxFilter.Enabled = false;
                TextBoxFilter.Text = String.Empty;
                ButtonSetFilter_Click(sender, e);
            }
            else
            {
                TextBoxFilter.Enabled = true;
            }
        }

        /// <summary>
        /// Publishes the current row's RPN through SelectedDAP, skipping rows whose RPN is DBNull.
        /// It then starts TimerOwnerForm, so the owner form is activated on the next tick rather
        /// than inside this handler.
        /// </summary>
        private void dgTracking_CurrentCellChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            if (dvTBC[dgTracking.CurrentRowIndex].Row["RPN"] != System.DBNull.Value)
            {
                SelectedDAP = (int)dvTBC[dgTracking.CurrentRowIndex].Row["RPN"];

                TimerOwnerForm.Enabled = true;
                TimerOwnerForm.Start();
            }
        }
        #endregion

        #region ------- Methods -------
        /// <summary>
        /// Applies widths, formats and centring to the grid's first table style, finding column
        /// styles by the names ProcesData gives its output columns. It must run after a style
        /// mapped to the table has been added. DNR gets width 0 while no SM file is loaded, and
        /// Handover is given width 0 here.
        /// </summary>
        private void FormatDataGrid()
        {

            Diag.TraceProgramFlow();

            if (!smFileLoaded)
            {
                dgTracking.TableStyles[0].GridColumnStyles["DNR"].Width = 0;
            }

            // PMID column
            dgTracking.TableStyles[0].GridColumnStyles["PMID"].Width = 50;
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["PMID"]).Format = "x5";
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["PMID"]).Alignment
                = HorizontalAlignment.Center;

            // RPN column
            dgTracking.TableStyles[0].GridColumnStyles["RPN"].Width = 45;
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["RPN"]).Format = "x";
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["RPN"]).Alignment
                = HorizontalAlignment.Center;

            // Slot column
            dgTracking.TableStyles[0].GridColumnStyles["Slot"].Width = 40;
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["Slot"]).Alignment
                = HorizontalAlignment.Center;

            // Carrier column
            dgTracking.TableStyles[0].GridColumnStyles["Carrier"].Width = 50;
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["Carrier"]).Alignment
                = HorizontalAlignment.Center;

            // Duration column
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["Duration"]).Format = "ss";
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["Duration"]).Alignment
                = HorizontalAlignment.Center;
            
            // Start Time column
            dgTracking.TableStyles[0].GridColumnStyles["Time Start"].Width = 105;
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["Time Start"]).Format = "g";
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["Time Start"]).Alignment
                = HorizontalAlignment.Center;

            // Stop Time column
            dgTracking.TableStyles[0].GridColumnStyles["Time End"].Width = 105;
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["Time End"]).Format = "g";
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["Time End"]).Alignment
                = HorizontalAlignment.Center;

            // Previous RPN column
            dgTracking.TableStyles[0].GridColumnStyles["Prev. RPN"].Width = 75;
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["Prev. RPN"]).Format = "x";
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["Prev. RPN"]).Alignment
                = HorizontalAlignment.Center;

            //Indicators column
            dgTracking.TableStyles[0].GridColumnStyles["Handover"].Width = 0;

            // Call nr column
            dgTracking.TableStyles[0].GridColumnStyles["Call nr."].Width = 50;
            ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["Call nr."]).Alignment
                = HorizontalAlignment.Center;

            // A lock-rpn column exists only when the header file named it; when present it is
            // shown in hexadecimal, like RPN.
            if (headerFilePresent)
            {
                if (dtTBC.Columns["lock-rpn"] != null)
                {
                    ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["lock-rpn"]).Format = "x";
                    ((DataGridTextBoxColumn)dgTracking.TableStyles[0].GridColumnStyles["lock-rpn"]).Alignment
                        = HorizontalAlignment.Center;
                }
            }
        }

		/// <summary>
		/// Designer layout. It wires the grid, button, combo, text box, timer, up/down control and
		/// form Load/Closing handlers, and leaves the filter text box disabled until a filter other
		/// than No filter is chosen.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.dgTracking = new System.Windows.Forms.DataGrid();
            this.LabelFilter = new System.Windows.Forms.Label();
            this.DateTimePickerStartTime = new System.Windows.Forms.DateTimePicker();
            this.DateTimePickerEndTime = new System.Windows.Forms.DateTimePicker();
            this.ComboBoxFilter = new System.Windows.Forms.ComboBox();
            this.LabelStartTime = new System.Windows.Forms.Label();
            this.LabelEndTime = new System.Windows.Forms.Label();
            this.TextBoxFilter = new System.Windows.Forms.TextBox();
            this.ButtonLoadTbcFile = new System.Windows.Forms.Button();
            this.ButtonLoadSMFile = new System.Windows.Forms.Button();
            this.trackOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.ButtonSetFilter = new System.Windows.Forms.Button();
            this.TimerOwnerForm = new System.Windows.Forms.Timer(this.components);
            this.ToolTipTrackingForm = new System.Windows.Forms.ToolTip(this.components);
            this.UpDownButtonBrowseCall = new DapSyncAnalyzer.CustomControls.UpDownButtons();
            this.UpDownButtonBrowseRadio = new DapSyncAnalyzer.CustomControls.UpDownButtons();
            this.ButtonClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgTracking)).BeginInit();
            this.SuspendLayout();
            // 
            // dgTracking
            // 
            this.dgTracking.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dgTracking.CaptionVisible = false;
            this.dgTracking.DataMember = "";
            this.dgTracking.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dgTracking.Location = new System.Drawing.Point(8, 78);
            this.dgTracking.Name = "dgTracking";
            this.dgTracking.ParentRowsVisible = false;
            this.dgTracking.ReadOnly = true;
            this.dgTracking.RowHeadersVisible = false;
            this.dgTracking.Size = new System.Drawing.Size(579, 192);
            this.dgTracking.TabIndex = 10;
            this.dgTracking.TabStop = false;
            this.dgTracking.CurrentCellChanged += new System.EventHandler(this.dgTracking_CurrentCellChanged);
            // 
            // LabelFilter
            // 
            this.LabelFilter.AutoSize = true;
            this.LabelFilter.Location = new System.Drawing.Point(5, 16);
            this.LabelFilter.Name = "LabelFilter";
            this.LabelFilter.Size = new System.Drawing.Size(49, 13);
            this.LabelFilter.TabIndex = 0;
            this.LabelFilter.Text = "Filter by :";
            // 
            // DateTimePickerStartTime
            // 
            this.DateTimePickerStartTime.CustomFormat = "HH:mm dd-MM-yyyy";
            this.DateTimePickerStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.DateTimePickerStartTime.Location = new System.Drawing.Point(247, 12);
            this.DateTimePickerStartTime.Name = "DateTimePickerStartTime";
            this.DateTimePickerStartTime.ShowUpDown = true;
            this.DateTimePickerStartTime.Size = new System.Drawing.Size(112, 20);
            this.DateTimePickerStartTime.TabIndex = 4;
            // 
            // DateTimePickerEndTime
            // 
            this.DateTimePickerEndTime.CustomFormat = "HH:mm dd-MM-yyyy";
            this.DateTimePickerEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.DateTimePickerEndTime.Location = new System.Drawing.Point(247, 44);
            this.DateTimePickerEndTime.Name = "DateTimePickerEndTime";
            this.DateTimePickerEndTime.ShowUpDown = true;
            this.DateTimePickerEndTime.Size = new System.Drawing.Size(112, 20);
            this.DateTimePickerEndTime.TabIndex = 6;
            // 
            // ComboBoxFilter
            // 
            this.ComboBoxFilter.Items.AddRange(new object[] {
            "No filter",
            "PMID",
            "Call reference"});
            this.ComboBoxFilter.Location = new System.Drawing.Point(63, 13);
            this.ComboBoxFilter.Name = "ComboBoxFilter";
            this.ComboBoxFilter.Size = new System.Drawing.Size(108, 21);
            this.ComboBoxFilter.TabIndex = 1;
            this.ComboBoxFilter.SelectionChangeCommitted += new System.EventHandler(this.ComboBoxFilter_SelectionChangeCommitted);
            // 
            // LabelStartTime
            // 
            this.LabelStartTime.AutoSize = true;
            this.LabelStartTime.Location = new System.Drawing.Point(184, 16);
            this.LabelStartTime.Name = "LabelStartTime";
            this.LabelStartTime.Size = new System.Drawing.Size(57, 13);
            this.LabelStartTime.TabIndex = 3;
            this.LabelStartTime.Text = "Start time :";
            // 
            // LabelEndTime
            // 
            this.LabelEndTime.AutoSize = true;
            this.LabelEndTime.Location = new System.Drawing.Point(184, 48);
            this.LabelEndTime.Name = "LabelEndTime";
            this.LabelEndTime.Size = new System.Drawing.Size(54, 13);
            this.LabelEndTime.TabIndex = 5;
            this.LabelEndTime.Text = "End time :";
            // 
            // TextBoxFilter
            // 
            this.TextBoxFilter.Enabled = false;
            this.TextBoxFilter.Location = new System.Drawing.Point(63, 45);
            this.TextBoxFilter.Name = "TextBoxFilter";
            this.TextBoxFilter.Size = new System.Drawing.Size(108, 20);
            this.TextBoxFilter.TabIndex = 2;
            this.TextBoxFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextBoxFilter_KeyDown);
            // 
            // ButtonLoadTbcFile
            // 
            this.ButtonLoadTbcFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ButtonLoadTbcFile.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ButtonLoadTbcFile.Location = new System.Drawing.Point(8, 280);
            this.ButtonLoadTbcFile.Name = "ButtonLoadTbcFile";
            this.ButtonLoadTbcFile.Size = new System.Drawing.Size(85, 30);
            this.ButtonLoadTbcFile.TabIndex = 11;
            this.ButtonLoadTbcFile.Text = "Load TBC file";
            this.ButtonLoadTbcFile.Click += new System.EventHandler(this.ButtonLoadTbcFile_Click);
            // 
            // ButtonLoadSMFile
            // 
            this.ButtonLoadSMFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ButtonLoadSMFile.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ButtonLoadSMFile.Location = new System.Drawing.Point(99, 280);
            this.ButtonLoadSMFile.Name = "ButtonLoadSMFile";
            this.ButtonLoadSMFile.Size = new System.Drawing.Size(85, 30);
            this.ButtonLoadSMFile.TabIndex = 12;
            this.ButtonLoadSMFile.Text = "Load SM file";
            this.ButtonLoadSMFile.Click += new System.EventHandler(this.ButtonLoadSMFile_Click);
            // 
            // ButtonSetFilter
            // 
            this.ButtonSetFilter.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ButtonSetFilter.Location = new System.Drawing.Point(367, 7);
            this.ButtonSetFilter.Name = "ButtonSetFilter";
            this.ButtonSetFilter.Size = new System.Drawing.Size(85, 30);
            this.ButtonSetFilter.TabIndex = 7;
            this.ButtonSetFilter.Text = "Set filter";
            this.ButtonSetFilter.Click += new System.EventHandler(this.ButtonSetFilter_Click);
            // 
            // TimerOwnerForm
            // 
            this.TimerOwnerForm.Tick += new System.EventHandler(this.TimerOwnerForm_Tick);
            // 
            // UpDownButtonBrowseCall
            // 
            this.UpDownButtonBrowseCall.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
            this.UpDownButtonBrowseCall.Location = new System.Drawing.Point(488, 42);
            this.UpDownButtonBrowseCall.Name = "UpDownButtonBrowseCall";
            this.UpDownButtonBrowseCall.Size = new System.Drawing.Size(96, 24);
            this.UpDownButtonBrowseCall.TabIndex = 9;
            this.UpDownButtonBrowseCall.text = "Browse Calls";
            this.UpDownButtonBrowseCall.ButtonClick += new System.Windows.Forms.KeyEventHandler(this.UpDownButtonBrowseCall_ButtonClick);
            // 
            // UpDownButtonBrowseRadio
            // 
            this.UpDownButtonBrowseRadio.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
            this.UpDownButtonBrowseRadio.Location = new System.Drawing.Point(488, 10);
            this.UpDownButtonBrowseRadio.Name = "UpDownButtonBrowseRadio";
            this.UpDownButtonBrowseRadio.Size = new System.Drawing.Size(96, 24);
            this.UpDownButtonBrowseRadio.TabIndex = 8;
            this.UpDownButtonBrowseRadio.text = "Browse Radios";
            this.UpDownButtonBrowseRadio.ButtonClick += new System.Windows.Forms.KeyEventHandler(this.UpDownButtonBrowseRadio_ButtonClick);
            // 
            // ButtonClose
            // 
            this.ButtonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ButtonClose.Location = new System.Drawing.Point(502, 280);
            this.ButtonClose.Name = "ButtonClose";
            this.ButtonClose.Size = new System.Drawing.Size(85, 30);
            this.ButtonClose.TabIndex = 13;
            this.ButtonClose.Text = "Close";
            this.ButtonClose.UseVisualStyleBackColor = true;
            this.ButtonClose.Click += new System.EventHandler(this.ButtonClose_Click);
            // 
            // TrackingForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(595, 320);
            this.Controls.Add(this.ButtonClose);
            this.Controls.Add(this.UpDownButtonBrowseCall);
            this.Controls.Add(this.UpDownButtonBrowseRadio);
            this.Controls.Add(this.ButtonSetFilter);
            this.Controls.Add(this.ButtonLoadSMFile);
            this.Controls.Add(this.ButtonLoadTbcFile);
            this.Controls.Add(this.TextBoxFilter);
            this.Controls.Add(this.dgTracking);
            this.Controls.Add(this.LabelEndTime);
            this.Controls.Add(this.LabelStartTime);
            this.Controls.Add(this.ComboBoxFilter);
            this.Controls.Add(this.DateTimePickerEndTime);
            this.Controls.Add(this.DateTimePickerStartTime);
            this.Controls.Add(this.LabelFilter);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(496, 304);
            this.Name = "TrackingForm";
            this.Text = "Handset Tracking";
            this.Load += new System.EventHandler(this.TrackingForm_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.TrackingForm_Closing);
            ((System.ComponentModel.ISupportInitialize)(this.dgTracking)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		/// <summary>
		/// Loads an SM XML file through FileHandling.OpenSMFile and rebuilds dnrToPmidTable from
		/// its RecNum and DNR columns. The load button stays disabled until the finally block.
		/// Cancelling the dialog changes nothing, and every handled failure sets SMFileName to
		/// empty, which marks the SM file unloaded.
		/// </summary>
		private void OpenSMFile()
		{
			Diag.TraceProgramFlow();
		
			trackOpenFileDialog.Title = "Select Subscription Management file";
			trackOpenFileDialog.Filter = "Subscription Management files|*.xml";
            trackOpenFileDialog.FileName = String.Empty;
		
			if ((trackOpenFileDialog.ShowDialog() == DialogResult.OK)
				&& trackOpenFileDialog.FileName.Length != 0)
			{
				ButtonLoadSMFile.Enabled = false;
				// The old map is discarded before reading, so a failed load leaves it empty or
				// partly filled.
				dnrToPmidTable = new Hashtable();
				try
				{
					DataTable dtSM;	
					
					// Open the file
					// If the file does not contain subscription data (dtSM is null)
					// we show an error
					if((dtSM = FileHandling.OpenSMFile(trackOpenFileDialog.FileName)) == null)
					{
						MessageBox.Show("This is not a Subscription Management File", 
							"Error while reading file", MessageBoxButtons.OK);
						SMFileName = String.Empty;
						return;
					}
					
					foreach(DataRow row in dtSM.Rows)
					{
						// Each record must yield a distinct PMID, because Hashtable.Add throws
						// ArgumentException on a repeated key, and neither catch below handles
						// that type.
						dnrToPmidTable.Add(CalculatePMID((int)row["RecNum"]), (int)row["DNR"]);
					}

					// Update the filename
					SMFileName = trackOpenFileDialog.FileName;
				}
				catch (IOException ioe)
				{
					SMFileName = String.Empty;
					// Show an error if the file could not be opened
					MessageBox.Show(ioe.Message, 
						"Error while reading file", MessageBoxButtons.OK);
				}
				catch (DataException de)
				{
				    SMFileName = String.Empty;

					MessageBox.Show(de.Message, 
						"Error while processing data", MessageBoxButtons.OK);
				}
				finally
				{
					ButtonLoadSMFile.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Loads a TBC file: FileHandling.OpenTbcFile reads it and ProcesData reshapes it into
		/// dtTBC. The view, file name, binding, table style, formatting, time pickers and filter
		/// are then set in that order. Cancelling changes nothing, and a null result empties
		/// TBCFileName, which clears the grid's styles.
		/// </summary>
		private void OpenTBCFile()
		{
			Diag.TraceProgramFlow();
		
			trackOpenFileDialog.Title = "Select traffic bearer control file";
			trackOpenFileDialog.Filter = "Traffic bearer control files|*.txt;*.dat";
            trackOpenFileDialog.FileName = String.Empty;

            if ((trackOpenFileDialog.ShowDialog() == DialogResult.OK)
                && trackOpenFileDialog.FileName.Length != 0)
			{
				ButtonLoadTbcFile.Enabled = false;
                // This table only receives BeginLoadData; ProcesData's result replaces it below.
                // The finally block calls EndLoadData on whatever dtTBC holds by then.
                dtTBC = new DataTable();

                // need to remove datasource first, otherwise we'll get
				// an aray index out of bounds exain the DataGrid
				// (this is a very basic form of locking)
				dgTracking.DataSource = null;

                // clear the tablestyles, this causes the datagrid
				// to refresh itself
				dgTracking.TableStyles.Clear();

				try
				{
					// Begin Initialization of the data table
					// this greatly improves preformance
                    dtTBC.BeginLoadData();

					// Check if the header file is present
					headerFilePresent = File.Exists(Path.Combine(Application.StartupPath,"pmtbc_hdr.txt"));

                    // Open the file
                    // If the file does not contain TBC data (dtTBC is null)
                    // we show an error
                    if ((dtTBC = ProcesData(FileHandling.OpenTbcFile(trackOpenFileDialog.FileName))) == null)
                    {
                        // dtTBC is null at this point, so the setter's unload path skips clearing
                        // rows and only drops the table styles.
                        TBCFileName = String.Empty;
                        MessageBox.Show("This is not a Traffic Bearer Control File", 
                            "Error while reading file", MessageBoxButtons.OK);
                        return;
                    }

                    // The view must reference the new table before TBCFileName is set, because
                    // that setter's ApplyDnrToPmid walks dtTBC and rebinds the grid to dvTBC.
                    dvTBC.Table = dtTBC;

                    // Update the filename
                    TBCFileName = trackOpenFileDialog.FileName;

					// set the datasource so that the table gets shown
					dgTracking.DataSource = dvTBC;

					// MappingName must equal the table name ProcesData assigns, TBC Results, for
					// the style to apply and for FormatDataGrid to find its column styles by name.
					DataGridTableStyle ts = new DataGridTableStyle();
					ts.MappingName = dtTBC.TableName;
					dgTracking.TableStyles.Add(ts);

					FormatDataGrid();

					// The pickers default to the file's own span, so the first time filter covers
					// the loaded data.
					DateTimePickerStartTime.Value = startTimeStamp;
					DateTimePickerEndTime.Value = stopTimeStamp;
					ApplyFilter();

				}
				catch (IOException ioe)
				{
					// Show an error if the file could not be opened
					MessageBox.Show(ioe.Message, 
						"Error while reading file", MessageBoxButtons.OK);
				}
				catch (DataException de)
				{
					MessageBox.Show(de.Message, 
						"Error while processing data", MessageBoxButtons.OK);
				}
				finally
				{
					ButtonLoadTbcFile.Enabled = true;
					// End initialization
					if (dtTBC != null)
					{
						dtTBC.EndLoadData();
					}
				}
			}
		}

		/// <summary>
		/// Converts the raw TBC table into the fixed schema the grid expects. With the header file
		/// present, input columns are read by name and unfamiliar ones are appended as extra
		/// columns; without it, fields are read by position. Rows that throw FormatException are
		/// traced and dropped. The result is named TBC Results, and a null input returns null.
		/// </summary>
		private DataTable ProcesData(DataTable dtInput)
		{
			Diag.TraceProgramFlow();
		
			if (dtInput == null)
			{
				return null;
			}

			// the time span is this file's alone
			startTimeStamp = stopTimeStamp = DateTime.MinValue;

			// keep track of call nr.
			Hashtable CallNr = new Hashtable();

			// DNR is left unset here for ApplyDnrToPmid to fill; Time Start and Call nr. are
			// derived for each row below.
			DataTable dtOut = new DataTable();
			dtOut.Columns.Add("DNR", typeof(int));
			dtOut.Columns.Add("PMID", typeof(int));
			dtOut.Columns.Add("Call nr.", typeof(int));
			dtOut.Columns.Add("RPN", typeof(int));
			dtOut.Columns.Add("Slot", typeof(int));
			dtOut.Columns.Add("Carrier", typeof(int));
			dtOut.Columns.Add("Duration", typeof(TimeSpan));
			dtOut.Columns.Add("Time Start", typeof(DateTime));
			dtOut.Columns.Add("Time End", typeof(DateTime));
			dtOut.Columns.Add("Prev. RPN", typeof(int));
			dtOut.Columns.Add("Handover", typeof(bool));

			DateTime timeStamp;
			
			// Add the collumns from TBC to the output table
			if (headerFilePresent)
			{
				// Extra columns are added untyped, so they hold strings, and names already in
				// dtOut are skipped. lock-rpn is not on the skip list, so it becomes one of these
				// columns.
				foreach (DataColumn column in dtInput.Columns)
				{
					// Check if the column is one of standard collumns
					// if the column is not one of the standard
					// collumns we add it to the outputtable
					switch (column.ColumnName)
					{
						case "rpn-dec":
						case "rpn-hex":
						case "pmid":
						case "slot":
						case "carrier":
						case "duration":
						case "time":
						case "date":
						case "indicators":
						case "prev-rpn":
							break;
						default:
							// Columns in the dataset that do nog exist in the datatable
							// cause a datavase exception.
							if(dtOut.Columns[column.ColumnName] == null)
							{
								dtOut.Columns.Add(column.ColumnName);
							}
							break;
					}
				}
			}
			
			foreach (DataRow row in dtInput.Rows)
			{
				try
				{
					// Create new row from the output table
					DataRow newRow = dtOut.NewRow();

					//Process "conventional" collumns
					if (headerFilePresent)
					{
                        // Copy the data from the input table to the output table
                        newRow["PMID"] = int.Parse(row["pmid"].ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                        newRow["RPN"] = row["rpn-dec"];
                        newRow["Slot"] = row["slot"];
                        newRow["Carrier"] = row["carrier"];
						// Duration is stored in hundredths of a second, so an input of 250 becomes
						// 2.5 seconds.
						newRow["Duration"] = TimeSpan.FromSeconds(double.Parse(row["duration"].ToString())/100);
						newRow["Prev. RPN"] = row["prev-rpn"];

						//Parse the time start end end timestamps
						if (DateTime.TryParseExact(row["date"].ToString() + " "
							+ row["time"].ToString(),
							"yy/%M/%d HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None,
							out timeStamp))
						{
							// Reached when date and time, joined by a space, parse as yy/M/d
							// HH:mm:ss with a one- or two-digit month and day. The value marks the
							// row's end; unparsable text gives MinValue. stopTimeStamp keeps the
							// latest end seen.
							newRow["Time End"] = timeStamp;
							if(stopTimeStamp < timeStamp)
							{
								stopTimeStamp = timeStamp;
							}
						}
						else
						{
							newRow["Time End"] = DateTime.MinValue;
						}
						
						// test for indicators collumn
						if(int.Parse(row["indicators"].ToString()) == 1)
						{
							// An indicators value of 1 marks a handover; any other number does
							// not.
							newRow["Handover"] = true;
						}
						else
						{
							newRow["Handover"] = false;
						}
					
					}
					else
					{
						// Copy the data from the input table to the output table
						newRow["PMID"] = int.Parse(row[1].ToString(),NumberStyles.HexNumber, CultureInfo.InvariantCulture);
						// Without the header file, fixed positions are used: 1 PMID (hex), 2 RPN,
						// 4 slot, 5 carrier, 6 duration, 7 time, 8 date, 9 indicators and 21
						// previous RPN.
						newRow["RPN"] = row[2];
						newRow["Slot"] = row[4];
						newRow["Carrier"] = row[5];
						newRow["Duration"] = TimeSpan.FromSeconds((double.Parse(row[6].ToString()))/100);
						newRow["Prev. RPN"] = row[21];
						
						//Parse the time start end end timestamps
						if (DateTime.TryParseExact(row[8].ToString() + " "
							+ row[7].ToString(),
							"yy/%M/%d HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None,
							out timeStamp))
						{
							newRow["Time End"] = timeStamp;
							if(stopTimeStamp < timeStamp)
							{
								stopTimeStamp = timeStamp;
							}
						}
						else
						{
							newRow["Time End"] = DateTime.MinValue;
						}
				
						if ((int.Parse(row[9].ToString())) == 1)
						{
							newRow["Handover"] = true;
						}
						else
						{
							newRow["Handover"] = false;	
						}

                    }
					// Finalize all common collumns
					newRow["Time Start"] = (DateTime)newRow["Time End"]
						- (TimeSpan)newRow["Duration"];
					
					// Determine start of call
					if (startTimeStamp == DateTime.MinValue)
					{
                        // startTimeStamp comes from the first row that reaches this point, not
                        // from the minimum over all rows, whereas stopTimeStamp is a running
                        // maximum.
                        startTimeStamp = (DateTime)newRow["Time End"]
                            - (TimeSpan)newRow["Duration"];
					}
						
					// Determine call nr
					// First cals of that PMID?
					if(!CallNr.Contains(newRow["PMID"]))
					{
						// Call numbers count per PMID. The first row of a PMID is call 1, each
						// later non-handover row increments the count, and a handover row reuses
						// the current number. For one PMID the rows normal, handover, normal get
						// 1, 1, 2.
						newRow["Call nr."]= 1;
						// if so, add.
						CallNr.Add((int)newRow["PMID"], 1);
					}
						
					// Not a handover?
					else if(!(bool)newRow["Handover"])
					{
						// if so, add to PMID array
						newRow["Call nr."] = ((int)CallNr[newRow["PMID"]]) + 1;
						CallNr[newRow["PMID"]] = (int)newRow["Call nr."];
					}
					else
					{
						// Handover,  add to existing call
						newRow["Call nr."] = (int)CallNr[newRow["PMID"]];
					}
						
					// Finaly Add the data from the optional colummns
					// Have to process that only if header file is loaded
					if (headerFilePresent)
					{
						// Second pass over the extra columns. lock-rpn is parsed as a decimal
						// integer, the standard names are skipped, and any other column is
						// translated through its ExtendedProperties using the field's integer
						// value, falling back to the raw text.
						foreach (DataColumn column in dtInput.Columns)
						{
							// Process the collumns with a data dictionary
							// Lookup the data in the extended properties
							switch (column.ColumnName)
							{
								case "lock-rpn":
									newRow[column.ColumnName] = int.Parse(row[column.ColumnName].ToString());
									break;
								case "rpn-dec":
								case "rpn-hex":
								case "pmid":
								case "slot":
								case "carrier":
								case "duration":
								case "time":
								case "date":
								case "indicators":
								case "prev-rpn":
									break;
								default:
									// Lookup column name in extended properties
									if (column.ExtendedProperties.Count > 0)
									{
										// A non-numeric field throws FormatException here and
										// drops the whole row. A lookup that reads back as DBNull
										// keeps the raw input text instead.
										newRow[column.ColumnName] =
											column.ExtendedProperties[int.Parse(row[column.ColumnName].ToString())];
										//Add data of this collumn if no match was found in the database
										if(newRow[column.ColumnName] == DBNull.Value)
										{
											newRow[column.ColumnName] = row[column.ColumnName];
										}
									}
									else
									{
										// Add data if no match was found in the database
										newRow[column.ColumnName] = row[column.ColumnName];
									}
									break;
							}
						}
					}
					// Add the row
					dtOut.Rows.Add(newRow);
				}
				catch (FormatException fe)
				{
					// Only the failing row is skipped; processing continues with the next input
					// row.
					Diag.Trace(Diag.TraceLevels.ERROR, fe);
				}
			}
			// The input table is consumed here, so callers must not use it afterwards.
			dtInput.Dispose();

			dtOut.TableName = "TBC Results";
			return dtOut;
		}
        #endregion

        #region ------- Events -------
        /// <summary>
        /// Enter applies the filter as the Set filter button does, and marks the key as handled.
        /// </summary>
        private void TextBoxFilter_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter) 
			{
				ButtonSetFilter_Click(sender, null);
				e.Handled = true; 
			}
		}

		/// <summary>
		/// Fires once per start: the timer disables itself before activating the owning form.
		/// </summary>
		private void TimerOwnerForm_Tick(object sender, EventArgs e)
		{
			TimerOwnerForm.Enabled = false;
			Owner.Activate();
		}

		private void TrackingForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Diag.TraceProgramFlow();
		
			// Don't really close form, because otherwise we'll lose all the precious data
			e.Cancel = true;
			// just hide form in stead
			Hide();
		}
		
		/// <summary>
		/// Order matters: the combo needs a selection before ApplyFilter reads SelectedItem, and
		/// dvTBC must exist before OpenTBCFile assigns its Table.
		/// </summary>
		private void TrackingForm_Load(object sender, EventArgs e)
		{
			Diag.TraceProgramFlow();
		
			// Correct the position of the button and textboxes,
			// because we are styled contols someof the contol points may
			// slide of the form.
			CustomizeForm(this.Controls);

			// Set the default filtr action
			ComboBoxFilter.SelectedIndex = 0;

            // Bind a view to the datanbase table with the tracking results
            dvTBC = new DataView();

            // Load the tracking results
            OpenTBCFile();
			
		}
        
		/// <summary>
		/// Moves the current row to the nearest row above or below whose Call nr. differs from the
		/// current one, and stays put on the first or last row. With call numbers 1, 1, 2, 2 and
		/// the cursor on index 3, Up steps to 2, then 1, and stops there; Down from index 0 stops
		/// on index 2.
		/// </summary>
		private void UpDownButtonBrowseCall_ButtonClick(object sender, KeyEventArgs e)
		{
			int currentIndex = (int)dvTBC[dgTracking.CurrentRowIndex].Row["Call nr."];

			Diag.TraceProgramFlow();
		
			// Go Up
			if (e.KeyCode == Keys.Up)
			{
				if (dgTracking.CurrentRowIndex == 0)
				{
					return;
				}
				// Skip first item, if we are on the first talk item
				dgTracking.CurrentRowIndex -= 1;
				
				// Upward, the walk ends on row 0 even if that row still has the same call number;
				// downward, it ends on the last row.
				while((int)dvTBC[dgTracking.CurrentRowIndex].Row["Call nr."] == currentIndex)
				{
					if(dgTracking.CurrentRowIndex - 1 >= 0)
					{
						dgTracking.CurrentRowIndex -= 1;
					}
					else
					{
						return;
					}
				}
			}
			// Go down
			else if (e.KeyCode == Keys.Down)
			{
				if (dgTracking.CurrentRowIndex == dvTBC.Count -1)
				{
					return;
				}

				dgTracking.CurrentRowIndex += 1;
				while((int)dvTBC[dgTracking.CurrentRowIndex].Row["Call nr."] == currentIndex
					&& (dgTracking.CurrentRowIndex + 1) <= (dvTBC.Count -1))
				{
					dgTracking.CurrentRowIndex += 1;
				}
			}
		}

		/// <summary>
		/// Same walk as the call browser, but it compares the RPN column, so it jumps to the
		/// nearest row with a different RPN.
		/// </summary>
		private void UpDownButtonBrowseRadio_ButtonClick(object sender, KeyEventArgs e)
		{
			int currentIndex = (int)dvTBC[dgTracking.CurrentRowIndex].Row["RPN"];

			Diag.TraceProgramFlow();

			// Go Up
			if (e.KeyCode == Keys.Up)
			{
				if (dgTracking.CurrentRowIndex == 0)
				{
					return;
				}
				// Skip first item, if we are on the first talk item
				dgTracking.CurrentRowIndex -= 1;
				
				while((int)dvTBC[dgTracking.CurrentRowIndex].Row["RPN"] == currentIndex)
				{
					if(dgTracking.CurrentRowIndex - 1 >= 0)
					{
						dgTracking.CurrentRowIndex -= 1;
					}
					else
					{
						return;
					}
				}
			}
			// Go down
			else if (e.KeyCode == Keys.Down)
			{
				if (dgTracking.CurrentRowIndex == dvTBC.Count -1)
				{
					return;
				}

				dgTracking.CurrentRowIndex += 1;
				while((int)dvTBC[dgTracking.CurrentRowIndex].Row["RPN"] == currentIndex
					&& (dgTracking.CurrentRowIndex + 1) <= (dvTBC.Count -1))
				{
					dgTracking.CurrentRowIndex += 1;
				}
			}

		}
        #endregion

        private void udbtnBrowseCall_ButtonClick(object sender, KeyEventArgs e)
        {

        }

        private void udbtnBrowseRadio_ButtonClick(object sender, KeyEventArgs e)
        {

        }

        #region ------- Delegate -------
        private delegate void ThreadDelegate();
        #endregion
		}
}
