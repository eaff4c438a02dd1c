/*
 * Serves downloads chosen by the raw query string. Three keywords hand the response to download
 * methods on Data. A name containing "zip.enc" is streamed from the Temp folder only if it
 * resolves to a file inside that folder.
 */
using System;
using System.IO;
using System.Globalization;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace FENVAVEL
{
	/// <summary>
	/// Summary description for ShowFileForm.
	/// </summary>
	public class ShowFileForm : System.Web.UI.Page
	{
		protected override void OnInit(EventArgs e)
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

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (Request.Url != null && Request.Url.Query.Length > 0)
			{
				// Substring(1) drops the leading "?", and the keywords match in any case, so
				// "?History" selects the history download. Each match returns before the archive
				// check.
				switch(Request.Url.Query.Substring(1).ToLower(CultureInfo.InvariantCulture))
				{
					case "cluster":
						Data.Instance().DownloadVisadmClusterFile(Response,Request);
						return;
					case "history":
						Data.Instance().DownloadHistoryFile(Response,Request);
						return;
                    case "pingerror":
                        Data.Instance().DownloadPingErrorFile(Response, Request);
						return;
				}

				// Unlike the keywords, this substring test is case-sensitive.
				if(Request.Url.Query.Substring(1).Contains("zip.enc"))
				{
					string archiveFolder = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Temp"));
					// GetFullPath resolves any ".." segments before the check below.
					string archivePath = Path.GetFullPath(Path.Combine(archiveFolder, Request.Url.Query.Substring(1)));
					// Adding the separator makes a sibling folder such as "TempOld" fail the
					// prefix test. A query like "..\x.zip.enc" resolves outside Temp, so nothing
					// is sent.
					string folderPrefix = archiveFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
					if (archivePath.StartsWith(folderPrefix, StringComparison.OrdinalIgnoreCase))
					{
						Response.ContentType = "binary/octet-stream";
						Response.AddHeader("Content-Disposition", "attachment; filename=" + Path.GetFileName(archivePath));
						Response.TransmitFile(archivePath);
					}
				}
			}
		}
	}
}
