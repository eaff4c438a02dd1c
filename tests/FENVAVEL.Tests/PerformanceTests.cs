/*
 * Runs the retrieval and trace calls against the fixture's DDS process and checks the files they
 * leave in the data dir. Written loads the newest XML file of a folder stamped at or after a start
 * time into a typed data set. Lines reads a text file from a folder of the data dir. The expected
 * rows match the radios and the 2001 subscription defined in the fixture's DDS settings.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace FENVAVEL.Tests
{
    /// <summary>
    /// Performance data of the DDS and its radios: the EPM and UPM files of PerformanceCounterRetrieval,
    /// and the debug trace and visibility of the performance page (PerformanceManagement).
    /// </summary>
    [Collection("web app")]
    public class PerformanceTests
    {
        public PerformanceTests(WebAppFixture app)
        {
        }

        private static string[] Lines(string folder, string file)
        {
            // An empty folder name drops out of Path.Combine, so the file is then read from the
            // data dir itself.
            return File.ReadAllLines(Path.Combine(Data.Instance().GetDataDir(), folder, file));
        }

        /// <summary>The newest file of a folder written since the given time, read into the data set.</summary>
        private static T Written<T>(string folder, DateTime since) where T : System.Data.DataSet, new()
        {
            FileInfo file = new DirectoryInfo(Path.Combine(Data.Instance().GetDataDir(), folder)).GetFiles("*.xml")
                .Where(f => f.LastWriteTime >= since).OrderBy(f => f.LastWriteTime).Last();
            T data = new T();
            data.ReadXml(file.FullName);
            return data;
        }

        [Fact]
        public void EpmAndUpmRetrievalsWriteTheirXmlFiles()
        {
            // Starting one second early lets a file whose write time is stamped just before the
            // call still count.
            DateTime start = DateTime.Now.AddSeconds(-1);
            PerformanceCounterRetrieval.Instance().RetrieveEPMFiles();
            PerformanceCounterRetrieval.Instance().RetrieveUPMFiles();

            PerfEPMDataSet epm = Written<PerfEPMDataSet>("epm data", start);
            // Format X gives no leading zeros, unlike the X8 park strings.
            Assert.Equal(WebAppFixture.Pari.ToString("X"), epm.systeminfo[0].id);
            Assert.Equal(1, epm.boardstat.Count);
            Assert.NotEmpty(epm.rfpstat.Select("rfp = '1'"));
            Assert.NotEmpty(epm.rfpchocc.Select("rfp = '2'"));

            PerfUPMDataSet upm = Written<PerfUPMDataSet>("upm data", start);
            Assert.NotEmpty(upm.ppstat.Select("dnr = '2001'"));
        }

        [Fact]
        public void DebugTraceStartAndStopWriteThePmFiles()
        {
            var pm = new PerformanceManagement();
            Assert.True(pm.StartDebugTrace());
            Assert.True(pm.IsDebugTraceRunning());
            pm.StopDebugTrace();
            Assert.False(pm.IsDebugTraceRunning());

            Assert.Contains(Lines("PM", "pmterm.dat"), line => line.StartsWith("2001 "));
            Assert.Contains(Lines("PM", "pmmbc.dat"), line => line.StartsWith("2001 "));
            Assert.NotEmpty(Lines("PM", "pmtbc.dat"));
            Assert.Contains(Lines("PM", "pmsync.dat"), line => line.StartsWith("02 "));
            Assert.NotEmpty(Lines("PM", "pmgen.dat"));
        }

        [Fact]
        public void SaveVisibilityWritesVisadmTxt()
        {
            Assert.True(new PerformanceManagement().SaveVisibility());
            string[] lines = Lines(string.Empty, "visadm.txt");
            Assert.Equal("VISIBILITY INFORMATION:", lines[0]);
            // Radio 1 is its own root at distance 000, and radio 2 is locked on radio 1 at
            // distance 001.
            Assert.Contains("RPN = 1, locked on 1 at distance 000 from root 1: 2/46", lines);
            Assert.Contains("RPN = 2, locked on 1 at distance 001 from root 1: 1/46", lines);
        }
    }
}
