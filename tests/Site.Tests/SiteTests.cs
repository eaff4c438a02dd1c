/*
 * Drives the started site through Browser sessions and checks what its pages show and do. Every
 * class in the "site" collection shares one SiteFixture, so edits, removals and imports made by
 * one test stay in the site for the others, and xUnit does not run these tests in parallel. Each
 * postback names a control as its event target and sends field values; the results are read
 * through Text, Row and Label. Work the site finishes in the background is awaited with
 * SiteFixture.Until, which reads again until the condition holds or the time runs out.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Site.Tests
{
    /// <summary>The jobs of the started site's frameset, header, footer, poller, main menu and access-point pages.</summary>
    [Collection("site")]
    public class SiteTests
    {
        private readonly SiteFixture site;

        public SiteTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void StartPageStoresTheResolutionAndOpensTheFrameset()
        {
            var browser = new Browser();
            // The root page only returns a script that builds the GetClientInfo link from the
            // screen height, so the next line requests that link with a height of 338.
            Assert.Contains("GetClientInfo.aspx?res=' + screen.height", browser.Get(string.Empty));
            string frameset = browser.Get("GetClientInfo.aspx?res=338");
            Assert.EndsWith("/FENVAVEL/Default.aspx", browser.Url.AbsolutePath);
            Assert.Contains("src=\"Header.aspx\"", frameset);
            Assert.Contains("src=\"RefreshForm.aspx\"", frameset);
            // (338 - 300) / 19 = 2 rows a page
            Assert.Equal(2, Regex.Matches(browser.Get("RadiosForm.aspx"), "_lblRPN_").Count);
        }

        [Fact]
        public void HeaderShowsTheProductTitleAndThePingAndGpsStatus()
        {
            var browser = new Browser();
            // Fetches the header again on each call so that Until can poll it; the title is the
            // OEM PRODUCTNAME followed by the data folder's name.
            Func<string> header = () => Regex.Match(browser.Get("Header.aspx"), "m_lblTitle\">(.*)</span>").Groups[1].Value;
            Assert.Equal("Example DECT Manager  -  SYS1", header());

            // A ping error file in the data folder should turn the title into a multicast warning,
            // and the site notices it only later, so the title is polled.
            File.WriteAllText(Path.Combine(site.DataDir, "ping_errors_1.txt"), "no multicast from RPN 002");
            Assert.Contains("Multicast problem(s) detected", SiteFixture.Until(header, title => title.Contains("Multicast")));
            // Removing the file and waiting for the plain title leaves the header as the other
            // tests expect it.
            File.Delete(Path.Combine(site.DataDir, "ping_errors_1.txt"));
            Assert.Equal("Example DECT Manager  -  SYS1", SiteFixture.Until(header, title => title.EndsWith("SYS1")));

            File.WriteAllText(Path.Combine(site.DataDir, "gps_data.txt"), "4 GPS info\n");
            Assert.Contains("GPS absent", SiteFixture.Until(header, title => title.Contains("GPS")));
            File.Delete(Path.Combine(site.DataDir, "gps_data.txt"));
            Assert.Equal("Example DECT Manager  -  SYS1", SiteFixture.Until(header, title => title.EndsWith("SYS1")));
        }

        [Fact]
        public void FooterShowsTheCopyrightAndTheOemName()
        {
            var browser = new Browser();
            browser.Get("Footer.aspx");
            Assert.Equal("© 2002-" + DateTime.Today.Year, browser.Text("lblCopyright"));
            Assert.Equal("Example Telephony", browser.Text("zentevikLbl"));
        }

        [Fact]
        public void RefreshPollerReportsAChangeOfAnotherSession()
        {
            var watching = new Browser();
            watching.Get("RadiosForm.aspx");
            // Reads the one-character hidden flag of the refresh page. Until first waits for 0, so
            // the 1 read after the edit comes from that edit.
            Func<string> changes = () => Regex.Match(watching.Get("RefreshForm.aspx"), "m_txtHiddenAnyChanges\" type=\"hidden\" value=\"(.)\"").Groups[1].Value;
            Assert.Equal("0", SiteFixture.Until(changes, value => value == "0"));

            // EditComment uses a new Browser with its own cookie, so the change comes from another
            // session.
            EditComment("001", "Poller");
            Assert.Equal("1", changes());
        }

        [Fact]
        public void MainMenuShowsTheCountsAndNavigates()
        {
            var browser = new Browser();
            string radios = browser.Get("RadiosForm.aspx");
            // The expected counts come from the radios page itself, so they follow whatever
            // earlier tests changed in the shared site.
            int total = Regex.Matches(radios, "_lblRPN_").Count, working = Regex.Matches(radios, "<td>Yes</td>").Count;

            browser.Get("MainMenuForm.aspx");
            Assert.Contains($"Access Points ({working}/{total})", browser.Html);
            Assert.Equal("Handsets", browser.Text("m_lblHandsets"));
            Assert.Matches("^\\d+/\\d+$", browser.Text("m_lblNrOfPPs"));
            // Singleline lets the match run from the button's id to its href, which is then
            // followed like a click.
            string link = Regex.Match(browser.Html, "id=\"m_cmdRadios\".*? href=\"([^\"]*)\"", RegexOptions.Singleline).Groups[1].Value;
            Assert.Contains("m_DataGrid", browser.Get(link));
        }

        [Fact]
        public void AccessPointsAreListedFromTheDds()
        {
            var browser = new Browser();
            browser.Get("RadiosForm.aspx");
            Assert.Contains("<td>127.0.0.11</td><td>02:00:00:00:00:01</td><td>4900B1A5</td>", browser.Html);
            Assert.Equal("8", browser.Label("003", "lblNofChannels"));
        }

        [Fact]
        public void CommentIsEdited()
        {
            Assert.Equal("Reception", EditComment("001", "Reception").Label("001", "lblComment"));
            // A new session loads the grid again, which shows the comment was stored and not only
            // kept in the first session.
            var browser = new Browser();
            browser.Get("RadiosForm.aspx");
            Assert.Equal("Reception", browser.Label("001", "lblComment"));
        }

        [Fact]
        public void NumberOfChannelsEndsAtTheLicenceRefusal()
        {
            var browser = new Browser();
            browser.Get("RadiosForm.aspx");
            string row = browser.Row("003");
            // Posting the row's first control selects the row for page commands such as
            // m_cmdSetNrChannels, m_cmdReboot and m_cmdRemove.
            browser.Post(row + "$ctl00");
            browser.Post("m_cmdSetNrChannels", "txtSelectNofChannels", "6");
            Assert.Equal("Number of 2 channel upgrade licences exceeded by 2", browser.Text("m_lblStatus"));

            // 2 channels need no upgrade licence; the licence check itself refuses
            browser.Post(row + "$ctl01");
            // As in EditComment, the first post of the row's second control opens its edit fields,
            // and the second post saves them, here with the channel list set to 2.
            browser.Post(row + "$ctl01", row + "$lstNofChannels", "2");
            Assert.Equal("Invalid Licence information", browser.Text("m_lblStatus"));
            // Reloading the grid shows that both refusals left radio 003 at 8 channels.
            browser.Get("RadiosForm.aspx");
            Assert.Equal("8", browser.Label("003", "lblNofChannels"));
        }

        [Fact]
        public void RpnIsChanged()
        {
            var browser = new Browser();
            browser.Get("RadiosForm.aspx");
            string row = browser.Row("002");
            browser.Post(row + "$ctl01");
            // Once the RPN is saved, the row is looked up by 005, and no cell may still show 002.
            browser.Post(row + "$ctl01", row + "$editRPN", "005");
            Assert.Equal("005", browser.Label("005", "lblRPN"));
            Assert.DoesNotContain("\">002<", browser.Html);
        }

        [Fact]
        public void OneAndAllAreRebooted()
        {
            var browser = new Browser();
            browser.Get("RadiosForm.aspx");
            browser.Post(browser.Row("001") + "$ctl00");
            browser.Post("m_cmdReboot");
            Assert.StartsWith("Rebooting 001", browser.Text("m_lblStatus"));
            // While the reboot runs, the status ends in "..."; Status posts the page again until
            // the final text shows.
            Assert.Equal("Rebooting 001 Succeeded", SiteFixture.Until(() => Status(browser), status => !status.EndsWith("...")));
            browser.Post("m_cmdRebootAll");
            Assert.StartsWith("Rebooting all", browser.Text("m_lblStatus"));
            Assert.Equal("Rebooting all Succeeded", SiteFixture.Until(() => Status(browser), status => !status.EndsWith("...")));
        }

        [Fact]
        public void OneIsRemoved()
        {
            var browser = new Browser();
            browser.Get("RadiosForm.aspx");
            browser.Post(browser.Row("004") + "$ctl00");
            Assert.DoesNotContain("\">004<", browser.Post("m_cmdRemove"));
            Assert.DoesNotContain("\">004<", new Browser().Get("RadiosForm.aspx"));
        }

        [Fact]
        public void RpnsAreImported()
        {
            var browser = new Browser();
            browser.Get("RadiosForm.aspx");
            Assert.DoesNotContain("\">01A<", browser.Html);
            browser.Post("m_cmdImportRPNs");
            Assert.Equal("Importing the RPNs Succeeded", SiteFixture.Until(() => Status(browser), status => !status.EndsWith("...")));
            // The grid can lag behind the status, so it is polled for up to 40 seconds instead of
            // the default 20.
            Assert.Contains("\">01A<", SiteFixture.Until(() => browser.Get("RadiosForm.aspx"), html => html.Contains("\">01A<"), 40));
        }

        /// <summary>The status line after a postback that only shows the page again, as the refresh poller makes it.</summary>
        private static string Status(Browser browser)
        {
            // An empty event target fires no control, so the page is only rendered again with its
            // current status.
            browser.Post(string.Empty);
            return browser.Text("m_lblStatus");
        }

        /// <summary>
        /// Opens the row for editing in a new session and saves the comment there. Returns that
        /// browser so the caller can read the page after the save.
        /// </summary>
        private static Browser EditComment(string rpn, string comment)
        {
            var browser = new Browser();
            browser.Get("RadiosForm.aspx");
            string row = browser.Row(rpn);
            browser.Post(row + "$ctl01");
            browser.Post(row + "$ctl01", row + "$editComment", comment);
            return browser;
        }
    }
}
