using System;
using System.IO;
using Xunit;

namespace FENVAVEL.Tests
{
    [Collection("web app")]
    public class DataSetTests
    {
        public DataSetTests(WebAppFixture app)
        {
        }

        /// <summary>
        /// The web app's data saved to FENVAVELData.xml by Data.Save and read back as Data.Load reads
        /// it: rows, their parent system and typed values come back.
        /// </summary>
        [Fact]
        public void DataSavedToFenvavelDataXmlLoadsBack()
        {
            DectDataSet data = Data.Instance().GetDataSet();
            DectDataSet.DectSystemRow system = data.DectSystem.FindByDectSystemID(1);
            data.Subscription.AddSubscriptionRow("1001", 0, String.Empty, String.Empty, system, 1, String.Empty, String.Empty,
                String.Empty, 2, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, 0, 0xff, 0, 0, 0, 0, 0,
                DateTime.MinValue, new DateTime(2024, 5, 6, 7, 8, 9), false);
            data.Subscription.FindByNumber("1001").Comment = "front desk";
            Assert.True(Data.Instance().Save());

            // read back as Data.Load reads it (Load on the running app would race its other threads' saves)
            data = new DectDataSet();
            data.ReadXml(Path.Combine(Data.Instance().GetDataDir(), Data.FileFenvavelData));

            system = data.DectSystem.FindByDectSystemID(1);
            Assert.Equal("127.0.0.1", system.IPAddress);
            DectDataSet.SubscriptionRow subscription = data.Subscription.FindByNumber("1001");
            Assert.Same(system, subscription.DectSystemRow);
            Assert.Equal("front desk", subscription.Comment);
            Assert.Equal(DateTime.MinValue, subscription.FWULastCommunicationTime);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), subscription.FWULastRetryTime);
            Assert.Equal(6, data.NofChannels.Count);
        }
    }
}
