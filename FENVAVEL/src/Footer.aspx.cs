namespace FENVAVEL
{
	using System;
	using System.ComponentModel;
	using System.Resources;
	using System.Globalization;
	using System.Data;


	public class Footer : System.Web.UI.Page
	{
		protected ResourceManager m_rm;
		protected System.Web.UI.WebControls.Label lblCopyright;
		protected System.Web.UI.WebControls.Label zentevikLbl;
	
		protected void Page_Load(object sender, System.EventArgs e)
		{
			m_rm = (ResourceManager)Session["ResourceManager"];
			CultureInfo ci = Global.UserCulture(Request);
			System.Threading.Thread.CurrentThread.CurrentCulture = ci;
			System.Threading.Thread.CurrentThread.CurrentUICulture = ci;

			RefreshNames();

			TranslateUI();
		}

		private void TranslateUI()
		{
			lblCopyright.ToolTip = string.Format(CultureInfo.InvariantCulture, m_rm.GetString(
				"© 2002-{0} CALTETIX Zentevik Unified Solutions B.V. All rights reserved."), DateTime.Today.Year);
			lblCopyright.Text = "&copy; 2002-" + DateTime.Today.Year.ToString();
		}


		private void RefreshNames()
		{
			IniFile ini = new IniFile(IniFile.DefaultIniFileLocation);
			// The fallback name is used when the ini file has no OEM name entry.
			zentevikLbl.Text = ini.ReadString(IniFile.INISection.OEM.ToString(), IniFile.INIKey.NAME.ToString(), "Northwind Telephony");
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
