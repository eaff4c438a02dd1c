/*
 * Release-notes window that builds a fixed list of ReleaseNote entries in code and shows them line
 * by line in an owner-drawn list box. On load, InitReleaseNotes fills the collection.
 * ReleaseNote.MakeReleaseNotes then turns the collection and Application.ProductVersion into text,
 * which is split on '\n' so that each line becomes one list item. ListBoxNotes_DrawItem styles the
 * items: the first line and any line containing "Version" appear as bold headings, and all other
 * lines use a plain style. OK closes the form and disposes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.ObjectModel;

using IPDect.CommonLibrary;

namespace LocationBuilder
{
	public class FormReleaseNotes : MyForm
	{
		/// <summary>
		/// Starts empty. Add appends without any check, so each call to InitReleaseNotes adds the
		/// whole set again.
		/// </summary>
		private Collection<ReleaseNote> releaseNotes = new Collection<ReleaseNote>();

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button ButtonOk;
		private System.Windows.Forms.ListBox ListBoxNotes;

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
			this.ListBoxNotes = new System.Windows.Forms.ListBox();
			this.ButtonOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// ListBoxNotes
			// 
			this.ListBoxNotes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.ListBoxNotes.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.ListBoxNotes.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ListBoxNotes.HorizontalScrollbar = true;
			this.ListBoxNotes.Location = new System.Drawing.Point(8, 8);
			this.ListBoxNotes.Name = "ListBoxNotes";
			this.ListBoxNotes.Size = new System.Drawing.Size(624, 199);
			this.ListBoxNotes.TabIndex = 0;
			this.ListBoxNotes.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.ListBoxNotes_DrawItem);
			// 
			// ButtonOk
			// 
			this.ButtonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ButtonOk.Location = new System.Drawing.Point(547, 213);
			this.ButtonOk.Name = "ButtonOk";
			this.ButtonOk.Size = new System.Drawing.Size(85, 30);
			this.ButtonOk.TabIndex = 1;
			this.ButtonOk.Text = "OK";
			this.ButtonOk.Click += new System.EventHandler(this.ButtonOk_Click);
			// 
			// FrmReleaseNotes
			// 
			this.AcceptButton = this.ButtonOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(640, 249);
			this.Controls.Add(this.ButtonOk);
			this.Controls.Add(this.ListBoxNotes);
			this.Name = "FrmReleaseNotes";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Release Notes";
			this.Load += new System.EventHandler(this.FormReleaseNotes_Load);
			this.ResumeLayout(false);

		}
		#endregion

		public FormReleaseNotes( )
		{
			InitializeComponent();
		}

		#region Event handlers
		private void ButtonOk_Click(object sender, System.EventArgs e) {
			Diag.TraceProgramFlow();
			// Dispose straight after Close frees the form and its controls at once, so this
			// instance cannot be shown again.
			Close();
			Dispose();
		}

		private void FormReleaseNotes_Load(object sender, System.EventArgs e) {
			Diag.TraceProgramFlow();
			InitReleaseNotes();
			// Splitting on '\n' makes one item per text line rather than one per note, so DrawItem
			// styles single lines and cannot tell which note a line belongs to.
			ListBoxNotes.Items.AddRange(
				ReleaseNote.MakeReleaseNotes(releaseNotes, Application.ProductVersion, true).ToString().Split('\n'));
		}

		/// <summary>
		/// Adds the entries newest first, each with its version, date and change text. Within
		/// Changes, the text uses '|' between changes, independent of the Append calls. Most
		/// appended changes end in '|', the last change of a note has none, and one Append holds
		/// two changes joined by '|'. Every change begins with a two-letter code and a colon,
		/// except the single change of the oldest note.
		/// </summary>
		private void InitReleaseNotes() {
			ReleaseNote rn;

			Diag.TraceProgramFlow();

			// Each entry needs its own ReleaseNote object because the variable rn is reused and
			// every object stays in the collection.
			rn = new ReleaseNote();
			rn.Changes.Append("BE:Button Add DAP shows Add Building window.");
			rn.Date = new DateTime(2010, 1, 12);
			rn.Version = "5.0.1.2";
			releaseNotes.Add(rn);

			rn = new ReleaseNote();
			rn.Changes.Append("BE:Cannot export rpnadm.txt file.");
			rn.Date = new DateTime(2010, 1, 6);
			rn.Version = "5.0.1.1";
			releaseNotes.Add(rn);
			
			rn = new ReleaseNote();
			rn.Changes.Append("BE:Error when deleting line in Building view and floor is not the ground floor.");
			rn.Date = new DateTime(2009, 11, 27);
			rn.Version = "5.0.1.0";
			releaseNotes.Add(rn);
			
			rn = new ReleaseNote();
			rn.Changes.Append("CE:GUI updates and other enhancements");
			rn.Date = new DateTime(2009, 11, 23);
			rn.Version = "5.0.0.5";
			releaseNotes.Add(rn);

			rn = new ReleaseNote();
			rn.Changes.Append("CE:Release 5");
			rn.Date = new DateTime(2009, 9, 3);
			rn.Version = "5.0.0.1";
			releaseNotes.Add(rn);

			rn = new ReleaseNote();
			rn.Changes.Append("BE:Building sometimes moved to lower left corner");
			rn.Date = new DateTime(2009, 1, 23);
			rn.Version = "4.20.1.3";
			releaseNotes.Add(rn);

			rn = new ReleaseNote();
			rn.Changes.Append("BE:Floor numbers not visible|");
			rn.Changes.Append("BE:Auto add floors no working correctly|");
			rn.Changes.Append("CE:DataDir folder is set as default folder");
			rn.Date = new DateTime(2009, 1, 8);
			rn.Version = "4.20.1.2";
			releaseNotes.Add(rn);
			
			rn = new ReleaseNote();
			rn.Changes.Append("BE:Placing a DAP on an floor with image; DAP not visible|");
			rn.Changes.Append("BE:Placing a DAP from the list mess up the drawing");
			rn.Date = new DateTime(2008, 11, 20);
			rn.Version = "4.20.1.0";
			releaseNotes.Add(rn);
			
			rn = new ReleaseNote();
			rn.Changes.Append("BE:Invalid directory error after browse|");
			rn.Changes.Append("BE:Saved files cannot be opened again");
			rn.Date = new DateTime(2008, 09, 05);
			rn.Version = "4.20.0.6";
			releaseNotes.Add(rn);
			
			rn = new ReleaseNote();
			rn.Changes.Append("CE:Show file types to open/import etc.");
			rn.Date = new DateTime(2008, 8, 26);
			rn.Version = "4.20.0.5";
			releaseNotes.Add(rn);
			
			rn = new ReleaseNote();
			rn.Changes.Append("CE:Uniform version numbering Dap Controller Applications");
			rn.Date = new DateTime(2008, 3, 4);
			rn.Version = "4.20.0.1";
			releaseNotes.Add(rn);
			
			rn = new ReleaseNote();
			rn.Changes.Append("CE:Converted to .NET 2.0");
			rn.Date = new DateTime(2008, 1, 29);
			rn.Version = "2.0.2";
			releaseNotes.Add(rn);
			
			rn = new ReleaseNote();
			rn.Changes.Append("CE:Buildings can be moved|CE:Buildings support transparency");
			rn.Date = new DateTime(2007, 11, 9);
			rn.Version = "2.0.1";
			releaseNotes.Add(rn);
			
			rn = new ReleaseNote();
			rn.Changes.Append("AE:Load location file with drag and drop|");
			rn.Changes.Append("AE:Shortcuts to menu items|");
			rn.Changes.Append("AE:Area, buildings, floors and lines can have a color|");
			rn.Changes.Append("AE:Use images as background|" );
			rn.Changes.Append("AE:Add Save As...|");
			rn.Changes.Append("AE:Snap lines to grid|");
			rn.Changes.Append("AE:Auto show/hide DAPs when rpnadm is imported" );
			rn.Date = new DateTime(2007, 10, 26);
			rn.Version = "2.0.0";
			releaseNotes.Add(rn);
			
			rn = new ReleaseNote();
			rn.Changes.Append("CE:Branding issues");
			rn.Date = new DateTime(2007, 3, 29);
			rn.Version = "1.0.4";
			releaseNotes.Add(rn);
			
			rn = new ReleaseNote();
			rn.Changes.Append("BE:When a DAP is moved it then the auto numbering function gives wrong result");
			rn.Date = new DateTime(2006, 2, 1);
			rn.Version = "1.0.3";
			releaseNotes.Add(rn);
			
			rn = new ReleaseNote();
			rn.Changes.Append("AE:Options screen to customize RPNadm file import settings|");
			rn.Changes.Append("AE:Possibility to edit selected line coordinates|");
			rn.Changes.Append("AE:When adding new floors, added the possibility to not copy lines to the new floors|");
			rn.Changes.Append("CE:When changes to the currently loaded file might be lost, the program will present a save file option|");
			rn.Changes.Append("CE:Upgraded the CSV reader so it is more robust. Also added the ability to read single lines|");
			rn.Changes.Append("CE:The dll files are now included into the executable file. Single File Distribution");
			rn.Date = new DateTime(2006, 1, 26);
			rn.Version = "1.0.2";
			releaseNotes.Add(rn);
			
			rn = new ReleaseNote();
			rn.Changes.Append("AE:Possibility for printing. It prints either the current floor or all floors|");
			rn.Changes.Append("AE:Possibility to change the DAP property displayed in the map|");
			rn.Changes.Append("AE:Export RPNadm_imp option|");
			rn.Changes.Append("AE:x, y, w (width) and h (height) labels to better indicate the purpose of several text boxes|");
			rn.Changes.Append("AE:x/y cross to the bottom left part of the map, to indicate directions|");
			rn.Changes.Append("AE:Possibility to edit the name of a building|");
			rn.Changes.Append("BE:When a DAP is dragged on the map, it might be added to 2 buildings, with the wrong coordinates set|");
			rn.Changes.Append("BE:When a DAP is dragged, the information in the textbox is not updated|");
			rn.Changes.Append("BE:When a floor is added, and the add missing floors option is selected, the newly added floor is not selected|");
			rn.Changes.Append("BE:When a building is deleted, the Select Building control is not properly updated|");
			rn.Changes.Append("BE:When another building is selected with the Select Building control, the map is not always properly updated|");
			rn.Changes.Append("BE:Importing a RPNadm or visibility file before an area is defined hides the \"Create Area\" button|");
			rn.Changes.Append("CE:In the add building dialog, switched size and location input controls. Now you first enter the location, then the size");
			rn.Date = new DateTime(2006, 1, 13);
			rn.Version = "1.0.1";
			releaseNotes.Add(rn);
			
			rn = new ReleaseNote();
			rn.Changes.Append("First release");
			rn.Date = new DateTime(2005, 12, 23);
			rn.Version = "1.0.0";
			releaseNotes.Add(rn);

		}
        #endregion

        private void ListBoxNotes_DrawItem(object sender, DrawItemEventArgs e) {
			// Starts from the list box's own font; the branches below replace it with a bold copy
			// when needed.
			Font font = e.Font;
            Brush brush;

            Diag.TraceProgramFlow();

			// Paints the item background, including the highlight for a selected item, before the
			// text is drawn on top.
			e.DrawBackground();

			// Default brush; every branch below replaces it.
			brush = SystemBrushes.ControlText;
			// The order of the checks matters. Index 0, the first generated line, is tested first,
			// so it stays navy even if it contains "Version". Any other line containing "Version",
			// matched case-sensitively, becomes a bold slate-blue heading.
			if (e.Index == 0){
				brush = Brushes.Navy;
				font = new Font(font.FontFamily, font.Size, FontStyle.Bold);
			}	
			else if (ListBoxNotes.Items[e.Index].ToString().IndexOf("Version") != -1) {
				brush = Brushes.SlateBlue;
				font = new Font(font.FontFamily, font.Size, FontStyle.Bold);
			}
			else{
				// Ordinary change lines use a lighter colour, which sets them apart from the
				// headings.
				brush = Brushes.SteelBlue;
				// Only ordinary lines turn bold when selected; heading lines are bold in every
				// state.
				if ((e.State & DrawItemState.Selected) > 0) 
					font = new Font(font.FontFamily, font.Size, FontStyle.Bold);
			}

			// Draws the same ToString text that the "Version" check tested, inside the item's
			// bounds.
			e.Graphics.DrawString(ListBoxNotes.Items[e.Index].ToString(), font, brush, e.Bounds); 
		}
	}
}
