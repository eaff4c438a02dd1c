using System;
using Xunit;

namespace FENVAVEL.Tests
{
    [Collection("web app")]
    public class DectManagementTests
    {
        private readonly DectManagement dm = new DectManagement(false);

        public DectManagementTests(WebAppFixture app)
        {
            dm.CheckSystemType();
            WebAppFixture.Until(() => Data.Instance().LicenseRequired && dm.GetPBXType() == 2, done => done);
        }

        [Fact]
        public void AKeyForTheLicenceRequiredPbxTypeIsRefused()
        {
            Assert.Equal(2, dm.GetPBXType());
            Assert.True(Data.Instance().LicenseRequired);

            var ex = Assert.Throws<ArgumentException>(() => dm.UpdateNumLicences(dm.GetPBXType(), 50, 0, 0, 0, "0123456789abcdef0123"));
            Assert.Equal("Invalid Licence information", ex.Message);
            Assert.Throws<ArgumentException>(() => dm.UpdateNumMultiSiteLicences(20, "0123456789abcdef0123"));
            Assert.NotEqual("0123456789abcdef0123", dm.GetLicenceString());
            Assert.Equal(string.Empty, dm.GetMultiSiteLicenceString());
            Assert.False(dm.CheckLicence());
        }

        [Fact]
        public void PariAndSariOfTheHostAndThePreparedSystem()
        {
            Assert.Equal(WebAppFixture.Pari, dm.GetPari(Subscription.CalcRegion.RFPI));
            Assert.Equal(WebAppFixture.Pari.ToString("X8"), dm.GetPark(1));

            dm.AddPrepareSystem();
            dm.SetPari(0x2A3B4C50, Subscription.CalcRegion.AUTONOMOUS);
            dm.SetSari(0x2A3B4C51, Subscription.CalcRegion.AUTONOMOUS);
            Assert.Equal(0x2A3B4C50u, dm.GetPari(2));
            Assert.Equal(0x2A3B4C51u, dm.GetSari(2));
            Assert.Equal(WebAppFixture.Pari, dm.GetPari(1));

            dm.ResetPari(2);
            dm.SetSari(uint.MaxValue, 2);
            Assert.Equal(0u, dm.GetPari(2));
            Assert.Equal(uint.MaxValue, dm.GetSari(2));
        }
    }
}
