/*
 * Lets a user move subscription numbers between a selection list and an export list and then
 * download an export of the chosen numbers. On the first request, Page_Load fills the selection
 * list from the shared dataset's subscription rows, filtered by system, status and park. After
 * that, both lists live in session as ArrayLists. Each button handler edits them and calls
 * bindlistboxs to sort, rebind and store them again. ASP.NET raises button events after Page_Load,
 * so handlers work on the lists Page_Load has just read from session. The OK command hands the
 * export list to SubscriptionManagement and starts a download whose kind depends on the removal
 * check box.
 */
namespace FENVAVEL
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Resources;
	using System.Globalization;
	using System.Data;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;

	/// <summary>
	/// FENVAVELWeb web form using a HTML based layout (non-DHTML) with HTML interaction
	/// </summary>
	public class ExportAnySubscriptionForm : System.Web.UI.Page
	{
		protected Diag m_Diag;
		protected SubscriptionManagement m_SubscriptionManagement;
		protected DectManagement m_DectManagement;
		/// <summary>
		/// Numbers shown in the selection list box. Page_Load replaces this reference with the
		/// ArrayList stored under the session key "ExportAnySubscriptionSelection", so edits go to
		/// the session's own object.
		/// </summary>
		protected ArrayList values = new ArrayList();
		/// <summary>
		/// Numbers shown in the export list box, stored under "ExportAnySubscriptionSelected". This
		/// is the list the OK command hands over for export.
		/// </summary>
		protected ArrayList selectedvalues = new ArrayList();
		protected ResourceManager m_rm;
		/// <summary>
		/// Created in InitializeComponent during OnInit, so it already exists when Page_Load sets
		/// its Table.
		/// </summary>
		protected DataView m_SubscriptionView;
		protected DectDataSet m_DectDataSet;
		protected System.Web.UI.HtmlControls.HtmlForm ExportForm;
		protected System.Web.UI.WebControls.ListBox lstExportSubscriptions;
		protected System.Web.UI.WebControls.Label m_lblTitle;
		protected System.Web.UI.WebControls.Panel m_MenuPanel;
		protected System.Web.UI.WebControls.Panel m_MainMenuPanel;
		protected System.Web.UI.WebControls.Label m_lblStatus; 
		protected System.Web.UI.WebControls.Label m_txtError;
		protected System.Web.UI.WebControls.Image m_imgExport;
		protected System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.WebControls.LinkButton m_cmdOK;
		protected System.Web.UI.WebControls.ListBox lstSelectSubscription;
		protected System.Web.UI.WebControls.Button btnSelect;
		protected System.Web.UI.WebControls.Button btnRemove;
		protected System.Web.UI.WebControls.Button btnSelectAll;	
		protected System.Web.UI.WebControls.Button btnRemoveAll;		
		protected System.Web.UI.WebControls.CheckBox chkDelete;
	
		protected System.Web.UI.WebControls.Label m_lblSelection;
		protected System.Web.UI.WebControls.Label m_lblExport;
	

		protected void Page_Load(object sender, System.EventArgs e)
		{
			string text = "ExportAnySubscriptionForm.Page_Load, IsPostBack:" + IsPostBack;			

			m_Diag = Global.GetDiag();
			m_Diag.Trace(( uint )Diag.DiagnoseLevel.ALL_FUNCTION_INOUT, text );

			// Session objects and the shared dataset are read while holding the lock on the Data
			// type object. This keeps the reads from interleaving with any other code that locks
			// the same object.
			lock (typeof(Data))
			{
				m_SubscriptionManagement = (SubscriptionManagement)Session["SubscriptionManagement"];
				m_DectManagement = (DectManagement)Session["DectManagement"];
				m_SubscriptionManagement.SetPrepareMode(false);
				m_rm = (ResourceManager)Session["ResourceManager"];
				// The first browser language sets both the format culture and the UI culture for
				// this request.
				CultureInfo ci = Global.UserCulture(Request);
				System.Threading.Thread.CurrentThread.CurrentCulture = ci;
				System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

				selectedvalues = (ArrayList)Session["ExportAnySubscriptionSelected"];
				values = (ArrayList)Session["ExportAnySubscriptionSelection"];

				// Only the first request builds the lists. Postbacks keep whatever the session
				// holds, so moves made with the buttons survive between requests.
				if(!IsPostBack)
				{
					m_DectDataSet = Data.Instance().GetDataSet();			
					m_SubscriptionView.Table = m_DectDataSet.Subscription;
					m_SubscriptionView.Sort = (string)Session["SortSubs"];
					// The park value is written in base 16 by Convert.ToString. For example, if
					// GetPari(1) returned 4660, the filter would end with Park = '1234'.
					m_SubscriptionView.RowFilter = "DectSystemID = '" + 1.ToString() + "' AND " + 
						"Status = '" + 4 + "'" + 
						" AND " + "Park = '" + Convert.ToString(m_DectManagement.GetPari(1),16)+"'";
				
					// An empty view still leads on to clearing and binding below, so the page
					// shows the message above two empty lists.
					if(m_SubscriptionView.Count == 0)
					{
						m_txtError.Text = m_rm.GetString("There are no subscribed multi-site handsets");		
						m_txtError.Visible = true;
					}
					// These Clear calls act on the ArrayLists taken from session. A fresh visit
					// therefore starts with every matching number in the selection list and
					// nothing in the export list.
					values.Clear();
					selectedvalues.Clear();

					foreach(DataRowView Subscription in m_SubscriptionView)							
					{
						values.Add(Subscription.Row["Number"].ToString());		
					}

					Session["ExportAnySubscriptionSelection"] = values;
					
					bindlistboxs();

				}
			} // lock

			// Runs on every request, postbacks included, after the thread cultures have been set
			// in the lock.
			TranslateUI();
			UpdateStatus();

		}

		/// <summary>
		/// Fills the status label from SubscriptionManagement, falling back to the selection prompt
		/// when the stored text translates to an empty string.
		/// </summary>
		public void UpdateStatus()
		{
				
			// On a first request the shared status text is reset, so the label shows the prompt.
			// On postbacks a status set by an earlier step is kept.
			if (!IsPostBack)
			{
				m_SubscriptionManagement.SetStatusText( String.Empty );                
			}

			m_lblStatus.Text = m_SubscriptionManagement.GetTranslatedStatusText( m_rm );
            if (m_lblStatus.Text.Length == 0)
             {
                 m_lblStatus.Text = m_rm.GetString( "Select the subscription numbers to export." );
             }
		}


		private void TranslateUI()
		{
			m_lblTitle.Text			= m_rm.GetString("Export Subscriptions");
			m_cmdOK.Text			= m_rm.GetString("OK");
			chkDelete.Text			= m_rm.GetString("Remove exported subscriptions from this DECT system");
			m_lblExport.Text		    = m_rm.GetString("Export List");
			m_lblSelection.Text	    = m_rm.GetString("Selection List");

			btnSelect.ToolTip		= m_rm.GetString("Move selected subscription to export list");
			btnSelectAll.ToolTip	= m_rm.GetString("Move all subscriptions to export list");
			btnRemove.ToolTip		= m_rm.GetString("Remove selected subscriptons from export list");
			btnRemoveAll.ToolTip	= m_rm.GetString("Remove all subscriptons from export list");
		}


		#region Web Form Designer generated code
		/// <summary>
		/// Designer wiring connects the OK link's Command event and creates the DataView. Without
		/// it, Page_Load would find m_SubscriptionView unset.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.m_SubscriptionView = new System.Data.DataView();
			((System.ComponentModel.ISupportInitialize)(this.m_SubscriptionView)).BeginInit();
			this.m_cmdOK.Command += new System.Web.UI.WebControls.CommandEventHandler(this.m_cmdOK_Command);
			((System.ComponentModel.ISupportInitialize)(this.m_SubscriptionView)).EndInit();

		}
		#endregion

		private void m_cmdOK_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			try 
			{
				// Tests the export list box's item count as restored on postback, not the session
				// list. An empty box ends in the catch below with this message as the error text.
				if (lstExportSubscriptions.Items.Count == 0)
				{
					throw new Exception("Please select one or more numbers");
				}
				// Copies the export list into a string array before clearing it. For example,
				// {"101","205"} becomes a string[2]. Because the list is then empty, the next
				// bindlistboxs shows an empty export list.
				Array ExportAnySubscriptions = Array.CreateInstance(typeof(string), selectedvalues.Count);
				selectedvalues.CopyTo(ExportAnySubscriptions, 0);
				selectedvalues.Clear();
				m_SubscriptionManagement.SetExportSubscriptions(ExportAnySubscriptions);

				// When removal is requested, the selection list stays as it is, so exported
				// numbers do not reappear. Otherwise the list is rebuilt from the dataset, with
				// the same filter as Page_Load, so every matching number returns to the selection
				// list.
				if (chkDelete.Checked)
				{      
					Session["FileToDownload"] = "ExportSubsFileAndRemove";
				}
				else
				{
					Session["FileToDownload"] = "ExportSubsFile";
					
					m_DectDataSet = Data.Instance().GetDataSet();			
					m_SubscriptionView.Table = m_DectDataSet.Subscription;
					m_SubscriptionView.Sort = (string)Session["SortSubs"];
					m_SubscriptionView.RowFilter = "DectSystemID = '" + 1.ToString() + "' AND " + 
						"Status = '" + 4 + "'"  + 
						" AND " + "Park = '" + Convert.ToString(m_DectManagement.GetPari(1),16)+"'";
					
					if(m_SubscriptionView.Count == 0)
					{
						m_txtError.Text = m_rm.GetString("There are no subscribed handsets");		
						m_txtError.Visible = true;
					}
					values.Clear();

					foreach(DataRowView Subscription in m_SubscriptionView)							
					{
						values.Add(Subscription.Row["Number"].ToString());		
						
					};
				}

				// Saves the updated lists to session before the download begins.
				bindlistboxs();
				// The download ends the response with a ThreadAbortException, which the catch lets pass.
				Data.Instance().DownLoadExport((string)Session["FileToDownload"], m_SubscriptionManagement, Response);
			}
			catch(Exception Exp) when (!(Exp is System.Threading.ThreadAbortException))
			{
				string exceptionText;

				m_Diag.Exception( Exp );

				// The exception message doubles as a resource key. When the lookup yields an empty
				// text, the raw message is shown instead.
				exceptionText = Exp.Message;

				// check if we can translate the message
				m_txtError.Text = m_rm.GetString( exceptionText );

				// apparently we couldn't
				if (m_txtError.Text.Length == 0)
				{
					m_txtError.Text = exceptionText;
				}     
				
				m_txtError.Visible = true;
			}   
		}
		
		/// <summary>
		/// Loops over the list box items, not the ArrayList, so removing from values inside the
		/// loop does not disturb the enumeration. ArrayList.Remove drops only the first matching
		/// entry.
		/// </summary>
		protected void btnSelect_Click(Object sender, EventArgs e)
		{
			// Add items that are selected to the export list
	
			foreach(ListItem li in lstSelectSubscription.Items)
			{
				if(li.Selected)
				{
					selectedvalues.Add(li.Text);
					values.Remove(li.Text);
				}
			}
			bindlistboxs();
		}
	
		/// <summary>
		/// Moves every item shown in the selection box, selected or not, using the same
		/// item-by-item transfer as btnSelect_Click.
		/// </summary>
		protected void btnSelectAll_Click(Object sender, EventArgs e)
		{
			// Add all items to the export list

			foreach(ListItem li in lstSelectSubscription.Items)
			{
				selectedvalues.Add(li.Text);
				values.Remove(li.Text);
			}
			bindlistboxs();
		}
	
		/// <summary>
		/// Mirror of btnSelect_Click: selected export items go back to the selection list.
		/// </summary>
		protected void btnRemove_Click(Object sender, EventArgs e)
		{
			// Remove any items that are selected from the export list
			foreach(ListItem li in lstExportSubscriptions.Items)
			{
				if(li.Selected)
				{                    
					values.Add(li.Text);
					selectedvalues.Remove(li.Text);
				}
			}
			bindlistboxs();
		}
	
		/// <summary>
		/// Returns every item shown in the export box to the selection list.
		/// </summary>
		protected void btnRemoveAll_Click(Object sender, EventArgs e)
		{
			// Remove all items from the export list
			foreach(ListItem li in lstExportSubscriptions.Items)
			{
				values.Add(li.Text);
				selectedvalues.Remove(li.Text);
				
			}
			bindlistboxs();
		}

		/// <summary>
		/// Sorts both lists, binds them to their boxes and writes them back to session; every list
		/// change ends here. ArrayList.Sort compares the strings in the current culture, not as
		/// numbers. For example, "9", "10" and "100" come out as "10", "100", "9".
		/// </summary>
		private void bindlistboxs()
		{
			values.Sort();

			lstSelectSubscription.DataSource = values;
			lstSelectSubscription.DataBind();

			selectedvalues.Sort();

			lstExportSubscriptions.DataSource = selectedvalues;
			lstExportSubscriptions.DataBind();

			Session["ExportAnySubscriptionSelection"] = values;
			Session["ExportAnySubscriptionSelected"] = selectedvalues; 
		}

	}
}
