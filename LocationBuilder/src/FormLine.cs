/*
 * Provides a dialog for entering a line's two endpoints, weight and color, with a live length
 * readout. Callers set FormatString first, then PointA, PointB, Color and Weight, show the form,
 * and read the properties back. Every edit to a coordinate box is parsed with the invariant
 * culture into the shared fields aX..bY and triggers a length recalculation. Next re-parses all
 * four boxes and hides the form with Retry so it can be reused, while Stop closes it with OK.
 */
namespace LocationBuilder
{
  using System;
  using System.Diagnostics;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Globalization;
  using IPDect.CommonLibrary;

  public class FormLine : MyForm
  {
    /// <summary>
    /// Parsed endpoint coordinates, shared by the point setters, the TextChanged handlers,
    /// AreCoordinatesValid and CalculateLineLength.
    /// </summary>
    private float aX;
    private float aY;
    private float bX;
    private float bY;
    private Button ButtonNext;
    private Button ButtonStop;
    private System.ComponentModel.IContainer components;
    private Label LabelLength;
    private Label LabelPointA;
    private Label LabelPointB;
    private Label LabelWeight;
    private Label LabelXa;
    private Label LabelXb;
    private Label LabelYa;
    private Label LabelYb;
    private NumericUpDown NumericUpDownLineWeight;
    private ToolTip ToolTipFormLine;
    private TextBox TextBoxLineColor;
    private TextBox TextBoxLength;
    private TextBox TextBoxPointAx;
    private TextBox TextBoxPointAy;
    private TextBox TextBoxPointBx;
    private TextBox TextBoxPointBy;
    private Label LabelFillColor;
    /// <summary>
    /// Used by the PointA and PointB setters, so it must be assigned before they are.
    /// </summary>
    private string formatString = System.String.Empty;

    public FormLine()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// The chosen color is kept only as the BackColor of the read-only color box.
    /// </summary>
    public System.Drawing.Color Color
    {
      [DebuggerStepThrough]
      get
      {
        return this.TextBoxLineColor.BackColor;
      }

      [DebuggerStepThrough]
      set
      {
        this.TextBoxLineColor.BackColor = value;
      }
    }

    public string FormatString
    {
      [DebuggerStepThrough]
      private get
      {
        return formatString;
      }

      [DebuggerStepThrough]
      set
      {
        formatString = value;
      }
    }

    public System.Drawing.PointF PointA
    {
      [DebuggerStepThrough]
      get
      {
        return new System.Drawing.PointF(this.aX, this.aY);
      }

      [DebuggerStepThrough]
      set
      {
        this.aX = value.X;
        this.aY = value.Y;
        this.TextBoxPointAx.Text = General.Format(formatString, value.X);
        this.TextBoxPointAy.Text = General.Format(formatString, value.Y);
      }
    }

    public System.Drawing.PointF PointB
    {
      [DebuggerStepThrough]
      get
      {
        return new System.Drawing.PointF(this.bX, this.bY);
      }

      [DebuggerStepThrough]
      set
      {
        this.bX = value.X;
        this.bY = value.Y;
        this.TextBoxPointBx.Text = General.Format(this.FormatString, value.X);
        this.TextBoxPointBy.Text = General.Format(this.FormatString, value.Y);
      }
    }

    public float Weight
    {
      [DebuggerStepThrough]
      get
      {
        return (float) ((float) this.NumericUpDownLineWeight.Value);
      }

      [DebuggerStepThrough]
      set
      {
        this.NumericUpDownLineWeight.Value = (decimal) ((float) value);
      }
    }

