using System;
using System.ComponentModel;
using System.Resources;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;

namespace FENVAVEL
{
	public class HistoryForm : System.Web.UI.Page
	{

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The page writes nothing itself. The request and response go to
			// Data.DownloadHistoryFile, which produces the output.
			Data.Instance().DownloadHistoryFile(Response, Request);
		}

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

		}
		#endregion
	}
}
