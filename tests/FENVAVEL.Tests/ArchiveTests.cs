/*
 * Builds the backup zip and the diagnostic archive in the shared fixture's root folder, then reads
 * them back with SharpZipLib to check which data files they hold.
 */
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace FENVAVEL.Tests
{
    /// <summary>The backup of the main menu and the diagnostic archive (on request and nightly).</summary>
    [Collection("web app")]
    public class ArchiveTests
    {
        private readonly WebAppFixture app;

        public ArchiveTests(WebAppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void BackupZipsTheConfigurationAndDataFiles()
        {
            string zip = Path.Combine(app.Root, "backup.zip");
            Backup.Create(zip);

            using (var file = new ZipFile(zip))
            using (var reader = new StreamReader(file.GetInputStream(file.GetEntry("dapcfg.txt"))))
            {
                // The zipped dapcfg.txt must match the full text of the data dir's copy, not
                // merely be present.
                Assert.Equal(File.ReadAllText(Path.Combine(Data.Instance().GetDataDir(), "dapcfg.txt")), reader.ReadToEnd());
                Assert.NotNull(file.GetEntry("FENVAVELData.xml"));
            }
        }

        [Fact]
        public void TheDiagnosticArchiveHoldsTheDataDirWithTheDumps()
        {
            string zip = Path.Combine(app.Root, "archive.zip");
            new Archivator().ArchiveFiles(zip);

            using (var file = new ZipFile(zip))
            {
                // Entry names are cut down to file names, so the folder a file sits in does not
                // matter. Except leaves only the expected names that are missing, and extra
                // entries are allowed.
                var names = file.Cast<ZipEntry>().Select(entry => Path.GetFileName(entry.Name));
                Assert.Empty(new[] { "dapcfg.txt", "FENVAVELData.xml", "Regkeys.txt", "Versions.txt", "Events.txt" }.Except(names));
            }
        }
    }
}
