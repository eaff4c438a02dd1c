/*
 * Shows the file being imported and three check boxes, all checked at start. The caller sets
 * Filename, shows the form modally and, on OK, reads UpdateDaps, KeepMac and KeepRpn. Ok and
 * Cancel close the form through their DialogResult alone, with no handlers.
 */
using System;
using System.Windows.Forms;

using IPDect.CommonLibrary;

namespace LocationBuilder
{
	/// <summary>
	/// Options of a DAP list import (visibility or RPN-ADM file): whether DAPs of the layout are
	/// updated, and then whether their MAC or their RPN is kept.
	/// </summary>
	public class FormImport : MyForm
	{
		private Label LabelFile;
		private Label LabelFilename;
		private CheckBox CheckBoxUpdateDaps;
		private CheckBox CheckBoxKeepMac;
		private CheckBox CheckBoxKeepRpn;
		private Button ButtonOk;
		private Button ButtonCancel;

		public FormImport()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Write-only; the label shortens a long path with an ellipsis.
		/// </summary>
		public string Filename
		{
			set { LabelFilename.Text = value; }
		}

		public bool KeepMac
		{
			get { return CheckBoxKeepMac.Checked; }
		}

		public bool KeepRpn
		{
			get { return CheckBoxKeepRpn.Checked; }
		}

		public bool UpdateDaps
		{
			get { return CheckBoxUpdateDaps.Checked; }
		}

		private void FormImport_Load(object sender, EventArgs e)
		{
			CustomizeForm(Controls);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.LabelFile = new System.Windows.Forms.Label();
			this.LabelFilename = new System.Windows.Forms.Label();
			this.CheckBoxUpdateDaps = new System.Windows.Forms.CheckBox();
			this.CheckBoxKeepMac = new System.Windows.Forms.CheckBox();
			this.CheckBoxKeepRpn = new System.Windows.Forms.CheckBox();
			this.ButtonOk = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LabelFile
			// 
			this.LabelFile.AutoSize = true;
			this.LabelFile.Location = new System.Drawing.Point(8, 12);
			this.LabelFile.Name = "LabelFile";
			this.LabelFile.Text = "Import from :";
			// 
			// LabelFilename
			// 
			this.LabelFilename.AutoEllipsis = true;
			this.LabelFilename.Location = new System.Drawing.Point(8, 30);
			this.LabelFilename.Name = "LabelFilename";
			this.LabelFilename.Size = new System.Drawing.Size(370, 16);
			// 
			// CheckBoxUpdateDaps
			// 
			this.CheckBoxUpdateDaps.AutoSize = true;
			this.CheckBoxUpdateDaps.Checked = true;
			this.CheckBoxUpdateDaps.Location = new System.Drawing.Point(11, 56);
			this.CheckBoxUpdateDaps.Name = "CheckBoxUpdateDaps";
			this.CheckBoxUpdateDaps.TabIndex = 0;
			this.CheckBoxUpdateDaps.Text = "Update the DAPs of the layout";
			// 
			// CheckBoxKeepMac
			// 
			this.CheckBoxKeepMac.AutoSize = true;
			this.CheckBoxKeepMac.Checked = true;
			this.CheckBoxKeepMac.Location = new System.Drawing.Point(27, 79);
			this.CheckBoxKeepMac.Name = "CheckBoxKeepMac";
			this.CheckBoxKeepMac.TabIndex = 1;
			this.CheckBoxKeepMac.Text = "Keep the MAC address: a known MAC takes the RPN of the file";
			// 
			// CheckBoxKeepRpn
			// 
			this.CheckBoxKeepRpn.AutoSize = true;
			this.CheckBoxKeepRpn.Checked = true;
			this.CheckBoxKeepRpn.Location = new System.Drawing.Point(27, 102);
			this.CheckBoxKeepRpn.Name = "CheckBoxKeepRpn";
			this.CheckBoxKeepRpn.TabIndex = 2;
			this.CheckBoxKeepRpn.Text = "Keep the RPN: a known RPN takes the MAC address of the file";
			// 
			// ButtonOk
			// 
			this.ButtonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ButtonOk.Location = new System.Drawing.Point(202, 132);
			this.ButtonOk.Name = "ButtonOk";
			this.ButtonOk.Size = new System.Drawing.Size(85, 30);
			this.ButtonOk.TabIndex = 3;
			this.ButtonOk.Text = "Ok";
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.ButtonCancel.Location = new System.Drawing.Point(293, 132);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.Size = new System.Drawing.Size(85, 30);
			this.ButtonCancel.TabIndex = 4;
			this.ButtonCancel.Text = "Cancel";
			// 
			// FormImport
			// 
			this.AcceptButton = this.ButtonOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.ButtonCancel;
			this.ClientSize = new System.Drawing.Size(386, 172);
			this.Controls.Add(this.LabelFile);
			this.Controls.Add(this.LabelFilename);
			this.Controls.Add(this.CheckBoxUpdateDaps);
			this.Controls.Add(this.CheckBoxKeepMac);
			this.Controls.Add(this.CheckBoxKeepRpn);
			this.Controls.Add(this.ButtonOk);
			this.Controls.Add(this.ButtonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormImport";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Import DAPs";
			this.Load += new System.EventHandler(this.FormImport_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
