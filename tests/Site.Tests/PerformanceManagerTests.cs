/*
 * Tests the performance manager pages by opening them each time the way the main menu does, then
 * checking what a button returns and the files it leaves under the site's data dir. Open is shared
 * with the sm.xml synchronisation test, which runs in a collection of its own and so on a separate
 * site. StartablePcr runs the Pcr service in the test process by calling its protected start and
 * stop. The file checks only count files written from a second before the test, so earlier tests
 * on the same site don't satisfy them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Pcr;
using Xunit;

namespace Site.Tests
{
    /// <summary>The jobs of the performance manager (lab mode), and Pcr's flush request to it.</summary>
    [Collection("site")]
    public class PerformanceManagerTests
    {
        /// <summary>
        /// The shared site: its DataDir holds the files checked, Created and Mails feed the alarm
        /// test.
        /// </summary>
        private readonly SiteFixture site;

        public PerformanceManagerTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// Subclass only to reach PcrService's protected OnStart and OnStop.
        /// </summary>
        private class StartablePcr : PcrService
        {
            public void Begin() => OnStart(new string[0]);

            public void End() => OnStop();
        }

        /// <summary>The performance manager as the main menu opens it in lab mode: its frame in PerfForm.aspx.</summary>
        internal static Browser Open()
        {
            var browser = new Browser();
            browser.Get("MainMenuForm.aspx");
            // The button must be shown (Display:inline), as in lab mode, before its link is
            // followed.
            Assert.Contains("Display:inline", Regex.Match(browser.Html, "id=\"m_cmdPerformance\"[^>]*>").Value);
            string link = Regex.Match(browser.Html, "id=\"m_cmdPerformance\".*? href=\"([^\"]*)\"").Groups[1].Value;
            // The link loads a frameset; the performance manager itself is the frame named main.
            browser.Get(Regex.Match(browser.Get(link), "name=\"main\" src=\"([^\"]*)\"").Groups[1].Value);
            Assert.Equal("Performance Manager", browser.Text("m_lblTitle"));
            return browser;
        }

        /// <summary>
        /// Files in a data dir subfolder matching the pattern, written at or after since.
        /// </summary>
        private string[] Files(string folder, string pattern, DateTime since) =>
            Directory.GetFiles(Path.Combine(site.DataDir, folder), pattern).Where(file => File.GetLastWriteTime(file) >= since).ToArray();

        [Fact]
        public void CountersAreDownloadedAndTheArchiveWritesTheirFiles()
        {
            Browser browser = Open();
            // A download button answers with the file itself, not the page, so the next post needs
            // a freshly opened page.
            Assert.Contains("<rfpchocc rfp=\"3\"", browser.Post("m_EPM"));
            browser = Open();
            Assert.StartsWith("<PerfUPMDataSet>", browser.Post("m_UPM"));

            // One second back, so files written in the same second the test starts still count.
            DateTime start = DateTime.Now.AddSeconds(-1);
            browser = Open();
            // PK\3\4 is the signature that starts a ZIP archive.
            Assert.StartsWith("PK\u0003\u0004", browser.Post("m_ArchiveFiles"));
            Assert.NotEmpty(Files("epm data", "epm_*.xml", start));
            Assert.NotEmpty(Files("upm data", "upm_*.xml", start));
        }

        [Fact]
        public void DebugTraceStartsAndStopsAndSavesItsFiles()
        {
            DateTime start = DateTime.Now.AddSeconds(-1);
            Browser browser = Open();
            browser.Post("checkEnableLogging", "checkEnableLogging", "on");
            Assert.Equal("Logging is started", browser.Text("m_StatusText"));
            // A new session sees logging already on, so the setting is held by the application,
            // not the session.
            Assert.Equal("Logging was already started", Open().Text("m_StatusText"));
            browser.Post("checkEnableLogging");
            Assert.Equal("Logging is stopped. Files are saved.", browser.Text("m_StatusText"));
            Assert.Contains(Files("PM", "pmsync, *.dat", start).SelectMany(File.ReadAllLines), line => line.StartsWith("03 "));
        }

        [Fact]
        public void PcrsRequestFlushesTheDebugTraceAndSavesTheVisibility()
        {
            Browser browser = Open();
            browser.Post("checkEnableLogging", "checkEnableLogging", "on");
            string visadm = Path.Combine(site.DataDir, "visadm.txt"), sync = Path.Combine(site.DataDir, "PM", "pmsync.dat");
            // Deleted so that its reappearance proves Pcr's request made the site save the
            // visibility.
            File.Delete(visadm);
            var pcr = new StartablePcr();
            try
            {
                pcr.Begin();
                Assert.True(SiteFixture.Until(() => File.Exists(visadm), exists => exists));
                // The live pmsync.dat, not a saved copy, must hold the flushed trace line.
                Assert.Contains(File.ReadAllLines(sync), line => line.StartsWith("03 "));
            }
            finally
            {
                // Stops the service and turns logging off even when an assertion fails, since the
                // other tests share this site.
                pcr.End();
                pcr.Dispose();
                Open().Post("checkEnableLogging");
            }
        }

        [Fact]
        public void VisibilityIsSavedAndDownloadedAndTheClustersShown()
        {
            // Deleted so that the update has to write it again before it is downloaded.
            File.Delete(Path.Combine(site.DataDir, "visadm.txt"));
            Open().Post("m_UpdateVisibility");
            Assert.Contains("RPN = 3, locked on 2 at distance 002 from root 1: 2/38", Open().Post("m_GetVisibility"));

            File.WriteAllLines(Path.Combine(site.DataDir, "visadm-clusters.txt"), new[] { "Cluster 1: 001 002 003", "1 cluster(s)" });
            // Polls freshly opened pages until the cluster count field reads the one cluster
            // written above.
            Assert.Equal("1", SiteFixture.Until(() => Regex.Match(Open().Html, "value=\"(\\w+)\"[^>]*id=\"m_txtNbrOfClusters\"").Groups[1].Value, count => count == "1"));
            // WriteAllLines ends each line with the platform newline, which the expected text
            // takes to be \n.
            Assert.Equal("Cluster 1: 001 002 003\n1 cluster(s)\n", new Browser().Get("ShowFileForm.aspx?cluster"));
        }

        [Fact]
        public void ChannelOccupationSendsAnAlarmMail()
        {
            // no alarm in the first 5 minutes after the application started, at the first request after the fixture
            Open();
            // Deadline: the alarm is awaited until five minutes from now plus 60 s.
            DateTime latest = DateTime.Now.AddMinutes(5);
            // Sleeps out the first five minutes after the fixture was created; e.g. created 2
            // minutes ago, it sleeps 3 minutes, leaving 120 + 60 = 180 s for the polling below.
            TimeSpan wait = site.Created.AddMinutes(5) - DateTime.Now;
            if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            // each archive retrieves the EPM counters, whose occupation is compared with the last retrieval's
            Func<string> alarm = () => site.Mails().FirstOrDefault(mail => mail.Contains("Subject: Performance Analysis Warning"));
            // Each poll archives once more, so the occupation is compared again, until the warning
            // mail arrives.
            string sent = SiteFixture.Until(() => { Open().Post("m_ArchiveFiles"); return alarm(); }, mail => mail != null,
                (int)(latest - DateTime.Now).TotalSeconds + 60);
            Assert.Contains("RPN:3, DAP(8), Occupation: 100 % for ", sent);
        }
    }

    /// <summary>
    /// Its own collection, so this test gets its own SiteFixture instance.
    /// </summary>
    [CollectionDefinition("site sync")]
    public class SiteSyncCollection : ICollectionFixture<SiteFixture>
    {
    }

    /// <summary>
    /// The synchronisation from sm.xml, on a site of its own: it stops at a subscription whose number the other jobs
    /// leave invalid (a handset the DDS keeps under a prepared number the web app no longer holds comes back from the
    /// counters' walk under its digits, "BAB...").
    /// </summary>
    [Collection("site sync")]
    public class SmSynchronisationTests
    {
        private readonly SiteFixture site;

        public SmSynchronisationTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void SubscriptionsAreSynchronisedFromSmXml()
        {
            // One sm.xml record for number 3001; its IPEI 0012345678 is what the check below looks
            // for in the web app's data.
            File.WriteAllText(Path.Combine(site.DataDir, "sm.xml"), "<file><data>" +
                "<set RecNum=\"1\">3013001F2C3A40,1F2C3A40,3001,0123456789ABCDEF0123456789ABCDEF,0012345678,1,4</set>" +
                "</data></file>");
            // The sync button is on the performance manager page; success comes back as a script
            // alert.
            Assert.Contains("alert(\"Subscription files were succesfully synchronized!\")", PerformanceManagerTests.Open().Post("btnSync"));
            Assert.Contains("<IPEI>0012345678</IPEI>", File.ReadAllText(Path.Combine(site.DataDir, "FENVAVELData.xml")));
        }
    }
}
