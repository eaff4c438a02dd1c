/*
 * A small composite control: a bordered caption label with two stacked arrow buttons on its right
 * edge. Both buttons report through the single ButtonClick event. The top button sends Keys.Up and
 * the bottom one Keys.Down in the KeyEventArgs, so a host tells them apart by KeyCode.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

using IPDect.CommonLibrary;

namespace DapSyncAnalyzer.CustomControls
{
    public class UpDownButtons : System.Windows.Forms.UserControl
    {

        #region ------- Variables -------
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button BtnDown;
        private System.Windows.Forms.Button BtnUp;
        private System.Windows.Forms.Label LabelNext;
        #endregion

        #region ------- Properties -------
        /// <summary>
        /// Lower-case property, shown in the designer and property grid, that reads and writes the
        /// label caption. The label auto-sizes but keeps a minimum height of 24, the height of the
        /// two 12-pixel buttons stacked.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        public string text
        {
            get
            {
                return LabelNext.Text;
            }

            set
            {
                LabelNext.Text = value;
            }
        }
        #endregion

        #region ------- Events -------
        /// <summary>
        /// In this class it is raised only from the two button Click handlers and never from real
        /// keyboard input. The sender is this control.
        /// </summary>
        public event KeyEventHandler ButtonClick;
        protected void OnButtonClick(KeyEventArgs e)
        {
            Diag.TraceProgramFlow();

            if (ButtonClick != null)
            {
                ButtonClick(this, e);
            }
        }
        #endregion

        #region ------- Methods -------
        public UpDownButtons()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {

            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region ------- Components Desginer generated code -------
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.LabelNext = new System.Windows.Forms.Label();
            this.BtnDown = new System.Windows.Forms.Button();
            this.BtnUp = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LabelNext
            // 
            this.LabelNext.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.LabelNext.Location = new System.Drawing.Point(0, 0);
            this.LabelNext.Name = "LabelNext";
            this.LabelNext.TabIndex = 0;
            this.LabelNext.Text = "Text";
            this.LabelNext.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.LabelNext.AutoSize = true;
            this.LabelNext.MinimumSize = new Size(0, 24);
            this.LabelNext.AutoSize = true;
            this.LabelNext.BorderStyle = BorderStyle.FixedSingle;
            // 
            // BtnDown
            // 
            this.BtnDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
            this.BtnDown.BackgroundImage = global::DapSyncAnalyzer.Properties.Resources.down;
            this.BtnDown.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.BtnDown.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnDown.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.BtnDown.Location = new System.Drawing.Point(72, 12);
            this.BtnDown.Name = "BtnDown";
            this.BtnDown.Size = new System.Drawing.Size(24, 12);
            this.BtnDown.TabIndex = 2;
            this.BtnDown.TabStop = false;
            this.BtnDown.Click += new System.EventHandler(this.BtnDown_Click);
            // 
            // BtnUp
            // 
            this.BtnUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Top)));
            this.BtnUp.BackgroundImage = global::DapSyncAnalyzer.Properties.Resources.up;
            this.BtnUp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.BtnUp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnUp.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.BtnUp.Location = new System.Drawing.Point(72, 0);
            this.BtnUp.Name = "BtnUp";
            this.BtnUp.Size = new System.Drawing.Size(24, 12);
            this.BtnUp.TabIndex = 1;
            this.BtnUp.TabStop = false;
            this.BtnUp.Click += new System.EventHandler(this.BtnUp_Click);
            // 
            // UpDownButtons
            // 
            this.Controls.Add(this.BtnDown);
            this.Controls.Add(this.BtnUp);
            this.Controls.Add(this.LabelNext);
            this.Name = "UpDownButtons";
            this.Size = new System.Drawing.Size(96, 24);
            this.ResumeLayout(false);

        }
        #endregion

        private void BtnUp_Click(object sender, EventArgs e)
        {
            OnButtonClick(new KeyEventArgs(Keys.Up));
        }

        private void BtnDown_Click(object sender, EventArgs e)
        {
            OnButtonClick(new KeyEventArgs(Keys.Down));
        }
    }
}