    private bool AreCoordinatesValid
    {
      [DebuggerStepThrough]
      get
      {
        if (((this.TextBoxPointAx.Text.Length == 0) || (this.TextBoxPointAy.Text.Length == 0)) || ((this.TextBoxPointBx.Text.Length == 0) || (this.TextBoxPointBy.Text.Length == 0)))
        {
          return false;
        }
        try
        {
          this.aX = float.Parse(this.TextBoxPointAx.Text, CultureInfo.InvariantCulture);
          this.aY = float.Parse(this.TextBoxPointAy.Text, CultureInfo.InvariantCulture);
          this.bX = float.Parse(this.TextBoxPointBx.Text, CultureInfo.InvariantCulture);
          this.bY = float.Parse(this.TextBoxPointBy.Text, CultureInfo.InvariantCulture);
          return true;
        }
        catch (FormatException)
        {
          return false;
        }
      }
    }

    private void ButtonNext_Click(object sender, System.EventArgs e)
    {
      Diag.TraceProgramFlow();
      if (!this.AreCoordinatesValid)
      {
        MsgBox.Show(this, "Please fill in a valid coordinates for the line endpoints.", "Line point entry error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
      }
      else
      {
        this.DialogResult = DialogResult.Retry;
        this.TextBoxPointBx.Select();
        this.Hide();
      }
    }

    private void ButtonStop_Click(object sender, System.EventArgs e)
    {
      Diag.TraceProgramFlow();
      this.DialogResult = DialogResult.OK;
      this.Close();
    }

    private void CalculateLineLength()
    {
      Diag.TraceProgramFlow();
      try
      {
        this.TextBoxLength.Text = General.Format("{0:0.00}", System.Math.Sqrt((double) (System.Math.Pow((double) (this.aX - this.bX), 2) + System.Math.Pow((double) (this.aY - this.bY), 2))));
      }
      catch (FormatException)
      {
        this.TextBoxLength.Text = "0";
      }
    }

    private void FormLine_Load(object sender, System.EventArgs e)
    {
      // Text in point A's boxes before the form appears means the caller supplied points, so the
      // buttons become Ok and Cancel and the length is shown immediately.
      if ((this.TextBoxPointAx.Text.Length > 0) && (this.TextBoxPointAy.Text.Length > 0))
      {
        this.ButtonNext.Text = "Ok";
        this.ButtonStop.Text = "Cancel";
        this.CalculateLineLength();
      }
    }

    private void TextBoxLineColor_DoubleClick(object sender, System.EventArgs e)
    {
      Diag.TraceProgramFlow();
      using (ColorDialog dialog = new ColorDialog())
      {
        // Any result other than Cancel takes the picked color.
        if (dialog.ShowDialog() != DialogResult.Cancel)
        {
          this.TextBoxLineColor.BackColor = dialog.Color;
        }
      }
    }

    private void TextBoxPointAx_TextChanged(object sender, System.EventArgs e)
    {
      Diag.TraceProgramFlow();
      try
      {
        if (this.TextBoxPointAx.Text.Length == 0)
        {
          this.aX = 0f;
        }
        else
        {
          this.aX = float.Parse(this.TextBoxPointAx.Text, CultureInfo.InvariantCulture);
          this.CalculateLineLength();
        }
      }
      catch (FormatException)
      {
        this.aX = 0f;
      }
    }

    private void TextBoxPointAy_TextChanged(object sender, System.EventArgs e)
    {
      Diag.TraceProgramFlow();
      try
      {
        if (this.TextBoxPointAy.Text.Length == 0)
        {
          this.aY = 0f;
        }
        else
        {
          this.aY = float.Parse(this.TextBoxPointAy.Text, CultureInfo.InvariantCulture);
          this.CalculateLineLength();
        }
      }
      catch (FormatException)
      {
        this.aY = 0f;
      }
    }

    private void TextBoxPointBx_TextChanged(object sender, System.EventArgs e)
    {
      Diag.TraceProgramFlow();
      try
      {
        if (this.TextBoxPointBx.Text.Length == 0)
        {
          this.bX = 0f;
        }
        else
        {
          this.bX = float.Parse(this.TextBoxPointBx.Text, CultureInfo.InvariantCulture);
          this.CalculateLineLength();
        }
      }
      catch (FormatException)
      {
        this.bX = 0f;
      }
    }

    private void TextBoxPointBy_TextChanged(object sender, System.EventArgs e)
    {
      Diag.TraceProgramFlow();
      try
      {
        if (this.TextBoxPointBy.Text.Length == 0)
        {
          this.bY = 0f;
        }
        else
        {
          this.bY = float.Parse(this.TextBoxPointBy.Text, CultureInfo.InvariantCulture);
          this.CalculateLineLength();
        }
      }
      catch (FormatException)
      {
        this.bY = 0f;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout and wires the TextChanged, Click, DoubleClick and Load handlers. Next is
    /// the AcceptButton, so Enter runs the same validation as clicking it.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.LabelPointA = new System.Windows.Forms.Label();
      this.LabelXa = new System.Windows.Forms.Label();
      this.LabelYa = new System.Windows.Forms.Label();
      this.LabelXb = new System.Windows.Forms.Label();
      this.LabelYb = new System.Windows.Forms.Label();
      this.TextBoxPointAx = new System.Windows.Forms.TextBox();
      this.TextBoxPointAy = new System.Windows.Forms.TextBox();
      this.LabelPointB = new System.Windows.Forms.Label();
      this.TextBoxPointBx = new System.Windows.Forms.TextBox();
      this.TextBoxPointBy = new System.Windows.Forms.TextBox();
      this.LabelLength = new System.Windows.Forms.Label();
      this.TextBoxLength = new System.Windows.Forms.TextBox();
      this.NumericUpDownLineWeight = new System.Windows.Forms.NumericUpDown();
      this.LabelWeight = new System.Windows.Forms.Label();
      this.ButtonNext = new System.Windows.Forms.Button();
      this.ButtonStop = new System.Windows.Forms.Button();
      this.TextBoxLineColor = new System.Windows.Forms.TextBox();
      this.ToolTipFormLine = new System.Windows.Forms.ToolTip(this.components);
      this.LabelFillColor = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.NumericUpDownLineWeight)).BeginInit();
      this.SuspendLayout();
      this.LabelPointA.AutoSize = true;
      this.LabelPointA.Location = new System.Drawing.Point(8, 15);
      this.LabelPointA.Name = "LabelPointA";
      this.LabelPointA.Size = new System.Drawing.Size(47, 13);
      this.LabelPointA.TabIndex = 12;
      this.LabelPointA.Text = "Point A :";
      this.LabelXa.AutoSize = true;
      this.LabelXa.Location = new System.Drawing.Point(162, 15);
      this.LabelXa.Name = "LabelXa";
      this.LabelXa.Size = new System.Drawing.Size(14, 13);
      this.LabelXa.TabIndex = 18;
      this.LabelXa.Text = "X";
      this.LabelYa.AutoSize = true;
      this.LabelYa.Location = new System.Drawing.Point(268, 15);
      this.LabelYa.Name = "LabelYa";
      this.LabelYa.Size = new System.Drawing.Size(14, 13);
      this.LabelYa.TabIndex = 18;
      this.LabelYa.Text = "Y";
      this.LabelXb.AutoSize = true;
      this.LabelXb.Location = new System.Drawing.Point(162, 41);
      this.LabelXb.Name = "LabelXb";
      this.LabelXb.Size = new System.Drawing.Size(14, 13);
      this.LabelXb.TabIndex = 18;
      this.LabelXb.Text = "X";
      this.LabelYb.AutoSize = true;
      this.LabelYb.Location = new System.Drawing.Point(268, 41);
      this.LabelYb.Name = "LabelYb";
      this.LabelYb.Size = new System.Drawing.Size(14, 13);
      this.LabelYb.TabIndex = 18;
      this.LabelYb.Text = "Y";
      this.TextBoxPointAx.CausesValidation = false;
      this.TextBoxPointAx.Location = new System.Drawing.Point(96, 12);
      this.TextBoxPointAx.Name = "TextBoxPointAx";
      this.TextBoxPointAx.Size = new System.Drawing.Size(60, 20);
      this.TextBoxPointAx.TabIndex = 0;
      this.TextBoxPointAx.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.ToolTipFormLine.SetToolTip(this.TextBoxPointAx, "Enter X");
      this.TextBoxPointAx.TextChanged += new System.EventHandler(this.TextBoxPointAx_TextChanged);
      this.TextBoxPointAy.CausesValidation = false;
      this.TextBoxPointAy.Location = new System.Drawing.Point(202, 12);
      this.TextBoxPointAy.Name = "TextBoxPointAy";
      this.TextBoxPointAy.Size = new System.Drawing.Size(60, 20);
      this.TextBoxPointAy.TabIndex = 1;
      this.TextBoxPointAy.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.ToolTipFormLine.SetToolTip(this.TextBoxPointAy, "Enter Y");
      this.TextBoxPointAy.TextChanged += new System.EventHandler(this.TextBoxPointAy_TextChanged);
      this.LabelPointB.AutoSize = true;
      this.LabelPointB.Location = new System.Drawing.Point(8, 41);
      this.LabelPointB.Name = "LabelPointB";
      this.LabelPointB.Size = new System.Drawing.Size(47, 13);
      this.LabelPointB.TabIndex = 15;
      this.LabelPointB.Text = "Point B :";
      this.TextBoxPointBx.CausesValidation = false;
      this.TextBoxPointBx.Location = new System.Drawing.Point(96, 38);
      this.TextBoxPointBx.Name = "TextBoxPointBx";
      this.TextBoxPointBx.Size = new System.Drawing.Size(60, 20);
      this.TextBoxPointBx.TabIndex = 2;
      this.TextBoxPointBx.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.ToolTipFormLine.SetToolTip(this.TextBoxPointBx, "Enter X");
      this.TextBoxPointBx.TextChanged += new System.EventHandler(this.TextBoxPointBx_TextChanged);
      this.TextBoxPointBy.CausesValidation = false;
      this.TextBoxPointBy.Location = new System.Drawing.Point(202, 38);
      this.TextBoxPointBy.Name = "TextBoxPointBy";
      this.TextBoxPointBy.Size = new System.Drawing.Size(60, 20);
      this.TextBoxPointBy.TabIndex = 3;
      this.TextBoxPointBy.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.ToolTipFormLine.SetToolTip(this.TextBoxPointBy, "Enter Y");
      this.TextBoxPointBy.TextChanged += new System.EventHandler(this.TextBoxPointBy_TextChanged);
      this.LabelLength.AutoSize = true;
      this.LabelLength.Location = new System.Drawing.Point(8, 119);
      this.LabelLength.Name = "LabelLength";
      this.LabelLength.Size = new System.Drawing.Size(46, 13);
      this.LabelLength.TabIndex = 19;
      this.LabelLength.Text = "Length :";
      this.TextBoxLength.Location = new System.Drawing.Point(96, 116);
      this.TextBoxLength.Name = "TextBoxLength";
      this.TextBoxLength.ReadOnly = true;
      this.TextBoxLength.Size = new System.Drawing.Size(60, 20);
      this.TextBoxLength.TabIndex = 6;
      this.TextBoxLength.TabStop = false;
      this.TextBoxLength.Text = "0";
      this.TextBoxLength.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.ToolTipFormLine.SetToolTip(this.TextBoxLength, "Length of the line");
      this.NumericUpDownLineWeight.Location = new System.Drawing.Point(96, 64);
      this.NumericUpDownLineWeight.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.NumericUpDownLineWeight.Name = "NumericUpDownLineWeight";
      this.NumericUpDownLineWeight.ReadOnly = true;
      this.NumericUpDownLineWeight.Size = new System.Drawing.Size(60, 20);
      this.NumericUpDownLineWeight.TabIndex = 4;
      this.NumericUpDownLineWeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.ToolTipFormLine.SetToolTip(this.NumericUpDownLineWeight, "Set line weight");
      this.NumericUpDownLineWeight.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.LabelWeight.AutoSize = true;
      this.LabelWeight.Location = new System.Drawing.Point(8, 66);
      this.LabelWeight.Name = "LabelWeight";
      this.LabelWeight.Size = new System.Drawing.Size(67, 13);
      this.LabelWeight.TabIndex = 22;
      this.LabelWeight.Text = "Line weight :";
      this.ButtonNext.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.ButtonNext.Location = new System.Drawing.Point(106, 157);
      this.ButtonNext.Name = "ButtonNext";
      this.ButtonNext.Size = new System.Drawing.Size(85, 30);
      this.ButtonNext.TabIndex = 7;
      this.ButtonNext.Text = "Next";
      this.ToolTipFormLine.SetToolTip(this.ButtonNext, "Draw line");
      this.ButtonNext.Click += new System.EventHandler(this.ButtonNext_Click);
      this.ButtonStop.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.ButtonStop.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.ButtonStop.Location = new System.Drawing.Point(197, 157);
      this.ButtonStop.Name = "ButtonStop";
      this.ButtonStop.Size = new System.Drawing.Size(85, 30);
      this.ButtonStop.TabIndex = 8;
      this.ButtonStop.Text = "Stop";
      this.ToolTipFormLine.SetToolTip(this.ButtonStop, "Stop drawing lines and close window");
      this.ButtonStop.Click += new System.EventHandler(this.ButtonStop_Click);
      this.TextBoxLineColor.Location = new System.Drawing.Point(96, 90);
      this.TextBoxLineColor.Name = "TextBoxLineColor";
      this.TextBoxLineColor.ReadOnly = true;
      this.TextBoxLineColor.Size = new System.Drawing.Size(60, 20);
      this.TextBoxLineColor.TabIndex = 5;
      this.TextBoxLineColor.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
      this.ToolTipFormLine.SetToolTip(this.TextBoxLineColor, "Double click to select the line color");
      this.TextBoxLineColor.DoubleClick += new System.EventHandler(this.TextBoxLineColor_DoubleClick);
      this.LabelFillColor.AutoSize = true;
      this.LabelFillColor.Location = new System.Drawing.Point(8, 93);
      this.LabelFillColor.Name = "LabelFillColor";
      this.LabelFillColor.Size = new System.Drawing.Size(59, 13);
      this.LabelFillColor.TabIndex = 23;
      this.LabelFillColor.Text = "Line color :";
      this.AcceptButton = this.ButtonNext;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.ButtonStop;
      this.ClientSize = new System.Drawing.Size(294, 198);
      this.Controls.Add(this.LabelFillColor);
      this.Controls.Add(this.TextBoxLineColor);
      this.Controls.Add(this.TextBoxLength);
      this.Controls.Add(this.LabelLength);
      this.Controls.Add(this.LabelPointB);
      this.Controls.Add(this.LabelXa);
      this.Controls.Add(this.LabelYa);
      this.Controls.Add(this.TextBoxPointBx);
      this.Controls.Add(this.TextBoxPointBy);
      this.Controls.Add(this.LabelPointA);
      this.Controls.Add(this.LabelXb);
      this.Controls.Add(this.LabelYb);
      this.Controls.Add(this.TextBoxPointAx);
      this.Controls.Add(this.TextBoxPointAy);
      this.Controls.Add(this.ButtonStop);
      this.Controls.Add(this.ButtonNext);
      this.Controls.Add(this.LabelWeight);
      this.Controls.Add(this.NumericUpDownLineWeight);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.Name = "FormLine";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Add Line";
      this.TopMost = true;
      this.Load += new System.EventHandler(this.FormLine_Load);
      ((System.ComponentModel.ISupportInitialize)(this.NumericUpDownLineWeight)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
  }
}
