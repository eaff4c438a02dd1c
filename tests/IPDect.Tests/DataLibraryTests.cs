/*
 * Exercises the data file classes with text written through Library.File: each test reads a file
 * into its class and checks the parsed values, then saves, reads the saved file back and compares
 * the two with CompareTo, where equality gives 0. After that it damages the file and checks how
 * the read fails: by an exception, by returning false, or with a Warnings result. Library.Start
 * runs before every test, and Library.Defaults supplies the Defaults that Dapcfg, WebConfig and
 * NewDS need.
 */
using System.IO;
using IPDect.CommonLibrary;
using IPDect.DataLibrary;
using Xunit;

namespace IPDect.Tests
{
    public class DataLibraryTests
    {
        /// <summary>
        /// Two rpnadm lines. Only the first ends with a subnet mask. The padded octets such as "10.
        /// 0.  0.150" are read as 10.0.0.150. This text is shared by RpnAdmFindsTheRpnOfAMac and
        /// DhcpServerIniIsReadAndWritten.
        /// </summary>
        private const string RpnAdmFile =
            "01A 00:01:3E:11:22:33  10.  0.  0.150 49100007.dwl @ 12 255.255.255.0\n" +
            "01B 00:01:3E:11:22:44  10.  0.  1.150 49100007.dwl @ 12\n";

        /// <summary>
        /// xUnit builds a new instance for each test, so Library.Start runs once before every Fact
        /// in this class.
        /// </summary>
        public DataLibraryTests()
        {
            Library.Start();
        }

        /// <summary>
        /// The MultiBand set here wins over the file: DsIsReadAndWrittenBack shows its DualMode
        /// frequency replacing the frequency parameter read from ds.txt.
        /// </summary>
        private static DS NewDS()
        {
            DCAppConfig config = new DCAppConfig();
            config.MultiBand = new MultiBand("Europe,DualMode,2,9,3");
            return new DS(config, Library.Defaults());
        }

        [Fact]
        public void DefaultsAreReadFromTheProgramConfig()
        {
            // The expected values are those of the program config that Defaults reads, including
            // the brand's countries list with its trailing comma.
            Defaults defaults = Library.Defaults();
            Assert.Equal("NL,DE,GB,", defaults.Countries);
            Assert.Equal(5000, defaults.DC.FirstPort);
            // No diag.exe under the brand name: the other brand's folder is taken.
            Assert.Equal("CALTETIX/diag.exe", defaults.Files.DiagExe);
            Assert.Equal("10.0.6.10", defaults.GetDefaultIPRange(General.PbxSip, Defaults.IPRanges.Daps));
            Assert.Equal("10.0.0.254", defaults.GetDefaultIPRange(General.PbxIs3000, Defaults.IPRanges.DefaultGateway));
            Assert.Equal(5060, defaults.GetDefaultGKPort((int)PbxType.Siemens_OpenScape));
            Assert.Equal(22, defaults.Web.PcrStartDate.Hour);
            Assert.True(defaults.Web.GetPcrDay(5) && !defaults.Web.GetPcrDay(6));
            // A Defaults made for the brand name "Zentevik" makes ReadFile(4) throw DiagException
            // instead of returning a result.
            Assert.Throws<DiagException>(() => new Defaults("Zentevik").ReadFile(4));
        }

