using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;

namespace Site.Tests
{
    /// <summary>
    /// The site with handsets for the firmware update pages: 2001 and 2002 (G355, software 1.06) and 2003 (G355,
    /// software 1.60) subscribed in the DDS stand-in and in the web app's data, as numbers added to the web app are
    /// once the DDS has them. site.sh starts the FWU service and the FWU agent stand-in beside the site; the web app
    /// reads the service's state every 30 s. Each firmware update job has a site of its own (its own collection).
    /// </summary>
    public class FwuSiteFixture : SiteFixture
    {
        private static readonly string[][] handsets = {
            new[] { "2001", "001", "0123456789ABCDEF0123456789ABCDEF", "106", "Reception" },
            new[] { "2002", "002", "FEDCBA9876543210FEDCBA9876543210", "106", "Warehouse" },
            new[] { "2003", "002", "00112233445566778899AABBCCDDEEFF", "160", "Workshop" } };

        public FwuSiteFixture()
        {
            Until(() => new Browser().Get("FWUStatistics.aspx"), html => html.Contains("status : Running"));
        }

        protected override void Prepare()
        {
            string settings = Path.Combine(Root, "dds.conf");
            File.WriteAllLines(settings, File.ReadAllLines(settings).Where(line => !handsets.Any(h => line.StartsWith("subscription " + h[0] + " ")))
                .Concat(handsets.Select(h => $"subscription {h[0]} 4 3012{h[0]}F2C3A40 {h[2]} 1 {h[1]} 415240 {h[3]} {h[4]}")));
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(Path.Combine(DataDir, "FENVAVELData.xml"), "<DectDataSet>" + string.Concat(handsets.Select(h =>
                $"<Subscription><Number>{h[0]}</Number><PPType>1</PPType><PIN /><Comment>[{h[4]}]</Comment><DectSystemID>1</DectSystemID>" +
                $"<Status>4</Status><UAK>{h[2]}</UAK><IPEI /><IPUI>3012{h[0]}f2c3a40</IPUI><RequiredStatus>4</RequiredStatus>" +
                $"<Park>1f2c3a40</Park><RPN>{h[1]}</RPN><NewRPN>{h[1]}</NewRPN><NewPIN /><PrepNumber /><APStatus>1</APStatus>" +
                $"<REGStatus>0</REGStatus><PPModelID>415240</PPModelID><PPSWVersion>{h[3]}</PPSWVersion><FWUState>0</FWUState>" +
                "<FWUProgress>0</FWUProgress><FWURetryAttempts>0</FWURetryAttempts><FWULastCommunicationTime>0001-01-01T00:00:00" +
                "</FWULastCommunicationTime><FWULastRetryTime>0001-01-01T00:00:00</FWULastRetryTime><FWUPresent>false</FWUPresent>" +
                "</Subscription>")) + "</DectDataSet>");
        }

        /// <summary>Stops the FWU service as the system does (SIGTERM: OnStop keeps a running update to resume).</summary>
        public void StopService()
        {
            string pid = File.ReadAllText(Path.Combine(Root, "fwu", "fwu-service.lock")).Trim();
            Assert.Equal(0, Bash("kill " + pid));
            Until(() => Directory.Exists("/proc/" + pid), running => !running);
        }

        public void StartService() =>
            Assert.Equal(0, Bash($"CALTETIX.FWU.Service/fwu-service.sh \"{Root}/fwu\" > \"{Root}/log/fwu-service.log\" 2>&1"));

        /// <summary>A firmware image: its release label, a NUL and data, as the agent stand-in runs it.</summary>
        public static byte[] Image(string label) =>
            Encoding.ASCII.GetBytes(label + "\0").Concat(Enumerable.Range(0, 900).Select(i => (byte)(i % 251))).ToArray();

        /// <summary>Uploads a firmware image on the firmware images page.</summary>
        public static void Upload(Browser browser, string image, byte[] content)
        {
            browser.Get("DefineFirmwareImagesForm.aspx");
            browser.Upload("cmdUpload", "fileFirmware", image + ".bin", content);
            Assert.Equal($"The firmware image {image}.bin is sent to the FWU Service", browser.Text("m_lblStatus"));
        }

