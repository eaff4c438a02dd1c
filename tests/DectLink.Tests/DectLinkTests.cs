using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using FENVAVEL;
using Xunit;

namespace DectLink.Tests
{
    /// <summary>
    /// What the web app's core jobs (tests/FENVAVEL.Tests) don't reach of the protocol layer and
    /// the native stand-ins: the parameter deviation list of Protocol's ProtocolMessage and
    /// ResponseData against the DDS stand-in, and the ini file calls of KERNEL32.
    /// </summary>
    public class DectLinkTests : IClassFixture<DectSystemFixture>
    {
        private readonly DectSystemFixture m_Dect;

        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringA", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileString(string sectionName, string keyName, string defaultValue,
            StringBuilder buffer, int bufferSize, string fileName);

        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringA", CharSet = CharSet.Ansi)]
        private static extern int WritePrivateProfileString(string sectionName, string keyName, string keyValue, string fileName);

        public DectLinkTests(DectSystemFixture dect)
        {
            m_Dect = dect;
        }

        /// <summary>
        /// The list DectSystem writes back once a licence key has been stored (behind the licence
        /// check, which no job here passes): the DDS keeps it and reports its counts.
        /// </summary>
        [Fact]
        public void TheParameterDeviationListIsStoredAndReadBack()
        {
            ResponseData system = m_Dect.Ask(m => m.RetrieveCnfSysData());
            Assert.Equal(100, system.GetNumLics(56, 57));

            ResponseData.ParamDevList list = system.GetParameterDeviationList();
            list.val[Array.IndexOf(list.index, (byte)57)] = 120;
            Assert.Equal(Result.Values.OK, m_Dect.Ask(m => m.StoreParameterDeviationList(list)).GetResult());
            Assert.Equal(120, m_Dect.Ask(m => m.RetrieveCnfSysData()).GetNumLics(56, 57));
        }

        [Fact]
        public void IniFileKeysAreReadAndWrittenThroughKernel32()
        {
            string file = Path.Combine(m_Dect.DataDir, "dc_config.ini");
            File.WriteAllText(file, "; settings\n[OEM]\nPRODUCTNAME = IP DECT\n");
            var buffer = new StringBuilder(1000);

            Assert.Equal(7, GetPrivateProfileString("oem", "productname", "none", buffer, 1000, file));
            Assert.Equal("IP DECT", buffer.ToString());
            Assert.Equal(4, GetPrivateProfileString("OEM", "NAME", "none", buffer, 1000, file));
            Assert.NotEqual(0, WritePrivateProfileString("OEM", "NAME", "Zentevik", file));
            Assert.NotEqual(0, WritePrivateProfileString("OEM", "PRODUCTNAME", null, file));
            Assert.Equal("; settings\n[OEM]\nNAME=Zentevik\n", File.ReadAllText(file));
        }
    }
}
