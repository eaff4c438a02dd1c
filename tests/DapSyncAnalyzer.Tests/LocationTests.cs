using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DapSyncTree;
using IPDect.CommonLibrary;
using LocationBuilder;
using Xunit;

namespace DapSyncAnalyzer.Tests
{
    /// <summary>
    /// The location window: loading a plan (CSV, XML), building and floor views, zoom, selection
    /// both ways, find by MAC and info; then the loader's rules.
    /// </summary>
    public class LocationTests
    {
        /// <summary>
        /// Floors -1, 0 and 1 give one cellar and two floors. RPNs 7, 10 and 11 of the visibility
        /// file have no row.
        /// </summary>
        internal static readonly string Csv = Program.File("location.csv", "RPN,Floor,x,y,Info", "1,0,100,100,Hall", "2,0,300,120,Reception",
            "3,1,150,200,Office 1", "4,1,350,220,Office 2", "5,0,420,300,Kitchen", "6,-1,200,150,Cellar");

        [Fact]
        public void LoadALocationFileAndUseItsWindow()
        {
            bool notes = false;
            using (MainForm form = new MainForm(Program.Visibility))
            using (Program.ChooseFile(Csv))
            using (Program.Answer(f => f.Text == "Location File" && (notes = Program.Close(f))))
            {
                form.Show();
                Program.Menu(form, "&View", "&Location...").PerformClick();
                Assert.True(notes);
                TreeViewDSA tree = Program.Controls<TreeViewDSA>(form).Single();
                LocationForm location = Application.OpenForms.OfType<LocationForm>().Single(f => f.Visible);
                PanelDSA plan = Program.Controls<PanelDSA>(location).Single();
                ZoomPanel zoom = Program.Controls<ZoomPanel>(location).Single();

                // Tree to plan: the DAP and its floor.
                tree.SelectedNode = Program.Node(tree, 3);
                // DAP 3 is kept so it can be clicked at its screen position later. Selecting 5
                // moves the plan to floor 0.
                Dap three = plan.SelectedDAP;
                tree.SelectedNode = Program.Node(tree, 5);
                Assert.Equal(new[] { 5, 0 }, new[] { plan.SelectedDAP.RPN, plan.SelectedFloor.Number });

                // Plan to tree: a click on DAP 3 in the building view.
                plan.Refresh();
                // OnMouseDown is protected, so the click is raised through reflection.
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(plan, new object[] { new MouseEventArgs(MouseButtons.Left, 1, three.ScreenPositionX, three.ScreenPositionY, 0) });
                Assert.Equal(3, tree.SelectedNode.Tag);
                Assert.Equal(1, plan.SelectedFloor.Number);

                Program.Controls<Button>(location).Single(b => b.Text == "Toggle View").PerformClick();
                Assert.Equal(PanelDSA.ViewState.FloorView, plan.State);
                zoom.ContextMenu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "300 %").PerformClick();
                // 300 % makes the plan three times the zoom panel's width.
                Assert.Equal(3 * zoom.Width, plan.Width);

                // Find by MAC and by location info.
                using (Program.Answer(f => f is SearchDAP && Search((SearchDAP)f, "ITCHEN")))
                {
                    Program.Controls<Button>(form).Single(b => b.Text == "F&ind...").PerformClick();
                }
                Assert.Equal(5, tree.SelectedNode.Tag);
            }
        }

        [Fact]
        public void XmlLocationFile()
        {
            Building building = new Building();
            building.GetClusterData(Program.Visibility, false);
            Assert.True(FileHandling.OpenLocationFile(Program.File("location.xml",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>",
                "<LocationXMLFile Version=\"2\"><Area><Height>400</Height><Width>600</Width><OriginX>10</OriginX><OriginY>0</OriginY>",
                "<BuildingCollection><Building Name=\"Main\"><Height>300</Height><Width>500</Width><X>50</X><Y>50</Y><Floors>",
                "<Floor Number=\"0\"><X>0</X><Y>0</Y><DAPs><DAP RPN=\"1\"><X>50</X><Y>50</Y><MAC>00:01:E1:00:00:01</MAC><Info>Hall</Info></DAP></DAPs>",
                "<Lines><Line><X1>200</X1><Y1>0</Y1><X2>200</X2><Y2>300</Y2></Line></Lines></Floor>",
                "<Floor Number=\"1\"><DAPs><DAP RPN=\"3\"><X>100</X><Y>150</Y><Info>Office 1</Info></DAP></DAPs></Floor>",
                "</Floors></Building></BuildingCollection></Area></LocationXMLFile>"), building));

            Dap hall = building.Cluster.DapArray[1];
            // X 110 = 50 (DAP) + 50 (building) + 10 (area origin) and Y 100 = 50 + 50 + 0, with
            // the floor adding 0. The info gets a line break appended.
            Assert.Equal(new object[] { 110, 100, 0, "Hall\r\n", "00:01:E1:00:00:01" }, new object[] { hall.XPosition, hall.YPosition, hall.Floor, hall.LocationInfo, hall.Mac });
            Assert.Equal(2 * 4 + 1, building.Lines.Count());
            // Only floors 0 and 1 are given, so there is no cellar.
            Assert.Equal(new[] { 0, 2 }, new[] { building.Cellars, building.NbrOfFloors });
            Assert.Equal("DAPs without a place in the location file: 2 4 5 6 7 10 11", building.LocationFileResult);
        }

        [Fact]
        public void LocationFileRules()
        {
            Building building = new Building();
            building.GetClusterData(Program.Visibility, false);
            Assert.True(FileHandling.OpenLocationFile(Csv, building));
            Assert.Equal(new[] { 1, 2 }, new[] { building.Cellars, building.NbrOfFloors });
            Assert.Equal("DAPs without a place in the location file: 7 10 11", building.LocationFileResult);
            // Floors come out ordered from the cellar up, and floor 0 holds 1, 2 and 5.
            DapSyncTree.Floor[] floors = new PanelDSA().Initialize(building);
            Assert.Equal(new[] { "Floor -1", "Floor 0", "Floor 1" }, floors.Select(f => f.ToString()));
            Assert.Equal(3, floors[1].Count);

            // A second plan replaces the first.
            Assert.True(FileHandling.OpenLocationFile(Program.File("one.csv", "RPN,Floor,x,y,Info", "7,0,1,1,Lobby"), building));
            // 3 had a place only in the first plan.
            Assert.False(building.Cluster.DapArray[3].LocationInit);
            Assert.Equal("DAPs without a place in the location file: 1 2 3 4 5 6 10 11", building.LocationFileResult);

            // A header without Floor and Info is refused with false, but a bad value in a row
            // throws, because the coordinates must be whole numbers.
            Assert.False(FileHandling.OpenLocationFile(Program.File("x.csv", "RPN,x,y"), building));
            Assert.StartsWith("Error reading CSV file", Assert.Throws<IOException>(() => FileHandling.OpenLocationFile(Program.File("x.csv", "RPN,Floor,x,y,Info", "1,0,1.5,1,Hall"), building)).Message);
            Assert.Contains("RPN 400 is out of range", Assert.Throws<IOException>(() => FileHandling.OpenLocationFile(Program.File("x.csv", "RPN,Floor,x,y,Info", "400,0,1,1,Hall"), building)).Message);
        }

        static bool Search(SearchDAP search, string info)
        {
            search.SearchInfo = info;
            Program.Controls<Button>(search).Single(b => b.Text == "Search").PerformClick();
            return true;
        }
    }
}
