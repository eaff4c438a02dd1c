/*
 * Edits one DAP in a modal dialog: the caller fills the properties, shows it, and reads Rpn,
 * Coordinates, Mac and Info back when the result is OK. ButtonOk_Click parses the RPN as
 * hexadecimal and X and Y with the invariant culture straight into the backing fields. On the
 * first failed parse it warns, focuses that box and keeps the dialog open. Mac and Info are taken
 * as typed.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using IPDect.CommonLibrary;

namespace LocationBuilder
{
	/// <summary>
	/// Adds or edits a DAP: RPN (hex), MAC, info and location, and shows where it lies.
	/// </summary>
	public class FormDap : MyForm
	{
		/// <summary>
		/// The X and Y setters format with this at once, so set FormatString before Coordinates, X
		/// or Y; a later change does not redo the boxes.
		/// </summary>
		private string formatString = "{0}";
		private int rpn;
		private float x;
		private float y;

		private System.ComponentModel.IContainer components;
		private Label LabelRpn;
		private TextBox TextBoxRpn;
		private Label LabelMac;
		private TextBox TextBoxMac;
		private Label LabelInfo;
		private TextBox TextBoxInfo;
		private Label LabelLocation;
		private TextBox TextBoxX;
		private Label LabelX;
		private TextBox TextBoxY;
		private Label LabelY;
		private Label LabelLocated;
		private Label LabelLocatedIn;
		private Button ButtonOk;
		private Button ButtonCancel;
		private ToolTip ToolTipFormDap;

		public FormDap()
		{
			InitializeComponent();
		}

		#region Properties
		public PointF Coordinates
		{
			get { return new PointF(x, y); }
			// Goes through the X and Y setters so the boxes follow the new point.
			set
			{
				X = value.X;
				Y = value.Y;
			}
		}

		/// <summary>
		/// Format of the numbers shown (General.Format).
		/// </summary>
		public string FormatString
		{
			get { return formatString; }
			set { formatString = value; }
		}

		public string Info
		{
			get { return TextBoxInfo.Text; }
			set { TextBoxInfo.Text = value; }
		}

		public string LocatedIn
		{
			get { return LabelLocatedIn.Text; }
			set { LabelLocatedIn.Text = value; }
		}

		public string Mac
		{
			get { return TextBoxMac.Text; }
			set { TextBoxMac.Text = value; }
		}

		/// <summary>
		/// 0 while no RPN is given.
		/// </summary>
		public int Rpn
		{
			get { return rpn; }
			set
			{
				rpn = value;
				// A value of 0 or less leaves the box empty; 26 shows as 1A.
				TextBoxRpn.Text = value > 0 ? General.Format("{0:X}", value) : string.Empty;
			}
		}

		public float X
		{
			get { return x; }
			set
			{
				x = value;
				TextBoxX.Text = General.Format(formatString, value);
			}
		}

		public float Y
		{
			get { return y; }
			set
			{
				y = value;
				TextBoxY.Text = General.Format(formatString, value);
			}
		}
		#endregion

		#region Event handlers
		private void ButtonOk_Click(object sender, EventArgs e)
		{
			Diag.TraceProgramFlow();
			// No 0x prefix is accepted; "FFFFFFFF" parses to -1 and is turned away by the rpn <= 0
			// test, as is 0.
			if (!int.TryParse(TextBoxRpn.Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rpn) || rpn <= 0)
			{
				MsgBox.Show(this, "Please fill in a valid RPN (hexadecimal)!", General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				TextBoxRpn.Focus();
				return;
			}
			// The point is the decimal separator and group separators are not allowed, so "1,5"
			// fails.
			if (!float.TryParse(TextBoxX.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out x))
			{
				MsgBox.Show(this, "Invalid X coordinate entered!", General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				TextBoxX.Focus();
				return;
			}
			if (!float.TryParse(TextBoxY.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			{
				MsgBox.Show(this, "Invalid Y coordinate entered!", General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				TextBoxY.Focus();
				return;
			}
			// Only this path sets OK, after all three fields have parsed.
			DialogResult = DialogResult.OK;
			Hide();
		}

		private void FormDap_Load(object sender, EventArgs e)
		{
			CustomizeForm(Controls);
		}
		#endregion

		#region Windows Form Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.LabelRpn = new System.Windows.Forms.Label();
			this.TextBoxRpn = new System.Windows.Forms.TextBox();
			this.LabelMac = new System.Windows.Forms.Label();
			this.TextBoxMac = new System.Windows.Forms.TextBox();
			this.LabelInfo = new System.Windows.Forms.Label();
			this.TextBoxInfo = new System.Windows.Forms.TextBox();
			this.LabelLocation = new System.Windows.Forms.Label();
			this.TextBoxX = new System.Windows.Forms.TextBox();
			this.LabelX = new System.Windows.Forms.Label();
			this.TextBoxY = new System.Windows.Forms.TextBox();
			this.LabelY = new System.Windows.Forms.Label();
			this.LabelLocated = new System.Windows.Forms.Label();
			this.LabelLocatedIn = new System.Windows.Forms.Label();
			this.ButtonOk = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.ToolTipFormDap = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// LabelRpn
			// 
			this.LabelRpn.AutoSize = true;
			this.LabelRpn.Location = new System.Drawing.Point(8, 13);
			this.LabelRpn.Name = "LabelRpn";
			this.LabelRpn.Text = "RPN :";
			// 
			// TextBoxRpn
			// 
			this.TextBoxRpn.Location = new System.Drawing.Point(96, 10);
			this.TextBoxRpn.Name = "TextBoxRpn";
			this.TextBoxRpn.Size = new System.Drawing.Size(60, 20);
			this.TextBoxRpn.TabIndex = 0;
			this.TextBoxRpn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ToolTipFormDap.SetToolTip(this.TextBoxRpn, "Enter the RPN (hexadecimal)");
			// 
			// LabelMac
			// 
			this.LabelMac.AutoSize = true;
			this.LabelMac.Location = new System.Drawing.Point(8, 39);
			this.LabelMac.Name = "LabelMac";
			this.LabelMac.Text = "MAC :";
			// 
			// TextBoxMac
			// 
			this.TextBoxMac.Location = new System.Drawing.Point(96, 36);
			this.TextBoxMac.Name = "TextBoxMac";
			this.TextBoxMac.Size = new System.Drawing.Size(180, 20);
			this.TextBoxMac.TabIndex = 1;
			this.ToolTipFormDap.SetToolTip(this.TextBoxMac, "Enter the MAC address");
			// 
			// LabelInfo
			// 
			this.LabelInfo.AutoSize = true;
			this.LabelInfo.Location = new System.Drawing.Point(8, 65);
			this.LabelInfo.Name = "LabelInfo";
			this.LabelInfo.Text = "Info :";
			// 
			// TextBoxInfo
			// 
			this.TextBoxInfo.Location = new System.Drawing.Point(96, 62);
			this.TextBoxInfo.Name = "TextBoxInfo";
			this.TextBoxInfo.Size = new System.Drawing.Size(180, 20);
			this.TextBoxInfo.TabIndex = 2;
			this.ToolTipFormDap.SetToolTip(this.TextBoxInfo, "Enter info");
			// 
			// LabelLocation
			// 
			this.LabelLocation.AutoSize = true;
			this.LabelLocation.Location = new System.Drawing.Point(8, 91);
			this.LabelLocation.Name = "LabelLocation";
			this.LabelLocation.Text = "Location :";
			// 
			// TextBoxX
			// 
			this.TextBoxX.Location = new System.Drawing.Point(96, 88);
			this.TextBoxX.Name = "TextBoxX";
			this.TextBoxX.Size = new System.Drawing.Size(60, 20);
			this.TextBoxX.TabIndex = 3;
			this.TextBoxX.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ToolTipFormDap.SetToolTip(this.TextBoxX, "Enter X");
			// 
			// LabelX
			// 
			this.LabelX.AutoSize = true;
			this.LabelX.Location = new System.Drawing.Point(162, 91);
			this.LabelX.Name = "LabelX";
			this.LabelX.Text = "X";
			// 
			// TextBoxY
			// 
			this.TextBoxY.Location = new System.Drawing.Point(196, 88);
			this.TextBoxY.Name = "TextBoxY";
			this.TextBoxY.Size = new System.Drawing.Size(60, 20);
			this.TextBoxY.TabIndex = 4;
			this.TextBoxY.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ToolTipFormDap.SetToolTip(this.TextBoxY, "Enter Y");
			// 
			// LabelY
			// 
			this.LabelY.AutoSize = true;
			this.LabelY.Location = new System.Drawing.Point(262, 91);
			this.LabelY.Name = "LabelY";
			this.LabelY.Text = "Y";
			// 
			// LabelLocated
			// 
			this.LabelLocated.AutoSize = true;
			this.LabelLocated.Location = new System.Drawing.Point(8, 117);
			this.LabelLocated.Name = "LabelLocated";
			this.LabelLocated.Text = "Located in :";
			// 
			// LabelLocatedIn
			// 
			this.LabelLocatedIn.AutoSize = true;
			this.LabelLocatedIn.Location = new System.Drawing.Point(96, 117);
			this.LabelLocatedIn.Name = "LabelLocatedIn";
			// 
			// ButtonOk
			// 
			this.ButtonOk.Location = new System.Drawing.Point(96, 145);
			this.ButtonOk.Name = "ButtonOk";
			this.ButtonOk.Size = new System.Drawing.Size(85, 30);
			this.ButtonOk.TabIndex = 5;
			this.ButtonOk.Text = "Ok";
			this.ButtonOk.Click += new System.EventHandler(this.ButtonOk_Click);
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.ButtonCancel.Location = new System.Drawing.Point(191, 145);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.Size = new System.Drawing.Size(85, 30);
			this.ButtonCancel.TabIndex = 6;
			this.ButtonCancel.Text = "Cancel";
			// 
			// FormDap
			// 
			this.AcceptButton = this.ButtonOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.ButtonCancel;
			this.ClientSize = new System.Drawing.Size(290, 185);
			this.Controls.Add(this.LabelRpn);
			this.Controls.Add(this.TextBoxRpn);
			this.Controls.Add(this.LabelMac);
			this.Controls.Add(this.TextBoxMac);
			this.Controls.Add(this.LabelInfo);
			this.Controls.Add(this.TextBoxInfo);
			this.Controls.Add(this.LabelLocation);
			this.Controls.Add(this.TextBoxX);
			this.Controls.Add(this.LabelX);
			this.Controls.Add(this.TextBoxY);
			this.Controls.Add(this.LabelY);
			this.Controls.Add(this.LabelLocated);
			this.Controls.Add(this.LabelLocatedIn);
			this.Controls.Add(this.ButtonOk);
			this.Controls.Add(this.ButtonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormDap";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "DAP";
			this.Load += new System.EventHandler(this.FormDap_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
