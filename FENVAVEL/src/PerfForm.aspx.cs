/*
 * Backs a page whose Page_Load does nothing, so it renders only its markup; ErrorForm redirects
 * here for a missing page.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace FENVAVEL
{
	/// <summary>
	/// Summary description for PerfForm.
	/// </summary>
	public class PerfForm : System.Web.UI.Page
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}
	}
}
