using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using FENVAVEL;
using Xunit;

namespace DectLink.Tests
{
    /// <summary>
    /// The web app's requests through 012's ProtocolMessage and ResponseData, answered by the DDS
    /// stand-in, as RadioCollection, Radio, Subscription, DectSystem and the performance classes
    /// send and read them.
    /// </summary>
    public class DectLinkTests : IClassFixture<DectSystemFixture>
    {
        private const int CONC_DAS_SYSTEM_TYPE = 5;
        private readonly DectSystemFixture m_Dect;

        [DllImport("ipdcmip.dll")]
        private static extern int CheckNewLicenceFull(uint pari, ushort pbxType, uint num, ushort numG729Lics,
            ushort num2ChannelUpgrades, ushort numBranchOfficeDAPs, string licString);

        [DllImport("ipdcmip.dll")]
        private static extern int GetPark(uint pari, byte[] park);

        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringA", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileString(string sectionName, string keyName, string defaultValue,
            StringBuilder buffer, int bufferSize, string fileName);

        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringA", CharSet = CharSet.Ansi)]
        private static extern int WritePrivateProfileString(string sectionName, string keyName, string keyValue, string fileName);

        public DectLinkTests(DectSystemFixture dect)
        {
            m_Dect = dect;
        }

        [Fact]
        public void BoardAndLinePartsShowTheRadiosAndFollowTheirChanges()
        {
            ResponseData board = m_Dect.Ask(m => m.GetBoard());
            Assert.Equal(Result.Values.OK, board.GetResult());
            Assert.Equal(new[] { false, true, true, true }, board.GetRequiredStatusMap().Cast<bool>().Take(4));
            Assert.Equal(new[] { false, true, true, false }, board.GetActualStatusMap().Cast<bool>().Take(4));

            ResponseData radio = m_Dect.Ask(m => m.GetRadio(1));
            Assert.Equal(new object[] { "127.0.0.11", "02:00:00:00:00:01", "4900B1A5", (byte)4, (byte)1 },
                new object[] { radio.GetIPAddress(), radio.GetMACAddress(), radio.GetRadioPackageId(),
                               radio.GetRadioLinePartChannels(), radio.GetRadioSubscriptions() });

            Assert.Equal(Result.Values.OK, m_Dect.Ask(m => m.ChangeRPN(7, 8)).GetResult());
            Assert.Equal(Result.Values.FAILED, m_Dect.Ask(m => m.ChangeRPN(8, 2)).GetResult());
            Assert.Equal(Result.Values.FAILED, m_Dect.Ask(m => m.ChangeNofChannels(8, 13)).GetResult());
            Assert.Equal(Result.Values.OK, m_Dect.Ask(m => m.ChangeNofChannels(8, 2)).GetResult());
            Assert.Equal(Result.Values.OK, m_Dect.Ask(m => m.RebootRadio(8)).GetResult());
            Assert.Equal((byte)2, m_Dect.Ask(m => m.GetRadio(8)).GetRadioLinePartChannels());
            Assert.Equal(Result.Values.OK, m_Dect.Ask(m => m.RemoveRadio(8)).GetResult());
            Assert.Equal(Result.Values.FAILED, m_Dect.Ask(m => m.GetRadio(8)).GetResult());
        }

        [Fact]
        public void SystemDataRequiresALicenceAndTheLicenceCheckRefuses()
        {
            ResponseData system = m_Dect.Ask(m => m.RetrieveCnfSysData());
            Assert.Equal(Result.Values.OK, system.GetResult());
            Assert.Equal(DectSystemFixture.Pari, system.GetPari());
            Assert.Equal(2, system.GetPABXType());
            Assert.Equal(0x20, system.RunningMode() & 0x20);
            Assert.Equal(100, system.GetNumLics(56, 57));
            Assert.Equal(0, CheckNewLicenceFull(system.GetPari(), 2, 100, 0, 0, 0, "0123456789abcdef"));

            byte[] park = new byte[100];
            GetPark(system.GetPari(), park);
            Assert.Equal("1F2C3A40", Encoding.ASCII.GetString(park).TrimEnd('\0'));

            ResponseData.ParamDevList list = system.GetParameterDeviationList();
            list.val[Array.IndexOf(list.index, (byte)57)] = 120;
            Assert.Equal(Result.Values.OK, m_Dect.Ask(m => m.StoreParameterDeviationList(list)).GetResult());
            Assert.Equal(120, m_Dect.Ask(m => m.RetrieveCnfSysData()).GetNumLics(56, 57));
        }

