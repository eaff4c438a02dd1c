/*
 * Checks SplitterCombiner and CryptFile on files of random bytes in a temporary folder, which each
 * test instance creates in its field initializer and Dispose deletes with its contents. The split
 * tests write numbered parts into a parts subfolder. They then merge the parts back from the first
 * part, from the part list or from the folder, and compare the bytes or the error raised. Checked
 * mode adds an md5 file, which the merge uses to detect a changed part.
 */
using System;
using System.IO;
using System.Linq;
using CALTETIX.FileSplitter;
using Xunit;

namespace Enterprise.Tests
{
    public class FileSplitterTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "splitter-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string MakeFile(int length)
        {
            var data = new byte[length];
            // The fixed seed gives the same bytes on every run, and MakeFile always names the file
            // archive.bin, so the part names asserted below follow from that name.
            new Random(7).NextBytes(data);
            string path = Path.Combine(dir, "archive.bin");
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void SplitIntoNumberedPartsWithMd5AndMergeBack()
        {
            string file = MakeFile(1300000);
            string parts = Directory.CreateDirectory(Path.Combine(dir, "parts")).FullName;

            // At part size 0.5, the 1,300,000 bytes are expected to come out as three parts
            // numbered .001 to .003.
            string[] written = new SplitterCombiner().Split(file, 0.5, parts, SplitMode.Checked);

            Assert.Equal(new[] { "archive.bin.001", "archive.bin.002", "archive.bin.003" }, written.Select(Path.GetFileName).ToArray());
            Assert.True(File.Exists(Path.Combine(parts, "archive.bin.md5")));
            Assert.True(SplitterCombiner.IsSplitArchive(written[1]));

            string merged = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "out")).FullName, "archive.bin");
            new SplitterCombiner().Merge(written[0], merged, SplitMode.Checked);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(merged));
        }

        [Fact]
        public void MergeOfACorruptedPartFailsTheMd5Check()
        {
            string file = MakeFile(700000);
            string parts = Directory.CreateDirectory(Path.Combine(dir, "parts")).FullName;
            string[] written = new SplitterCombiner().Split(file, 0.5, parts, SplitMode.Checked);
            byte[] part = File.ReadAllBytes(written[1]);
            // Inverting every bit of byte 10 makes the second part differ for certain, so the md5
            // check must reject it.
            part[10] ^= 0xFF;
            File.WriteAllBytes(written[1], part);

            var ex = Assert.Throws<SplitterCombinerException>(() => new SplitterCombiner().Merge(written, Path.Combine(dir, "parts", "archive.bin"), SplitMode.Checked));
            Assert.Contains("corrupt", ex.InnerException.Message);
        }

        [Fact]
        public void MergeReportsAMissingPart()
        {
            string file = MakeFile(1300000);
            string parts = Directory.CreateDirectory(Path.Combine(dir, "parts")).FullName;
            string[] written = new SplitterCombiner().Split(file, 0.5, parts);
            File.Delete(written[1]);

            var ex = Assert.Throws<SplitterCombinerException>(() => new SplitterCombiner().Merge(parts, file));
            Assert.Contains("Missing part number '2'", ex.Message);
        }

        [Fact]
        public void EncryptAndDecryptRoundTrip()
        {
            string file = MakeFile(1000);
            string encrypted = file + CryptFile.EncryptFileExtension;
            string decrypted = Path.Combine(dir, "plain.bin");

            CryptFile.EncryptFile(file, encrypted);
            CryptFile.DecryptFile(encrypted, decrypted);

            // Only the first 1000 bytes of the encrypted file are compared, since it may be longer
            // than the plain data.
            Assert.NotEqual(File.ReadAllBytes(file), File.ReadAllBytes(encrypted).Take(1000).ToArray());
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(decrypted));
        }
    }
}
