/*
 * A modal search dialog: the user picks a field (RPN, MAC or Info), types a term, and clicks
 * Search. A caller can preset a term through one of the property setters, which also selects that
 * field. The click stores the typed term in the matching backing field, so the getters return it
 * only after a successful search. Each getter returns its value only while its own field is
 * selected, and otherwise returns -1 or an empty string.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using IPDect.CommonLibrary;
using System.Globalization;

namespace LocationBuilder
{
	public class SearchDAP : MyForm
	{
		private System.Windows.Forms.Button btnSearch;
		/// <summary>
		/// Items are RPN, MAC and Info at indices 0, 1 and 2. The setters and getters depend on
		/// this order and on these exact strings.
		/// </summary>
		private System.Windows.Forms.ComboBox cmbxCriterium;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label lblCriterium;
		private System.Windows.Forms.Label lblSearchTerm;
		private System.Windows.Forms.TextBox txtSearch;
		private string _SearchInfo;
		private string _SearchMAC;
		/// <summary>
		/// Set only by btnSearch_Click; -1 means no RPN was entered.
		/// </summary>
		private int _SearchRPN;

		public SearchDAP()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			_SearchRPN = -1;
			_SearchMAC = string.Empty;
			_SearchInfo = string.Empty;
			cmbxCriterium.SelectedIndex = 0;
		}

		public string SearchInfo
		{
			get
			{
				if(cmbxCriterium.SelectedItem.ToString() == "Info")
					return _SearchInfo;
				else
					return string.Empty;
			}
			set
			{
				txtSearch.Text		= value;
				cmbxCriterium.SelectedIndex	= 2;
			}
		}

		public string SearchMAC
		{
			get
			{
				if(cmbxCriterium.SelectedItem.ToString() == "MAC")
					return _SearchMAC;
				else
					return string.Empty;
			}
			set
			{
				txtSearch.Text		= value;
				cmbxCriterium.SelectedIndex	= 1;
			}
		}

		public int SearchRPN
		{
			get
			{
				if(cmbxCriterium.SelectedItem.ToString() == "RPN")
					return _SearchRPN;
				else
					return -1;
			}
			set
			{
				// Written as hex so the click handler's hex parse reads it back, e.g. 255 becomes
				// "FF".
				txtSearch.Text		= value.ToString("X");
				cmbxCriterium.SelectedIndex	= 0;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing )
		{
			if(disposing) 
			{
				if(components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void btnSearch_Click(object sender, System.EventArgs e)
		{
			// Check if we have something to search on.
			if(txtSearch.Text.Length == 0)
				return;
			// Put the selected control in the right field so the backtrack can go there
			try
			{
				// A term that is not hex, such as "G1", makes int.Parse throw, and the catch keeps
				// the dialog open.
				if(cmbxCriterium.SelectedItem.ToString() == "RPN")
					_SearchRPN = int.Parse(txtSearch.Text, NumberStyles.HexNumber);
				else if(cmbxCriterium.SelectedItem.ToString() == "MAC")
					_SearchMAC = txtSearch.Text;
				else if(cmbxCriterium.SelectedItem.ToString() == "Info")
					_SearchInfo = txtSearch.Text;
				else
				{
					DialogResult = DialogResult.Abort;
					Close();
				}
				DialogResult = DialogResult.OK;
				// Hiding ends a ShowDialog call with the OK result set above.
				Hide();
			}
			catch
			{
				MessageBox.Show("Please fill in a valid search term", "Invalid input", MessageBoxButtons.OK);
				return;
			}
		}

		private void InitializeComponent()
		{
			this.btnSearch = new System.Windows.Forms.Button();
			this.lblSearchTerm = new System.Windows.Forms.Label();
			this.txtSearch = new System.Windows.Forms.TextBox();
			this.lblCriterium = new System.Windows.Forms.Label();
			this.cmbxCriterium = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// btnSearch
			// 
			this.btnSearch.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnSearch.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnSearch.Location = new System.Drawing.Point(8, 120);
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Size = new System.Drawing.Size(112, 23);
			this.btnSearch.TabIndex = 0;
			this.btnSearch.Text = "Search";
			this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
			// 
			// lblSearchTerm
			// 
			this.lblSearchTerm.Location = new System.Drawing.Point(8, 69);
			this.lblSearchTerm.Name = "lblSearchTerm";
			this.lblSearchTerm.Size = new System.Drawing.Size(112, 16);
			this.lblSearchTerm.TabIndex = 1;
			this.lblSearchTerm.Text = "Enter Search Term:";
			// 
			// txtSearch
			// 
			this.txtSearch.Location = new System.Drawing.Point(8, 88);
			this.txtSearch.Name = "txtSearch";
			this.txtSearch.Size = new System.Drawing.Size(112, 20);
			this.txtSearch.TabIndex = 0;
			// 
			// lblCriterium
			// 
			this.lblCriterium.Location = new System.Drawing.Point(8, 8);
			this.lblCriterium.Name = "lblCriterium";
			this.lblCriterium.Size = new System.Drawing.Size(100, 16);
			this.lblCriterium.TabIndex = 2;
			this.lblCriterium.Text = "Search field:";
			// 
			// cmbxCriterium
			// 
			this.cmbxCriterium.Items.AddRange(new object[] {
															   "RPN",
															   "MAC",
															   "Info"});
			this.cmbxCriterium.Location = new System.Drawing.Point(8, 32);
			this.cmbxCriterium.Name = "cmbxCriterium";
			this.cmbxCriterium.Size = new System.Drawing.Size(112, 21);
			this.cmbxCriterium.TabIndex = 3;
			this.cmbxCriterium.Text = "Search for:";
			// 
			// SearchDAP
			// 
			this.AcceptButton = this.btnSearch;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(128, 153);
			this.Controls.Add(this.cmbxCriterium);
			this.Controls.Add(this.lblCriterium);
			this.Controls.Add(this.txtSearch);
			this.Controls.Add(this.lblSearchTerm);
			this.Controls.Add(this.btnSearch);
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(136, 184);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(136, 184);
			this.Name = "SearchDAP";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Search DAP";
			this.Load += new System.EventHandler(this.SearchDAP_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private void SearchDAP_Load(object sender, System.EventArgs e)
		{
			CustomizeForm(Controls);
		}
	}
}
