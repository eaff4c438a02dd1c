/*
 * Tests the LegacyDAP cluster wrappers on a small site. A Building subclass creates a Cluster of
 * 1024 MDAPs. Site configures five of them and writes RSSI and phase values straight into the
 * cluster's native grids. Each test builds a fresh site, runs one cluster operation, and reads
 * back icons, levels, masters or the show() text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LegacyDAP;
using Xunit;

namespace LegacyDAP.Tests
{
    // The wrappers as DapSyncAnalyzer joins them: its Cluster hands 1024 DAPs to SetDAPArray, its
    // Building lends its master cluster memory, and its loader writes the grids through m_Cluster.
    public class ClusterTests
    {
        private class Cluster : MCluster
        {
            /// <summary>
            /// The list index equals the RPN, so DapArray[3] is RPN 3 throughout the tests.
            /// </summary>
            public readonly List<MDAP> DapArray = new List<MDAP>();

            public void Initialize()
            {
                for (int i = 0; i < 1024; i++)
                    DapArray.Add(new MDAP());
                // The array holds the same MDAP objects as the list, so changes the cluster makes
                // show through DapArray.
                SetDAPArray(DapArray.ToArray());
            }

            public unsafe void Link(int a, int b, short rssi, short phase)
            {
                short* grid = (short*) ((byte*) m_Cluster + 69572);
                // The RSSI grid has 1023 entries per row and both directions are written. For
                // example, Link(1, 2, ...) sets entries 1*1023+2 = 1025 and 2*1023+1 = 2047.
                grid[a * 1023 + b] = grid[b * 1023 + a] = rssi;
                // The phase grid follows the RSSI grid's 1023 rows, so row a of the phase grid is
                // row 1023 + a.
                grid[(1023 + a) * 1023 + b] = grid[(1023 + b) * 1023 + a] = phase;
            }
        }

        private class Building : MBuilding
        {
            public readonly Cluster Cluster = new Cluster();

            public Building()
            {
                // The cluster is handed to the building before its DAP array is filled.
                SetCluster(Cluster);
                Cluster.Initialize();
            }
        }

        // Tree 1 -> 2 -> 3 and 1 -> 4; radio 6 alone. 3 also hears 4, and 1 faintly.
        private static Building Site()
        {
            var building = new Building();
            var daps = building.Cluster.DapArray;
            // The arguments are RPN, level, cluster master and local master; show() of RPN 3 reads
            // back Level 2, Cluster master 1 and Local master 2.
            daps[1].Configure(1, 0, 1, 1);
            daps[2].Configure(2, 1, 1, 1);
            daps[3].Configure(3, 2, 1, 2);
            daps[4].Configure(4, 1, 1, 1);
            daps[6].Configure(6, 0, 6, 6);
            building.Cluster.Link(1, 2, 50, 10);
            building.Cluster.Link(2, 3, 40, 10);
            building.Cluster.Link(1, 4, 60, 200);
            building.Cluster.Link(3, 4, 20, 10);
            building.Cluster.Link(3, 1, 5, 10);
            return building;
        }

        /// <summary>
        /// Icons are read in the fixed RPN order 1, 2, 3, 4, 6.
        /// </summary>
        private static int[] Icons(Cluster cluster) => new[] { 1, 2, 3, 4, 6 }.Select(i => cluster.DapArray[i].Icon).ToArray();

        [Fact]
        public void ColorTreeMarksTheSyncChainAndTheRadiosHeard()
        {
            var cluster = Site().Cluster;
            // Clearing first resets icons and info text, so only this ColorTree call sets them.
            cluster.ClearDAPArray(false);
            cluster.ColorTree(3);
            // chain 3, 2, 1 synchronizes (4); 3 hears 2 (now 5), 4 (3) and 1 (5)
            Assert.Equal(new[] { 5, 5, 4, 3, 0 }, Icons(cluster));

            // a chain that reaches a radio locked on no master (1023) ends there
            cluster.DapArray[5].Configure(5, 1, 1, 1023);
            cluster.ClearDAPArray(false);
            // Running on a task with a 5 second wait makes a ColorTree that never returns fail the
            // test instead of hanging it.
            Assert.True(Task.Run(() => cluster.ColorTree(5)).Wait(5000));
            Assert.Equal(4, cluster.DapArray[5].Icon);
        }

        [Fact]
        public void RadiosWithProblemsMarksBrokenLinksToTheLocalMaster()
        {
            var cluster = Site().Cluster;
            cluster.ThresholdRSSI = 45;
            cluster.ThresholdPhaseDiff = 100;
            cluster.RadiosWithProblems();
            // RPN 3 hears its master 2 at RSSI 40, below 45, and gets icon 2. RPN 4's phase to
            // master 1 is 200, above 100, and gets icon 1. RPN 2 hears master 1 at 50 with phase
            // 10 and stays 0.
            Assert.Equal(new[] { 0, 0, 2, 1, 0 }, Icons(cluster));
            Assert.Contains("Local master 2 is heard with RSSI 40, below the threshold", cluster.DapArray[3].show());
            Assert.Contains("Phase difference to local master 1 is 200", cluster.DapArray[4].show());
        }

        [Fact]
        public void BuildNewClusterHangsTheTreeFromTheNewMaster()
        {
            var cluster = Site().Cluster;
            // From new master 4: RPNs 1 and 3 hear it directly and become level 1 under 4. RPN 2
            // then sits at level 2 under 1. RPN 6 has no links and keeps level 0 as its own
            // master.
            cluster.BuildNewCluster(4);
            var daps = cluster.DapArray;
            int[][] tree = new[] { 1, 2, 3, 4, 6 }.Select(i => new[] { daps[i].Level, daps[i].LocalMaster }).ToArray();
            Assert.Equal(new[] { new[] { 1, 4 }, new[] { 2, 1 }, new[] { 1, 4 }, new[] { 0, 4 }, new[] { 0, 6 } }, tree);
            Assert.Contains("Cluster master = 4", daps[2].show());
        }

        [Fact]
        public void CalcBestMasterTakesTheLowestLevelThenTheBestRssi()
        {
            var cluster = Site().Cluster;
            // RPN 3 hears 1 (level 0, RSSI 5), 2 (level 1, RSSI 40) and 4 (level 1, RSSI 20), and
            // the lowest level wins, giving 1.
            Assert.Equal(1, cluster.CalcBestMaster(3));
            cluster.ThresholdRSSI = 10;
            // With ThresholdRSSI 10, RPN 1 at RSSI 5 drops out, and of the two at level 1, RPN 2
            // has the better RSSI.
            Assert.Equal(2, cluster.CalcBestMaster(3));
            cluster.ThresholdPhaseDiff = 5;
            // Every phase difference is 10, above 5, so no candidate qualifies and the result is 3
            // itself; an input of -1 gives -1.
            Assert.Equal(3, cluster.CalcBestMaster(3));
            Assert.Equal(-1, cluster.CalcBestMaster(-1));
        }

        [Fact]
        public void ShowGivesTheDetailsAndTheInfoUntilCleared()
        {
            var cluster = Site().Cluster;
            // Added info is appended after the details and stays until ClearDAPArray removes it.
            cluster.DapArray[3].AddInfoString("\r\nLocal Master is 2 levels lower than expected\r\n");
            Assert.Equal("RPN = 3\r\nLevel = 2\r\nCluster master = 1\r\nLocal master = 2\r\n\r\nLocal Master is 2 levels lower than expected\r\n",
                cluster.DapArray[3].show());
            cluster.ClearDAPArray(false);
            Assert.Equal("RPN = 3\r\nLevel = 2\r\nCluster master = 1\r\nLocal master = 2\r\n", cluster.DapArray[3].show());
        }

        [Fact]
        public unsafe void ClearBuildingResetsFloorsAndTheLocationsOfTheDaps()
        {
            var building = Site();
            building.NbrOfFloors = 2;
            building.Cellars = 1;
            MDAP dap = building.Cluster.DapArray[2];
            *(int*) ((byte*) dap.Dap + 32) = 1;
            *((byte*) dap.Dap + 5) = 1;
            // ClearBuilding must zero the floor and cellar counts as well as the floor and
            // location flag set in the DAP's native memory.
            building.ClearBuilding();
            Assert.Equal(new[] { 0, 0, 0 }, new[] { building.NbrOfFloors, building.Cellars, dap.Floor });
            Assert.False(dap.LocationInit);
        }

        [Fact]
        public void TheRssiThresholdDecidesWhichRadiosAreVisible()
        {
            var cluster = Site().Cluster;
            // Under the default threshold, every radio RPN 3 hears is listed in RPN order. Raising
            // the threshold to 30 drops RPN 1 (RSSI 5) and RPN 4 (RSSI 20).
            Assert.Equal("RPN 1: RSSI = 5, phase diff = 10\r\nRPN 2: RSSI = 40, phase diff = 10\r\nRPN 4: RSSI = 20, phase diff = 10\r\n",
                cluster.ShowRSIIandPhaseDiff(3));
            cluster.ThresholdRSSI = 30;
            Assert.Equal("RPN 2: RSSI = 40, phase diff = 10\r\n", cluster.ShowRSIIandPhaseDiff(3));
        }
    }
}
