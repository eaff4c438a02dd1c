/*
 * Edits the shared properties of a map object in a modal dialog. The caller sets the properties,
 * which also fill the boxes; on OK, ButtonOk_Click checks the size and the caller reads the
 * properties back. Width and height are kept twice, in float fields and in text boxes: the setters
 * write both, and the validity checks parse the boxes back into the fields. Picking a plan image
 * sets the file name and takes the size from the image.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using IPDect.CommonLibrary;

namespace LocationBuilder
{
	/// <summary>
	/// The dialog shared by the map objects (area, building, floor): info, plan image, size, fill
	/// colour and transparency, with OK and Cancel. The dialogs built on it add their own rows
	/// above (name or number) and below (location).
	/// </summary>
	public class FormMapObject : MyForm
	{
		/// <summary>
		/// Holds the last size set through a property or parsed by IsHeightValid and IsWidthValid;
		/// the getters return these fields, not the box text.
		/// </summary>
		private float objectHeight;
		private float objectWidth;
		/// <summary>
		/// Passed to General.Format with each size written into the boxes, so change it before
		/// setting ObjectWidth or ObjectHeight; the boxes are formatted only at that moment.
		/// </summary>
		private string formatString = "{0}";
		private string imageFilename = string.Empty;

		private System.ComponentModel.IContainer components;
		private Label LabelInfo;
		private TextBox TextBoxInfo;
		protected Label LabelImageFilename;
		private TextBox TextBoxImageFilename;
		private Button ButtonBrowse;
		private Label LabelSize;
		protected TextBox TextBoxWidth;
		private Label LabelWidth;
		protected TextBox TextBoxHeight;
		private Label LabelHeight;
		private Label LabelFillColor;
		private TextBox TextBoxFillColor;
		private CheckBox CheckBoxTransparant;
		protected Button ButtonOk;
		protected Button ButtonCancel;
		private ToolTip ToolTipFormMapObject;
		private OpenFileDialog OpenFileDialogImage;

		public FormMapObject()
		{
			InitializeComponent();
		}

		#region Properties
		public Color FillColor
		{
			get { return TextBoxFillColor.BackColor; }
			set { TextBoxFillColor.BackColor = value; }
		}

		/// <summary>
		/// Format of the numbers shown (General.Format).
		/// </summary>
		public string FormatString
		{
			get { return formatString; }
			set { formatString = value; }
		}

		public string ImageFilename
		{
			get { return imageFilename; }
			set
			{
				// Null is stored as empty, so the Length test in ButtonOk_Click never meets null.
				imageFilename = value == null ? string.Empty : value;
				TextBoxImageFilename.Text = imageFilename;
			}
		}

		public float ObjectHeight
		{
			get { return objectHeight; }
			set
			{
				objectHeight = value;
				TextBoxHeight.Text = General.Format(FormatString, value);
			}
		}

		public string ObjectInfo
		{
			get { return TextBoxInfo.Text; }
			set { TextBoxInfo.Text = value; }
		}

		public float ObjectWidth
		{
			get { return objectWidth; }
			set
			{
				objectWidth = value;
				TextBoxWidth.Text = General.Format(FormatString, value);
			}
		}

		public bool Transparant
		{
			get { return CheckBoxTransparant.Checked; }
			set { CheckBoxTransparant.Checked = value; }
		}

		/// <summary>
		/// Parses the height box into ObjectHeight; only a number above 0 is valid.
		/// </summary>
		protected bool IsHeightValid
		{
			// Uses the invariant culture, so the decimal separator is a dot, as in 12.5; a failed
			// parse or a value of 0 or less gives false. It always overwrites objectHeight, with 0
			// when TryParse fails.
			get { return float.TryParse(TextBoxHeight.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out objectHeight) && objectHeight > 0; }
		}

		protected bool IsWidthValid
		{
			get { return float.TryParse(TextBoxWidth.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out objectWidth) && objectWidth > 0; }
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Without a plan image the size must be given.
		/// </summary>
		public virtual void ButtonOk_Click(object sender, EventArgs e)
		{
			Diag.TraceProgramFlow();
			// With an image chosen, the boxes are neither checked nor parsed. Without one, &&
			// stops at the first invalid box, so width is parsed only once height is valid.
			if (ImageFilename.Length == 0 && !(IsHeightValid && IsWidthValid))
			{
				MsgBox.Show(this, "Invalid size entered!", General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				TextBoxWidth.Focus();
				return;
			}
			DialogResult = DialogResult.OK;
			// The form is hidden, not closed, so the caller can still read its values.
			Hide();
		}

		/// <summary>
		/// The chosen plan image also gives the object its size, one unit a pixel.
		/// </summary>
		private void ButtonBrowse_Click(object sender, EventArgs e)
		{
			Diag.TraceProgramFlow();
			if (OpenFileDialogImage.ShowDialog(this) == DialogResult.OK)
			{
				ImageFilename = OpenFileDialogImage.FileName;
				// The image is disposed once its size is read; a 1024 x 768 plan gives width 1024
				// and height 768, written to the boxes through FormatString.
				using (Image image = Image.FromFile(ImageFilename))
				{
					ObjectWidth = image.Width;
					ObjectHeight = image.Height;
				}
			}
		}

		private void FormMapObject_Load(object sender, EventArgs e)
		{
			CustomizeForm(Controls);
		}

		private void TextBoxFillColor_DoubleClick(object sender, EventArgs e)
		{
			using (ColorDialog dialog = new ColorDialog())
			{
				dialog.Color = FillColor;
				if (dialog.ShowDialog(this) != DialogResult.Cancel)
					FillColor = dialog.Color;
			}
		}
		#endregion

		#region Windows Form Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.LabelInfo = new System.Windows.Forms.Label();
			this.TextBoxInfo = new System.Windows.Forms.TextBox();
			this.LabelImageFilename = new System.Windows.Forms.Label();
			this.TextBoxImageFilename = new System.Windows.Forms.TextBox();
			this.ButtonBrowse = new System.Windows.Forms.Button();
			this.LabelSize = new System.Windows.Forms.Label();
			this.TextBoxWidth = new System.Windows.Forms.TextBox();
			this.LabelWidth = new System.Windows.Forms.Label();
			this.TextBoxHeight = new System.Windows.Forms.TextBox();
			this.LabelHeight = new System.Windows.Forms.Label();
			this.LabelFillColor = new System.Windows.Forms.Label();
			this.TextBoxFillColor = new System.Windows.Forms.TextBox();
			this.CheckBoxTransparant = new System.Windows.Forms.CheckBox();
			this.ButtonOk = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.ToolTipFormMapObject = new System.Windows.Forms.ToolTip(this.components);
			this.OpenFileDialogImage = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// LabelInfo
			// 
			this.LabelInfo.AutoSize = true;
			this.LabelInfo.Location = new System.Drawing.Point(8, 39);
			this.LabelInfo.Name = "LabelInfo";
			this.LabelInfo.Text = "Info :";
			// 
			// TextBoxInfo
			// 
			this.TextBoxInfo.Location = new System.Drawing.Point(136, 36);
			this.TextBoxInfo.Multiline = true;
			this.TextBoxInfo.Name = "TextBoxInfo";
			this.TextBoxInfo.Size = new System.Drawing.Size(250, 90);
			this.TextBoxInfo.TabIndex = 1;
			this.ToolTipFormMapObject.SetToolTip(this.TextBoxInfo, "Enter info");
			// 
			// LabelImageFilename
			// 
			this.LabelImageFilename.AutoSize = true;
			this.LabelImageFilename.Location = new System.Drawing.Point(8, 137);
			this.LabelImageFilename.Name = "LabelImageFilename";
			this.LabelImageFilename.Text = "Image file";
			// 
			// TextBoxImageFilename
			// 
			this.TextBoxImageFilename.Location = new System.Drawing.Point(136, 134);
			this.TextBoxImageFilename.Name = "TextBoxImageFilename";
			this.TextBoxImageFilename.ReadOnly = true;
			this.TextBoxImageFilename.Size = new System.Drawing.Size(222, 20);
			this.TextBoxImageFilename.TabStop = false;
			// 
			// ButtonBrowse
			// 
			this.ButtonBrowse.Location = new System.Drawing.Point(362, 132);
			this.ButtonBrowse.Name = "ButtonBrowse";
			this.ButtonBrowse.Size = new System.Drawing.Size(24, 23);
			this.ButtonBrowse.TabIndex = 2;
			this.ButtonBrowse.Text = "...";
			this.ToolTipFormMapObject.SetToolTip(this.ButtonBrowse, "Choose the plan image");
			this.ButtonBrowse.Click += new System.EventHandler(this.ButtonBrowse_Click);
			// 
			// LabelSize
			// 
			this.LabelSize.AutoSize = true;
			this.LabelSize.Location = new System.Drawing.Point(8, 167);
			this.LabelSize.Name = "LabelSize";
			this.LabelSize.Text = "Size :";
			// 
			// TextBoxWidth
			// 
			this.TextBoxWidth.Location = new System.Drawing.Point(136, 164);
			this.TextBoxWidth.Name = "TextBoxWidth";
			this.TextBoxWidth.Size = new System.Drawing.Size(60, 20);
			this.TextBoxWidth.TabIndex = 3;
			this.TextBoxWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ToolTipFormMapObject.SetToolTip(this.TextBoxWidth, "Enter width");
			// 
			// LabelWidth
			// 
			this.LabelWidth.AutoSize = true;
			this.LabelWidth.Location = new System.Drawing.Point(202, 167);
			this.LabelWidth.Name = "LabelWidth";
			this.LabelWidth.Text = "w";
			// 
			// TextBoxHeight
			// 
			this.TextBoxHeight.Location = new System.Drawing.Point(248, 164);
			this.TextBoxHeight.Name = "TextBoxHeight";
			this.TextBoxHeight.Size = new System.Drawing.Size(60, 20);
			this.TextBoxHeight.TabIndex = 4;
			this.TextBoxHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.ToolTipFormMapObject.SetToolTip(this.TextBoxHeight, "Enter height");
			// 
			// LabelHeight
			// 
			this.LabelHeight.AutoSize = true;
			this.LabelHeight.Location = new System.Drawing.Point(314, 167);
			this.LabelHeight.Name = "LabelHeight";
			this.LabelHeight.Text = "h";
			// 
			// LabelFillColor
			// 
			this.LabelFillColor.AutoSize = true;
			this.LabelFillColor.Location = new System.Drawing.Point(8, 197);
			this.LabelFillColor.Name = "LabelFillColor";
			this.LabelFillColor.Text = "Fill color :";
			// 
			// TextBoxFillColor
			// 
			this.TextBoxFillColor.Location = new System.Drawing.Point(136, 194);
			this.TextBoxFillColor.Name = "TextBoxFillColor";
			this.TextBoxFillColor.ReadOnly = true;
			this.TextBoxFillColor.Size = new System.Drawing.Size(60, 20);
			this.TextBoxFillColor.TabStop = false;
			this.ToolTipFormMapObject.SetToolTip(this.TextBoxFillColor, "Double-click to change the fill color");
			this.TextBoxFillColor.DoubleClick += new System.EventHandler(this.TextBoxFillColor_DoubleClick);
			// 
			// CheckBoxTransparant
			// 
			this.CheckBoxTransparant.AutoSize = true;
			this.CheckBoxTransparant.Location = new System.Drawing.Point(248, 196);
			this.CheckBoxTransparant.Name = "CheckBoxTransparant";
			this.CheckBoxTransparant.TabIndex = 5;
			this.CheckBoxTransparant.Text = "Transparent";
			// 
			// ButtonOk
			// 
			this.ButtonOk.Location = new System.Drawing.Point(405, 303);
			this.ButtonOk.Name = "ButtonOk";
			this.ButtonOk.Size = new System.Drawing.Size(85, 30);
			this.ButtonOk.TabIndex = 20;
			this.ButtonOk.Text = "Ok";
			this.ButtonOk.Click += new System.EventHandler(this.ButtonOk_Click);
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.ButtonCancel.Location = new System.Drawing.Point(405, 271);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.Size = new System.Drawing.Size(85, 30);
			this.ButtonCancel.TabIndex = 21;
			this.ButtonCancel.Text = "Cancel";
			// 
			// OpenFileDialogImage
			// 
			this.OpenFileDialogImage.Filter = "Image files (*.bmp;*.gif;*.jpg;*.png)|*.bmp;*.gif;*.jpg;*.png|All files (*.*)|*.*";
			this.OpenFileDialogImage.Title = "Select plan image";
			// 
			// FormMapObject
			// 
			this.AcceptButton = this.ButtonOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.ButtonCancel;
			this.ClientSize = new System.Drawing.Size(500, 347);
			this.Controls.Add(this.LabelInfo);
			this.Controls.Add(this.TextBoxInfo);
			this.Controls.Add(this.LabelImageFilename);
			this.Controls.Add(this.TextBoxImageFilename);
			this.Controls.Add(this.ButtonBrowse);
			this.Controls.Add(this.LabelSize);
			this.Controls.Add(this.TextBoxWidth);
			this.Controls.Add(this.LabelWidth);
			this.Controls.Add(this.TextBoxHeight);
			this.Controls.Add(this.LabelHeight);
			this.Controls.Add(this.LabelFillColor);
			this.Controls.Add(this.TextBoxFillColor);
			this.Controls.Add(this.CheckBoxTransparant);
			this.Controls.Add(this.ButtonOk);
			this.Controls.Add(this.ButtonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormMapObject";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.FormMapObject_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
