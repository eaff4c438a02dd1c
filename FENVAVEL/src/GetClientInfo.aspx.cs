using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;

namespace FENVAVEL
{
	/// <summary>
	/// To be executed first
	/// </summary>
	public class GetClientInfo : System.Web.UI.Page
	{
		protected Diag m_Diag;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Must be set before the redirect so the abort can be traced.
			m_Diag = FENVAVEL.Global.GetDiag();
			if (Request.QueryString["res"] != null)
			{
				Session["ClientResolution"] = Request.QueryString["res"].ToString();
				// Evaluated after ClientResolution is stored, because PageNrRows reads it from the
				// session.
				Session["DataGrid_PageSize"] = this.PageNrRows;
				try
				{
					// The redirect ends the response by throwing ThreadAbortException, which is
					// expected here and only traced.
					Response.Redirect("Default.aspx");
				}
				catch(System.Threading.ThreadAbortException ee)
				{
					m_Diag.Trace(Diag.TraceLevel.High, string.Format(CultureInfo.InvariantCulture, "{0}.{1}: {2}", this.GetType(), System.Reflection.MethodBase.GetCurrentMethod().Name, ee.ToString())   );
				}
			}
		}

		public int PageNrRows
		{
			get
			{
				// Takes 300 pixels off the screen height for other windows and allows 19 pixels
				// per row, e.g. 1024 gives ceil(724/19) = 39 rows. A non-numeric res value throws.
				return (int)System.Math.Ceiling((double.Parse(Session["ClientResolution"].ToString(), CultureInfo.InvariantCulture)-300/*the opened windows need also space*/)/19);
			}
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
