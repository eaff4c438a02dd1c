/*
 * A dialog for adding or editing a floor, extending the shared map-object form with a floor
 * number, an origin location and two options for creating extra floors. The properties move values
 * between private fields and the text boxes. On OK the checks run in order: floor number, then
 * location, then height and width only when no image file is chosen. Each failed check shows a
 * warning, focuses the offending box and leaves the dialog open. Load makes the number read-only
 * in edit mode and repositions the base form's buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using IPDect.CommonLibrary;
using IPDect.DrawingObjectsLibrary;

namespace LocationBuilder
{
	public class FormFloor : LocationBuilder.FormMapObject
	{
		private System.Windows.Forms.CheckBox CheckBoxAutoAddFloors;
		private System.Windows.Forms.CheckBox CheckBoxCopyLines;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label LabelFloorNumber;
		private System.Windows.Forms.ToolTip ttFloorForm;
		private System.Windows.Forms.TextBox TextBoxFloorNumber;
		private System.Windows.Forms.TextBox TextBoxX;
		private System.Windows.Forms.Label LabelX;
		private System.Windows.Forms.TextBox TextBoxY;
		private System.Windows.Forms.Label LabelY;
		private System.Windows.Forms.Label LabelLocation;
		private int floorNumber;
		private float floorX;
		private float floorY;

		/// <summary>
		/// Disposes the container that owns the tooltip before the base form releases its own
		/// resources.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( components != null ) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
			this.components = new System.ComponentModel.Container();
			this.CheckBoxAutoAddFloors = new System.Windows.Forms.CheckBox();
			this.LabelFloorNumber = new System.Windows.Forms.Label();
			this.TextBoxFloorNumber = new System.Windows.Forms.TextBox();
			this.CheckBoxCopyLines = new System.Windows.Forms.CheckBox();
			this.ttFloorForm = new System.Windows.Forms.ToolTip( this.components );
			this.TextBoxX = new System.Windows.Forms.TextBox();
			this.LabelX = new System.Windows.Forms.Label();
			this.TextBoxY = new System.Windows.Forms.TextBox();
			this.LabelY = new System.Windows.Forms.Label();
			this.LabelLocation = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// CheckBoxAutoAddFloors
			// 
			this.CheckBoxAutoAddFloors.AutoSize = true;
			this.CheckBoxAutoAddFloors.Checked = true;
			this.CheckBoxAutoAddFloors.CheckState = System.Windows.Forms.CheckState.Checked;
			this.CheckBoxAutoAddFloors.Location = new System.Drawing.Point( 11, 350 );
			this.CheckBoxAutoAddFloors.Name = "CheckBoxAutoAddFloors";
			this.CheckBoxAutoAddFloors.Size = new System.Drawing.Size( 355, 17 );
			this.CheckBoxAutoAddFloors.TabIndex = 11;
			this.CheckBoxAutoAddFloors.Text = "Automatically add missing floors between this floor and ground floor (0)";
			this.ttFloorForm.SetToolTip( this.CheckBoxAutoAddFloors, "Enable or disable the missing floor feauture" );
			// 
			// LabelFloorNumber
			// 
			this.LabelFloorNumber.AutoSize = true;
			this.LabelFloorNumber.Location = new System.Drawing.Point( 8, 13 );
			this.LabelFloorNumber.Name = "LabelFloorNumber";
			this.LabelFloorNumber.Size = new System.Drawing.Size( 50, 13 );
			this.LabelFloorNumber.TabIndex = 8;
			this.LabelFloorNumber.Text = "Number :";
			this.LabelFloorNumber.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TextBoxFloorNumber
			// 
			this.TextBoxFloorNumber.Location = new System.Drawing.Point( 136, 10 );
			this.TextBoxFloorNumber.Name = "TextBoxFloorNumber";
			this.TextBoxFloorNumber.Size = new System.Drawing.Size( 60, 20 );
			this.TextBoxFloorNumber.TabIndex = 0;
			this.TextBoxFloorNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ttFloorForm.SetToolTip( this.TextBoxFloorNumber, "Enter floor number" );
			// 
			// CheckBoxCopyLines
			// 
			this.CheckBoxCopyLines.AutoSize = true;
			this.CheckBoxCopyLines.Checked = true;
			this.CheckBoxCopyLines.CheckState = System.Windows.Forms.CheckState.Checked;
			this.CheckBoxCopyLines.Location = new System.Drawing.Point( 11, 373 );
			this.CheckBoxCopyLines.Name = "CheckBoxCopyLines";
			this.CheckBoxCopyLines.Size = new System.Drawing.Size( 143, 17 );
			this.CheckBoxCopyLines.TabIndex = 12;
			this.CheckBoxCopyLines.Text = "Copy lines to new floor(s)";
			this.ttFloorForm.SetToolTip( this.CheckBoxCopyLines, "Enable or disable the copying of lines to a new floor" );
			// 
			// TextBoxX
			// 
			this.TextBoxX.Location = new System.Drawing.Point( 136, 311 );
			this.TextBoxX.Name = "TextBoxX";
			this.TextBoxX.Size = new System.Drawing.Size( 60, 20 );
			this.TextBoxX.TabIndex = 44;
			this.TextBoxX.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// LabelX
			// 
			this.LabelX.AutoSize = true;
			this.LabelX.Location = new System.Drawing.Point( 202, 314 );
			this.LabelX.Name = "LabelX";
			this.LabelX.Size = new System.Drawing.Size( 14, 13 );
			this.LabelX.TabIndex = 43;
			this.LabelX.Text = "X";
			this.LabelX.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TextBoxY
			// 
			this.TextBoxY.Location = new System.Drawing.Point( 248, 311 );
			this.TextBoxY.Name = "TextBoxY";
			this.TextBoxY.Size = new System.Drawing.Size( 60, 20 );
			this.TextBoxY.TabIndex = 45;
			this.TextBoxY.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// LabelY
			// 
			this.LabelY.AutoSize = true;
			this.LabelY.Location = new System.Drawing.Point( 314, 314 );
			this.LabelY.Name = "LabelY";
			this.LabelY.Size = new System.Drawing.Size( 14, 13 );
			this.LabelY.TabIndex = 42;
			this.LabelY.Text = "Y";
			this.LabelY.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// LabelLocation
			// 
			this.LabelLocation.AutoSize = true;
			this.LabelLocation.Location = new System.Drawing.Point( 8, 314 );
			this.LabelLocation.Name = "LabelLocation";
			this.LabelLocation.Size = new System.Drawing.Size( 54, 13 );
			this.LabelLocation.TabIndex = 46;
			this.LabelLocation.Text = "Location :";
			this.LabelLocation.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// FormFloor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
			this.ClientSize = new System.Drawing.Size( 500, 399 );
			this.Controls.Add( this.TextBoxX );
			this.Controls.Add( this.LabelX );
			this.Controls.Add( this.TextBoxY );
			this.Controls.Add( this.LabelY );
			this.Controls.Add( this.LabelLocation );
			this.Controls.Add( this.TextBoxFloorNumber );
			this.Controls.Add( this.LabelFloorNumber );
			this.Controls.Add( this.CheckBoxAutoAddFloors );
			this.Controls.Add( this.CheckBoxCopyLines );
			this.Name = "FormFloor";
			this.Text = "Add Floor";
			this.Load += new System.EventHandler( this.FormFloor_Load );
			this.Controls.SetChildIndex( this.CheckBoxCopyLines, 0 );
			this.Controls.SetChildIndex( this.CheckBoxAutoAddFloors, 0 );
			this.Controls.SetChildIndex( this.LabelFloorNumber, 0 );
			this.Controls.SetChildIndex( this.TextBoxFloorNumber, 0 );
			this.Controls.SetChildIndex( this.TextBoxHeight, 0 );
			this.Controls.SetChildIndex( this.TextBoxWidth, 0 );
			this.Controls.SetChildIndex( this.LabelImageFilename, 0 );
			this.Controls.SetChildIndex( this.LabelLocation, 0 );
			this.Controls.SetChildIndex( this.LabelY, 0 );
			this.Controls.SetChildIndex( this.TextBoxY, 0 );
			this.Controls.SetChildIndex( this.LabelX, 0 );
			this.Controls.SetChildIndex( this.TextBoxX, 0 );
			this.ResumeLayout( false );
			this.PerformLayout();

		}

		#endregion

		public FormFloor()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}         

		#region Properties

		/// <summary>
		/// Default is true because the checkbox starts checked.
		/// </summary>
		public bool AutoAddFloors
		{
			get { return CheckBoxAutoAddFloors.Checked; }
			set { CheckBoxAutoAddFloors.Checked = value; }
		}

		public bool CopyLines
		{
			get { return CheckBoxCopyLines.Checked; }
			set { CheckBoxCopyLines.Checked = value; }
		}

		/// <summary>
		/// Number of this floor.
		/// </summary>
		public int FloorNumber
		{
			get { return floorNumber; }
			set
			{ 
				floorNumber = value;
				// Shows the number with a plain "{0}" pattern, so it appears without the decimal
				// format used for the coordinates.
				TextBoxFloorNumber.Text = General.Format( "{0}", value );
			}
		}

		/// <summary>
		/// Horizontal floor origin.
		/// </summary>
		public float FloorX
		{
			get { return -floorX; }
			set
			{
				floorX = value;
				// Uses the base form's FormatString so the coordinates are shown the same way as
				// its height and width.
				TextBoxX.Text = General.Format( this.FormatString, value );
			}
		}

		/// <summary>
		/// Vertical floor origin.
		/// </summary>
		public float FloorY
		{
			get { return -floorY; }
			set
			{
				floorY = value;
				TextBoxY.Text = General.Format( this.FormatString, value );
			}
		}

		private bool IsFloorNumberValid
		{
			get
			{ 
				if ( TextBoxFloorNumber.Text.Length == 0 )
					return false;

				try
				{
					// A successful parse also stores the value, so the validity check in
					// ButtonOk_Click is what commits the typed number; for example, "-2" sets
					// floorNumber to -2.
					floorNumber = int.Parse( TextBoxFloorNumber.Text, CultureInfo.InvariantCulture );
					return true;
				}
				catch ( FormatException )
				{
					return false;
				}
			}
		}

		#endregion Properties

		#region EventHandlers

		public override void ButtonOk_Click( object sender, System.EventArgs e )
		{
			Diag.TraceProgramFlow();

			// Check number value.
			if ( !IsFloorNumberValid )
			{
				MsgBox.Show( this, 
					"Please fill in a valid floor number!", 
					General.AppWarning, 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Warning 
					);
				TextBoxFloorNumber.Focus();
				return;
			}
			// The location boxes are read back as the floor origin.
			if ( !float.TryParse( TextBoxX.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out floorX ) ||
				!float.TryParse( TextBoxY.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out floorY ) )
			{
				MsgBox.Show( this, "Invalid location entered!", General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning );
				TextBoxX.Focus();
				return;
			}
			// With an image the base form can take the size from the file, so height and width are
			// only required for an empty floor.
			if ( ImageFilename.Length == 0 )
			{
				// Empty floor ( no image ). Then user MUST fill in height and width.
				if ( !IsHeightValid )
				{
					MsgBox.Show( this, 
						"Invalid height entered!", 
						General.AppWarning, 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Warning 
						);
					TextBoxHeight.Focus();
					return;
				}
				if ( !IsWidthValid )
				{
					MsgBox.Show( this, 
						"Invalid width entered!", 
						General.AppWarning, 
						MessageBoxButtons.OK, 
						MessageBoxIcon.Warning 
						);
					TextBoxWidth.Focus();
					return;
				}
			}

			// Hides instead of closing so the caller can still read the properties after
			// ShowDialog returns.
			DialogResult = DialogResult.OK;
			Hide();
		}

		#endregion Eventhandlers

		#region Formhandlers

		private void FormFloor_Load(object sender, System.EventArgs e)
		{
			Diag.TraceProgramFlow();

			// Fixed allligning buttons.
			LabelImageFilename.Text = "Floor image file";
			// Edit mode is detected from a title that starts with "Edit", ignoring case, and locks
			// the number against changes.
			TextBoxFloorNumber.ReadOnly = this.Text.StartsWith( "Edit", StringComparison.InvariantCultureIgnoreCase );
			// OK sits 74 pixels above the form's bottom edge, and Cancel sits 32 pixels above OK.
			ButtonOk.Top = this.Height - 74;
			ButtonCancel.Top = ButtonOk.Top - 32;
		}

		#endregion Formhandlers
    }
}
