/*
 * Dialog that shows one DAP's RPN and MAC and lets the user pick a floor from a drop-down list.
 * The caller sets Dap, and either Building or Floors, plus the starting FloorNumber, before the
 * form loads. Load then fills the labels and the list, and preselects the matching floor. OK only
 * closes the dialog with DialogResult.OK, so the caller reads the chosen floor back through
 * FloorNumber.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;

using IPDect.CommonLibrary;

using IPDect.DrawingObjectsLibrary;

namespace LocationBuilder
{
	public class FormMoveDap : MyForm
	{
		Building building= null;
		Dap      dap     = null;
		FloorCollection	 floors = null;
		/// <summary>
		/// Floor to preselect on load. Only the FloorNumber setter writes it, and the getter never
		/// reads it.
		/// </summary>
		int floorNumber = 0;

		private System.Windows.Forms.Label LabelDap;
		private System.Windows.Forms.Label LabelRpn;
		private System.Windows.Forms.Label LabelMac;
		private System.Windows.Forms.Label LabelMove;
		private System.Windows.Forms.Button ButtonOk;
		private System.Windows.Forms.Button ButtonCancel;
		private System.Windows.Forms.Label LabelFloor;
		private System.Windows.Forms.ComboBox ComboBoxFloors;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ToolTip ttMoveDapForm;

		protected override void Dispose( bool disposing )	{
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.LabelDap = new System.Windows.Forms.Label();
			this.LabelRpn = new System.Windows.Forms.Label();
			this.LabelMac = new System.Windows.Forms.Label();
			this.LabelMove = new System.Windows.Forms.Label();
			this.ButtonOk = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.LabelFloor = new System.Windows.Forms.Label();
			this.ComboBoxFloors = new System.Windows.Forms.ComboBox();
			this.ttMoveDapForm = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// LabelDap
			// 
			this.LabelDap.AutoSize = true;
			this.LabelDap.Location = new System.Drawing.Point(8, 12);
			this.LabelDap.Name = "LabelDap";
			this.LabelDap.Size = new System.Drawing.Size(80, 13);
			this.LabelDap.TabIndex = 0;
			this.LabelDap.Text = "Selected DAP :";
			// 
			// LabelRpn
			// 
			this.LabelRpn.AutoSize = true;
			this.LabelRpn.Location = new System.Drawing.Point(94, 12);
			this.LabelRpn.Name = "LabelRpn";
			this.LabelRpn.Size = new System.Drawing.Size(86, 13);
			this.LabelRpn.TabIndex = 1;
			this.LabelRpn.Text = "RPN Description";
			// 
			// LabelMac
			// 
			this.LabelMac.AutoSize = true;
			this.LabelMac.Location = new System.Drawing.Point(94, 32);
			this.LabelMac.Name = "LabelMac";
			this.LabelMac.Size = new System.Drawing.Size(84, 13);
			this.LabelMac.TabIndex = 2;
			this.LabelMac.Text = "MAC description";
			// 
			// LabelMove
			// 
			this.LabelMove.AutoSize = true;
			this.LabelMove.Location = new System.Drawing.Point(8, 60);
			this.LabelMove.Name = "LabelMove";
			this.LabelMove.Size = new System.Drawing.Size(52, 13);
			this.LabelMove.TabIndex = 3;
			this.LabelMove.Text = "Move to :";
			// 
			// ButtonOk
			// 
			this.ButtonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ButtonOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ButtonOk.Location = new System.Drawing.Point(97, 116);
			this.ButtonOk.Name = "ButtonOk";
			this.ButtonOk.Size = new System.Drawing.Size(85, 30);
			this.ButtonOk.TabIndex = 1;
			this.ButtonOk.Text = "Ok";
			this.ttMoveDapForm.SetToolTip(this.ButtonOk, "Move DAP and close window");
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.ButtonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ButtonCancel.Location = new System.Drawing.Point(190, 116);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.Size = new System.Drawing.Size(85, 30);
			this.ButtonCancel.TabIndex = 2;
			this.ButtonCancel.Text = "Cancel";
			this.ttMoveDapForm.SetToolTip(this.ButtonCancel, "Close window");
			// 
			// LabelFloor
			// 
			this.LabelFloor.AutoSize = true;
			this.LabelFloor.Location = new System.Drawing.Point(8, 83);
			this.LabelFloor.Name = "LabelFloor";
			this.LabelFloor.Size = new System.Drawing.Size(36, 13);
			this.LabelFloor.TabIndex = 10;
			this.LabelFloor.Text = "Floor :";
			// 
			// ComboBoxFloors
			// 
			this.ComboBoxFloors.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ComboBoxFloors.Location = new System.Drawing.Point(97, 80);
			this.ComboBoxFloors.Name = "ComboBoxFloors";
			this.ComboBoxFloors.Size = new System.Drawing.Size(176, 21);
			this.ComboBoxFloors.TabIndex = 0;
			this.ttMoveDapForm.SetToolTip(this.ComboBoxFloors, "Select floor to move DAP to");
			// 
			// MoveDapForm
			// 
			this.AcceptButton = this.ButtonOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.ButtonCancel;
			this.ClientSize = new System.Drawing.Size(286, 156);
			this.Controls.Add(this.ComboBoxFloors);
			this.Controls.Add(this.LabelFloor);
			this.Controls.Add(this.ButtonCancel);
			this.Controls.Add(this.ButtonOk);
			this.Controls.Add(this.LabelMove);
			this.Controls.Add(this.LabelMac);
			this.Controls.Add(this.LabelRpn);
			this.Controls.Add(this.LabelDap);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "MoveDapForm";
			this.Text = "Move DAP";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.FormMoveDap_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public FormMoveDap( )
		{
			InitializeComponent();
		}
		
		#region Properties
		public Building Building {
			[DebuggerStepThrough]
			get {return building;}
			[DebuggerStepThrough]
			set {building = value;}
		}

		public Dap Dap {
			[DebuggerStepThrough]
			get {return dap;}
			[DebuggerStepThrough]
			set {dap = value;}
		}
		
		/// <summary>
		/// Get and set use different data. Set gives the floor to preselect. Get returns the Number
		/// of the floor now selected, or 0 when nothing is selected, for example when no floor
		/// matched or Dap was null.
		/// </summary>
		public int FloorNumber {
			[DebuggerStepThrough]
			get {
				if (ComboBoxFloors.SelectedItem == null) return 0;
				return ((Floor)ComboBoxFloors.SelectedItem).Number;
			}
			[DebuggerStepThrough]
			set {floorNumber = value;}
		}

		public FloorCollection Floors {
			[DebuggerStepThrough]
			get {return floors;}
			[DebuggerStepThrough]
			set {floors = value;}
		}
		#endregion		
		
		#region event handlers
		private void FormMoveDap_Load(object sender, System.EventArgs e)	{
			Diag.TraceProgramFlow();
			// Without a DAP, the labels keep their designer text and the list stays empty.
			if (dap == null) return;
			
			LabelRpn.Text = General.Format("RPN: {0:X}",dap.Rpn);
			LabelMac.Text = General.Format("MAC: {0}",dap.Mac);

			// A building that holds the DAP takes priority over any Floors the caller set.
			if ((building != null) && building.Contains(dap)) 
				floors = building.Floors;

			if (floors != null) {
				foreach (Floor f in floors) {
					ComboBoxFloors.Items.Add(f);
				}
				ComboBoxFloors.Sorted = true;
				ComboBoxFloors.DisplayMember = "Number";
			}

			// Selects the first listed floor whose Number equals the requested one; if none
			// matches, nothing is selected.
			foreach (Floor f in ComboBoxFloors.Items) {
				if (f.Number == floorNumber) {
					ComboBoxFloors.SelectedItem = f;
					break; 
				}
			}
		}
		#endregion
	}
}
