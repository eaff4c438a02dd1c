namespace AlneTra.CommonLibrary
{
    partial class FormMsgBox
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMsgBox));
            this.LabelPrompt = new System.Windows.Forms.Label();
            this.ButtonFirst = new System.Windows.Forms.Button();
            this.ButtonSecond = new System.Windows.Forms.Button();
            this.ButtonThird = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LabelPrompt
            // 
            this.LabelPrompt.Location = new System.Drawing.Point(54, 12);
            this.LabelPrompt.Name = "LabelPrompt";
            this.LabelPrompt.Size = new System.Drawing.Size(229, 61);
            this.LabelPrompt.TabIndex = 1;
            this.LabelPrompt.Text = "Prompt";
            // 
            // ButtonFirst
            // 
            this.ButtonFirst.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ButtonFirst.Location = new System.Drawing.Point(57, 86);
            this.ButtonFirst.Name = "ButtonFirst";
            this.ButtonFirst.Size = new System.Drawing.Size(72, 24);
            this.ButtonFirst.TabIndex = 2;
            this.ButtonFirst.Text = "button1";
            this.ButtonFirst.UseVisualStyleBackColor = true;
            this.ButtonFirst.Visible = false;
            this.ButtonFirst.Click += new System.EventHandler(this.ButtonFirst_Click);
            // 
            // ButtonSecond
            // 
            this.ButtonSecond.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ButtonSecond.Location = new System.Drawing.Point(135, 86);
            this.ButtonSecond.Name = "ButtonSecond";
            this.ButtonSecond.Size = new System.Drawing.Size(72, 24);
            this.ButtonSecond.TabIndex = 3;
            this.ButtonSecond.Text = "button2";
            this.ButtonSecond.UseVisualStyleBackColor = true;
            this.ButtonSecond.Visible = false;
            this.ButtonSecond.Click += new System.EventHandler(this.ButtonSecond_Click);
            // 
            // ButtonThird
            // 
            this.ButtonThird.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ButtonThird.Location = new System.Drawing.Point(213, 86);
            this.ButtonThird.Name = "ButtonThird";
            this.ButtonThird.Size = new System.Drawing.Size(72, 24);
            this.ButtonThird.TabIndex = 4;
            this.ButtonThird.Text = "button3";
            this.ButtonThird.UseVisualStyleBackColor = true;
            this.ButtonThird.Visible = false;
            this.ButtonThird.Click += new System.EventHandler(this.ButtonThird_Click);
            // 
            // FrmMsgBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(295, 120);
            this.Controls.Add(this.ButtonThird);
            this.Controls.Add(this.ButtonSecond);
            this.Controls.Add(this.ButtonFirst);
            this.Controls.Add(this.LabelPrompt);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmMsgBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FrmMsgBox";
            this.Load += new System.EventHandler(this.FrmMsgBox_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.FrmMsgBox_Paint);
            this.Activated += new System.EventHandler(this.FrmMsgBox_Activated);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label LabelPrompt;
        private System.Windows.Forms.Button ButtonFirst;
        private System.Windows.Forms.Button ButtonSecond;
        private System.Windows.Forms.Button ButtonThird;



    }
}
