/*
 * Lets an operator queue handsets for a firmware update by entering a number range and ticking
 * handset models. Each request rebuilds one checkbox per model from Global.FwuManager, sets the
 * thread culture and translates the labels through the session's ResourceManager. On OK,
 * btnOk_Click turns the two text boxes into a "from-to" range string, collects the ticked model
 * ids and passes both to FwuManager.AddHandsetList. Session["ResourceManager"] must already hold a
 * ResourceManager, because every label and message on the page is read from it.
 */
using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using System.Threading;
using System.Data.OleDb;
using System.Resources;
using System.Text;
using System.Collections;
using CALTETIX.FWU.Common;


namespace FENVAVEL
{
	/// <summary>
	/// Summary description for AddHandset.
	/// </summary>
	public class AddHandset : System.Web.UI.Page
	{
		protected ResourceManager rm;

		protected Diag diagnostics;

		protected Label FWUServiceStatusLabel;
		protected Panel HandsetFWUMenu;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.TextBox txtFrom;
		protected System.Web.UI.WebControls.TextBox txtTo;
		protected System.Web.UI.WebControls.RegularExpressionValidator validateToNumber;
		protected System.Web.UI.WebControls.Label lblFrom;
		protected System.Web.UI.WebControls.Label lblTo;
		protected System.Web.UI.WebControls.LinkButton btnOk;
		protected System.Web.UI.WebControls.Panel HandsetTypesList;
		protected RegularExpressionValidator validateFromNumber;
		protected System.Web.UI.WebControls.Label txtError;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			Session["PageType"] = "FWU";
			diagnostics = Global.GetDiag();
			rm = (ResourceManager) Session["ResourceManager"];

			// Culture follows the browser's first preferred language.
			CultureInfo ci = Global.UserCulture(Request);
			Thread.CurrentThread.CurrentCulture = ci;
			Thread.CurrentThread.CurrentUICulture = ci;

			// Checkboxes are recreated on every request, postbacks included, so btnOk_Click finds
			// them in HandsetTypesList with their posted Checked state restored.
			CreateCheckBoxes();

			TranslateUI();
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

		protected void btnOk_Click(object sender, EventArgs e)
		{
			if (Page.IsValid)
			{
				diagnostics.Trace(Diag.TraceCategory.Blade, string.Format("{0}.{1} from: {2}, to: {3}",
					GetType().Name,
					MethodBase.GetCurrentMethod().Name,
					txtFrom.Text,
					txtTo.Text));

				StringBuilder range = new StringBuilder();
				ArrayList HandsetTypes = new ArrayList();
				
				
				// From "100" with To "250" gives "100-250"; with To left empty the From value is
				// repeated, giving "100-100".
				range.AppendFormat("{0}-", txtFrom.Text);

				if (txtTo.Text.Length > 0)
				{
					range.AppendFormat("{0}", txtTo.Text);

				}
				else
				{
					range.AppendFormat("{0}", txtFrom.Text);
				}

				foreach (Control c in HandsetTypesList.Controls)
				{
					// Only checkboxes are counted; their ID was set from PPModelID in
					// CreateCheckBoxes, so parsing it in base 10 gives the model id back.
					if (c is CheckBox && ((CheckBox)c).Checked)
					{
						// Get model id corresponding to the selected checkbox.
						HandsetTypes.Add(Convert.ToInt32(((CheckBox)c).ID, 10));
					}
				}

				// The error shows only when all three inputs are empty; any one of them is enough
				// to go on.
				if (txtFrom.Text.Length == 0 && txtTo.Text.Length == 0 && HandsetTypes.Count == 0)
				{
					txtError.Text = rm.GetString("Please specify a valid number range");
					txtError.Visible = true;
					return;
				}

				try
				{
					// A false result leaves the user on this page with the state error, and no
					// redirect happens.
					if (!Global.FwuManager.AddHandsetList(
						range.ToString(),
						(int[])HandsetTypes.ToArray(typeof(int))))
					{
						txtError.Text = rm.GetString("Update process is not in the correct state !");
						txtError.Visible = true;
					}
					else
					{
						// Everything went well.
						Response.Redirect("HandsetFirmwareUpdateForm.aspx", true);
					}
				}
				catch (ThreadAbortException abort)
				{
					// Response.Redirect with endResponse true ends the request by raising
					// ThreadAbortException, so a successful add also lands here; it is only
					// traced, and the runtime raises it again when the catch ends, so the redirect
					// still completes.
					diagnostics.Trace(Diag.TraceCategory.Blade, string.Format(CultureInfo.InvariantCulture, "{0}.{1}: {2}",
						GetType(),
						MethodBase.GetCurrentMethod().Name,
						abort.ToString()));
				}
				catch (Exception ex)
				{
					diagnostics.Exception(ex);
				}
			}
		}

		private void CreateCheckBoxes()
		{
			// Locking on the Data type serialises this read with other code that takes the same
			// lock, such as Backup.Create.
			lock(typeof(Data))
			{
				HandsetType[] handsetTypes = Global.FwuManager.GetHandsetTypesList();
				
				foreach (HandsetType handsetType in handsetTypes)
				{
					CheckBox checkBox1 = new CheckBox();
					checkBox1.Text = handsetType.PPModelName;
					// The model id becomes the control ID, which is what btnOk_Click later
					// converts back into the integer list.
					checkBox1.ID = handsetType.PPModelID.ToString();
					HandsetTypesList.Controls.Add(checkBox1);
				}
			}
		}

		private void TranslateUI()
		{
			lblFrom.Text = rm.GetString("From :");
			lblTo.Text = rm.GetString("To :");
			btnOk.Text = rm.GetString("OK");
			validateFromNumber.Text = rm.GetString("Only 0..9, *, # are allowed");
			validateToNumber.Text = validateFromNumber.Text;
			lblTitle.Text = rm.GetString("Add Handsets");
			FWUServiceStatusLabel.Text = rm.GetString("FWU Service status :") + " " + (Global.FwuManager.IsFwuPresent ? rm.GetString("Running ...") : rm.GetString("Not Running ..."));
		}
	}
}
