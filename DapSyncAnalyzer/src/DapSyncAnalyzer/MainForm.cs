/*
 * Runs the analyzer's main window. Main checks permissions and command-line options, then starts
 * one of three constructors, which may load a visibility file and then a location file.
 * OpenVisibilityFile replaces the shared building, draws its Cluster into trvHierarchy and unlocks
 * the menus. LoadLocationFile fills the same building's geometry and opens a LocationForm over it.
 * Tree node Tags hold an index into building.Cluster.DapArray, with -1 for the building node, and
 * selection from the tree, Find, best master, LocationForm and TrackingForm all meets through that
 * index. SetMenuState groups the enabling of menu items, context items and buttons for each load
 * or view state.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Security;
using System.Security.Principal;
using System.Security.Permissions;
using Microsoft.Win32;
using IPDect.CommonLibrary;
using DapSyncTree;
using LocationBuilder;

namespace DapSyncAnalyzer
{
    /// <summary>
    /// Main form for DAP Sync Analyzer application
    /// </summary>
    public class MainForm : MyForm
    {
        /// <summary>States of the Menu</summary>
        private enum MenuState
        { 
            /// <summary>Visibility File Loaded</summary>
            VisibilityFileLoaded, 
            /// <summary>No visivility file Loaded</summary>
            NoVisibilityFileLoaded, 
            /// <summary>Location file Loaded</summary>
            LocationFileLoaded, 
            /// <summary>No location file loaded</summary>
            NoLocationFileLoaded, 
            /// <summary>View problems</summary>
            ViewProblems, 
            /// <summary>View synchronization</summary>
            ViewSynchronization, 
            /// <summary>Compare mode</summary>
            CompareMode
        };
        /// <summary>
        /// Cluster tree; each node's Tag is an int index into building.Cluster.DapArray, and -1
        /// marks the building node, as the handlers below test.
        /// </summary>
        private TreeViewDSA   trvHierarchy;
        /// <summary>TextBox for visibility information</summary>
        public TextBox txtVisibility;
        /// <summary>TextBox for DAP information</summary>
        public TextBox txtDAPInfo;
        /// <summary>TextBox for building information</summary>
        public TextBox txtBuildingInfo;
        /// <summary>
        /// btnLoadLocation reuses menuLocation_Click and btnSettings reuses menuSettings_Click, so
        /// the buttons and menu items behave the same.
        /// </summary>
        private Button  btnLoadLocation;
        private Button  btnViewLocation;
        private Button  btnSettings;
        private Button  btnFind;
        /// <summary>
        /// Owns the main menu and the tree image list, which Dispose releases.
        /// </summary>
        private System.ComponentModel.IContainer  components;
        /// <summary>
        /// Replaced by a new Building on every visibility load; the location file later adds its
        /// geometry to this same object, and LocationForm is built over it.
        /// </summary>
        private Building  building;
        /// <summary>
        /// Location window; null until a location file or the two-argument constructor creates it,
        /// and closed and disposed before each reload.
        /// </summary>
        private LocationForm  lf;
        /// <summary>
        /// Tracking window, created on first use and reused afterwards.
        /// </summary>
        private TrackingForm  tf;
        private ImageList     ilTree;
        private MenuItem  menuFile;
            private MenuItem  menuOpen;
            private MenuItem  menuCompare;
            private MenuItem  menuSave;
            private MenuItem  menuItem5;
            private MenuItem  menuPrint;
            private MenuItem  menuItem6;
            private MenuItem  menuExit;
        private MenuItem  menuView;
            private MenuItem  menuLocation;
            private MenuItem  menuItem10;
            private MenuItem  menuProblems;
            private MenuItem  menuSynchronization;
            private MenuItem  menuBestMaster;
            private MenuItem  menuNewMaster;
            private MenuItem  menuItem2;
            private MenuItem  menuExpandAll;
            private MenuItem  menuCollapseAll;
            private MenuItem  menuItem13;
            private MenuItem  menuSettings;
        private MenuItem  menuTools;
            private MenuItem  menuTrackHandset;
        private MenuItem  menuHelp;
            private MenuItem  menuReadMe;
            private MenuItem  menuAbout;
        private MainMenu  mainMenu;
        private string    currentFolder = string.Empty;
        private MenuItem  menuItem20;
        private MenuItem  menuItem23;
        private MenuItem  menuItem7;
        /// <summary>
        /// Shared by Open, Compare and Location; each sets its own title and filter before showing
        /// it, while InitialDirectory and FileName carry over between uses.
        /// </summary>
        private OpenFileDialog mainOpenFileDialog;
        /// <summary>
        /// Tree context menu whose items mirror the View menu and use the same click handlers, so
        /// SetMenuState enables both sets together.
        /// </summary>
        private ContextMenu mainContext;
        private MenuItem contextProblems;
        private MenuItem contextSynchronization;
        private MenuItem contextNewMaster;
        private MenuItem contextBestMaster;
        private MenuItem contextExpandAll;
        private MenuItem contextCollapseAll;

        /// <summary>
        /// Create default instance of MainForm
        /// </summary>
        public MainForm()
        {
            // Must run first: every loader below writes to controls and menu items created here.
            InitializeComponent();
        }

        /// <summary>
        /// Create instance of MainForm, and open Visibility file from CommandLine
        /// </summary>
        /// <param name="cmdVisibilityFile">File path of Visibility file from CommandLine</param>
        public MainForm(string cmdVisibilityFile) : this()
        {
            // Chained after this(), so the controls exist; a failed load shows a message and
            // leaves the menus in the no-file state.
            OpenVisibilityFile(cmdVisibilityFile);
        }

        /// <summary>
        /// Create instance of MainForm, and open Visibility and Location file from CommandLine
        /// </summary>
        /// <param name="cmdVisibilityFile">File path of Visibility file from CommandLine</param>
        /// <param name="cmdLocationFile">File path of Location file from CommandLine</param>
        public MainForm(string cmdVisibilityFile, string cmdLocationFile) : this(cmdVisibilityFile)
        {
            // lf is always null in a new instance, so this branch does not run here.
            if (lf != null)
            {
                lf.Close();
                lf.Dispose();
            }

            // Built over the building from the visibility load; LoadLocationFile then closes and
            // rebuilds it once the file is read.
            lf = new LocationForm(building);
            lf.SelectedDapChanged += new EventHandler(LocationForm_SelectedDAPChanged);

            // LoadLocationFile catches IOException itself, so this handler covers only what
            // escapes from it.
            try
            {
                LoadLocationFile(cmdLocationFile);
            }
            catch (System.IO.IOException ex)
            {
                MessageBox.Show(ex.Message, "Error while reading location file");
            }
        }

        /// <summary>
        /// Implement Dispose() to finalize resources
        /// </summary>
        /// <param name="disposing">True if deep/full dispose</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the controls added to Controls are
            // released by the base class.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

         /// <summary>
        /// Implement InitializeComponent() to design MainForm
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.components = new System.ComponentModel.Container();
            this.mainMenu = new MainMenu(this.components);
            this.trvHierarchy = new TreeViewDSA();
            this.txtDAPInfo = new System.Windows.Forms.TextBox();
            this.txtBuildingInfo = new System.Windows.Forms.TextBox();
            this.btnLoadLocation = new System.Windows.Forms.Button();
            this.btnViewLocation = new System.Windows.Forms.Button();
            this.btnSettings = new System.Windows.Forms.Button();
            this.ilTree = new System.Windows.Forms.ImageList(this.components);
            this.mainContext = new System.Windows.Forms.ContextMenu();
            this.contextProblems = new System.Windows.Forms.MenuItem();
            this.contextSynchronization = new System.Windows.Forms.MenuItem();
            this.menuItem20 = new System.Windows.Forms.MenuItem();
            this.contextNewMaster = new System.Windows.Forms.MenuItem();
            this.contextBestMaster = new System.Windows.Forms.MenuItem();
            this.menuItem23 = new System.Windows.Forms.MenuItem();
            this.contextExpandAll = new System.Windows.Forms.MenuItem();
            this.contextCollapseAll = new System.Windows.Forms.MenuItem();
            this.menuFile = new System.Windows.Forms.MenuItem();
            this.menuOpen = new System.Windows.Forms.MenuItem();
            this.menuCompare = new System.Windows.Forms.MenuItem();
            this.menuSave = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuPrint = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuExit = new System.Windows.Forms.MenuItem();
            this.menuView = new System.Windows.Forms.MenuItem();
            this.menuProblems = new System.Windows.Forms.MenuItem();
            this.menuSynchronization = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuNewMaster = new System.Windows.Forms.MenuItem();
            this.menuBestMaster = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuExpandAll = new System.Windows.Forms.MenuItem();
            this.menuCollapseAll = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuLocation = new System.Windows.Forms.MenuItem();
            this.menuItem13 = new System.Windows.Forms.MenuItem();
            this.menuSettings = new System.Windows.Forms.MenuItem();
            this.menuTools = new System.Windows.Forms.MenuItem();
            this.menuTrackHandset = new System.Windows.Forms.MenuItem();
            this.menuHelp = new System.Windows.Forms.MenuItem();
            this.menuReadMe = new System.Windows.Forms.MenuItem();
            this.menuAbout = new System.Windows.Forms.MenuItem();
            this.mainOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.txtVisibility = new System.Windows.Forms.TextBox();
            this.btnFind = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // trvHierarchy
            // 
            this.trvHierarchy.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trvHierarchy.ImageIndex = 0;
            this.trvHierarchy.ImageList = this.ilTree;
            this.trvHierarchy.Location = new System.Drawing.Point(8, 8);
            this.trvHierarchy.Name = "trvHierarchy";
            this.trvHierarchy.SelectedImageIndex = 0;
            this.trvHierarchy.Size = new System.Drawing.Size(392, 208);
            this.trvHierarchy.TabIndex = 0;
            this.trvHierarchy.MouseUp += new System.Windows.Forms.MouseEventHandler(this.trvHierarchy_MouseUp);
            this.trvHierarchy.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.trvHierarchy_AfterSelect);
            this.trvHierarchy.KeyUp += new System.Windows.Forms.KeyEventHandler(this.trvHierarchy_KeyUp);
            // 
            // txtDAPInfo
            // 
            this.txtDAPInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDAPInfo.CausesValidation = false;
            this.txtDAPInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.txtDAPInfo.Location = new System.Drawing.Point(232, 344);
            this.txtDAPInfo.Multiline = true;
            this.txtDAPInfo.Name = "txtDAPInfo";
            this.txtDAPInfo.ReadOnly = true;
            this.txtDAPInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDAPInfo.Size = new System.Drawing.Size(168, 112);
            this.txtDAPInfo.TabIndex = 7;
            this.txtDAPInfo.TabStop = false;
            // 
            // txtBuildingInfo
            // 
            this.txtBuildingInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.txtBuildingInfo.CausesValidation = false;
            this.txtBuildingInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.txtBuildingInfo.Location = new System.Drawing.Point(232, 224);
            this.txtBuildingInfo.Multiline = true;
            this.txtBuildingInfo.Name = "txtBuildingInfo";
            this.txtBuildingInfo.ReadOnly = true;
            this.txtBuildingInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtBuildingInfo.Size = new System.Drawing.Size(168, 111);
            this.txtBuildingInfo.TabIndex = 6;
            this.txtBuildingInfo.TabStop = false;
            // 
            // btnLoadLocation
            // 
            this.btnLoadLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnLoadLocation.CausesValidation = false;
            this.btnLoadLocation.Enabled = false;
            this.btnLoadLocation.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnLoadLocation.Location = new System.Drawing.Point(8, 224);
            this.btnLoadLocation.Name = "btnLoadLocation";
            this.btnLoadLocation.Size = new System.Drawing.Size(96, 23);
            this.btnLoadLocation.TabIndex = 1;
            this.btnLoadLocation.Text = "Load &Location...";
            this.btnLoadLocation.Click += new System.EventHandler(this.menuLocation_Click);
            // 
            // btnViewLocation
            // 
            this.btnViewLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnViewLocation.CausesValidation = false;
            this.btnViewLocation.Enabled = false;
            this.btnViewLocation.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnViewLocation.Location = new System.Drawing.Point(8, 256);
            this.btnViewLocation.Name = "btnViewLocation";
            this.btnViewLocation.Size = new System.Drawing.Size(96, 23);
            this.btnViewLocation.TabIndex = 2;
            this.btnViewLocation.Text = "View L&ocation...";
            this.btnViewLocation.Click += new System.EventHandler(this.btnViewLocation_Click);
            // 
            // btnSettings
            // 
            this.btnSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSettings.CausesValidation = false;
            this.btnSettings.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnSettings.Location = new System.Drawing.Point(128, 224);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Size = new System.Drawing.Size(96, 23);
            this.btnSettings.TabIndex = 3;
            this.btnSettings.Text = "&Settings...";
            this.btnSettings.Click += new System.EventHandler(this.menuSettings_Click);
            // 
            // ilTree
            // 
            this.ilTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilTree.ImageStream")));
            this.ilTree.TransparentColor = System.Drawing.Color.Transparent;
            this.ilTree.Images.SetKeyName(0, "");
            this.ilTree.Images.SetKeyName(1, "");
            this.ilTree.Images.SetKeyName(2, "");
            this.ilTree.Images.SetKeyName(3, "");
            this.ilTree.Images.SetKeyName(4, "");
            this.ilTree.Images.SetKeyName(5, "");
            this.ilTree.Images.SetKeyName(6, "");
            this.ilTree.Images.SetKeyName(7, "");
            this.ilTree.Images.SetKeyName(8, "");
            // 
            // mainContext
            // 
            this.mainContext.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                         this.contextProblems,
                                                                                         this.contextSynchronization,
                                                                                         this.menuItem20,
                                                                                         this.contextNewMaster,
                                                                                         this.contextBestMaster,
                                                                                         this.menuItem23,
                                                                                         this.contextExpandAll,
                                                                                         this.contextCollapseAll});
            // 
            // contextProblems
            // 
            this.contextProblems.Checked = true;
            this.contextProblems.Enabled = false;
            this.contextProblems.Index = 0;
            this.contextProblems.Text = "&Problems";
            this.contextProblems.Click += new System.EventHandler(this.menuProblems_Click);
            // 
            // contextSynchronization
            // 
            this.contextSynchronization.Enabled = false;
            this.contextSynchronization.Index = 1;
            this.contextSynchronization.Text = "S&ynchronization";
            this.contextSynchronization.Click += new System.EventHandler(this.menuSynchronization_Click);
            // 
            // menuItem20
            // 
            this.menuItem20.Index = 2;
            this.menuItem20.Text = "-";
            // 
            // contextNewMaster
            // 
            this.contextNewMaster.Enabled = false;
            this.contextNewMaster.Index = 3;
            this.contextNewMaster.Text = "Set as &new master";
            this.contextNewMaster.Click += new System.EventHandler(this.menuNewMaster_Click);
            // 
            // contextBestMaster
            // 
            this.contextBestMaster.Enabled = false;
            this.contextBestMaster.Index = 4;
            this.contextBestMaster.Text = "Show &best master";
            this.contextBestMaster.Click += new System.EventHandler(this.menuBestMaster_Click);
            // 
            // menuItem23
            // 
            this.menuItem23.Index = 5;
            this.menuItem23.Text = "-";
            // 
            // contextExpandAll
            // 
            this.contextExpandAll.Enabled = false;
            this.contextExpandAll.Index = 6;
            this.contextExpandAll.Text = "&Expand all";
            this.contextExpandAll.Click += new System.EventHandler(this.menuExpandAll_Click);
            // 
            // contextCollapseAll
            // 
            this.contextCollapseAll.Enabled = false;
            this.contextCollapseAll.Index = 7;
            this.contextCollapseAll.Text = "&Collapse all";
            this.contextCollapseAll.Click += new System.EventHandler(this.menuCollapseAll_Click);
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                     this.menuFile,
                                                                                     this.menuView,
                                                                                     this.menuTools,
                                                                                     this.menuHelp});
            // 
            // menuFile
            // 
            this.menuFile.Index = 0;
            this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                     this.menuOpen,
                                                                                     this.menuCompare,
                                                                                     this.menuSave,
                                                                                     this.menuItem5,
                                                                                     this.menuPrint,
                                                                                     this.menuItem6,
                                                                                     this.menuExit});
            this.menuFile.Text = "&File";
            // 
            // menuOpen
            // 
            this.menuOpen.Index = 0;
            this.menuOpen.Text = "&Open...";
            this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
            // 
            // menuCompare
            // 
            this.menuCompare.Enabled = false;
            this.menuCompare.Index = 1;
            this.menuCompare.Text = "&Compare...";
            this.menuCompare.Click += new System.EventHandler(this.menuCompare_Click);
            // 
            // menuSave
            // 
            this.menuSave.Enabled = false;
            this.menuSave.Index = 2;
            this.menuSave.Text = "&Save...";
            this.menuSave.Visible = false;
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 3;
            this.menuItem5.Text = "-";
            // 
            // menuPrint
            // 
            this.menuPrint.Enabled = false;
            this.menuPrint.Index = 4;
            this.menuPrint.Text = "Prin&t...";
            this.menuPrint.Click += new System.EventHandler(this.menuPrint_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 5;
            this.menuItem6.Text = "-";
            // 
            // menuExit
            // 
            this.menuExit.Index = 6;
            this.menuExit.Text = "E&xit";
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // menuView
            // 
            this.menuView.Index = 1;
            this.menuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                     this.menuProblems,
                                                                                     this.menuSynchronization,
                                                                                     this.menuItem10,
                                                                                     this.menuNewMaster,
                                                                                     this.menuBestMaster,
                                                                                     this.menuItem2,
                                                                                     this.menuExpandAll,
                                                                                     this.menuCollapseAll,
                                                                                     this.menuItem7,
                                                                                     this.menuLocation,
                                                                                     this.menuItem13,
                                                                                     this.menuSettings});
            this.menuView.Text = "&View";
            // 
            // menuProblems
            // 
            this.menuProblems.Checked = true;
            this.menuProblems.Enabled = false;
            this.menuProblems.Index = 0;
            this.menuProblems.Text = "&Problems";
            this.menuProblems.Click += new System.EventHandler(this.menuProblems_Click);
            // 
            // menuSynchronization
            // 
            this.menuSynchronization.Enabled = false;
            this.menuSynchronization.Index = 1;
            this.menuSynchronization.Text = "S&ynchronization";
            this.menuSynchronization.Click += new System.EventHandler(this.menuSynchronization_Click);
            // 
            // menuItem10
            // 
            this.menuItem10.Index = 2;
            this.menuItem10.Text = "-";
            // 
            // menuNewMaster
            // 
            this.menuNewMaster.Enabled = false;
            this.menuNewMaster.Index = 3;
            this.menuNewMaster.Text = "&New Master";
            this.menuNewMaster.Click += new System.EventHandler(this.menuNewMaster_Click);
            // 
            // menuBestMaster
            // 
            this.menuBestMaster.Enabled = false;
            this.menuBestMaster.Index = 4;
            this.menuBestMaster.Text = "&Best Master";
            this.menuBestMaster.Click += new System.EventHandler(this.menuBestMaster_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 5;
            this.menuItem2.Text = "-";
            // 
            // menuExpandAll
            // 
            this.menuExpandAll.Enabled = false;
            this.menuExpandAll.Index = 6;
            this.menuExpandAll.Text = "&Expand all";
            this.menuExpandAll.Click += new System.EventHandler(this.menuExpandAll_Click);
            // 
            // menuCollapseAll
            // 
            this.menuCollapseAll.Enabled = false;
            this.menuCollapseAll.Index = 7;
            this.menuCollapseAll.Text = "&Collapse all";
            this.menuCollapseAll.Click += new System.EventHandler(this.menuCollapseAll_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 8;
            this.menuItem7.Text = "-";
            // 
            // menuLocation
            // 
            this.menuLocation.Enabled = false;
            this.menuLocation.Index = 9;
            this.menuLocation.Text = "&Location...";
            this.menuLocation.Click += new System.EventHandler(this.menuLocation_Click);
            // 
            // menuItem13
            // 
            this.menuItem13.Index = 10;
            this.menuItem13.Text = "-";
            // 
            // menuSettings
            // 
            this.menuSettings.Index = 11;
            this.menuSettings.Text = "&Settings...";
            this.menuSettings.Click += new System.EventHandler(this.menuSettings_Click);
            // 
            // menuTools
            // 
            this.menuTools.Index = 2;
            this.menuTools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                      this.menuTrackHandset});
            this.menuTools.Text = "&Tools";
            // 
            // menuTrackHandset
            // 
            this.menuTrackHandset.Enabled = false;
            this.menuTrackHandset.Index = 0;
            this.menuTrackHandset.Text = "Track &Handset...";
            this.menuTrackHandset.Click += new System.EventHandler(this.menuTrackHandset_Click);
            // 
            // menuHelp
            // 
            this.menuHelp.Index = 3;
            this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                     this.menuReadMe,
                                                                                     this.menuAbout});
            this.menuHelp.Text = "&Help";
            // 
            // menuReadMe
            // 
            this.menuReadMe.Enabled = false;
            this.menuReadMe.Index = 0;
            this.menuReadMe.Text = "&Readme...";
            this.menuReadMe.Visible = false;
            this.menuReadMe.Click += new System.EventHandler(this.menuReadMe_Click);
            // 
            // menuAbout
            // 
            this.menuAbout.Index = 1;
            this.menuAbout.Text = "&About...";
            this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
            // 
            // mainOpenFileDialog
            // 
            this.mainOpenFileDialog.Filter = "Text files|*.txt";
            // 
            // txtVisibility
            // 
            this.txtVisibility.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtVisibility.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.txtVisibility.Location = new System.Drawing.Point(8, 288);
            this.txtVisibility.Multiline = true;
            this.txtVisibility.Name = "txtVisibility";
            this.txtVisibility.ReadOnly = true;
            this.txtVisibility.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtVisibility.Size = new System.Drawing.Size(216, 168);
            this.txtVisibility.TabIndex = 5;
            this.txtVisibility.TabStop = false;
            this.txtVisibility.WordWrap = false;
            // 
            // btnFind
            // 
            this.btnFind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnFind.CausesValidation = false;
            this.btnFind.Enabled = false;
            this.btnFind.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnFind.Location = new System.Drawing.Point(128, 256);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(96, 23);
            this.btnFind.TabIndex = 4;
            this.btnFind.Text = "F&ind...";
            this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(408, 466);
            this.Controls.Add(this.btnFind);
            this.Controls.Add(this.txtVisibility);
            this.Controls.Add(this.txtBuildingInfo);
            this.Controls.Add(this.txtDAPInfo);
            this.Controls.Add(this.trvHierarchy);
            this.Controls.Add(this.btnSettings);
            this.Controls.Add(this.btnViewLocation);
            this.Controls.Add(this.btnLoadLocation);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu;
            this.MinimumSize = new System.Drawing.Size(416, 500);
            this.Name = "MainForm";
            this.Text = "DAP Sync Analyzer";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Main entry point for DapSyncAnalyzer aplication.
        /// - Set the application title
        /// - Start Diag's
        /// - Check for security rights
        /// - Evaluate the commandline options
        /// - Start the application with the MainForm.
        /// </summary>
        [STAThread]
        static void Main(string[] Args) 
        {

            // Any exception from setup or from the running form ends in the handler at the bottom.
            try
            {

			    // The title is set before Diag starts, so everything that follows runs with it in
			    // place.
			    General.SetApplicationTitle("DAP Sync Analyzer", 
                    Path.GetFileName(System.Windows.Forms.Application.ExecutablePath));
    
			    IPDect.CommonLibrary.Diag.Start();

                // An unrestricted permission set: Demand throws SecurityException when the code
                // lacks full trust, and the catch below reports it without starting a window.
                PermissionSet sp = new PermissionSet(PermissionState.Unrestricted);

                sp.Demand();

                System.Windows.Forms.Application.EnableVisualStyles();

                System.Windows.Forms.Application.DoEvents();

                // With no arguments the window opens empty, and the user loads files through the
                // menus.
                if (Args.Length == 0)
                {
                    System.Windows.Forms.Application.Run(new MainForm());
                }
                else
                {
                    // Options arrive as name/value pairs; the code treats the value "true" as an
                    // option given without =<filepath>, as the messages below state.
                    Arguments ca = new Arguments(Args);

                    string VisibilityFile = ca["visibility"];
                    string LocationFile = ca["location"];
                    // Verbose is on only when the value is exactly "true", for example a bare
                    // -verbose.
                    bool   Verbose = (ca["verbose"] == "true");

                    string ErrorString = string.Empty;

                    // The checks run in order: visibility first, then location only if visibility
                    // is valid, so only the first problem found is reported. Example:
                    // -visibility=a.txt -location=b.csv with b.csv missing yields "File does not
                    // exist: b.csv".
                    if (VisibilityFile != null)
                    {
                        if (VisibilityFile == "true")
                        {
                            ErrorString = "Use -visibility=<filepath> to load a visibility file at startup";
                        }
						else
						{
							if (!File.Exists(VisibilityFile))
							{
								ErrorString = "File does not exist: " + VisibilityFile;
							}
							else
							{
								if (LocationFile != null)
								{
									if (LocationFile == "true")
									{
										ErrorString = "Use -location=<filepath> to load a location file at startup";
									}
									else
									{
										if (!File.Exists(LocationFile))
										{
											ErrorString = "File does not exist: " + LocationFile;
										}
									}
								}
							}
						}
                    }
                    else
                    {
                        // A location file on its own is rejected, because loading a location fills
                        // the building created by a visibility load.
                        if (LocationFile != null)
                        {
                            ErrorString = "To load a Location file, a Visibility file has to be specified";
                        }
                    }

                    // An empty ErrorString means every given path exists, so the constructor that
                    // matches the given options is chosen.
                    if (ErrorString.Length == 0)
                    {
                        if (LocationFile != null && VisibilityFile != null)
                        {
                            System.Windows.Forms.Application.Run(new MainForm(VisibilityFile, LocationFile));
                        }
                        else if (VisibilityFile != null)
                        {
                            System.Windows.Forms.Application.Run(new MainForm(VisibilityFile));
                        }
                        else
                        {
                            // Reached when arguments were given but neither path was among them,
                            // for example only -verbose; usage is shown and no window opens.
                            MessageBox.Show("Use -visibility=<filepath> to load a visibility file at startup\nUse -location=<filepath> to load a location file at startup", "Commandline Option error", MessageBoxButtons.OK);
                        }
                    }
                    else // only when verbose argument has been specified
                    {
                        // Without verbose, an invalid command line ends Main silently and no
                        // window opens.
                        if (Verbose == true)
                        {
                            MessageBox.Show(
                                ErrorString,
                                "Commandline Option error",
                                MessageBoxButtons.OK);
                        }
                    }
                }

            }
            catch (Exception e)
            {

                // The exception is logged first and then passed to the shared handler as if it had
                // been raised on the UI thread.
                IPDect.CommonLibrary.Diag.Except(e);

                ThreadExceptionHandler.Application_ThreadException(e, new ThreadExceptionEventArgs(e));

            }
        }
        
		/// <summary>
        /// Show Location form
        /// </summary>
        private void btnViewLocation_Click(object sender, EventArgs e)
        {
            // The button is enabled only in the LocationFileLoaded state, when lf has been
            // created.
            lf.Show();
        }

        /// <summary>
        /// Find DAP in the MainForm treeview
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void btnFind_Click(object sender, System.EventArgs e)
        {
	        SearchDAP sd = new SearchDAP();
            TreeNode tn = null;
            DapSyncTree.Dap d = null;
            int rpn;
            string s = string.Empty;

            Diag.TraceProgramFlow();

            // Only the first non-empty criterion is used, in this order: RPN, MAC text, location
            // info.
            if (sd.ShowDialog() == DialogResult.OK)
            {
                // SearchRPN is -1 when no RPN was entered; otherwise the node is looked up
                // directly by index.
                if (sd.SearchRPN != -1)
                {                    
                    tn = trvHierarchy.RpnToNode(sd.SearchRPN);
                } 
                else if (sd.SearchMAC.Length > 0)
                {
                    // The match is case-insensitive and by substring: "1a:2b" finds a MAC such as
                    // "00:1A:2B:..". The first match in GetNodeSearchList order wins.
                    s = sd.SearchMAC.ToLower();
                    foreach (TreeNode t in trvHierarchy.GetNodeSearchList())
                    {
		                // Nodes that map to RPN -1, such as the building node, are skipped.
		                if( (rpn = TreeViewDSA.NodeToRPN(t)) != -1)
		                {
                            // Empty slots in DapArray are skipped, so a node for a missing DAP
                            // never matches.
                            if ((d = building.Cluster.DapArray[rpn]) != null)
                            {
                                if (d.Mac.ToLower().IndexOf(s) >= 0)
                                {
                                    tn = t;
                                    break;
                                }
                            }
                        }
                    }

                }
                else if (sd.SearchInfo.Length > 0)
                {
                    s = sd.SearchInfo.ToLower();
                    foreach (TreeNode t in trvHierarchy.GetNodeSearchList())
                    {
		                if( (rpn = TreeViewDSA.NodeToRPN(t)) != -1)
		                {
                            if ((d = building.Cluster.DapArray[rpn]) != null)
                            {
                                if (d.LocationInfo.ToLower().IndexOf(s) >= 0)
                                {
                                    tn = t;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // An OK with no criteria closes the dialog without searching and without a
                    // message.
                    sd.Dispose();
                    return;
                }

		        // On a match the node is selected, which fires AfterSelect and fills the text
		        // boxes.
		        if( tn != null)
		        {
                    trvHierarchy.SelectedNode = tn;
                    trvHierarchy.Focus();
		        }           
                else
                {
                    MessageBox.Show("DAP not found", "Search result", MessageBoxButtons.OK); 
                }
            }
            sd.Dispose();
        }

        /// <summary>
        /// Invokes the loading of a location file
        /// </summary>
        private bool LoadLocationFile(string FilePath)
        {
            // Returns true only when the file was recognised and the location window was shown.
            string Result;

            Diag.TraceProgramFlow();

            // The old window is closed before the geometry it was built over is reset below.
            if (lf != null)
            {
                lf.Close();
                lf.Dispose();
            }

            // Size, origin and lines are cleared so that a new file starts from empty geometry.
            building.Height = building.Width = 0;
            building.Origin = PointF.Empty;
            building.Lines.Clear();

            try 
            {
                // Returns false when the content is not a location file; read errors arrive as
                // IOException and are handled below.
                if (FileHandling.OpenLocationFile(FilePath, building))
                {
                    lf = new LocationForm(building);
                    lf.SelectedDapChanged+=new EventHandler(LocationForm_SelectedDAPChanged);
                    SetMenuState(MenuState.LocationFileLoaded);
                    // The window is placed against the right edge of the main form and then pulled
                    // back if it spills off the primary screen. Example: main form at X=600 and
                    // width 416, window width 500, screen 1024 wide: 1016+500 > 1024, so X becomes
                    // 100. Positions at or left of 100 are kept.
                    lf.Location = new Point(Location.X + Size.Width, Location.Y);
                    if ((lf.Location.X + lf.Width) > SystemInformation.PrimaryMonitorSize.Width)
                    {
                        if (lf.Location.X > 100)
                        {
                            lf.Location = new Point(100, lf.Location.Y);
                        }
                    }
                    // The same clamp on the vertical axis, with Y moved to 100 when the window
                    // would run off the bottom.
                    if ((lf.Location.Y + lf.Height) > SystemInformation.PrimaryMonitorSize.Height)
                    {
                        if (lf.Location.Y > 100)
                        {
                            lf.Location = new Point(lf.Location.X, 100);
                        }
                    }
                    // Shows the new window at once, through the same path as the View Location
                    // button.
                    btnViewLocation_Click(this, new EventArgs());
                    Result = building.LocationFileResult;
                    // A non-empty LocationFileResult is shown as a note, but the load still counts
                    // as a success.
                    if (Result.Length > 0)
                    {
                        MessageBox.Show(Result, "Location File", MessageBoxButtons.OK);  
                    }
                    return true;
                } 
                else 
                {
                    MessageBox.Show("This is not a location file", "Location file mismatch");
                    SetMenuState(MenuState.NoLocationFileLoaded);
                    return false;
                }
            } 
            catch (System.IO.IOException ex) 
            {
                // On a read error the View Location button is disabled, while the cleared geometry
                // stays in building.
                SetMenuState(MenuState.NoLocationFileLoaded);
                MessageBox.Show(ex.Message, "Error while reading Location file");
                return false;
            }
        }

        /// <summary>
        /// Switch to selected DAP in MainForm treeview, when the selected DAP in 
        /// the LocationForm has changed
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void LocationForm_SelectedDAPChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // The sender is the selected Dap itself, not the form; a null sender is ignored.
            if (sender != null)
            {
                trvHierarchy.SelectNode((Dap)sender);
            }
        }

        /// <summary>
        /// Restore minimized LocationForm and TrackingForm
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void MainForm_Activated(object sender, System.EventArgs e)
        {
            Diag.TraceProgramFlow();

            // A minimized child window takes the main form's WindowState, so restoring the main
            // window also restores it.
            if (lf != null)
            {
                if (lf.WindowState == FormWindowState.Minimized)
                {
                    lf.WindowState = this.WindowState;
                }
            }

            if (tf != null)
            {
                if (tf.WindowState == FormWindowState.Minimized)
                {
                    tf.WindowState = this.WindowState;
                }
            }
        }

        /// <summary>
        /// Customize the controls of this form
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void MainForm_Load(object sender, System.EventArgs e)
        {
            Diag.TraceProgramFlow();

            // CustomizeForm from the MyForm base receives the whole control collection of this
            // form.
            CustomizeForm(Controls);
        }

        /// <summary>
        /// Show the About dialog
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuAbout_Click(object sender, System.EventArgs e)
        {
            Diag.TraceProgramFlow();

            using (AboutForm af = new AboutForm())
            {
                af.ShowDialog();
            }
        }

        /// <summary>
        /// Switch to best master, when "Show Best Master" in the treeview context menu
        /// has been clicked
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuBestMaster_Click(object sender, System.EventArgs e)
        {
			// The selected node's Tag is a DAP index; CalcBestMaster returns another index, which
			// RpnToNode maps back to a tree node.
			int IntMaster = (int) trvHierarchy.SelectedNode.Tag;

			IntMaster = building.Cluster.CalcBestMaster(IntMaster);

            Diag.TraceProgramFlow();

            trvHierarchy.SelectedNode = trvHierarchy.RpnToNode(IntMaster);
            trvHierarchy.Focus();
        }

        /// <summary>
        /// Collapse entire treeview, when "Collapse all" in the 
        /// treeview context menu has been clicked
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuCollapseAll_Click(object sender, System.EventArgs e)
        {
            Diag.TraceProgramFlow();

            trvHierarchy.CollapseAll();
        }

        /// <summary>
        /// Compare Visibility file to already loaded file and show the
        /// Cluster differences in the treeview
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuCompare_Click(object sender, System.EventArgs e)
        {
            Diag.TraceProgramFlow();

			// A null RootNode means no visibility file has been drawn yet.
			if (trvHierarchy.RootNode == null)
			{
				MsgBox.Show(
                    this,
                    "Nothing to compare to. Please load a visibility file first.",
					General.AppWarning,
					MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation);
				return;
			}

            // The folder is chosen only on first use: the registry data folder if it exists,
            // otherwise the current working folder. Open and Location use the same rule.
            if (mainOpenFileDialog.InitialDirectory.Length == 0)
            {
                string DataDir = RegKeys.GetDataDir;
                if (System.IO.Directory.Exists(DataDir))
                {
                    mainOpenFileDialog.InitialDirectory = DataDir;
                }
                else
                {
                    mainOpenFileDialog.InitialDirectory = System.IO.Directory.GetCurrentDirectory();
                }
            }

            mainOpenFileDialog.CheckFileExists = true;
            mainOpenFileDialog.CheckPathExists = true;
            mainOpenFileDialog.FileName = string.Empty;
            mainOpenFileDialog.Title = "Select visibility file to compare to";
            mainOpenFileDialog.Filter = "Visibility files|*.txt";

            if (mainOpenFileDialog.ShowDialog() ==  DialogResult.OK)
            {
                if (mainOpenFileDialog.FileName.Length != 0) 
                {
                    try 
                    {
						// True means the clusters differ, and the tree is redrawn with the
						// comparison flag set; false means the files are identical and the tree is
						// left unchanged.
						if (building.CompareClusters(mainOpenFileDialog.FileName))
						{
                            trvHierarchy.UpdateTree(building.Cluster, false, false, true);
				            trvHierarchy.SelectedNode = trvHierarchy.RootNode;
						}
						else
						{
							MsgBox.Show(
                                this,
                                "Files are identical",
								General.AppTitle,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
						}

                    } 
                    catch (Exception ex) 
                    {
                        MsgBox.Show(
                            this,
                            ex.Message,
							General.AppWarning,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                    }
                }
            }

        }

        /// <summary>
        /// Exit application
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuExit_Click(object sender, System.EventArgs e)
        {
            Diag.TraceProgramFlow();

            // The location window is closed before the application message loop is told to end.
            if (lf != null)
            {
                lf.Close();
            }

            Application.Exit();
        }

        /// <summary>
        /// Expand entire treeview, when "Expand all" in the 
        /// treeview context menu has been clicked
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuExpandAll_Click(object sender, System.EventArgs e)
        {
            Diag.TraceProgramFlow();

            trvHierarchy.ExpandAll();
        }

        /// <summary>
        /// Open LocationForm, Select file from filedialog
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuLocation_Click(object sender, System.EventArgs e)
        {
            Diag.TraceProgramFlow();

            if (mainOpenFileDialog.InitialDirectory.Length == 0)
            {
                string DataDir = RegKeys.GetDataDir;
                if (System.IO.Directory.Exists(DataDir))
                {
                    mainOpenFileDialog.InitialDirectory=DataDir;
                }
                else
                {
                    mainOpenFileDialog.InitialDirectory = System.IO.Directory.GetCurrentDirectory();
                }
            }

            mainOpenFileDialog.CheckFileExists = true;
            mainOpenFileDialog.CheckPathExists = true;
            mainOpenFileDialog.FileName = string.Empty;
            mainOpenFileDialog.Title = "Select location file";
            // Location files may be CSV or XML; the file type is decided by FileHandling.
            mainOpenFileDialog.Filter = "Location files|*.csv;*.xml";

            if (mainOpenFileDialog.ShowDialog() ==  DialogResult.OK)
            {
                if (mainOpenFileDialog.FileName.Length != 0) 
                {
                    // The chosen folder becomes the starting folder for the next Open, Compare or
                    // Location dialog.
                    mainOpenFileDialog.InitialDirectory = Path.GetDirectoryName(mainOpenFileDialog.FileName);
                    
                    LoadLocationFile(mainOpenFileDialog.FileName);
                }
            }

        }

        /// <summary>
        /// Rebuild the treeview with the selected DAP as the new master
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuNewMaster_Click(object sender, System.EventArgs e)
        {
            Diag.TraceProgramFlow();

			// Index -1 is the building node, which cannot be a master; the handler stops here with
			// a message.
			if ((int) trvHierarchy.SelectedNode.Tag == -1)
            {
                MessageBox.Show("Building node selected, this cannot be the new Cluster Master", "error");
                return;
			}

			// The view is switched back to Problems before the tree is rebuilt with its first flag
			// set.
			SetMenuState(MenuState.ViewProblems);
            trvHierarchy.UpdateTree(building.Cluster, true, false, false);
            // The building summary and the location window are refreshed, with Invalidate(true)
            // also repainting its child controls.
            txtBuildingInfo.Text = building.Cluster.Info.ToString();
            if(lf != null)
            {
                lf.Invalidate(true);
            }
        }

        /// <summary>
        /// Show options dialog to select a file to read from
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuOpen_Click(object sender, System.EventArgs e)
        {
            Diag.TraceProgramFlow();

            if (mainOpenFileDialog.InitialDirectory.Length == 0)
            {
                string DataDir = RegKeys.GetDataDir;
                if (System.IO.Directory.Exists(DataDir))
                {
                    mainOpenFileDialog.InitialDirectory = DataDir;
                }
                else
                {
                    mainOpenFileDialog.InitialDirectory = System.IO.Directory.GetCurrentDirectory();
                }
            }

            mainOpenFileDialog.CheckFileExists = true;
            mainOpenFileDialog.CheckPathExists = true;
            mainOpenFileDialog.FileName = string.Empty;
            mainOpenFileDialog.Title = "Select visibility file";
            // Only names that start with visadm and end in .txt are listed.
            mainOpenFileDialog.Filter = "Visibility files|visadm*.txt";


            if (mainOpenFileDialog.ShowDialog() ==  DialogResult.OK)
            {
                if (mainOpenFileDialog.FileName.Length != 0) 
                {
                    mainOpenFileDialog.InitialDirectory = Path.GetDirectoryName(mainOpenFileDialog.FileName);
                    
                    OpenVisibilityFile(mainOpenFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Print current treeview contents
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuPrint_Click(object sender, System.EventArgs e)
        {
            PrintUtility printer = new PrintUtility();

            Diag.TraceProgramFlow();

            // The heading uses the FileName left in the shared dialog, which is the last file
            // picked in any of the three dialogs, or empty if files came from the command line.
            printer.PrintTree(trvHierarchy, "DapSyncAnalyzer: " + mainOpenFileDialog.FileName);

        }

        /// <summary>
        /// Update the MainForm treeview, show Problems
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuProblems_Click(object sender, System.EventArgs e)
        {
            Diag.TraceProgramFlow();

            // Clicking Problems while it is already checked does nothing; otherwise the tree is
            // redrawn with all flags false.
            if (!menuProblems.Checked)
            {
                SetMenuState(MenuState.ViewProblems);
                trvHierarchy.UpdateTree(building.Cluster, false, false, false);
                txtBuildingInfo.Text = building.Cluster.Info.ToString();
            }
        }

        /// <summary>
        /// empty handler for ReadMe File - this MenuItem is invisible
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuReadMe_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Show the settings dialog and apply the thresholds
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuSettings_Click(object sender, System.EventArgs e)
        {
            SettingsForm od = new SettingsForm();

            Diag.TraceProgramFlow();

            // Creates an empty Building when none exists, so the dialog can read thresholds before
            // any file is loaded.
            if(building == null)
            {
                building = new Building();
            }
			od.RSSI			= building.Cluster.ThresholdRSSI;
			od.PhaseDiff	= building.Cluster.ThresholdPhaseDiff;
			DialogResult dr	= od.ShowDialog();
			// Thresholds are stored in the current Cluster only on OK; OpenVisibilityFile carries
			// them over to the next file.
			if (dr == DialogResult.OK)
			{
				building.Cluster.ThresholdRSSI		= od.RSSI;
				building.Cluster.ThresholdPhaseDiff = od.PhaseDiff;
				// The tree is redrawn only when it holds a cluster, so the new thresholds take
				// effect immediately.
				if (trvHierarchy.RootNode != null)
				{
					trvHierarchy.UpdateTree(building.Cluster,false,false,false);
				}
			}

			od.Dispose();
        }

        /// <summary>
        /// Show synchronization sideways treeview
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuSynchronization_Click(object sender, System.EventArgs e)
        {
            Diag.TraceProgramFlow();

            // The check marks are switched first, and the DAP text boxes are cleared before the
            // tree is redrawn in synchronization form.
            SetMenuState(MenuState.ViewSynchronization);
            txtDAPInfo.Text = string.Empty;
            txtVisibility.Text = string.Empty;
            try
            {
                trvHierarchy.UpdateTree(building.Cluster, false, true, false);
            }
            catch (Exception ex)
            {
                // On failure the menu state stays at Synchronization even though the tree was not
                // redrawn.
                MessageBox.Show(ex.Message, "Error while calculating synchronization");
            }
        }

        /// <summary>
        /// Start Tracking form
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void menuTrackHandset_Click(object sender, System.EventArgs e)
        {
            Diag.TraceProgramFlow();

            // Created once, with its selection event wired a single time; later clicks only show
            // it again.
            if (tf == null)
            {
                tf = new TrackingForm();
                tf.SelectedDAPChanged += new EventHandler(tf_SelectedDAPChanged);
            }

            // Show(this) makes the main form its owner.
            tf.Show(this);
        }

        /// <summary>
        /// Load a Visibility file and show its Cluster in the treeview
        /// </summary>
        /// <param name="FilePath">Path to the Visibility file</param>
        private void OpenVisibilityFile(string FilePath)
        {

			// -1 means no previous thresholds were found to carry over.
			int	Thresh_RSSI = -1;
			int	Thresh_PhaseDiff = -1;

            Diag.TraceProgramFlow();

            // Thresholds from the previous cluster are saved so that the Settings values survive
            // loading another file.
            if ((building != null) && (building.Cluster != null))
            {
				Thresh_RSSI		= building.Cluster.ThresholdRSSI;
				Thresh_PhaseDiff= building.Cluster.ThresholdPhaseDiff;
            }

            // The new Building drops any location data, so the location window is closed and View
            // Location is disabled next.
            building = new Building();

            if (lf != null)
            {
                lf.Close();
                lf.Dispose();
            }

            SetMenuState(MenuState.NoLocationFileLoaded);

            try 
            {
                building.GetClusterData(FilePath, false);
				// Only the RSSI value is tested, because both thresholds are saved together; they
				// are applied after GetClusterData so the file's own values are overridden.
				if (Thresh_RSSI != -1)
				{
					building.Cluster.ThresholdRSSI     = Thresh_RSSI;
					building.Cluster.ThresholdPhaseDiff= Thresh_PhaseDiff;
				}
                // The tree is drawn fresh from the cluster, with both option flags false.
                trvHierarchy.DrawCluster(building.Cluster, false, false);
                txtBuildingInfo.Text = building.Cluster.Info.ToString();
                SetMenuState(MenuState.VisibilityFileLoaded);
            } 
            catch (Exception ex) 
            {
                // On failure the tree is emptied and every file-dependent command is disabled.
                trvHierarchy.Nodes.Clear();
                SetMenuState(MenuState.NoVisibilityFileLoaded);
                MessageBox.Show(ex.Message, "Error while reading file");
            }
        }
		
		/// <summary>
        /// Set the Menu "state" based on the file loaded
		/// </summary>
        /// <param name="ms">MenuState enum</param>
        private void SetMenuState(MenuState ms) 
        {
            Diag.TraceProgramFlow();

            // The states are not exclusive: visibility states switch the file commands, location
            // states switch only View Location, view states switch only the check marks, and
            // CompareMode disables the view switches.
            switch (ms) 
            {
            // Leaves btnViewLocation alone, so callers set the location state separately, as
            // OpenVisibilityFile does before loading.
            case MenuState.VisibilityFileLoaded:
                menuPrint.Enabled = true;
                menuSave.Enabled = true;
                menuCompare.Enabled = true;
                menuProblems.Enabled = true;
                menuSynchronization.Enabled = true;
                menuNewMaster.Enabled = true;
                menuBestMaster.Enabled = true;
                menuExpandAll.Enabled = true;
                menuCollapseAll.Enabled = true;
                menuLocation.Enabled = true;
                menuTrackHandset.Enabled = true;
                contextProblems.Enabled = true;
                contextSynchronization.Enabled = true;
                contextNewMaster.Enabled = true;
                contextBestMaster.Enabled = true;
                contextExpandAll.Enabled = true;
                contextCollapseAll.Enabled = true;
                btnLoadLocation.Enabled = true;
                btnFind.Enabled = true;
                break;
            case MenuState.NoVisibilityFileLoaded:
                menuPrint.Enabled = false;
                menuSave.Enabled = false;
                menuCompare.Enabled = false;
                menuProblems.Enabled = false;
                menuSynchronization.Enabled = false;
                menuNewMaster.Enabled = false;
                menuBestMaster.Enabled = false;
                menuExpandAll.Enabled = false;
                menuCollapseAll.Enabled = false;
                menuLocation.Enabled = false;
                menuTrackHandset.Enabled = false;
                contextProblems.Enabled = false;
                contextSynchronization.Enabled = false;
                contextNewMaster.Enabled = false;
                contextBestMaster.Enabled = false;
                contextExpandAll.Enabled = false;
                contextCollapseAll.Enabled = false;
                btnLoadLocation.Enabled = false;
                btnFind.Enabled = false;
                // The recursive call also disables View Location, since no location can exist
                // without a visibility file.
                SetMenuState(MenuState.NoLocationFileLoaded);
                break;
            case MenuState.LocationFileLoaded:
                btnViewLocation.Enabled = true;
                break;
            case MenuState.NoLocationFileLoaded:
                btnViewLocation.Enabled = false;
                break;
            case MenuState.ViewProblems:
                menuProblems.Checked = true;
                contextProblems.Checked = true;
                break;
            case MenuState.ViewSynchronization:
                menuProblems.Checked = false;
                contextProblems.Checked = false;
                break;
			case MenuState.CompareMode:
                menuProblems.Enabled = false;
                contextProblems.Enabled = false;
                menuSynchronization.Enabled = false;
                contextSynchronization.Enabled = false;
				break;
            default:
                break;
            }
        }

        /// <summary>
        /// Switch treeview to selected DAP, when the selected DAP in TrackingForm
        /// has changed
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void tf_SelectedDAPChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // tf.SelectedDAP is a DAP index, mapped to its node; selecting that node fires
            // AfterSelect.
            trvHierarchy.SelectedNode = trvHierarchy.RpnToNode(tf.SelectedDAP);
        }

        /// <summary>
        /// When a node has been selected on the treeview, the node's data is shown in the 
        /// MainForm text boxes.
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void trvHierarchy_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            Diag.TraceProgramFlow();

            // For the building node, New Master and Synchronization are disabled and the text
            // boxes keep the previous DAP's contents.
            if ((int) e.Node.Tag == -1)
            {
                menuNewMaster.Enabled = false;
                contextNewMaster.Enabled = false;
                menuSynchronization.Enabled = false;
                contextSynchronization.Enabled = false;
            }
            else
            { 
                menuNewMaster.Enabled = true;
                contextNewMaster.Enabled = true;
                menuSynchronization.Enabled = true;
                contextSynchronization.Enabled = true;
            
                int i = (int) e.Node.Tag;
                
                // The MAC line is appended only when the DAP has a non-empty MAC.
                txtDAPInfo.Text = building.Cluster.DapArray[i].show();
                if (building.Cluster.DapArray[i].Mac.Length != 0)
                {
                    txtDAPInfo.Text = txtDAPInfo.Text + "MAC address = " + building.Cluster.DapArray[i].Mac;
                }

                // The visibility box lists the selected DAP's RSSI and phase values, as built by
                // the cluster.
                txtVisibility.Text = building.Cluster.ShowRSIIandPhaseDiff(i);

                if (lf != null)
                {
                    // The selection is passed to the location window only while it is visible.
                    if (lf.Visible)
                    {
                        lf.SelectedDAP = building.Cluster.DapArray[i];
                    }
                }
            }

            // Focus returns to the tree after the text boxes were updated.
            trvHierarchy.Focus();
        }

        /// <summary>
        /// Handle Apps key to call treeview context menu.
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void trvHierarchy_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            Diag.TraceProgramFlow();

            // The Apps key opens the same context menu as a right click, placed under the left
            // bottom corner of the selected node.
            if( e.KeyCode == Keys.Apps && trvHierarchy.SelectedNode != null)
            {
                System.Drawing.Point pt = new System.Drawing.Point();
                Rectangle r = trvHierarchy.SelectedNode.Bounds;

                pt = new System.Drawing.Point(r.Left,
                            (trvHierarchy.SelectedNode.Bounds.Bottom));

                this.mainContext.Show(this.trvHierarchy, pt);
            }
        }

        /// <summary>
        /// Invoke treeview's context menu, select tree node that the  
        /// mouse points to
        /// </summary>
        /// <param name="sender">operand triggering the event</param>
        /// <param name="e">event arguments</param>
        private void trvHierarchy_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Diag.TraceProgramFlow();

            // Only a right-button release opens the context menu; other buttons fall through to
            // normal selection.
            if (e.Button != MouseButtons.Right)
            {
                return;
            }

            // The event comes from the tree, so e.X and e.Y are already in tree coordinates.
            System.Drawing.Point PP = new System.Drawing.Point(e.X, e.Y);
            trvHierarchy.PointToClient(PP);
            TreeNode node = trvHierarchy.GetNodeAt(PP);

            if (node == null)
            {
                return;
            }

            // GetNodeAt matches the whole row; the Bounds test requires the click to be on the
            // node's label. The node is selected before the menu opens, so the handlers act on it.
            if (node.Bounds.Contains(PP))
            {
                trvHierarchy.SelectedNode = node;
                this.mainContext.Show(this.trvHierarchy, PP);
            }
        }
    }
}
