/*
 * Drives FormMain's File and Help menus through Ui, which shows the main window, queues answers
 * for the dialogs and message boxes each handler opens, and reads FormMain's private fields back.
 * Each test queues its answers before calling a handler, because the handler blocks in a modal
 * dialog while Ui's timer answers the dialogs in queue order. Site is the layout that Ui.Open
 * loads and that MapJobTests reuses. Other tests write their own files to Ui.Data and read saved
 * results back through FileHandling.OpenFile, which returns an Area, FloorCollection or
 * DapCollection depending on the file's contents, or null.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IPDect.DrawingObjectsLibrary;
using Xunit;

namespace LocationBuilder.Tests
{
    public class FileJobTests
    {
        // An area of 800 x 600 with DAPs 1a and 1b on its ground floor, building B1 (DAP 3a) and
        // the unplaced DAP 2b.
        internal const string Site =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<LocationXMLFile Version=\"2\"><Area>" +
            "<FillColor>Beige</FillColor><Height>600</Height><Width>800</Width><Name>Site A</Name><GridSize>50</GridSize>" +
            "<BuildingCollection><Building Name=\"B1\"><Height>200</Height><Width>300</Width><X>400</X><Y>300</Y><Floors>" +
            "<Floor Number=\"0\"><Height>200</Height><Width>300</Width><DAPs><DAP RPN=\"3a\"><X>50</X><Y>60</Y><MAC>00:01:E1:00:00:3A</MAC><Info>0AP03</Info></DAP></DAPs></Floor>" +
            "<Floor Number=\"1\"><Height>200</Height><Width>300</Width></Floor></Floors></Building></BuildingCollection>" +
            "<FloorCollection><Floor Number=\"0\"><Height>600</Height><Width>800</Width><FillColor>Beige</FillColor><DAPs>" +
            "<DAP RPN=\"1a\"><X>100</X><Y>100</Y><MAC>00:01:E1:23:45:67</MAC><Info>0AP01</Info></DAP>" +
            "<DAP RPN=\"1b\"><X>250</X><Y>120</Y><MAC>00:01:E1:23:45:68</MAC><Info>0AP02</Info></DAP></DAPs>" +
            "<Lines><Line><X1>0</X1><Y1>250</Y1><X2>350</X2><Y2>250</Y2><Color>Red</Color><Weight>3</Weight></Line></Lines></Floor>" +
            "<Floor Number=\"1\" /></FloorCollection>" +
            "<IndependentDAPs><DAP RPN=\"2b\"><X>0</X><Y>0</Y></DAP></IndependentDAPs></Area></LocationXMLFile>\n";

        [Fact]
        public void StartShowsTheMainWindowInLocationView()
        {
            // Constructing Ui copies dc_config.ini and shows FormMain with no layout, so the title
            // shows the start state.
            using (Ui ui = new Ui())
            {
                Assert.Equal("LocationBuilder - Location view - Selection mode - Ground floor", ui.Form.Text);
                // The colours come from the user settings once dc_config.ini is read.
                Assert.NotEqual(System.Drawing.Color.Empty, ui.Map.DapColor);
            }
        }

        [Fact]
        public void NewLayoutCreatesTheAreaWithItsPlan()
        {
            // Ui.Image writes a blank 400 x 300 PNG, the same size that is entered for the area
            // below.
            string plan = Ui.Image("plan.png");
            using (Ui ui = new Ui())
            {
                // The first FormArea is answered with width 0, which is refused with a message
                // box; the next answer closes that box with OK and the form shown again gets valid
                // values.
                ui.Answer<FormArea>(form => form.ObjectWidth = 0, "Ok");
                ui.Answer("OK");
                ui.Answer<FormArea>(form => { form.AreaName = "Site B"; form.ImageFilename = plan; form.ObjectWidth = 400; form.ObjectHeight = 300; }, "Ok");
                // The sender names a field of FormMain, here the menu item, and is passed to the
                // handler as its sender.
                ui.Call("MenuItemFileNew_Click", "ToolStripMenuItemNew");

                // Only the refused size raised a message box, so Prompts holds exactly one entry.
                Assert.Equal(new[] { "Invalid size entered!" }, ui.Prompts);
                Assert.Equal("Site B", ui.Area.AreaName);
                Assert.Equal(400, ui.Area.Floors[0].Width);
                // The ground floor carries the area's plan and the grid shown, so both come back
                // from the saved file.
                Assert.Equal(plan, ui.Area.Floors[0].ImageFile);
                Assert.Equal(ui.Map.GridSize, ui.Area.GridSize);
            }
        }

        [Fact]
        public void LayoutsOpenFromTheMenuAndWhenDroppedOnTheMap()
        {
            // Ui.File writes each text into the temporary Data folder and returns its path.
            string site = Ui.File("site.xml", Site);
            // The header is RPN,Floor,x,y,Info; the rows put 1a on floor 0 and 2c on floor 1.
            string csv = Ui.File("layout.csv", "RPN,Floor,x,y,Info\n1a,0,100,200,0AP01\n2c,1,200,100,1AP01\n");
            using (Ui ui = new Ui())
            {
                // The dialog answer must be queued first, since the open handler does not return
                // until its file dialog is closed.
                ui.AnswerFile(site);
                ui.Call("MenuItemFileOpen_Click", "ToolStripMenuItemOpen");
                Assert.Equal("Site A", ui.Area.AreaName);
                // RPNs are held as hex numbers, so 0x3a is the DAP written as RPN 3a inside B1.
                Assert.True(ui.Area.Buildings["B1"].Contains(0x3a));
                // 2b is Site's only independent DAP, so it is the first entry of the list box.
                Assert.Equal(0x2b, ((Dap)ui.Get<ListBox>("ListBoxDapList").Items[0]).Rpn);

                // A file dropped on the map replaces the layout: the CSV becomes a building named
                // after it.
                DataObject data = new DataObject(DataFormats.FileDrop, new[] { csv });
                // The drop handler is called directly with the map as sender, and it takes the
                // path from the FileDrop format.
                ui.Call("PanelMap_DragDrop", ui.Map, new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None));
                // The test expects the indexer to yield null for a building name that is no longer
                // present.
                Assert.Null(ui.Area.Buildings["B1"]);
                // The new building takes the file's base name, and 2c lies on floor 1 as its CSV
                // row says.
                Assert.Equal(1, ui.Area.Buildings["layout"].DapOnFloor(0x2c));
            }
        }

        [Fact]
        public void SaveAsWritesTheLayoutWithItsImagesBeside()
        {
            string plan = Ui.Image("plan.png");
            // Saving into a subfolder means plan.png can only appear there if the save copies the
            // image beside the layout.
            string saved = Path.Combine(Ui.Data, "saved", "site.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(saved));
            using (Ui ui = new Ui())
            {
                ui.Answer<FormArea>(form => { form.AreaName = "Site B"; form.ImageFilename = plan; form.ObjectWidth = 400; form.ObjectHeight = 300; }, "Ok");
                ui.Call("MenuItemFileNew_Click", "ToolStripMenuItemNew");
                // Daps is keyed by RPN; this gives the saved layout one DAP on the ground floor.
                ui.Area.Floors[0].Daps.Add(new Dap(0x1a, "0AP01", 100, 80));
                ui.AnswerFile(saved);
                ui.Call("MenuItemFileSaveAs_Click");
            }

            // The Ui is disposed first, so these checks see only what the save handler left on
            // disk.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(saved), "plan.png")));
            // OpenFile returns an object; a LocationXML file comes back as an Area.
            Area area = (Area)FileHandling.OpenFile(saved);
            Assert.Equal("Site B", area.AreaName);
            Assert.Equal("0AP01", area.Floors[0].Daps[0x1a].Info);
            // EndsWith accepts whatever folder the stored image path names, as long as the file
            // name is plan.png.
            Assert.EndsWith("plan.png", area.Floors[0].ImageFile);
        }

        [Fact]
        public void ImportsPutNewDapsInTheUnplacedList()
        {
            // 1a is already placed in Site; 4c is new.
            string visibility = Ui.File("visadm.txt", "VISIBILITY INFORMATION:\nRPN = 1a, locked on  at distance 001 from root :\nRPN = 4c, locked on 1a at distance 001 from root 1a:\n");
            // The RPN admin lines give 1a a new MAC and add 5e, whose MAC field holds x characters
            // rather than hex digits.
            string rpnAdm = Ui.File("rpnadm.txt", "1a 00:01:E1:99:99:99 192.168.001.001 49100000 0AP01 10\n5e 08:00:6F:xx:xx:xx 192.168.001.002 49100000 @ 10\n");
            // Ui.Open starts with Site loaded, so 2b is already in the unplaced list.
            using (Ui ui = Ui.Open())
            {
                ui.AnswerFile(visibility);
                // After its file dialog, each import shows a FormImport, which is accepted
                // unchanged.
                ui.Answer<FormImport>(form => { }, "Ok");
                ui.Call("MenuItemFileImport_Click");
                ui.AnswerFile(rpnAdm);
                ui.Answer<FormImport>(form => { }, "Ok");
                ui.Call("MenuItemFileImport_Click");

                // The expected order is the existing 2b first, then each import's new RPN; 1a is
                // not added because it is already placed.
                Assert.Equal(new[] { 0x2b, 0x4c, 0x5e }, ui.Area.IndependentDAPs.Cast<Dap>().Select(dap => dap.Rpn));
                // A placed DAP keeps its RPN and takes the file's MAC address.
                Assert.Equal("00:01:E1:99:99:99", ui.Area.Floors[0].Daps[0x1a].Mac);
                // 5e's unusable MAC field is dropped, leaving an empty string.
                Assert.Equal(string.Empty, ui.Area.IndependentDAPs[0x5e].Mac);
            }
        }

        [Fact]
        public void ExportsWriteAVisibilityAndAnRpnAdmFile()
        {
            string visibility = Path.Combine(Ui.Data, "visexp.txt");
            string rpnAdm = Path.Combine(Ui.Data, "RPNadm_imp.txt");
            using (Ui ui = Ui.Open())
            {
                ui.AnswerFile(visibility);
                // A valid layout raises no message box, so each export consumes only its file
                // answer.
                ui.Call("MenuItemExportVisibility_Click");
                ui.AnswerFile(rpnAdm);
                ui.Call("MenuItemExportRpnAdm_Click");

                // An invalid MAC address asks first; No leaves the file empty.
                ui.Area.Floors[0].Daps[0x1b].Mac = "00:01:E1";
                // A separate .bad path keeps the good export intact for the checks below.
                ui.AnswerFile(rpnAdm + ".bad");
                ui.Answer("No");
                ui.Call("MenuItemExportRpnAdm_Click");
                // The prompt writes the RPN as three upper-case hex digits after RPN-, so 1b
                // becomes RPN-01B.
                Assert.Contains("RPN-01B MAC = 00:01:E1", ui.Prompts[0]);
            }

            // Every DAP in the area appears once in RPN order: the ground-floor DAPs, unplaced 2b
            // and building DAP 3a, each with an empty lock target.
            Assert.Equal(new[] { "VISIBILITY INFORMATION:", "RPN = 1a, locked on  at distance 001 from root :",
                "RPN = 1b, locked on  at distance 001 from root :", "RPN = 2b, locked on  at distance 001 from root :",
                "RPN = 3a, locked on  at distance 001 from root :" }, File.ReadAllLines(visibility));
            // 2b, which has no MAC in Site, is absent; the third field's last group counts 001,
            // 002, 003 in line order.
            Assert.Equal(new[] { "1a 00:01:E1:23:45:67 192.168.001.001 49100000 0AP01 10",
                "1b 00:01:E1:23:45:68 192.168.001.002 49100000 0AP02 10",
                "3a 00:01:E1:00:00:3A 192.168.001.003 49100000 0AP03 10" }, File.ReadAllLines(rpnAdm));
            Assert.Equal(0, new FileInfo(rpnAdm + ".bad").Length);
        }

        [Fact]
        public void ReleaseNotesAndAboutShowTheVersion()
        {
            using (Ui ui = new Ui())
            {
                string[] notes = null;
                string about = null;
                // Contents are captured inside the fill action, while each dialog is still open;
                // the first ListBox holds one release-note line per item.
                ui.Answer<FormReleaseNotes>(form => notes = Ui.All<ListBox>(form).First().Items.Cast<string>().ToArray(), "OK");
                ui.Call("MenuItemHelpShowReleaseNotes_Click");
                // The texts of the labels are joined with | in control-tree order.
                ui.Answer<FormAbout>(form => about = string.Join("|", Ui.All<Label>(form).Select(label => label.Text)), "Ok");
                ui.Call("MenuItemHelpShowAbout_Click");

                Assert.Equal("Release notes of LocationBuilder 5.0.1.2", notes[0]);
                Assert.Contains("Version 5.0.1.2 (2010-01-12)", notes);
                Assert.Contains("  Bug fix: Button Add DAP shows Add Building window.", notes);
                Assert.Equal("LocationBuilder|Version 5.0.1.2|Zentevik", about);
            }
        }

        [Fact]
        public void DapInfoIsCopiedToTheClipboard()
        {
            using (Ui ui = Ui.Open())
            {
                // The selection handler is given 1a as its sender, making it the DAP that the info
                // menu shows.
                ui.Call("PanelMap_SelectionChanged", ui.Area.Floors[0].Daps[0x1a], EventArgs.Empty);
                // Closing the info box with Copy also puts its prompt on the clipboard.
                ui.Answer("Copy");
                ui.Call("MenuItemShowDapInfo_Click");

                // The RPN is written as three upper-case hex digits, and the lines are separated
                // by a bare newline.
                Assert.Equal("RPN = 01A\nMAC = 00:01:E1:23:45:67\nInfo:\n0AP01", ui.Prompts[0]);
                Assert.Equal(ui.Prompts[0], Clipboard.GetText());
            }
        }

        [Fact]
        public void AFileOfNoKnownKindIsRefused()
        {
            // Neither file is a known kind: one holds a plain sentence, and the other has a
            // LocationXML root with no Area element.
            string wrong = Ui.File("wrong.txt", "this is no layout\n");
            string noArea = Ui.File("noarea.xml", "<?xml version=\"1.0\"?>\n<LocationXMLFile Version=\"2\" />\n");
            using (Ui ui = new Ui())
            {
                ui.AnswerFile(wrong);
                ui.Answer("OK");
                ui.Call("MenuItemFileOpen_Click");
                // This OK answers the message box raised by the direct OpenFile call, which shows
                // it while still returning null.
                ui.Answer("OK");
                Assert.Null(FileHandling.OpenFile(noArea));
                Assert.Equal(new[] { "Empty or invalid file selected!", "This file is not a valid LocationXML file" }, ui.Prompts);
            }
        }

        [Fact]
        public void FilesAreKnownByTheirFirstLine()
        {
            // A CSV whose header starts with RPN yields a FloorCollection.
            Assert.IsType<FloorCollection>(FileHandling.OpenFile(Ui.File("a.csv", "RPN,Floor,x,y,Info\n1a,0,1,2,x\n")));
            Assert.IsType<DapCollection>(FileHandling.OpenFile(Ui.File("b.txt", "VISIBILITY INFORMATION:\n")));
            // A visibility header and an RPN admin line both yield a DapCollection.
            Assert.IsType<DapCollection>(FileHandling.OpenFile(Ui.File("c.txt", "1a 00:01:E1:23:45:67 x\n")));
            Assert.IsType<Area>(FileHandling.OpenFile(Ui.File("d.xml", Site)));
            // A bare RPN line matches neither the CSV header nor an admin line, so the result is
            // null.
            Assert.Null(FileHandling.OpenFile(Ui.File("e.txt", "RPN\n")));
        }
    }
}