        [Fact]
        public void SubscriptionGoesThroughAllocateEnableAndDisable()
        {
            const string number = "30010001";
            byte li;
            byte[] ipui = GeneralFunctions.CalcIPUI(number, DectSystemFixture.Pari, out li);
            byte[] park = GeneralFunctions.HexStringToBytes(Convert.ToString(DectSystemFixture.Pari, 16));

            Assert.Equal(ResponseData.SUBSCRIPTION_STATUS.SUBSCR_DISABLED, m_Dect.Ask(m => m.GetSubscription(number)).GetSubscriptionStatus());
            Assert.Equal(Result.Values.FAILED, m_Dect.Ask(m => m.EnableSubscription(number, "1234", park)).GetResult());
            Assert.Equal(Result.Values.OK, m_Dect.Ask(m => m.AllocateSubscription(number, li, ipui)).GetResult());
            Assert.Equal(Result.Values.FAILED, m_Dect.Ask(m => m.AllocateSubscription(number, li, ipui)).GetResult());

            ResponseData allocated = m_Dect.Ask(m => m.GetSubscription(number));
            Assert.Equal(ResponseData.SUBSCRIPTION_STATUS.SUBSCR_ALLOCATED, allocated.GetSubscriptionStatus());
            Assert.Equal(number, allocated.GetSubscriptionDnr());
            Assert.Equal(GeneralFunctions.CalcIPUI(number, DectSystemFixture.Pari), allocated.GetSubscriptionIpui().ToUpper());

            Assert.Equal(Result.Values.OK, m_Dect.Ask(m => m.EnableSubscription(number, "1234", park)).GetResult());
            ResponseData enabled = m_Dect.Ask(m => m.GetSubscription(number));
            Assert.Equal(ResponseData.SUBSCRIPTION_STATUS.SUBSCR_ENABLED, enabled.GetSubscriptionStatus());
            Assert.Equal("1F2C3A40", enabled.GetSubscriptionPark());
            Assert.Equal(Result.Values.OK, m_Dect.Ask(m => m.ChangePIN(number, "4321", park, 3)).GetResult());

            Assert.Equal(Result.Values.OK, m_Dect.Ask(m => m.DisableSubscription(number)).GetResult());
            Assert.Equal(ResponseData.SUBSCRIPTION_STATUS.SUBSCR_DISABLED, m_Dect.Ask(m => m.GetSubscription(number)).GetSubscriptionStatus());
            Assert.Equal(Result.Values.FAILED, m_Dect.Ask(m => m.ChangePIN(number, "4321", park, 1)).GetResult());
            Assert.Equal(Result.Values.OK, m_Dect.Ask(m => m.RemoveSubscription(number)).GetResult());
        }

        [Fact]
        public void SubscribedHandsetMovesToAnotherRadio()
        {
            ResponseData handset = m_Dect.Ask(m => m.GetSubscription("2002"));
            Assert.Equal(ResponseData.SUBSCRIPTION_STATUS.SUBSCR_SUBSCRIBED, handset.GetSubscriptionStatus());
            Assert.Equal("[Bob]", handset.GetSubscriptionPpName());
            Assert.Equal(0x10002u, handset.GetSubscriptionTpui());

            Assert.Equal(Result.Values.FAILED, m_Dect.Ask(m => m.ChangeSubsRPN("2002", "1FF")).GetResult());
            Assert.Equal(Result.Values.OK, m_Dect.Ask(m => m.ChangeSubsRPN("2002", "3")).GetResult());
            Assert.Equal(0x10003u, m_Dect.Ask(m => m.GetSubscription("2002")).GetSubscriptionTpui());
        }

