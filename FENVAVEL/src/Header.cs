/*
 * Builds the page header title from the product name in the ini file, plus a status suffix chosen
 * from the DDS service state, the GPS frequency setting and the ping error flag. Ping and GPS
 * problems also raise alarm notifications. Page_Load sets the culture, resource manager and
 * refresh interval before it calls TranslateUI, which needs rm to be loaded already. A static last
 * error lets each request notice when the status has changed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Resources;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;

namespace FENVAVEL
{
	/// <summary>
	/// Summary description for Header.
	/// </summary>
	public class Header : System.Web.UI.Page
	{
		protected Diag							diag;
		protected System.Resources.ResourceManager rm;
		protected System.Web.UI.WebControls.Label m_lblTitle;
		protected System.Web.UI.HtmlControls.HtmlInputHidden txtHiddenRefreshInterval;
		protected System.Web.UI.WebControls.Image Image1;

		private enum ErrorCodes
		{
			DdsNotRunning,
			GpsAbsent,
			PingError,
			NoError
		};

		/// <summary>
		/// Static, so one value is shared by every Header request in the application; TranslateUI
		/// compares against it to detect a change of status between page loads.
		/// </summary>
		private static ErrorCodes lastError = ErrorCodes.NoError;

		/// <summary>
		/// Update getus of lbTitle if needed
		/// </summary>
		public void TranslateUI()
		{
			ErrorCodes oldError = lastError;
			string title = GetTitleFromIni();
			if (!Protocol.Instance().DDSIsRunning)
			{
				lastError = ErrorCodes.DdsNotRunning;
				m_lblTitle.Text = General.Format("{0}  -  <span style='color:#FF9966'>{1}</span>", title, rm.GetString("DDS service is not running"));
			}
			else
			{
				// NotDefined, Europe and Usa count as a valid GPS setting and lead to the ping
				// check; any other value is reported as GPS absent.
				switch ((Global.Frequencies)Data.Instance().GpsFrequency)
				{
					case Global.Frequencies.NotDefined:
					case Global.Frequencies.Europe:
					case Global.Frequencies.Usa:
						if (!Data.Instance().PingError)
						{
							lastError = ErrorCodes.NoError;
							m_lblTitle.Text = General.Format("{0}  -  {1}", title, Data.Instance().GetSystemName());
						}
						else
						{
							lastError = ErrorCodes.PingError;
							m_lblTitle.Text = General.Format("{0}  -  <span style='color:#FF9966'>{1}</span>", title, rm.GetString("Multicast problem(s) detected"));
							Global.SendAlarmNotification("Ping Failure", rm.GetString("Multicast problem(s) detected"), Global.AlarmEventIds.PingFailure);
						}
						break;
					default:
						lastError = ErrorCodes.GpsAbsent;
						m_lblTitle.Text = General.Format("{0}  -  <span style='color:#FF9966'>{1}</span>", title, rm.GetString("GPS absent"));
						Global.SendAlarmNotification(rm.GetString("GPS absent"), rm.GetString("GPS absent"), Global.AlarmEventIds.GpsAbsent);
						break;
				}
			}
			// A change of status, for example from PingError to NoError, flags the session so that
			// other pages can see something changed.
			if (oldError != lastError)
			{
				Session["AnyChanges"] = true;
			}
			// When the previous load saw the service stopped and it now runs, the time of the
			// restart is recorded.
			if (oldError == ErrorCodes.DdsNotRunning && Protocol.Instance().DDSIsRunning)
			{
				Global.DdsStartTime = DateTime.Now;
			}
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			diag = Global.GetDiag();
			rm = (ResourceManager)Session["ResourceManager"];

			// The first browser language sets the culture.
			System.Globalization.CultureInfo culture = Global.UserCulture(Request);
			System.Threading.Thread.CurrentThread.CurrentCulture		= culture;
			System.Threading.Thread.CurrentThread.CurrentUICulture	= culture;

			try
			{
				lock(typeof(Data))
				{
					// The cast throws if the session holds no RefreshInterval; the exception is
					// logged and the page still renders the title.
					this.txtHiddenRefreshInterval.Value		= ((int)Session["RefreshInterval"]).ToString();
				}
			}
			catch(Exception ex)
			{
				diag.Exception(ex);
			}

			// Reinitialisatoin of UI.
			TranslateUI();
		}

		private string GetTitleFromIni()
		{
			IniFile iniFile = new IniFile(IniFile.DefaultIniFileLocation);
			// The built-in product name is returned when the OEM section or PRODUCTNAME key is
			// missing from the file.
			string title = iniFile.ReadString(IniFile.INISection.OEM.ToString(), IniFile.INIKey.PRODUCTNAME.ToString(), "DAP Manager IPDECT ");

			return title;
		}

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
	}
}
