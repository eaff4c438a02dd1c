/*
 * Drives the pack-and-go pages through one browser session, in the order they hand over to each
 * other: target PARI (and SARI for multi-site), then a number range, then edits of the prepared
 * numbers, export and clearing. Each post relies on the state the previous one left in the
 * session, so the steps can't be reordered. Rejected input is posted before accepted input at each
 * form, so every error label is checked without leaving anything behind.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Site.Tests
{
    /// <summary>
    /// Pack and go: subscriptions prepared on this system for another one, exported to a file and cleared. The
    /// first number prepared (#*#00000) has a handset subscribed at the DDS stand-in.
    /// </summary>
    [Collection("site")]
    public class PackAndGoTests
    {
        [Fact]
        public void TargetIsPreparedExportedAndCleared()
        {
            var browser = new Browser();
            browser.Get("PackAndGoMainMenuForm.aspx");
            // Follows the href the main menu gives the m_cmdPari button, not a fixed page name.
            browser.Get(Regex.Match(browser.Html, "id=\"m_cmdPari\".*? href=\"([^\"]*)\"").Groups[1].Value);
            browser.Post("m_cmdOK", "m_txtPari", "2A3B4C5G");
            // Eight characters long but the G is not hexadecimal, so it is rejected.
            Assert.Equal("Please enter 8 digit hexadecimal PARI", browser.Text("m_lblError"));
            browser.Post("m_cmdOK", "m_txtPari", "1F2C3A40");
            // 1F2C3A40 is the host's own PARI (the Park of the host's subscriptions), which a
            // target may not reuse.
            Assert.Equal("The PARI of the target system must be different from the PARI or SARI of the host system.", browser.Text("m_lblError"));
            // Ticking multi-site posts back first so the SARI field is sent with OK; the box is
            // sent again with every later post so it stays ticked.
            browser.Post("m_chkMultiSite", "m_chkMultiSite", "on");
            browser.Post("m_cmdOK", "m_chkMultiSite", "on", "m_txtPari", "2A3B4C50", "m_txtSari", "2A3B4C50");
            Assert.Equal("The SARI of the target system must be different from the PARI or SARI of the host system.", browser.Text("m_lblError"));
            browser.Post("m_cmdOK", "m_chkMultiSite", "on", "m_txtPari", "2A3B4C50", "m_txtSari", "2A3B4C51");
            Assert.EndsWith("/PackAndGoAddRangeForm.aspx", browser.Url.AbsolutePath);

            // From greater than To is rejected, not swapped.
            browser.Post("m_cmdOK", "m_txtFrom", "5003", "m_txtTo", "5001");
            Assert.Equal("Please specify a valid number range", browser.Text("m_txtError"));
            browser.Post("m_cmdOK", "m_txtFrom", "5001", "m_txtTo", "5003");
            Assert.EndsWith("/PrepareSubscriptionsForm.aspx", browser.Url.AbsolutePath);
            // Reloads the page until 5001 shows Subscribed, because its status does not appear at
            // once.
            Assert.Contains("<td>5001</td><td>Subscribed</td>", SiteFixture.Until(() => browser.Get("PrepareSubscriptionsForm.aspx"), html => html.Contains("Subscribed")));

            // enabled for multi-site, its PIN and comment edited
            browser.Post("m_DataGrid$ctl02$ctl00");
            // The post above selects the grid's second row, 5002; ctl02 is that row in the grid's
            // control names.
            browser.Post("m_cmdEnable");
            Assert.Contains("<td>5002</td><td>Enabled</td>", browser.Html);
            // The first post of the row's ctl01 opens it for editing; the second sends the edited
            // PIN and comment.
            browser.Post("m_DataGrid$ctl02$ctl01");
            browser.Post("m_DataGrid$ctl02$ctl01", "m_DataGrid$ctl02$editPIN", "4321", "m_DataGrid$ctl02$editComment", "desk");
            Assert.Contains("<td>5002</td><td>Enabled</td><td>4321</td><td>desk</td>", browser.Html);
            // 5002 is Enabled, so it can't be deleted; removing it makes it Free again and clears
            // its PIN.
            browser.Post("m_cmdDeleteNumber");
            Assert.Equal("Only Free numbers can be Deleted", browser.Text("m_lblStatus"));
            browser.Post("m_cmdRemove");
            Assert.Contains("<td>5002</td><td>Free</td><td></td>", browser.Html);

            // a free number renumbered, first to a number in use
            browser.Post("m_DataGrid$ctl03$ctl01");
            // ctl03 is the row of 5003, still Free; 5001 is taken, so the renumbering is refused.
            browser.Post("m_DataGrid$ctl03$ctl01", "m_DataGrid$ctl03$editNumber", "5001");
            Assert.Equal("Number already exists", browser.Text("m_lblStatus"));
            browser.Post("m_DataGrid$ctl03$ctl01", "m_DataGrid$ctl03$editNumber", "5009");
            Assert.Contains("<td>5009</td><td>Free</td>", browser.Html);
            // Selects the renumbered row so that only 5009 is deleted.
            browser.Post("m_DataGrid$ctl03$ctl00");
            browser.Post("m_cmdDeleteNumber");
            Assert.DoesNotContain("5009", browser.Html);

            // the subscribed one is exported for the target system
            Assert.Contains("<z:row DNR=\"5001\" IPUI=\"3015001A3B4C50\"", browser.Post("m_cmdExport"));
            // After the export, a new PARI is refused until the host preparation is cleared.
            browser.Get("PariForm.aspx");
            Assert.Equal("Please finish the current preparation, before entering a new PARI.", browser.Text("m_lblError"));

            browser.Get("PrepareSubscriptionsForm.aspx");
            browser.Post("m_cmdClearHost");
            Assert.EndsWith("/PariForm.aspx", browser.Url.AbsolutePath);
            // After clearing, the PARI field is an empty text input again.
            string pari = Regex.Match(browser.Html, "<input [^>]*id=\"m_txtPari\"[^>]*>").Value;
            Assert.Contains("text", pari);
            Assert.DoesNotContain("value=", pari);
        }
    }
}
