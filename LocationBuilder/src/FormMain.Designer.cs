using System.Windows.Forms;

namespace LocationBuilder {
    public partial class FormMain {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// SplitterCentre with ListBoxDapList and PanelView as panels
        /// </summary>
        private System.Windows.Forms.Splitter SplitterCentre;
        /// <summary>
        /// ListBoxDapList is used to show, drag and drop DAPs not (yet) placed in an area.
        /// </summary>
        private System.Windows.Forms.ListBox ListBoxDapList;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.ContextMenuMap = new System.Windows.Forms.ContextMenu();
            this.MenuItemMapAddDap = new System.Windows.Forms.MenuItem();
            this.MenuItemMapAddBuilding = new System.Windows.Forms.MenuItem();
            this.MenuItemMapAddLine = new System.Windows.Forms.MenuItem();
            this.mnuMapSep1 = new System.Windows.Forms.MenuItem();
            this.MenuItemMapDelete = new System.Windows.Forms.MenuItem();
            this.MenuItemMapMove = new System.Windows.Forms.MenuItem();
            this.MenuItemMapMoveToFloor = new System.Windows.Forms.MenuItem();
            this.MenuItemMapMoveToDapList = new System.Windows.Forms.MenuItem();
            this.mnuItem3 = new System.Windows.Forms.MenuItem();
            this.MenuItemMapSearch = new System.Windows.Forms.MenuItem();
            this.MenuItemShowDapInfo = new System.Windows.Forms.MenuItem();
            this.SplitterCentre = new System.Windows.Forms.Splitter();
            this.ListBoxDapList = new System.Windows.Forms.ListBox();
            this.ofdMainForm = new System.Windows.Forms.OpenFileDialog();
            this.ToolTipMap = new System.Windows.Forms.ToolTip(this.components);
            this.sfdMainForm = new System.Windows.Forms.SaveFileDialog();
            this.PanelCentre = new System.Windows.Forms.Panel();
            this.PanelView = new LocationBuilder.ZoomPanel();
            this.PanelMap = new LocationBuilder.MapPanel();
            this.PanelDapList = new System.Windows.Forms.Panel();
            this.ComboBoxDapList = new System.Windows.Forms.ComboBox();
            this.printDocMap = new System.Drawing.Printing.PrintDocument();
            this.PrintDialogMap = new System.Windows.Forms.PrintDialog();
            this.MenuStripMain = new System.Windows.Forms.MenuStrip();
            this.ToolStripMenuItemFile = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemNew = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.ToolStripMenuItemSave = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.ToolStripMenuItemImport = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemExport = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemExportVisadmFile = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemExportRpnadmFile = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.ToolStripMenuItemPageSetup = new System.Windows.Forms.ToolStripMenuItem();
            this.printPreviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemPrint = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.ToolStripMenuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemSearch = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemFind = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.customizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripComboBoxZoom = new System.Windows.Forms.ToolStripComboBox();
            this.ToolStripMenuItemShow = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemShowRpn = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemShowMac = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemShowInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemShowAll = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemLocationView = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItemShowReleaseNotes = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ButtonEdit = new System.Windows.Forms.Button();
            this.ButtonCreateArea = new System.Windows.Forms.Button();
            this.ButtonDeleteFloor = new System.Windows.Forms.Button();
            this.ButtonAddFloor = new System.Windows.Forms.Button();
            this.LabelLineColor = new System.Windows.Forms.Label();
            this.LabelLineWeight = new System.Windows.Forms.Label();
            this.NumericUpDownWeight = new System.Windows.Forms.NumericUpDown();
            this.TextBoxLineColor = new System.Windows.Forms.TextBox();
            this.CheckBoxDrawLine = new System.Windows.Forms.CheckBox();
            this.ButtonAddBuilding = new System.Windows.Forms.Button();
            this.ButtonAddDap = new System.Windows.Forms.Button();
            this.ComboBoxBuildings = new System.Windows.Forms.ComboBox();
            this.LabelBuilding = new System.Windows.Forms.Label();
            this.DomainUpDownFloor = new System.Windows.Forms.DomainUpDown();
            this.LabelFloor = new System.Windows.Forms.Label();
            this.PageSetupDialog = new System.Windows.Forms.PageSetupDialog();
            this.PrintPreviewDialog = new System.Windows.Forms.PrintPreviewDialog();
            this.PanelCentre.SuspendLayout();
            this.PanelView.SuspendLayout();
            this.PanelDapList.SuspendLayout();
            this.MenuStripMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NumericUpDownWeight)).BeginInit();
            this.SuspendLayout();
            // 
            // ContextMenuMap
            // 
            this.ContextMenuMap.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MenuItemMapAddDap,
            this.MenuItemMapAddBuilding,
            this.MenuItemMapAddLine,
            this.mnuMapSep1,
            this.MenuItemMapDelete,
            this.MenuItemMapMove,
            this.mnuItem3,
            this.MenuItemMapSearch,
            this.MenuItemShowDapInfo});
            this.ContextMenuMap.Popup += new System.EventHandler(this.MenuItemContextMap_Popup);
            // 
            // MenuItemMapAddDap
            // 
            this.MenuItemMapAddDap.Index = 0;
            this.MenuItemMapAddDap.Text = "Add DAP";
            this.MenuItemMapAddDap.Click += new System.EventHandler(this.MenuItemAddDap_Click);
            // 
            // MenuItemMapAddBuilding
            // 
            this.MenuItemMapAddBuilding.Index = 1;
            this.MenuItemMapAddBuilding.Text = "Add Building";
            this.MenuItemMapAddBuilding.Click += new System.EventHandler(this.MenuItemAddBuilding_Click);
            // 
            // MenuItemMapAddLine
            // 
            this.MenuItemMapAddLine.Index = 2;
            this.MenuItemMapAddLine.Text = "Add Line";
            this.MenuItemMapAddLine.Click += new System.EventHandler(this.MenuItemMapAddLine_Click);
            // 
            // mnuMapSep1
            // 
            this.mnuMapSep1.Index = 3;
            this.mnuMapSep1.Text = "-";
            // 
            // MenuItemMapDelete
            // 
            this.MenuItemMapDelete.Index = 4;
            this.MenuItemMapDelete.Shortcut = System.Windows.Forms.Shortcut.Del;
            this.MenuItemMapDelete.Text = "Delete...";
            this.MenuItemMapDelete.Click += new System.EventHandler(this.MenuItemMapDelete_Click);
            // 
            // MenuItemMapMove
            // 
            this.MenuItemMapMove.Index = 5;
            this.MenuItemMapMove.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MenuItemMapMoveToFloor,
            this.MenuItemMapMoveToDapList});
            this.MenuItemMapMove.Text = "Move to";
            // 
            // MenuItemMapMoveToFloor
            // 
            this.MenuItemMapMoveToFloor.Index = 0;
            this.MenuItemMapMoveToFloor.Text = "Floor...";
            this.MenuItemMapMoveToFloor.Click += new System.EventHandler(this.MenuItemMapMoveToFloor_Click);
            // 
            // MenuItemMapMoveToDapList
            // 
            this.MenuItemMapMoveToDapList.Index = 1;
            this.MenuItemMapMoveToDapList.Text = "DAP List";
            this.MenuItemMapMoveToDapList.Click += new System.EventHandler(this.MenuItemMapMoveToDapList_Click);
            // 
            // mnuItem3
            // 
            this.mnuItem3.Enabled = false;
            this.mnuItem3.Index = 6;
            this.mnuItem3.Text = "-";
            this.mnuItem3.Visible = false;
            // 
            // MenuItemMapSearch
            // 
            this.MenuItemMapSearch.Index = 7;
            this.MenuItemMapSearch.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
            this.MenuItemMapSearch.Text = "Search";
            this.MenuItemMapSearch.Click += new System.EventHandler(this.MenuItemMapSearch_Click);
            // 
            // MenuItemShowDapInfo
            // 
            this.MenuItemShowDapInfo.Index = 8;
            this.MenuItemShowDapInfo.Text = "Show DAP info";
            this.MenuItemShowDapInfo.Click += new System.EventHandler(this.MenuItemShowDapInfo_Click);
            // 
            // SplitterCentre
            // 
            this.SplitterCentre.Location = new System.Drawing.Point(116, 4);
            this.SplitterCentre.MinExtra = 500;
            this.SplitterCentre.MinSize = 100;
            this.SplitterCentre.Name = "SplitterCentre";
            this.SplitterCentre.Size = new System.Drawing.Size(3, 523);
            this.SplitterCentre.TabIndex = 0;
            this.SplitterCentre.TabStop = false;
            // 
            // ListBoxDapList
            // 
            this.ListBoxDapList.AllowDrop = true;
            this.ListBoxDapList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ListBoxDapList.IntegralHeight = false;
            this.ListBoxDapList.Location = new System.Drawing.Point(0, 24);
            this.ListBoxDapList.Name = "ListBoxDapList";
            this.ListBoxDapList.Size = new System.Drawing.Size(112, 495);
            this.ListBoxDapList.Sorted = true;
            this.ListBoxDapList.TabIndex = 1;
            this.ListBoxDapList.SelectedIndexChanged += new System.EventHandler(this.ListBoxDapList_SelectedIndexChanged);
            this.ListBoxDapList.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ListBoxDapList_MouseMove);
            this.ListBoxDapList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ListBoxDapList_MouseDown);
            // 
            // ToolTipMap
            // 
            this.ToolTipMap.AutomaticDelay = 0;
            this.ToolTipMap.AutoPopDelay = 500;
            this.ToolTipMap.InitialDelay = 0;
            this.ToolTipMap.ReshowDelay = 0;
            this.ToolTipMap.ShowAlways = true;
            // 
            // sfdMainForm
            // 
            this.sfdMainForm.Filter = "Location File (*.csv)|*.csv|Visibility File (*.txt)|*.txt|Location XML File (*.xm" +
                "l)|*.xml";
            this.sfdMainForm.Title = "Save File";
            // 
            // PanelCentre
            // 
            this.PanelCentre.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.PanelCentre.Controls.Add(this.PanelView);
            this.PanelCentre.Controls.Add(this.SplitterCentre);
            this.PanelCentre.Controls.Add(this.PanelDapList);
            this.PanelCentre.Location = new System.Drawing.Point(0, 27);
            this.PanelCentre.Name = "PanelCentre";
            this.PanelCentre.Padding = new System.Windows.Forms.Padding(4);
            this.PanelCentre.Size = new System.Drawing.Size(929, 531);
            this.PanelCentre.TabIndex = 10;
            // 
            // PanelView
            // 
            this.PanelView.AutoScroll = true;
            this.PanelView.Controls.Add(this.PanelMap);
            this.PanelView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelView.Location = new System.Drawing.Point(119, 4);
            this.PanelView.Name = "PanelView";
            this.PanelView.Size = new System.Drawing.Size(806, 523);
            this.PanelView.TabIndex = 0;
            this.PanelView.ZoomLevel = 1F;
            this.PanelView.Click += new System.EventHandler(this.PanelView_Click);
            // 
            // PanelMap
            // 
            this.PanelMap.AllowDrop = true;
            this.PanelMap.Area = null;
            this.PanelMap.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PanelMap.ContextMenu = this.ContextMenuMap;
            this.PanelMap.DapColor = System.Drawing.Color.Empty;
            this.PanelMap.DapShowAll = false;
            this.PanelMap.DapShowInfo = true;
            this.PanelMap.DapShowMac = true;
            this.PanelMap.DapShowRpn = false;
            this.PanelMap.GridColor = System.Drawing.Color.Empty;
            this.PanelMap.GridSize = 0;
            this.PanelMap.GridVisible = false;
            this.PanelMap.LineColor = System.Drawing.Color.Empty;
            this.PanelMap.LineDrawMode = false;
            this.PanelMap.LineWeight = 0F;
            this.PanelMap.Location = new System.Drawing.Point(0, 0);
            this.PanelMap.Name = "PanelMap";
            this.PanelMap.OutlineColor = System.Drawing.Color.Empty;
            this.PanelMap.OutlineWeight = 0F;
            this.PanelMap.SelectColor = System.Drawing.Color.Empty;
            this.PanelMap.SelectedBuilding = null;
            this.PanelMap.SelectedDap = null;
            this.PanelMap.SelectedFloor = 0;
            this.PanelMap.SelectedLine = null;
            this.PanelMap.SelectWeight = 0F;
            this.PanelMap.ShowDapsInBuilding = true;
            this.PanelMap.ShowLinesInBuilding = true;
            this.PanelMap.Size = new System.Drawing.Size(806, 523);
            this.PanelMap.SnapToGrid = false;
            this.PanelMap.State = LocationBuilder.MapPanel.ViewState.LocationView;
            this.PanelMap.TabIndex = 2;
            this.PanelMap.TextColor = System.Drawing.Color.Empty;
            this.PanelMap.SelectionChanged += new System.EventHandler(this.PanelMap_SelectionChanged);
            this.PanelMap.DragOver += new System.Windows.Forms.DragEventHandler(this.PanelMap_DragOver);
            this.PanelMap.MouseMove += new System.Windows.Forms.MouseEventHandler(this.PanelMap_MouseMove);
            this.PanelMap.DragDrop += new System.Windows.Forms.DragEventHandler(this.PanelMap_DragDrop);
            this.PanelMap.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.PanelMap_GiveFeedback);
            // 
            // PanelDapList
            // 
            this.PanelDapList.Controls.Add(this.ComboBoxDapList);
            this.PanelDapList.Controls.Add(this.ListBoxDapList);
            this.PanelDapList.Dock = System.Windows.Forms.DockStyle.Left;
            this.PanelDapList.Location = new System.Drawing.Point(4, 4);
            this.PanelDapList.Name = "PanelDapList";
            this.PanelDapList.Size = new System.Drawing.Size(112, 523);
            this.PanelDapList.TabIndex = 11;
            // 
            // ComboBoxDapList
            // 
            this.ComboBoxDapList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ComboBoxDapList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxDapList.Location = new System.Drawing.Point(0, 0);
            this.ComboBoxDapList.Name = "ComboBoxDapList";
            this.ComboBoxDapList.Size = new System.Drawing.Size(112, 21);
            this.ComboBoxDapList.TabIndex = 0;
            this.ComboBoxDapList.SelectedIndexChanged += new System.EventHandler(this.ComboBoxDapList_SelectedIndexChanged);
            // 
            // printDocMap
            // 
            this.printDocMap.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.PrintDocMap_PrintPage);
            this.printDocMap.EndPrint += new System.Drawing.Printing.PrintEventHandler(this.PrintDocMap_EndPrint);
            this.printDocMap.BeginPrint += new System.Drawing.Printing.PrintEventHandler(this.PrintDocMap_BeginPrint);
            // 
            // MenuStripMain
            // 
            this.MenuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemFile,
            this.ToolStripMenuItemSearch,
            this.toolsToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.MenuStripMain.Location = new System.Drawing.Point(0, 0);
            this.MenuStripMain.Name = "MenuStripMain";
            this.MenuStripMain.Size = new System.Drawing.Size(929, 24);
            this.MenuStripMain.TabIndex = 11;
            this.MenuStripMain.Text = "menuStrip1";
            // 
            // ToolStripMenuItemFile
            // 
            this.ToolStripMenuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemNew,
            this.ToolStripMenuItemOpen,
            this.ToolStripSeparator,
            this.ToolStripMenuItemSave,
            this.ToolStripMenuItemSaveAs,
            this.ToolStripSeparator6,
            this.ToolStripMenuItemImport,
            this.ToolStripMenuItemExport,
            this.ToolStripSeparator1,
            this.ToolStripMenuItemPageSetup,
            this.printPreviewToolStripMenuItem,
            this.ToolStripMenuItemPrint,
            this.ToolStripSeparator2,
            this.ToolStripMenuItemExit});
            this.ToolStripMenuItemFile.Name = "ToolStripMenuItemFile";
            this.ToolStripMenuItemFile.Size = new System.Drawing.Size(35, 20);
            this.ToolStripMenuItemFile.Text = "&File";
            // 
            // ToolStripMenuItemNew
            // 
            this.ToolStripMenuItemNew.Image = ((System.Drawing.Image)(resources.GetObject("ToolStripMenuItemNew.Image")));
            this.ToolStripMenuItemNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ToolStripMenuItemNew.Name = "ToolStripMenuItemNew";
            this.ToolStripMenuItemNew.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.ToolStripMenuItemNew.Size = new System.Drawing.Size(153, 22);
            this.ToolStripMenuItemNew.Text = "&New";
            this.ToolStripMenuItemNew.Click += new System.EventHandler(this.MenuItemFileNew_Click);
            // 
            // ToolStripMenuItemOpen
            // 
            this.ToolStripMenuItemOpen.Image = ((System.Drawing.Image)(resources.GetObject("ToolStripMenuItemOpen.Image")));
            this.ToolStripMenuItemOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ToolStripMenuItemOpen.Name = "ToolStripMenuItemOpen";
            this.ToolStripMenuItemOpen.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.ToolStripMenuItemOpen.Size = new System.Drawing.Size(153, 22);
            this.ToolStripMenuItemOpen.Text = "&Open";
            this.ToolStripMenuItemOpen.Click += new System.EventHandler(this.MenuItemFileOpen_Click);
            // 
            // ToolStripSeparator
            // 
            this.ToolStripSeparator.Name = "ToolStripSeparator";
            this.ToolStripSeparator.Size = new System.Drawing.Size(150, 6);
            // 
            // ToolStripMenuItemSave
            // 
            this.ToolStripMenuItemSave.Image = ((System.Drawing.Image)(resources.GetObject("ToolStripMenuItemSave.Image")));
            this.ToolStripMenuItemSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ToolStripMenuItemSave.Name = "ToolStripMenuItemSave";
            this.ToolStripMenuItemSave.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.ToolStripMenuItemSave.Size = new System.Drawing.Size(153, 22);
            this.ToolStripMenuItemSave.Text = "&Save";
            this.ToolStripMenuItemSave.Click += new System.EventHandler(this.MenuItemFileSave_Click);
            // 
            // ToolStripMenuItemSaveAs
            // 
            this.ToolStripMenuItemSaveAs.Name = "ToolStripMenuItemSaveAs";
            this.ToolStripMenuItemSaveAs.Size = new System.Drawing.Size(153, 22);
            this.ToolStripMenuItemSaveAs.Text = "Save &As";
            this.ToolStripMenuItemSaveAs.Click += new System.EventHandler(this.MenuItemFileSaveAs_Click);
            // 
            // ToolStripSeparator6
            // 
            this.ToolStripSeparator6.Name = "ToolStripSeparator6";
            this.ToolStripSeparator6.Size = new System.Drawing.Size(150, 6);
            // 
            // ToolStripMenuItemImport
            // 
            this.ToolStripMenuItemImport.Name = "ToolStripMenuItemImport";
            this.ToolStripMenuItemImport.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.I)));
            this.ToolStripMenuItemImport.Size = new System.Drawing.Size(153, 22);
            this.ToolStripMenuItemImport.Text = "Import";
            this.ToolStripMenuItemImport.Click += new System.EventHandler(this.MenuItemFileImport_Click);
            // 
            // ToolStripMenuItemExport
            // 
            this.ToolStripMenuItemExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemExportVisadmFile,
            this.ToolStripMenuItemExportRpnadmFile});
            this.ToolStripMenuItemExport.Name = "ToolStripMenuItemExport";
            this.ToolStripMenuItemExport.Size = new System.Drawing.Size(153, 22);
            this.ToolStripMenuItemExport.Text = "Export";
            // 
            // ToolStripMenuItemExportVisadmFile
            // 
            this.ToolStripMenuItemExportVisadmFile.Name = "ToolStripMenuItemExportVisadmFile";
            this.ToolStripMenuItemExportVisadmFile.Size = new System.Drawing.Size(177, 22);
            this.ToolStripMenuItemExportVisadmFile.Text = "Dummy visibility file";
            this.ToolStripMenuItemExportVisadmFile.Click += new System.EventHandler(this.MenuItemExportVisibility_Click);
            // 
            // ToolStripMenuItemExportRpnadmFile
            // 
            this.ToolStripMenuItemExportRpnadmFile.Name = "ToolStripMenuItemExportRpnadmFile";
            this.ToolStripMenuItemExportRpnadmFile.Size = new System.Drawing.Size(177, 22);
            this.ToolStripMenuItemExportRpnadmFile.Text = "RPN adm file";
            this.ToolStripMenuItemExportRpnadmFile.Click += new System.EventHandler(this.MenuItemExportRpnAdm_Click);
            // 
            // ToolStripSeparator1
            // 
            this.ToolStripSeparator1.Name = "ToolStripSeparator1";
            this.ToolStripSeparator1.Size = new System.Drawing.Size(150, 6);
            // 
            // ToolStripMenuItemPageSetup
            // 
            this.ToolStripMenuItemPageSetup.Name = "ToolStripMenuItemPageSetup";
            this.ToolStripMenuItemPageSetup.Size = new System.Drawing.Size(153, 22);
            this.ToolStripMenuItemPageSetup.Text = "Page Setup";
            this.ToolStripMenuItemPageSetup.Click += new System.EventHandler(this.ToolStripMenuItemPageSetup_Click);
            // 
            // printPreviewToolStripMenuItem
            // 
            this.printPreviewToolStripMenuItem.Name = "printPreviewToolStripMenuItem";
            this.printPreviewToolStripMenuItem.Size = new System.Drawing.Size(153, 22);
            this.printPreviewToolStripMenuItem.Text = "Print Preview";
            this.printPreviewToolStripMenuItem.Click += new System.EventHandler(this.ToolStripMenuItemPrintPreview_Click);
            // 
            // ToolStripMenuItemPrint
            // 
            this.ToolStripMenuItemPrint.Image = ((System.Drawing.Image)(resources.GetObject("ToolStripMenuItemPrint.Image")));
            this.ToolStripMenuItemPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ToolStripMenuItemPrint.Name = "ToolStripMenuItemPrint";
            this.ToolStripMenuItemPrint.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P)));
            this.ToolStripMenuItemPrint.Size = new System.Drawing.Size(153, 22);
            this.ToolStripMenuItemPrint.Text = "&Print";
            this.ToolStripMenuItemPrint.Click += new System.EventHandler(this.MenuItemFilePrint_Click);
            // 
            // ToolStripSeparator2
            // 
            this.ToolStripSeparator2.Name = "ToolStripSeparator2";
            this.ToolStripSeparator2.Size = new System.Drawing.Size(150, 6);
            // 
            // ToolStripMenuItemExit
            // 
            this.ToolStripMenuItemExit.Name = "ToolStripMenuItemExit";
            this.ToolStripMenuItemExit.Size = new System.Drawing.Size(153, 22);
            this.ToolStripMenuItemExit.Text = "E&xit";
            this.ToolStripMenuItemExit.Click += new System.EventHandler(this.MenuItemFileExit_Click);
            // 
            // ToolStripMenuItemSearch
            // 
            this.ToolStripMenuItemSearch.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemFind});
            this.ToolStripMenuItemSearch.Name = "ToolStripMenuItemSearch";
            this.ToolStripMenuItemSearch.Size = new System.Drawing.Size(52, 20);
            this.ToolStripMenuItemSearch.Text = "Search";
            // 
            // ToolStripMenuItemFind
            // 
            this.ToolStripMenuItemFind.Name = "ToolStripMenuItemFind";
            this.ToolStripMenuItemFind.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)));
            this.ToolStripMenuItemFind.Size = new System.Drawing.Size(143, 22);
            this.ToolStripMenuItemFind.Text = "Find";
            this.ToolStripMenuItemFind.Click += new System.EventHandler(this.MenuItemViewSearch_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.customizeToolStripMenuItem,
            this.ToolStripMenuItemOptions});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.toolsToolStripMenuItem.Text = "&Tools";
            // 
            // customizeToolStripMenuItem
            // 
            this.customizeToolStripMenuItem.Enabled = false;
            this.customizeToolStripMenuItem.Name = "customizeToolStripMenuItem";
            this.customizeToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.customizeToolStripMenuItem.Text = "&Customize";
            // 
            // ToolStripMenuItemOptions
            // 
            this.ToolStripMenuItemOptions.Name = "ToolStripMenuItemOptions";
            this.ToolStripMenuItemOptions.Size = new System.Drawing.Size(134, 22);
            this.ToolStripMenuItemOptions.Text = "&Options";
            this.ToolStripMenuItemOptions.Click += new System.EventHandler(this.MenuItemSettings_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.zoomToolStripMenuItem,
            this.ToolStripMenuItemShow,
            this.ToolStripMenuItemLocationView});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(41, 20);
            this.viewToolStripMenuItem.Text = "&View";
            // 
            // zoomToolStripMenuItem
            // 
            this.zoomToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripComboBoxZoom});
            this.zoomToolStripMenuItem.Name = "zoomToolStripMenuItem";
            this.zoomToolStripMenuItem.Size = new System.Drawing.Size(150, 22);
            this.zoomToolStripMenuItem.Text = "Zoom";
            // 
            // ToolStripComboBoxZoom
            // 
            this.ToolStripComboBoxZoom.Name = "ToolStripComboBoxZoom";
            this.ToolStripComboBoxZoom.Size = new System.Drawing.Size(121, 21);
            this.ToolStripComboBoxZoom.SelectedIndexChanged += new System.EventHandler(this.ToolStripComboBoxZoom_SelectedIndexChanged);
            this.ToolStripComboBoxZoom.Click += new System.EventHandler(this.ToolStripComboBoxZoom_Click);
            // 
            // ToolStripMenuItemShow
            // 
            this.ToolStripMenuItemShow.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemShowRpn,
            this.ToolStripMenuItemShowMac,
            this.ToolStripMenuItemShowInfo,
            this.ToolStripMenuItemShowAll});
            this.ToolStripMenuItemShow.Image = ((System.Drawing.Image)(resources.GetObject("ToolStripMenuItemShow.Image")));
            this.ToolStripMenuItemShow.Name = "ToolStripMenuItemShow";
            this.ToolStripMenuItemShow.Size = new System.Drawing.Size(150, 22);
            this.ToolStripMenuItemShow.Text = "Show DAP";
            // 
            // ToolStripMenuItemShowRpn
            // 
            this.ToolStripMenuItemShowRpn.Checked = true;
            this.ToolStripMenuItemShowRpn.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ToolStripMenuItemShowRpn.Name = "ToolStripMenuItemShowRpn";
            this.ToolStripMenuItemShowRpn.Size = new System.Drawing.Size(148, 22);
            this.ToolStripMenuItemShowRpn.Text = "RPN";
            this.ToolStripMenuItemShowRpn.CheckStateChanged += new System.EventHandler(this.ToolStripMenuItemShowRpn_CheckStateChanged);
            this.ToolStripMenuItemShowRpn.Click += new System.EventHandler(this.ToolStripMenuItemShowRpn_Click);
            // 
            // ToolStripMenuItemShowMac
            // 
            this.ToolStripMenuItemShowMac.Name = "ToolStripMenuItemShowMac";
            this.ToolStripMenuItemShowMac.Size = new System.Drawing.Size(148, 22);
            this.ToolStripMenuItemShowMac.Text = "MAC address";
            this.ToolStripMenuItemShowMac.CheckStateChanged += new System.EventHandler(this.ToolStripMenuItemShowMac_CheckStateChanged);
            this.ToolStripMenuItemShowMac.Click += new System.EventHandler(this.ToolStripMenuItemShowMac_Click);
            // 
            // ToolStripMenuItemShowInfo
            // 
            this.ToolStripMenuItemShowInfo.Name = "ToolStripMenuItemShowInfo";
            this.ToolStripMenuItemShowInfo.Size = new System.Drawing.Size(148, 22);
            this.ToolStripMenuItemShowInfo.Text = "Info";
            this.ToolStripMenuItemShowInfo.CheckStateChanged += new System.EventHandler(this.ToolStripMenuItemShowInfo_CheckStateChanged);
            this.ToolStripMenuItemShowInfo.Click += new System.EventHandler(this.ToolStripMenuItemShowInfo_Click);
            // 
            // ToolStripMenuItemShowAll
            // 
            this.ToolStripMenuItemShowAll.Name = "ToolStripMenuItemShowAll";
            this.ToolStripMenuItemShowAll.Size = new System.Drawing.Size(148, 22);
            this.ToolStripMenuItemShowAll.Text = "All";
            this.ToolStripMenuItemShowAll.CheckStateChanged += new System.EventHandler(this.ToolStripMenuItemShowAll_CheckStateChanged);
            this.ToolStripMenuItemShowAll.Click += new System.EventHandler(this.ToolStripMenuItemShowAll_Click);
            // 
            // ToolStripMenuItemLocationView
            // 
            this.ToolStripMenuItemLocationView.Name = "ToolStripMenuItemLocationView";
            this.ToolStripMenuItemLocationView.Size = new System.Drawing.Size(150, 22);
            this.ToolStripMenuItemLocationView.Text = "Location view";
            this.ToolStripMenuItemLocationView.Click += new System.EventHandler(this.ToolStripMenuItemLocationView_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripMenuItemShowReleaseNotes,
            this.toolStripSeparator5,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // ToolStripMenuItemShowReleaseNotes
            // 
            this.ToolStripMenuItemShowReleaseNotes.Name = "ToolStripMenuItemShowReleaseNotes";
            this.ToolStripMenuItemShowReleaseNotes.Size = new System.Drawing.Size(179, 22);
            this.ToolStripMenuItemShowReleaseNotes.Text = "Show release notes";
            this.ToolStripMenuItemShowReleaseNotes.Click += new System.EventHandler(this.MenuItemHelpShowReleaseNotes_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(176, 6);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(179, 22);
            this.aboutToolStripMenuItem.Text = "&About...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.MenuItemHelpShowAbout_Click);
            // 
            // ButtonEdit
            // 
            this.ButtonEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ButtonEdit.Enabled = false;
            this.ButtonEdit.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ButtonEdit.Location = new System.Drawing.Point(12, 600);
            this.ButtonEdit.Name = "ButtonEdit";
            this.ButtonEdit.Size = new System.Drawing.Size(85, 30);
            this.ButtonEdit.TabIndex = 5;
            this.ButtonEdit.Text = "Edit";
            this.ButtonEdit.TextChanged += new System.EventHandler(this.ButtonEdit_TextChanged);
            this.ButtonEdit.Click += new System.EventHandler(this.ButtonEdit_Click);
            // 
            // ButtonCreateArea
            // 
            this.ButtonCreateArea.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ButtonCreateArea.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ButtonCreateArea.Location = new System.Drawing.Point(12, 564);
            this.ButtonCreateArea.Name = "ButtonCreateArea";
            this.ButtonCreateArea.Size = new System.Drawing.Size(85, 30);
            this.ButtonCreateArea.TabIndex = 3;
            this.ButtonCreateArea.Text = "Create Area";
            this.ButtonCreateArea.Click += new System.EventHandler(this.ButtonCreateArea_Click);
            // 
            // ButtonDeleteFloor
            // 
            this.ButtonDeleteFloor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ButtonDeleteFloor.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ButtonDeleteFloor.Location = new System.Drawing.Point(103, 600);
            this.ButtonDeleteFloor.Name = "ButtonDeleteFloor";
            this.ButtonDeleteFloor.Size = new System.Drawing.Size(85, 30);
            this.ButtonDeleteFloor.TabIndex = 7;
            this.ButtonDeleteFloor.Text = "Delete Floor";
            this.ButtonDeleteFloor.Click += new System.EventHandler(this.ButtonDeleteFloor_Click);
            // 
            // ButtonAddFloor
            // 
            this.ButtonAddFloor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ButtonAddFloor.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ButtonAddFloor.Location = new System.Drawing.Point(103, 564);
            this.ButtonAddFloor.Name = "ButtonAddFloor";
            this.ButtonAddFloor.Size = new System.Drawing.Size(85, 30);
            this.ButtonAddFloor.TabIndex = 6;
            this.ButtonAddFloor.Text = "Add Fl&oor";
            this.ButtonAddFloor.Click += new System.EventHandler(this.ButtonAddFloor_Click);
            // 
            // LabelLineColor
            // 
            this.LabelLineColor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.LabelLineColor.AutoSize = true;
            this.LabelLineColor.Enabled = false;
            this.LabelLineColor.Location = new System.Drawing.Point(430, 609);
            this.LabelLineColor.Name = "LabelLineColor";
            this.LabelLineColor.Size = new System.Drawing.Size(59, 13);
            this.LabelLineColor.TabIndex = 33;
            this.LabelLineColor.Text = "Line color :";
            // 
            // LabelLineWeight
            // 
            this.LabelLineWeight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.LabelLineWeight.AutoSize = true;
            this.LabelLineWeight.Enabled = false;
            this.LabelLineWeight.Location = new System.Drawing.Point(295, 609);
            this.LabelLineWeight.Name = "LabelLineWeight";
            this.LabelLineWeight.Size = new System.Drawing.Size(67, 13);
            this.LabelLineWeight.TabIndex = 31;
            this.LabelLineWeight.Text = "Line weight :";
            // 
            // NumericUpDownWeight
            // 
            this.NumericUpDownWeight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.NumericUpDownWeight.Enabled = false;
            this.NumericUpDownWeight.Location = new System.Drawing.Point(368, 606);
            this.NumericUpDownWeight.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.NumericUpDownWeight.Name = "NumericUpDownWeight";
            this.NumericUpDownWeight.ReadOnly = true;
            this.NumericUpDownWeight.Size = new System.Drawing.Size(56, 20);
            this.NumericUpDownWeight.TabIndex = 11;
            this.NumericUpDownWeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.NumericUpDownWeight.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.NumericUpDownWeight.ValueChanged += new System.EventHandler(this.NumericUpDownWeightWeight_ValueChanged);
            // 
            // TextBoxLineColor
            // 
            this.TextBoxLineColor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.TextBoxLineColor.Enabled = false;
            this.TextBoxLineColor.Location = new System.Drawing.Point(495, 606);
            this.TextBoxLineColor.Name = "TextBoxLineColor";
            this.TextBoxLineColor.ReadOnly = true;
            this.TextBoxLineColor.Size = new System.Drawing.Size(56, 20);
            this.TextBoxLineColor.TabIndex = 10;
            this.TextBoxLineColor.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.TextBoxLineColor.DoubleClick += new System.EventHandler(this.TextBoxLineColor_DoubleClick);
            // 
            // CheckBoxDrawLine
            // 
            this.CheckBoxDrawLine.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.CheckBoxDrawLine.Appearance = System.Windows.Forms.Appearance.Button;
            this.CheckBoxDrawLine.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.CheckBoxDrawLine.Location = new System.Drawing.Point(194, 599);
            this.CheckBoxDrawLine.Name = "CheckBoxDrawLine";
            this.CheckBoxDrawLine.Size = new System.Drawing.Size(85, 30);
            this.CheckBoxDrawLine.TabIndex = 9;
            this.CheckBoxDrawLine.Text = "Draw line";
            this.CheckBoxDrawLine.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.CheckBoxDrawLine.Click += new System.EventHandler(this.CheckBoxDrawLine_Click);
            this.CheckBoxDrawLine.Click += new System.EventHandler(this.CheckBoxDrawLine_CheckedChanged);
            // 
            // ButtonAddBuilding
            // 
            this.ButtonAddBuilding.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ButtonAddBuilding.Enabled = false;
            this.ButtonAddBuilding.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ButtonAddBuilding.Location = new System.Drawing.Point(12, 564);
            this.ButtonAddBuilding.Name = "ButtonAddBuilding";
            this.ButtonAddBuilding.Size = new System.Drawing.Size(85, 30);
            this.ButtonAddBuilding.TabIndex = 4;
            this.ButtonAddBuilding.Text = "Add &Building";
            this.ButtonAddBuilding.Click += new System.EventHandler(this.ButtonAddBuilding_Click);
            // 
            // ButtonAddDap
            // 
            this.ButtonAddDap.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ButtonAddDap.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.ButtonAddDap.Location = new System.Drawing.Point(194, 564);
            this.ButtonAddDap.Name = "ButtonAddDap";
            this.ButtonAddDap.Size = new System.Drawing.Size(85, 30);
            this.ButtonAddDap.TabIndex = 8;
            this.ButtonAddDap.Text = "Add &DAP";
            this.ButtonAddDap.Click += new System.EventHandler(this.ButtonAddDap_Click);
            // 
            // ComboBoxBuildings
            // 
            this.ComboBoxBuildings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ComboBoxBuildings.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxBuildings.Location = new System.Drawing.Point(676, 570);
            this.ComboBoxBuildings.Name = "ComboBoxBuildings";
            this.ComboBoxBuildings.Size = new System.Drawing.Size(120, 21);
            this.ComboBoxBuildings.Sorted = true;
            this.ComboBoxBuildings.TabIndex = 12;
            this.ComboBoxBuildings.SelectedIndexChanged += new System.EventHandler(this.ComboBoxBuildings_SelectedIndexChanged);
            // 
            // LabelBuilding
            // 
            this.LabelBuilding.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.LabelBuilding.AutoSize = true;
            this.LabelBuilding.Location = new System.Drawing.Point(620, 573);
            this.LabelBuilding.Name = "LabelBuilding";
            this.LabelBuilding.Size = new System.Drawing.Size(50, 13);
            this.LabelBuilding.TabIndex = 38;
            this.LabelBuilding.Text = "Building :";
            // 
            // DomainUpDownFloor
            // 
            this.DomainUpDownFloor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.DomainUpDownFloor.CausesValidation = false;
            this.DomainUpDownFloor.Location = new System.Drawing.Point(853, 571);
            this.DomainUpDownFloor.Name = "DomainUpDownFloor";
            this.DomainUpDownFloor.ReadOnly = true;
            this.DomainUpDownFloor.Size = new System.Drawing.Size(64, 20);
            this.DomainUpDownFloor.Sorted = true;
            this.DomainUpDownFloor.TabIndex = 13;
            this.DomainUpDownFloor.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.DomainUpDownFloor.SelectedItemChanged += new System.EventHandler(this.DomainUpDownFloor_SelectedItemChanged);
            this.DomainUpDownFloor.Click += new System.EventHandler(this.DomainUpDownFloor_Click);
            // 
            // LabelFloor
            // 
            this.LabelFloor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.LabelFloor.AutoSize = true;
            this.LabelFloor.Location = new System.Drawing.Point(811, 573);
            this.LabelFloor.Name = "LabelFloor";
            this.LabelFloor.Size = new System.Drawing.Size(36, 13);
            this.LabelFloor.TabIndex = 37;
            this.LabelFloor.Text = "Floor :";
            // 
            // PageSetupDialog
            // 
            this.PageSetupDialog.Document = this.printDocMap;
            this.PageSetupDialog.MinMargins = new System.Drawing.Printing.Margins(75, 75, 75, 75);
            // 
            // PrintPreviewDialog
            // 
            this.PrintPreviewDialog.AutoScrollMargin = new System.Drawing.Size(0, 0);
            this.PrintPreviewDialog.AutoScrollMinSize = new System.Drawing.Size(0, 0);
            this.PrintPreviewDialog.ClientSize = new System.Drawing.Size(400, 300);
            this.PrintPreviewDialog.Document = this.printDocMap;
            this.PrintPreviewDialog.Enabled = true;
            this.PrintPreviewDialog.Icon = ((System.Drawing.Icon)(resources.GetObject("PrintPreviewDialog.Icon")));
            this.PrintPreviewDialog.Name = "PrintPreviewDialog";
            this.PrintPreviewDialog.Visible = false;
            // 
            // FormMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(929, 638);
            this.Controls.Add(this.ComboBoxBuildings);
            this.Controls.Add(this.LabelBuilding);
            this.Controls.Add(this.DomainUpDownFloor);
            this.Controls.Add(this.LabelFloor);
            this.Controls.Add(this.LabelLineColor);
            this.Controls.Add(this.LabelLineWeight);
            this.Controls.Add(this.NumericUpDownWeight);
            this.Controls.Add(this.TextBoxLineColor);
            this.Controls.Add(this.CheckBoxDrawLine);
            this.Controls.Add(this.ButtonAddBuilding);
            this.Controls.Add(this.ButtonAddDap);
            this.Controls.Add(this.ButtonEdit);
            this.Controls.Add(this.ButtonCreateArea);
            this.Controls.Add(this.ButtonDeleteFloor);
            this.Controls.Add(this.ButtonAddFloor);
            this.Controls.Add(this.PanelCentre);
            this.Controls.Add(this.MenuStripMain);
            this.MinimumSize = new System.Drawing.Size(904, 672);
            this.Name = "FormMain";
            this.Text = "Location Builder";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormMain_Closing);
            this.PanelCentre.ResumeLayout(false);
            this.PanelView.ResumeLayout(false);
            this.PanelDapList.ResumeLayout(false);
            this.MenuStripMain.ResumeLayout(false);
            this.MenuStripMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NumericUpDownWeight)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// NumericUpDownWeight is used to select the line weight for drawing lines
        /// </summary>
        private System.Windows.Forms.NumericUpDown NumericUpDownWeight;

        /// <summary>
        /// ComboxBoxDapList contains the strings that determine the way the DAPs are presented in the ListBoxDapList
        /// </summary>
        private System.Windows.Forms.ComboBox ComboBoxDapList;

        /// <summary>
        /// ButtonCreateArea is used for creating a new area, a new location
        /// </summary>
        private System.Windows.Forms.Button ButtonCreateArea;

        private System.Windows.Forms.ContextMenu ContextMenuMap;
        private System.Windows.Forms.MenuItem mnuMapSep1;
        private System.Windows.Forms.MenuItem MenuItemMapAddBuilding;
        private System.Windows.Forms.MenuItem MenuItemMapAddDap;
        private System.Windows.Forms.MenuItem MenuItemMapAddLine;
        private System.Windows.Forms.MenuItem MenuItemMapDelete;
        private System.Windows.Forms.MenuItem MenuItemMapMove;
        private System.Windows.Forms.MenuItem MenuItemMapMoveToDapList;
        private System.Windows.Forms.MenuItem MenuItemMapMoveToFloor;
        private System.Windows.Forms.MenuItem MenuItemMapSearch;
        private System.Windows.Forms.MenuItem mnuItem3;
        private System.Windows.Forms.OpenFileDialog ofdMainForm;
        /// <summary>
        /// PanelCentre contains the ListBoxDapList that contains the DAPs not (yet) placed in an area and the PanelView object that dispays the area
        /// </summary>
        private System.Windows.Forms.Panel PanelCentre;

        /// <summary>
        /// PanelDapList is the placeholder for ComboBoxDapList and ListBoxDapList
        /// </summary>
        private System.Windows.Forms.Panel PanelDapList;

        /// <summary>
        /// PanelMap is the object that contains the area to be filled with DAPs, buildings and floors
        /// </summary>
        private MapPanel PanelMap;

        /// <summary>
        /// PanelView is an overlay that is used to provide scrollbars to the user
        /// </summary>
        private ZoomPanel PanelView;
        private System.Drawing.Printing.PrintDocument printDocMap;
        private System.Windows.Forms.PrintDialog PrintDialogMap;
        private System.Windows.Forms.SaveFileDialog sfdMainForm;
        private MenuState state;
        private System.Windows.Forms.ToolTip ToolTipMap;
        
        private System.Windows.Forms.MenuStrip MenuStripMain;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemFile;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemNew;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemOpen;
        private System.Windows.Forms.ToolStripSeparator ToolStripSeparator;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemSave;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemSaveAs;
        private System.Windows.Forms.ToolStripSeparator ToolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemPrint;
        private System.Windows.Forms.ToolStripSeparator ToolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemExit;
        private System.Windows.Forms.ToolStripSeparator ToolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemImport;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemExport;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemExportVisadmFile;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem customizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemOptions;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemShowReleaseNotes;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemExportRpnadmFile;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemSearch;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemFind;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zoomToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox ToolStripComboBoxZoom;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemShow;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemShowRpn;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemShowMac;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemShowInfo;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemShowAll;
        /// <summary>
        /// ButtonEdit is used to invoke a form for the selected object (area, building, dap, floor, line)
        /// </summary>
        private System.Windows.Forms.Button ButtonEdit;
        /// <summary>
        /// ButtonDeleteFloor is used to remove a floor.
        /// </summary>
        private System.Windows.Forms.Button ButtonDeleteFloor;
        private System.Windows.Forms.Button ButtonAddFloor;
        private System.Windows.Forms.Label LabelLineColor;
        private System.Windows.Forms.Label LabelLineWeight;
        private System.Windows.Forms.TextBox TextBoxLineColor;
        private System.Windows.Forms.CheckBox CheckBoxDrawLine;
        private System.Windows.Forms.Button ButtonAddBuilding;
        private System.Windows.Forms.Button ButtonAddDap;
        private System.Windows.Forms.ComboBox ComboBoxBuildings;
        private System.Windows.Forms.Label LabelBuilding;
        private System.Windows.Forms.DomainUpDown DomainUpDownFloor;
        private System.Windows.Forms.Label LabelFloor;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemLocationView;
        private System.Windows.Forms.PageSetupDialog PageSetupDialog;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItemPageSetup;
        private System.Windows.Forms.ToolStripMenuItem printPreviewToolStripMenuItem;
        private System.Windows.Forms.PrintPreviewDialog PrintPreviewDialog;
        private System.Windows.Forms.MenuItem MenuItemShowDapInfo;
    }
}
