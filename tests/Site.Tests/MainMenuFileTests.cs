/*
 * Drives the site's main menu through a fresh Browser per request and checks the files it returns
 * or sends. Backup and archive downloads are recognised by the zip signature at the start of the
 * body. Mailed archives are read back from the fixture's mail sink, and skipped addresses are read
 * from the site's log. Tests that add data files delete them in finally, because all tests in the
 * "site" collection share one running site and its data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Site.Tests
{
    /// <summary>
    /// The files of the main menu: the backup, the diagnostic archive downloaded or mailed (split and encrypted above
    /// the size set) as the archive dialog returns its choice, the history and the multicast ping errors.
    /// </summary>
    [Collection("site")]
    public class MainMenuFileTests
    {
        /// <summary>
        /// One fixture instance, and so one running site, is shared by every test in the "site"
        /// collection.
        /// </summary>
        private readonly SiteFixture site;

        public MainMenuFileTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// The log sits under Root because the fixture points DIAGNET_LOG_DIR at Root/log when it
        /// starts the site.
        /// </summary>
        private string Log => File.ReadAllText(Path.Combine(site.Root, "log", "DAP Controller", "DECT Manager.log"));

        /// <summary>Get Archive with what the dialog returns: its choice and the mail address.</summary>
        private static string GetArchive(string choice, string mailTo = "")
        {
            var browser = new Browser();
            browser.Get("MainMenuForm.aspx");
            // The main menu is loaded first so that Post can send back that page's form fields
            // along with the two hidden fields the dialog fills.
            return browser.Post("m_cmdGetArchive", "m_txtHiddenGetArchive", choice, "m_txtHiddenEmailTo", mailTo);
        }

        [Fact]
        public void BackupIsDownloaded()
        {
            var browser = new Browser();
            browser.Get("MainMenuForm.aspx");
            string zip = browser.Post("m_cmdBackup");
            Assert.StartsWith("PK\u0003\u0004", zip);
            Assert.Contains("dapcfg.txt", zip);
        }

        [Fact]
        public void ArchiveIsDownloadedOrMailed()
        {
            var browser = new Browser();
            browser.Get("GetArchive.aspx");
            Assert.Equal("Send by e-mail to", Regex.Match(browser.Html, "for=\"chkSendEmail\">([^<]*)<").Groups[1].Value);
            Assert.Contains("value=\"admin@dap-manager.test\"", browser.Html);
            // Enter in the address box posts the dialog back: it keeps the address typed
            browser.Post("", "chkSendEmail", "on", "txtAddressEmailTo", "other@dap-manager.test");
            Assert.Contains("value=\"other@dap-manager.test\"", browser.Html);
            Assert.Contains(">Send by e-mail to<", browser.Html);

            string zip = GetArchive("1");
            Assert.StartsWith("PK\u0003\u0004", zip);
            // The body holds only the archive, with no page markup after it.
            Assert.DoesNotContain("</form>", zip, StringComparison.OrdinalIgnoreCase);
            // "nobody" has no domain: the site logs it as skipped and still mails to the valid
            // address.
            GetArchive("1", "admin@dap-manager.test; nobody");
            Assert.Contains(site.Mails(), mail => Regex.IsMatch(mail, "^Subject: Archive SYS1$", RegexOptions.Multiline) &&
                Regex.IsMatch(mail, "filename=Archive_SYS1_[0-9_]+\\.zip"));
            Assert.Contains("The following email address(es) are skipped. Please verify the email address(es): nobody", Log);
        }

        [Fact]
        public void ArchiveOverTheSizeSetIsMailedSplitAndEncrypted()
        {
            string large = Path.Combine(site.DataDir, "large.dat");
            var random = new Random();
            // Random bytes do not compress, so 1,500,000 of them keep the archive above the 1 MB
            // split size the fixture sets, which gives two parts.
            var bytes = new byte[1500000];
            random.NextBytes(bytes);
            File.WriteAllBytes(large, bytes);
            try
            {
                GetArchive("1", "admin@dap-manager.test");
                // Only part mails are counted, so whole-archive mails from other tests do not
                // change the count.
                string[] parts = site.Mails().Where(mail => mail.Contains("Subject: Archive SYS1 - Part ")).ToArray();
                Assert.Equal(2, parts.Length);
                Assert.Contains(parts, mail => mail.Contains("Part 2 of 2") && Regex.IsMatch(mail, "filename=Archive_SYS1_[0-9_]+\\.zip\\.enc\\.002"));

                // the performance manager's split archive: a page that lists the parts
                var browser = new Browser();
                browser.Get("PerfFormManager.aspx");
                Assert.Contains("window.open('Temp/download.html'", browser.Post("m_SplittedArchive"));
                string list = browser.Get("Temp/download.html");
                Assert.Contains("Archive is splitted into 2 files:", list);
                // The href is relative, and after the previous Get, Url is Temp/download.html, so
                // the part resolves inside Temp.
                string part = Regex.Match(list, "href=\"(Archive_[^\"]+\\.002)\"").Groups[1].Value;
                Assert.NotEmpty(part);
                Assert.NotEmpty(browser.Get(part));
            }
            finally
            {
                File.Delete(large);
            }
        }

        [Fact]
        public void MissingNightlyArchiveIsReported()
        {
            // A fresh data folder has no nightly archive, so choice "2" answers with an alert
            // script.
            Assert.Contains("alert('The nightly generated archive file does not exist!')", GetArchive("2"));
        }

        [Fact]
        public void HistoryAndPingErrorsAreShown()
        {
            File.WriteAllText(Path.Combine(site.DataDir, "radio-activity.log"), "RPN 004 down\n");
            Assert.Equal("RPN 004 down\n", new Browser().Get("HistoryForm.aspx"));

            string pingErrors = Path.Combine(site.DataDir, "ping_errors_2.txt");
            File.WriteAllLines(pingErrors, new[] { "192.168.10.0/24", "no multicast from RPN 003" });
            try
            {
                // The page may show a new ping error file only after a while, so Until rereads it
                // each second for up to 20 seconds.
                string shown = SiteFixture.Until(() => new Browser().Get("ShowFileForm.aspx?pingerror"), text => text.Contains("RPN 003"));
                // Each line of the file is shown under its own label: the first line as the
                // subnet, the second as the details.
                Assert.Contains("Subnet    : 192.168.10.0/24\nDetails   : no multicast from RPN 003", shown);
            }
            finally
            {
                File.Delete(pingErrors);
            }
        }
    }
}
