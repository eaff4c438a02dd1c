/*
 * Exercises the IPDect common library: reading dc_config.ini into DCAppConfig, reading CSV and
 * space-separated files into DataTables, the General helpers, and message boxes. The message boxes
 * are answered by a DialogAnswer timer that clicks a button by its text. Each test instance first
 * calls Library.Start, so the once-only library setup has run before any library call.
 */
using System.Data;
using System.IO;
using System.Windows.Forms;
using AlneTra.CommonLibrary;
using IPDect.CommonLibrary;
using Xunit;

namespace IPDect.Tests
{
    public class CommonLibraryTests
    {
        // The hidden values stand here as DCAppConfig compares them.
        private const string DcConfig =
            "[GENERAL]\nVERSION=9\nBMPK=~aqWf(bvX*0pM\" b'Y$=sB\n" +
            "[OEM]\nCODE=1\nNAME=Example Telecom\nPRODUCTNAME=Location Builder\n" +
            "[SYSTEM]\nTYPES=,2,6\nNAMES=,iS3000 Plus,\n" +
            "[COUNTRY]\nCODE=DE\n" +
            "[CONFIG]\nDBM=50      ; broadcast messaging\nLRBU=4013\nDA=~v>s=%$h`:V:B\n" +
            "[FREQUENCIES]\nCOUNT=1\nFREQ_01=DualBand,DualMode,0,9,3\n";

        public CommonLibraryTests()
        {
            // This triggers Library's static constructor once per process. That constructor sets
            // the title and executable path that the General helpers test checks.
            Library.Start();
        }

