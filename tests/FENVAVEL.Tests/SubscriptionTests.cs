using System;
using System.Data;
using System.IO;
using System.Resources;
using Xunit;

namespace FENVAVEL.Tests
{
    /// <summary>
    /// The subscription jobs of the subscriptions page, through SubscriptionManagement as each
    /// session holds it. Numbers are added as the page adds them (AllocateRange, then Refresh).
    /// </summary>
    [Collection("web app")]
    public class SubscriptionTests
    {
        private readonly SubscriptionManagement sm = new SubscriptionManagement();
        private readonly ResourceManager texts = new ResourceManager("FENVAVEL.General", typeof(Global).Assembly);
        private readonly WebAppFixture app;

        public SubscriptionTests(WebAppFixture app)
        {
            this.app = app;
        }

        /// <summary>A number the DDS holds a handset for, added to the list and refreshed from the DDS.</summary>
        private Subscription Subscribed(string number)
        {
            sm.AllocateRange(number, number);
            sm.Refresh();
            return WebAppFixture.Until(() => sm.GetSubscription(number), subscription => subscription.IsSubscribed());
        }

        [Fact]
        public void RefreshTakesTheHandsetFromTheDds()
        {
            Subscription handset = Subscribed("2001");
            WebAppFixture.Until(() => handset.GetPpModelID(), model => model != "0");   // taken from the handset's statistics

            Assert.Equal(new object[] { "001", "[Alice]", "0123456789ABCDEF0123456789ABCDEF", "1f2c3a40", "415240", Subscription.APStatus.PRESENT },
                new object[] { handset.GetSubsRPN(), handset.GetPpName(), handset.GetUak(), handset.GetPark(), handset.GetPpModelID(), handset.GetAPStatus() });
        }

        /// <summary>
        /// With PBX type 2 the licence check refuses the enable; behind it, the allocation and the
        /// enable it would send bring the number to Enabled, whose PIN can then be changed before
        /// it is removed.
        /// </summary>
        [Fact]
        public void EnableIsLicenceCheckedAndTheStepsBehindItRun()
        {
            sm.AllocateRange("3001", "3001");
            Subscription number = sm.GetSubscription("3001");
            Assert.False(sm.Enable("3001"));
            Assert.Equal("Invalid Licence information", WebAppFixture.Status(sm, texts));
            Assert.True(number.IsFree());

            number.Allocate(null, false);
            Assert.True(WebAppFixture.Until(() => number.IsAllocated(), allocated => allocated));
            number.Enable(null);
            Assert.True(WebAppFixture.Until(() => number.IsEnabled(), enabled => enabled));

            Assert.True(sm.Update("3001", "3001", "desk", string.Empty, string.Empty, number.GetPIN(), "4321"));
            Assert.Equal("4321", number.GetPIN());

            Assert.True(sm.Remove("3001"));
            Assert.Equal(string.Empty, number.GetPIN());
        }

        [Fact]
        public void DisableFreesTheHandset()
        {
            Subscribed("2003");
            Assert.True(sm.Disable("2003"));
            Assert.True(sm.GetSubscription("2003").IsFree());
        }

        [Fact]
        public void MovingAHandsetChangesItsRpn()
        {
            Subscription handset = Subscribed("2002");
            Assert.True(sm.Update("2002", "2002", handset.GetPpName(), "001", "002", handset.GetPIN(), handset.GetPIN()));
            Assert.Equal("002", handset.GetSubsRPN());
        }

        /// <summary>
        /// Behind the licence gate of the subscriptions page: its list filtered by number as the
        /// page filters its view, a free number renamed with a comment and then deleted.
        /// </summary>
        [Fact]
        public void ListIsFilteredAndAFreeNumberRenamedAndDeleted()
        {
            sm.AllocateRange("4001", "4012");
            var view = new DataView(Data.Instance().GetSubscriptions());
            view.RowFilter = "DectSystemID = '1' AND " + SubscriptionManagement.GetSubscriptionViewFilter("4001", "4005", 0);
            Assert.Equal(5, view.Count);
            view.RowFilter = "DectSystemID = '1' AND " + SubscriptionManagement.GetSubscriptionViewFilter("401", string.Empty, 1);
            Assert.Equal(3, view.Count);
            var ex = Assert.Throws<ArgumentException>(() => SubscriptionManagement.GetSubscriptionViewFilter("4005", "4001", 0));
            Assert.Equal("Please specify a valid number range", ex.Message);

            Assert.True(sm.Update("4012", "4099", "desk", string.Empty, string.Empty, string.Empty, string.Empty));
            Assert.Equal("desk", sm.GetSubscription("4099").GetPpName());
            Assert.True(sm.DeleteNumber("4099", true));
            Assert.Null(sm.GetSubscription("4099"));
        }

        [Fact]
        public void DeletingANumberInUseIsRefused()
        {
            Subscribed("2001");
            Assert.False(sm.DeleteNumber("2001", true));
            Assert.Equal("Only Free numbers can be Deleted", WebAppFixture.Status(sm, texts));
            Assert.NotNull(sm.GetSubscription("2001"));
        }

        /// <summary>
        /// An exported handset, removed from the DDS, is read back from the file; taking it in is
        /// licence checked, and behind the check it is allocated and copied to the DDS as imported.
        /// </summary>
        [Fact]
        public void ExportedHandsetsImportBackBehindTheLicenceCheck()
        {
            string file = Path.Combine(app.Root, "export.xml");
            Subscription handset = Subscribed("2004");
            string uak = handset.GetUak();
            sm.SetExportSubscriptions(new[] { "2004" });
            sm.ExportSubsFile(file, true);
            Assert.True(WebAppFixture.Until(() => handset.IsFree(), free => free));

            var ex = Assert.Throws<ArgumentException>(() => sm.ImportFile(file));
            Assert.Equal("All available licences are already occupied", ex.Message);
            Assert.Equal(Subscription.Status.SUBSCRIBED_BY_IMPORT, handset.GetRequiredStatus());

            handset.AllocateImportedSubscription(null);
            Assert.True(WebAppFixture.Until(() => handset.IsAllocated(), allocated => allocated));
            handset.Copy(null);
            Assert.True(WebAppFixture.Until(() => handset.IsSubscribed(), subscribed => subscribed));
            Assert.Equal(uak, handset.GetUak());
        }
    }
}
