// The installer's helpers on files and processes (005_OpenTapInstaller): an installed package's
// version, semantic versions, data embedded in the installer file, and running a console tool.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using OpenTap.Installer;
using OpenTap.SmartInstaller;
using Xunit;

namespace Tests.Installer
{
    public class InstallerFilesTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty folder under
        /// the temp path.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "installer-tests-" + Guid.NewGuid().ToString("N"));

        public InstallerFilesTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PackageXml_GivesTheInstalledVersion()
        {
            var path = Path.Combine(dir, "package.xml");
            File.WriteAllText(path, "<?xml version=\"1.0\"?><Package xmlns=\"urn:example:package\" Name=\"OpenTAP\" Version=\"9.21.1+5a7c1b2e\"/>");
            // The Version attribute comes back as written, with the + build part included. A
            // missing file, a Package without Version and text that is not XML each give null
            // instead of throwing.
            Assert.Equal("9.21.1+5a7c1b2e", Package.FromXml(path).Version);

            Assert.Null(Package.FromXml(Path.Combine(dir, "missing.xml")));
            File.WriteAllText(path, "<Package Name=\"OpenTAP\"/>");
            Assert.Null(Package.FromXml(path));
            File.WriteAllText(path, "not xml");
            Assert.Null(Package.FromXml(path));
        }

        [Theory]
        [InlineData("9.21.1", 9, 21)]
        [InlineData("10.0.3-beta.2+5a7c1b2e", 10, 0)]
        public void SemanticVersion_ParsesAndWritesBack(string text, int major, int minor)
        {
            Assert.True(SemanticVersion.TryParse(text, out var version));
            // ToString must give back the exact text, so the prerelease and build parts are kept.
            Assert.Equal((major, minor, text), (version.Major, version.Minor, version.ToString()));
        }

        [Theory]
        [InlineData("9.21")]
        [InlineData("9.21.x")]
        [InlineData(" 9.21.1")]
        [InlineData("9.21.1-")]
        [InlineData("99999999999.0.0")]
        [InlineData(null)]
        public void SemanticVersion_RejectsOtherText(string text)
        {
            // The rejected inputs are two parts, a non-numeric patch, a leading space, an empty
            // prerelease, a major above int.MaxValue and null; on failure the out value is null.
            Assert.False(SemanticVersion.TryParse(text, out var version));
            Assert.Null(version);
        }

        private static byte[] Block(params (string Name, string Text)[] entries)
        {
            // The block holds name and text pairs, each a 7-bit byte count and UTF-8 bytes, then
            // their total length as a 4-byte int, then the marker. For example, license takes 1 +
            // 7 bytes, KEY-1 ü 1 + 8 because ü is two bytes, and site and lab 5 + 4, so 26 is
            // written.
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            foreach (var entry in entries)
            {
                writer.Write(entry.Name);
                writer.Write(entry.Text);
            }
            writer.Write((int)stream.Length);
            writer.Write(EmbeddingExtractor.Marker);
            writer.Flush();
            return stream.ToArray();
        }

        [Fact]
        public void EmbeddedData_IsReadFromTheEndOfAFile()
        {
            var path = Path.Combine(dir, "setup.bin");
            // The leading bytes are not part of the block, so the reader must find the block from
            // the end of the file. A file with no marker gives an empty dictionary.
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes("installer").Concat(Block(("license", "KEY-1 ü"), ("site", "lab"))).ToArray());

            Assert.Equal(new Dictionary<string, string> { ["license"] = "KEY-1 ü", ["site"] = "lab" }, EmbeddingExtractor.GetEmbeddedData(path));

            File.WriteAllText(path, "installer");
            Assert.Empty(EmbeddingExtractor.GetEmbeddedData(path));
        }

        [Fact]
        public void EmbeddedData_InAnInstallerWithCertificateTable_EndsThatTable()
        {
            var installer = typeof(InstallerConfiguration).Assembly.Location;
            Assert.Empty(EmbeddingExtractor.GetEmbeddedData(installer));

            // Without a certificate table the block ends the file.
            var pe = File.ReadAllBytes(installer);
            var path = Path.Combine(dir, "setup.exe");
            File.WriteAllBytes(path, pe.Concat(Block(("license", "KEY-1"))).ToArray());
            Assert.Equal("KEY-1", EmbeddingExtractor.GetEmbeddedData(path)["license"]);

            // The certificate table (the fifth data directory) covers the block; bytes after it are
            // not read.
            var block = Block(("license", "KEY-2"));
            // The PE header offset is stored at 0x3C, and adding 24 skips the 4-byte signature and
            // the 20-byte COFF header to reach the optional header's magic.
            int optionalHeader = BitConverter.ToInt32(pe, 0x3C) + 24;
            // Magic 0x20B marks PE32+, whose data directories start at 112, against 96 for PE32;
            // each directory is 8 bytes, so 4 * 8 reaches the fifth.
            int directory = optionalHeader + (BitConverter.ToUInt16(pe, optionalHeader) == 0x20B ? 112 : 96) + 4 * 8;
            // The table now starts at the old file end and spans exactly the first block; pe is
            // changed in place after the earlier write has used it.
            BitConverter.GetBytes(pe.Length).CopyTo(pe, directory);
            BitConverter.GetBytes(block.Length).CopyTo(pe, directory + 4);
            File.WriteAllBytes(path, pe.Concat(block).Concat(Block(("license", "after"))).ToArray());
            Assert.Equal("KEY-2", EmbeddingExtractor.GetEmbeddedData(path)["license"]);
        }

        [Fact]
        public void Exec_PassesEachOutputLineAndReturnsTheExitCode()
        {
            var lines = new List<(bool Error, string Line)>();

            // The command goes through /bin/sh, so this test needs a Unix shell.
            int code = ProcessHelpers.Exec("/bin/sh", "-c \"echo one; echo two >&2; printf three; exit 3\"", (error, line) =>
            {
                // Output and error lines can arrive on different threads, so the list is locked.
                lock (lines)
                    lines.Add((error, line));
            });

            Assert.Equal(3, code);
            // Standard output lines keep their terminator; the last one has none.
            Assert.Equal(new[] { "one\n", "three" }, lines.Where(l => !l.Error).Select(l => l.Line));
            // Unlike standard output, the error line is expected without its newline, and null
            // lines are left out of the check.
            Assert.Equal(new[] { "two" }, lines.Where(l => l.Error && l.Line != null).Select(l => l.Line));
        }
    }
}
