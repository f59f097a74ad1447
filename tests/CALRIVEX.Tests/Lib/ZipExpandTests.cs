/*
 * Builds a zip from a temporary tree that has a nested folder. It then expands the zip over a
 * destination that already holds an older file of the same name, and checks that the archive's
 * content replaces it. ZipfileExpand returns 0 on success.
 */
using System;
using System.IO;
using System.IO.Compression;
using CALRIVEX.Lib.ZipExpander;
using Xunit;

namespace CALRIVEX.Tests.Lib
{
    public class ZipExpandTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ziptest" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ZipIsExpandedOverAnEarlierExpansion()
        {
            string src = Path.Combine(dir, "src");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "map01.bmp"), "new map");
            File.WriteAllText(Path.Combine(src, "sub", "map02.bmp"), "second");
            string zip = Path.Combine(dir, "map.zip");
            ZipFile.CreateFromDirectory(src, zip);
            string dest = Path.Combine(dir, "map", "01");
            Directory.CreateDirectory(dest);
            // This older copy must be overwritten rather than make the expansion fail.
            File.WriteAllText(Path.Combine(dest, "map01.bmp"), "old map");

            Assert.Equal(0, new ZipExpand().ZipfileExpand(zip, dest));

            Assert.Equal("new map", File.ReadAllText(Path.Combine(dest, "map01.bmp")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(dest, "sub", "map02.bmp")));
            // A missing archive gives a non-zero code instead of an exception.
            Assert.NotEqual(0, new ZipExpand().ZipfileExpand(Path.Combine(dir, "none.zip"), dest));
        }
    }
}
