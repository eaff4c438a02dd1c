/*
 * Provides a dialog for entering a building's name and its non-negative X/Y location, alongside
 * the image file, height and width fields inherited from FormMapObject. Setting the properties
 * writes the values into both the fields and the text boxes. Text the user types reaches the
 * fields in two ways: the name when its box raises Validated, and X and Y when the OK handler runs
 * the parsing checks. OK validates in a fixed order, focusing the first bad box, and ends with
 * DialogResult.OK so the owner can read the properties.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using IPDect.CommonLibrary;
using IPDect.DrawingObjectsLibrary;
using System.Globalization;

namespace LocationBuilder
{
  public class FormBuilding : FormMapObject
  {
    #region Member Variables

    // The building name
    private string        buildingName = string.Empty;
    // The building X coordinate
    private float         buildingX    = 0.0F;
    // The building Y coordinate
    private float         buildingY    = 0.0F;

    // The dialog controls
	private System.ComponentModel.IContainer components;
    private Label         LabelInfo;
    private Label         LabelLocation;
    private Label         LabelName;
    private Label         LabelX;
    private Label         LabelY;
    private ToolTip       ToolTipFormBuilding;
    private TextBox       TextBoxX;
    private TextBox       TextBoxY;
    private TextBox       TextBoxName;

    #endregion

    #region Constructor

    /// <summary>
    /// Default Constructor
    /// </summary>
    public FormBuilding()
    {
      //
      // Required for Windows Form Designer support
      //
      this.InitializeComponent();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Get/Set BuildingName property
    /// </summary>
    public string BuildingName
    {
      [DebuggerStepThrough]
      get
      {
        return this.buildingName;
      }
      [DebuggerStepThrough]
      set
      {
        // A null value is stored as an empty string. The field and the text box are both updated,
        // so the getter returns this value even before the user touches the box.
        this.buildingName = this.TextBoxName.Text = value == null ? string.Empty : value;
      }
    }

    /// <summary>
    /// Get/Set new building Coordinates
    /// </summary>
    public PointF Coordinates
    {
      [DebuggerStepThrough]
      get
      {
        // These fields match the typed text only after IsXValid and IsYValid have run from the OK
        // handler; before that they hold the last value set.
        return new PointF(this.buildingX, this.buildingY);
      }
      [DebuggerStepThrough]
      set
      {
        this.buildingX    = value.X;
        this.buildingY    = value.Y;
        // Text is written through General.Format using the inherited FormatString, but it is read
        // back in IsXValid and IsYValid with the invariant culture.
        this.TextBoxX.Text = General.Format(this.FormatString, value.X);
        this.TextBoxY.Text = General.Format(this.FormatString, value.Y);
      }
    }

    /// <summary>
    /// Get/Set new building X
    /// </summary>
    public float  X
    {
      [DebuggerStepThrough]
      get
      {
        return (this.buildingX);
      }
      [DebuggerStepThrough]
      set
      {
        this.buildingX = value;
        this.TextBoxX.Text = General.Format(this.FormatString, value);
      }
    }

    /// <summary>
    /// Get/Set new building Y
    /// </summary>
    public float  Y
    {
      [DebuggerStepThrough]
      get
      {
        return (this.buildingY);
      }
      [DebuggerStepThrough]
      set
      {
        this.buildingY = value;
        this.TextBoxY.Text = General.Format(this.FormatString, value);
      }
    }

    /// <summary>
    /// Get vlaidation of X string
    /// </summary>
    private bool IsXValid
    {
      [DebuggerStepThrough]
      get
      {
        // Check that X is not empty string
        if (this.TextBoxX.Text.Length == 0)
          return (false);

        // Check that X can be parsed
        try
        {
          // The parse assigns buildingX before the range check, so rejected input like "-3" still
          // leaves -3 in the field. With the invariant culture "12.5" gives 12.5, but "12,5" gives
          // 125, because commas are accepted as thousands separators.
          this.buildingX = float.Parse(this.TextBoxX.Text, CultureInfo.InvariantCulture);
        }
        catch (System.FormatException)
        {
          return (false);
        }

        // Check that X is in correct range
        return (this.buildingX >= 0f);
      }
    }

    /// <summary>
    /// Get vlaidation of Y string
    /// </summary>
    private bool IsYValid
    {
      [DebuggerStepThrough]
      get
      {
        // Check that Y is not empty string
        if (this.TextBoxY.Text.Length == 0)
          return (false);

        // Check that Y can be parsed
        try
        {
          // As with X, buildingY is overwritten even when the value then fails the non-negative
          // check.
          this.buildingY = float.Parse(this.TextBoxY.Text, CultureInfo.InvariantCulture);
        }
        catch (System.FormatException)
        {
          return (false);
        }

        // Check that Y is in correct range
        return (this.buildingY >= 0f);
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Ok button click
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public override void ButtonOk_Click(object sender, EventArgs e)
    {
      Diag.TraceProgramFlow();

      // Get the building name
      if (string.IsNullOrEmpty(this.TextBoxName.Text))
      {
        // Each check stops at the first failure: it shows a warning, focuses the offending box and
        // returns, leaving the dialog open.
        MsgBox.Show(this, "No building name entered!", General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        this.TextBoxName.Focus();
        return;
      }

      
      // Get the building X value
      if (!this.IsXValid)
      {
        // Calling IsXValid also stores the parsed X in buildingX, which is what Coordinates and X
        // return afterwards.
        MsgBox.Show(this, "Invalid X coordinate entered!", General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        this.TextBoxX.Focus();
        return;
      }

      // Get the building Y value
      if (!this.IsYValid)
      {
        MsgBox.Show(this, "Invalid Y coordinate entered!", General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        this.TextBoxY.Focus();
        return;
      }

      // Without an image file the size must be given
      if (string.IsNullOrEmpty(this.ImageFilename))
      {
        // Ensure height and width are set
        if (!this.IsHeightValid)
        {
          // Height and width are checked only when ImageFilename is empty; with an image file set,
          // any height or width text is not checked here.
          MsgBox.Show(this, "Invalid height entered!", General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
          this.TextBoxHeight.Focus();
          return;
        }
        if (!this.IsWidthValid)
        {
          MsgBox.Show(this, "Invalid width entered!", General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
          this.TextBoxWidth.Focus();
          return;
        }
      }

      // Exit here to owner form
      this.DialogResult = DialogResult.OK;
      // By this point all three fields hold the values just checked, so the owner can read them
      // once the dialog returns.
      this.Hide();
    }

    private void FormBuilding_Load(object sender, EventArgs e)
    {
      Diag.TraceProgramFlow();

      // Renames the inherited image file label for the building case.
      this.LabelImageFilename.Text = "Ground floor image file";
    }

    #endregion

    /// <summary>
    /// Valdiate name
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBoxName_Validated(object sender, EventArgs e)
    {
      Diag.TraceProgramFlow();

      // The field follows the text box only when the box raises Validated. The OK handler checks
      // TextBoxName.Text directly instead of this field.
      this.buildingName = TextBoxName.Text;
    }

	#region Windows Form Designer generated code
	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// Only the components container, which owns the tooltip, is disposed here; the base call
		// handles the controls.
		if( disposing )
		{
			if (components != null) 
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}
		
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBuilding));
			this.LabelInfo = new System.Windows.Forms.Label();
			this.LabelName = new System.Windows.Forms.Label();
			this.TextBoxName = new System.Windows.Forms.TextBox();
			this.LabelX = new System.Windows.Forms.Label();
			this.LabelY = new System.Windows.Forms.Label();
			this.LabelLocation = new System.Windows.Forms.Label();
			this.TextBoxX = new System.Windows.Forms.TextBox();
			this.TextBoxY = new System.Windows.Forms.TextBox();
			this.ToolTipFormBuilding = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// LabelInfo
			// 
			this.LabelInfo.AutoSize = true;
			this.LabelInfo.Location = new System.Drawing.Point(8, 39);
			this.LabelInfo.Name = "LabelInfo";
			this.LabelInfo.Size = new System.Drawing.Size(31, 13);
			this.LabelInfo.TabIndex = 5;
			this.LabelInfo.Text = "Info :";
			this.LabelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// LabelName
			// 
			this.LabelName.AutoSize = true;
			this.LabelName.Location = new System.Drawing.Point(8, 13);
			this.LabelName.Name = "LabelName";
			this.LabelName.Size = new System.Drawing.Size(41, 13);
			this.LabelName.TabIndex = 8;
			this.LabelName.Text = "Name :";
			this.LabelName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TextBoxName
			// 
			this.TextBoxName.Location = new System.Drawing.Point(136, 10);
			this.TextBoxName.Name = "TextBoxName";
			this.TextBoxName.Size = new System.Drawing.Size(250, 20);
			this.TextBoxName.TabIndex = 0;
			this.ToolTipFormBuilding.SetToolTip(this.TextBoxName, "Name of building");
			this.TextBoxName.Validated += new System.EventHandler(this.TextBoxName_Validated);
			// 
			// LabelX
			// 
			this.LabelX.AutoSize = true;
			this.LabelX.Location = new System.Drawing.Point(202, 314);
			this.LabelX.Name = "LabelX";
			this.LabelX.Size = new System.Drawing.Size(14, 13);
			this.LabelX.TabIndex = 5;
			this.LabelX.Text = "X";
			this.LabelX.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// LabelY
			// 
			this.LabelY.AutoSize = true;
			this.LabelY.Location = new System.Drawing.Point(314, 314);
			this.LabelY.Name = "LabelY";
			this.LabelY.Size = new System.Drawing.Size(14, 13);
			this.LabelY.TabIndex = 5;
			this.LabelY.Text = "Y";
			this.LabelY.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// LabelLocation
			// 
			this.LabelLocation.AutoSize = true;
			this.LabelLocation.Location = new System.Drawing.Point(8, 314);
			this.LabelLocation.Name = "LabelLocation";
			this.LabelLocation.Size = new System.Drawing.Size(54, 13);
			this.LabelLocation.TabIndex = 16;
			this.LabelLocation.Text = "Location :";
			this.LabelLocation.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// TextBoxX
			// 
			this.TextBoxX.Location = new System.Drawing.Point(136, 311);
			this.TextBoxX.Name = "TextBoxX";
			this.TextBoxX.Size = new System.Drawing.Size(60, 20);
			this.TextBoxX.TabIndex = 7;
			this.TextBoxX.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ToolTipFormBuilding.SetToolTip(this.TextBoxX, "Enter X");
			// 
			// TextBoxY
			// 
			this.TextBoxY.Location = new System.Drawing.Point(248, 311);
			this.TextBoxY.Name = "TextBoxY";
			this.TextBoxY.Size = new System.Drawing.Size(60, 20);
			this.TextBoxY.TabIndex = 8;
			this.TextBoxY.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ToolTipFormBuilding.SetToolTip(this.TextBoxY, "Enter Y");
			// 
			// FormBuilding
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(500, 347);
			this.Controls.Add(this.TextBoxX);
			this.Controls.Add(this.TextBoxName);
			this.Controls.Add(this.LabelX);
			this.Controls.Add(this.LabelName);
			this.Controls.Add(this.LabelInfo);
			this.Controls.Add(this.TextBoxY);
			this.Controls.Add(this.LabelY);
			this.Controls.Add(this.LabelLocation);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormBuilding";
			this.Text = "Add Building";
			this.Load += new System.EventHandler(this.FormBuilding_Load);
			this.Controls.SetChildIndex(this.TextBoxHeight, 0);
			this.Controls.SetChildIndex(this.TextBoxWidth, 0);
			this.Controls.SetChildIndex(this.LabelImageFilename, 0);
			this.Controls.SetChildIndex(this.ButtonOk, 0);
			this.Controls.SetChildIndex(this.ButtonCancel, 0);
			this.Controls.SetChildIndex(this.LabelLocation, 0);
			this.Controls.SetChildIndex(this.LabelY, 0);
			this.Controls.SetChildIndex(this.TextBoxY, 0);
			this.Controls.SetChildIndex(this.LabelInfo, 0);
			this.Controls.SetChildIndex(this.LabelName, 0);
			this.Controls.SetChildIndex(this.LabelX, 0);
			this.Controls.SetChildIndex(this.TextBoxName, 0);
			this.Controls.SetChildIndex(this.TextBoxX, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

  }
}
