/*
 * Edits the map display options in a modal dialog. Each property reads and writes a control
 * directly, with no field behind it: colours are the BackColor of read-only text boxes, flags are
 * check boxes, and sizes and weights are NumericUpDown values. The caller sets the properties,
 * shows the form and reads them back. Ok and Cancel only set DialogResult, so after Cancel the
 * properties still return whatever was edited.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using IPDect.CommonLibrary;

namespace LocationBuilder
{
	/// <summary>
	/// Tools > Options: the colours of the map (double-click a colour to change it), the grid, the
	/// weights of outlines and selections, and what location view shows inside buildings.
	/// </summary>
	public class FormSettings : MyForm
	{
		private Label LabelAreaColor;
		private TextBox TextBoxAreaColor;
		private Label LabelBackGroundColor;
		private TextBox TextBoxBackGroundColor;
		private Label LabelBuildingColor;
		private TextBox TextBoxBuildingColor;
		private Label LabelFloorColor;
		private TextBox TextBoxFloorColor;
		private Label LabelDapColor;
		private TextBox TextBoxDapColor;
		private Label LabelGridColor;
		private TextBox TextBoxGridColor;
		private Label LabelLineColor;
		private TextBox TextBoxLineColor;
		private Label LabelOutlineColor;
		private TextBox TextBoxOutlineColor;
		private Label LabelSelectColor;
		private TextBox TextBoxSelectColor;
		private Label LabelTextColor;
		private TextBox TextBoxTextColor;
		private CheckBox CheckBoxGridVisible;
		private CheckBox CheckBoxSnapToGrid;
		private CheckBox CheckBoxShowDaps;
		private CheckBox CheckBoxShowLines;
		private Label LabelGridSize;
		private NumericUpDown NumericUpDownGridSize;
		private Label LabelOutlineWeight;
		private NumericUpDown NumericUpDownOutlineWeight;
		private Label LabelSelectWeight;
		private NumericUpDown NumericUpDownSelectWeight;
		private Button ButtonOk;
		private Button ButtonCancel;

		public FormSettings()
		{
			InitializeComponent();
		}

		#region Properties
		/// <summary>
		/// The box shows the colour itself as its background and carries no text.
		/// </summary>
		public Color AreaColor
		{
			get { return TextBoxAreaColor.BackColor; }
			set { TextBoxAreaColor.BackColor = value; }
		}

		public Color BackGroundColor
		{
			get { return TextBoxBackGroundColor.BackColor; }
			set { TextBoxBackGroundColor.BackColor = value; }
		}

		public Color BuildingColor
		{
			get { return TextBoxBuildingColor.BackColor; }
			set { TextBoxBuildingColor.BackColor = value; }
		}

		public Color FloorColor
		{
			get { return TextBoxFloorColor.BackColor; }
			set { TextBoxFloorColor.BackColor = value; }
		}

		public Color DapColor
		{
			get { return TextBoxDapColor.BackColor; }
			set { TextBoxDapColor.BackColor = value; }
		}

		public Color GridColor
		{
			get { return TextBoxGridColor.BackColor; }
			set { TextBoxGridColor.BackColor = value; }
		}

		public Color LineColor
		{
			get { return TextBoxLineColor.BackColor; }
			set { TextBoxLineColor.BackColor = value; }
		}

		public Color OutlineColor
		{
			get { return TextBoxOutlineColor.BackColor; }
			set { TextBoxOutlineColor.BackColor = value; }
		}

		public Color SelectColor
		{
			get { return TextBoxSelectColor.BackColor; }
			set { TextBoxSelectColor.BackColor = value; }
		}

		public Color TextColor
		{
			get { return TextBoxTextColor.BackColor; }
			set { TextBoxTextColor.BackColor = value; }
		}

		/// <summary>
		/// The flags are independent here; snapping does not depend on the grid being shown.
		/// </summary>
		public bool GridVisible
		{
			get { return CheckBoxGridVisible.Checked; }
			set { CheckBoxGridVisible.Checked = value; }
		}

		public bool SnapToGrid
		{
			get { return CheckBoxSnapToGrid.Checked; }
			set { CheckBoxSnapToGrid.Checked = value; }
		}

		public bool ShowDaps
		{
			get { return CheckBoxShowDaps.Checked; }
			set { CheckBoxShowDaps.Checked = value; }
		}

		public bool ShowLines
		{
			get { return CheckBoxShowLines.Checked; }
			set { CheckBoxShowLines.Checked = value; }
		}

		public int GridSize
		{
			// The control allows 0 to 500 with no decimals; setting a value outside that range
			// makes NumericUpDown throw ArgumentOutOfRangeException.
			get { return (int)NumericUpDownGridSize.Value; }
			set { NumericUpDownGridSize.Value = (decimal)value; }
		}

		public float OutlineWeight
		{
			// The range is 1 to 10, so setting a weight below 1, such as 0, throws as for
			// GridSize.
			get { return (float)NumericUpDownOutlineWeight.Value; }
			set { NumericUpDownOutlineWeight.Value = (decimal)value; }
		}

		public float SelectWeight
		{
			// Same range and rule as OutlineWeight.
			get { return (float)NumericUpDownSelectWeight.Value; }
			set { NumericUpDownSelectWeight.Value = (decimal)value; }
		}
		#endregion

		#region Event handlers
		private void FormSettings_Load(object sender, EventArgs e)
		{
			CustomizeForm(Controls);
		}

		/// <summary>
		/// Shared by all ten colour boxes through their DoubleClick events. The sender tells which
		/// box to change, and the dialog starts from that box's current colour.
		/// </summary>
		private void TextBoxColor_DoubleClick(object sender, EventArgs e)
		{
			TextBox box = (TextBox)sender;

			using (ColorDialog dialog = new ColorDialog())
			{
				dialog.Color = box.BackColor;
				// Any result other than Cancel keeps the picked colour.
				if (dialog.ShowDialog(this) != DialogResult.Cancel)
					box.BackColor = dialog.Color;
			}
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.LabelAreaColor = new System.Windows.Forms.Label();
			this.TextBoxAreaColor = new System.Windows.Forms.TextBox();
			this.LabelBackGroundColor = new System.Windows.Forms.Label();
			this.TextBoxBackGroundColor = new System.Windows.Forms.TextBox();
			this.LabelBuildingColor = new System.Windows.Forms.Label();
			this.TextBoxBuildingColor = new System.Windows.Forms.TextBox();
			this.LabelFloorColor = new System.Windows.Forms.Label();
			this.TextBoxFloorColor = new System.Windows.Forms.TextBox();
			this.LabelDapColor = new System.Windows.Forms.Label();
			this.TextBoxDapColor = new System.Windows.Forms.TextBox();
			this.LabelGridColor = new System.Windows.Forms.Label();
			this.TextBoxGridColor = new System.Windows.Forms.TextBox();
			this.LabelLineColor = new System.Windows.Forms.Label();
			this.TextBoxLineColor = new System.Windows.Forms.TextBox();
			this.LabelOutlineColor = new System.Windows.Forms.Label();
			this.TextBoxOutlineColor = new System.Windows.Forms.TextBox();
			this.LabelSelectColor = new System.Windows.Forms.Label();
			this.TextBoxSelectColor = new System.Windows.Forms.TextBox();
			this.LabelTextColor = new System.Windows.Forms.Label();
			this.TextBoxTextColor = new System.Windows.Forms.TextBox();
			this.CheckBoxGridVisible = new System.Windows.Forms.CheckBox();
			this.CheckBoxSnapToGrid = new System.Windows.Forms.CheckBox();
			this.CheckBoxShowDaps = new System.Windows.Forms.CheckBox();
			this.CheckBoxShowLines = new System.Windows.Forms.CheckBox();
			this.LabelGridSize = new System.Windows.Forms.Label();
			this.NumericUpDownGridSize = new System.Windows.Forms.NumericUpDown();
			this.LabelOutlineWeight = new System.Windows.Forms.Label();
			this.NumericUpDownOutlineWeight = new System.Windows.Forms.NumericUpDown();
			this.LabelSelectWeight = new System.Windows.Forms.Label();
			this.NumericUpDownSelectWeight = new System.Windows.Forms.NumericUpDown();
			this.ButtonOk = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.NumericUpDownGridSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.NumericUpDownOutlineWeight)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.NumericUpDownSelectWeight)).BeginInit();
			this.SuspendLayout();
			// 
			// LabelAreaColor
			// 
			this.LabelAreaColor.AutoSize = true;
			this.LabelAreaColor.Location = new System.Drawing.Point(8, 13);
			this.LabelAreaColor.Name = "LabelAreaColor";
			this.LabelAreaColor.Text = "Area :";
			// 
			// TextBoxAreaColor
			// 
			this.TextBoxAreaColor.Location = new System.Drawing.Point(110, 10);
			this.TextBoxAreaColor.Name = "TextBoxAreaColor";
			this.TextBoxAreaColor.ReadOnly = true;
			this.TextBoxAreaColor.Size = new System.Drawing.Size(56, 20);
			this.TextBoxAreaColor.TabStop = false;
			this.TextBoxAreaColor.DoubleClick += new System.EventHandler(this.TextBoxColor_DoubleClick);
			// 
			// LabelBackGroundColor
			// 
			this.LabelBackGroundColor.AutoSize = true;
			this.LabelBackGroundColor.Location = new System.Drawing.Point(8, 39);
			this.LabelBackGroundColor.Name = "LabelBackGroundColor";
			this.LabelBackGroundColor.Text = "Background :";
			// 
			// TextBoxBackGroundColor
			// 
			this.TextBoxBackGroundColor.Location = new System.Drawing.Point(110, 36);
			this.TextBoxBackGroundColor.Name = "TextBoxBackGroundColor";
			this.TextBoxBackGroundColor.ReadOnly = true;
			this.TextBoxBackGroundColor.Size = new System.Drawing.Size(56, 20);
			this.TextBoxBackGroundColor.TabStop = false;
			this.TextBoxBackGroundColor.DoubleClick += new System.EventHandler(this.TextBoxColor_DoubleClick);
			// 
			// LabelBuildingColor
			// 
			this.LabelBuildingColor.AutoSize = true;
			this.LabelBuildingColor.Location = new System.Drawing.Point(8, 65);
			this.LabelBuildingColor.Name = "LabelBuildingColor";
			this.LabelBuildingColor.Text = "Building :";
			// 
			// TextBoxBuildingColor
			// 
			this.TextBoxBuildingColor.Location = new System.Drawing.Point(110, 62);
			this.TextBoxBuildingColor.Name = "TextBoxBuildingColor";
			this.TextBoxBuildingColor.ReadOnly = true;
			this.TextBoxBuildingColor.Size = new System.Drawing.Size(56, 20);
			this.TextBoxBuildingColor.TabStop = false;
			this.TextBoxBuildingColor.DoubleClick += new System.EventHandler(this.TextBoxColor_DoubleClick);
			// 
			// LabelFloorColor
			// 
			this.LabelFloorColor.AutoSize = true;
			this.LabelFloorColor.Location = new System.Drawing.Point(8, 91);
			this.LabelFloorColor.Name = "LabelFloorColor";
			this.LabelFloorColor.Text = "Floor :";
			// 
			// TextBoxFloorColor
			// 
			this.TextBoxFloorColor.Location = new System.Drawing.Point(110, 88);
			this.TextBoxFloorColor.Name = "TextBoxFloorColor";
			this.TextBoxFloorColor.ReadOnly = true;
			this.TextBoxFloorColor.Size = new System.Drawing.Size(56, 20);
			this.TextBoxFloorColor.TabStop = false;
			this.TextBoxFloorColor.DoubleClick += new System.EventHandler(this.TextBoxColor_DoubleClick);
			// 
			// LabelDapColor
			// 
			this.LabelDapColor.AutoSize = true;
			this.LabelDapColor.Location = new System.Drawing.Point(8, 117);
			this.LabelDapColor.Name = "LabelDapColor";
			this.LabelDapColor.Text = "DAP :";
			// 
			// TextBoxDapColor
			// 
			this.TextBoxDapColor.Location = new System.Drawing.Point(110, 114);
			this.TextBoxDapColor.Name = "TextBoxDapColor";
			this.TextBoxDapColor.ReadOnly = true;
			this.TextBoxDapColor.Size = new System.Drawing.Size(56, 20);
			this.TextBoxDapColor.TabStop = false;
			this.TextBoxDapColor.DoubleClick += new System.EventHandler(this.TextBoxColor_DoubleClick);
			// 
			// LabelGridColor
			// 
			this.LabelGridColor.AutoSize = true;
			this.LabelGridColor.Location = new System.Drawing.Point(190, 13);
			this.LabelGridColor.Name = "LabelGridColor";
			this.LabelGridColor.Text = "Grid :";
			// 
			// TextBoxGridColor
			// 
			this.TextBoxGridColor.Location = new System.Drawing.Point(292, 10);
			this.TextBoxGridColor.Name = "TextBoxGridColor";
			this.TextBoxGridColor.ReadOnly = true;
			this.TextBoxGridColor.Size = new System.Drawing.Size(56, 20);
			this.TextBoxGridColor.TabStop = false;
			this.TextBoxGridColor.DoubleClick += new System.EventHandler(this.TextBoxColor_DoubleClick);
			// 
			// LabelLineColor
			// 
			this.LabelLineColor.AutoSize = true;
			this.LabelLineColor.Location = new System.Drawing.Point(190, 39);
			this.LabelLineColor.Name = "LabelLineColor";
			this.LabelLineColor.Text = "Line :";
			// 
			// TextBoxLineColor
			// 
			this.TextBoxLineColor.Location = new System.Drawing.Point(292, 36);
			this.TextBoxLineColor.Name = "TextBoxLineColor";
			this.TextBoxLineColor.ReadOnly = true;
			this.TextBoxLineColor.Size = new System.Drawing.Size(56, 20);
			this.TextBoxLineColor.TabStop = false;
			this.TextBoxLineColor.DoubleClick += new System.EventHandler(this.TextBoxColor_DoubleClick);
			// 
			// LabelOutlineColor
			// 
			this.LabelOutlineColor.AutoSize = true;
			this.LabelOutlineColor.Location = new System.Drawing.Point(190, 65);
			this.LabelOutlineColor.Name = "LabelOutlineColor";
			this.LabelOutlineColor.Text = "Outline :";
			// 
			// TextBoxOutlineColor
			// 
			this.TextBoxOutlineColor.Location = new System.Drawing.Point(292, 62);
			this.TextBoxOutlineColor.Name = "TextBoxOutlineColor";
			this.TextBoxOutlineColor.ReadOnly = true;
			this.TextBoxOutlineColor.Size = new System.Drawing.Size(56, 20);
			this.TextBoxOutlineColor.TabStop = false;
			this.TextBoxOutlineColor.DoubleClick += new System.EventHandler(this.TextBoxColor_DoubleClick);
			// 
			// LabelSelectColor
			// 
			this.LabelSelectColor.AutoSize = true;
			this.LabelSelectColor.Location = new System.Drawing.Point(190, 91);
			this.LabelSelectColor.Name = "LabelSelectColor";
			this.LabelSelectColor.Text = "Selection :";
			// 
			// TextBoxSelectColor
			// 
			this.TextBoxSelectColor.Location = new System.Drawing.Point(292, 88);
			this.TextBoxSelectColor.Name = "TextBoxSelectColor";
			this.TextBoxSelectColor.ReadOnly = true;
			this.TextBoxSelectColor.Size = new System.Drawing.Size(56, 20);
			this.TextBoxSelectColor.TabStop = false;
			this.TextBoxSelectColor.DoubleClick += new System.EventHandler(this.TextBoxColor_DoubleClick);
			// 
			// LabelTextColor
			// 
			this.LabelTextColor.AutoSize = true;
			this.LabelTextColor.Location = new System.Drawing.Point(190, 117);
			this.LabelTextColor.Name = "LabelTextColor";
			this.LabelTextColor.Text = "Text :";
			// 
			// TextBoxTextColor
			// 
			this.TextBoxTextColor.Location = new System.Drawing.Point(292, 114);
			this.TextBoxTextColor.Name = "TextBoxTextColor";
			this.TextBoxTextColor.ReadOnly = true;
			this.TextBoxTextColor.Size = new System.Drawing.Size(56, 20);
			this.TextBoxTextColor.TabStop = false;
			this.TextBoxTextColor.DoubleClick += new System.EventHandler(this.TextBoxColor_DoubleClick);
			// 
			// CheckBoxGridVisible
			// 
			this.CheckBoxGridVisible.AutoSize = true;
			this.CheckBoxGridVisible.Location = new System.Drawing.Point(190, 148);
			this.CheckBoxGridVisible.Name = "CheckBoxGridVisible";
			this.CheckBoxGridVisible.TabIndex = 1;
			this.CheckBoxGridVisible.Text = "Show grid";
			// 
			// CheckBoxSnapToGrid
			// 
			this.CheckBoxSnapToGrid.AutoSize = true;
			this.CheckBoxSnapToGrid.Location = new System.Drawing.Point(292, 148);
			this.CheckBoxSnapToGrid.Name = "CheckBoxSnapToGrid";
			this.CheckBoxSnapToGrid.TabIndex = 2;
			this.CheckBoxSnapToGrid.Text = "Snap to grid";
			// 
			// CheckBoxShowDaps
			// 
			this.CheckBoxShowDaps.AutoSize = true;
			this.CheckBoxShowDaps.Location = new System.Drawing.Point(8, 204);
			this.CheckBoxShowDaps.Name = "CheckBoxShowDaps";
			this.CheckBoxShowDaps.TabIndex = 3;
			this.CheckBoxShowDaps.Text = "Show DAPs in buildings";
			// 
			// CheckBoxShowLines
			// 
			this.CheckBoxShowLines.AutoSize = true;
			this.CheckBoxShowLines.Location = new System.Drawing.Point(190, 204);
			this.CheckBoxShowLines.Name = "CheckBoxShowLines";
			this.CheckBoxShowLines.TabIndex = 4;
			this.CheckBoxShowLines.Text = "Show lines in buildings";
			// 
			// LabelGridSize
			// 
			this.LabelGridSize.AutoSize = true;
			this.LabelGridSize.Location = new System.Drawing.Point(8, 150);
			this.LabelGridSize.Name = "LabelGridSize";
			this.LabelGridSize.Text = "Grid size :";
			// 
			// NumericUpDownGridSize
			// 
			this.NumericUpDownGridSize.Location = new System.Drawing.Point(110, 147);
			this.NumericUpDownGridSize.Minimum = new decimal(new int[] { 0, 0, 0, 0 });
			this.NumericUpDownGridSize.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
			this.NumericUpDownGridSize.Name = "NumericUpDownGridSize";
			this.NumericUpDownGridSize.Size = new System.Drawing.Size(56, 20);
			this.NumericUpDownGridSize.TabIndex = 5;
			this.NumericUpDownGridSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// LabelOutlineWeight
			// 
			this.LabelOutlineWeight.AutoSize = true;
			this.LabelOutlineWeight.Location = new System.Drawing.Point(8, 176);
			this.LabelOutlineWeight.Name = "LabelOutlineWeight";
			this.LabelOutlineWeight.Text = "Outline weight :";
			// 
			// NumericUpDownOutlineWeight
			// 
			this.NumericUpDownOutlineWeight.Location = new System.Drawing.Point(110, 173);
			this.NumericUpDownOutlineWeight.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.NumericUpDownOutlineWeight.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
			this.NumericUpDownOutlineWeight.Name = "NumericUpDownOutlineWeight";
			this.NumericUpDownOutlineWeight.Size = new System.Drawing.Size(56, 20);
			this.NumericUpDownOutlineWeight.TabIndex = 6;
			this.NumericUpDownOutlineWeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// LabelSelectWeight
			// 
			this.LabelSelectWeight.AutoSize = true;
			this.LabelSelectWeight.Location = new System.Drawing.Point(190, 176);
			this.LabelSelectWeight.Name = "LabelSelectWeight";
			this.LabelSelectWeight.Text = "Select weight :";
			// 
			// NumericUpDownSelectWeight
			// 
			this.NumericUpDownSelectWeight.Location = new System.Drawing.Point(292, 173);
			this.NumericUpDownSelectWeight.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.NumericUpDownSelectWeight.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
			this.NumericUpDownSelectWeight.Name = "NumericUpDownSelectWeight";
			this.NumericUpDownSelectWeight.Size = new System.Drawing.Size(56, 20);
			this.NumericUpDownSelectWeight.TabIndex = 7;
			this.NumericUpDownSelectWeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// ButtonOk
			// 
			this.ButtonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ButtonOk.Location = new System.Drawing.Point(187, 235);
			this.ButtonOk.Name = "ButtonOk";
			this.ButtonOk.Size = new System.Drawing.Size(85, 30);
			this.ButtonOk.TabIndex = 10;
			this.ButtonOk.Text = "Ok";
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.ButtonCancel.Location = new System.Drawing.Point(278, 235);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.Size = new System.Drawing.Size(85, 30);
			this.ButtonCancel.TabIndex = 11;
			this.ButtonCancel.Text = "Cancel";
			// 
			// FormSettings
			// 
			this.AcceptButton = this.ButtonOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.ButtonCancel;
			this.ClientSize = new System.Drawing.Size(372, 275);
			this.Controls.Add(this.LabelAreaColor);
			this.Controls.Add(this.TextBoxAreaColor);
			this.Controls.Add(this.LabelBackGroundColor);
			this.Controls.Add(this.TextBoxBackGroundColor);
			this.Controls.Add(this.LabelBuildingColor);
			this.Controls.Add(this.TextBoxBuildingColor);
			this.Controls.Add(this.LabelFloorColor);
			this.Controls.Add(this.TextBoxFloorColor);
			this.Controls.Add(this.LabelDapColor);
			this.Controls.Add(this.TextBoxDapColor);
			this.Controls.Add(this.LabelGridColor);
			this.Controls.Add(this.TextBoxGridColor);
			this.Controls.Add(this.LabelLineColor);
			this.Controls.Add(this.TextBoxLineColor);
			this.Controls.Add(this.LabelOutlineColor);
			this.Controls.Add(this.TextBoxOutlineColor);
			this.Controls.Add(this.LabelSelectColor);
			this.Controls.Add(this.TextBoxSelectColor);
			this.Controls.Add(this.LabelTextColor);
			this.Controls.Add(this.TextBoxTextColor);
			this.Controls.Add(this.CheckBoxGridVisible);
			this.Controls.Add(this.CheckBoxSnapToGrid);
			this.Controls.Add(this.CheckBoxShowDaps);
			this.Controls.Add(this.CheckBoxShowLines);
			this.Controls.Add(this.LabelGridSize);
			this.Controls.Add(this.NumericUpDownGridSize);
			this.Controls.Add(this.LabelOutlineWeight);
			this.Controls.Add(this.NumericUpDownOutlineWeight);
			this.Controls.Add(this.LabelSelectWeight);
			this.Controls.Add(this.NumericUpDownSelectWeight);
			this.Controls.Add(this.ButtonOk);
			this.Controls.Add(this.ButtonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSettings";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.Load += new System.EventHandler(this.FormSettings_Load);
			((System.ComponentModel.ISupportInitialize)(this.NumericUpDownGridSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.NumericUpDownOutlineWeight)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.NumericUpDownSelectWeight)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