        [Fact]
        public void DapcfgIsReadAndWrittenBack()
        {
            // The file holds every section Dapcfg reads, with trailing ';' comments. It adds one
            // unknown XDS key and one unknown [SITE] section, and both must come through the read.
            string path = Library.File("dapcfg.txt",
                ";\n; dapcfg.txt for system Site1\n;\n" +
                "[DAP-IMAGEFILE]                              ; Start of DAP image file section\n49100007.dwl\n\n" +
                "[DS]\n10.0.0.1 5000-5099\n\n" +
                "[DAP]\n239.1.1.1 6000-6099 4 255.255.0.0\n\n" +
                "[DAPPRF]\n10.0.0.2\n\n" +
                "[GK]\n10.0.0.3 1720\n\n" +
                "[XDS]\nPS=1       ; Enable handset sharing\nps_prefix=#\nCUSTOM_KEY=7\n\n" +
                "[CONFIG]\nCONFIGFILE=replace\nIPCONFIG=replace\n\n" +
                "[GPS]\n10.0.0.5 4000\n\n" +
                "[QOSGLOBAL]\nDSCP=46\nUP=5\n\n" +
                "[SITE]\nbuilding=north\n");
            Defaults defaults = Library.Defaults();
            Dapcfg dapcfg = new Dapcfg(defaults);
            Assert.True(dapcfg.ReadFile(path));
            Assert.Equal("49100007.dwl", dapcfg.Dap.DapPackage);
            Assert.Equal("10.0.0.1", dapcfg.DC.IPAddress);
            Assert.Equal(5099, dapcfg.DC.LastPort);
            Assert.Equal("10.0.0.2", dapcfg.DC.IPPrfAddress);
            Assert.Equal(4, dapcfg.Dap.Ttl);
            Assert.Equal("255.255.0.0", dapcfg.Dap.AggSubnetMask);
            Assert.Equal(1720, dapcfg.GK.GetPort(0));
            Assert.True(dapcfg.Xds.HandsetSharingEnabled);
            Assert.Equal("#", dapcfg.Xds.HandsetSharingPrefix);
            // Unknown XDS keys are kept as raw lines. An unknown section is kept as a
            // "section,line" string, one string for each line of that section.
            Assert.Equal(new[] { "CUSTOM_KEY=7" }, dapcfg.Xds.UnknownData);
            Assert.Equal(new[] { "[SITE],building=north" }, dapcfg.UnknownData);

            DS ds = NewDS();
            ds.Pari = "1234ABCD";
            string saved = Path.Combine(Path.GetDirectoryName(path), "saved.txt");
            // The save takes its PARI from the DS and its site name from the arguments. CompareTo
            // on the reread object returning 0 shows that the written file parses to the same
            // settings.
            Assert.True(dapcfg.SaveFile(saved, "Site1", Dect.Pbx.GenericH323, defaults, ds, null, false));
            Dapcfg reread = new Dapcfg(defaults);
            Assert.True(reread.ReadFile(saved));
            Assert.Equal(0, dapcfg.CompareTo(reread));

            // A file holding only [DS], with no DAP image file and no DAP sections, makes ReadFile
            // throw DataFileException.
            File.WriteAllText(path, "[DS]\n10.0.0.1 5000-5099\n");
            Assert.Throws<DataFileException>(() => new Dapcfg(defaults).ReadFile(path));
        }

        [Fact]
        public void DsIsReadAndWrittenBack()
        {
            // PARI and SARI values are indented by one space. A comment line sits inside the
            // parameter list and must be skipped.
            string path = Library.File("ds.txt",
                "[PARI]\n 1234ABCD\n[SARI]\n FFFFFFFF\n[PARAM DEV LIST]\n; ds.txt for system Site1\n51 134\n55 0\n30 5\n80 1\n");
            DS ds = NewDS();
            int pbxType = 0;
            // ReadFile also sets pbxType through the ref argument; for this file it comes back as
            // 6.
            Assert.True(ds.ReadFile(path, ref pbxType));
            Assert.Equal(6, pbxType);
            Assert.Equal("1234ABCD", ds.Pari);
            // The configured frequency replaces the one in the file.
            Assert.Equal((int)Dect.Frequencies.DualMode, ds.ParamListEntry(Dect.ParamList.Frequency));

            string saved = Path.Combine(Path.GetDirectoryName(path), "ds2.txt");
            Assert.True(ds.SaveFile(saved, "Site1", false, Dect.Areas.Europe));
            string text = File.ReadAllText(saved);
            // Parameters that do not depend on the MultiBand setting are written back as they were
            // read, so both the first and the last entries appear on lines of their own.
            Assert.Contains("\n51 134", text);
            Assert.Contains("\n80 1", text);
            DS reread = NewDS();
            Assert.True(reread.ReadFile(saved, ref pbxType));
            Assert.Equal(0, ds.CompareTo(reread));
            // The save leaves no ".orig" copy beside the written file.
            Assert.True(File.Exists(saved + ".orig") == false);

            // Without a [SARI] section ReadFile throws DataFileException instead of returning
            // false.
            File.WriteAllText(path, "[PARI]\n 1234ABCD\n[PARAM DEV LIST]\n");
            Assert.Throws<DataFileException>(() => NewDS().ReadFile(path, ref pbxType));
        }

