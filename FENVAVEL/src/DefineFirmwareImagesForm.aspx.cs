/*
 * Lets a user choose a handset type, see the images the FWU service holds for it and the one
 * assigned, then assign, remove or upload an image. Page_Load sets the request's culture, fills
 * the handset type list on the first request only and shows that type's images. Each command
 * handler reads the selected type through SelectedModelID, calls the FWU manager, and turns its
 * true or false result into a translated status line. Assign and remove then call ShowFirmware
 * again so the lists match the service.
 */
using System;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using CALTETIX.FWU.Common;

namespace FENVAVEL
{
    /// <summary>
    /// The firmware images of each handset type: upload an image to the FWU service (it is assigned
    /// to the type once the service has it), assign one of the type's images, or remove one. Image
    /// files are named after their handset type and version, e.g. G355_v0157.bin.
    /// </summary>
    public class DefineFirmwareImagesForm : System.Web.UI.Page
    {
        /// <summary>
        /// Added to the selected list entry to form the file name passed to the FWU manager, so an
        /// entry G355_v0157 becomes G355_v0157.bin.
        /// </summary>
        private const string FirmwareExtension = ".bin";

        protected Diag m_Diag;
        protected ResourceManager m_rm;

        protected Label FWUServiceStatusLabel;
        protected Panel HandsetFWUMenu;
        protected Label lblTitle;
        protected Label lblHandsetType;
        protected DropDownList ddlHandsetTypes;
        protected Label lblAssignedFirmware;
        protected Label lblFirmwareFiles;
        protected DropDownList ddlFirmwareFiles;
        protected LinkButton cmdAssign;
        protected LinkButton cmdRemove;
        protected Label lblUpload;
        protected HtmlInputFile fileFirmware;
        protected LinkButton cmdUpload;
        protected Label m_lblStatus;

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
            this.ddlHandsetTypes.SelectedIndexChanged += new EventHandler(this.ddlHandsetTypes_SelectedIndexChanged);
            this.cmdAssign.Command += new CommandEventHandler(this.cmdAssign_Command);
            this.cmdRemove.Command += new CommandEventHandler(this.cmdRemove_Command);
            this.cmdUpload.Command += new CommandEventHandler(this.cmdUpload_Command);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            m_Diag = Global.GetDiag();
            // TranslateUI and every status message read their texts through this session value.
            m_rm = (ResourceManager)Session["ResourceManager"];
            // Both cultures are set on each request, so number formatting and resource lookups
            // follow the user's culture for this request.
            CultureInfo culture = Global.UserCulture(Request);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // The first run (configuration, then firmware images) ends here.
            Session[Global.FWU_FIRST_RUN] = false;

            // On a postback the list and its selection come back from view state, so adding the
            // items again would duplicate them and lose the selection.
            if (!IsPostBack)
            {
                foreach (HandsetType handsetType in Global.FwuManager.GetHandsetTypesList())
                {
                    // The value is the model ID as invariant text, which SelectedModelID parses
                    // back the same way whatever the user's culture.
                    ddlHandsetTypes.Items.Add(new ListItem(handsetType.PPModelName, handsetType.PPModelID.ToString(CultureInfo.InvariantCulture)));
                }
                ShowFirmware();
            }
            // Runs on every request, so the FWU service status is read again each time the page is
            // shown.
            TranslateUI();
        }

        private void TranslateUI()
        {
            lblTitle.Text = m_rm.GetString("Firmware Images");
            FWUServiceStatusLabel.Text = m_rm.GetString("FWU Service status :") + " " + (Global.FwuManager.IsFwuPresent ? m_rm.GetString("Running ...") : m_rm.GetString("Not Running ..."));
            lblHandsetType.Text = m_rm.GetString("Handset type :");
            lblFirmwareFiles.Text = m_rm.GetString("Firmware images :");
            cmdAssign.Text = m_rm.GetString("Assign");
            cmdRemove.Text = m_rm.GetString("Remove");
            lblUpload.Text = m_rm.GetString("New firmware image :");
            cmdUpload.Text = m_rm.GetString("Upload");
        }

        private int SelectedModelID
        {
            // An empty list gives an empty SelectedValue, which does not parse as a number, so
            // ShowFirmware checks the list before reading this.
            get { return Convert.ToInt32(ddlHandsetTypes.SelectedValue, CultureInfo.InvariantCulture); }
        }

