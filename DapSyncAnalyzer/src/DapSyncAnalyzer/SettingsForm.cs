/*
 * Dialog for the two analysis thresholds: RSSI and PhaseDiff read and write the spin boxes
 * directly, so values set before showing become the shown defaults, and reading them afterwards
 * gives whatever the boxes hold, whether OK or Cancel closed the dialog.
 */
using System;
using System.Windows.Forms;
using IPDect.CommonLibrary;

namespace DapSyncAnalyzer
{
    /// <summary>
    /// Thresholds of the cluster analysis: the RSSI from which a radio counts as heard, and the
    /// largest phase difference a radio can synchronize over.
    /// </summary>
    public class SettingsForm : MyForm
    {
        private Button btnOK;
        private Button btnCancel;
        private Label lblRSSI;
        private Label lblPhaseDiff;
        private NumericUpDown nudRSSI;
        private NumericUpDown nudPhaseDiff;

        /// <summary>
        /// Create default instance of SettingsForm
        /// </summary>
        public SettingsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// RSSI threshold (1 and up: 0 is "not heard")
        /// </summary>
        public int RSSI
        {
            get { return (int)nudRSSI.Value; }
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum to Maximum,
            // here 1 to 255, so 0 ("not heard") cannot be set.
            set { nudRSSI.Value = value; }
        }

        /// <summary>
        /// Phase difference threshold (0 to 255: 256 is "none")
        /// </summary>
        public int PhaseDiff
        {
            get { return (int)nudPhaseDiff.Value; }
            // Maximum is 255, so setting 256 ("none") throws rather than being stored.
            set { nudPhaseDiff.Value = value; }
        }

        /// <summary>
        /// Implement InitializeComponent() to design SettingsForm
        /// </summary>
        private void InitializeComponent()
        {
            this.lblRSSI = new System.Windows.Forms.Label();
            this.lblPhaseDiff = new System.Windows.Forms.Label();
            this.nudRSSI = new System.Windows.Forms.NumericUpDown();
            this.nudPhaseDiff = new System.Windows.Forms.NumericUpDown();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudRSSI)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPhaseDiff)).BeginInit();
            this.SuspendLayout();
            // 
            // lblRSSI
            // 
            this.lblRSSI.Location = new System.Drawing.Point(8, 12);
            this.lblRSSI.Name = "lblRSSI";
            this.lblRSSI.Size = new System.Drawing.Size(136, 16);
            this.lblRSSI.TabIndex = 0;
            this.lblRSSI.Text = "&RSSI threshold:";
            // 
            // nudRSSI
            // 
            this.nudRSSI.Location = new System.Drawing.Point(152, 10);
            this.nudRSSI.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.nudRSSI.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudRSSI.Name = "nudRSSI";
            this.nudRSSI.Size = new System.Drawing.Size(64, 20);
            this.nudRSSI.TabIndex = 1;
            this.nudRSSI.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // lblPhaseDiff
            // 
            this.lblPhaseDiff.Location = new System.Drawing.Point(8, 44);
            this.lblPhaseDiff.Name = "lblPhaseDiff";
            this.lblPhaseDiff.Size = new System.Drawing.Size(136, 16);
            this.lblPhaseDiff.TabIndex = 2;
            this.lblPhaseDiff.Text = "&Phase difference threshold:";
            // 
            // nudPhaseDiff
            // 
            this.nudPhaseDiff.Location = new System.Drawing.Point(152, 42);
            this.nudPhaseDiff.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.nudPhaseDiff.Name = "nudPhaseDiff";
            this.nudPhaseDiff.Size = new System.Drawing.Size(64, 20);
            this.nudPhaseDiff.TabIndex = 3;
            this.nudPhaseDiff.Value = new decimal(new int[] { 255, 0, 0, 0 });
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(56, 80);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(141, 80);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(224, 112);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.nudPhaseDiff);
            this.Controls.Add(this.lblPhaseDiff);
            this.Controls.Add(this.nudRSSI);
            this.Controls.Add(this.lblRSSI);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.Load += new System.EventHandler(this.SettingsForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nudRSSI)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPhaseDiff)).EndInit();
            this.ResumeLayout(false);
        }

        private void SettingsForm_Load(object sender, EventArgs e)
        {
            CustomizeForm(Controls);
        }
    }
}
