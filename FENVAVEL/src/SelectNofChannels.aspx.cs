using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Globalization;
using System.Threading;

namespace FENVAVEL
{
	/// <summary>
	/// Dialog for choosing the number of channels; the list is filled from the shared dataset.
	/// </summary>
	public class SelectNofChannels : System.Web.UI.Page
	{
		protected System.Resources.ResourceManager m_rm;
		protected System.Web.UI.WebControls.DropDownList lstNofChannels;
		protected System.Web.UI.WebControls.Label	 m_lblSelNrOfChannels;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnCancel;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnOK;
		protected System.Web.UI.HtmlControls.HtmlGenericControl m_htmlTitle;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected DectDataSet dectDataSet1;

		protected void Page_Load(object sender, System.EventArgs e)
		{			
			// The list is bound only on the first load; on postback, view state keeps the items
			// and the user's selection.
			if(this.IsPostBack== false)
			{
				#region ThreadSafe Data
				lock(typeof(Data))
				{				
					#region Language
					m_rm = (ResourceManager)Session["ResourceManager"];

					// Takes the browser's first preferred language.
					CultureInfo ci = Global.UserCulture(Request);

					Thread.CurrentThread.CurrentCulture = ci;
					Thread.CurrentThread.CurrentUICulture = ci;	
					#endregion

					dectDataSet1 = Data.Instance().GetDataSet();
				}
				#endregion

				this.lstNofChannels.DataSource = dectDataSet1;
				this.lstNofChannels.DataMember = "NofChannels";
				this.lstNofChannels.DataTextField = "NumberOfChannels";
				this.lstNofChannels.DataBind();
				// Preselects the fourth entry, which requires the NofChannels table to have at
				// least four rows, or setting the index throws.
				lstNofChannels.SelectedIndex = 3;
			}

			// Runs on every request because m_rm must come from the session. On postbacks m_rm is
			// loaded here, since the block above runs only on the first load.
			m_rm = (ResourceManager)Session["ResourceManager"];
			TranslateUI();			
		}


		
		#region Private Functions
		private void TranslateUI()
		{
			m_lblSelNrOfChannels.Text = m_rm.GetString("Select number of channels");
			this.btnOK.Value = m_rm.GetString("OK");
			this.btnCancel.Value = m_rm.GetString("Cancel");
			this.m_htmlTitle.InnerText =m_rm.GetString("Set number of channels");
		}
		#endregion	

		#region Web Form Designer generated code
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
			this.dectDataSet1 = new FENVAVEL.DectDataSet();
			((System.ComponentModel.ISupportInitialize)(this.dectDataSet1)).BeginInit();
			this.dectDataSet1.DataSetName = "DectDataSet";
			this.dectDataSet1.Locale = new System.Globalization.CultureInfo("en-US");
			((System.ComponentModel.ISupportInitialize)(this.dectDataSet1)).EndInit();

		}
		#endregion
	}
}