        [Fact]
        public void RpnAdmFindsTheRpnOfAMac()
        {
            RpnAdm rpnAdm = new RpnAdm();
            Assert.True(rpnAdm.ReadFile(Library.File("rpnadm.txt", RpnAdmFile)));
            Assert.Equal(2, rpnAdm.NbrOfDaps);
            Assert.Equal("10.0.0.150", rpnAdm.IPAddress[0]);
            // IsDap takes a dash-separated MAC and returns the RPN read as hex, so "01B" gives
            // 0x1B. A MAC that is not in the list gives int.MinValue.
            Assert.Equal(0x1B, rpnAdm.IsDap("00-01-3E-11-22-44"));
            Assert.Equal(int.MinValue, rpnAdm.IsDap("00-01-3E-11-22-55"));

            // Written into another file, the list stands under [RPNADM].
            string path = Library.File("pcless.txt", string.Empty);
            using (StreamWriter writer = new StreamWriter(path))
            {
                // The package name given here replaces the one that was read, as the assert on the
                // written line shows. The padded address layout is kept.
                rpnAdm.WriteRpnAdmSection(writer, "49100008.dwl");
            }

            Assert.Contains("01A 00:01:3E:11:22:33  10.  0.  0.150 49100008.dwl @ 12", File.ReadAllText(path));
            RpnAdm reread = new RpnAdm();
            Assert.True(reread.ReadFile(path));
            // The lookup matches a lower-case MAC as well.
            Assert.Equal(0x1A, reread.IsDap("00-01-3e-11-22-33"));
        }

        [Fact]
        public void BranchOfficeSubnetsAreReadAndWrittenBack()
        {
            // The second subnet lacks the numeric field before its name, and the third has 0
            // there. The first and last RPNs are read as hex, so "1FF" is 0x1FF and "3FF" is
            // 0x3FF.
            string path = Library.File("bo_adm.txt", "10.0.1.0 255.255.255.0 001 0FF 2 Branch North\n10.0.2.0 255.255.255.0 100 1FF Branch South\n10.0.3.0 255.255.255.0 3C0 3FF 0 Lab\n");
            BOAdm boAdm = new BOAdm();
            Assert.True(boAdm.ReadFile(path));
            Assert.Equal(0x1FF, boAdm.LastRpn[1]);
            Assert.Equal("Branch South", boAdm.SubnetName[1]);
            Assert.Equal(0x3FF, boAdm.LastRpn[2]);
            Assert.True(boAdm.SaveFile(path));
            // On saving, the missing field of the second subnet is written out as 0.
            Assert.Contains("10.0.2.0 255.255.255.0 100 1FF 0 Branch South", File.ReadAllText(path));
            BOAdm reread = new BOAdm();
            Assert.True(reread.ReadFile(path));
            Assert.Equal(0, boAdm.CompareTo(reread));
            // A missing file makes ReadFile return false. It also empties the lists that the
            // earlier successful read had filled on the same object.
            Assert.False(reread.ReadFile(path + ".missing"));
            Assert.Empty(reread.SubnetName);

            // A subnet address with only three octets makes ReadFile return false.
            File.WriteAllText(path, "10.0.1 255.255.255.0 001 0FF Branch\n");
            Assert.False(new BOAdm().ReadFile(path));
        }

