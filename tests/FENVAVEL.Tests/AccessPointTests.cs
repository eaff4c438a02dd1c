using System;
using System.Resources;
using Xunit;

namespace FENVAVEL.Tests
{
    /// <summary>
    /// The access point jobs of the radios page, through RadioManagement as each session holds it.
    /// </summary>
    [Collection("web app")]
    public class AccessPointTests
    {
        private readonly RadioManagement rm = new RadioManagement();
        private readonly ResourceManager texts = new ResourceManager("FENVAVEL.General", typeof(Global).Assembly);

        public AccessPointTests(WebAppFixture app)
        {
        }

        /// <summary>The radio once the board poll has added it and its line part has been read.</summary>
        private static Radio Polled(int rpn)
        {
            return WebAppFixture.Until(() => RadioCollection.Instance().GetRadio(rpn),
                radio => radio != null && radio.GetNofChannels() > 0);
        }

        [Fact]
        public void ChangingTheRpnRenumbersTheAccessPoint()
        {
            Polled(3);
            Assert.True(rm.Update(3, 5, "lobby", 4));

            // Update returns once the row holds the new RPN; the table's key index follows on the
            // protocol thread that set it.
            Assert.Null(WebAppFixture.Until(() => RadioCollection.Instance().GetRadio(3), radio => radio == null));
            Assert.Equal("lobby", RadioCollection.Instance().GetRadio(5).Comment);
        }

        /// <summary>
        /// PBX type 2 requires a licence, which the licence check refuses; a change of the number
        /// of channels asked for behind that check is stored once the DDS has made it.
        /// </summary>
        [Fact]
        public void TheNumberOfChannelsIsLicenceChecked()
        {
            Radio radio = Polled(2);
            Assert.False(rm.Update(2, 2, string.Empty, 8));
            Assert.Equal("Invalid Licence information", WebAppFixture.Status(rm, texts));
            Assert.Equal(4, radio.GetNofChannels());

            radio.ChangeNofChannels(null, 8);
            Assert.Equal(8, WebAppFixture.Until(() => radio.GetNofChannels(), channels => channels == 8));
        }

        [Fact]
        public void RebootingOneOrAllReportsTheResult()
        {
            Polled(1);
            Assert.True(rm.Reboot(1));
            Assert.Equal("Rebooting 001 Succeeded",
                WebAppFixture.Until(() => WebAppFixture.Status(rm, texts), text => !text.EndsWith("...")));

            rm.RebootAllBranchOfficeDAPs = true;   // as the page sets it for its Reboot all
            rm.RebootAll();
            Assert.Equal("Rebooting all Succeeded",
                WebAppFixture.Until(() => WebAppFixture.Status(rm, texts), text => !text.EndsWith("...")));
        }

        [Fact]
        public void RemovingAnAccessPointDropsItsRow()
        {
            Polled(4);
            Assert.True(rm.Remove(4));
            Assert.Null(RadioCollection.Instance().GetRadio(4));
        }

        /// <summary>The running mode of the DDS allows importing RPNs: a running radio not yet administered is taken in.</summary>
        [Fact]
        public void ImportingRpnsTakesInTheRunningAccessPoints()
        {
            Polled(7);   // the last radio of the poll: the board's reply has been dealt with
            rm.ImportRPNs();
            Assert.Equal("Importing the RPNs Succeeded",
                WebAppFixture.Until(() => WebAppFixture.Status(rm, texts), text => !text.EndsWith("...")));
            Assert.NotNull(WebAppFixture.Until(() => RadioCollection.Instance().GetRadio(0x1a), radio => radio != null && radio.GetStatus()));
        }
    }
}