        /// <summary>Waits until the web app has sent the uploaded images to the FWU service, and shows this one assigned.</summary>
        public static void Assigned(Browser browser, string image) =>
            Assert.Equal($"Assigned firmware : {image}.bin", Until(() => { browser.Get("DefineFirmwareImagesForm.aspx"); return browser.Text("lblAssignedFirmware"); },
                assigned => assigned.EndsWith(image + ".bin"), 60));

        /// <summary>The cells of the handset list's row of this number, e.g. "2001|[Reception]|G355|1.06|Idle|0 %|0".</summary>
        public static string Row(Browser browser, string number) =>
            string.Join("|", Regex.Matches(Regex.Match(browser.Html, "<td>" + number + "</td>.*?</tr>", RegexOptions.Singleline).Value,
                "<td>([^<]*)</td>").Cast<Match>().Select(cell => HttpUtility.HtmlDecode(cell.Groups[1].Value)));

        /// <summary>The row of the handset list after the web app has read the service's state until it is as awaited.</summary>
        public static string RowUntil(Browser browser, string number, string state) =>
            Until(() => { browser.Get("HandsetFirmwareUpdateForm.aspx"); return Row(browser, number); }, row => row.Contains("|" + state + "|"), 75);

        /// <summary>Selects the handset list's row of this number, as a click on it does.</summary>
        public static void Select(Browser browser, string number) =>
            browser.Post(Regex.Match(browser.Html, @"__doPostBack\(&#39;(m_DataGrid\$ctl\d+\$ctl00)&#39;,&#39;&#39;\)"">\s*<td>" + number + "</td>").Groups[1].Value);

        public static string ProcessState(Browser browser)
        {
            browser.Get("HandsetFirmwareUpdateForm.aspx");
            return browser.Text("lblProcessState");
        }

        /// <summary>The number of handsets in this state on the statistics page.</summary>
        public static string Count(Browser browser, string state)
        {
            browser.Get("FWUStatistics.aspx");
            return Regex.Match(browser.Html, $"<td class=\"DataGrid\">{state}</td><td class=\"DataGrid\" align=\"right\">(\\d+)<").Groups[1].Value;
        }

        /// <summary>Pauses (true) or resumes the update process on the configuration page and waits until it is.</summary>
        public static void Pause(Browser browser, bool pause)
        {
            browser.Get("ConfigureFWUForm.aspx");
            browser.Post("chkPauseProcess", pause ? new[] { "chkPauseProcess", "on" } : new string[0]);
            Assert.Equal("Update process : " + (pause ? "Paused" : "Running"), Until(() => ProcessState(browser), state => state.EndsWith(pause ? "Paused" : "Running")));
        }
    }

    [CollectionDefinition("fwu first run")]
    public class FwuFirstRunCollection : ICollectionFixture<FwuSiteFixture>
    {
    }

    [CollectionDefinition("fwu update")]
    public class FwuUpdateCollection : ICollectionFixture<FwuSiteFixture>
    {
    }

    [CollectionDefinition("fwu failure")]
    public class FwuFailureCollection : ICollectionFixture<FwuSiteFixture>
    {
    }

    [CollectionDefinition("fwu automatic")]
    public class FwuAutomaticCollection : ICollectionFixture<FwuSiteFixture>
    {
    }

