using System;
using Xunit;

namespace FENVAVEL.Tests
{
    [Collection("web app")]
    public class StartTests
    {
        private readonly WebAppFixture app;

        public StartTests(WebAppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Application_Start reads dapcfg.txt into the host system, opens the protocol and polls the
        /// board: each administered radio gets a row, filled from its line part.
        /// </summary>
        [Fact]
        public void TheBoardPollFillsTheRadioRows()
        {
            DectDataSet.DectSystemRow system = Data.Instance().GetDectSystems().FindByDectSystemID(1);
            Assert.Equal("127.0.0.1", system.IPAddress);

            DectDataSet.RadioRow radio = WebAppFixture.Until(() => Data.Instance().GetRadios().FindByRPN(1),
                row => row != null && !row.IsNofHandsetsNull());
            Assert.Equal(new object[] { "127.0.0.11", "02:00:00:00:00:01", "4900B1A5", 4, 2, true, true },
                new object[] { radio.IPAddress, radio.MACAddress, radio.PackageID, radio.NofChannels, radio.NofHandsets,
                               radio.RequiredStatus, radio.Status });
            Assert.False(Data.Instance().GetRadios().FindByRPN(7).Status);
        }

        /// <summary>
        /// A minute without an answer to the requests sent to a stopped DDS marks it as not
        /// running, until it answers again.
        /// </summary>
        [Fact]
        public void AStoppedDdsIsDetectedUntilItAnswersAgain()
        {
            app.StopDds();
            try
            {
                RadioCollection.Instance().Refresh();
                Assert.False(WebAppFixture.Until(() => Protocol.Instance().DDSIsRunning, running => !running, 90));
            }
            finally
            {
                app.StartDds();
            }
            RadioCollection.Instance().Refresh();
            Assert.True(WebAppFixture.Until(() => Protocol.Instance().DDSIsRunning, running => running));
        }
    }
}
