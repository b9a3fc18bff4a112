/*
 * Tests two model helpers. PathStateChecker must map each kind of good or bad folder path to its
 * PathState. LimitStream must let ZipArchive read an archive that sits after leading bytes, and
 * the underlying file must stay usable once the archive is disposed.
 */
using RalroRex.Models;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace RalroRex.Tests
{
    public class PathAndArchiveTests
    {
        [Fact]
        public void CheckPathReportsEachStateAsTheFolderStepsSeeIt()
        {
            var checker = new PathStateChecker();
            var temp = Path.GetTempPath();
            // GetTempFileName creates an empty file, so an existing non-folder is available for
            // the InvalidType case; the finally block removes it.
            var file = Path.GetTempFileName();
            try
            {
                Assert.Equal(PathState.PathInvalid, checker.CheckPath("   "));
                // GetTempPath ends with a separator, so the combined path is exactly 261
                // characters whatever the temp folder's length.
                Assert.Equal(PathState.PathTooLong, checker.CheckPath(Path.Combine(temp, new string('a', 261 - temp.Length))));
                Assert.Equal(PathState.InvalidCharacter, checker.CheckPath(Path.Combine(temp, "a|b")));
                // Reserved device names count as invalid characters even with an extension (next
                // line), as does a trailing dot.
                Assert.Equal(PathState.InvalidCharacter, checker.CheckPath(Path.Combine(temp, "CON")));
                Assert.Equal(PathState.InvalidCharacter, checker.CheckPath(Path.Combine(temp, "nul.txt")));
                Assert.Equal(PathState.InvalidCharacter, checker.CheckPath(Path.Combine(temp, "folder.")));
                Assert.Equal(PathState.PathNotAbsolute, checker.CheckPath(Path.Combine("relative", "folder")));
                Assert.Equal(PathState.InvalidType, checker.CheckPath(file));
                Assert.Equal(PathState.PathOk, checker.CheckPath(temp));
                // A folder that does not exist yet, even two levels deep, is still reported as
                // PathOk.
                Assert.Equal(PathState.PathOk, checker.CheckPath(Path.Combine(temp, "RalroRex not yet there", "Client")));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LimitStreamReadsTheArchiveAfterLeadingBytesAndLeavesTheFileOpen()
        {
            var path = Path.GetTempFileName();
            try
            {
                var archive = new MemoryStream();
                // Disposing the ZipArchive writes the central directory, and the true argument
                // keeps the MemoryStream open so its bytes can be read afterwards.
                using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, true))
                {
                    using (var writer = new StreamWriter(zip.CreateEntry("folder/readme.txt").Open()))
                    {
                        writer.Write("RenlarelDMS");
                    }
                }
                // The file is 1000 bytes of value 7 followed by the archive, so the archive starts
                // at offset 1000.
                File.WriteAllBytes(path, Enumerable.Repeat((byte)7, 1000).Concat(archive.ToArray()).ToArray());

                using (var file = File.OpenRead(path))
                {
                    // With offset 1000, ZipArchive sees only the archive bytes, as if the filler
                    // were not there.
                    using (var zip = new ZipArchive(new LimitStream(file, 1000, false)))
                    {
                        var entry = Assert.Single(zip.Entries);
                        Assert.Equal("folder/readme.txt", entry.FullName);
                        Assert.Equal("RenlarelDMS", new StreamReader(entry.Open()).ReadToEnd());
                    }
                    // After the ZipArchive is disposed, the file stream can still be rewound and
                    // read, and its first byte is the filler value 7.
                    file.Position = 0;
                    Assert.Equal(7, file.ReadByte());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
