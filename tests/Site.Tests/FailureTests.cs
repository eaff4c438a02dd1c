using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Site.Tests
{
    [CollectionDefinition("site failures")]
    public class SiteFailuresCollection : ICollectionFixture<SiteFixture>
    {
    }

    /// <summary>The jobs of a site whose DDS stops or whose data dir is missing, on a site of their own.</summary>
    [Collection("site failures")]
    public class FailureTests
    {
        private readonly SiteFixture site;

        public FailureTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void HeaderShowsTheDdsFailureWhenTheDdsStops()
        {
            var browser = new Browser();
            Assert.Contains("Example DECT Manager  -  ", browser.Get("Header.aspx"));
            Process.GetProcessById(int.Parse(File.ReadAllText(Path.Combine(site.Root, "dds.pid")))).Kill();
            // no reply for 60 s after a request (the radios are asked every 30 s)
            Assert.Contains("DDS service is not running",
                SiteFixture.Until(() => browser.Get("Header.aspx"), html => html.Contains("DDS service"), 150));
        }

        [Fact]
        public void ErrorPageShowsTheMissingDataDirAndTheRestartStartsTheApplicationAgain()
        {
            // the site started again; the application starts at the first request, without its data dir
            site.Site("stop");
            Assert.Equal(0, site.Site("start", Path.Combine(site.Root, "dds.conf")));
            Directory.Move(site.DataDir, site.DataDir + ".away");
            var browser = new Browser();
            browser.Get("ErrorForm.aspx");
            Assert.Equal("No system defined yet!", browser.Text("ErrorLabel"));
            Assert.Equal("Please use the Dap Configurator to create a system.", browser.Text("HintLabel"));

            // the next session can't be made: the error page asks for a restart
            browser = new Browser();
            browser.Get("GetClientInfo.aspx");
            Assert.Equal("A fatal error occurred!", browser.Text("ErrorLabel"));
            Assert.Equal("Please restart the Dap Manager.", browser.Text("HintLabel"));
            // restarted while the data dir is still missing; with it back, the next request starts the application
            browser.Post("RestartButton");
            Directory.Move(site.DataDir + ".away", site.DataDir);
            Assert.Contains("Example DECT Manager  -  ",
                SiteFixture.Until(() => new Browser().Get("Header.aspx"), html => html.Contains("Example DECT Manager")));
        }
    }
}