        [Fact]
        public void DhcpServerIniIsReadAndWritten()
        {
            string path = Library.File("dhcpsrv.ini",
                "[SYSTEM]\nNAME=Site1\n[General]\nSUBNETMASK=255.255.255.0\nROUTER_1=10.0.0.254\nNEXTSERVER=10.0.0.1\n" +
                "[Settings]\nIPPOOL_1=10.0.0.100-200\n" +
                "[00-01-3E-11-22-33]\nIPADDR=10.0.0.150\n[00-01-3E-11-22-44]\nIPADDR=10.0.1.150\n[00-11-22-33-44-55]\nIPADDR=10.0.5.1\n");
            Dhcp dhcp = new Dhcp();
            // The name in [SYSTEM] must match the name passed in. "site1" is accepted for
            // NAME=Site1, so case is ignored, while "Site2" gives BadName.
            Assert.Equal(FileHandler.FileResult.Ok, dhcp.ReadFile(path, "site1"));
            // Each MAC section counts as one entry, and GetMacAddress returns them in file order.
            Assert.Equal(3, dhcp.NbrOfDhcpEntries);
            Assert.Equal("00-01-3E-11-22-44", dhcp.GetMacAddress(1));
            Assert.Equal("10.0.0.100-200", dhcp.IPAddressPool);
            Assert.Equal(FileHandler.FileResult.BadName, new Dhcp().ReadFile(path, "Site2"));

            RpnAdm rpnAdm = new RpnAdm();
            rpnAdm.ReadFile(Library.File("rpnadm.txt", RpnAdmFile));
            string saved = Path.Combine(Path.GetDirectoryName(path), "dhcp2.ini");
            // SaveFile writes a MAC-to-address relation for each RPN of rpnAdm, using the given
            // settings and server address.
            Assert.True(dhcp.SaveFile(saved, "Site1", new SystemSettings(), rpnAdm, "10.0.0.1"));
            string text = File.ReadAllText(saved);
            // The saved lines may end in CRLF, so "\r" is stripped before the two-line match.
            Assert.Contains("[00-01-3E-11-22-33]\nIPADDR=10.0.0.150", text.Replace("\r", string.Empty));
            // RPN 01B's address lies outside the DAP pool: its relation is skipped. Other clients stay.
            Assert.DoesNotContain("00-01-3E-11-22-44", text);
            Assert.Contains("[00-11-22-33-44-55]", text);
            Dhcp reread = new Dhcp();
            Assert.Equal(FileHandler.FileResult.Ok, reread.ReadFile(saved, "Site1"));

            // Without a [General] section, and with an empty expected name, ReadFile still reads
            // the file but reports Warnings.
            File.WriteAllText(saved, "[SYSTEM]\nNAME=Site1\n[Settings]\nIPPOOL_1=10.0.0.100-200\n");
            Assert.Equal(FileHandler.FileResult.Warnings, new Dhcp().ReadFile(saved, string.Empty));
        }

        [Fact]
        public void HandsetRegistrationsAreRead()
        {
            // Each set holds comma-separated fields. The second record has no user name at its
            // end, and it must still be read.
            string path = Library.File("sm.xml",
                "<?xml version=\"1.0\"?>\n<file>\n<data>\n" +
                "<set RecNum=\"1\">00100123456,1234ABCD,201,UAK1,IPEI1,2,1,Ann</set>\n" +
                "<set RecNum=\"2\">00100123457,1234ABCD,202,UAK2,IPEI2,2,1</set>\n</data>\n</file>\n");
            SM sm = new SM();
            Assert.True(sm.ReadFile(path));
            Assert.Equal("1234ABCD", sm.Pari);
            Assert.Equal(2, sm.HandsetCollection.Count);
            Assert.Equal("Ann", sm.HandsetCollection[0].UserName);
            Assert.Equal("202", sm.HandsetCollection[1].Dnr);
            // The sixth field is parsed as the integer Pmid.
            Assert.Equal(2, sm.HandsetCollection[1].Pmid);
        }

        [Fact]
        public void SystemSettingsAreSavedWithTheRegionScrambled()
        {
            string path = Path.Combine(Library.Folder(), "settings.xml");
            SystemSettings settings = new SystemSettings();
            settings.LocalDhcpServer = true;
            settings.TftpFolder = "tftp";
            settings.TftpServerType = Network.TftpServerTypes.WindowsServer;
            // The MultiBand passed to SaveFile supplies the region that is written into the file.
            Assert.True(settings.SaveFile(path, "Site1", new MultiBand("Europe,Europe,2,9,3")));

            AppConfig saved = new AppConfig();
            saved.CfgFile = path;
            // The stored Area is not the plain ASCII hex of the region name, yet ReadFile still
            // recovers Europe from it.
            Assert.NotEqual(General.ToAsciiHex("Europe"), saved.GetValue("Area"));
            SystemSettings reread = new SystemSettings();
            Assert.True(reread.ReadFile(path));
            Assert.Equal(Dect.Areas.Europe, reread.MultiBand.Area);
            Assert.True(reread.LocalDhcpServer);
            Assert.Equal(Network.TftpServerTypes.WindowsServer, reread.TftpServerType);
            // CreationDate is compared through ToString, so it only has to survive to the
            // precision that ToString shows.
            Assert.Equal(settings.CreationDate.ToString(), reread.CreationDate.ToString());

            // Once the TftpFolder element is removed, ReadFile returns false, so that element must
            // be present.
            saved.RemoveElement("TftpFolder");
            Assert.False(new SystemSettings().ReadFile(path));
        }