        /// <summary>The assigned image and the images the FWU service holds for the selected handset type.</summary>
        private void ShowFirmware()
        {
            // Cleared before the early return, so a page without handset types shows no stale
            // images or assignment.
            ddlFirmwareFiles.Items.Clear();
            lblAssignedFirmware.Text = string.Empty;
            if (ddlHandsetTypes.Items.Count == 0)
                return;

            string[] files = Global.FwuManager.GetFirmwareFileList(SelectedModelID);
            // A null result from the manager is shown as an empty list.
            if (files != null)
            {
                foreach (string file in files)
                {
                    ddlFirmwareFiles.Items.Add(file);
                }
            }

            // Stays as the translated "None" when no association belongs to the selected type.
            string assigned = m_rm.GetString("None");
            FirmwareHandsetAssociation[] associations = Global.FwuManager.GetFirmwareHandsetAssociation();
            if (associations != null)
            {
                foreach (FirmwareHandsetAssociation association in associations)
                {
                    // Associations are keyed by handset type, so each is mapped back to a model ID
                    // to compare with the selection; entries with no file are skipped, and when
                    // several match the last one wins.
                    if (Global.FwuManager.FindHandsetModelIDByType(association.handsetType) == SelectedModelID &&
                        !string.IsNullOrEmpty(association.firmwareFile))
                    {
                        assigned = association.firmwareFile;
                    }
                }
            }
            lblAssignedFirmware.Text = Translation.Translate(m_rm, "Assigned firmware : {0}", assigned);
        }

        private void ddlHandsetTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_lblStatus.Text = string.Empty;
            ShowFirmware();
        }

        private void cmdAssign_Command(object sender, CommandEventArgs e)
        {
            if (ddlFirmwareFiles.SelectedItem == null)
            {
                m_lblStatus.Text = m_rm.GetString("Please select a firmware image");
                return;
            }
            FirmwareHandsetAssociation association;
            association.firmwareFile = ddlFirmwareFiles.SelectedValue + FirmwareExtension;
            // The manager gives the handset type of the selected model, cast here to the enum the
            // association holds.
            association.handsetType = (HandsetTypes)Global.FwuManager.FindHandsetTypeByModelID(SelectedModelID);
            // The manager's result chooses which resource key is translated for the status.
            m_lblStatus.Text = m_rm.GetString(Global.FwuManager.SetFirmwareHandsetAssociation(association) ?
                "The firmware image is assigned" : "Assigning the firmware image failed");
            // Shown again so the assigned-firmware label reflects the new association.
            ShowFirmware();
        }

        private void cmdRemove_Command(object sender, CommandEventArgs e)
        {
            if (ddlFirmwareFiles.SelectedItem == null)
            {
                m_lblStatus.Text = m_rm.GetString("Please select a firmware image");
                return;
            }
            // Removing needs the handset type as well as the file name.
            HandsetTypes handsetType = (HandsetTypes)Global.FwuManager.FindHandsetTypeByModelID(SelectedModelID);
            m_lblStatus.Text = m_rm.GetString(Global.FwuManager.RemoveFirmwareFile(ddlFirmwareFiles.SelectedValue + FirmwareExtension, handsetType) ?
                "The firmware image is removed" : "Removing the firmware image failed");
            ShowFirmware();
        }

        /// <summary>
        /// The image is saved in the Temp folder and queued; the FWU manager sends it to the service at
        /// its next refresh, assigns it to the handset type and deletes the copy.
        /// </summary>
        private void cmdUpload_Command(object sender, CommandEventArgs e)
        {
            HttpPostedFile posted = fileFirmware.PostedFile;
            // A missing file field and an empty upload both stop here before anything is saved.
            if (posted == null || posted.ContentLength == 0)
            {
                m_lblStatus.Text = m_rm.GetString("Please select a firmware image file");
                return;
            }
            // Only a name of the type's images (as GetFirmwareFileList lists them) can be assigned later.
            string fileName = Path.GetFileName(posted.FileName);
            // The selected type's display text is escaped and must start the name, then _v and
            // digits; with type G355 this accepts g355_v0157.bin and G355_v0157_beta.bin in any
            // letter case, but not G355-0157.bin.
            if (!Regex.IsMatch(fileName, "^" + Regex.Escape(ddlHandsetTypes.SelectedItem.Text) + @"_v\d+.*\.bin$", RegexOptions.IgnoreCase))
            {
                m_lblStatus.Text = Translation.Translate(m_rm, "The name of a {0} firmware image is {0}_v(version).bin", ddlHandsetTypes.SelectedItem.Text);
                return;
            }
            // Temp is mapped to a physical folder of the web application, and the uploaded file
            // keeps its checked name there.
            string path = Path.Combine(Server.MapPath("Temp"), fileName);
            posted.SaveAs(path);
            m_Diag.Event("Firmware image " + fileName + " uploaded for model " + SelectedModelID);
            // The file name fills the {0} of whichever message the send result selects.
            m_lblStatus.Text = Translation.Translate(m_rm, Global.FwuManager.SendFirmwareFile(path, SelectedModelID) ?
                "The firmware image {0} is sent to the FWU Service" : "Sending the firmware image {0} failed", fileName);
        }
    }
}
