/*
 * Shows the title and version in a fixed dialog, with an OEM line the caller sets through OemName;
 * OK closes it as the accept button.
 */
using System;
using System.Windows.Forms;

using IPDect.CommonLibrary;

namespace LocationBuilder
{
	/// <summary>
	/// The About box: program, version and OEM.
	/// </summary>
	public class FormAbout : MyForm
	{
		private Label LabelTitle;
		private Label LabelVersion;
		private Label LabelOem;
		private Button ButtonOk;

		public FormAbout()
		{
			InitializeComponent();
		}

		public string OemName
		{
			set { LabelOem.Text = value; }
		}

		/// <summary>
		/// CustomizeForm runs after the AutoSize labels get their text, so it checks their final
		/// widths.
		/// </summary>
		private void FormAbout_Load(object sender, EventArgs e)
		{
			Text = General.Format("About {0}", General.AppTitle);
			LabelTitle.Text = General.AppTitle;
			LabelVersion.Text = General.Format("Version {0}", Application.ProductVersion);
			CustomizeForm(Controls);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.LabelTitle = new System.Windows.Forms.Label();
			this.LabelVersion = new System.Windows.Forms.Label();
			this.LabelOem = new System.Windows.Forms.Label();
			this.ButtonOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LabelTitle
			// 
			this.LabelTitle.AutoSize = true;
			this.LabelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
			this.LabelTitle.Location = new System.Drawing.Point(12, 12);
			this.LabelTitle.Name = "LabelTitle";
			// 
			// LabelVersion
			// 
			this.LabelVersion.AutoSize = true;
			this.LabelVersion.Location = new System.Drawing.Point(12, 44);
			this.LabelVersion.Name = "LabelVersion";
			// 
			// LabelOem
			// 
			this.LabelOem.AutoSize = true;
			this.LabelOem.Location = new System.Drawing.Point(12, 66);
			this.LabelOem.Name = "LabelOem";
			// 
			// ButtonOk
			// 
			this.ButtonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ButtonOk.Location = new System.Drawing.Point(187, 96);
			this.ButtonOk.Name = "ButtonOk";
			this.ButtonOk.Size = new System.Drawing.Size(85, 30);
			this.ButtonOk.TabIndex = 0;
			this.ButtonOk.Text = "Ok";
			// 
			// FormAbout
			// 
			this.AcceptButton = this.ButtonOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(284, 136);
			this.Controls.Add(this.LabelTitle);
			this.Controls.Add(this.LabelVersion);
			this.Controls.Add(this.LabelOem);
			this.Controls.Add(this.ButtonOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormAbout";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.FormAbout_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
