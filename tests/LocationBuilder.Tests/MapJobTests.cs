/*
 * Exercises the map side of FormMain: buildings, floors, DAPs and lines added through their forms,
 * drops on the map, search, zoom, views, printing and saved options. Most tests start from Site
 * through Open, which also repaints the map before it is used. Mouse reaches MapPanel's non-public
 * mouse methods by reflection. ToClient converts area points to panel points by sampling
 * CursorCoordinates, so drops land where a test expects without it knowing the map's scale or
 * offset. Drop wraps an object as drag data at the matching screen point.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IPDect.DrawingObjectsLibrary;
using Xunit;

namespace LocationBuilder.Tests
{
    public class MapJobTests
    {
        private static Ui Open()
        {
            Ui ui = Ui.Open();
            ui.Map.Refresh();
            return ui;
        }

        /// <summary>
        /// Searches the form's whole control tree; First throws when no control has that name,
        /// which fails the test.
        /// </summary>
        private static T Control<T>(Form form, string name) where T : Control
        {
            return Ui.All<T>(form).First(control => control.Name == name);
        }

        /// <summary>
        /// Calls OnMouseDown, OnMouseUp and the like as if the button were pressed or released at
        /// panel point x, y, with one click and no wheel delta.
        /// </summary>
        private static void Mouse(MapPanel map, string what, int x, int y, MouseButtons button = MouseButtons.Left)
        {
            typeof(MapPanel).GetMethod("OnMouse" + what, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(map, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
        }

        /// <summary>
        /// The point of the panel that shows a point of the area.
        /// </summary>
        private static Point ToClient(MapPanel map, PointF point)
        {
            // Two panel points 100 pixels apart on each axis give the area points they show, and
            // the inverse of that linear map is applied from panel point 20. For example, if a is
            // 0,0 and b is 200,200, area point 100,100 becomes 20 + 100 * 100 / 200 = 70 on each
            // axis.
            PointF a = map.CursorCoordinates(new PointF(20, 20));
            PointF b = map.CursorCoordinates(new PointF(120, 120));
            // The int casts truncate, so tests compare results with CursorCoordinates of the
            // returned point rather than with the area point they asked for.
            return new Point((int)(20 + (point.X - a.X) * 100 / (b.X - a.X)), (int)(20 + (point.Y - a.Y) * 100 / (b.Y - a.Y)));
        }

        private static DragEventArgs Drop(MapPanel map, object data, Point client)
        {
            // DragEventArgs carries screen coordinates, so the client point is converted first.
            Point screen = map.PointToScreen(client);
            // The dragged object is wrapped in a DataObject, so the handler can fetch it by its
            // type.
            return new DragEventArgs(new DataObject(data), 0, screen.X, screen.Y, DragDropEffects.All, DragDropEffects.All);
        }

        [Fact]
        public void BuildingsAndFloorsAreAddedAndEdited()
        {
            string plan = Ui.Image("upper.png");
            using (Ui ui = new Ui())
            {
                // The new area is 800 x 600 and has no plan.
                ui.Answer<FormArea>(form => { form.ObjectWidth = 800; form.ObjectHeight = 600; }, "Ok");
                ui.Call("MenuItemFileNew_Click", "ToolStripMenuItemNew");
                // An empty FormBuilding is refused with a message box; the form is then answered
                // again with B1 at 50,50, sized 300 x 200.
                ui.Answer<FormBuilding>(form => { }, "Ok");
                ui.Answer("OK");
                ui.Answer<FormBuilding>(form => { form.BuildingName = "B1"; form.X = 50; form.Y = 50; form.ObjectWidth = 300; form.ObjectHeight = 200; }, "Ok");
                ui.Call("ButtonAddBuilding_Click");
                Building building = ui.Area.Buildings["B1"];
                Assert.Equal(new[] { "No building name entered!" }, ui.Prompts);
                // The building's ground floor takes the building's width.
                Assert.Equal(300, building.Floors[0].Width);

                // Add Floor acts on the building selected in the combo box.
                ui.Get<ComboBox>("ComboBoxBuildings").SelectedItem = building;
                ui.Answer<FormFloor>(form => form.ImageFilename = plan, "Ok");
                ui.Call("ButtonAddFloor_Click");
                Assert.Equal(plan, building.Floors[1].ImageFile);
                // Adding a floor to the building also brings floor 1 into the area's own floor
                // collection.
                Assert.NotNull(ui.Area.Floors[1]);

                // The floor being edited keeps its number; its location is read back as the
                // floor origin, and shown as such the next time.
                bool locked = false;
                string shown = null;
                ui.Call("PanelMap_SelectionChanged", building.Floors[1], EventArgs.Empty);
                // The fill records whether the form has the Edit floor caption and a read-only
                // number box, then enters 20 as X.
                ui.Answer<FormFloor>(form => { locked = form.Text == "Edit floor" && Control<TextBox>(form, "TextBoxFloorNumber").ReadOnly; Control<TextBox>(form, "TextBoxX").Text = "20"; }, "Ok");
                ui.Call("ButtonEdit_Click");
                ui.Answer<FormFloor>(form => shown = Control<TextBox>(form, "TextBoxX").Text, "Cancel");
                ui.Call("ButtonEdit_Click");
                Assert.True(locked);
                // X entered as 20 is stored as -20, so the form's value is the floor origin, the
                // negative of the floor's position.
                Assert.Equal(-20, building.Floors[1].X);
                // Reopening the form shows 20 again, so the sign is flipped in both directions.
                Assert.Equal("20", shown);

                ui.Call("PanelMap_SelectionChanged", building, EventArgs.Empty);
                ui.Answer<FormBuilding>(form => form.BuildingName = "Main", "Ok");
                ui.Call("ButtonEdit_Click");
                Assert.Equal("Main", building.Name);

                // An edited area keeps its place.
                ui.Area.X = -20;
                ui.Call("PanelMap_SelectionChanged", ui.Area, EventArgs.Empty);
                ui.Answer<FormArea>(form => { }, "Ok");
                ui.Call("ButtonEdit_Click");
                // An edit that changes nothing must keep X at -20 rather than resetting it.
                Assert.Equal(-20, ui.Area.X);
            }
        }

        [Fact]
        public void DapsAreAddedEditedAndDeleted()
        {
            using (Ui ui = Open())
            {
                // A used RPN asks to overwrite; No goes back to the form.
                ui.Answer<FormDap>(form => { form.Rpn = 0x1a; form.X = 300; form.Y = 400; }, "Ok");
                ui.Answer("No");
                // After No the same form comes back; only the RPN and MAC are changed, so X and Y
                // keep 300, 400 from the first fill.
                ui.Answer<FormDap>(form => { form.Rpn = 0x50; form.Mac = "00:01:E1:00:00:50"; }, "Ok");
                ui.Call("ButtonAddDap_Click");
                Dap dap = ui.Area.Floors[0].Daps[0x50];
                Assert.Equal("This DAP is already present!\nDo you want to overwrite the already present DAP?", ui.Prompts[0]);
                Assert.Equal(new PointF(300, 400), dap.Coordinates);
                Assert.Equal("00:01:E1:00:00:50", dap.Mac);

                string caption = null;
                ui.Call("PanelMap_SelectionChanged", dap, EventArgs.Empty);
                ui.Answer<FormDap>(form => { caption = form.Text; form.Info = "0AP50"; }, "Ok");
                ui.Call("ButtonEdit_Click");
                Assert.Equal("Edit DAP", caption);
                Assert.Equal("0AP50", dap.Info);

                // Delete acts on the map's SelectedDap, and the Yes answer confirms it.
                ui.Map.SelectedDap = dap;
                ui.Answer("Yes");
                ui.Call("MenuItemMapDelete_Click");
                Assert.False(ui.Area.Contains(0x50));
            }
        }

        [Fact]
        public void LinesAreAddedEditedDeletedAndDrawn()
        {
            using (Ui ui = Open())
            {
                Floor floor = ui.Area.Floors[0];
                // The end of a line added starts the next one (Mono loads the form again for it,
                // which then reads Ok and Cancel).
                string start = null;
                // Next closes the first line, and the form comes back with A set to the previous
                // B, so its X box reads 100.
                ui.Answer<FormLine>(form => { form.PointA = new PointF(10, 10); form.PointB = new PointF(100, 10); }, "Next");
                ui.Answer<FormLine>(form => start = Control<TextBox>(form, "TextBoxPointAx").Text, "Cancel");
                ui.Call("MenuItemMapAddLine_Click");
                // The added line is the last one in the floor's list.
                Line line = floor.Lines.Last();
                Assert.Equal(new PointF(100, 10), line.B);
                Assert.Equal("100", start);

                ui.Call("PanelMap_SelectionChanged", line, EventArgs.Empty);
                ui.Answer<FormLine>(form => form.PointB = new PointF(100, 90), "Ok");
                ui.Call("ButtonEdit_Click");
                Assert.Equal(new PointF(100, 90), line.B);

                ui.Map.SelectedLine = line;
                ui.Answer("Yes");
                ui.Call("MenuItemMapDelete_Click");
                Assert.DoesNotContain(line, floor.Lines);

                // In draw-line mode a drag on the map adds a line in the line colour.
                ui.Get<CheckBox>("CheckBoxDrawLine").Checked = true;
                // Ticking the box is followed by a call to its handler, which puts the map into
                // line mode.
                ui.Call("CheckBoxDrawLine_CheckedChanged");
                // The press at 40,40 and release at 200,40 are panel pixels; the line's ends are
                // those pixels converted to area coordinates.
                Mouse(ui.Map, "Down", 40, 40);
                Mouse(ui.Map, "Up", 200, 40);
                Line drawn = floor.Lines.Last();
                Assert.Equal(ui.Map.CursorCoordinates(new PointF(40, 40)), drawn.A);
                Assert.Equal(ui.Map.CursorCoordinates(new PointF(200, 40)), drawn.B);
                Assert.Equal(ui.Map.LineColor, drawn.Color);
                Assert.Contains("Draw line mode", ui.Form.Text);
            }
        }

        [Fact]
        public void DrawLineModeNeedsAFloor()
        {
            using (Ui ui = new Ui())
            {
                CheckBox drawLine = ui.Get<CheckBox>("CheckBoxDrawLine");
                ui.Answer("OK");
                // OnClick is virtual, so invoking it runs the checkbox's own click, which toggles
                // the box as a user's click would.
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(drawLine, new object[] { EventArgs.Empty });
                Assert.Equal(new[] { "There are no floors in which to draw lines yet!\nPlease add a floor before drawing lines." }, ui.Prompts);
                // Started without a layout, there is no floor, so the box ends unchecked and the
                // map stays out of line mode.
                Assert.False(drawLine.Checked || ui.Map.LineDrawMode);
            }
        }

        [Fact]
        public void DapsMoveToAnotherFloorAndBackToTheList()
        {
            using (Ui ui = Open())
            {
                Building building = ui.Area.Buildings["B1"];
                Dap dap = building.Floors[0].Daps[0x3a];
                ui.Map.SelectedDap = dap;
                // Index 1 of the floor list is expected to be B1's floor 1, as the assertion below
                // checks.
                ui.Answer<FormMoveDap>(form => Control<ComboBox>(form, "ComboBoxFloors").SelectedIndex = 1, "Ok");
                ui.Call("MenuItemMapMoveToFloor_Click");
                Assert.Equal(1, building.DapOnFloor(0x3a));

                // Moving to the list needs no dialog and acts on the DAP that is still selected.
                ui.Call("MenuItemMapMoveToDapList_Click");
                Assert.False(building.Contains(0x3a));
                Assert.True(ui.Area.IndependentDAPs.Contains(0x3a));
            }
        }

        [Fact]
        public void DapsAndBuildingsAreDroppedOnTheMap()
        {
            using (Ui ui = Open())
            {
                Building building = ui.Area.Buildings["B1"];
                Dap dap = ui.Area.IndependentDAPs[0x2b];
                // Area point 100,100 lies on the ground floor and outside B1, whose area spans 400
                // to 700 by 300 to 500.
                Point inArea = ToClient(ui.Map, new PointF(100, 100));
                ui.Call("PanelMap_DragDrop", ui.Map, Drop(ui.Map, dap, inArea));
                // Assert.Same checks that the DAP object itself left the unplaced list for the
                // floor.
                Assert.Same(dap, ui.Area.Floors[0].Daps[0x2b]);
                // The expected point is CursorCoordinates of the truncated panel point, not
                // exactly 100,100.
                Assert.Equal(ui.Map.CursorCoordinates(inArea), dap.Coordinates);

                // Dropped in a building (at 400, 300), a DAP leaves the area floor for the
                // building's floor, in the building's coordinates.
                Point inBuilding = ToClient(ui.Map, new PointF(500, 400));
                PointF expected = ui.Map.CursorCoordinates(inBuilding);
                ui.Call("PanelMap_DragDrop", ui.Map, Drop(ui.Map, dap, inBuilding));
                Assert.False(ui.Area.Floors[0].Daps.Contains(0x2b));
                Assert.Same(dap, building.Floors[0].Daps[0x2b]);
                // Building coordinates are the area coordinates minus the building's corner at
                // 400,300.
                Assert.Equal(new PointF(expected.X - 400, expected.Y - 300), dap.Coordinates);

                // A dropped building moves so that its corner sits at the drop point.
                ui.Call("PanelMap_DragDrop", ui.Map, Drop(ui.Map, building, inArea));
                Assert.Equal(ui.Map.CursorCoordinates(inArea), new PointF(building.X, building.Y));
                ui.Answer("OK");
                // At 600,500 the 300 x 200 building would reach 900,700, beyond the 800 x 600
                // area, so a message box warns.
                ui.Call("PanelMap_DragDrop", ui.Map, Drop(ui.Map, building, ToClient(ui.Map, new PointF(600, 500))));
                Assert.Equal(new[] { "Building partly outside area!" }, ui.Prompts);
            }
        }

        [Fact]
        public void DapsAreFoundByRpnMacAndInfo()
        {
            using (Ui ui = Open())
            {
                // Each search picks the criterion by its text in the combo box, types the text and
                // clicks Search; a search for none also queues an OK for the not-found message
                // box.
                Func<string, string, Dap> find = (criterion, text) =>
                {
                    ui.Answer<SearchDAP>(form =>
                    {
                        ComboBox box = Ui.All<ComboBox>(form).First();
                        box.SelectedIndex = box.Items.IndexOf(criterion);
                        Ui.All<TextBox>(form).First().Text = text;
                    }, "Search");
                    if (text == "none")
                        ui.Answer("OK");
                    ui.Call("MenuItemViewSearch_Click");
                    return ui.Map.SelectedDap;
                };
                Assert.Equal(0x3a, find("RPN", "3a").Rpn);
                // Finding 3a, which lies inside B1, also selects B1 on the map.
                Assert.Same(ui.Area.Buildings["B1"], ui.Map.SelectedBuilding);
                // MAC search matches part of an address: 45:68 is the end of 1b's MAC.
                Assert.Equal(0x1b, find("MAC", "45:68").Rpn);
                // Info search ignores case, so ap01 finds 0AP01.
                Assert.Equal(0x1a, find("Info", "ap01").Rpn);
                find("Info", "none");
                Assert.Equal(new[] { "DAP not found" }, ui.Prompts);
            }
        }

        [Fact]
        public void ZoomLabelsAndViewsChangeTheMap()
        {
            using (Ui ui = Open())
            {
                ZoomPanel view = ui.Get<ZoomPanel>("PanelView");
                // Index 2 is expected to set zoom level 2, which makes the map twice the view's
                // width.
                ui.Get<ToolStripComboBox>("ToolStripComboBoxZoom").SelectedIndex = 2;
                Assert.Equal(2, view.ZoomLevel);
                Assert.Equal(2 * view.Width, ui.Map.Width);

                // The MAC and RPN labels are exclusive: showing MAC turns RPN off and unchecks its
                // menu item.
                ui.Call("ToolStripMenuItemShowMac_Click");
                Assert.True(ui.Map.DapShowMac && !ui.Map.DapShowRpn);
                Assert.False(ui.Get<ToolStripMenuItem>("ToolStripMenuItemShowRpn").Checked);

                // Selecting a building switches to building view and changes the title.
                ui.Get<ComboBox>("ComboBoxBuildings").SelectedItem = ui.Area.Buildings["B1"];
                Assert.Equal(MapPanel.ViewState.BuildingView, ui.Map.State);
                Assert.StartsWith("LocationBuilder - Building view", ui.Form.Text);
                ui.Call("ToolStripMenuItemLocationView_Click");
                Assert.Equal(MapPanel.ViewState.LocationView, ui.Map.State);
                // Going back to location view also clears the selected building.
                Assert.Null(ui.Map.SelectedBuilding);
            }
        }

        [Fact]
        public void PrintingPrintsTheFloorShownOrEveryFloor()
        {
            using (Ui ui = Open())
            {
                PrintDocument document = ui.Get<PrintDocument>("printDocMap");
                // Selection prints the floor shown, while AllPages prints every floor, so the page
                // counts differ.
                foreach (PrintRange range in new[] { PrintRange.Selection, PrintRange.AllPages })
                {
                    PageSettings settings = new PageSettings(new PrinterSettings { PrintRange = range });
                    int pages = 0;
                    // Each pass starts with BeginPrint, as a PrintDocument does before its first
                    // page.
                    ui.Call("PrintDocMap_BeginPrint", document, new PrintEventArgs());
                    // Pages are drawn into an 1100 x 850 bitmap, with a 1000 x 750 margin
                    // rectangle at 50,50.
                    using (Bitmap page = new Bitmap(1100, 850))
                    using (Graphics graphics = Graphics.FromImage(page))
                    {
                        PrintPageEventArgs e;
                        // Pages are printed until the handler leaves HasMorePages false, and the
                        // bitmap is cleared before each page.
                        do
                        {
                            graphics.Clear(Color.White);
                            e = new PrintPageEventArgs(graphics, new Rectangle(50, 50, 1000, 750), new Rectangle(0, 0, 1100, 850), settings);
                            ui.Call("PrintDocMap_PrintPage", document, e);
                            pages++;
                        }
                        while (e.HasMorePages);
                        // The ground floor shown holds DAPs, drawn in the DAP colour.
                        if (range == PrintRange.Selection)
                            Assert.Contains(ui.Map.DapColor.ToArgb(), Enumerable.Range(0, 367 * 284).Select(i => page.GetPixel(i % 367 * 3, i / 367 * 3).ToArgb()));
                    }
                    // One page for the floor shown, or one for each of the floors 0 and 1.
                    Assert.Equal(range == PrintRange.AllPages ? 2 : 1, pages);
                }
            }
        }

        [Fact]
        public void OptionsAreSavedAndInForceAtTheNextStart()
        {
            using (Ui ui = Open())
            {
                // Grid size 40 and ShowDaps off take effect on the map as soon as the form is
                // closed with Ok.
                ui.Answer<FormSettings>(form => { form.GridSize = 40; form.ShowDaps = false; }, "Ok");
                ui.Call("MenuItemSettings_Click");
                Assert.Equal(40, ui.Map.GridSize);
                Assert.False(ui.Map.ShowDapsInBuilding);

                // Exit saves the options; Application.Exit leaves a quit for the next message loop.
                typeof(FormMain).GetMethod("ExitProgram", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ui.Form, null);
                // DoEvents handles the pending messages here, so the quit is consumed before the
                // next Ui starts.
                Application.DoEvents();
            }
            using (Ui ui = new Ui())
            {
                // A fresh FormMain starts with grid size 40, so the option was saved on exit and
                // is read again at start.
                Assert.Equal(40, ui.Map.GridSize);
            }
        }
    }
}