    /// <summary>The first run: the handset list sends a session to the configuration, and that on to the firmware images.</summary>
    [Collection("fwu first run")]
    public class FwuFirstRunTests
    {
        [Fact]
        public void ConfigurationAndFirmwareImagesAreDefined()
        {
            var browser = new Browser();
            browser.Get("HandsetFirmwareUpdateForm.aspx");
            Assert.EndsWith("/ConfigureFWUForm.aspx", browser.Url.AbsolutePath);
            // retries, interval, simultaneous updates; period 1: Monday-Friday 20:00-24:00, 5 at a time
            string[] configuration = { "txtNoUpdates", "4", "txtMaxRetries", "2", "txtRetryInterval", "7", "ctl00", "0", "ctl01", "4", "ctl02", "20", "ctl03", "24", "ctl04", "5" };
            browser.Post("OK", configuration.Concat(new[] { "ctl05", "3", "ctl06", "1", "ctl07", "8", "ctl08", "9", "ctl09", "2" }).ToArray());
            Assert.Equal("Invalid periods detected !", browser.Text("txtErrorActivePeriods"));   // period 2 runs from Thursday back to Tuesday
            browser.Post("OK", configuration.Concat(new[] { "ctl05", "7", "ctl06", "7", "ctl07", "25", "ctl08", "25", "ctl09", "" }).ToArray());
            Assert.EndsWith("/DefineFirmwareImagesForm.aspx", browser.Url.AbsolutePath);

            var other = new Browser();
            other.Get("ConfigureFWUForm.aspx");
            Assert.Equal(new[] { "4", "2", "7" }, new[] { other.Text("lblNoUpdates"), other.Text("lblMaxNoRetries"), other.Text("lblRetryIntervalDisplay") });
            Assert.Equal(new[] { "0", "4", "20", "24" }, Enumerable.Range(0, 4).Select(i =>
                Regex.Match(Regex.Match(other.Html, $"name=\"ctl0{i}\">.*?</select>", RegexOptions.Singleline).Value, "selected=\"selected\" value=\"(\\d+)\"").Groups[1].Value));
            Assert.Contains("value=\"5\" name=\"ctl04\"", other.Html);

            browser.Upload("cmdUpload", "fileFirmware", "G355_v0157.bin", new byte[0]);
            Assert.Equal("Please select a firmware image file (it may not be empty)", browser.Text("m_lblStatus"));
            browser.Upload("cmdUpload", "fileFirmware", "G955_v0157.bin", FwuSiteFixture.Image("G955_v0157"));
            Assert.Equal("The name of a G355 firmware image is G355_v(version).bin", browser.Text("m_lblStatus"));
            FwuSiteFixture.Upload(browser, "G355_v0156", FwuSiteFixture.Image("G355_v0156"));
            FwuSiteFixture.Upload(browser, "G355_v0157", FwuSiteFixture.Image("G355_v0157"));
            FwuSiteFixture.Assigned(browser, "G355_v0157");
            browser.Post("cmdAssign", "ddlFirmwareFiles", "G355_v0156");
            Assert.Equal(new[] { "The firmware image is assigned", "Assigned firmware : G355_v0156.bin" }, new[] { browser.Text("m_lblStatus"), browser.Text("lblAssignedFirmware") });
            browser.Post("cmdRemove", "ddlFirmwareFiles", "G355_v0157");
            Assert.Equal("The firmware image is removed", browser.Text("m_lblStatus"));
            Assert.DoesNotContain(">G355_v0157<", SiteFixture.Until(() => browser.Get("DefineFirmwareImagesForm.aspx"), html => !html.Contains(">G355_v0157<")));
        }
    }

    /// <summary>A range of handsets updated to the end of the run, through a pause and a stop of the FWU service.</summary>
    [Collection("fwu update")]
    public class FwuUpdateTests
    {
        private readonly FwuSiteFixture site;

