/*
 * Checks the licence, number-range, export and import pages against the shared started site. The
 * tests assert the error texts the pages show, what reaches the site's data file, and what an
 * export contains. Numbers are added through AddRange, and lists that the site fills later are
 * awaited with SiteFixture.Until.
 */
using System.IO;
using System.Text;
using Xunit;

namespace Site.Tests
{
    /// <summary>
    /// The jobs of the licence, add-range, export and import pages. The DDS stand-in's PBX type 2 requires a
    /// licence, which the licence stand-in never grants: the subscriptions page sends the browser to the licences
    /// page, and every page that goes on to the subscriptions page ends there.
    /// </summary>
    [Collection("site")]
    public class SubscriptionPagesTests
    {
        private readonly SiteFixture site;

        public SubscriptionPagesTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void SubscriptionsEndAtTheLicencesPageWhichRefusesTheKey()
        {
            var browser = new Browser();
            browser.Get("SubscriptionsForm.aspx");
            Assert.EndsWith("/LicencesForm.aspx", browser.Url.AbsolutePath);
            Assert.Equal("Before you can enable subscriptions you must enter the licence information.", browser.Text("m_lblStatus"));

            // With this count and key the licence is refused: the browser stays on the licences
            // page, and the error label shows the refusal.
            browser.Post("m_cmdOK", "m_txtNumLics", "50", "m_txtLicString", "0123456789abcdef0123");
            Assert.EndsWith("/LicencesForm.aspx", browser.Url.AbsolutePath);
            Assert.Equal("Invalid Licence information", browser.Text("m_lblError"));
        }

        [Fact]
        public void NumberRangeIsAddedAfterItsMistakesAreShown()
        {
            var browser = new Browser();
            browser.Get("AddRangeForm.aspx");
            browser.Post("m_cmdOK");
            Assert.Equal("Please specify a valid number range", browser.Text("m_txtError"));
            // 1000 to 2999 spans 2000 numbers, which is over the 1000 the page allows.
            browser.Post("m_cmdOK", "m_txtFrom", "1000", "m_txtTo", "2999");
            Assert.Equal("Range is too large, 1000 numbers is maximum!", browser.Text("m_txtError"));

            AddRange(browser, "2001", "2003");
            Assert.EndsWith("/LicencesForm.aspx", browser.Url.AbsolutePath);
            // the DDS holds a handset for 2001: it is listed for export
            Assert.Contains("<option value=\"2001\">", SiteFixture.Until(() => browser.Get("ExportAnySubscription.aspx"), html => html.Contains("\"2001\"")));
        }

        [Fact]
        public void CsvOfNumbersIsImported()
        {
            var browser = new Browser();
            browser.Get("AddRangeForm.aspx");
            // A semicolon-separated line without a header row is refused as the wrong format.
            browser.Upload("m_cmdImport", "importFile", "numbers.csv", Encoding.UTF8.GetBytes("2101;Alice;2101\n"));
            Assert.Equal("File format not correct!", browser.Text("m_txtError"));

            // With the DbId,Name,Number header, both rows are read. The page still ends at the
            // licences page, yet the numbers must reach FENVAVELData.xml, with the Name column
            // stored as Comment.
            browser.Upload("m_cmdImport", "importFile", "numbers.csv", Encoding.UTF8.GetBytes("DbId,Name,Number\n7,Alice,2101\n8,Bob,2102\n"));
            Assert.EndsWith("/LicencesForm.aspx", browser.Url.AbsolutePath);
            string data = File.ReadAllText(Path.Combine(site.DataDir, "FENVAVELData.xml"));
            Assert.Contains("<Number>2101</Number>", data);
            Assert.Contains("<Comment>Bob</Comment>", data);
        }

        /// <summary>
        /// A handset exported and removed from this system is imported from the file again: the import ends at the
        /// licence check.
        /// </summary>
        [Fact]
        public void SubscriptionsAreExportedAndTheFileImportedUpToTheLicenceCheck()
        {
            var browser = new Browser();
            // Adding 2001 to 2002 lets both be listed for export; the list fills in later, so
            // Until waits for 2002.
            AddRange(browser, "2001", "2002");
            SiteFixture.Until(() => browser.Get("ExportAnySubscription.aspx"), html => html.Contains("\"2002\""));
            browser.Post("m_cmdOK");
            Assert.Equal("Please select one or more numbers", browser.Text("m_txtError"));
            browser.Post("btnSelect", "lstSelectSubscription", "2001");
            // The m_cmdOK response is the export file itself. Its row carries the IPUI of
            // subscription 2001 from dds.conf and a PARK equal to the pari.
            Assert.Contains("<z:row DNR=\"2001\" IPUI=\"3012001F2C3A40\" PARK=\"1F2C3A40\"", browser.Post("m_cmdOK"));

            browser.Get("ExportAnySubscription.aspx");
            browser.Post("btnSelect", "lstSelectSubscription", "2002");
            // With chkDelete on, the export also removes 2002; the file is kept so it can be
            // imported again.
            string file = browser.Post("m_cmdOK", "chkDelete", "on");
            Assert.Contains("<z:row DNR=\"2002\"", file);
            // Until waits until the removed number no longer appears in the export list.
            Assert.DoesNotContain("\"2002\"", SiteFixture.Until(() => browser.Get("ExportAnySubscription.aspx"), html => !html.Contains("\"2002\"")));

            browser.Get("ImportForm.aspx");
            browser.Post("m_cmdOK");
            Assert.Equal("File does not exist", browser.Text("m_txtError"));
            // Uploading the exported file passes the missing-file check and ends at the licence
            // check with this error.
            browser.Upload("m_cmdOK", "m_inputFile", "Export.xml", Encoding.UTF8.GetBytes(file));
            Assert.Equal("All available licences are already occupied", browser.Text("m_txtError"));
        }

        [Fact]
        public void MultiSiteExportFindsNoMultiSiteHandsets()
        {
            var browser = new Browser();
            browser.Get("ExportForm.aspx");
            Assert.Equal("There are no subscribed multi-site handsets", browser.Text("m_txtError"));
        }

        private static void AddRange(Browser browser, string from, string to)
        {
            // The form is loaded first so that Post sends its fields to its action.
            browser.Get("AddRangeForm.aspx");
            browser.Post("m_cmdOK", "m_txtFrom", from, "m_txtTo", to);
        }
    }
}
