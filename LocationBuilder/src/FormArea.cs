using System;
using System.Windows.Forms;

namespace LocationBuilder
{
	/// <summary>
	/// Creates or edits the area: its name and the map object rows. The area is its ground floor
	/// too, so the dialog carries that floor's number and origin.
	/// </summary>
	public class FormArea : FormMapObject
	{
		private int floorNumber;
		private float floorX;
		private float floorY;

		private Label LabelName;
		private TextBox TextBoxName;

		public FormArea()
		{
			InitializeComponent();
		}

		public string AreaName
		{
			get { return TextBoxName.Text; }
			set { TextBoxName.Text = value; }
		}

		public int FloorNumber
		{
			get { return floorNumber; }
			set { floorNumber = value; }
		}

		/// <summary>
		/// Horizontal floor origin; as in FormFloor, the floor lies at minus its origin.
		/// </summary>
		public float FloorX
		{
			get { return -floorX; }
			set { floorX = value; }
		}

		/// <summary>
		/// Vertical floor origin.
		/// </summary>
		public float FloorY
		{
			get { return -floorY; }
			set { floorY = value; }
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.LabelName = new System.Windows.Forms.Label();
			this.TextBoxName = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// LabelName
			// 
			this.LabelName.AutoSize = true;
			this.LabelName.Location = new System.Drawing.Point(8, 13);
			this.LabelName.Name = "LabelName";
			this.LabelName.Text = "Name :";
			// 
			// TextBoxName
			// 
			this.TextBoxName.Location = new System.Drawing.Point(136, 10);
			this.TextBoxName.Name = "TextBoxName";
			this.TextBoxName.Size = new System.Drawing.Size(250, 20);
			this.TextBoxName.TabIndex = 0;
			// 
			// FormArea
			// 
			this.ClientSize = new System.Drawing.Size(500, 347);
			this.Controls.Add(this.LabelName);
			this.Controls.Add(this.TextBoxName);
			this.Name = "FormArea";
			this.Text = "Create Area";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
