using System;
using System.IO;
using Xunit;

namespace FENVAVEL.Tests
{
    public class DataSetTests
    {
        /// <summary>
        /// FENVAVELData.xml written and read back with the calls Data.Save (WriteXml) and Data.Load
        /// (Clear, ReadXml) make: rows, their parent system and typed values come back.
        /// </summary>
        [Fact]
        public void DectDataSetRoundTripsThroughFenvavelDataXml()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Data.FileFenvavelData);
            DectDataSet saved = new DectDataSet();
            DectDataSet.DectSystemRow system = saved.DectSystem.AddDectSystemRow(0x80001234, 0x1F2, "10.0.0.1", 1, "key",
                5004, 100, 4, 0x80001234, 1, 0, 2, String.Empty, 0, 0, 3, 2, true);
            saved.Radio.AddRadioRow(0x1A, true, "10.0.0.20", "00:13:D1:00:00:1A", "49000000", 0x1A, true, system, "hall", 6, 0, String.Empty);
            saved.Subscription.AddSubscriptionRow("1001", 0, String.Empty, String.Empty, system, 1, String.Empty, String.Empty,
                String.Empty, 2, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, 0, 0xff, 0, 0, 0, 0, 0,
                DateTime.MinValue, new DateTime(2024, 5, 6, 7, 8, 9), false);
            try
            {
                saved.WriteXml(file);
                DectDataSet loaded = new DectDataSet();
                loaded.Clear();
                loaded.ReadXml(file);

                DectDataSet.DectSystemRow loadedSystem = loaded.DectSystem.FindByDectSystemID(1);
                Assert.Equal(0x80001234u, loadedSystem.PARI);
                Assert.Equal(2, loadedSystem.PBXType);
                Assert.True(loadedSystem.DualBand);
                Assert.False(loadedSystem.IsMultiSiteLicenceStringNull());

                DectDataSet.RadioRow radio = Assert.Single(loadedSystem.GetRadioRows());
                Assert.Same(radio, loaded.Radio.FindByRPN(0x1A));
                Assert.Equal(6, radio.NofChannels);
                Assert.True(radio.Status);

                DectDataSet.SubscriptionRow subscription = loaded.Subscription.FindByNumber("1001");
                Assert.Same(loadedSystem, subscription.DectSystemRow);
                Assert.Equal(1, subscription.Status);
                Assert.Equal(2, subscription.RequiredStatus);
                Assert.Equal(0xff, subscription.REGStatus);
                Assert.Equal(DateTime.MinValue, subscription.FWULastCommunicationTime);
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), subscription.FWULastRetryTime);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
