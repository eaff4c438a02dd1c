using System;
using System.Resources;
using FENVAVEL;
using Xunit;

namespace FENVAVEL.Tests
{
    public class ResourceTests
    {
        // Loaded as Global.asax.cs loads it for each session.
        private readonly ResourceManager rm = new ResourceManager("FENVAVEL.General", typeof(FENVAVEL.Global).Assembly);

        [Fact]
        public void PageLabelsFormatStringsAndHintsResolve()
        {
            Assert.Equal("Subscriptions", rm.GetString("Subscriptions"));
            // MainMenuForm and SubscriptionsForm format the looked-up text.
            Assert.Equal("Access Points (3/8)", General.Format(rm.GetString("Access Points ({0}/{1})"), 3, 8));
            Assert.Equal("Park : 1F", string.Format(rm.GetString("Park : {0}"), "1F"));
            // A missing key would come back unformatted from Translate.
            Assert.Equal("3 Subscriptions Selected", Translation.Translate(rm, "{0} Subscriptions Selected", 3));
            // The Pack Up & Go pages list these ids as help steps: real text, not the id.
            foreach (string hint in new[] { "PrepHintPari", "PrepHintPariSari", "PrepHintAddRange", "PrepHintSub", "PrepHintExport", "PrepHintImport" })
            {
                string text = rm.GetString(hint);
                Assert.False(string.IsNullOrEmpty(text) || text == hint, hint);
            }
        }

        [Fact]
        public void EveryStatusTextTheGridShowsResolves()
        {
            foreach (Subscription.Status status in Enum.GetValues(typeof(Subscription.Status)))
                Assert.NotNull(rm.GetString(Subscription.GetStatusText(status)));
            foreach (Subscription.APStatus status in Enum.GetValues(typeof(Subscription.APStatus)))
                Assert.NotNull(rm.GetString(Subscription.GetAPStatusText(status)));
            foreach (Subscription.REGStatus status in Enum.GetValues(typeof(Subscription.REGStatus)))
                Assert.NotNull(rm.GetString(Subscription.GetREGStatusText(status)));
            // RadioManagement sets this key with parameters; the page shows it translated.
            Assert.Equal("Rebooting 01A...", Translation.Translate(rm, "Rebooting {0}...", "01A"));
        }
    }
}
