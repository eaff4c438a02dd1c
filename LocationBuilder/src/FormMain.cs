/*
 * Drives the main editing window. It keeps one Area as the layout model, shows it in PanelMap, and
 * turns menu, button, drag-and-drop and map-selection events into dialog-based edits of the area
 * and its floors, buildings, DAPs and lines. Selections from the map or the unplaced DAP list pass
 * through the Selection setter. Its per-type handlers set the Edit caption, and that caption in
 * turn enables ButtonEdit. A MenuState keeps a list of controls for each program state, and
 * State_StateChange applies them. Unsaved changes are detected by comparing area.GetHashCode with
 * the hash stored at the last new, open or save. FormMain_Load must run first, because it creates
 * both area and state.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

using AlneTra.CommonLibrary;
using IPDect.CommonLibrary;
using IPDect.DrawingObjectsLibrary;

namespace LocationBuilder
{
    public partial class FormMain : MyForm
    {
        /// <summary>
        /// Length of the plain "Edit" caption, used by ButtonEdit_TextChanged.
        /// </summary>
        private const int EditLength = 4;
        /// <summary>
        /// Set in FormMain_Load; the About box takes its OEM name from it.
        /// </summary>
        private static DCAppConfig appCfg;

        /// <summary>
        /// width of list with DAPs
        /// </summary>
        private readonly int dapListBoxWidth;

        /// <summary>
        /// The layout being edited. FormMain_Load creates it, and MenuItemFileNew_Click empties it
        /// in place instead of replacing it, so PanelMap.Area keeps pointing at the same object.
        /// Almost every handler dereferences it without a null check.
        /// </summary>
        private Area area;
        /// <summary>
        /// Default fill color for a new area. It is handed to FormArea in ButtonCreateArea_Click
        /// and applied to old-format files in ReadLocationFile. FormMain_Load reads it from
        /// settings, the Options dialog changes it, and ExitProgram stores it.
        /// </summary>
        private Color areaColor;
        /// <summary>
        /// Hash of the area at the last new, open or save.
        /// </summary>
        private int areaHash;
        /// <summary>
        /// Default fill color for buildings. HandleAddBuilding offers it in the form, and
        /// ReadLocationFile applies it to old-format files when the user asks for defaults.
        /// </summary>
        private Color buildingColor;
        /// <summary>
        /// The building picked through the building box or the map. It is kept apart from
        /// PanelMap.SelectedBuilding, which is what decides the view. AreaSelected and
        /// MenuItemFileNew_Click set it back to null.
        /// </summary>
        private Building selectedBuilding;
        /// <summary>
        /// The last object routed through the Selection setter. ButtonEdit_Click and
        /// MenuItemShowDapInfo_Click branch on its runtime type, while the context-menu handlers
        /// read PanelMap.Selection instead.
        /// </summary>
        private object selection;
        /// <summary>
        /// Name of the selected building or area, shown in the building box.
        /// </summary>
        private string selectionName = String.Empty;
        /// <summary>
        /// Default fill color for new floors. HandleAddFloor resets the form to it on every pass of
        /// its loop.
        /// </summary>
        private Color floorColor;
        /// <summary>
        /// Path that Save writes to. When it is empty, Save asks for a name first. ReadLocationFile
        /// and the Save dialog set it, and New clears it.
        /// </summary>
        private String fileName = String.Empty;
        /// <summary>
        /// Number format handed to the edit forms, set by SetFormatString.
        /// </summary>
        private String formatString = String.Empty;
        /// <summary>
        /// rectangle used to drag DAPs out of the ListBoxDapList into the area.
        /// </summary>
        private RectangleF dapListDragBox;
        /// <summary>
        /// Set while a Show-menu handler updates the other items, so that their CheckStateChanged
        /// handlers do nothing.
        /// </summary>
        private bool ignoreEvent;
        /// <summary>
        /// Number of the next area floor to print.
        /// </summary>
        private int printPageCount;
        /// <summary>
        /// When false, mouse moves leave the coordinate tooltip alone.
        /// </summary>
        private bool showCoordinate = true;
        /// <summary>
        /// Set by ExitProgram: the Closing that Application.Exit raises then asks nothing more.
        /// </summary>
        private bool exiting;

        /// <summary>
        /// Constructor. No parameters. Constructs the form.
        /// </summary>
        public FormMain()
        {
            // Must come first: it creates every control and attaches the event handlers, and the
            // next statement reads the list width from the control it creates.
            InitializeComponent();

            // Kept because ListBoxDapList_Populate collapses the list panel to 0 and needs the
            // original width to restore it.
            dapListBoxWidth = ListBoxDapList.Width;
        }

        /// <summary>
        /// Routes a new selection to the handler for its type. Any other non-null object is handled
        /// as the area and cast to Area; null clears the selection.
        /// </summary>
        private object Selection
        {
            // The property has only a setter. Code that needs the current selection reads the
            // selection field directly.
            set
            {
                // The field is stored before dispatching because AreaSelected and BuildingSelected
                // cast the field, not value.
                selection = value;
                // Cleared first so that only AreaSelected and BuildingSelected leave a name
                // behind. PanelMap_SelectionChanged reads it right after this setter to fill the
                // building box.
                selectionName = String.Empty;

                // ListBoxDapList passes null when no item is selected. That path ends in
                // NothingSelected, whose "Edit" caption disables ButtonEdit.
                if (selection != null)
                {
                    if (value is Building)
                        BuildingSelected();
                    else if (value is Dap)
                        DapSelected();
                    else if (value is Floor)
                        FloorSelected();
                    else if (value is Line)
                        LineSelected();
                    else
                        AreaSelected();
                }
                else
                    NothingSelected();
            }
        }

        /// <summary>
        /// Reads a setting: first the current value, then the value kept from the previous
        /// application version, then defaultValue. Text other than "True" or "False" makes
        /// bool.Parse throw, and FormMain_Load reports that before exiting.
        /// </summary>
        private static bool GetSetting(String field, bool defaultValue)
        {
            // Returned unchanged when the setting has neither a current value nor one from the
            // previous version.
            bool returnValue = defaultValue;

            // Indexing Settings.Default by name reads the current value. A null there falls
            // through to the previous-version lookup.
            if (Properties.Settings.Default[field] != null)
            {
                // The stored value is turned into text and parsed back, so it works whether the
                // setting holds a bool or a string.
                returnValue = bool.Parse(Properties.Settings.Default.PropertyValues[field].PropertyValue.ToString());
            }
            else if (Properties.Settings.Default.GetPreviousVersion(field) != null)
            {
                // GetPreviousVersion reads the value that an earlier installed version of the
                // application saved.
                returnValue = bool.Parse(Properties.Settings.Default.GetPreviousVersion(field).ToString());
            }
            return returnValue;
        }

        /// <summary>
        /// Color settings are cast straight to Color without parsing. A value that is not a Color
        /// throws here, and the general catch in FormMain_Load reports it and exits.
        /// </summary>
        private static Color GetSetting(String field, Color defaultColor)
        {
            Color returnValue = defaultColor;

            if (Properties.Settings.Default[field] != null)
            {
                returnValue = (Color)Properties.Settings.Default.PropertyValues[field].PropertyValue;
            }
            else if (Properties.Settings.Default.GetPreviousVersion(field) != null)
            {
                returnValue = (Color)Properties.Settings.Default.GetPreviousVersion(field);
            }
            return returnValue;
        }

        /// <summary>
        /// Numbers are parsed with the invariant culture, so "1.5" reads the same in every locale.
        /// </summary>
        private static float GetSetting(String field, float defaultValue)
        {
            // Returned unchanged when neither lookup finds a value.
            float returnValue = defaultValue;

            if (Properties.Settings.Default[field] != null)
            {
                returnValue = float.Parse(Properties.Settings.Default.PropertyValues[field].PropertyValue.ToString(), CultureInfo.InvariantCulture);
            }
            else if (Properties.Settings.Default.GetPreviousVersion(field) != null)
            {
                returnValue = float.Parse(
                        Properties.Settings.Default.GetPreviousVersion(field).ToString(),
                        CultureInfo.InvariantCulture);
            }
            return returnValue;
        }

        /// <summary>
        /// Integer literal defaults choose this overload. That covers GridSize 25 and also
        /// OutlineWeight 1 and SelectWeight 2, whose int results are then converted to float on
        /// assignment.
        /// </summary>
        private static int GetSetting(String field, int defaultValue)
        {
            int returnValue = defaultValue;

            if (Properties.Settings.Default[field] != null)
            {
                returnValue =
                    int.Parse(Properties.Settings.Default.PropertyValues[field].PropertyValue.ToString(), CultureInfo.InvariantCulture);
            }
            else if (Properties.Settings.Default.GetPreviousVersion(field) != null)
            {
                returnValue =
                    int.Parse(Properties.Settings.Default.GetPreviousVersion(field).ToString(), CultureInfo.InvariantCulture);
            }
            return returnValue;
        }

        /// <summary>
        /// Converts an area point to building-relative coordinates by subtracting the building's
        /// position and origin. Example: a building at (100, 50) with origin (5, 5) maps (120, 70)
        /// to (15, 15).
        /// </summary>
        private static PointF ToBuildingCoordinates(PointF pnt, Map building)
        {
            // Works on local copies of the two coordinates and returns a new point.
            float x = pnt.X;
            float y = pnt.Y;

            Diag.TraceProgramFlow();

            // Both the building's place on the area and its origin offset are taken off. Each axis
            // is handled on its own.
            x -= (building.X + building.OriginF.X);
            y -= (building.Y + building.OriginF.Y);

            return new PointF(x, y);
        }

        private void AreaSelected()
        {
            Diag.TraceProgramFlow();
            Diag.Trace(Diag.TraceLevels.Level0, "Area selected");

            // The caption is longer than four characters, so ButtonEdit_TextChanged enables the
            // button.
            ButtonEdit.Text = "Edit area";
            // Takes the area from the selection. PanelMap_SelectionChanged passes area itself for
            // a null sender, so this is normally the same object.
            area = (Area)selection;
            // Drops any building picked earlier, so building-specific code sees no building while
            // the area is selected.
            selectedBuilding = null;
            // The area name is shown in the building box through selectionName.
            selectionName = area.AreaName;
        }

        /// <summary>
        /// Rebuilds the building list after an edit and selects the same index again. Setting
        /// SelectedIndex raises SelectedIndexChanged.
        /// </summary>
        private void BuildingChanged()
        {
            // The index is saved before repopulating, because Items.Clear in
            // ComboBoxBuildings_Populate drops the selection.
            int index = ComboBoxBuildings.SelectedIndex;

            Diag.TraceProgramFlow();

            ComboBoxBuildings_Populate();
            // Raises ComboBoxBuildings_SelectedIndexChanged. That handler switches view only when
            // the item differs from PanelMap.SelectedBuilding, so restoring the building already
            // shown changes nothing.
            ComboBoxBuildings.SelectedIndex = index;
        }

        private void BuildingSelected()
        {
            Diag.TraceProgramFlow();
            Diag.Trace(Diag.TraceLevels.Level0, "Building selected");

            // The caption length enables ButtonEdit.
            ButtonEdit.Text = "Edit building";
            // The building is also remembered for DomainUpDownFloor_SelectedItemChanged, which
            // uses it to pick a building floor or the building itself.
            selectedBuilding = (Building)selection;
            // The name is shown in the building box by PanelMap_SelectionChanged.
            selectionName = selectedBuilding.Name;
        }

        /// <summary>
        /// Keeps LastDapAdded on the selected area floor pointing at the DAP with the greatest Info
        /// in String.Compare order. Equal Info moves it to the newer DAP. CalculateInfoText and the
        /// RPN proposal in HandleAddDap both read it.
        /// </summary>
        private void Buildings_DapAdded(object sender, EventArgs e)
        {
            // The event's sender is the added DAP itself, not the collection it was added to.
            var dap = (Dap)sender;
            String thisInfo = dap.Info;
            // With no LastDapAdded, the comparison is against the empty string. Any Info compares
            // equal or greater, so the first DAP always becomes LastDapAdded.
            var lastInfo = String.Empty;

            Diag.TraceProgramFlow();

            // The handler is attached to area.Buildings.DapAdded, yet it updates the area floor
            // with the on-screen number. That is where CalculateInfoText and HandleAddDap look
            // first.
            if (area.Floors[PanelMap.SelectedFloor].Daps.LastDapAdded != null)
                lastInfo = area.Floors[PanelMap.SelectedFloor].Daps.LastDapAdded.Info;
            // Example: with "1AP07" as the last Info, a new "1AP08" compares greater and becomes
            // LastDapAdded, while "1AP03" leaves "1AP07" in place. String.Compare here uses the
            // current culture.
            if (String.Compare(thisInfo, lastInfo) >= 0)
                area.Floors[PanelMap.SelectedFloor].Daps.LastDapAdded = dap;
        }

        private void ButtonAddBuilding_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // Unticks the draw-line toggle before a dialog opens. Most dialog handlers in this
            // class start with the same line.
            CheckBoxDrawLine.Checked = false;
            // Buildings are only added in location view. In building view the click does nothing.
            if (PanelMap.State == MapPanel.ViewState.LocationView)
            {
                // The using block disposes the form after HandleAddBuilding returns, including
                // when it leaves early on a warning or Cancel.
                using (FormBuilding buildingForm = new FormBuilding())
                {
                    HandleAddBuilding(buildingForm);
                }
            }
        }

        private void ButtonAddDap_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            CheckBoxDrawLine.Checked = false;
            // No view check here, because HandleAddDap chooses between building and area floors
            // itself.
            using (FormDap dapForm = new FormDap())
            {
                HandleAddDap(dapForm);
            }
        }

        private void ButtonAddFloor_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            CheckBoxDrawLine.Checked = false;
            // HandleAddFloor chooses building or area floors from PanelMap.State and returns
            // without a dialog in any other view.
            using (FormFloor floorForm = new FormFloor())
            {
                HandleAddFloor(floorForm);
            }
        }

        /// <summary>
        /// MenuItemFileNew_Click also calls this with a null sender and null arguments, so the
        /// method must not use either parameter.
        /// </summary>
        private void ButtonCreateArea_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            CheckBoxDrawLine.Checked = false;
            using (FormArea areaForm = new FormArea())
            {
                // The dialog opens with the configured default area color and the current area's
                // size and origin.
                areaForm.FillColor = areaColor;
                // The area always gets floor 0 at its own size, position and colors, with the
                // outline taken from PanelMap.
                areaForm.FloorNumber = 0;
                areaForm.FloorX = area.OriginF.X;
                areaForm.FloorY = area.OriginF.Y;
                areaForm.ObjectWidth = area.Width;
                areaForm.ObjectHeight = area.Height;

                // Nothing is changed on Cancel.
                if (areaForm.ShowDialog() == DialogResult.OK)
                {
                    // Floor 0 is created alongside the area. Each chained assignment below writes
                    // the same dialog value to both.
                    var floor = new Floor(0);

                    area.AreaName = areaForm.AreaName;
                    area.FillColor = floor.FillColor = areaForm.FillColor;
                    area.Height = floor.Height = areaForm.ObjectHeight;
                    area.ImageFile = floor.ImageFile = areaForm.ImageFilename;
                    area.Info = floor.Info = areaForm.ObjectInfo;
                    // Outline color and weight come from the map settings, not from the dialog.
                    area.LineColor = floor.LineColor = PanelMap.OutlineColor;
                    area.LineWeight = floor.LineWeight = PanelMap.OutlineWeight;
                    area.Transparant = floor.Transparant = areaForm.Transparant;
                    area.Width = floor.Width = areaForm.ObjectWidth;
                    area.X = floor.X = areaForm.FloorX;
                    area.Y = floor.Y = areaForm.FloorY;
                    // Grid settings are copied onto the area so that they are saved with the
                    // layout.
                    area.GridSize = PanelMap.GridSize;
                    area.GridVisible = PanelMap.GridVisible;
                    area.Floors.Add(floor);
                    // Picks whole-number or one-decimal display from the new area size.
                    SetFormatString(area);
                    // Floor 0 is selected before DomainUpDownFloorUpdate, so the up-down box shows
                    // the new floor.
                    PanelMap.SelectedFloor = 0;

                    DomainUpDownFloorUpdate();
                    // Enables Add Building at once. State_StateChange also sets this button from
                    // the view state.
                    ButtonAddBuilding.Enabled = true;
                    state.AddState(ProgramState.LocationXmlFileLoaded);
                    // Repaints the map with the new area.
                    PanelMap.Invalidate();
                }
            }
        }

        private void ButtonDeleteFloor_Click(object sender, EventArgs e)
        {
            // Points either to the area's floors or to the shown building's floors, depending on
            // the view.
            FloorCollection floors;

            Diag.TraceProgramFlow();
            // In any view state other than these two, the button does nothing.
            if (PanelMap.State == MapPanel.ViewState.LocationView)
                floors = area.Floors;
            else if (PanelMap.State == MapPanel.ViewState.BuildingView)
                floors = PanelMap.SelectedBuilding.Floors;
            else
                return;

            // Floor collections are indexed by floor number, not by position. A number with no
            // floor gives null.
            if (floors[PanelMap.SelectedFloor] == null) return;
            // A collection always keeps at least one floor.
            if (floors.Count < 2)
            {
                // The warning ends the handler with nothing removed.
                MsgBox.Show(
                        this, "There is only one floor left, you cannot delete this!", General.AppWarning,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // An area floor cannot be removed while a building still has a floor with the same
            // number, because HandleAddFloor keeps an area floor for every building floor number.
            if (PanelMap.State == MapPanel.ViewState.LocationView)
            {
                foreach (Building building in area.Buildings)
                {
                    if (building.Floors[PanelMap.SelectedFloor] != null)
                    {
                        MsgBox.Show(
                                this,
                                "There is a building present in this floor!\nPlease remove the corresponding floor in this building before trying to remove this floor.",
                                General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }
                }
            }

            const string Prompt = "Are you sure you want to remove floor {0}?";
            // The prompt names the floor number, e.g. "remove floor 2?".
            string msg = General.Format(Prompt, PanelMap.SelectedFloor);
            if (MsgBox.Show(this, msg, General.AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                DialogResult.Yes)
            {
                // The floor is fetched by number through the indexer and then removed as an object
                // from the same collection.
                floors.Remove(floors[PanelMap.SelectedFloor]);
                PanelMap.Invalidate();
                // The removed number is gone, so DomainUpDownFloorUpdate finds no match for
                // PanelMap.SelectedFloor and selects index 0, the highest remaining floor.
                DomainUpDownFloorUpdate();
            }
        }

        private void ButtonEdit_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // Unticks the draw-line toggle before any edit dialog.
            CheckBoxDrawLine.Checked = false;
            // Branches on the selection field set by the Selection setter. The button is only
            // enabled while one of the specific captions is shown.
            if (selection is Area)
            {
                // Only an area with a width and height greater than 0 can be edited.
                if (area.Width > 0 && area.Height > 0)
                {
                    using (FormArea areaForm = new FormArea())
                    {
                        EditArea(areaForm);
                    }
                }
            }
            else if (selection is Building)
            {
                // Each branch creates its edit form in a using block, so it is disposed when the
                // edit method returns.
                using (FormBuilding buildingForm = new FormBuilding())
                {
                    EditSelectedBuilding(buildingForm);
                }
            }
            else if (selection is Dap)
            {
                using (FormDap dapForm = new FormDap())
                {
                    EditSelectedDap(dapForm);
                }
            }
            else if (selection is Floor)
            {
                using (FormFloor floorForm = new FormFloor())
                {
                    EditSelectedFloor(floorForm);
                }
            }
            else if (selection is Line)
            {
                using (FormLine lineForm = new FormLine())
                {
                    EditSelectedLine(lineForm);
                }
            }
        }

        /// <summary>
        /// Runs every time one of the *Selected methods changes the caption.
        /// </summary>
        private void ButtonEdit_TextChanged(object sender, EventArgs e)
        {
            // EditLength is the length of the plain "Edit" caption. The specific captions such as
            // "Edit DAP" (8 characters) are longer and enable the button; "Edit" (4) disables it.
            ButtonEdit.Enabled = ButtonEdit.Text.Length > EditLength;
        }

        /// <summary>
        /// Proposes Info text for a new DAP from the last DAP added on the selected area floor: the
        /// floor number, the letters before the trailing number, then that number plus one in at
        /// least two digits. Returns an empty string when there is no such DAP, when its Info has
        /// two characters or fewer, or when the number part does not parse.
        /// </summary>
        private String CalculateInfoText()
        {
            // Stays empty when any precondition fails or the parsing throws.
            String returnValue = String.Empty;

            Diag.TraceProgramFlow();

            // Each condition guards the next, so Info is only read when the selected area floor,
            // its DAP list and LastDapAdded all exist.
            if (area.Floors != null && area.Floors[PanelMap.SelectedFloor].Daps != null &&
                area.Floors[PanelMap.SelectedFloor].Daps.LastDapAdded != null &&
                area.Floors[PanelMap.SelectedFloor].Daps.LastDapAdded.Info.Length != 0)
            {
                // A local copy. Reworking it below leaves the DAP's Info unchanged.
                String infoString = area.Floors[PanelMap.SelectedFloor].Daps.LastDapAdded.Info;

                // Info of two characters or fewer gives no proposal.
                if (infoString.Length > 2)
                {
                    // With a space, everything after the first space is taken as the number.
                    // Without one, the scan starts at the last character and walks back over the
                    // digits.
                    int cursor = infoString.IndexOf(" ", StringComparison.InvariantCultureIgnoreCase);

                    if (cursor == -1) cursor = infoString.Length - 1;
                    // Example: Info "1AP07" on floor 1 stops on the 'P', with cursor at 2.
                    while (Char.IsNumber(infoString, cursor) && cursor > 0)
                    {
                        cursor--;
                    }

                    // Example without a space: Info "123" on floor 1. The digit scan stops at
                    // index 0 because of cursor > 0, so "1" is kept as the prefix, "23" becomes
                    // 24, and the result is "1124".
                    int nbr = 0;
                    try
                    {
                        // "07" parses to 7 and becomes 8, and the digits are cut off, leaving
                        // "1AP". No trailing digits leaves nbr at 0. Text after a space that is
                        // not a number throws here, and the catch leaves the result empty.
                        if (infoString.Length > cursor + 1)
                        {
                            // Example with a space: Info "AP 12" on floor 0. The cursor rests on
                            // the space, "12" becomes 13, and the prefix keeps its trailing space,
                            // giving "0AP 13".
                            nbr = int.Parse(infoString.Substring(cursor + 1, infoString.Length - cursor - 1), 
                                    CultureInfo.InvariantCulture);
                            nbr++;
                            // Cuts off the digits just parsed, leaving the text that the letter
                            // scan works on.
                            infoString = infoString.Remove(cursor + 1, infoString.Length - cursor - 1);
                        }

                        // Walks back over the letters before the number. For "1AP" the cursor
                        // stops at 0 on the '1', so "AP" is kept.
                        while (Char.IsLetter(infoString, cursor) && cursor > 0)
                        {
                            cursor--;
                        }

                        // Letters are kept only back to the first non-letter. Info "B2AP07" on
                        // floor 3 keeps "AP", drops "B2", and gives "3AP08".
                        if (infoString.Length > cursor + 1)
                        {
                            infoString = infoString.Substring(cursor + 1, infoString.Length - cursor - 1);
                        }

                        // {2:00} pads to two digits, so floor 1, "AP" and 8 give "1AP08", while
                        // 123 stays "123".
                        const string Format = "{0}{1}{2:00}";
                        returnValue = General.Format(Format, PanelMap.SelectedFloor, infoString, nbr);
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged, and the method returns the empty string.
                        Diag.Except(ex);
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Wired to the check box's Click event, so it runs on user clicks. Setting Checked in code
        /// does not run it.
        /// </summary>
        private void CheckBoxDrawLine_CheckedChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // The line weight and color controls are usable only while drawing mode is on.
            LabelLineColor.Enabled = CheckBoxDrawLine.Checked;
            LabelLineWeight.Enabled = CheckBoxDrawLine.Checked;
            NumericUpDownWeight.Enabled = CheckBoxDrawLine.Checked;
            TextBoxLineColor.Enabled = CheckBoxDrawLine.Checked;
            // Switches the map between line drawing and selection.
            PanelMap.LineDrawMode = CheckBoxDrawLine.Checked;
            // The title shows the current mode.
            SetTitleBarText(PanelMap.SelectedFloor);
        }

        private void CheckBoxDrawLine_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // The designer attaches this handler to Click before CheckBoxDrawLine_CheckedChanged.
            // The reset here therefore happens first, and that second handler then sees the
            // unchecked box.
            if (area.Floors.Count == 0)
            {
                MsgBox.Show(
                        this, "There are no floors in which to draw lines yet!\nPlease add a floor before drawing lines.",
                        General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                CheckBoxDrawLine.Checked = false;
            }
        }

        private void ComboBoxBuildings_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            CheckBoxDrawLine.Checked = false;
        }

        private void ComboBoxBuildings_Populate()
        {
            Diag.TraceProgramFlow();

            // Cleared and refilled from area.Buildings so that the box matches the layout after
            // any add, edit or delete.
            ComboBoxBuildings.Items.Clear();

            foreach (Building building in area.Buildings)
            {
                // The items are the Building objects themselves. The DisplayMember "Name", set in
                // FormMain_Load, shows their names.
                ComboBoxBuildings.Items.Add(building);
            }
        }

        private void ComboBoxBuildings_SelectedIndexChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // Keeps selectedBuilding in step with the box. After the index is set to -1,
            // SelectedItem is null.
            selectedBuilding = (Building)ComboBoxBuildings.SelectedItem;
            // Only a different building switches to building view, so re-selecting the building
            // already shown does nothing.
            if (ComboBoxBuildings.SelectedItem != PanelMap.SelectedBuilding)
            {
                // The chosen building becomes the one the map shows.
                PanelMap.SelectedBuilding = (Building)ComboBoxBuildings.SelectedItem;
                PanelMap.SetView(MapPanel.ViewState.BuildingView);
                // Refills the floor box with the building's floors.
                DomainUpDownFloorUpdate();
            }
        }

        private void ComboBoxDapList_SelectedIndexChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // The selected item's ToString result becomes the list's DisplayMember. An empty
            // DisplayMember makes the ListBox show each item's own ToString.
            ListBoxDapList.DisplayMember = ComboBoxDapList.SelectedItem.ToString();
            // The list is refilled so that the new display member takes effect.
            ListBoxDapList_Populate();
        }

        private void DapSelected()
        {
            Diag.TraceProgramFlow();
            Diag.Trace(Diag.TraceLevels.Level0, "DAP selected");

            // The caption enables ButtonEdit.
            ButtonEdit.Text = "Edit DAP";
            // A DAP has no name for the building box, so PanelMap_SelectionChanged empties it.
            selectionName = String.Empty;
        }

        private void DomainUpDownFloorUpdate()
        {
            // Starts from the area floors. Building floors replace them only in building view with
            // a building set.
            FloorCollection floors = area.Floors;

            Diag.TraceProgramFlow();
            // With no floor collection at all, the box is simply disabled.
            if (floors != null)
            {
                if (PanelMap.SelectedBuilding != null && PanelMap.State == MapPanel.ViewState.BuildingView)
                    floors = PanelMap.SelectedBuilding.Floors;

                // Mono keeps the selected index through Clear, so it is dropped first.
                DomainUpDownFloor.SelectedIndex = -1;
                DomainUpDownFloor.Items.Clear();
                // One FloorBox per floor. Only the number is kept, not the Floor object.
                foreach (Floor floor in floors)
                {
                    DomainUpDownFloor.Items.Add(new FloorBox(floor.Number));
                }

                // An empty collection disables the box.
                if (DomainUpDownFloor.Items.Count > 0)
                {
                    // Stepping is enabled only with at least two floors.
                    DomainUpDownFloor.Enabled = DomainUpDownFloor.Items.Count > 1;
                    // FloorBox sorts ascending. Reversing puts the highest floor first, so the up
                    // arrow climbs floors.
                    DomainUpDownFloor.Items.Sort();
                    // After Sort puts -1, 0, 2 in that order, Reverse makes it 2, 0, -1.
                    DomainUpDownFloor.Items.Reverse();
                    foreach (FloorBox floorItem in DomainUpDownFloor.Items)
                    {
                        // Matches by floor number. Setting SelectedItem raises
                        // SelectedItemChanged, which writes the number back to
                        // PanelMap.SelectedFloor and updates the title.
                        if (floorItem.Number == PanelMap.SelectedFloor)
                        {
                            DomainUpDownFloor.SelectedItem = floorItem;
                            break;
                        }
                    }

                    // When the selected floor number is missing from the shown collection, index
                    // 0, the highest floor, is selected.
                    if (floors[PanelMap.SelectedFloor] == null)
                        DomainUpDownFloor.SelectedIndex = 0;
                }
                else
                {
                    // Floors exist as a collection but it has no members, so there is nothing to
                    // step through.
                    DomainUpDownFloor.Enabled = false;
                }
            }
            else
            {
                DomainUpDownFloor.Enabled = false;
            }
        }

        private void DomainUpDownFloor_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            // Unticks the draw-line toggle when the floor box is clicked.
            CheckBoxDrawLine.Checked = false;
        }

        private void DomainUpDownFloor_SelectedItemChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // SelectedItem is null after DomainUpDownFloorUpdate or New set the index to -1. In
            // that case only the title is refreshed.
            if (DomainUpDownFloor.SelectedItem != null)
            {
                // The box is the source of truth for the floor the map shows.
                PanelMap.SelectedFloor = ((FloorBox)DomainUpDownFloor.SelectedItem).Number;
                // Shows the number as plain text, e.g. "-1".
                DomainUpDownFloor.Text = ((FloorBox)DomainUpDownFloor.SelectedItem).Text;
                // In building view, floor 0 selects the building itself and any other floor
                // selects that Floor for editing.
                if (PanelMap.State == MapPanel.ViewState.BuildingView)
                {
                    // selectedBuilding is replaced by the building the map shows only when one was
                    // already picked. With none picked, the selection below is skipped.
                    if (selectedBuilding != null)
                        selectedBuilding = PanelMap.SelectedBuilding;

                    if (selectedBuilding != null)
                        if (PanelMap.SelectedFloor == 0)
                            Selection = selectedBuilding;
                        else
                            Selection = selectedBuilding.Floors[PanelMap.SelectedFloor];
                }
            }
            // Runs for every change, including the null case, so the title always names the
            // current floor.
            SetTitleBarText(PanelMap.SelectedFloor);
        }

        private void EditArea(FormArea areaForm)
        {
            Diag.TraceProgramFlow();

            // The same FormArea class serves both create and edit. Only the caption tells them
            // apart.
            areaForm.Text = "Edit Area";
            areaForm.AreaName = area.AreaName;
            areaForm.FillColor = area.FillColor;
            // The format string makes the form show numbers with or without a decimal, matching
            // the area size.
            areaForm.FormatString = formatString;
            areaForm.ImageFilename = area.ImageFile;
            areaForm.ObjectInfo = area.Info;
            areaForm.ObjectWidth = area.Width;
            areaForm.ObjectHeight = area.Height;
            areaForm.FloorX = -area.X;
            areaForm.FloorY = -area.Y;
            areaForm.Transparant = area.Transparant;

            // Cancel leaves the area and floor 0 untouched.
            if (areaForm.ShowDialog() == DialogResult.OK)
            {
                // The name belongs only to the area. The remaining values are mirrored onto floor
                // 0.
                area.AreaName = areaForm.AreaName;
                // Floor 0 is kept in step with the area.
                area.FillColor = area.Floors[0].FillColor = areaForm.FillColor;
                area.Height = area.Floors[0].Height = areaForm.ObjectHeight;
                area.ImageFile = area.Floors[0].ImageFile = areaForm.ImageFilename;
                area.Info = area.Floors[0].Info = areaForm.ObjectInfo;
                area.LineColor = area.Floors[0].LineColor = PanelMap.OutlineColor;
                area.LineWeight = area.Floors[0].LineWeight = PanelMap.OutlineWeight;
                area.Transparant = area.Floors[0].Transparant = areaForm.Transparant;
                area.Width = area.Floors[0].Width = areaForm.ObjectWidth;
                area.X = area.Floors[0].X = areaForm.FloorX;
                area.Y = area.Floors[0].Y = areaForm.FloorY;
                // Returns to floor 0, which now shows the edited values.
                PanelMap.SelectedFloor = 0;

                DomainUpDownFloorUpdate();
                // Repaint follows the state update so the map shows the new size and colors.
                state.AddState(ProgramState.LocationXmlFileLoaded);
                PanelMap.Invalidate();
            }
        }

        private void EditSelectedBuilding(FormBuilding buildingForm)
        {
            Diag.TraceProgramFlow();

            // The caption is set once. The loop below reuses the same form instance.
            buildingForm.Text = "Edit Building";
            Building building;
            float height;
            float width;
            DialogResult mbResult;

            // Each pass reloads the form from the building and repeats while the building lies off
            // the map. The warning answers OK, which is not Yes.
            do
            {
                // The building is re-read on each pass. After a rejected pass it already holds the
                // values just entered, so the form reopens with them.
                building = (Building)selection;
                height = building.Height;
                width = building.Width;

                // Yes means no warning came up in this pass. Only the off-map warning changes it.
                mbResult = DialogResult.Yes;
                buildingForm.BuildingName = building.Name;
                buildingForm.FillColor = building.FillColor;
                buildingForm.FormatString = formatString;
                // The image shown in the form is floor 0's image, because a building keeps its
                // images on its floors.
                buildingForm.ImageFilename = building.Floors[0].ImageFile;
                buildingForm.ObjectHeight = building.Height;
                buildingForm.ObjectInfo = building.Info;
                buildingForm.ObjectWidth = building.Width;
                buildingForm.Transparant = building.Transparant;
                buildingForm.X = building.X;
                buildingForm.Y = building.Y;
                // Any result other than OK leaves without repainting or refreshing the lists.
                if (buildingForm.ShowDialog() != DialogResult.OK)
                    return;

                building.FillColor = buildingForm.FillColor;
                // Height and width are written to the building and floor 0 together.
                building.Floors[0].Height = building.Height = buildingForm.ObjectHeight;
                building.Floors[0].ImageFile = buildingForm.ImageFilename;
                building.Floors[0].Width = building.Width = buildingForm.ObjectWidth;
                building.Info = buildingForm.ObjectInfo;
                building.Name = buildingForm.BuildingName;
                building.Transparant = buildingForm.Transparant;
                building.X = buildingForm.X;
                building.Y = buildingForm.Y;
                // The check runs against the area after the new position and size are applied.
                if (!area.IsBuildingOnMap(building))
                {
                    mbResult = MsgBox.Show(
                            this,
                            "The location of the building is outside the range of this map!\nPlease change the size and/or the location of the building.",
                            General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            while (mbResult != DialogResult.Yes);

            // The old size was taken before the dialog. Only floors that still had the building's
            // old size follow the resize; floors with a size of their own keep it.
            foreach (Floor floor in building.Floors)
            {
                if (floor.Width == width && floor.Height == height)
                {
                    floor.Width = building.Width;
                    floor.Height = building.Height;
                }
            }

            // The map, the floor box and the building box are refreshed in that order after the
            // edit.
            PanelMap.Invalidate();
            DomainUpDownFloorUpdate();
            BuildingChanged();
        }

        private void EditSelectedDap(FormDap dapForm)
        {
            Diag.TraceProgramFlow();

            // The form also shows where the DAP is located.
            dapForm.Text = "Edit DAP";
            // The edit works on the DAP object itself, so changes are visible wherever it is
            // stored.
            var dap = (Dap)selection;
            dapForm.FormatString = formatString;
            dapForm.Info = dap.Info;
            dapForm.Mac = dap.Mac;
            dapForm.Rpn = dap.Rpn;
            dapForm.X = dap.X;
            dapForm.Y = dap.Y;

            // A DAP in no building is located in the area. Otherwise, the first building whose
            // DapOnFloor returns a number other than Int32.MinValue names the building and the
            // floor.
            if (!area.Buildings.Contains(dap))
            {
                // The area name stands for "not inside a building".
                dapForm.LocatedIn = area.AreaName;
            }
            else
            {
                int floorNbr = Int32.MinValue;

                foreach (Building building in area.Buildings)
                {
                    // The DAP is looked up by RPN on the building's floors.
                    floorNbr = building.DapOnFloor(dap.Rpn);
                    if (floorNbr != Int32.MinValue)
                    {
                        const string Format = "{0} floor = {1}";
                        // Gives text such as "Main floor = 2".
                        dapForm.LocatedIn = General.Format(Format, building.Name, floorNbr);
                        break;
                    }
                }
            }

            // Cancel leaves the DAP unchanged.
            if (dapForm.ShowDialog() == DialogResult.OK)
            {
                dap.X = dapForm.X;
                dap.Y = dapForm.Y;
                // The RPN is changed through SetRpn, not a plain setter.
                dap.SetRpn(dapForm.Rpn);
                dap.Mac = dapForm.Mac;
                dap.Info = dapForm.Info;
                PanelMap.Invalidate();
            }
        }

        private void EditSelectedFloor(FormFloor floorForm)
        {
            Diag.TraceProgramFlow();

            // Only floors reach here, selected in building view through
            // DomainUpDownFloor_SelectedItemChanged.
            floorForm.Text = "Edit floor";
            var floor = (Floor)selection;

            floorForm.FillColor = floor.FillColor;
            floorForm.FloorNumber = floor.Number;
            floorForm.FloorX = -floor.X;
            floorForm.FloorY = -floor.Y;
            floorForm.FormatString = formatString;
            floorForm.ImageFilename = floor.ImageFile;
            floorForm.ObjectHeight = floor.Height;
            floorForm.ObjectInfo = floor.Info;
            floorForm.ObjectWidth = floor.Width;
            floorForm.Transparant = floor.Transparant;
            // Cancel leaves the floor unchanged.
            if (floorForm.ShowDialog() == DialogResult.OK)
            {
                floor.FillColor = floorForm.FillColor;
                floor.Height = floorForm.ObjectHeight;
                floor.ImageFile = floorForm.ImageFilename;
                floor.Info = floorForm.ObjectInfo;
                floor.Transparant = floorForm.Transparant;
                floor.Width = floorForm.ObjectWidth;
                floor.X = floorForm.FloorX;
                floor.Y = floorForm.FloorY;
                // Only the map is repainted. The floor number is not editable here, so the floor
                // box stays valid.
                PanelMap.Invalidate();
            }
        }

        private void EditSelectedLine(FormLine lineForm)
        {
            Diag.TraceProgramFlow();

            lineForm.Text = "Edit Line";
            // FormLine reports an accepted edit as Retry, and any other result leaves the loop.
            // The loop repeats while the line is off the map or has zero length.
            while (true)
            {
                // The line is re-read on each pass, so after a rejected pass the form shows the
                // values just entered.
                var line = (Line)selection;
                lineForm.Color = line.Color;
                lineForm.FormatString = formatString;
                lineForm.PointA = line.A;
                lineForm.PointB = line.B;
                lineForm.Weight = line.Weight;
                // Retry, not OK, is what FormLine returns for an accepted line.
                if (lineForm.ShowDialog() != DialogResult.Retry)
                    return;

                // The line object is changed before the range check below runs.
                line.A = lineForm.PointA;
                line.B = lineForm.PointB;
                line.Color = lineForm.Color;
                line.Weight = lineForm.Weight;
                // && binds tighter than ||, so the test reads: off the area in location view, or
                // off the shown building in building view.
                if (PanelMap.State == MapPanel.ViewState.LocationView && !area.IsLineOnMap(line) ||
                    (PanelMap.State == MapPanel.ViewState.BuildingView &&
                     !PanelMap.SelectedBuilding.IsLineOnMap(line)))
                {
                    MsgBox.Show(
                            this,
                            "The line you want to draw falls outside the range of this map! Please correct the coordinates of the line.",
                            General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else if (line.Length > 0)
                {
                    // Only an on-map line longer than zero ends the loop. A zero-length line
                    // reopens the form without a message.
                    break;
                }
            }
            // Reached only through the break, after a valid edit.
            PanelMap.Invalidate();
        }

        /// <summary>
        /// Stores the colors, grid and outline settings for the next start, then exits.
        /// </summary>
        private void ExitProgram()
        {
            // The stored values come from the color fields and the PanelMap properties, so changes
            // made in the Options dialog survive a restart.
            Properties.Settings.Default.AreaColor = areaColor;
            Properties.Settings.Default.BackgroundColor = PanelMap.BackColor;
            Properties.Settings.Default.BuildingColor = buildingColor;
            Properties.Settings.Default.DapColor = PanelMap.DapColor;
            Properties.Settings.Default.FloorColor = floorColor;
            Properties.Settings.Default.GridColor = PanelMap.GridColor;
            // Grid size and visibility come from the map, not the area, so the last values shown
            // become the next start's defaults.
            Properties.Settings.Default.GridSize = PanelMap.GridSize;
            Properties.Settings.Default.GridVisible = PanelMap.GridVisible;
            Properties.Settings.Default.LineColor = PanelMap.LineColor;
            Properties.Settings.Default.OutlineColor = PanelMap.OutlineColor;
            Properties.Settings.Default.OutlineWeight = PanelMap.OutlineWeight;
            Properties.Settings.Default.SelectColor = PanelMap.SelectColor;
            Properties.Settings.Default.SelectWeight = PanelMap.SelectWeight;
            Properties.Settings.Default.TextColor = PanelMap.TextColor;

            // Writes the user settings to disk before the application closes.
            Properties.Settings.Default.Save();

            exiting = true;
            // Application.Exit closes the forms of the running message loop, and that raises
            // FormMain_Closing once more.
            Application.Exit();
        }

        private void FloorSelected()
        {
            Diag.TraceProgramFlow();
            Diag.Trace(Diag.TraceLevels.Level0, "Floor selected");

            // The caption enables ButtonEdit.
            ButtonEdit.Text = "Edit floor";
            // A floor has no name for the building box.
            selectionName = String.Empty;
        }

        private void Floors_FloorAdded(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // The sender is the added Floor, and the map switches to its number.
            PanelMap.SelectedFloor = ((Floor)sender).Number;
            // Refills the floor box so it selects the new floor.
            DomainUpDownFloorUpdate();
        }

        private void FormMain_Closing(object sender, CancelEventArgs e)
        {
            Diag.TraceProgramFlow();
            // A second Closing raised by Application.Exit returns here without prompting.
            if (exiting)
                return;

            // An area hash that differs from the one stored at the last new, open or save counts
            // as unsaved changes. Cancel keeps the form open.
            if (areaHash != area.GetHashCode())
            {
                // Yes saves, No discards, and Cancel keeps the window open.
                DialogResult dr =
                        MsgBox.Show(
                                this, "Do you want to save your changes?", General.AppTitle, MessageBoxButtons.YesNoCancel,
                                MessageBoxIcon.Question);
                if (dr == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                // If the save dialog is cancelled, nothing is written and the exit still goes
                // ahead.
                if (dr == DialogResult.Yes)
                    MenuItemFileSave_Click(this, new EventArgs());
            }
            // Saves settings and calls Application.Exit. The exiting flag makes the nested Closing
            // return at once.
            ExitProgram();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Sets the title before General.AppTitle is used by SetTitleBarText and the message
            // boxes.
            General.SetApplicationTitle("LocationBuilder", Application.ExecutablePath);
            RegKeys.BrandName = "Zentevik";

            // Diagnostics are started before any tracing below. A true result is logged as a
            // "Start" event.
            if (Diag.Start())
            {
                Diag.Event("Start");
            }

            Diag.TraceProgramFlow();

            CustomizeForm(Controls);

            appCfg = new DCAppConfig();
            try
            {
                // Colors and grid settings are read only when the configuration file is read.
                // Otherwise they keep their starting values, such as Color.Empty and grid size 0.
                if (appCfg.ReadFile(9))
                {
                    // The configuration's product name is stored for use elsewhere in the program.
                    Program.DapManager = appCfg.ProductName;

                    // The overload is chosen by the default's type: Color, int or bool.
                    areaColor = GetSetting("AreaColor", Color.Beige);
                    PanelMap.BackColor = GetSetting("BackgroundColor", Control.DefaultBackColor);

                    buildingColor = GetSetting("BuildingColor", Color.PeachPuff);
                    PanelMap.DapColor = GetSetting("DapColor", Color.CornflowerBlue);
                    floorColor = GetSetting("FloorColor", Color.WhiteSmoke);
                    PanelMap.GridColor = GetSetting("GridColor", Color.LightGray);
                    PanelMap.GridSize = GetSetting("GridSize", 25);
                    PanelMap.GridVisible = GetSetting("GridVisible", true);
                    // The line color goes both to the map and to the swatch text box beside the
                    // weight control.
                    TextBoxLineColor.BackColor = PanelMap.LineColor = GetSetting("LineColor", Color.Red);
                    PanelMap.OutlineColor = GetSetting("OutlineColor", Color.Black);
                    PanelMap.OutlineWeight = GetSetting("OutlineWeight", 1);
                    PanelMap.SelectColor = GetSetting("SelectColor", Color.Blue);
                    PanelMap.SelectWeight = GetSetting("SelectWeight", 2);
                    PanelMap.TextColor = GetSetting("TextColor", Color.Black);
                }
            }
            catch (DiagException diagEx)
            {
                // A DiagException is shown without being logged. Other exceptions are logged
                // through Diag.Except first.
                MsgBox.Show(this, diagEx.Message, General.AppError, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                // Application.Exit returns normally, so the rest of this method still runs.
                Application.Exit();
            }
            catch (Exception ex)
            {
                Diag.Except(ex);
                MsgBox.Show(this, ex.Message, General.AppError, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                Application.Exit();
            }

            // The title starts on the ground floor, before any area exists.
            SetTitleBarText(0);
            // From here on, relative paths and the open dialog's fallback folder resolve to the
            // program folder.
            Directory.SetCurrentDirectory(Application.StartupPath);
            // ToolStripComboBoxZoom_SelectedIndexChanged reads the first three characters of each
            // entry as a percentage.
            ToolStripComboBoxZoom.Items.Add("100 %");
            ToolStripComboBoxZoom.Items.Add("150 %");
            ToolStripComboBoxZoom.Items.Add("200 %");
            ToolStripComboBoxZoom.Items.Add("300 %");
            ToolStripComboBoxZoom.Items.Add("400 %");
            ToolStripComboBoxZoom.Items.Add("500 %");
            // Raises SelectedIndexChanged, which sets the zoom level to 1.
            ToolStripComboBoxZoom.SelectedIndex = 0;
            
            // The one Area object used for the whole session.
            area = new Area();
            // Floor additions select the new floor, and DAP additions update LastDapAdded.
            // MenuItemFileNew_Click attaches the same handlers again after Clear.
            area.Floors.FloorAdded += Floors_FloorAdded;
            area.Buildings.FloorAdded += Floors_FloorAdded;
            area.Buildings.DapAdded += Buildings_DapAdded;
            // Baseline for unsaved-change checks; the empty area counts as unchanged.
            areaHash = area.GetHashCode();

            // The map draws this area object from now on.
            PanelMap.Area = area;
            // The starting line weight matches NumericUpDownWeight's value and minimum of 1.
            PanelMap.LineWeight = 1;
            // RPN labels are on at start, matching the checked RPN item in the Show DAP menu.
            PanelMap.DapShowRpn = true;
            // View switches between location and building view refresh the floor box, state and
            // title.
            PanelMap.ViewStateChanged += PanelMap_ViewStateChanged;

            // Must exist before any handler calls state.AddState or state.Clear.
            state = new MenuState();
            state.StateChange += State_StateChange;
            // Each list holds the controls tied to one program state. State_StateChange applies
            // them through SetState.
            ArrayList l1 = state[ProgramState.FileLoaded];
            l1.AddRange(
                new object[]
                    {
                        ButtonAddBuilding, ButtonAddDap, ButtonEdit, CheckBoxDrawLine, ComboBoxBuildings, DomainUpDownFloor,
                        ToolStripComboBoxZoom, ToolStripMenuItemSave, ToolStripMenuItemSaveAs, ToolStripMenuItemPrint,
                        ToolStripMenuItemExport, ToolStripMenuItemImport, ToolStripMenuItemSearch, ToolStripMenuItemFind
                    });
            // The list for location view holds the map's Add Building item and the Add Building
            // button.
            ArrayList l2 = state[ProgramState.LocationView];
            l2.AddRange(
                new object[] { MenuItemMapAddBuilding, ButtonAddBuilding });
            // The list for building view holds the floor add and delete buttons.
            ArrayList l3 = state[ProgramState.BuildingView];
            l3.AddRange(
                new object[] { ButtonAddFloor, ButtonDeleteFloor });
            // Starts in the location view state.
            state.AddState(ProgramState.LocationView);

            // Each item carries display text and a string value. The list's display member is
            // chosen from this box.
            ComboBoxDapList.Items.Add(new ComboBoxItem<string>("View by RPN", string.Empty));
            ComboBoxDapList.Items.Add(new ComboBoxItem<string>("View by MAC", "MAC"));
            ComboBoxDapList.Items.Add(new ComboBoxItem<string>("View by Info", "Info"));
            // The box shows each item's ItemText.
            ComboBoxDapList.DisplayMember = "ItemText";
            // Raises ComboBoxDapList_SelectedIndexChanged, which sets the list's display member
            // and fills it. The next lines then set the display member again.
            ComboBoxDapList.SelectedIndex = 0;

            // The list's value member is the RPN.
            ListBoxDapList.ValueMember = "RPN";
            ListBoxDapList.DisplayMember = string.Empty;
            ListBoxDapList_Populate();

            // Buildings are shown and valued by name.
            ComboBoxBuildings.DisplayMember = "Name";
            ComboBoxBuildings.ValueMember = "Name";
        }

        private String GetMouseCoordinates()
        {
            // PointToClient turns the screen mouse position into map-panel pixels, and
            // CursorCoordinates turns those into map units.
            PointF pointF = PanelMap.CursorCoordinates((PointF)PanelMap.PointToClient(Control.MousePosition));

            Diag.TraceProgramFlow();

            // Equals, unlike ==, is true for NaN. An empty or NaN point gives an empty tooltip.
            if (pointF.IsEmpty || pointF.X.Equals(float.NaN) || pointF.Y.Equals(float.NaN))
                return String.Empty;

            // Small areas show one decimal, e.g. (12.3, 4.0). Otherwise the values are rounded to
            // whole units.
            if (area.Height < 50 || area.Width < 50)
            {
                // An area less than 50 units high or wide shows one decimal, e.g. (12.3, 4.0).
                const string Format = "({0:0.0}, {1:0.0})";
                return (General.Format(Format, pointF.X, pointF.Y));
            }

            const string Format2 = "({0:0}, {1:0})";
            // Math.Round rounds halves to the nearest even value, so 12.5 shows as 12 and 13.5 as
            // 14.
            return (General.Format(Format2, Math.Round(pointF.X, 0), Math.Round(pointF.Y, 0)));
        }

        private void HandleAddBuilding(FormBuilding buildingForm)
        {
            Diag.TraceProgramFlow();

            // No area floor means no area has been created yet, because ButtonCreateArea_Click
            // adds floor 0.
            if (area.Floors.Count == 0)
            {
                MsgBox.Show(
                        this,
                        "There is no area defined in which to place a building yet!\n" +
                        "Please create an area before adding a building.", General.AppWarning, MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                return;
            }

            DialogResult mbResult;
            Building building;

            do
            {
                // Yes means no question or warning has come up in this pass.
                mbResult = DialogResult.Yes;

                buildingForm.Text = "Add Building";
                buildingForm.FillColor = buildingColor;
                // Size is reset to 0 on each pass, so after a rejected pass the form reopens with
                // zero size but keeps the other fields.
                buildingForm.ObjectHeight = 0;
                buildingForm.ObjectWidth = 0;
                // Cancel leaves without adding anything.
                if (buildingForm.ShowDialog() != DialogResult.OK) return;

                // A new Building is built on each pass, and a rejected one is simply dropped.
                building = new Building();
                building.FillColor = buildingForm.FillColor;
                building.Height = buildingForm.ObjectHeight;
                building.Info = buildingForm.ObjectInfo;
                // Outline settings come from the map, not the form.
                building.LineColor = PanelMap.OutlineColor;
                building.LineWeight = PanelMap.OutlineWeight;
                building.Name = buildingForm.BuildingName;
                building.Transparant = buildingForm.Transparant;
                building.Width = buildingForm.ObjectWidth;
                building.X = buildingForm.X;
                building.Y = buildingForm.Y;

                // A name already in use asks whether to overwrite. No shows the form again.
                if (area.Buildings[buildingForm.BuildingName] != null)
                {
                    mbResult = MsgBox.Show(this,
                        "A building with this name is already present.\nDo you want to overwrite the current building or go back to change the new building name?",
                        General.AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                }

                if (mbResult == DialogResult.Yes)
                {
                    // The range check runs only when there was no name clash or the user chose to
                    // overwrite.
                    if (!area.IsBuildingOnMap(building))
                    {
                        // The warning answers OK, which sends the user back to the form.
                        mbResult = MsgBox.Show(this,
                            "The location of the building you want to add falls outside the range of this map.\nPlease change the size and/or the location of the building.",
                            General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
            }
            while (mbResult != DialogResult.Yes);

            // Reached only when every check ended on Yes.
            area.Buildings.Add(building);
            // The new building gets floor 0 at its own size, with the image chosen in the form.
            var floor = new Floor(0);
            floor.Height = building.Height;
            floor.ImageFile = buildingForm.ImageFilename;
            floor.LineColor = building.LineColor;
            floor.LineWeight = building.LineWeight;
            // The floor shares the building's origin, and its position is the negated origin.
            floor.OriginF = building.OriginF;
            floor.Width = building.Width;
            floor.X = -building.OriginF.X;
            floor.Y = -building.OriginF.Y;
            // The floor is added to the building's own floor collection.
            building.Floors.Add(floor);
            state.AddState(ProgramState.LocationXmlFileLoaded);

            PanelMap.Invalidate();
            DomainUpDownFloorUpdate();
            // Refills the building box so that the new building can be chosen there.
            ComboBoxBuildings_Populate();
        }

        private void HandleAddDap(FormDap dapForm)
        {
            Diag.TraceProgramFlow();

            // The caption is set once. The loop below reuses the form.
            dapForm.Text = "Add DAP";

            FloorCollection floors;
            // A selected building decides the floors even in location view.
            if (PanelMap.SelectedBuilding != null)
            {
                floors = PanelMap.SelectedBuilding.Floors;
            }
            else
            {
                floors = area.Floors;
            }

            // With no floor to place the DAP on, the handler stops.
            if (floors.Count == 0)
            {
                MsgBox.Show(
                        this, "There are no floors in which to place a DAP yet!\n" +
                              "Please add a floor before adding new DAPs.", General.AppWarning, MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                return;
            }

            // The floor the DAP will be stored on, fetched by the on-screen number.
            Floor flr = floors[PanelMap.SelectedFloor];
            int newRPN;

            // The proposed RPN is one above LastDapAdded on the selected area floor. Failing that,
            // it is one above the selected building floor's LastDapAdded, and otherwise 1. The
            // area floor is checked first even when a building is selected.
            if (area.Floors != null && area.Floors[PanelMap.SelectedFloor].Daps != null && area.Floors[PanelMap.SelectedFloor].Daps.LastDapAdded != null)
            {
                // Example: a last added RPN of 12 proposes 13.
                newRPN = area.Floors[PanelMap.SelectedFloor].Daps.LastDapAdded.Rpn + 1;
            }
            else if (PanelMap.SelectedBuilding != null && floors != null && floors[PanelMap.SelectedFloor].Daps != null && floors[PanelMap.SelectedFloor].Daps.LastDapAdded != null)
            {
                newRPN = floors[PanelMap.SelectedFloor].Daps.LastDapAdded.Rpn + 1;
            }
            else
            {
                newRPN = 1;
            }

            // Only a form without a preset RPN gets the proposal. It is moved up past every RPN
            // used on the map or in the unplaced list: a proposal of 5 with 5 and 6 taken becomes
            // 7.
            if (dapForm.Rpn == 0)
            {
                // Every RPN in use, placed or unplaced, is skipped, so the proposal is always free
                // when the form opens.
                while (area.Contains(newRPN) || area.IndependentDAPs.Contains(newRPN))
                {
                    newRPN++;
                }

                dapForm.Rpn = newRPN;
            }

            // A form that already has Info keeps it. Otherwise the proposal comes from the last
            // DAP's Info.
            if (dapForm.Info.Length == 0)
                dapForm.Info = CalculateInfoText();

            DialogResult mbResult;
            Dap dap;

            // Loops until every check ends on Yes. The warning boxes offer only OK, which is not
            // Yes, so they send the user back to the form. No on the overwrite question does the
            // same.
            do
            {
                mbResult = DialogResult.Yes;
                // Cancel leaves without adding anything.
                if (dapForm.ShowDialog() != DialogResult.OK)
                    return;

                // Built from the form's RPN, Info and coordinates, with the MAC set separately.
                dap = new Dap(dapForm.Rpn, dapForm.Info, dapForm.Coordinates);
                dap.Mac = dapForm.Mac;

                // A building selected while in location view means the typed coordinates are area
                // coordinates, so they are shifted into the building's own coordinates.
                if (PanelMap.SelectedBuilding != null && PanelMap.State == MapPanel.ViewState.LocationView)
                {
                    dap.Coordinates = ToBuildingCoordinates(dap.Coordinates, PanelMap.SelectedBuilding);
                }

                // A placed DAP with the same RPN asks whether to overwrite it.
                if (area.Contains(dapForm.Rpn))
                {
                    mbResult = MsgBox.Show(this,
                            "This DAP is already present!\nDo you want to overwrite the already present DAP?",
                            General.AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                }

                // Checked only if the previous question allowed going on.
                if (mbResult == DialogResult.Yes && area.IndependentDAPs.Contains(dap))
                {
                    mbResult = MsgBox.Show(this,
                        "This DAP is already present in the not placed DAP list.\nPlease change the RPN for the DAP you want to place.",
                        General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }

                // The range is checked against the selected building when there is one, otherwise
                // against the area.
                if (mbResult == DialogResult.Yes &&
                    ((PanelMap.SelectedBuilding == null && !area.IsDapOnMap(dap)) ||
                    (PanelMap.SelectedBuilding != null && !PanelMap.SelectedBuilding.IsDapOnMap(dap))))
                {
                    mbResult = MsgBox.Show(
                            this,
                            "The location of the DAP you want to add falls outside the range of this map!\nPlease change the location to coordinates that fall within the map.",
                            General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            while (mbResult != DialogResult.Yes);

            // The Daps indexer is keyed by RPN, so a confirmed overwrite replaces the DAP with
            // that RPN on this floor.
            flr.Daps[dap.Rpn] = dap;
            floors.FloorChange(flr.Number);
            // Repaints so the new DAP appears.
            PanelMap.Invalidate();
        }

        private void HandleAddFloor(FormFloor floorForm)
        {
            Diag.TraceProgramFlow();

            FloorCollection floors;

            // In building view the form starts with the building's size and origin.
            if (PanelMap.State == MapPanel.ViewState.BuildingView)
            {
                floors = PanelMap.SelectedBuilding.Floors;
                floorForm.ObjectWidth = PanelMap.SelectedBuilding.Width;
                floorForm.ObjectHeight = PanelMap.SelectedBuilding.Height;
                floorForm.FloorX = PanelMap.SelectedBuilding.OriginF.X;
                floorForm.FloorY = PanelMap.SelectedBuilding.OriginF.Y;
            }
            else if (PanelMap.State == MapPanel.ViewState.LocationView)
            {
                // In location view it starts with the area's size and origin.
                floors = area.Floors;
                floorForm.ObjectWidth = area.Width;
                floorForm.ObjectHeight = area.Height;
                floorForm.FloorX = area.OriginF.X;
                floorForm.FloorY = area.OriginF.Y;
            }
            else return;

            // A missing collection is replaced with an empty one, so the loop below proposes 0.
            if (floors == null)
                floors = new FloorCollection();

            // Proposes one above the highest existing number: floors 0, 1 and 3 give 4, and no
            // floors gives 0. Only a form still set to 0 gets the proposal.
            int nextFloor = 0;
            foreach (Floor floor in floors)
            {
                if (floor.Number >= nextFloor)
                    nextFloor = floor.Number + 1;
            }
            if (floorForm.FloorNumber == 0 && floors[nextFloor] == null)
                floorForm.FloorNumber = nextFloor;

            DialogResult mbResult;
            
            do
            {
                mbResult = DialogResult.Yes;

                // The fill is reset on every pass, so a retry reopens with the default color.
                floorForm.FillColor = floorColor;

                // Cancel leaves without adding anything.
                if (floorForm.ShowDialog() != DialogResult.OK)
                    return;

                // A new Floor is built on each pass, and a rejected one is dropped.
                var floor = new Floor(floorForm.FloorNumber);
                floor.FillColor = floorForm.FillColor;
                floor.Height = floorForm.ObjectHeight;
                floor.ImageFile = floorForm.ImageFilename;
                floor.Info = floorForm.ObjectInfo;
                floor.LineColor = PanelMap.OutlineColor;
                floor.LineWeight = PanelMap.OutlineWeight;
                floor.Transparant = floorForm.Transparant;
                floor.Width = floorForm.ObjectWidth;
                floor.X = floorForm.FloorX;
                floor.Y = floorForm.FloorY;
                // Saving a floor 0 also copies its fill, outline, info and image to the area. The
                // size is not copied.
                if (floor.Number == 0)
                {
                    area.FillColor = floor.FillColor;
                    area.LineColor = floor.LineColor;
                    area.LineWeight = floor.LineWeight;
                    area.Info = floor.Info;
                    area.ImageFile = floor.ImageFile;
                }
                // Copied lines come from the floor currently shown and are created as new Line
                // objects, so editing one floor's lines leaves the other floor's lines as they
                // are.
                if (floorForm.CopyLines && PanelMap.State == MapPanel.ViewState.BuildingView)
                {
                    // The lines come from the floor with the on-screen number.
                    foreach (Line line in floors[PanelMap.SelectedFloor].Lines)
                    {
                        floor.Lines.Add(new Line(line.A, line.B, line.Color, line.Weight));
                    }
                }

                // A number already in use asks whether to overwrite. No shows the form again.
                if (floors[floorForm.FloorNumber] != null)
                {
                    // No returns to the form, and Yes goes on to store the floor.
                    mbResult = MsgBox.Show(this, "This floor is already present.\nDo you want to overwrite the current floor or go back to change the new floor number?", General.AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                }

                if (mbResult == DialogResult.Yes)
                {
                    // Storing through the number indexer replaces any floor with the same number.
                    floors[floor.Number] = floor;

                    // Fills the gap between floor 0 and the new number with copies of the new
                    // floor's settings, skipping numbers already in use. New floor 3 with 0 and 2
                    // present adds 1. New floor -2 adds 0 and -1 when they are missing.
                    if (floorForm.AutoAddFloors)
                    {
                        if (floor.Number < 0)
                        {
                            // Counts down from 0 to one above the new number. For -2 that gives 0
                            // and -1.
                            for (var i = 0; i > floor.Number; i--)
                            {
                                // Numbers already present are kept as they are.
                                if (floors[i] == null)
                                {
                                    floors[i] = new Floor(i);
                                    floors[i].FillColor = floorForm.FillColor;
                                    floors[i].Height = floorForm.ObjectHeight;
                                    floors[i].ImageFile = floorForm.ImageFilename;
                                    floors[i].Info = floorForm.ObjectInfo;
                                    floors[i].LineColor = floor.LineColor;
                                    floors[i].LineWeight = floor.LineWeight;
                                    floors[i].Transparant = floorForm.Transparant;
                                    floors[i].Width = floorForm.ObjectWidth;
                                    floors[i].X = floorForm.FloorX;
                                    floors[i].Y = floorForm.FloorY;
                                    // Lines are copied from the newly stored floor, so every
                                    // filled-in floor gets the same set.
                                    if (floorForm.CopyLines && PanelMap.State == MapPanel.ViewState.BuildingView)
                                    {
                                        foreach (Line line in floors[floor.Number].Lines)
                                        {
                                            floors[i].Lines.Add(new Line(line.A, line.B, line.Color, line.Weight));
                                        }
                                    }
                                }
                            }
                        }
                        else if (floor.Number > 0)
                        {
                            // Counts up from 0 to one below the new number.
                            for (var i = 0; i < floor.Number; i++)
                            {
                                if (floors[i] == null)
                                {
                                    floors[i] = new Floor(i);
                                    floors[i].FillColor = floorForm.FillColor;
                                    floors[i].Height = floorForm.ObjectHeight;
                                    floors[i].ImageFile = floorForm.ImageFilename;
                                    floors[i].Info = floorForm.ObjectInfo;
                                    floors[i].LineColor = floor.LineColor;
                                    floors[i].LineWeight = floor.LineWeight;
                                    floors[i].Transparant = floorForm.Transparant;
                                    floors[i].Width = floorForm.ObjectWidth;
                                    floors[i].X = floorForm.FloorX;
                                    floors[i].Y = floorForm.FloorY;
                                    if (floorForm.CopyLines && PanelMap.State == MapPanel.ViewState.BuildingView)
                                    {
                                        foreach (Line line in floors[floor.Number].Lines)
                                        {
                                            floors[i].Lines.Add(new Line(line.A, line.B, line.Color, line.Weight));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // In building view every building floor number gets a matching empty area
                    // floor if none exists. This way the floor numbers of location view cover all
                    // building floors.
                    if (PanelMap.State == MapPanel.ViewState.BuildingView)
                    {
                        // Walks the building floors after any auto-added ones are in place, so
                        // those get area floors too.
                        foreach (Floor flr in floors)
                        {
                            if (area.Floors[flr.Number] == null)
                            {
                                area.Floors.Add(new Floor(flr.Number));
                            }
                        }
                    }

                    // Shows the floor just added.
                    PanelMap.SelectedFloor = floor.Number;
                    // Refills the floor box so that it selects the new floor.
                    DomainUpDownFloorUpdate();
                    state.AddState(ProgramState.LocationXmlFileLoaded);

                    // Repaints after every stored floor. The loop then ends, because mbResult is
                    // Yes.
                    PanelMap.Invalidate();
                }
            }
            while (mbResult != DialogResult.Yes);
        }

        private void HandleAddLine(FormLine lineForm)
        {
            // The caption is set before the floors are checked.
            lineForm.Text = "Add Line";

            Diag.TraceProgramFlow();

            FloorCollection floors;
            if (PanelMap.State == MapPanel.ViewState.BuildingView)
                floors = PanelMap.SelectedBuilding.Floors;
            else if (PanelMap.State == MapPanel.ViewState.LocationView)
                floors = area.Floors;
            else return;

            // With no floors there is nowhere to draw.
            if (floors.Count == 0)
            {
                MsgBox.Show(
                        this,
                        "There are no floors in which to draw a line yet!\n" +
                        "Please add a floor before drawing lines.", General.AppWarning, MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
                return;
            }

            // Fetched once, so every line drawn in this session goes to the same floor.
            Floor floor = floors[PanelMap.SelectedFloor];
            // Each accepted line is added until the form returns anything but Retry. An off-map or
            // zero-length line is not added, and the form opens again.
            while (true)
            {
                // Retry means "add this line". Any other result ends the session.
                if (lineForm.ShowDialog() != DialogResult.Retry) break;

                var line = new Line(lineForm.PointA, lineForm.PointB, lineForm.Color, lineForm.Weight);

                // && binds tighter than ||: off the area in location view, or off the shown
                // building in building view.
                if (PanelMap.State == MapPanel.ViewState.LocationView && !area.IsLineOnMap(line) ||
                    (PanelMap.State == MapPanel.ViewState.BuildingView &&
                     !PanelMap.SelectedBuilding.IsLineOnMap(line)))
                {
                    MsgBox.Show(this, "The line you want to draw falls outside the range of this map! Please correct the coordinates of the line.", General.AppWarning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else if (line.Length > 0)
                {
                    // The line is added and the map repainted at once, so each segment shows while
                    // the form is still open.
                    floor.Lines.Add(line);
                    PanelMap.Invalidate();
                    // The end of the added line becomes the start of the next one, so the segments
                    // form a chain.
                    lineForm.PointA = lineForm.PointB;
                }
            }
        }

        private void LineSelected()
        {
            Diag.TraceProgramFlow();
            Diag.Trace(Diag.TraceLevels.Level0, "Line selected");

            // The caption enables ButtonEdit.
            ButtonEdit.Text = "Edit line";
            selectionName = String.Empty;
        }

        private void ListBoxDapList_MouseDown(object sender, MouseEventArgs e)
        {
            Diag.TraceProgramFlow();

            // IndexFromPoint returns -1 when the click is below the last item.
            int index = ListBoxDapList.IndexFromPoint(e.X, e.Y);
            if (index != -1 && ListBoxDapList.Items[index] != null)
            {
                ((Dap)ListBoxDapList.Items[ListBoxDapList.SelectedIndex]).Dragged = true;

                // Selecting the item raises ListBoxDapList_SelectedIndexChanged, which routes the
                // DAP through Selection.
                ListBoxDapList.SelectedIndex = index;

                // The box is centred on the click and is one system drag size across. With a 4 x 4
                // drag size it reaches two pixels on each side.
                dapListDragBox = new RectangleF(
                        e.X - SystemInformation.DragSize.Width / 2,
                        e.Y - SystemInformation.DragSize.Height / 2, SystemInformation.DragSize.Width,
                        SystemInformation.DragSize.Height);
            }
            else
            {
                // Clicking empty space clears the selection.
                ListBoxDapList.SelectedIndex = -1;
                // An empty drag box keeps ListBoxDapList_MouseMove from starting a drag.
                dapListDragBox = RectangleF.Empty;
            }
        }

        private void ListBoxDapList_MouseMove(object sender, MouseEventArgs e)
        {
            Diag.TraceProgramFlow();

            // A drag starts only after the pointer leaves the drag box around the mouse-down
            // point, so a plain click only selects.
            if (e.Button == MouseButtons.Left && dapListDragBox != (RectangleF)Rectangle.Empty &&
                !dapListDragBox.Contains(e.X, e.Y)
                && ListBoxDapList.SelectedIndex >= 0 && ListBoxDapList.Items[ListBoxDapList.SelectedIndex] != null &&
                ListBoxDapList.Items[ListBoxDapList.SelectedIndex] is Dap)
            {
                ((Dap)ListBoxDapList.Items[ListBoxDapList.SelectedIndex]).Dragged = true;

                // DoDragDrop blocks until the drop or cancel and returns the effect that the drop
                // target set.
                DragDropEffects dropEffect =
                        DoDragDrop(ListBoxDapList.Items[ListBoxDapList.SelectedIndex], DragDropEffects.All);

                // PanelMap_DragOver sets All, and the drop handler changes it to None only when it
                // rejects the drop. As a result, only a placed DAP leaves the unplaced list.
                if (dropEffect == DragDropEffects.All)
                {
                    // The item is removed from the model, not from the ListBox. The refill below
                    // then updates the list.
                    area.IndependentDAPs.Remove((Dap)ListBoxDapList.Items[ListBoxDapList.SelectedIndex]);
                    ListBoxDapList_Populate();
                    // Cleared so that further moves without a new mouse-down start no drag.
                    dapListDragBox = RectangleF.Empty;
                }
            }
        }

        private void ListBoxDapList_Populate()
        {
            // The width before the refill, needed to spot the change from hidden to shown.
            int oldPanelWidth = PanelDapList.Width;

            Diag.TraceProgramFlow();

            // The selection is cleared together with the items, so nothing stale stays selected.
            ListBoxDapList.Items.Clear();
            ListBoxDapList.SelectedItem = null;
            ListBoxDapList.SelectedIndex = -1;
            // Only the area's unplaced DAPs are listed.
            foreach (Dap dap in area.IndependentDAPs)
            {
                ListBoxDapList.Items.Add(dap);
            }
            // The list panel collapses to 0 width when no DAP is unplaced, and returns to the
            // width saved in the constructor.
            PanelDapList.Width = ListBoxDapList.Items.Count > 0 ? dapListBoxWidth : 0;

            // Only on the change from hidden to shown is the map panel narrowed, by the list
            // panel's width.
            if (oldPanelWidth == 0 && PanelDapList.Width > 0)
            {
                PanelMap.Width -= PanelDapList.Width; // hack to make sure that MapPanel get resized
            }
        }

        private void ListBoxDapList_SelectedIndexChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            // Passes the selected DAP, or null when nothing is selected, to the Selection setter.
            Selection = ListBoxDapList.SelectedItem;
        }

        private void MenuItemAddBuilding_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // Buildings are added only in location view, matching ButtonAddBuilding_Click.
            if (PanelMap.State == MapPanel.ViewState.LocationView)
            {
                // An empty point leaves the form's own starting position in place.
                PointF pnt = PanelMap.CursorCoordinates();
                using (FormBuilding buildingForm = new FormBuilding())
                {
                    // The form starts at the cursor position when the cursor gives a point.
                    if (!pnt.IsEmpty)
                        buildingForm.Coordinates = pnt;
                    // The same add flow as the button, started with the cursor position.
                    HandleAddBuilding(buildingForm);
                }
            }
        }

        private void MenuItemAddDap_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            using (FormDap dapForm = new FormDap())
            {
                // The DAP starts at the point where the context menu was opened, when the map
                // gives one.
                PointF pnt = PanelMap.CursorCoordinates();
                if (!pnt.IsEmpty)
                    dapForm.Coordinates = pnt;
                // HandleAddDap proposes the RPN and Info and runs the checks.
                HandleAddDap(dapForm);
            }
        }

        private void MenuItemContextMap_Popup(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // Unticks the draw-line toggle before the menu opens.
            CheckBoxDrawLine.Checked = false;

            // Every item starts disabled. The branches below enable only what fits the selection.
            MenuItemMapAddDap.Enabled = false;
            MenuItemMapAddBuilding.Enabled = false;
            MenuItemMapAddLine.Enabled = false;
            MenuItemMapDelete.Enabled = false;
            MenuItemMapMove.Enabled = false;
            MenuItemMapSearch.Enabled = false;
            MenuItemShowDapInfo.Enabled = false;

            // Every item starts disabled, and an empty selection leaves it that way.
            if (PanelMap.Selection == null)
                return;

            // Search needs at least one area floor.
            MenuItemMapSearch.Enabled = area.Floors.Count > 0;
            if (PanelMap.Selection is Dap)
            {
                // A DAP can be deleted, moved or shown, but nothing can be added to it.
                MenuItemShowDapInfo.Enabled = MenuItemMapMove.Enabled = MenuItemMapDelete.Enabled = true;
                MenuItemMapAddBuilding.Enabled = false;
            }
            else if (PanelMap.Selection is Building)
            {
                // A building cannot be moved or have buildings added to it, but lines and DAPs can
                // be added inside it.
                MenuItemMapMove.Enabled = false;
                MenuItemMapAddBuilding.Enabled = false;
                MenuItemMapAddLine.Enabled = true;
                MenuItemMapAddDap.Enabled = true;
                // A building cannot be deleted from its own building view, which matches
                // MenuItemMapDelete_Click.
                if (PanelMap.State == MapPanel.ViewState.BuildingView)
                    MenuItemMapDelete.Enabled = false;
                else
                    MenuItemMapDelete.Enabled = true;
            }
            else if (PanelMap.Selection is Line)
            {
                // A line can only be deleted.
                MenuItemMapDelete.Enabled = true;
            }
            else if (PanelMap.Selection is Area && area.Floors.Count > 0)
            {
                // On the area, the add items are enabled only once a floor exists.
                MenuItemMapAddDap.Enabled = true;
                MenuItemMapAddBuilding.Enabled = true;
                MenuItemMapAddLine.Enabled = true;
            }

            // The separator shows only when an item below it can be used.
            if (MenuItemMapDelete.Enabled || MenuItemMapMove.Enabled)
                mnuMapSep1.Visible = true;
            else
                mnuMapSep1.Visible = false;
        }

        private void MenuItemExportRpnAdm_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // The save dialog is shared with Save and the other export, so filter, title and name
            // are set each time.
            sfdMainForm.Filter = "RPN adm File (*.txt)|*.txt";
            sfdMainForm.Title = "Export RPN adm File";
            // Offers a fixed starting file name.
            sfdMainForm.FileName = "RPNadm_imp.txt";
            DialogResult mbResult = sfdMainForm.ShowDialog();
            if (mbResult == DialogResult.OK && sfdMainForm.FileName.Length > 0)
            {
                try
                {
                    // OpenFile opens the chosen file as a stream, and FileHandling writes the RPN
                    // export into it.
                    FileHandling.SaveFile(sfdMainForm.OpenFile(), area, FileType.Rpn);
                }
                catch (IOException ex)
                {
                    // Only IOException is caught. It is logged and shown.
                    Diag.Except(ex);
                    MsgBox.Show(this, ex.Message, General.AppError, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
        }

        private void MenuItemExportVisibility_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            sfdMainForm.Filter = "Visibility File (*.txt)|*.txt";
            sfdMainForm.Title = "Export dummy visibility File";
            // Unlike the RPN export, no starting file name is offered.
            sfdMainForm.FileName = String.Empty;
            DialogResult mbResult = sfdMainForm.ShowDialog();
            if (mbResult == DialogResult.OK && sfdMainForm.FileName.Length > 0)
            {
                try
                {
                    // FileHandling writes the visibility export into the stream.
                    FileHandling.SaveFile(sfdMainForm.OpenFile(), area, FileType.Visibility);
                }
                catch (IOException ex)
                {
                    Diag.Except(ex);
                    MsgBox.Show(this, ex.Message, General.AppError, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
        }

        private void MenuItemFileExit_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // The same prompt as in FormMain_Closing.
            if (areaHash != area.GetHashCode())
            {
                DialogResult dr =
                        MsgBox.Show(
                                this, "Do you want to save your changes?", General.AppTitle, MessageBoxButtons.YesNoCancel,
                                MessageBoxIcon.Question);
                if (dr == DialogResult.Cancel)
                    return;
                if (dr == DialogResult.Yes)
                    MenuItemFileSave_Click(this, new EventArgs());
            }
            // Sets exiting and calls Application.Exit, so the Closing that follows does not prompt
            // again.
            ExitProgram();
        }

        private void MenuItemFileImport_Click(object sender, EventArgs e)
        {
            // Stays null if the read fails.
            object result = null;

            Diag.TraceProgramFlow();

            // The first use starts in the data folder when it exists, otherwise in the current
            // folder, which FormMain_Load set to the program folder.
            if (ofdMainForm.InitialDirectory.Length == 0)
            {
                String dirPath = RegKeys.GetDataDir;
                if (Directory.Exists(dirPath))
                    ofdMainForm.InitialDirectory = dirPath;
                else
                    ofdMainForm.InitialDirectory = Directory.GetCurrentDirectory();
            }
            // The dialog only accepts an existing file in an existing folder.
            ofdMainForm.CheckFileExists = true;
            ofdMainForm.CheckPathExists = true;
            ofdMainForm.Title = "Select file to open";
            // Imports read only .txt files.
            ofdMainForm.Filter = "Visibility and RPN files (*.txt)|*.txt";
            ofdMainForm.FileName = String.Empty;
            if (ofdMainForm.ShowDialog() == DialogResult.OK)
            {
                using (FormImport importDlg = new FormImport())
                {
                    // FormImport is told which file was chosen.
                    importDlg.Filename = ofdMainForm.FileName;
                    // Later dialogs open in the folder of the chosen file.
                    ofdMainForm.InitialDirectory = Path.GetDirectoryName(ofdMainForm.FileName);
                    // Cancel in the import options stops before the file is read.
                    if (importDlg.ShowDialog() == DialogResult.Cancel) return;

                    // The options are read before the file, so a read error leaves the layout
                    // untouched.
                    bool updateDaps = importDlg.UpdateDaps;
                    bool keepMac = importDlg.KeepMac;
                    bool keepRpn = importDlg.KeepRpn;
                    try
                    {
                        // A failed read is logged and shown, and the import stops.
                        result = FileHandling.OpenFile(ofdMainForm.FileName);
                    }
                    catch (IOException ex)
                    {
                        Diag.Except(ex);
                        MsgBox.Show(this, ex.Message, General.AppError, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        return;
                    }

                    // A null result is reported and the import stops.
                    if (result == null)
                    {
                        MsgBox.Show(this, "No result read from file", General.AppError, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }
                    // Only a DAP list is used from an import; any other result read from the file
                    // is ignored.
                    if (result is DapCollection)
                    {
                        // The RPN-file state is recorded before any DAP is changed.
                        state.AddState(ProgramState.RpnFileLoaded);
                        // One table serves both MAC and RPN lookups.
                        var mapping = new Hashtable();

                        // Maps every DAP on the map and in the unplaced list into one table, by
                        // MAC when set and by RPN. MAC keys are strings and RPN keys are numbers,
                        // so the two do not clash. Hashtable.Add throws ArgumentException on a key
                        // already present, so the same MAC or RPN twice in the layout stops the
                        // import here.
                        foreach (Building building in area.Buildings)
                        {
                            foreach (Floor floor in building.Floors)
                            {
                                foreach (Dap dap in floor.Daps)
                                {
                                    if (dap.Mac.Length > 0)
                                        mapping.Add(dap.Mac, dap);
                                    mapping.Add(dap.Rpn, dap);
                                }
                            }
                        }

                        foreach (Floor floor in area.Floors)
                        {
                            foreach (Dap dap in floor.Daps)
                            {
                                if (dap.Mac.Length > 0)
                                    mapping.Add(dap.Mac, dap);
                                mapping.Add(dap.Rpn, dap);
                            }
                        }

                        foreach (Dap dap in area.IndependentDAPs)
                        {
                            if (dap.Mac.Length > 0)
                                mapping.Add(dap.Mac, dap);
                            mapping.Add(dap.Rpn, dap);
                        }

                        // Example: with update and keep-MAC, a file DAP with RPN 40 and MAC "A1"
                        // meets a layout DAP with MAC "A1" and RPN 12, and no RPN 40. That layout
                        // DAP gets RPN 40 through SetRpn.
                        foreach (Dap readDap in (DapCollection)result)
                        {
                            // With updating and keep-MAC: an unknown RPN whose MAC is known gives
                            // that DAP the file's RPN; otherwise the DAP goes to the unplaced
                            // list. With keep-RPN, when keep-MAC did not take the DAP: an unknown
                            // non-empty MAC is written onto the DAP holding the file's RPN, or
                            // else the DAP goes to the unplaced list.
                            if (updateDaps)
                            {
                                if (keepMac && !mapping.Contains(readDap.Rpn))
                                {
                                    if (readDap.Mac.Length > 0 && mapping.Contains(readDap.Mac))
                                    {
                                        ((Dap)mapping[readDap.Mac]).SetRpn(readDap.Rpn);
                                    }
                                    else
                                    {
                                        // A file RPN unknown by number and by MAC goes to the
                                        // unplaced list.
                                        area.IndependentDAPs.Add(readDap);
                                    }
                                }
                                else if (keepRpn && readDap.Mac.Length > 0 && !mapping.Contains(readDap.Mac))
                                {
                                    // Example with keep-RPN: a file DAP with RPN 12 and the
                                    // unknown MAC "B2" writes "B2" onto the layout DAP with RPN
                                    // 12.
                                    if (mapping.Contains(readDap.Rpn) && readDap.Mac.Length > 0)
                                    {
                                        ((Dap)mapping[readDap.Rpn]).Mac = readDap.Mac;
                                    }
                                    else
                                    {
                                        area.IndependentDAPs.Add(readDap);
                                    }
                                }
                            }
                            else if (!mapping.Contains(readDap.Rpn) && readDap.Mac.Length > 0 &&
                                     !mapping.Contains(readDap.Mac))
                            {
                                // Without updating, only DAPs unknown by both RPN and MAC are
                                // added. A file DAP with an empty MAC is never added on this path.
                                area.IndependentDAPs.Add(readDap);
                            }
                        }

                        // The list and map show the imported DAPs.
                        ListBoxDapList_Populate();
                        PanelMap.Invalidate();
                    }
                }
            }
        }

        private void MenuItemFileNew_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // The same prompt as on exit. Cancel returns before anything is reset.
            if (areaHash != area.GetHashCode())
            {
                DialogResult dr =
                        MsgBox.Show(
                                this, "Do you want to save your changes?", General.AppTitle, MessageBoxButtons.YesNoCancel,
                                MessageBoxIcon.Question);
                if (dr == DialogResult.Cancel)
                    return;
                if (dr == DialogResult.Yes)
                    MenuItemFileSave_Click(this, new EventArgs());
            }
            // The same handlers as in FormMain_Load are attached again after Clear.
            area.Clear();
            // area.Clear empties the same object that PanelMap draws, so only the handlers need
            // attaching again.
            area.Floors.FloorAdded += Floors_FloorAdded;
            area.Buildings.FloorAdded += Floors_FloorAdded;
            area.Buildings.DapAdded += Buildings_DapAdded;
            // The emptied area becomes the new baseline for unsaved-change checks.
            areaHash = area.GetHashCode();

            // The zoom returns to 100%.
            PanelView.ZoomLevel = 1;
            PanelMap.Clear();
            PanelMap.SelectedBuilding = null;
            // Invalidate(true) also repaints child controls, including the map.
            PanelView.Invalidate(true);

            // Back to the RPN view of the unplaced list.
            ComboBoxDapList.SelectedIndex = 0;
            ListBoxDapList.Items.Clear();
            ComboBoxBuildings.Items.Clear();
            // The index is cleared before the items, as in DomainUpDownFloorUpdate.
            DomainUpDownFloor.SelectedIndex = -1;
            DomainUpDownFloor.Items.Clear();

            // A null selection runs NothingSelected, which sets the caption to "Edit" and disables
            // ButtonEdit.
            Selection = null;
            selectedBuilding = null;
            selectionName = String.Empty;
            // The next Save asks for a file name.
            fileName = String.Empty;

            // All states are dropped, then location view is set again.
            state.Clear();
            state.AddState(ProgramState.LocationView);

            // Only the New menu item goes on to the create-area dialog. Open and file drops call
            // this method only to reset.
            if (sender == ToolStripMenuItemNew)
            {
                // Null arguments are fine, because ButtonCreateArea_Click uses neither parameter.
                ButtonCreateArea_Click(null, null);
            }
        }

        private void MenuItemFileOpen_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // The same first-use folder rule as the import dialog.
            if (ofdMainForm.InitialDirectory.Length == 0)
            {
                String dirPath = RegKeys.GetDataDir;
                if (Directory.Exists(dirPath))
                    ofdMainForm.InitialDirectory = dirPath;
                else
                    ofdMainForm.InitialDirectory = Directory.GetCurrentDirectory();
            }
            // The dialog only accepts an existing file.
            ofdMainForm.CheckFileExists = true;
            ofdMainForm.CheckPathExists = true;
            ofdMainForm.Title = "Select file to open";
            // XML and CSV location files, or any file.
            ofdMainForm.Filter = "Location files (*.xml)|*.xml|Location files (*.csv)|*.csv|All files (*.*)|*.*";
            if (ofdMainForm.ShowDialog() == DialogResult.OK)
            {
                // Resets first, which includes the prompt for unsaved changes. The Open sender
                // skips the create-area dialog.
                MenuItemFileNew_Click(sender, e);
                // A cancelled prompt leaves the unsaved layout in place, so nothing is read.
                if (areaHash != area.GetHashCode())
                    return;
                // Later dialogs open in the folder of the chosen file.
                ofdMainForm.InitialDirectory = Path.GetDirectoryName(ofdMainForm.FileName);
                // Reads the file into the emptied area and stores its path for later saves.
                ReadLocationFile(ofdMainForm.FileName);
                // The display format follows the loaded area's size.
                SetFormatString(area);
            }
        }

        private void MenuItemFilePrint_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // Page ranges are turned off, and "selection" stands for the floor on screen.
            PrintDialogMap.AllowSomePages = false;
            PrintDialogMap.ShowHelp = false;
            PrintDialogMap.AllowSelection = true;
            PrintDialogMap.Document = printDocMap;
            // Selection preselects printing only the floor on screen. Choosing All in the dialog
            // prints every area floor.
            PrintDialogMap.PrinterSettings.PrintRange = System.Drawing.Printing.PrintRange.Selection;
            // Maps print landscape by default.
            printDocMap.DefaultPageSettings.Landscape = true;
            printDocMap.DocumentName = "Location Builder Map";
            if (PrintDialogMap.ShowDialog() == DialogResult.OK)
            {
                // Print runs BeginPrint, then PrintPage once per page, then EndPrint.
                printDocMap.Print();
            }
        }

        private void MenuItemFileSaveAs_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // The dialog starts with the current file name.
            sfdMainForm.FileName = fileName;
            sfdMainForm.Filter = "Location XML File (*.xml)|*.xml";
            sfdMainForm.Title = "Save location file";
            DialogResult mbResult = sfdMainForm.ShowDialog();
            if (mbResult == DialogResult.OK && sfdMainForm.FileName.Length > 0)
            {
                try
                {
                    // Written by path, in the location XML format.
                    FileHandling.SaveFile(sfdMainForm.FileName, area, FileType.LocationXml);
                    // The written state becomes the new baseline for unsaved-change checks.
                    areaHash = area.GetHashCode();
                }
                catch (IOException ex)
                {
                    Diag.Except(ex);
                    MsgBox.Show(this, ex.Message, General.AppError, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
        }

        private void MenuItemFileSave_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // Without a file name the user picks one. Cancelling leaves the name empty, and
            // nothing is written.
            if (fileName.Length == 0)
            {
                // Starts without a name, because there is none to offer.
                sfdMainForm.FileName = String.Empty;
                sfdMainForm.Filter = "Location XML File (*.xml)|*.xml";
                sfdMainForm.Title = "Save location file";
                DialogResult mbResult = sfdMainForm.ShowDialog();
                if (mbResult == DialogResult.OK && sfdMainForm.FileName.Length > 0)
                {
                    // The name is kept only after OK, so later saves go straight to this path.
                    fileName = sfdMainForm.FileName;
                }
            }
            if (fileName.Length > 0)
            {
                try
                {
                    // Written in the location XML format.
                    FileHandling.SaveFile(fileName, area, FileType.LocationXml);
                    // The baseline is updated only after a successful write, so an IOException
                    // leaves the layout marked as changed.
                    areaHash = area.GetHashCode();
                }
                catch (IOException ex)
                {
                    Diag.Except(ex);
                    MsgBox.Show(this, ex.Message, General.AppError, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
        }

        private void MenuItemFile_Popup(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            CheckBoxDrawLine.Checked = false;
        }

        private void MenuItemHelpShowAbout_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            using (FormAbout aboutDialog = new FormAbout())
            {
                // appCfg is set in FormMain_Load, so this relies on Load having run.
                aboutDialog.OemName = appCfg.OemCodeName;
                // The dialog is owned by this form only while it is shown.
                AddOwnedForm(aboutDialog);
                aboutDialog.ShowDialog();
                RemoveOwnedForm(aboutDialog);
            }
        }

        private void MenuItemHelpShowReleaseNotes_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            using (FormReleaseNotes releaseNotesDialog = new FormReleaseNotes())
            {
                // Shown modally and disposed afterwards.
                releaseNotesDialog.ShowDialog();
            }

        }

        private void MenuItemHelp_Popup(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            CheckBoxDrawLine.Checked = false;
        }

        private void MenuItemMapAddLine_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            using (FormLine lineForm = new FormLine())
            {
                // The form shows coordinates with the same number format as the other edit forms.
                lineForm.FormatString = formatString;
                // The cursor's map position, used as the starting point of the line.
                PointF pnt = PanelMap.CursorCoordinates();
                // Both ends of the line start at the cursor, so the form needs only the second
                // point.
                if (!pnt.IsEmpty && !float.IsNaN(pnt.Y))
                {
                    lineForm.PointA = pnt;
                    lineForm.PointB = pnt;
                }
                // HandleAddLine picks the floor and adds each accepted segment.
                HandleAddLine(lineForm);
            }
        }

        private void MenuItemMapDelete_Click(object sender, EventArgs e)
        {
            // These flags remember the type, because the selection is cleared before the clean-up
            // branches run.
            bool isDap = false;
            bool isBuilding = false;

            Diag.TraceProgramFlow();
            // Without a selection there is nothing to delete.
            if (PanelMap.Selection == null) return;

            var msg = new StringBuilder();
            msg.Append("Are you sure you want to delete ");

            if (PanelMap.Selection is Dap)
            {
                isDap = true;
                // The RPN is shown in lower-case hex, e.g. 26 gives "1a".
                msg.AppendFormat("DAP (RPN = {0:x})?", ((Dap)PanelMap.Selection).Rpn);
            }
            else if (PanelMap.Selection is Building && PanelMap.State == MapPanel.ViewState.BuildingView)
            {
                // Deleting a building is refused while it is shown in building view.
                return;
            }
            else if (PanelMap.Selection is Building)
            {
                isBuilding = true;
                msg.AppendFormat("Building {0}?", ((Building)PanelMap.Selection).Name);
            }
            else if (PanelMap.Selection is Line)
            {
                // Lines have no name to put in the question.
                msg.Append("this line?");
            }
            else
            {
                // Areas, floors and any other type cannot be deleted from here.
                return;
            }
            if (MsgBox.Show(this, msg.ToString(), General.AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                DialogResult.Yes)
            {
                // The area removes the selected object from wherever it holds it.
                area.Remove(PanelMap.Selection);
                // The Selection setter is given null, which runs NothingSelected.
                Selection = null;
                if (isBuilding)
                {
                    // A deleted building also leaves the building box and the floor box.
                    PanelMap.SelectedBuilding = null;
                    ComboBoxBuildings_Populate();
                    DomainUpDownFloorUpdate();
                }
                else if (isDap)
                {
                    // The map's DAP selection is cleared.
                    PanelMap.SelectedDap = null;
                }
                else
                {
                    PanelMap.SelectedLine = null;
                }
                // Repaints without the deleted object.
                PanelMap.Invalidate();
            }
        }

        private void MenuItemMapMoveToDapList_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            if (PanelMap.Selection is Dap)
            {
                // The DAP is added to the unplaced list before it is removed from the map, and the
                // list is refilled in between.
                area.IndependentDAPs.Add((Dap)PanelMap.Selection);
                ListBoxDapList_Populate();
                // Removes the DAP from its floor on the map.
                area.Remove(PanelMap.Selection);
                PanelMap.Invalidate();
            }
        }

        private void MenuItemMapMoveToFloor_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            if (PanelMap.Selection is Dap)
            {
                using (FormMoveDap frmMoveDap = new FormMoveDap())
                {
                    // The form is given the DAP to move.
                    frmMoveDap.Dap = (Dap)PanelMap.Selection;
                    // An RPN found on an area floor means the DAP moves among area floors.
                    // Otherwise the building holding the DAP supplies the floors.
                    if (area.Floors.Contains(frmMoveDap.Dap.Rpn))
                    {
                        // Area floors are offered when the RPN is on one of them.
                        frmMoveDap.Floors = area.Floors;
                    }
                    else
                    {
                        foreach (Building building in area.Buildings)
                        {
                            if (building.Contains(frmMoveDap.Dap))
                            {
                                // Otherwise, the first building holding the DAP supplies the
                                // floors.
                                frmMoveDap.Building = building;
                                break;
                            }
                        }
                    }

                    int currentFloor;
                    // The form starts on the floor on screen, which is also the floor the DAP is
                    // taken from.
                    int nextFloor = currentFloor = frmMoveDap.FloorNumber = PanelMap.SelectedFloor;
                    // Cancel leaves the DAP where it is.
                    if (frmMoveDap.ShowDialog() == DialogResult.OK)
                    {
                        // The floor number chosen in the form.
                        nextFloor = frmMoveDap.FloorNumber;
                        if (area.Floors.Contains(frmMoveDap.Dap.Rpn))
                        {
                            // Removed from the on-screen floor and added to the chosen one.
                            // Choosing the same floor removes it and adds it back.
                            area.Floors[currentFloor].Daps.Remove(PanelMap.Selection);
                            area.Floors[nextFloor].Daps.Add((Dap)PanelMap.Selection);
                        }
                        else
                        {
                            foreach (Building building in area.Buildings)
                            {
                                if (building.Contains(frmMoveDap.Dap))
                                {
                                    // The same move on the floors of the building that holds the
                                    // DAP.
                                    building.Floors[currentFloor].Daps.Remove(PanelMap.Selection);
                                    building.Floors[nextFloor].Daps.Add((Dap)PanelMap.Selection);
                                    break;
                                }
                            }
                        }
                        // Repaints so the DAP disappears from the floor shown.
                        PanelMap.Invalidate();
                    }
                }
            }
        }

        private void MenuItemMapSearch_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            // The context-menu search and the Find menu item share SearchDap.
            SearchDap();
        }

        private void MenuItemSettings_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            using (FormSettings settingsDlg = new FormSettings())
            {
                // The dialog starts from the current values.
                settingsDlg.AreaColor = areaColor;
                settingsDlg.BackGroundColor = PanelMap.BackColor;
                settingsDlg.BuildingColor = buildingColor;
                settingsDlg.DapColor = PanelMap.DapColor;
                settingsDlg.FloorColor = floorColor;
                settingsDlg.GridColor = PanelMap.GridColor;
                // Grid size, visibility and snap are read from the area, the other values from the
                // map and the color fields.
                settingsDlg.GridSize = area.GridSize;
                settingsDlg.GridVisible = area.GridVisible;
                settingsDlg.LineColor = PanelMap.LineColor;
                settingsDlg.OutlineColor = PanelMap.OutlineColor;
                settingsDlg.OutlineWeight = PanelMap.OutlineWeight;
                settingsDlg.SelectColor = PanelMap.SelectColor;
                settingsDlg.SelectWeight = PanelMap.SelectWeight;
                settingsDlg.ShowDaps = PanelMap.ShowDapsInBuilding;
                settingsDlg.ShowLines = PanelMap.ShowLinesInBuilding;
                settingsDlg.SnapToGrid = area.SnapToGrid;
                settingsDlg.TextColor = PanelMap.TextColor;

                // Cancel leaves every value unchanged.
                if (settingsDlg.ShowDialog() == DialogResult.OK)
                {
                    areaColor = settingsDlg.AreaColor;
                    PanelMap.BackColor = settingsDlg.BackGroundColor;
                    buildingColor = settingsDlg.BuildingColor;
                    PanelMap.DapColor = settingsDlg.DapColor;
                    floorColor = settingsDlg.FloorColor;
                    PanelMap.GridColor = settingsDlg.GridColor;
                    // Grid size, visibility and snap are kept on the area as well, so they are
                    // saved with the layout and restored by ReadLocationFile.
                    PanelMap.GridSize = area.GridSize = settingsDlg.GridSize;
                    PanelMap.GridVisible = area.GridVisible = settingsDlg.GridVisible;
                    // The line color goes to the map and to the swatch text box.
                    PanelMap.LineColor = TextBoxLineColor.BackColor = settingsDlg.LineColor;
                    PanelMap.OutlineColor = settingsDlg.OutlineColor;
                    PanelMap.OutlineWeight = settingsDlg.OutlineWeight;
                    PanelMap.SelectColor = settingsDlg.SelectColor;
                    PanelMap.SelectWeight = settingsDlg.SelectWeight;
                    PanelMap.ShowDapsInBuilding = settingsDlg.ShowDaps;
                    PanelMap.ShowLinesInBuilding = settingsDlg.ShowLines;
                    PanelMap.SnapToGrid = area.SnapToGrid = settingsDlg.SnapToGrid;
                    PanelMap.TextColor = settingsDlg.TextColor;
                }
            }
        }

        private void MenuItemShowDapInfo_Click(object sender, EventArgs e)
        {
            // Reads the selection field, not PanelMap.Selection.
            if (selection is Dap)
            {
                // Stops PanelMap_MouseMove from changing the coordinate tooltip while the info box
                // is open.
                showCoordinate = false;
                // A custom message box that can show a Copy button.
                using (FormMsgBox msgbox = new FormMsgBox())
                {
                    Dap dap = (Dap)selection;
                    StringBuilder sb = new StringBuilder();
                    // The RPN is shown as three upper-case hex digits, e.g. 26 gives "01A". Copy
                    // puts the same text on the clipboard.
                    sb.AppendFormat("RPN = {0:X3}\n", dap.Rpn);
                    // The MAC is shown as stored.
                    sb.AppendFormat("MAC = {0}\n", dap.Mac);
                    // The Info line is added only when there is text.
                    if (dap.Info.Length > 0)
                    {
                        sb.AppendFormat("Info:\n{0}", dap.Info);
                    }
                    // Button6 is labelled Copy and Button7 Ok.
                    msgbox.ButtonList[FormMsgBox.Buttons.Button6] = "Copy";
                    msgbox.ButtonList[FormMsgBox.Buttons.Button7] = "Ok";
                    msgbox.Caption = General.AppTitle;
                    // Enter picks Ok.
                    msgbox.ButtonDefault = FormMsgBox.Buttons.Button7;
                    msgbox.FormIcon = SystemIcons.Information;
                    msgbox.Prompt = sb.ToString();
                    FormMsgBox.Buttons result = msgbox.ShowDialog();
                    // Only Copy puts the text on the clipboard.
                    if (result == FormMsgBox.Buttons.Button6)
                    {
                        Clipboard.SetText(sb.ToString());
                    }
                }
                // Coordinate tooltips resume after the box closes.
                showCoordinate = true;
            }
        }

        private void MenuItemViewSearch_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            SearchDap();
        }

        private void NothingSelected()
        {
            Diag.TraceProgramFlow();
            Diag.Trace(Diag.TraceLevels.Level0, "Nothing selected");

            // The plain "Edit" caption is four characters long, so ButtonEdit_TextChanged disables
            // the button.
            ButtonEdit.Text = "Edit";
            // Clears the field as well, so ButtonEdit_Click finds no type to edit.
            selection = null;
            selectionName = String.Empty;
        }

        private void NumericUpDownWeightWeight_ValueChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // The decimal value is cast to float. The minimum of 1 keeps the weight at 1 or more,
            // and ReadOnly blocks typing but not the arrows.
            PanelMap.LineWeight = (float)NumericUpDownWeight.Value;
        }

        private void PanelMap_DragDrop(object sender, DragEventArgs e)
        {
            Diag.TraceProgramFlow();

            // Before any area floor exists, the map accepts only a single dropped file, which is
            // read into the empty layout.
            if (area.Floors.Count == 0)
            {
                // autoConvert is false, so only real file-drop data counts.
                if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
                {
                    var s = (String[])e.Data.GetData(DataFormats.FileDrop);
                    // GetLength(0) is the number of dropped files.
                    if (s.GetLength(0) == 1)
                    {
                        e.Effect = DragDropEffects.All;
                        // The file is read into the empty layout without a save prompt.
                        ReadLocationFile(s[0]);
                    }
                    else
                    {
                        // None tells the source the drop was refused.
                        e.Effect = DragDropEffects.None;
                        MsgBox.Show(
                                this, "Only one location file can be handled!", General.AppWarning, MessageBoxButtons.OK,
                                MessageBoxIcon.Exclamation);
                    }
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                    MsgBox.Show(
                            this, "Nothing defined yet!", General.AppWarning, MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                }
                return;
            }
            // A Dap here comes from the unplaced list through ListBoxDapList_MouseMove.
            if (e.Data.GetDataPresent(typeof(Dap)))
            {
                var dap = (Dap)e.Data.GetData(typeof(Dap));
                // DragEventArgs gives screen coordinates, so PointToClient converts them before
                // CursorCoordinates maps them.
                PointF location =
                        PanelMap.CursorCoordinates((PointF)PanelMap.PointToClient(new Point(e.X, e.Y)));
                // An empty point means the drop was off the map. None makes
                // ListBoxDapList_MouseMove keep the DAP in the unplaced list.
                if (location.IsEmpty)
                {
                    e.Effect = DragDropEffects.None;
                }
                else
                {
                    // The point is written both as Coordinates and as X and Y.
                    dap.Coordinates = location;
                    dap.X = location.X;
                    dap.Y = location.Y;
                    // The drag flag set in the list handlers is cleared on a successful drop.
                    dap.Dragged = false;
                    if (dap.Info.Length == 0)
                    {
                        // A DAP without Info gets a proposal, as in HandleAddDap.
                        dap.Info = CalculateInfoText();
                    }
                    if (PanelMap.State == MapPanel.ViewState.BuildingView)
                    {
                        // In building view the DAP goes on the shown building's floor, keyed by
                        // its RPN.
                        PanelMap.SelectedBuilding.Floors[PanelMap.SelectedFloor].Daps[dap.Rpn] = dap;
                    }
                    else if (PanelMap.State == MapPanel.ViewState.LocationView)
                    {
                        // Any place the area still holds this DAP is removed before it is placed
                        // again.
                        area.Remove(dap);
                        // The first building containing the drop point gets the DAP on the
                        // selected floor number, converted to building coordinates.
                        foreach (Building building in area.Buildings)
                        {
                            // Checks whether the drop point lies inside this building.
                            if (building.IsDapInBuilding(dap))
                            {
                                building.Floors[PanelMap.SelectedFloor].Daps[dap.Rpn] = dap;
                                dap.Coordinates = ToBuildingCoordinates(dap.Coordinates, building);
                                break;
                            }
                        }

                        // A DAP outside every building goes on the selected area floor.
                        if (!area.Buildings.Contains(dap))
                        {
                            // Keyed by RPN, so a DAP with the same RPN on that floor is replaced.
                            area.Floors[PanelMap.SelectedFloor].Daps[dap.Rpn] = dap;
                        }
                    }

                    // Selecting the dropped DAP sets the Edit caption to "Edit DAP".
                    Selection = dap;
                    PanelMap.Invalidate();
                }
            }
            else if (e.Data.GetDataPresent(typeof(Building)))
            {
                // A Building here is one dragged on the map.
                var building = (Building)e.Data.GetData(typeof(Building));
                PointF location =
                        PanelMap.CursorCoordinates((PointF)PanelMap.PointToClient(new Point(e.X, e.Y)));
                if (location.IsEmpty)
                {
                    e.Effect = DragDropEffects.None;
                    PanelMap.Invalidate();
                }
                else if (location.X + building.Width > area.Width || location.Y + building.Height > area.Height)
                {
                    // Example: in an area 500 wide, a building 100 wide dropped at x 450 reaches
                    // 550 and is refused.
                    e.Effect = DragDropEffects.None;
                    MsgBox.Show(
                            this, "Building partly outside area!", General.AppWarning, MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                    PanelMap.Invalidate();
                }
                else
                {
                    // The building keeps its size, and only its position moves.
                    building.X = location.X;
                    building.Y = location.Y;
                    building.Dragged = false;
                    Selection = building;
                    PanelMap.Invalidate();
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
            {
                // A file dropped on a map that already has floors.
                var s = (String[])e.Data.GetData(DataFormats.FileDrop);
                if (s.GetLength(0) == 1)
                {
                    // A dropped file replaces the layout after the usual save prompt.
                    if (areaHash != area.GetHashCode())
                    {
                        DialogResult dr =
                                MsgBox.Show(
                                        this, "Do you want to save your changes?", General.AppTitle,
                                        MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        // Cancel returns while the effect is still the All set by
                        // PanelMap_DragOver.
                        if (dr == DialogResult.Cancel)
                            return;
                        if (dr == DialogResult.Yes)
                            MenuItemFileSave_Click(this, new EventArgs());
                    }
                    e.Effect = DragDropEffects.All;
                    // With this as sender, the reset skips the create-area dialog.
                    MenuItemFileNew_Click(this, new EventArgs());
                    // Reads the dropped file into the emptied layout.
                    ReadLocationFile(s[0]);
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                    MsgBox.Show(
                            this, "Only one location file can be handled!", General.AppWarning, MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                }
            }
            else
            {
                // Anything else is refused with a message.
                e.Effect = DragDropEffects.None;
                MsgBox.Show(
                        this, "Only a DAP can be dragged and dropped!", General.AppWarning, MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation);
            }
        }

        private void PanelMap_DragOver(object sender, DragEventArgs e)
        {
            Diag.TraceProgramFlow();
            // Every drag is accepted while it is over the map. The drop handler decides, and may
            // set None.
            e.Effect = DragDropEffects.All;

            if (e.Data.GetDataPresent(typeof(Building)) || e.Data.GetDataPresent(typeof(Dap)))
            {
                // The tooltip follows the pointer during object drags.
                ToolTipMap.SetToolTip(PanelMap, GetMouseCoordinates());
                // The map is repainted on every drag-over.
                PanelMap.Invalidate();
            }
        }

        private void PanelMap_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            Diag.TraceProgramFlow();
            // A hand cursor replaces the default drag cursors.
            e.UseDefaultCursors = false;
            // The cursor is set on every feedback event, so it stays a hand for the whole drag.
            Cursor.Current = Cursors.Hand;
        }

        private void PanelMap_MouseMove(object sender, MouseEventArgs e)
        {
            Diag.TraceProgramFlow();

            // The coordinate tooltip is refreshed on every mouse move, except while the DAP info
            // box is open.
            if (showCoordinate)
                ToolTipMap.SetToolTip(PanelMap, GetMouseCoordinates());
        }

        /// <summary>
        /// The map passes the selected object as the sender, not itself.
        /// </summary>
        private void PanelMap_SelectionChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // A null sender selects the area.
            if (sender != null)
                Selection = sender;
            else
                Selection = area;

            // The building box shows the name of a selected building or area; other objects clear
            // it.
            if (selectionName.Length > 0)
                ComboBoxBuildings.Text = selectionName;
            else
                ComboBoxBuildings.Text = String.Empty;
        }

        private void PanelMap_ViewStateChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // The floor box is refilled first, so it matches the new view.
            DomainUpDownFloorUpdate();
            // A view switch ends drawing mode.
            CheckBoxDrawLine.Checked = false;
            if (PanelMap.State == MapPanel.ViewState.LocationView)
            {
                // Back in location view, the area is the selection.
                Selection = area;
                // SelectedBuilding is cleared before the state change. That change sets the
                // building box to -1, and with PanelMap.SelectedBuilding already null the empty
                // item matches it, so the view is not switched back to building view.
                PanelMap.SelectedBuilding = null;
                // Location view state re-enables the controls in its list.
                state.AddState(ProgramState.LocationView);
            }
            else
            {
                // Leaving location view removes that state, so its controls are disabled.
                state.RemoveState(ProgramState.LocationView);
            }
            // The title names the view and floor.
            SetTitleBarText(PanelMap.SelectedFloor);
        }

        private void PanelView_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            // Clicking the scroll area around the map gives the map the focus.
            PanelMap.Focus();
        }

        /// <summary>
        /// Runs once per job before the first page, so every job restarts at the lowest floor.
        /// </summary>
        private void PrintDocMap_BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            Diag.TraceProgramFlow();
            // Pages run over floor numbers from the lowest to the highest area floor, one page per
            // number. Floors -1 to 2 give four pages.
            printPageCount = area.Floors.Min;
        }

        private void PrintDocMap_EndPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
        {
            // The preview dialog renders through the same document, so this message also appears
            // after a preview is built.
            MsgBox.Show(this, "Your print job is completed.", General.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void PrintDocMap_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            Diag.TraceProgramFlow();
            // Any range other than all pages prints only the selected floor.
            if (e.PageSettings.PrinterSettings.PrintRange == System.Drawing.Printing.PrintRange.AllPages)
            {
                // With no area floors, a single page ends the job.
                if (area.Floors.Count == 0)
                {
                    e.HasMorePages = false;
                }
                else
                {
                    // PanelMap draws the floor with this number onto the page.
                    PanelMap.Print(e, printPageCount);
                    printPageCount++;
                    // Example: floors -1 to 2 print -1, 0, 1 and 2. A number between them without
                    // a floor still gets a page.
                    if (printPageCount <= area.Floors.Max)
                    {
                        e.HasMorePages = true;
                    }
                    else
                    {
                        e.HasMorePages = false;
                    }
                }
            }
            else
            {
                // Prints the floor on screen.
                PanelMap.Print(e, PanelMap.SelectedFloor);
            }
        }

        private void ReadLocationFile(String fullPath)
        {
            // Stays null when the read throws.
            object result = null;

            Diag.TraceProgramFlow();

            try
            {
                // FileHandling decides the format and returns a FloorCollection or an Area.
                result = FileHandling.OpenFile(fullPath);
            }
            catch (IOException ex)
            {
                // The error is logged and shown. result stays null, so the "Empty or invalid"
                // message below also appears.
                Diag.Except(ex);
                MsgBox.Show(this, ex.Message, General.AppError, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            if (result == null)
            {
                MsgBox.Show(this, "Empty or invalid file selected!", General.AppError, MessageBoxButtons.OK,
                    MessageBoxIcon.Stop);
                return;
            }
            else if (result is FloorCollection)
            {
                // A floor list read from a location file becomes one building.
                state.AddState(ProgramState.LocationFileLoaded);

                // Example: "east.csv" creates the building "east".
                String name = Path.GetFileNameWithoutExtension(fullPath);
                area.Buildings.Add(new Building(name));

                foreach (Floor floor in (FloorCollection)result)
                {
                    // The floors are added to the new building, found again by its name.
                    area.Buildings[name].Floors.Add(floor);
                }
            }
            else if (result is Area)
            {
                // An Area means an XML location file.
                state.AddState(ProgramState.LocationXmlFileLoaded);

                // True only when the user accepts the default colors for an old file.
                var setDefaults = false;
                // Files with an XML version below 2 can take the current default colors. Cancel
                // stops before anything from the file is added.
                if (FileHandling.GetXmlVersion < 2)
                {
                    DialogResult dr =
                            MsgBox.Show(
                                    this,
                                    "Old format location file loaded!\n\n" +
                                    "Do you want use the default fill colors for buildings, floors etc.?",
                                    General.AppTitle, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if (dr == DialogResult.Cancel)
                        return;
                    if (dr == DialogResult.Yes)
                        setDefaults = true;
                }

                // The read area's parts are copied into the existing area object, which PanelMap
                // keeps drawing.
                var readArea = (Area)result;
                // The background color always comes from the file.
                area.BGColor = readArea.BGColor;
                if (setDefaults)
                {
                    // Defaults replace the file's area fill and outline.
                    area.FillColor = areaColor;
                    area.LineColor = PanelMap.OutlineColor;
                    area.LineWeight = PanelMap.OutlineWeight;
                }
                else
                {
                    area.FillColor = readArea.FillColor;
                }
                // Name and grid settings are copied to both the area and the map.
                area.AreaName = readArea.AreaName;
                PanelMap.GridSize = area.GridSize = readArea.GridSize;
                PanelMap.GridVisible = area.GridVisible = readArea.GridVisible;
                PanelMap.SnapToGrid = area.SnapToGrid = readArea.SnapToGrid;
                foreach (Floor floor in readArea.Floors)
                {
                    if (setDefaults)
                    {
                        floor.FillColor = floorColor;
                        floor.LineColor = PanelMap.OutlineColor;
                        floor.LineWeight = PanelMap.OutlineWeight;
                    }
                    // Adding each floor raises FloorAdded through the handler attached in Load.
                    area.Floors.Add(floor);
                }

                foreach (Building building in readArea.Buildings)
                {
                    if (setDefaults)
                    {
                        building.FillColor = buildingColor;
                        building.LineColor = PanelMap.OutlineColor;
                        building.LineWeight = PanelMap.OutlineWeight;
                    }
                    // Buildings are moved over as objects, with their floors and DAPs.
                    area.Buildings.Add(building);
                }

                foreach (Dap dap in readArea.IndependentDAPs)
                {
                    // Unplaced DAPs go into the area's list, which ListBoxDapList_Populate shows
                    // below.
                    area.IndependentDAPs.Add(dap);
                }
            }

            // Area info and image come from floor 0, and the baseline hash is taken only when
            // floor 0 exists.
            if (area.Floors[0] != null)
            {
                // The area takes its info and image from floor 0.
                area.Info = area.Floors[0].Info;
                area.ImageFile = area.Floors[0].ImageFile;
                areaHash = area.GetHashCode();
                PanelMap.SelectedFloor = 0;
                DomainUpDownFloorUpdate();
            }
            // Repaints in every case, including a file without floor 0.
            PanelMap.Invalidate();

            // Both lists are refilled from the new layout.
            ListBoxDapList_Populate();
            ComboBoxBuildings_Populate();

            // Later saves go to this path.
            fileName = fullPath;
        }

        private void SearchDap()
        {
            Diag.TraceProgramFlow();

            // The search form is disposed after use.
            using (SearchDAP formSearch = new SearchDAP())
            {
                if (formSearch.ShowDialog() == DialogResult.OK)
                {
                    // -1 means no RPN was entered. The MAC and Info searches are tried after it.
                    if (formSearch.SearchRPN != -1)
                    {
                        foreach (Building building in area.Buildings)
                        {
                            // Buildings are searched before the area floors.
                            if (building.Contains(formSearch.SearchRPN))
                            {
                                foreach (Floor floor in building.Floors)
                                {
                                    if (floor.Daps.Contains(formSearch.SearchRPN))
                                    {
                                        // Shows the building, the floor and the DAP, then refills
                                        // the floor box.
                                        PanelMap.SelectedBuilding = building;
                                        PanelMap.SelectedFloor = floor.Number;
                                        PanelMap.SelectedDap = floor.Daps[formSearch.SearchRPN];
                                        DomainUpDownFloorUpdate();
                                        return;
                                    }
                                }
                            }
                        }

                        // Area floors are searched only when no building holds the RPN.
                        foreach (Floor floor in area.Floors)
                        {
                            if (floor.Daps.Contains(formSearch.SearchRPN))
                            {
                                PanelMap.SelectedFloor = floor.Number;
                                PanelMap.SelectedDap = floor.Daps[formSearch.SearchRPN];
                                DomainUpDownFloorUpdate();
                                return;
                            }
                        }
                    }
                    else if (formSearch.SearchMAC.Length > 0)
                    {
                        foreach (Building building in area.Buildings)
                        {
                            foreach (Floor floor in building.Floors)
                            {
                                foreach (Dap dap in floor.Daps)
                                {
                                    // A case-insensitive substring match, so "a1:b" finds
                                    // "00:A1:B2".
                                    if (dap.Mac.IndexOf(formSearch.SearchMAC, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                    {
                                        PanelMap.SelectedBuilding = building;
                                        PanelMap.SelectedFloor = floor.Number;
                                        PanelMap.SelectedDap = dap;
                                        DomainUpDownFloorUpdate();
                                        return;
                                    }
                                }
                            }
                        }

                        foreach (Floor floor in area.Floors)
                        {
                            foreach (Dap dap in floor.Daps)
                            {
                                if (dap.Mac.IndexOf(formSearch.SearchMAC, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                {
                                    PanelMap.SelectedFloor = floor.Number;
                                    PanelMap.SelectedDap = dap;
                                    DomainUpDownFloorUpdate();
                                    return;
                                }
                            }
                        }
                    }
                    else if (formSearch.SearchInfo.Length > 0)
                    {
                        foreach (Building building in area.Buildings)
                        {
                            foreach (Floor floor in building.Floors)
                            {
                                foreach (Dap dap in floor.Daps)
                                {
                                    // The same substring match on Info.
                                    if (dap.Info.IndexOf(formSearch.SearchInfo, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                    {
                                        PanelMap.SelectedBuilding = building;
                                        PanelMap.SelectedFloor = floor.Number;
                                        PanelMap.SelectedDap = dap;
                                        DomainUpDownFloorUpdate();
                                        return;
                                    }
                                }
                            }
                        }

                        foreach (Floor floor in area.Floors)
                        {
                            foreach (Dap dap in floor.Daps)
                            {
                                if (dap.Info.IndexOf(formSearch.SearchInfo, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                {
                                    PanelMap.SelectedFloor = floor.Number;
                                    PanelMap.SelectedDap = dap;
                                    DomainUpDownFloorUpdate();
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With nothing to search for, no message is shown.
                        return;
                    }
                    // Reached only when every loop found nothing.
                    MsgBox.Show(this, "DAP not found", General.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        private void SetFormatString(Area theArea)
        {
            // Areas wider and higher than 50 units show whole numbers, smaller ones one decimal.
            // For example, 40 x 200 gives "{0:0.0}".
            formatString = theArea.Width > 50 && theArea.Height > 50 ? "{0}" : "{0:0.0}";
        }

        private void SetTitleBarText(int floorNbr)
        {
            // Built as: title, view, mode, floor.
            var text = new StringBuilder(General.AppTitle);

            Diag.TraceProgramFlow();

            if (PanelMap.State == MapPanel.ViewState.LocationView)
                text.Append(" - Location view");
            else
                text.Append(" - Building view");

            if (CheckBoxDrawLine.Checked)
                text.Append(" - Draw line mode");
            else
                text.Append(" - Selection mode");

            // Floor 0 is named "Ground floor", and other numbers are shown as-is, e.g. " - floor =
            // -1".
            if (floorNbr == 0)
                text.Append(" - Ground floor");
            else
                text.AppendFormat(" - floor = {0}", floorNbr);

            // Form.Text sets the window title.
            Text = text.ToString();
        }

        private void State_StateChange(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            // Create Area and Add Building sit at the same place, (12, 564), so exactly one of
            // them is visible.
            if (state.IsSelected(ProgramState.LocationFileLoaded))
            {
                // Button visibility follows the LocationFileLoaded state.
                ButtonCreateArea.Visible = false;
                ButtonAddBuilding.Visible = true;
            }
            else
            {
                ButtonCreateArea.Visible = true;
                ButtonAddBuilding.Visible = false;
            }
            if (state.IsSelected(ProgramState.LocationView))
            {
                // A cleared box holds no building, so ComboBoxBuildings_SelectedIndexChanged does
                // not switch views.
                ComboBoxBuildings.SelectedIndex = -1;
            }
            // Back to location view is offered only in the building view state.
            ToolStripMenuItemLocationView.Enabled = state.IsSelected(ProgramState.BuildingView);
            // SetState applies the control lists registered in FormMain_Load.
            state.SetState();

            // Add Building works only in location view, whatever the state lists set.
            ButtonAddBuilding.Enabled = PanelMap.State == MapPanel.ViewState.LocationView;
        }

        private void TextBoxLineColor_DoubleClick(object sender, EventArgs e)
        {
            ColorDialog colorDlg = new ColorDialog();

            Diag.TraceProgramFlow();

            // Any result other than Cancel applies the chosen color.
            if (colorDlg.ShowDialog() != DialogResult.Cancel)
            {
                // The swatch and the map's line color are set together.
                TextBoxLineColor.BackColor = colorDlg.Color;
                PanelMap.LineColor = colorDlg.Color;
            }
        }

        private void ToolStripComboBoxZoom_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            // Unticks the draw-line toggle when the zoom box is clicked.
            CheckBoxDrawLine.Checked = false;
        }

        /// <summary>
        /// Example: "100 %" loses everything after its third character, leaving "100", which gives
        /// zoom 1.
        /// </summary>
        private void ToolStripComboBoxZoom_SelectedIndexChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            try
            {
                // Entries read like "150 %". The first three characters give 150, and dividing by
                // 100 gives zoom 1.5. Text that does not parse leaves the zoom as it is.
                PanelView.ZoomLevel = float.Parse(ToolStripComboBoxZoom.Text.Remove(3), CultureInfo.InvariantCulture) / 100;
                // Focus returns to the map after a zoom change.
                PanelMap.Focus();
            }
            catch (FormatException)
            {
            }
        }

        private void ToolStripMenuItemLocationView_Click(object sender, EventArgs e)
        {
            // Switches the map back to the area view. State_StateChange enables this item only in
            // the building view state.
            PanelMap.State = MapPanel.ViewState.LocationView;
        }

        private void ToolStripMenuItemPageSetup_Click(object sender, EventArgs e)
        {
            // Cancel leaves the print settings unchanged.
            if (PageSetupDialog.ShowDialog() == DialogResult.OK)
            {
                // The page settings are copied onto the document's printer settings, which Print
                // and the preview use.
                this.printDocMap.PrinterSettings.DefaultPageSettings.Margins = PageSetupDialog.PageSettings.Margins;
                this.printDocMap.PrinterSettings.DefaultPageSettings.PaperSize = PageSetupDialog.PageSettings.PaperSize;
                this.printDocMap.PrinterSettings.DefaultPageSettings.Landscape = PageSetupDialog.PageSettings.Landscape;
                this.printDocMap.PrinterSettings.PrinterName = PageSetupDialog.PrinterSettings.PrinterName;
                this.printDocMap.PrinterSettings.PrintRange = PageSetupDialog.PrinterSettings.PrintRange;
            }
        }

        private void ToolStripMenuItemPrintPreview_Click(object sender, EventArgs e)
        {
            // The preview renders printDocMap, so BeginPrint, PrintPage and EndPrint all run.
            this.PrintPreviewDialog.ShowDialog();
        }

        /// <summary>
        /// Show RPN, MAC, Info and All are exclusive. Checking one unchecks the other three, and
        /// unchecking one checks them. ignoreEvent stops the other items' CheckStateChanged
        /// handlers, which fire as their Checked is set, from running the same logic again.
        /// </summary>
        private void ToolStripMenuItemShowAll_CheckStateChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            if (!ignoreEvent)
            {
                ignoreEvent = true;
                ToolStripMenuItemShowInfo.Checked = ToolStripMenuItemShowMac.Checked =
                                                    ToolStripMenuItemShowRpn.Checked = !ToolStripMenuItemShowAll.Checked;
                ignoreEvent = false;
            }
        }

        /// <summary>
        /// Click only ever checks the item; unchecking happens through the other items.
        /// </summary>
        private void ToolStripMenuItemShowAll_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            // The chained assignment sets DapShowAll to true and then Checked to the same value.
            // Checking the item raises its CheckStateChanged, which unchecks the other three
            // items.
            ToolStripMenuItemShowAll.Checked = PanelMap.DapShowAll = true;
        }

        private void ToolStripMenuItemShowInfo_CheckStateChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            if (!ignoreEvent)
            {
                ignoreEvent = true;
                ToolStripMenuItemShowAll.Checked = ToolStripMenuItemShowMac.Checked =
                                                   ToolStripMenuItemShowRpn.Checked = !ToolStripMenuItemShowInfo.Checked;
                ignoreEvent = false;
            }
        }

        private void ToolStripMenuItemShowInfo_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            // The same pattern for Info: checking it unchecks RPN, MAC and All.
            ToolStripMenuItemShowInfo.Checked = PanelMap.DapShowInfo = true;
        }

        private void ToolStripMenuItemShowMac_CheckStateChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            if (!ignoreEvent)
            {
                ignoreEvent = true;
                ToolStripMenuItemShowAll.Checked = ToolStripMenuItemShowInfo.Checked =
                                                   ToolStripMenuItemShowRpn.Checked = !ToolStripMenuItemShowMac.Checked;
                ignoreEvent = false;
            }
        }

        private void ToolStripMenuItemShowMac_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            // The same pattern for MAC.
            ToolStripMenuItemShowMac.Checked = PanelMap.DapShowMac = true;
        }

        private void ToolStripMenuItemShowRpn_CheckStateChanged(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();

            if (!ignoreEvent)
            {
                ignoreEvent = true;
                ToolStripMenuItemShowAll.Checked = ToolStripMenuItemShowInfo.Checked =
                                                   ToolStripMenuItemShowMac.Checked = !ToolStripMenuItemShowRpn.Checked;
                ignoreEvent = false;
            }
        }

        private void ToolStripMenuItemShowRpn_Click(object sender, EventArgs e)
        {
            Diag.TraceProgramFlow();
            // The same pattern for RPN.
            ToolStripMenuItemShowRpn.Checked = PanelMap.DapShowRpn = true;
        }

        /// <summary>
        /// A floor number as shown in the floor up-down box, ordered by number.
        /// </summary>
        private struct FloorBox : IComparer, IComparable
        {
            /// <summary>
            /// The floor number, read through Number.
            /// </summary>
            private int floorNumber;

            public FloorBox(int nbr)
            {
                Diag.TraceProgramFlow();
                floorNumber = nbr;
            }

            /// <summary>
            /// Matched against PanelMap.SelectedFloor in DomainUpDownFloorUpdate.
            /// </summary>
            public int Number
            {
                get { return floorNumber; }
            }

            /// <summary>
            /// The text put into the up-down box by DomainUpDownFloor_SelectedItemChanged.
            /// </summary>
            public string Text
            {
                get
                {
                    const string Format = "{0}";
                    String returnValue = General.Format(Format, floorNumber);

                    return returnValue;
                }
            }

            /// <summary>
            /// Values other than FloorBox compare as equal. Floors 3 and -1 give 4, so 3 sorts
            /// after -1.
            /// </summary>
            public int Compare(object x, object y)
            {
                Diag.TraceProgramFlow();

                FloorBox xBox;
                if (x is FloorBox)
                    xBox = (FloorBox)x;
                else
                    return 0;

                FloorBox yBox;
                if (y is FloorBox)
                    yBox = (FloorBox)y;
                else
                    return 0;

                return xBox.Number - yBox.Number;
            }

            /// <summary>
            /// Used by Items.Sort. It compares this box with obj through Compare.
            /// </summary>
            public int CompareTo(object obj)
            {
                Diag.TraceProgramFlow();

                if (obj is FloorBox)
                    return Compare(this, obj);

                return 0;
            }
        }
    }
}
