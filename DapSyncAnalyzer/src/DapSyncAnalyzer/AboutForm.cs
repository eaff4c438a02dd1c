/*
 * About dialog showing the program name and Application.ProductVersion; OK is both the accept and
 * the cancel button, so Enter and Escape both close it with DialogResult.OK.
 */
using System;
using System.Windows.Forms;
using IPDect.CommonLibrary;

namespace DapSyncAnalyzer
{
    /// <summary>
    /// About dialog: the program's name and version.
    /// </summary>
    public class AboutForm : MyForm
    {
        private Button btnOK;
        private Label lblTitle;
        private Label lblVersion;

        /// <summary>
        /// Create default instance of AboutForm
        /// </summary>
        public AboutForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Implement InitializeComponent() to design AboutForm
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(8, 12);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(256, 24);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "DAP Sync Analyzer";
            // 
            // lblVersion
            // 
            this.lblVersion.Location = new System.Drawing.Point(8, 44);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(256, 16);
            this.lblVersion.TabIndex = 1;
            this.lblVersion.Text = "Version " + Application.ProductVersion;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(189, 72);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            // 
            // AboutForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(272, 104);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About DAP Sync Analyzer";
            this.Load += new System.EventHandler(this.AboutForm_Load);
            this.ResumeLayout(false);
        }

        private void AboutForm_Load(object sender, EventArgs e)
        {
            // CustomizeForm from MyForm runs on Load, after InitializeComponent has created every
            // control it is handed.
            CustomizeForm(Controls);
        }
    }
}