        [Fact]
        public void CustomerDataIsSavedAndRead()
        {
            string path = Path.Combine(Library.Folder(), "customer.xml");
            Customer customer = new Customer();
            customer.CustomerName = "Example Hospital";
            // An address that spans two lines must come back with its line break intact.
            customer.Address = "Main Street 1" + System.Environment.NewLine + "Town";
            customer.EmailAddress = "it@example.com";
            Assert.True(customer.SaveFile(path, "Site1"));
            Customer reread = new Customer();
            Assert.True(reread.ReadFile(path));
            Assert.Equal(0, customer.CompareTo(reread));
            Assert.Equal(customer.Address, reread.Address);
        }

        [Fact]
        public void NewerWebConfigKeepsTheSettingsOfTheImportedOne()
        {
            // These are the settings the merge must carry over from the imported web.config into
            // the newer one.
            const string Settings =
                "<add key=\"UseClientResolution\" value=\"Yes\"/><add key=\"PcrIntervalEPM\" value=\"30\"/>" +
                "<add key=\"PcrIntervalUPM\" value=\"60\"/><add key=\"PcrWeekDays\" value=\"1,3\"/>" +
                "<add key=\"PcrStartTime\" value=\"21:00\"/><add key=\"PcrStopTime\" value=\"05:00\"/>" +
                "<add key=\"PcrDaysToKeep\" value=\"30\"/><add key=\"alarmTresholdOccupationGrade\" value=\"90\"/>" +
                "<add key=\"alarmTresholdOccupationTime\" value=\"5\"/><add key=\"alarmEmailFrom\" value=\"dap@example.com\"/>" +
                "<add key=\"alarmReactionTime\" value=\"5\"/><add key=\"alarmEmailTo\" value=\"it@example.com\"/>" +
                "<add key=\"alarmSmtpServer\" value=\"localhost\"/><add key=\"alarmNotification\" value=\"1\"/>" +
                "<add key=\"alarmEventLogName\" value=\"\"/>";
            string import = Library.File("web.config",
                "<configuration><appSettings><add key=\"versionID\" value=\"6\"/>" + Settings +
                "</appSettings><system.web><httpRuntime executionTimeout=\"300\"/></system.web></configuration>");
            // The newer web.config has version 7, a key the imported file lacks, and its own
            // values for PcrDaysToKeep (7) and executionTimeout (90).
            string fenvavel = Library.File("web.config",
                "<configuration><appSettings><add key=\"versionID\" value=\"7\"/><add key=\"newFeature\" value=\"on\"/>" +
                "<add key=\"PcrDaysToKeep\" value=\"7\"/></appSettings><system.web><httpRuntime executionTimeout=\"90\"/></system.web></configuration>");
            string dataDir = Library.Folder();

            Defaults defaults = Library.Defaults();
            WebConfig web = new WebConfig();
            Assert.True(web.ReadFile(import, defaults));
            Assert.Equal(30, web.PcrDaysToKeep);
            // SaveFile writes web.config into dataDir from the newer file and carries over the
            // settings of the one that was read. The result keeps version 7 and newFeature, but
            // takes PcrDaysToKeep 30 and timeout 300 from the import.
            Assert.True(web.SaveFile(dataDir, fenvavel, true));

            WebConfig merged = new WebConfig();
            Assert.True(merged.ReadFile(Path.Combine(dataDir, "web.config"), defaults));
            Assert.Equal(7, merged.VersionId);
            Assert.Equal(30, merged.PcrDaysToKeep);
            Assert.Equal(300, merged.ExecutionTimeOut);
            // The imported alarmNotification value "1" reads back as SendEmail.
            Assert.Equal(WebConfig.AlarmAction.SendEmail, merged.AlarmNotification);
            Assert.Equal("IpDectRuleZ", merged.RunningInLabMode);
            AppConfig file = new AppConfig();
            file.CfgFile = Path.Combine(dataDir, "web.config");
            Assert.Equal("on", file.GetValue("newFeature"));
        }
    }
}