        [Fact]
        public void DcConfigIsReadFromTheProgramFolder()
        {
            // DCAppConfig reads dc_config.ini beside the running program only.
            string path = Path.Combine(Application.StartupPath, "dc_config.ini");
            try
            {
                // The file is written beside the program and deleted in the finally block, so no
                // dc_config.ini is left for later tests.
                File.WriteAllText(path, DcConfig);
                DCAppConfig config = new DCAppConfig();
                // The requested version 9 matches VERSION=9, so the read succeeds.
                Assert.True(config.ReadFile(9));
                Assert.Equal("Location Builder", config.ProductName);
                Assert.Equal(DCAppConfig.OemCodes.Caltetix, config.OemCode);
                Assert.Equal("DE", config.CountryCode);
                // TYPES and NAMES are parallel comma lists with an empty first entry, so type 2
                // takes the name in the same second position.
                Assert.Equal("iS3000 Plus", config.PbxNames(2));
                Assert.Equal(Dect.Areas.DualBand, config.Area);
                Assert.False(config.ShowButtonMore);
                Assert.True(config.UserMustLogin);
                // DBM carries a trailing ";" remark after its value, and the reader still treats
                // it as enabled.
                Assert.True(config.EnableBroadcastMessaging);
                Assert.Equal(Dect.Frequencies.DualMode, config.Frequencies[0].Frequency);

                // Asking for version 10 against a file of version 9 throws, and the message names
                // the version found.
                DiagException old = Assert.Throws<DiagException>(() => new DCAppConfig().ReadFile(10));
                Assert.Equal("Invalid version (9) found in dc_config.ini!", old.Message);

                File.WriteAllText(path, DcConfig.Replace("[COUNTRY]\nCODE=DE\n", string.Empty));
                // CODE still appears under [OEM], so keys are looked up per section; dropping
                // [COUNTRY] alone makes it missing.
                DiagException missing = Assert.Throws<DiagException>(() => new DCAppConfig().ReadFile(9));
                Assert.Equal("Mandatory key missing (CODE) in dc_config.ini!", missing.Message);

                File.WriteAllText(path, DcConfig.Replace("FREQ_01=DualBand", "FREQ_01=Mars"));
                // An unknown area name in a frequency line also throws DiagException.
                Assert.Throws<DiagException>(() => new DCAppConfig().ReadFile(9));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CsvFilesAreReadIntoTables()
        {
            // LocationBuilder's RPN layout: comma separated with a header.
            string layout = Library.File("RPN-LAYOUT.CSV", "Floor,RPN,x,y,Info\n1,01A,10.5,20,Hall\n2,01B,3,4,Office\n");
            using (CsvReader reader = new CsvReader(layout, true))
            {
                DataTable table = reader.ReadToEnd();
                // The header row supplies the column names and is not counted, which leaves 2 data
                // rows.
                Assert.Equal(2, table.Rows.Count);
                Assert.Equal("Office", table.Rows[1]["Info"]);
            }

            // DapSyncAnalyzer's tracking files: space separated, into the caller's typed table.
            string tbc = Library.File("tbc.txt", "1F01 26 x\n1F02 27 y\n");
            DataTable schema = new DataTable();
            schema.Columns.Add("pmid");
            schema.Columns.Add("rpn", typeof(int));
            schema.Columns.Add("text");
            using (CsvReader reader = new CsvReader(tbc, schema, ' '))
            {
                // The caller's schema types the columns, so "27" is parsed into the int column and
                // compares equal to the int 27.
                Assert.Equal(27, reader.ReadToEnd().Rows[1]["rpn"]);
            }

            using (CsvReader reader = new CsvReader(tbc, false, ' '))
            {
                // Without a header, the three fields on each line give three columns.
                Assert.Equal(3, reader.ReadToEnd().Columns.Count);
            }

            // A header without the separator is refused.
            Assert.Throws<System.FormatException>(() => new CsvReader(tbc, true));
        }

        [Fact]
        public void GeneralHelpersOfThePrograms()
        {
            Assert.Equal("IPDect Tests", General.AppTitle);
            Assert.Equal("IPDect Tests - Warning", General.AppWarning);
            Assert.Equal("IPDect Tests - Error", General.AppError);
            // The executable name is taken from the path passed to SetApplicationTitle,
            // "/opt/dap/dapconf.exe".
            Assert.Equal("dapconf.exe", General.AppExeName);
            // {1:X3} pads 26 to three hex digits, giving "01A".
            Assert.Equal("1.5 01A", General.Format("{0} {1:X3}", 1.5, 26));
            // QualifyPath adds a trailing backslash only when the path lacks one.
            Assert.Equal(@"C:\data\", General.QualifyPath(@"C:\data"));
            Assert.Equal(@"C:\data\", General.QualifyPath(@"C:\data\"));
            // Digits together with * and # are accepted, but a letter is refused.
            Assert.True(General.ValidDigits("*12#", false));
            Assert.False(General.ValidDigits("12a", false));
        }

        [Fact]
        public void MessageBoxButtonsGiveTheirResult()
        {
            // The DialogAnswer timer is started before ShowDialog, and its ticks run inside the
            // modal dialog's message loop, which lets it click "Copy".
            using (FormMsgBox box = new FormMsgBox())
            using (DialogAnswer answer = new DialogAnswer("Copy"))
            {
                box.ButtonList[FormMsgBox.Buttons.Button1] = "Copy";
                box.ButtonList[FormMsgBox.Buttons.Button2] = "Ok";
                box.Prompt = "RPN = 01A";
                // The dialog result maps back to the first button.
                Assert.Equal(FormMsgBox.Buttons.Button1, (FormMsgBox.Buttons)box.ShowDialog());
            }

            using (DialogAnswer answer = new DialogAnswer("No"))
            {
                // MsgBox.Show opens a FormMsgBox that the timer finds, so the prompt can be read
                // back afterwards.
                Assert.Equal(DialogResult.No, MsgBox.Show("Save changes?", General.AppTitle, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question));
                Assert.Equal("Save changes?", answer.Prompt);
            }

            using (DialogAnswer answer = new DialogAnswer("Cancel"))
            {
                Assert.Equal(DialogResult.Cancel, MsgBox.Show("Continue?", General.AppTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning));
            }
        }
    }
}