        public FwuUpdateTests(FwuSiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void HandsetsAreUpdatedToTheEnd()
        {
            var browser = new Browser();
            FwuSiteFixture.Upload(browser, "G355_v0157", FwuSiteFixture.Image("G355_v0157"));
            FwuSiteFixture.Assigned(browser, "G355_v0157");
            browser.Get("AddHandset.aspx");
            browser.Post("btnOk");
            Assert.Equal("Please specify a valid number range", browser.Text("txtError"));
            browser.Post("btnOk", "txtFrom", "2001", "txtTo", "2002", "415240", "on");
            Assert.Equal("2002|[Warehouse]|G355|1.06|Idle|0 %|0", FwuSiteFixture.Row(browser, "2002"));
            FwuSiteFixture.Select(browser, "2002");
            browser.Post("cmdRemove");
            Assert.Equal(string.Empty, FwuSiteFixture.Row(browser, "2002"));

            browser.Post("cmdStartUpdate");
            Assert.Equal("Update process : Running", browser.Text("lblProcessState"));
            Assert.Equal("2001|[Reception]|G355|1.06|Waiting for restart|100 %|0", FwuSiteFixture.RowUntil(browser, "2001", "Waiting for restart"));
            FwuSiteFixture.Pause(browser, true);
            FwuSiteFixture.Pause(browser, false);

            // The service stops: the pages show it. Started again, it finds the handset running its new firmware.
            site.StopService();
            browser.Get("HandsetFirmwareUpdateForm.aspx");
            Assert.Equal("FWU Service status : Not Running ...", browser.Text("FWUServiceStatusLabel"));
            browser.Get("AddHandset.aspx");
            Assert.Equal("FWU Service status : Not Running ...", browser.Text("FWUServiceStatusLabel"));
            site.StartService();
            Assert.Equal("2001|[Reception]|G355|1.06|Ready|100 %|0", FwuSiteFixture.RowUntil(browser, "2001", "Ready"));
            Assert.Equal("1", FwuSiteFixture.Count(browser, "Ready"));

            browser.Get("HandsetFirmwareUpdateForm.aspx");
            browser.Post("cmdRemoveReady");
            Assert.Equal(string.Empty, FwuSiteFixture.Row(browser, "2001"));
            browser.Post("cmdCancelUpdate");
            Assert.Equal("Update process : Idle", SiteFixture.Until(() => FwuSiteFixture.ProcessState(browser), state => state.EndsWith("Idle")));
        }
    }

    /// <summary>A handset that doesn't take its firmware fails, and is rescheduled.</summary>
    [Collection("fwu failure")]
    public class FwuFailureTests
    {
        [Fact]
        public void FailedHandsetIsRescheduled()
        {
            var browser = new Browser();
            browser.Get("HandsetFirmwareUpdateForm.aspx");
            browser.Post("OK", "txtMaxRetries", "0");   // the first run's configuration: a failed handset is not retried
            // an image without a release label: the handset does not switch to it
            FwuSiteFixture.Upload(browser, "G355_v0156", Enumerable.Repeat((byte)7, 700).ToArray());
            FwuSiteFixture.Assigned(browser, "G355_v0156");
            browser.Get("AddHandset.aspx");
            browser.Post("btnOk", "txtFrom", "2003");
            browser.Post("cmdStartUpdate");
            Assert.Equal("2003|[Workshop]|G355|1.60|Failed|100 %|0", FwuSiteFixture.RowUntil(browser, "2003", "Failed"));
            Assert.Equal("1", FwuSiteFixture.Count(browser, "Failed"));

            FwuSiteFixture.Pause(browser, true);
            FwuSiteFixture.Select(browser, "2003");
            browser.Post("cmdReschedule");
            Assert.Equal(string.Empty, browser.Text("m_lblStatus"));
            Assert.Contains("|Scheduled|", FwuSiteFixture.RowUntil(browser, "2003", "Scheduled"));
        }
    }

    /// <summary>Automatic update takes the handsets whose software is older than their type's firmware image.</summary>
    [Collection("fwu automatic")]
    public class FwuAutomaticTests
    {
        [Fact]
        public void AutomaticUpdateStartsTheOutdatedHandsets()
        {
            var browser = new Browser();
            FwuSiteFixture.Upload(browser, "G355_v0158", FwuSiteFixture.Image("G355_v0158"));
            FwuSiteFixture.Assigned(browser, "G355_v0158");
            browser.Get("ConfigureFWUForm.aspx");
            browser.Post("chkAutoUpdate", "chkAutoUpdate", "on");
            Assert.Equal("Update process : Running", FwuSiteFixture.ProcessState(browser));
            Assert.Equal(new[] { "2001", "2002" }, Regex.Matches(browser.Html, "<td>(200\\d)</td>").Cast<Match>().Select(m => m.Groups[1].Value));
            browser.Get("FWUStatistics.aspx");
            Assert.Equal("Automatic Firmware Update : On", browser.Text("AutomaticUpdateStatusLabel"));

            browser.Get("ConfigureFWUForm.aspx");
            browser.Post("chkAutoUpdate");
            browser.Get("FWUStatistics.aspx");
            Assert.Equal("Automatic Firmware Update : Off", browser.Text("AutomaticUpdateStatusLabel"));
        }
    }
}
