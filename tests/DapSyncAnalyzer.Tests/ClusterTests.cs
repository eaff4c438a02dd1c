/*
 * Drives the DapSyncAnalyzer main window and the Building reader on the visibility file
 * Program.Visibility, using the shared Program helpers. Window tests build a MainForm on the file,
 * show it and take its single TreeViewDSA. They click menu items found by their captions and pick
 * nodes by RPN through Program.Node. They then read node ImageIndex and Tag values and the
 * txtDAPInfo and txtVisibility boxes. A dialog that a click opens is handled by the predicate
 * given to Program.Answer, whose using block encloses the click. The print and reader tests need
 * no window: they call Building directly and reach PrintUtility's private members by reflection.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DapSyncTree;
using LocationBuilder;
using Xunit;

namespace DapSyncAnalyzer.Tests
{
    /// <summary>
    /// The main window's jobs on a visibility file: start, open, the four trees, expand/collapse,
    /// thresholds, compare, find, print, About; then the reader's rules.
    /// </summary>
    public class ClusterTests
    {
        /// <summary>
        /// Expected image indices: tree nodes' ImageIndex and a Dap's Icon are compared with these
        /// values. 0 stands for a node with no mark, as radio 2 has in the synchronization view.
        /// </summary>
        const int Warning = 1, Cross = 2, Synchronizes = 4, SeesAndSynchronizes = 5, Plus = 6, Minus = 7, Equal = 8;

        [Fact]
        public void StartWithArgumentsAndAbout()
        {
            // A "-name=value" argument gives the text after '=', a bare "-name" gives "true", and
            // a name that is not given reads as null, as the three asserts check.
            Arguments arguments = new Arguments(new[] { "-visibility=" + Program.Visibility, "-verbose" });
            Assert.Equal(Program.Visibility, arguments["visibility"]);
            Assert.Equal("true", arguments["verbose"]);
            Assert.Null(arguments["location"]);

            using (MainForm form = new MainForm(arguments["visibility"]))
            {
                form.Show();
                // The search list holds one entry more than the nine radios of the file, so the
                // count is taken minus one. FindADapByItsRpn shows that the first entry is the
                // root node.
                Assert.Equal(9, Program.Controls<TreeViewDSA>(form).Single().GetNodeSearchList().Count - 1);
                string about = null;
                // The assignment to about is compared with null only so that it can sit inside the
                // predicate. string.Join never returns null, so the result rests on f being an
                // AboutForm and on Program.Close(f).
                using (Program.Answer(f => f is AboutForm && (about = string.Join("|", Program.Controls<Label>(f).Select(l => l.Text))) != null && Program.Close(f)))
                {
                    Program.Menu(form, "&Help", "&About...").PerformClick();
                }
                Assert.Contains("DAP Sync Analyzer", about);
                Assert.Contains("Version 1.0.0", about);
            }
        }

        [Fact]
        public void OpenFromTheMenuShowsTheProblems()
        {
            // The Open click is expected to load the file given to ChooseFile, whose using block
            // encloses it.
            using (MainForm form = new MainForm())
            using (Program.ChooseFile(Program.Visibility))
            {
                form.Show();
                Program.Menu(form, "&File", "&Open...").PerformClick();
                TreeViewDSA tree = Program.Controls<TreeViewDSA>(form).Single();

                Assert.Equal(new[] { "RPN: 1", "RPN: 10" }, tree.RootNode.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(Warning, Program.Node(tree, 5).ImageIndex);
                Assert.Equal(Cross, Program.Node(tree, 6).ImageIndex);
                // Selecting a node fills both boxes: txtDAPInfo with the radio's problem, and
                // txtVisibility with one "RPN x: RSSI = y, phase diff = z" line per radio heard,
                // each ending in \r\n.
                tree.SelectedNode = Program.Node(tree, 7);
                Assert.Contains("Local Master is 2 levels lower than expected", form.txtDAPInfo.Text);
                Assert.Equal("RPN 1: RSSI = 25, phase diff = 4\r\n", form.txtVisibility.Text);
            }
        }

        [Fact]
        public void SynchronizationNewMasterBestMasterExpandAndCollapse()
        {
            using (MainForm form = new MainForm(Program.Visibility))
            {
                form.Show();
                TreeViewDSA tree = Program.Controls<TreeViewDSA>(form).Single();

                // 4 is locked on 3, 3 on 1; 4 hears 3 and 1.
                tree.SelectedNode = Program.Node(tree, 4);
                Program.Menu(form, "&View", "S&ynchronization").PerformClick();
                // The expected marks: 1 and 3, on 4's chain to the root and also heard by 4, are
                // SeesAndSynchronizes; 4 itself is Synchronizes; 2, off the chain, has no mark.
                Assert.Equal(new[] { SeesAndSynchronizes, SeesAndSynchronizes, Synchronizes, 0 },
                    new[] { 1, 3, 4, 2 }.Select(rpn => Program.Node(tree, rpn).ImageIndex));

                // New Master redraws with the selected radio 4 at the top, and the radios it
                // hears, 1 and 3, sit directly below it.
                Program.Menu(form, "&View", "&New Master").PerformClick();
                Assert.Equal(4, tree.RootNode.FirstNode.Tag);
                Assert.Equal(new[] { 1, 3 }, tree.RootNode.FirstNode.Nodes.Cast<TreeNode>().Select(n => (int)n.Tag));

                // 2 hears cluster master 5 of the new tree.
                tree.SelectedNode = Program.Node(tree, 2);
                Program.Menu(form, "&View", "&Best Master").PerformClick();
                Assert.Equal(5, tree.SelectedNode.Tag);

                // Collapse all folds the root itself, while Expand all opens the inner nodes too,
                // as radio 1 shows.
                Program.Menu(form, "&View", "&Collapse all").PerformClick();
                Assert.False(tree.RootNode.IsExpanded);
                Program.Menu(form, "&View", "&Expand all").PerformClick();
                Assert.True(Program.Node(tree, 1).IsExpanded);
            }
        }

        [Fact]
        public void ThresholdsFromTheSettingsDialog()
        {
            using (MainForm form = new MainForm(Program.Visibility))
            {
                form.Show();
                TreeViewDSA tree = Program.Controls<TreeViewDSA>(form).Single();
                // Settings checks the defaults (RSSI 1, phase diff 255), sets RSSI 40 and clicks
                // OK; returning true lets the predicate accept the form.
                using (Program.Answer(f => f is SettingsForm && Settings((SettingsForm)f)))
                {
                    Program.Menu(form, "&View", "&Settings...").PerformClick();
                }

                // 4 hears its master 3 at 37, 5 hears 2 at 33.
                Assert.Equal(Cross, Program.Node(tree, 4).ImageIndex);
                // With the threshold at 40, radio 4's link to its master at 37 is below it and
                // gets Cross. Radio 1's list still shows radios heard at 50 and 45.
                tree.SelectedNode = Program.Node(tree, 1);
                Assert.Equal("RPN 2: RSSI = 50, phase diff = 10\r\nRPN 3: RSSI = 45, phase diff = 20\r\n", form.txtVisibility.Text);
                tree.SelectedNode = Program.Node(tree, 5);
                Assert.Contains("RSSI 33, below the threshold", form.txtDAPInfo.Text);
            }
        }

        [Fact]
        public void CompareWithASecondFile()
        {
            // Written against the first file: 4 is now locked on 1, 6 is left out, and 8 is added,
            // locked on 2. Each other radio appears here too.
            string second = Program.File("visadm2.txt",
                "VISIBILITY INFORMATION:",
                "RPN = 1, locked on 1 at distance 000 from root 1:",
                "RPN = 2, locked on 1 at distance 001 from root 1:",
                "RPN = 3, locked on 1 at distance 001 from root 1:",
                "RPN = 4, locked on 1 at distance 001 from root 1:",
                "RPN = 5, locked on 2 at distance 002 from root 1:",
                "RPN = 7, locked on 1 at distance 003 from root 1:",
                "RPN = 8, locked on 2 at distance 002 from root 1:",
                "RPN = 10, locked on 10 at distance 000 from root 10:",
                "RPN = 11, locked on 10 at distance 001 from root 10:");
            using (MainForm form = new MainForm(Program.Visibility))
            using (Program.ChooseFile(second))
            {
                form.Show();
                Program.Menu(form, "&File", "&Compare...").PerformClick();
                TreeViewDSA tree = Program.Controls<TreeViewDSA>(form).Single();

                // The expected marks: unchanged 1 gets Equal, changed 4 Warning, 6 (only in the
                // first file) Minus, and 8 (only in the second) Plus.
                Assert.Equal(new[] { Equal, Warning, Minus, Plus }, new[] { 1, 4, 6, 8 }.Select(rpn => Program.Node(tree, rpn).ImageIndex));
                // The added radio 8 is placed under 2, its master in the second file.
                Assert.Equal(2, Program.Node(tree, 8).Parent.Tag);
                tree.SelectedNode = Program.Node(tree, 4);
                // The info of a changed radio quotes its line in the second file, named by the
                // file name: here 4's "locked on 1 at distance 001".
                Assert.Contains("In visadm2.txt: locked on 1 at distance 001", form.txtDAPInfo.Text);
            }
        }

        [Fact]
        public void FindADapByItsRpn()
        {
            using (MainForm form = new MainForm(Program.Visibility))
            using (Program.Answer(f => f is SearchDAP && Search((SearchDAP)f)))
            {
                form.Show();
                // RPNs in a visibility file are read as hexadecimal ("1a" gives 0x1a in
                // VisibilityFileRules), so the search value 0x11 finds the radio written "11".
                Program.Controls<Button>(form).Single(b => b.Text == "F&ind...").PerformClick();
                TreeViewDSA tree = Program.Controls<TreeViewDSA>(form).Single();
                Assert.Equal(0x11, tree.SelectedNode.Tag);

                // the search by MAC or text walks the tree as it is drawn now
                tree.GetNodeSearchList();
                Program.Menu(form, "&View", "S&ynchronization").PerformClick();
                // Assert.Same checks that the list was rebuilt for the view drawn now: its first
                // entry is the current RootNode object, not one from the earlier view.
                Assert.Same(tree.RootNode, tree.GetNodeSearchList()[0]);
            }
        }

        [Fact]
        public void PrintTheShownTree()
        {
            Building building = new Building();
            // The window is not needed here: the cluster is read and drawn straight into a tree
            // that is never shown.
            building.GetClusterData(Program.Visibility, false);
            TreeViewDSA tree = new TreeViewDSA();
            tree.DrawCluster(building.Cluster, false, false);
            // Collapsing 3 hides the radios below it, leaving the eight lines counted in the
            // comment that follows.
            Program.Node(tree, 3).Collapse();

            PrintUtility printer = new PrintUtility();
            Invoke(printer, "SetTree", tree, "DapSyncAnalyzer: visadm.txt");
            // Building and 1, 2, 5, 3 (collapsed), 7, 10, 11: eight lines, the title and a blank one.
            Assert.True(PrintPage(printer, 10 * 18 - 1));
            // The test takes each line as 18 pixels high. The first page is 179 high, one short of
            // the 180 needed for ten lines, so more pages follow. The 400-high page holds them all
            // and ends the job.
            Assert.False(PrintPage(printer, 400));
            // nextNode is private and read by reflection; after the last page it stands at the
            // eight printed tree lines.
            Assert.Equal(8, typeof(PrintUtility).GetField("nextNode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(printer));
        }

        [Fact]
        public void VisibilityFileRules()
        {
            Building building = new Building();
            building.GetClusterData(Program.File("dds.txt", "VISIBILITY INFORMATION:",
                "RPN = 1, locked on 1 at distance 000 from root 1: 2/46",
                "RPN = 2, locked on 1 at distance 001 from root 1: 1/46"), false);
            // DapArray is indexed by RPN. Radio 2, at distance 001 and locked on 1, gets level 1
            // and local master 1.
            Assert.Equal(new[] { 1, 1 }, new[] { building.Cluster.DapArray[2].Level, building.Cluster.DapArray[2].LocalMaster });
            // The pair "1/46" on radio 2's line means radio 1 heard at RSSI 46. With no phase diff
            // given in the pair, 0 is shown.
            Assert.Equal("RPN 1: RSSI = 46, phase diff = 0\r\n", building.Cluster.ShowRSIIandPhaseDiff(2));

            // LocationBuilder's dummy layout: no master, no root, nothing heard.
            building.GetClusterData(Program.File("dummy.txt", "VISIBILITY INFORMATION:", "RPN = 1a, locked on  at distance 001 from root :"), false);
            // With the master and root left empty, radio 0x1a becomes its own local master at
            // level 0, although its distance reads 001.
            Assert.Equal(new[] { 0, 0x1a }, new[] { building.Cluster.DapArray[0x1a].Level, building.Cluster.DapArray[0x1a].LocalMaster });
            Assert.Equal(1023, building.Cluster.DapArray[1].RPN);
            Assert.Equal(string.Empty, building.Cluster.ShowRSIIandPhaseDiff(0x1a));

            // Identical files: the marks of the problems view stay.
            building = new Building();
            building.GetClusterData(Program.Visibility, false);
            building.Cluster.RadiosWithProblems();
            // CompareClusters returns false for an identical file and leaves the Cross that
            // RadiosWithProblems put on radio 6.
            Assert.False(building.CompareClusters(Program.Visibility));
            Assert.Equal(Cross, building.Cluster.DapArray[6].Icon);

            Assert.StartsWith("This is not a visibility file", Assert.Throws<FormatException>(() => building.GetClusterData(Program.File("x.txt", "RPN,Floor,x,y,Info"), false)).Message);
            Assert.StartsWith("Line 2: RPN 3ff is out of range", Assert.Throws<FormatException>(() => building.GetClusterData(Program.File("x.txt", "VISIB", "RPN = 3ff, locked on 1 at distance 001 from root 1:"), false)).Message);
            Assert.Contains("is not RPN/RSSI", Assert.Throws<FormatException>(() => building.GetClusterData(Program.File("x.txt", "VISIB", "RPN = 2, locked on 1 at distance 001 from root 1: 1"), false)).Message);
            Assert.StartsWith("Line 3 is not a visibility line", Assert.Throws<FormatException>(() => building.GetClusterData(Program.File("x.txt", "VISIB", "", "RPN = 2 locked on 1"), false)).Message);
        }

        static bool Settings(SettingsForm settings)
        {
            Assert.Equal(new[] { 1, 255 }, new[] { settings.RSSI, settings.PhaseDiff });
            settings.RSSI = 40;
            Program.Controls<Button>(settings).Single(b => b.Text == "OK").PerformClick();
            return true;
        }

        static bool Search(SearchDAP search)
        {
            search.SearchRPN = 0x11;
            Program.Controls<Button>(search).Single(b => b.Text == "Search").PerformClick();
            return true;
        }

        static object Invoke(object target, string method, params object[] arguments)
        {
            // GetMethod looks only at non-public instance methods. A public or static name gives
            // null and then a NullReferenceException. The null passed by callers is the handler's
            // sender argument.
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);
        }

        /// <summary>
        /// Prints one page whose margins are the given height, on a bitmap; true when more follow.
        /// </summary>
        static bool PrintPage(PrintUtility printer, int height)
        {
            using (Bitmap page = new Bitmap(800, height + 200))
            using (Graphics graphics = Graphics.FromImage(page))
            {
                // The margin bounds have the given height, and the page is 200 pixels taller so
                // that the 100-pixel top margin and an equal bottom margin fit around them.
                PrintPageEventArgs e = new PrintPageEventArgs(graphics, new Rectangle(100, 100, 600, height), new Rectangle(0, 0, 800, height + 200), new PageSettings());
                // Only a page taller than 200 calls document_BeginPrint first. The 179-high first
                // page of PrintTheShownTree runs on the state that SetTree left, and the 400-high
                // page starts a new job.
                if (height > 200)
                {
                    Invoke(printer, "document_BeginPrint", null, new PrintEventArgs());
                }
                Invoke(printer, "document_PrintPage", null, e);
                return e.HasMorePages;
            }
        }
    }
}