        [Fact]
        public void TermStatisticsWalkEveryHandsetUpTo0xFFFD()
        {
            byte length;
            uint[] counters = m_Dect.Ask(m => m.GetSubcriptionTermStatData("2001")).GetTermStatCounters(out length);
            Assert.Equal(30, length);
            Assert.Equal(new uint[] { 1, 1, 0, 415240 }, new[] { counters[23], counters[25], counters[26], counters[27] });

            var numbers = new System.Collections.Generic.List<string>();
            ResponseData stat = m_Dect.Ask(m => m.GetFirstTermStatData());
            while (stat.GetResult() == Result.Values.OK)
            {
                ushort objectId = stat.GetTermStatObjectId();
                numbers.Add(m_Dect.Ask(m => m.GetSubscriptionByObjectId(objectId)).GetSubscriptionDnr());
                stat = m_Dect.Ask(m => m.GetNextTermStatData(objectId));
            }
            Assert.Equal(Result.Values.OUT_OF_RANGE, stat.GetResult());
            Assert.Equal(0xFFFD, stat.GetTermStatObjectId());
            Assert.Equal(new[] { "2001", "2002" }, numbers.Take(2));
        }

        [Fact]
        public void PerformanceDataComesFromTheBoardAndFromEachOperationalRadio()
        {
            byte length;
            ResponseData board = m_Dect.Ask(m => m.GetBoardStatistics());
            uint[] counters = board.GetBoardStatisticsCounters(out length);
            Assert.Equal(6, length);
            Assert.Equal(2u, counters[1]);
            Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - board.GetBoardStatisticsDateTime(), 0, 5);

            var statistics = m_Dect.Collect(m_Dect.Radios, m => m.GetRadioStatistics());
            Assert.Equal(new ushort[] { 1, 2 }, statistics.Select(r => r.GetRadioStatisticsRfpId()).OrderBy(r => r));
            Assert.All(statistics, r => Assert.Equal(4u, r.GetRadioStatisticsCounters(out length)[3]));

            var occupation = m_Dect.Collect(m_Dect.Radios, m => m.GetRadioChannelOccupation());
            Assert.Equal(new ushort[] { 1, 2 }, occupation.Select(r => r.GetRadioChannelOccupationRfpId()).OrderBy(r => r));
            Assert.All(occupation, r => Assert.Equal(13, r.GetRadioChannelOccupationCounters(out length).Length));
        }

        [Fact]
        public void LoggingStartsWithTheUnsolicitedRecordsAndStops()
        {
            int general = 0;
            ResponseData.m_genPerfDataDelegate = r => general++;
            var radios = m_Dect.Collect(m_Dect.Radios, m => m.StartTermTBCLogging()).Select(r => r.GetMessageType()).ToList();
            var dds = m_Dect.Collect(m_Dect.Dds, m => m.StartTermTBCLogging()).Select(r => r.GetMessageType()).ToList();
            ResponseData.m_genPerfDataDelegate = null;

            Assert.Equal(2, radios.Count(t => t == ResponseData.SET_RESULT));
            Assert.Equal(2, radios.Count(t => t == ResponseData.SYNC_PERF_RECORD));
            Assert.Contains(ResponseData.TBC_RECORD, radios.Select(t => (byte)t));
            Assert.Contains(ResponseData.MBC_RECORD, radios.Select(t => (byte)t));
            Assert.Equal(new int[] { ResponseData.SET_RESULT, ResponseData.TERM_PERF_RECORD, ResponseData.TERM_PERF_RECORD }, dds);
            Assert.Equal(1, general);

            ResponseData stop = m_Dect.Ask(m => m.StopTermTBCLogging());
            Assert.Equal(new object[] { (int)ResponseData.SET_RESULT, Result.Values.OK }, new object[] { stop.GetMessageType(), stop.GetResult() });
        }

        [Fact]
        public void SaveVisibilityWritesVisadmTxt()
        {
            Assert.Equal(Result.Values.OK, m_Dect.Ask(m => m.SaveVisibility()).GetResult());
            string[] lines = File.ReadAllLines(Path.Combine(m_Dect.DataDir, "visadm.txt"));
            Assert.Equal(new[] {
                "VISIBILITY INFORMATION:",
                "RPN = 1, locked on 1 at distance 000 from root 1: 2/46",
                "RPN = 2, locked on 1 at distance 001 from root 1: 1/46" }, lines);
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
